-- Agent invoices and the bills and requests in them (AgentInvoiceManager, BillInAgentInvoiceManager,
-- RequestInAgentInvoiceManager). A line's Price is the agent tariff's price once the invoice is fixed,
-- NULL before. Periods take DateFrom inclusive and DateTo exclusive.

CREATE TABLE AgentInvoice (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  AgentID INT NOT NULL,
  AuthorID INT NOT NULL,
  StatusID INT NOT NULL,
  PrevStatusID INT NULL,
  TraceID INT NULL,
  TraceDate DATETIME NULL,
  TraceAuthorID INT NULL,
  FixedDate DATETIME NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY (AgentID), KEY (AuthorID)
);

CREATE TABLE BillInAgentInvoice (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  AgentInvoiceID INT NOT NULL,
  BillID INT NOT NULL,
  Price DOUBLE NULL,
  KEY (AgentInvoiceID), KEY (BillID)
);

CREATE TABLE RequestInAgentInvoice (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  AgentInvoiceID INT NOT NULL,
  RequestID INT NOT NULL,
  Price DOUBLE NULL,
  KEY (AgentInvoiceID), KEY (RequestID)
);

DELIMITER //

-- Agent invoice rows with the names the reader takes from other tables; NULL filters are open.
CREATE PROCEDURE AgentInvoiceSelect(IN ID INT, IN BillID INT, IN AgentID INT, IN AuthorID INT, IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  SELECT i.*, k.Name AS AgentName, s.Name AS StatusName, s.Color AS StatusColor, s.IsTrace AS StatusIsTrace,
    s.Articul AS StatusArticul, s.IsActive AS StatusIsActive, t.Name AS TraceName,
    (SELECT COUNT(DISTINCT b.BillID) FROM BillInAgentInvoice b WHERE b.AgentInvoiceID = i.ID) AS BillsInInvoice,
    (SELECT COUNT(DISTINCT r.RequestID) FROM RequestInAgentInvoice r WHERE r.AgentInvoiceID = i.ID) AS RequestsInInvoice
  FROM AgentInvoice i
  JOIN Status s ON s.ID = i.StatusID
  LEFT JOIN Contragent k ON k.ID = i.AgentID
  LEFT JOIN Trace t ON t.ID = i.TraceID
  WHERE (ID IS NULL OR i.ID = ID)
    AND (BillID IS NULL OR i.ID IN (SELECT b.AgentInvoiceID FROM BillInAgentInvoice b WHERE b.BillID = BillID))
    AND (AgentID IS NULL OR i.AgentID = AgentID) AND (AuthorID IS NULL OR i.AuthorID = AuthorID)
    AND (DateFrom IS NULL OR (i.CreateDate >= DateFrom AND i.CreateDate < DateTo))
  ORDER BY i.CreateDate, i.ID;
END //

CREATE PROCEDURE AgentInvoiceAdd(IN AgentID INT, IN AuthorID INT, IN StatusID INT, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO AgentInvoice (AgentID, AuthorID, StatusID) VALUES (AgentID, AuthorID, StatusID);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE AgentInvoiceUpd(IN ID INT, IN StatusID INT, IN TraceID INT, IN TraceDate DATETIME, IN TraceAuthorID INT,
  IN PrevStatusID INT, IN FixedDate DATETIME)
BEGIN
  UPDATE AgentInvoice i SET i.StatusID = StatusID, i.TraceID = TraceID, i.TraceDate = TraceDate,
    i.TraceAuthorID = TraceAuthorID, i.PrevStatusID = PrevStatusID, i.FixedDate = FixedDate
  WHERE i.ID = ID;
END //

CREATE PROCEDURE AgentInvoiceGetByID(IN ID INT)
BEGIN
  CALL AgentInvoiceSelect(ID, NULL, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE AgentInvoiceGetByBillID(IN BillID INT)
BEGIN
  CALL AgentInvoiceSelect(NULL, BillID, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE AgentInvoiceGetAll(IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  CALL AgentInvoiceSelect(NULL, NULL, NULL, NULL, DateFrom, DateTo);
END //

CREATE PROCEDURE AgentInvoiceGetByAgentID(IN AgentID INT, IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  CALL AgentInvoiceSelect(NULL, NULL, AgentID, NULL, DateFrom, DateTo);
END //

CREATE PROCEDURE AgentInvoiceGetByAuthorID(IN AuthorID INT, IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  CALL AgentInvoiceSelect(NULL, NULL, NULL, AuthorID, DateFrom, DateTo);
END //

-- Bill lines (biai*) with every column of the bill (BillView, part 3).
CREATE PROCEDURE BillInAgentInvoiceSelect(IN ID INT, IN BillID INT, IN AgentInvoiceID INT)
BEGIN
  SELECT l.ID AS biaiID, l.BillID AS biaiBillID, l.AgentInvoiceID AS biaiAgentInvoiceID, l.Price AS biaiPrice, v.*
  FROM BillInAgentInvoice l JOIN BillView v ON v.ID = l.BillID
  WHERE (ID IS NULL OR l.ID = ID) AND (BillID IS NULL OR l.BillID = BillID)
    AND (AgentInvoiceID IS NULL OR l.AgentInvoiceID = AgentInvoiceID)
  ORDER BY l.ID;
END //

CREATE PROCEDURE BillInAgentInvoiceAdd(IN AgentInvoiceID INT, IN BillID INT)
BEGIN
  INSERT INTO BillInAgentInvoice (AgentInvoiceID, BillID) VALUES (AgentInvoiceID, BillID);
END //

CREATE PROCEDURE BillInAgentInvoiceUpd(IN ID INT, IN Price DOUBLE)
BEGIN
  UPDATE BillInAgentInvoice l SET l.Price = Price WHERE l.ID = ID;
END //

CREATE PROCEDURE BillInAgentInvoiceDel(IN ID INT)
BEGIN
  DELETE l FROM BillInAgentInvoice l WHERE l.ID = ID;
END //

CREATE PROCEDURE BillInAgentInvoiceGetByID(IN ID INT)
BEGIN
  CALL BillInAgentInvoiceSelect(ID, NULL, NULL);
END //

CREATE PROCEDURE BillInAgentInvoiceGetByBillID(IN BillID INT)
BEGIN
  CALL BillInAgentInvoiceSelect(NULL, BillID, NULL);
END //

CREATE PROCEDURE BillInAgentInvoiceGetByAgentInvoiceID(IN AgentInvoiceID INT)
BEGIN
  CALL BillInAgentInvoiceSelect(NULL, NULL, AgentInvoiceID);
END //

-- Request lines (riai*) with every column of the request (RequestView, part 3).
CREATE PROCEDURE RequestInAgentInvoiceSelect(IN ID INT, IN RequestID INT, IN AgentInvoiceID INT)
BEGIN
  SELECT l.ID AS riaiID, l.RequestID AS riaiRequestID, l.AgentInvoiceID AS riaiAgentInvoiceID, l.Price AS riaiPrice, v.*
  FROM RequestInAgentInvoice l JOIN RequestView v ON v.ID = l.RequestID
  WHERE (ID IS NULL OR l.ID = ID) AND (RequestID IS NULL OR l.RequestID = RequestID)
    AND (AgentInvoiceID IS NULL OR l.AgentInvoiceID = AgentInvoiceID)
  ORDER BY l.ID;
END //

CREATE PROCEDURE RequestInAgentInvoiceAdd(IN AgentInvoiceID INT, IN RequestID INT)
BEGIN
  INSERT INTO RequestInAgentInvoice (AgentInvoiceID, RequestID) VALUES (AgentInvoiceID, RequestID);
END //

CREATE PROCEDURE RequestInAgentInvoiceUpd(IN ID INT, IN Price DOUBLE)
BEGIN
  UPDATE RequestInAgentInvoice l SET l.Price = Price WHERE l.ID = ID;
END //

CREATE PROCEDURE RequestInAgentInvoiceDel(IN ID INT)
BEGIN
  DELETE l FROM RequestInAgentInvoice l WHERE l.ID = ID;
END //

CREATE PROCEDURE RequestInAgentInvoiceGetByID(IN ID INT)
BEGIN
  CALL RequestInAgentInvoiceSelect(ID, NULL, NULL);
END //

CREATE PROCEDURE RequestInAgentInvoiceGetByRequestID(IN RequestID INT)
BEGIN
  CALL RequestInAgentInvoiceSelect(NULL, RequestID, NULL);
END //

CREATE PROCEDURE RequestInAgentInvoiceGetByAgentInvoiceID(IN AgentInvoiceID INT)
BEGIN
  CALL RequestInAgentInvoiceSelect(NULL, NULL, AgentInvoiceID);
END //

DELIMITER ;
