-- Counterparties (ContragentManager), their group tree (ContragentTreeManager), users bound to them,
-- their places, projects, reserved bill numbers and the address book of senders.
-- Contragent.Del is an Upd with DeleteDate; ShowDel = 1 shows deleted rows too.
-- The type text (ContragentManager.GetConrtagentTypeString) is 'Client', 'Agent', 'Carrier', 'Shipper' or 'All'.

CREATE TABLE ContragentTree (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ParID INT NULL,
  Name VARCHAR(255) NOT NULL,
  Description TEXT NULL,
  Position INT NOT NULL DEFAULT 0,
  KEY (ParID)
);

CREATE TABLE Contragent (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ParID INT NULL,
  IsIndividual BOOLEAN NOT NULL DEFAULT 0,
  ContragentTreeID INT NULL,
  CityID INT NULL,
  Passport VARCHAR(255) NULL,
  Name VARCHAR(255) NOT NULL,
  LongName VARCHAR(1000) NULL,
  RegisteredOffice VARCHAR(1000) NULL,
  PhysicalAddress VARCHAR(1000) NULL,
  Director VARCHAR(255) NULL,
  Phone VARCHAR(255) NULL,
  Fax VARCHAR(255) NULL,
  BIN VARCHAR(255) NULL,
  INN VARCHAR(255) NULL,
  KPP VARCHAR(255) NULL,
  OKPO VARCHAR(255) NULL,
  NACE VARCHAR(255) NULL,
  PA VARCHAR(255) NULL,
  CA VARCHAR(255) NULL,
  BIC VARCHAR(255) NULL,
  EMail VARCHAR(255) NULL,
  ContractNumber VARCHAR(255) NULL,
  CompanyID INT NOT NULL DEFAULT 0,
  IsClient BOOLEAN NOT NULL DEFAULT 0,
  IsAgent BOOLEAN NOT NULL DEFAULT 0,
  IsCarrier BOOLEAN NOT NULL DEFAULT 0,
  IsShipper BOOLEAN NOT NULL DEFAULT 0,
  DefaultDeclaredValue DOUBLE NULL,
  StartWorkDate DATETIME NULL,
  EndWorkDate DATETIME NULL,
  AvalToInvoice BOOLEAN NOT NULL DEFAULT 0,
  DeleteDate DATETIME NULL,
  KEY (ParID), KEY (ContragentTreeID)
);

CREATE TABLE UserInContragent (
  UserID INT NOT NULL,
  ContragentID INT NOT NULL,
  PRIMARY KEY (UserID, ContragentID)
);

CREATE TABLE ContragentInPlace (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ContragentID INT NOT NULL,
  PlaceID INT NOT NULL,
  PlaceScope VARCHAR(20) NOT NULL,
  KEY (ContragentID), KEY (PlaceID, PlaceScope)
);

CREATE TABLE ContragentProjects (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ContragentID INT NOT NULL,
  Name VARCHAR(255) NOT NULL,
  KEY (ContragentID)
);

CREATE TABLE ContragentReservedBills (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ContragentID INT NOT NULL,
  StartBillIDInterval INT NOT NULL,
  EndBillIDInterval INT NOT NULL,
  Description TEXT NULL,
  KEY (ContragentID)
);

CREATE TABLE AddressBook (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  SenderID INT NOT NULL,
  ReciverID INT NULL,
  PlaceToID INT NULL,
  PlaceToScope VARCHAR(20) NULL,
  ContactName VARCHAR(255) NULL,
  ContactEMail VARCHAR(255) NULL,
  ContactAddress VARCHAR(1000) NULL,
  ContactPhone VARCHAR(255) NULL,
  Description TEXT NULL,
  Addressee VARCHAR(255) NULL,
  Scope VARCHAR(20) NOT NULL,
  KEY (SenderID)
);

DELIMITER //

