-- Document templates (DocumentTemplatesManager); their files are loaded by the documents' SQL (60_*.sql).
-- Articul, Scope and FileType hold the text DocumentTemplatesManager writes. By articul the newest
-- template comes first, so an uploaded template replaces an older one of the same articul.

CREATE TABLE DocumentTemplates (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Description VARCHAR(500) NULL,
  Articul VARCHAR(100) NOT NULL,
  Scope VARCHAR(50) NOT NULL,
  FileType VARCHAR(20) NOT NULL,
  FileData LONGBLOB NULL,
  KEY (Articul)
);

DELIMITER //

CREATE PROCEDURE DocumentTemplatesAdd(IN Description VARCHAR(500), IN Articul VARCHAR(100), IN Scope VARCHAR(50), IN FileType VARCHAR(20), IN FileData LONGBLOB)
BEGIN
  INSERT INTO DocumentTemplates (Description, Articul, Scope, FileType, FileData) VALUES (Description, Articul, Scope, FileType, FileData);
END //

CREATE PROCEDURE DocumentTemplatesUpd(IN ID INT, IN Description VARCHAR(500), IN Articul VARCHAR(100), IN Scope VARCHAR(50), IN FileType VARCHAR(20), IN FileData LONGBLOB)
BEGIN
  UPDATE DocumentTemplates d SET d.Description = Description, d.Articul = Articul, d.Scope = Scope, d.FileType = FileType, d.FileData = FileData
  WHERE d.ID = ID;
END //

CREATE PROCEDURE DocumentTemplatesDel(IN ID INT)
BEGIN
  DELETE FROM DocumentTemplates WHERE DocumentTemplates.ID = ID;
END //

CREATE PROCEDURE DocumentTemplatesGetByID(IN ID INT)
BEGIN
  SELECT d.* FROM DocumentTemplates d WHERE d.ID = ID;
END //

CREATE PROCEDURE DocumentTemplatesGetByScope(IN Scope VARCHAR(50))
BEGIN
  SELECT d.* FROM DocumentTemplates d WHERE d.Scope = Scope ORDER BY d.Articul, d.ID;
END //

CREATE PROCEDURE DocumentTemplatesGetByArticul(IN Articul VARCHAR(100))
BEGIN
  SELECT d.* FROM DocumentTemplates d WHERE d.Articul = Articul ORDER BY d.ID DESC;
END //

CREATE PROCEDURE DocumentTemplatesGetAll()
BEGIN
  SELECT d.* FROM DocumentTemplates d ORDER BY d.Scope, d.Articul, d.ID;
END //

DELIMITER ;
