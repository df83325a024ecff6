-- Client invoices and the bills in them (InvoiceManager, BillInInvoiceManager).
-- A bill sits in an invoice once for its main service (ServiceID set) and once for each extra
-- service (ExServiceArticul set). Periods take DateFrom inclusive and DateTo exclusive.

CREATE TABLE Invoice (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  AgentID INT NOT NULL,
  ContragentID INT NOT NULL,
  StatusID INT NOT NULL,
  PrevStatusID INT NULL,
  TraceID INT NULL,
  TraceDate DATETIME NULL,
  TraceAuthorID INT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY (AgentID), KEY (ContragentID)
);

CREATE TABLE BillInInvoice (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  InvoiceID INT NOT NULL,
  BillID INT NOT NULL,
  ServiceID INT NULL,
  ExServiceArticul VARCHAR(50) NULL,
  KEY (InvoiceID), KEY (BillID)
);

DELIMITER //

-- Invoice rows with the names the reader takes from other tables; NULL filters are open.
CREATE PROCEDURE InvoiceSelect(IN ID INT, IN BillID INT, IN AgentID INT, IN ContragentID INT, IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  SELECT i.*, k.Name AS ContragentName, s.Name AS StatusName, s.Color AS StatusColor, s.IsTrace AS StatusIsTrace,
    s.Articul AS StatusArticul, s.IsActive AS StatusIsActive, t.Name AS TraceName,
    (SELECT COUNT(DISTINCT b.BillID) FROM BillInInvoice b WHERE b.InvoiceID = i.ID) AS BillsInInvoice
  FROM Invoice i
  JOIN Status s ON s.ID = i.StatusID
  LEFT JOIN Contragent k ON k.ID = i.ContragentID
  LEFT JOIN Trace t ON t.ID = i.TraceID
  WHERE (ID IS NULL OR i.ID = ID)
    AND (BillID IS NULL OR i.ID IN (SELECT b.InvoiceID FROM BillInInvoice b WHERE b.BillID = BillID))
    AND (AgentID IS NULL OR i.AgentID = AgentID) AND (ContragentID IS NULL OR i.ContragentID = ContragentID)
    AND (DateFrom IS NULL OR (i.CreateDate >= DateFrom AND i.CreateDate < DateTo))
  ORDER BY i.CreateDate, i.ID;
END //

-- Bill lines of an invoice with the bill's (BillView, part 3) and its request's columns the invoice print reads.
CREATE PROCEDURE BillInInvoiceSelect(IN ID INT, IN BillID INT, IN InvoiceID INT)
BEGIN
  SELECT bi.ID, bi.BillID, bi.InvoiceID, bi.ServiceID, bi.ExServiceArticul, IFNULL(sv.Name, v.ServiceName) AS ServiceName,
    v.IDPub AS BillIDPub, v.Description, v.ProjectName, v.AcceptToStoreDate, v.SpecialInstructions, v.DeclaredValue,
    v.Width, v.Length, v.Height, v.InitialPrice, v.DiscountPrice AS TotalPrice, v.NumberOfSeats, v.Weight,
    v.PlaceFromID, v.PlaceFromScope, v.FromName, v.FullFromName, v.PlaceToID, v.PlaceToScope, v.ToName, v.FullToName,
    v.IsHighPriority, v.CargoTypeName, v.PayTypeName, v.PayTypeID, v.PayTypeArticul, v.LoadingDateTime AS LoadingDate,
    r.ContactAddress AS FromAddress, v.ContactAddress AS ToAddress, r.ContactName AS SenderContactName,
    v.ContactName AS ReciverContactName, v.SenderName, v.ContactCompany, par.Name AS SenderParName,
    (SELECT e.Price FROM BillExService e WHERE e.BillID = bi.BillID AND e.ExServiceArticul = bi.ExServiceArticul LIMIT 1) AS ExServicePrice
  FROM BillInInvoice bi
  JOIN BillView v ON v.ID = bi.BillID
  JOIN Request r ON r.ID = v.RequestID
  LEFT JOIN Service sv ON sv.ID = bi.ServiceID
  LEFT JOIN Contragent cl ON cl.ID = r.ClientID
  LEFT JOIN Contragent par ON par.ID = cl.ParID
  WHERE (ID IS NULL OR bi.ID = ID) AND (BillID IS NULL OR bi.BillID = BillID) AND (InvoiceID IS NULL OR bi.InvoiceID = InvoiceID)
  ORDER BY bi.ID;
END //

CREATE PROCEDURE InvoiceAdd(IN AgentID INT, IN StatusID INT, IN ContragentID INT, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO Invoice (AgentID, StatusID, ContragentID) VALUES (AgentID, StatusID, ContragentID);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE InvoiceUpd(IN ID INT, IN StatusID INT, IN ContragentID INT, IN TraceID INT, IN TraceDate DATETIME,
  IN TraceAuthorID INT, IN PrevStatusID INT)
BEGIN
  UPDATE Invoice i SET i.StatusID = StatusID, i.ContragentID = ContragentID, i.TraceID = TraceID, i.TraceDate = TraceDate,
    i.TraceAuthorID = TraceAuthorID, i.PrevStatusID = PrevStatusID
  WHERE i.ID = ID;
END //

CREATE PROCEDURE InvoiceGetByID(IN ID INT)
BEGIN
  CALL InvoiceSelect(ID, NULL, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE InvoiceGetByBillID(IN BillID INT)
BEGIN
  CALL InvoiceSelect(NULL, BillID, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE InvoiceGetAll(IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  CALL InvoiceSelect(NULL, NULL, NULL, NULL, DateFrom, DateTo);
END //

CREATE PROCEDURE InvoiceGetByContragentID(IN ContragentID INT, IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  CALL InvoiceSelect(NULL, NULL, NULL, ContragentID, DateFrom, DateTo);
END //

CREATE PROCEDURE InvoiceGetByAgentID(IN AgentID INT, IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  CALL InvoiceSelect(NULL, NULL, AgentID, NULL, DateFrom, DateTo);
END //

CREATE PROCEDURE BillInInvoiceAdd(IN InvoiceID INT, IN BillID INT, IN ServiceID INT, IN ExServiceArticul VARCHAR(50))
BEGIN
  INSERT INTO BillInInvoice (InvoiceID, BillID, ServiceID, ExServiceArticul) VALUES (InvoiceID, BillID, ServiceID, ExServiceArticul);
END //

CREATE PROCEDURE BillInInvoiceDel(IN ID INT)
BEGIN
  DELETE b FROM BillInInvoice b WHERE b.ID = ID;
END //

CREATE PROCEDURE BillInInvoiceGetByID(IN ID INT)
BEGIN
  CALL BillInInvoiceSelect(ID, NULL, NULL);
END //

CREATE PROCEDURE BillInInvoiceGetByBillID(IN BillID INT)
BEGIN
  CALL BillInInvoiceSelect(NULL, BillID, NULL);
END //

CREATE PROCEDURE BillInInvoiceGetByInvoiceID(IN InvoiceID INT)
BEGIN
  CALL BillInInvoiceSelect(NULL, NULL, InvoiceID);
END //

DELIMITER ;