-- "Root / Branch / Node": names from the root of the tree down to the node.
CREATE FUNCTION ContragentTreeFullName(NodeID INT) RETURNS VARCHAR(2000) READS SQL DATA
BEGIN
  DECLARE res VARCHAR(2000) DEFAULT NULL;
  DECLARE n VARCHAR(255);
  DECLARE p INT;
  WHILE NodeID IS NOT NULL DO
    SET n = NULL, p = NULL;
    SELECT t.Name, t.ParID INTO n, p FROM ContragentTree t WHERE t.ID = NodeID;
    IF n IS NULL THEN SET NodeID = NULL;
    ELSE SET res = IF(res IS NULL, n, CONCAT(n, ' / ', res)), NodeID = p;
    END IF;
  END WHILE;
  RETURN res;
END //

-- The counterparty's name after its parent counterparties' names: "Parent / Child".
CREATE FUNCTION ContragentFullName(CID INT) RETURNS VARCHAR(2000) READS SQL DATA
BEGIN
  DECLARE res VARCHAR(2000) DEFAULT NULL;
  DECLARE n VARCHAR(255);
  DECLARE p INT;
  WHILE CID IS NOT NULL DO
    SET n = NULL, p = NULL;
    SELECT c.Name, c.ParID INTO n, p FROM Contragent c WHERE c.ID = CID;
    IF n IS NULL THEN SET CID = NULL;
    ELSE SET res = IF(res IS NULL, n, CONCAT(n, ' / ', res)), CID = p;
    END IF;
  END WHILE;
  RETURN res;
END //

CREATE FUNCTION ContragentIsOfType(IsClient BOOLEAN, IsAgent BOOLEAN, IsCarrier BOOLEAN, IsShipper BOOLEAN, T VARCHAR(20))
RETURNS BOOLEAN DETERMINISTIC
RETURN T = 'All' OR (T = 'Client' AND IsClient) OR (T = 'Agent' AND IsAgent) OR (T = 'Carrier' AND IsCarrier) OR (T = 'Shipper' AND IsShipper) //

-- Every read returns the rows of the temporary table ContragentIDs (filled by the caller) in the mapper's shape.
CREATE PROCEDURE ContragentSelectByIDs()
BEGIN
  SELECT c.*, co.Name AS CompanyName, ContragentFullName(c.ID) AS FullTreeName,
    CAST((SELECT COUNT(*) FROM Contragent s WHERE s.ParID = c.ID) AS INT) AS SubLevelsTotal,
    CAST((SELECT COUNT(*) FROM Contragent s WHERE s.ParID = c.ID AND s.DeleteDate IS NULL) AS INT) AS SubLevelsActive
  FROM Contragent c JOIN ContragentIDs i ON i.ID = c.ID LEFT JOIN Company co ON co.ID = c.CompanyID
  ORDER BY c.Name, c.ID;
  DROP TEMPORARY TABLE ContragentIDs;
END //

CREATE PROCEDURE ContragentAdd(IN AvalToInvoice BOOLEAN, IN ParID INT, IN IsIndividual BOOLEAN, IN ContragentTreeID INT, IN CityID INT,
  IN Passport VARCHAR(255), IN Name VARCHAR(255), IN RegisteredOffice VARCHAR(1000), IN PhysicalAddress VARCHAR(1000), IN Director VARCHAR(255),
  IN Phone VARCHAR(255), IN Fax VARCHAR(255), IN BIN VARCHAR(255), IN INN VARCHAR(255), IN KPP VARCHAR(255), IN OKPO VARCHAR(255), IN NACE VARCHAR(255),
  IN PA VARCHAR(255), IN CA VARCHAR(255), IN BIC VARCHAR(255), IN EMail VARCHAR(255), IN ContractNumber VARCHAR(255), IN CompanyID INT,
  IN IsClient BOOLEAN, IN IsAgent BOOLEAN, IN IsCarrier BOOLEAN, IN DefaultDeclaredValue DOUBLE, IN LongName VARCHAR(1000),
  IN StartWorkDate DATETIME, IN EndWorkDate DATETIME, IN IsShipper BOOLEAN, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO Contragent (AvalToInvoice, ParID, IsIndividual, ContragentTreeID, CityID, Passport, Name, RegisteredOffice, PhysicalAddress, Director,
    Phone, Fax, BIN, INN, KPP, OKPO, NACE, PA, CA, BIC, EMail, ContractNumber, CompanyID, IsClient, IsAgent, IsCarrier, DefaultDeclaredValue,
    LongName, StartWorkDate, EndWorkDate, IsShipper)
  VALUES (AvalToInvoice, ParID, IsIndividual, ContragentTreeID, CityID, Passport, Name, RegisteredOffice, PhysicalAddress, Director,
    Phone, Fax, BIN, INN, KPP, OKPO, NACE, PA, CA, BIC, EMail, ContractNumber, CompanyID, IsClient, IsAgent, IsCarrier, DefaultDeclaredValue,
    LongName, StartWorkDate, EndWorkDate, IsShipper);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE ContragentUpd(IN AvalToInvoice BOOLEAN, IN ID INT, IN IsIndividual BOOLEAN, IN ContragentTreeID INT, IN CityID INT,
  IN Passport VARCHAR(255), IN Name VARCHAR(255), IN RegisteredOffice VARCHAR(1000), IN PhysicalAddress VARCHAR(1000), IN Director VARCHAR(255),
  IN Phone VARCHAR(255), IN Fax VARCHAR(255), IN BIN VARCHAR(255), IN INN VARCHAR(255), IN KPP VARCHAR(255), IN OKPO VARCHAR(255), IN NACE VARCHAR(255),
  IN PA VARCHAR(255), IN CA VARCHAR(255), IN BIC VARCHAR(255), IN DeleteDate DATETIME, IN EMail VARCHAR(255), IN ContractNumber VARCHAR(255),
  IN CompanyID INT, IN IsClient BOOLEAN, IN IsAgent BOOLEAN, IN IsCarrier BOOLEAN, IN DefaultDeclaredValue DOUBLE, IN LongName VARCHAR(1000),
  IN StartWorkDate DATETIME, IN EndWorkDate DATETIME, IN ParID INT, IN IsShipper BOOLEAN)
BEGIN
  UPDATE Contragent c SET c.AvalToInvoice = AvalToInvoice, c.IsIndividual = IsIndividual, c.ContragentTreeID = ContragentTreeID, c.CityID = CityID,
    c.Passport = Passport, c.Name = Name, c.RegisteredOffice = RegisteredOffice, c.PhysicalAddress = PhysicalAddress, c.Director = Director,
    c.Phone = Phone, c.Fax = Fax, c.BIN = BIN, c.INN = INN, c.KPP = KPP, c.OKPO = OKPO, c.NACE = NACE, c.PA = PA, c.CA = CA, c.BIC = BIC,
    c.DeleteDate = DeleteDate, c.EMail = EMail, c.ContractNumber = ContractNumber, c.CompanyID = CompanyID, c.IsClient = IsClient,
    c.IsAgent = IsAgent, c.IsCarrier = IsCarrier, c.DefaultDeclaredValue = DefaultDeclaredValue, c.LongName = LongName,
    c.StartWorkDate = StartWorkDate, c.EndWorkDate = EndWorkDate, c.ParID = ParID, c.IsShipper = IsShipper
  WHERE c.ID = ID;
END //

CREATE PROCEDURE UserInContragentAdd(IN UserID INT, IN ContragentID INT)
BEGIN
  INSERT IGNORE INTO UserInContragent (UserID, ContragentID) VALUES (UserID, ContragentID);
END //

CREATE PROCEDURE UserInContragentDel(IN UserID INT, IN ContragentID INT)
BEGIN
  DELETE u FROM UserInContragent u WHERE u.UserID = UserID AND u.ContragentID = ContragentID;
END //

CREATE PROCEDURE ContragentGetByID(IN ShowDel BOOLEAN, IN ID INT)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE ContragentIDs AS SELECT c.ID FROM Contragent c WHERE c.ID = ID AND (ShowDel OR c.DeleteDate IS NULL);
  CALL ContragentSelectByIDs();
END //

CREATE PROCEDURE ContragentGetByParID(IN ShowDel BOOLEAN, IN ParID INT)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE ContragentIDs AS SELECT c.ID FROM Contragent c WHERE c.ParID <=> ParID AND (ShowDel OR c.DeleteDate IS NULL);
  CALL ContragentSelectByIDs();
END //

CREATE PROCEDURE ContragentGetAll(IN ShowDel BOOLEAN)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE ContragentIDs AS SELECT c.ID FROM Contragent c WHERE ShowDel OR c.DeleteDate IS NULL;
  CALL ContragentSelectByIDs();
END //

CREATE PROCEDURE ContragentGetByUserID(IN ShowDel BOOLEAN, IN UserID INT, IN ContragentType VARCHAR(20))
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE ContragentIDs AS SELECT c.ID FROM Contragent c JOIN UserInContragent u ON u.ContragentID = c.ID
  WHERE u.UserID = UserID AND ContragentIsOfType(c.IsClient, c.IsAgent, c.IsCarrier, c.IsShipper, ContragentType) AND (ShowDel OR c.DeleteDate IS NULL);
  CALL ContragentSelectByIDs();
END //

CREATE PROCEDURE ContragentGetByName(IN ShowDel BOOLEAN, IN Name VARCHAR(255), IN contragentType VARCHAR(20))
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE ContragentIDs AS SELECT c.ID FROM Contragent c
  WHERE c.Name = Name AND ContragentIsOfType(c.IsClient, c.IsAgent, c.IsCarrier, c.IsShipper, contragentType) AND (ShowDel OR c.DeleteDate IS NULL);
  CALL ContragentSelectByIDs();
END //

CREATE PROCEDURE ContragentGetByContragentType(IN ContragentType VARCHAR(20))
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE ContragentIDs AS SELECT c.ID FROM Contragent c
  WHERE ContragentIsOfType(c.IsClient, c.IsAgent, c.IsCarrier, c.IsShipper, ContragentType) AND c.DeleteDate IS NULL;
  CALL ContragentSelectByIDs();
END //

-- A part of the short or the long name.
CREATE PROCEDURE ContragentSearch(IN ShowDel BOOLEAN, IN Name VARCHAR(255), IN contragentType VARCHAR(20))
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE ContragentIDs AS SELECT c.ID FROM Contragent c
  WHERE (c.Name LIKE CONCAT('%', Name, '%') OR c.LongName LIKE CONCAT('%', Name, '%'))
    AND ContragentIsOfType(c.IsClient, c.IsAgent, c.IsCarrier, c.IsShipper, contragentType) AND (ShowDel OR c.DeleteDate IS NULL);
  CALL ContragentSelectByIDs();
END //

CREATE PROCEDURE ContragentGetByContragentTreeID(IN ShowDel BOOLEAN, IN ContragentTreeID INT, IN ContragentType VARCHAR(20), IN ContragentParID INT)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE ContragentIDs AS SELECT c.ID FROM Contragent c
  WHERE c.ContragentTreeID <=> ContragentTreeID AND c.ParID <=> ContragentParID
    AND ContragentIsOfType(c.IsClient, c.IsAgent, c.IsCarrier, c.IsShipper, ContragentType) AND (ShowDel OR c.DeleteDate IS NULL);
  CALL ContragentSelectByIDs();
END //

CREATE PROCEDURE ContragentGetByPlaceID(IN ShowDel BOOLEAN, IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE ContragentIDs AS SELECT DISTINCT c.ID FROM Contragent c JOIN ContragentInPlace p ON p.ContragentID = c.ID
  WHERE p.PlaceID = PlaceID AND p.PlaceScope = PlaceScope AND (ShowDel OR c.DeleteDate IS NULL);
  CALL ContragentSelectByIDs();
END //

-- Counterparties invoiced on their own (AvalToInvoice) whose work period overlaps the interval.
CREATE PROCEDURE ContragentGetAvaliableToInvoiceByDateInterval(IN ShowDel BOOLEAN, IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE ContragentIDs AS SELECT c.ID FROM Contragent c
  WHERE c.AvalToInvoice AND (c.StartWorkDate IS NULL OR c.StartWorkDate <= DateTo) AND (c.EndWorkDate IS NULL OR c.EndWorkDate >= DateFrom)
    AND (ShowDel OR c.DeleteDate IS NULL);
  CALL ContragentSelectByIDs();
END //

-- Live counterparties in the node and in the nodes below it.
CREATE FUNCTION ContragentTreeTotal(NodeID INT) RETURNS INT READS SQL DATA
RETURN (WITH RECURSIVE b AS (SELECT NodeID AS ID UNION ALL SELECT s.ID FROM ContragentTree s JOIN b ON s.ParID = b.ID)
  SELECT COUNT(*) FROM Contragent c JOIN b ON c.ContragentTreeID = b.ID WHERE c.DeleteDate IS NULL) //

-- Tree nodes with the counterparties directly in them and in their whole branch.
CREATE PROCEDURE ContragentTreeSelect(IN ByID INT, IN ByParent BOOLEAN, IN ParID INT, IN Name VARCHAR(255), IN Position INT)
BEGIN
  SELECT t.*, ContragentTreeFullName(t.ID) AS FullName,
    CAST((SELECT COUNT(*) FROM Contragent c WHERE c.ContragentTreeID = t.ID AND c.DeleteDate IS NULL) AS INT) AS ContragentsInBranch,
    ContragentTreeTotal(t.ID) AS TotalContragents
  FROM ContragentTree t
  WHERE (ByID IS NULL OR t.ID = ByID) AND (NOT ByParent OR t.ParID <=> ParID)
    AND (Name IS NULL OR t.Name = Name) AND (Position IS NULL OR t.Position = Position)
  ORDER BY t.Position, t.Name;
END //

CREATE PROCEDURE ContragentTreeAdd(IN ParID INT, IN Name VARCHAR(255), IN Description TEXT, IN Position INT)
BEGIN
  INSERT INTO ContragentTree (ParID, Name, Description, Position) VALUES (ParID, Name, Description, Position);
END //

CREATE PROCEDURE ContragentTreeUpd(IN ID INT, IN ParID INT, IN Name VARCHAR(255), IN Description TEXT, IN Position INT)
BEGIN
  UPDATE ContragentTree t SET t.ParID = ParID, t.Name = Name, t.Description = Description, t.Position = Position WHERE t.ID = ID;
END //

CREATE PROCEDURE ContragentTreeDel(IN ID INT)
BEGIN
  DELETE t FROM ContragentTree t WHERE t.ID = ID;
END //

CREATE PROCEDURE ContragentTreeGetById(IN ID INT)
BEGIN
  CALL ContragentTreeSelect(ID, 0, NULL, NULL, NULL);
END //

CREATE PROCEDURE ContragentTreeGetByName(IN ParID INT, IN Name VARCHAR(255))
BEGIN
  CALL ContragentTreeSelect(NULL, 1, ParID, Name, NULL);
END //

CREATE PROCEDURE ContragentTreeGetByPosition(IN ParID INT, IN Position INT)
BEGIN
  CALL ContragentTreeSelect(NULL, 1, ParID, NULL, Position);
END //

CREATE PROCEDURE ContragentTreeGetByParId(IN ParID INT)
BEGIN
  CALL ContragentTreeSelect(NULL, 1, ParID, NULL, NULL);
END //

CREATE PROCEDURE ContragentTreeGetAll()
BEGIN
  CALL ContragentTreeSelect(NULL, 0, NULL, NULL, NULL);
END //

CREATE PROCEDURE ContragentTreeGetMaxPosition(IN ParID INT)
BEGIN
  SELECT MAX(t.Position) AS maxposition FROM ContragentTree t WHERE t.ParID <=> ParID;
END //

CREATE PROCEDURE ContragentInPlaceAdd(IN ContragentID INT, IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  INSERT INTO ContragentInPlace (ContragentID, PlaceID, PlaceScope) VALUES (ContragentID, PlaceID, PlaceScope);
END //

CREATE PROCEDURE ContragentInPlaceDel(IN ID INT)
BEGIN
  DELETE p FROM ContragentInPlace p WHERE p.ID = ID;
END //

-- The counterparty's places inside the object: the regions and cities of a country, the cities of a region.
CREATE PROCEDURE ContragentInPlaceDelAllNestedObjects(IN ContragentID INT, IN Scope VARCHAR(20), IN ObjectID INT)
BEGIN
  DELETE p FROM ContragentInPlace p WHERE p.ContragentID = ContragentID AND (
    (Scope = 'Country' AND p.PlaceScope = 'Region' AND p.PlaceID IN (SELECT r.ID FROM Region r WHERE r.CountryID = ObjectID)) OR
    (Scope = 'Country' AND p.PlaceScope = 'City' AND p.PlaceID IN (SELECT ci.ID FROM City ci JOIN Region r ON r.ID = ci.RegionID WHERE r.CountryID = ObjectID)) OR
    (Scope = 'Region' AND p.PlaceScope = 'City' AND p.PlaceID IN (SELECT ci.ID FROM City ci WHERE ci.RegionID = ObjectID)));
END //

CREATE PROCEDURE ContragentInPlaceSelect(IN ID INT, IN ContragentID INT, IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  SELECT p.*, PlaceName(p.PlaceID, p.PlaceScope) AS PlaceName, PlaceFullName(p.PlaceID, p.PlaceScope) AS FullPlaceName
  FROM ContragentInPlace p
  WHERE (ID IS NULL OR p.ID = ID) AND (ContragentID IS NULL OR p.ContragentID = ContragentID)
    AND (PlaceID IS NULL OR (p.PlaceID = PlaceID AND p.PlaceScope = PlaceScope))
  ORDER BY p.PlaceScope, p.ID;
END //

CREATE PROCEDURE ContragentInPlaceGetByID(IN ID INT)
BEGIN
  CALL ContragentInPlaceSelect(ID, NULL, NULL, NULL);
END //

CREATE PROCEDURE ContragentInPlaceGetByPlaceIDAndContragentID(IN ContragentID INT, IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  CALL ContragentInPlaceSelect(NULL, ContragentID, PlaceID, PlaceScope);
END //

CREATE PROCEDURE ContragentInPlaceGetByPlaceID(IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  CALL ContragentInPlaceSelect(NULL, NULL, PlaceID, PlaceScope);
END //

CREATE PROCEDURE ContragentInPlaceGetByContragentID(IN ContragentID INT)
BEGIN
  CALL ContragentInPlaceSelect(NULL, ContragentID, NULL, NULL);
END //

CREATE PROCEDURE ContragentProjectsAdd(IN ContragentID INT, IN Name VARCHAR(255))
BEGIN
  INSERT INTO ContragentProjects (ContragentID, Name) VALUES (ContragentID, Name);
END //

CREATE PROCEDURE ContragentProjectsUpd(IN ID INT, IN Name VARCHAR(255))
BEGIN
  UPDATE ContragentProjects p SET p.Name = Name WHERE p.ID = ID;
END //

CREATE PROCEDURE ContragentProjectsDel(IN ID INT)
BEGIN
  DELETE p FROM ContragentProjects p WHERE p.ID = ID;
END //

CREATE PROCEDURE ContragentProjectsGetById(IN ID INT)
BEGIN
  SELECT p.* FROM ContragentProjects p WHERE p.ID = ID;
END //

CREATE PROCEDURE ContragentProjectsGetByContragentId(IN ContragentID INT)
BEGIN
  SELECT p.* FROM ContragentProjects p WHERE p.ContragentID = ContragentID ORDER BY p.Name;
END //

CREATE PROCEDURE ContragentReservedBillsAdd(IN ContragentID INT, IN StartBillIDInterval INT, IN EndBillIDInterval INT, IN Description TEXT)
BEGIN
  INSERT INTO ContragentReservedBills (ContragentID, StartBillIDInterval, EndBillIDInterval, Description)
  VALUES (ContragentID, StartBillIDInterval, EndBillIDInterval, Description);
END //

CREATE PROCEDURE ContragentReservedBillsUpd(IN ID INT, IN ContragentID INT, IN StartBillIDInterval INT, IN EndBillIDInterval INT, IN Description TEXT)
BEGIN
  UPDATE ContragentReservedBills r SET r.ContragentID = ContragentID, r.StartBillIDInterval = StartBillIDInterval,
    r.EndBillIDInterval = EndBillIDInterval, r.Description = Description WHERE r.ID = ID;
END //

CREATE PROCEDURE ContragentReservedBillsDel(IN ID INT)
BEGIN
  DELETE r FROM ContragentReservedBills r WHERE r.ID = ID;
END //

CREATE PROCEDURE ContragentReservedBillsGetByID(IN ID INT)
BEGIN
  SELECT r.*, c.Name AS ContragentName FROM ContragentReservedBills r JOIN Contragent c ON c.ID = r.ContragentID WHERE r.ID = ID;
END //

CREATE PROCEDURE ContragentReservedBillsGetByContragentID(IN ContragentID INT)
BEGIN
  SELECT r.*, c.Name AS ContragentName FROM ContragentReservedBills r JOIN Contragent c ON c.ID = r.ContragentID
  WHERE r.ContragentID = ContragentID ORDER BY r.StartBillIDInterval;
END //

-- The interval holding the bill number, both ends included.
CREATE PROCEDURE ContragentReservedBillsFindInBillIDInterval(IN BillID INT)
BEGIN
  SELECT r.*, c.Name AS ContragentName FROM ContragentReservedBills r JOIN Contragent c ON c.ID = r.ContragentID
  WHERE BillID BETWEEN r.StartBillIDInterval AND r.EndBillIDInterval ORDER BY r.ID;
END //

CREATE PROCEDURE AddressBookAdd(IN SenderID INT, IN ReciverID INT, IN PlaceToID INT, IN PlaceToScope VARCHAR(20), IN ContactName VARCHAR(255),
  IN ContactEMail VARCHAR(255), IN ContactAddress VARCHAR(1000), IN ContactPhone VARCHAR(255), IN Description TEXT, IN Addressee VARCHAR(255), IN Scope VARCHAR(20))
BEGIN
  INSERT INTO AddressBook (SenderID, ReciverID, PlaceToID, PlaceToScope, ContactName, ContactEMail, ContactAddress, ContactPhone, Description, Addressee, Scope)
  VALUES (SenderID, ReciverID, PlaceToID, PlaceToScope, ContactName, ContactEMail, ContactAddress, ContactPhone, Description, Addressee, Scope);
END //

CREATE PROCEDURE AddressBookUpd(IN ID INT, IN SenderID INT, IN ReciverID INT, IN PlaceToID INT, IN PlaceToScope VARCHAR(20), IN ContactName VARCHAR(255),
  IN ContactEMail VARCHAR(255), IN ContactAddress VARCHAR(1000), IN ContactPhone VARCHAR(255), IN Description TEXT, IN Addressee VARCHAR(255), IN Scope VARCHAR(20))
BEGIN
  UPDATE AddressBook a SET a.SenderID = SenderID, a.ReciverID = ReciverID, a.PlaceToID = PlaceToID, a.PlaceToScope = PlaceToScope,
    a.ContactName = ContactName, a.ContactEMail = ContactEMail, a.ContactAddress = ContactAddress, a.ContactPhone = ContactPhone,
    a.Description = Description, a.Addressee = Addressee, a.Scope = Scope
  WHERE a.ID = ID;
END //

CREATE PROCEDURE AddressBookDel(IN ID INT)
BEGIN
  DELETE a FROM AddressBook a WHERE a.ID = ID;
END //

CREATE PROCEDURE AddressBookSelect(IN ID INT, IN SenderID INT)
BEGIN
  SELECT a.*, s.Name AS SenderName, r.Name AS ReciverName,
    PlaceName(a.PlaceToID, a.PlaceToScope) AS ToName, PlaceFullName(a.PlaceToID, a.PlaceToScope) AS FullToName
  FROM AddressBook a JOIN Contragent s ON s.ID = a.SenderID LEFT JOIN Contragent r ON r.ID = a.ReciverID
  WHERE (ID IS NULL OR a.ID = ID) AND (SenderID IS NULL OR a.SenderID = SenderID)
  ORDER BY a.ContactName, a.ID;
END //

CREATE PROCEDURE AddressBookGetByID(IN ID INT)
BEGIN
  CALL AddressBookSelect(ID, NULL);
END //

CREATE PROCEDURE AddressBookGetBySenderID(IN SenderID INT)
BEGIN
  CALL AddressBookSelect(NULL, SenderID);
END //

DELIMITER ;
