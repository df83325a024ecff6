-- Bills (BillManager, BillExServiceManager): one consignment of a request, from the request's place to PlaceTo.
-- AcceptToStoreDate is stamped the first time a bill reaches status 'received', PODDate when it reaches
-- 'deliverycomplete'. A bill's consolidation is its last BillInConsolidation row; while IsTransit is set it
-- stands at that consolidation's place to (TransitPlace).

CREATE TABLE Bill (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  IDPub VARCHAR(50) NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  RequestID INT NOT NULL,
  PlaceToID INT NULL,
  PlaceToScope VARCHAR(20) NULL,
  UserID INT NULL,
  ContactAddress VARCHAR(1000) NULL,
  ContactName VARCHAR(255) NULL,
  ContactPhone VARCHAR(255) NULL,
  ContactEMail VARCHAR(255) NULL,
  ContactCompany VARCHAR(255) NULL,
  Description TEXT NULL,
  NumberOfSeats INT NULL,
  Weight DOUBLE NULL,
  Width DOUBLE NULL,
  Length DOUBLE NULL,
  Height DOUBLE NULL,
  InitialPrice DOUBLE NULL,
  DiscountPrice DOUBLE NULL,
  DeliveryTimeMin INT NULL,
  DeliveryTimeMax INT NULL,
  CargoTypeID INT NULL,
  PayTypeID INT NULL,
  ServiceID INT NULL,
  StatusID INT NOT NULL,
  PrevStatusID INT NULL,
  SetStatusTime DATETIME NULL,
  TraceID INT NULL,
  TraceDate DATETIME NULL,
  TraceAuthorID INT NULL,
  TraceDescription TEXT NULL,
  DeclaredValue DOUBLE NULL,
  IsCache BOOLEAN NULL,
  CODSumm DOUBLE NULL,
  ProjectName VARCHAR(255) NULL,
  IsTransit BOOLEAN NULL,
  MoscowStreetSSFID CHAR(36) NULL,
  MoscowHouseSSFID CHAR(36) NULL,
  SpecialInstructions TEXT NULL,
  FRID INT NULL,
  AcceptToStoreDate DATETIME NULL,
  PODDate DATETIME NULL,
  KEY (IDPub), KEY (RequestID), KEY (StatusID), KEY (UserID), KEY (PlaceToID, PlaceToScope)
);

-- Extra services of a bill (BillExServiceManager); a real DELETE removes one.
CREATE TABLE BillExService (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  BillID INT NOT NULL,
  ExServiceArticul VARCHAR(50) NOT NULL,
  Price DOUBLE NOT NULL DEFAULT 0,
  KEY (BillID)
);

-- Consolidations and their bills: created here because the bill view reads them; their procedures are in
-- 32_consolidations.sql.
CREATE TABLE Consolidation (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  SealNumber VARCHAR(255) NULL,
  PlaceFromID INT NOT NULL,
  PlaceFromScope VARCHAR(20) NOT NULL,
  PlaceToID INT NOT NULL,
  PlaceToScope VARCHAR(20) NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  Weight DOUBLE NOT NULL DEFAULT 0,
  Width DOUBLE NOT NULL DEFAULT 0,
  Height DOUBLE NOT NULL DEFAULT 0,
  Length DOUBLE NOT NULL DEFAULT 0,
  NumberOfSeats INT NOT NULL DEFAULT 0,
  StorekeeperID INT NOT NULL,
  Description TEXT NULL,
  StatusID INT NOT NULL,
  PrevStatusID INT NULL,
  AgentID INT NOT NULL,
  CarrierID INT NULL,
  ShipperID INT NULL,
  RouteTypeID INT NULL,
  Price DOUBLE NULL,
  DeliveryTimeMin INT NULL,
  DeliveryTimeMax INT NULL,
  MinWeight INT NULL,
  MinWeightPrice DOUBLE NULL,
  Step DOUBLE NULL,
  StepPrice DOUBLE NULL,
  CarrierBillID VARCHAR(255) NULL,
  TraceID INT NULL,
  TraceDate DATETIME NULL,
  TraceAuthorID INT NULL,
  TraceDescription TEXT NULL,
  TransitDateTime DATETIME NULL,
  CloseDate DATETIME NULL,
  FRID INT NULL,
  KEY (StatusID), KEY (StorekeeperID), KEY (AgentID)
);

CREATE TABLE BillInConsolidation (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  BillID INT NOT NULL,
  ConsolidationID INT NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  StorekeeperID INT NOT NULL,
  Description TEXT NULL,
  KEY (BillID), KEY (ConsolidationID)
);

DELIMITER //

-- Articul of the status of the bill's last invoice (BillInInvoice/Invoice, part 4), NULL when it has none.
CREATE FUNCTION BillLastInvoiceStatusArticul(BillID INT) RETURNS VARCHAR(50) READS SQL DATA
BEGIN
  RETURN (SELECT s.Articul FROM BillInInvoice bi JOIN Invoice i ON i.ID = bi.InvoiceID JOIN Status s ON s.ID = i.StatusID
          WHERE bi.BillID = BillID ORDER BY i.CreateDate DESC, i.ID DESC LIMIT 1);
END //

DELIMITER ;

CREATE VIEW BillView AS
SELECT b.*, r.PlaceFromID, r.PlaceFromScope,
  PlaceName(r.PlaceFromID, r.PlaceFromScope) AS FromName, PlaceFullName(r.PlaceFromID, r.PlaceFromScope) AS FullFromName,
  PlaceName(b.PlaceToID, b.PlaceToScope) AS ToName, PlaceFullName(b.PlaceToID, b.PlaceToScope) AS FullToName,
  ct.Name AS CargoTypeName, pt.Name AS PayTypeName, pt.Articul AS PayTypeArticul, sv.Name AS ServiceName,
  s.Name AS StatusName, s.Color AS StatusColor, s.IsActive AS StatusIsActive, s.IsTrace AS StatusIsTrace, s.Articul AS StatusArticul,
  t.Name AS TraceName, IFNULL(cl.Name, '') AS ClientName, r.SenderName, r.LoadingDateTime, r.IsHighPriority,
  r.AgentID AS RequestAgentID, r.ClientID AS RequestClientID,
  LastExecuteStatus(b.ID, 'Bill') AS LastExecuteStatus, BillLastInvoiceStatusArticul(b.ID) AS LastInvoiceStatusArticul,
  c.ID AS ConsolidationID, c.AgentID AS ConsolidationAgentID, ca.Name AS ConsolidationAgentName,
  IF(b.IsTransit, c.PlaceToID, NULL) AS TransitPlaceID, IF(b.IsTransit, c.PlaceToScope, NULL) AS TransitPlaceScope,
  IF(b.IsTransit, PlaceName(c.PlaceToID, c.PlaceToScope), NULL) AS TransitPlaceName
FROM Bill b
JOIN Request r ON r.ID = b.RequestID
JOIN Status s ON s.ID = b.StatusID
LEFT JOIN CargoType ct ON ct.ID = b.CargoTypeID
LEFT JOIN PayType pt ON pt.ID = b.PayTypeID
LEFT JOIN Service sv ON sv.ID = b.ServiceID
LEFT JOIN Trace t ON t.ID = b.TraceID
LEFT JOIN Contragent cl ON cl.ID = r.ClientID
LEFT JOIN BillInConsolidation bic ON bic.ID = (SELECT MAX(x.ID) FROM BillInConsolidation x WHERE x.BillID = b.ID)
LEFT JOIN Consolidation c ON c.ID = bic.ConsolidationID
LEFT JOIN Contragent ca ON ca.ID = c.AgentID;

DELIMITER //

-- 1 when a bill lacks one of the fields it needs to be complete (Bill.IsUncomplete).
CREATE FUNCTION BillIsUncomplete(CargoTypeID INT, ContactAddress VARCHAR(1000), ContactName VARCHAR(255), DeliveryTimeMax INT,
  DeliveryTimeMin INT, DiscountPrice DOUBLE, InitialPrice DOUBLE, NumberOfSeats INT, PayTypeID INT, PlaceToID INT,
  PlaceToScope VARCHAR(20), ServiceID INT) RETURNS BOOLEAN DETERMINISTIC
BEGIN
  RETURN CargoTypeID IS NULL OR ContactAddress IS NULL OR ContactName IS NULL OR DeliveryTimeMax IS NULL
    OR DeliveryTimeMin IS NULL OR DiscountPrice IS NULL OR InitialPrice IS NULL OR NumberOfSeats IS NULL
    OR PayTypeID IS NULL OR PlaceToID IS NULL OR PlaceToScope IS NULL OR ServiceID IS NULL;
END //

-- 1 when the search text is empty or found in the bill's number, contacts, client, sender or description.
CREATE FUNCTION BillMatches(SearchStr VARCHAR(255), IDPub VARCHAR(50), ContactName VARCHAR(255), ContactAddress VARCHAR(1000),
  ContactCompany VARCHAR(255), ClientName VARCHAR(255), SenderName VARCHAR(255), Description TEXT) RETURNS BOOLEAN DETERMINISTIC
BEGIN
  RETURN SearchStr IS NULL OR TRIM(SearchStr) = ''
    OR CONCAT_WS(' ', IDPub, ContactName, ContactAddress, ContactCompany, ClientName, SenderName, Description)
       LIKE CONCAT('%', TRIM(SearchStr), '%');
END //

CREATE PROCEDURE BillAdd(IN IDPub VARCHAR(50), IN RequestId INT, IN PlaceToID INT, IN PlaceToScope VARCHAR(20), IN UserID INT,
  IN ContactAddress VARCHAR(1000), IN ContactName VARCHAR(255), IN ContactPhone VARCHAR(255), IN ContactEMail VARCHAR(255),
  IN Description TEXT, IN NumberOfSeats INT, IN Width DOUBLE, IN Weight DOUBLE, IN Height DOUBLE, IN Length DOUBLE,
  IN InitialPrice DOUBLE, IN DiscountPrice DOUBLE, IN DeliveryTimeMin INT, IN DeliveryTimeMax INT, IN CargoTypeID INT,
  IN PayTypeID INT, IN ServiceID INT, IN StatusID INT, IN ContactCompany VARCHAR(255), IN DeclaredValue DOUBLE,
  IN IsCache BOOLEAN, IN CODSumm DOUBLE, IN ProjectName VARCHAR(255), IN MoscowStreetSSFID CHAR(36),
  IN MoscowHouseSSFID CHAR(36), IN SpecialInstructions TEXT, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO Bill (IDPub, RequestID, PlaceToID, PlaceToScope, UserID, ContactAddress, ContactName, ContactPhone, ContactEMail,
    Description, NumberOfSeats, Width, Weight, Height, Length, InitialPrice, DiscountPrice, DeliveryTimeMin, DeliveryTimeMax,
    CargoTypeID, PayTypeID, ServiceID, StatusID, SetStatusTime, ContactCompany, DeclaredValue, IsCache, CODSumm, ProjectName,
    MoscowStreetSSFID, MoscowHouseSSFID, SpecialInstructions, AcceptToStoreDate)
  VALUES (IDPub, RequestId, PlaceToID, PlaceToScope, UserID, ContactAddress, ContactName, ContactPhone, ContactEMail,
    Description, NumberOfSeats, Width, Weight, Height, Length, InitialPrice, DiscountPrice, DeliveryTimeMin, DeliveryTimeMax,
    CargoTypeID, PayTypeID, ServiceID, StatusID, NOW(), ContactCompany, DeclaredValue, IsCache, CODSumm, ProjectName,
    MoscowStreetSSFID, MoscowHouseSSFID, SpecialInstructions,
    IF((SELECT LOWER(s.Articul) FROM Status s WHERE s.ID = StatusID) = 'received', NOW(), NULL));
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE BillAddFRID(IN ID INT, IN FRID INT)
BEGIN
  UPDATE Bill b SET b.FRID = FRID WHERE b.ID = ID;
END //

CREATE PROCEDURE BillUpdAuthor(IN ID INT, IN UserID INT)
BEGIN
  UPDATE Bill b SET b.UserID = UserID WHERE b.ID = ID;
END //

-- A NULL IsTransit keeps the stored flag.
CREATE PROCEDURE BillUpd(IN ID INT, IN PlaceToID INT, IN PlaceToScope VARCHAR(20), IN ContactAddress VARCHAR(1000),
  IN ContactName VARCHAR(255), IN ContactPhone VARCHAR(255), IN ContactEMail VARCHAR(255), IN Description TEXT,
  IN NumberOfSeats INT, IN Width DOUBLE, IN Weight DOUBLE, IN Height DOUBLE, IN Length DOUBLE, IN InitialPrice DOUBLE,
  IN DiscountPrice DOUBLE, IN DeliveryTimeMin INT, IN DeliveryTimeMax INT, IN CargoTypeID INT, IN PayTypeID INT,
  IN ServiceID INT, IN StatusID INT, IN PrevStatusID INT, IN TraceID INT, IN TraceDate DATETIME, IN TraceAuthorID INT,
  IN TraceDescription TEXT, IN ContactCompany VARCHAR(255), IN DeclaredValue DOUBLE, IN SetStatusTime DATETIME,
  IN IsCache BOOLEAN, IN CODSumm DOUBLE, IN IDPub VARCHAR(50), IN ProjectName VARCHAR(255), IN IsTransit BOOLEAN,
  IN MoscowStreetSSFID CHAR(36), IN MoscowHouseSSFID CHAR(36), IN SpecialInstructions TEXT)
BEGIN
  DECLARE articul VARCHAR(50);
  SELECT LOWER(s.Articul) INTO articul FROM Status s WHERE s.ID = StatusID;
  UPDATE Bill b SET
    b.AcceptToStoreDate = IF(articul = 'received' AND b.AcceptToStoreDate IS NULL, NOW(), b.AcceptToStoreDate),
    b.PODDate = IF(articul = 'deliverycomplete' AND b.StatusID <> StatusID, NOW(), b.PODDate),
    b.PlaceToID = PlaceToID, b.PlaceToScope = PlaceToScope, b.ContactAddress = ContactAddress, b.ContactName = ContactName,
    b.ContactPhone = ContactPhone, b.ContactEMail = ContactEMail, b.Description = Description, b.NumberOfSeats = NumberOfSeats,
    b.Width = Width, b.Weight = Weight, b.Height = Height, b.Length = Length, b.InitialPrice = InitialPrice,
    b.DiscountPrice = DiscountPrice, b.DeliveryTimeMin = DeliveryTimeMin, b.DeliveryTimeMax = DeliveryTimeMax,
    b.CargoTypeID = CargoTypeID, b.PayTypeID = PayTypeID, b.ServiceID = ServiceID, b.StatusID = StatusID,
    b.PrevStatusID = PrevStatusID, b.TraceID = TraceID, b.TraceDate = TraceDate, b.TraceAuthorID = TraceAuthorID,
    b.TraceDescription = TraceDescription, b.ContactCompany = ContactCompany, b.DeclaredValue = DeclaredValue,
    b.SetStatusTime = SetStatusTime, b.IsCache = IsCache, b.CODSumm = CODSumm, b.IDPub = IDPub, b.ProjectName = ProjectName,
    b.IsTransit = IFNULL(IsTransit, b.IsTransit), b.MoscowStreetSSFID = MoscowStreetSSFID,
    b.MoscowHouseSSFID = MoscowHouseSSFID, b.SpecialInstructions = SpecialInstructions
  WHERE b.ID = ID;
END //

CREATE PROCEDURE BillGetByID(IN ID INT)
BEGIN
  SELECT v.* FROM BillView v WHERE v.ID = ID;
END //

-- Several bills may share a number; the manager keeps the last row, so the newest comes last.
CREATE PROCEDURE BillGetByIDPub(IN IDPub VARCHAR(50))
BEGIN
  SELECT v.* FROM BillView v WHERE v.IDPub = IDPub ORDER BY v.ID;
END //

CREATE PROCEDURE BillGetByRequestID(IN RequestID INT)
BEGIN
  SELECT v.* FROM BillView v WHERE v.RequestID = RequestID ORDER BY v.IDPub, v.ID;
END //

CREATE PROCEDURE BillGetByRequestIDAndStatuses(IN RequestID INT, IN Statuses TEXT)
BEGIN
  SELECT v.* FROM BillView v WHERE v.RequestID = RequestID AND IdInList(v.StatusID, Statuses) ORDER BY v.IDPub, v.ID;
END //

CREATE PROCEDURE BillGetByStatusID(IN StatusID INT)
BEGIN
  SELECT v.* FROM BillView v WHERE v.StatusID = StatusID ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetByStatuses(IN Statuses TEXT)
BEGIN
  SELECT v.* FROM BillView v WHERE IdInList(v.StatusID, Statuses) ORDER BY v.CreateDate, v.ID;
END //

-- Contragents are matched as the client or the agent of the bill's request.
CREATE PROCEDURE BillGetByContragentsAndStatuses(IN Contragents TEXT, IN Statuses TEXT)
BEGIN
  SELECT v.* FROM BillView v
  WHERE (IdInList(v.RequestClientID, Contragents) OR IdInList(v.RequestAgentID, Contragents)) AND IdInList(v.StatusID, Statuses)
  ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetByCreateDateInterval(IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  SELECT v.* FROM BillView v WHERE v.CreateDate BETWEEN DateFrom AND DateTo ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetUncompleteBills()
BEGIN
  SELECT v.* FROM BillView v
  WHERE BillIsUncomplete(v.CargoTypeID, v.ContactAddress, v.ContactName, v.DeliveryTimeMax, v.DeliveryTimeMin, v.DiscountPrice,
    v.InitialPrice, v.NumberOfSeats, v.PayTypeID, v.PlaceToID, v.PlaceToScope, v.ServiceID)
  ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetByUserID(IN UserID INT)
BEGIN
  SELECT v.* FROM BillView v WHERE v.UserID = UserID ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetByUserIDAndStatus(IN UserID INT, IN StatusID INT)
BEGIN
  SELECT v.* FROM BillView v WHERE v.UserID = UserID AND v.StatusID = StatusID ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetByConsolidationID(IN ConsolidationID INT)
BEGIN
  SELECT v.* FROM BillView v
  WHERE EXISTS (SELECT 1 FROM BillInConsolidation bic WHERE bic.BillID = v.ID AND bic.ConsolidationID = ConsolidationID)
  ORDER BY v.IDPub, v.ID;
END //

CREATE PROCEDURE BillGetByInvoiceID(IN InvoiceID INT)
BEGIN
  SELECT v.* FROM BillView v JOIN BillInInvoice bi ON bi.BillID = v.ID WHERE bi.InvoiceID = InvoiceID ORDER BY v.IDPub, v.ID;
END //

-- Bills of the contragent's requests that are finished (status no longer active).
CREATE PROCEDURE BillGetAvaliableToInvoice(IN ContragentID INT)
BEGIN
  SELECT v.* FROM BillView v WHERE v.RequestClientID = ContragentID AND v.StatusIsActive = 0 ORDER BY v.CreateDate, v.ID;
END //

-- Bills created in the period whose request or consolidation the agent carried, finished; their
-- LastInvoiceStatusArticul is the status of the bill's last invoice of this agent (BillInAgentInvoice, part 4),
-- NULL when it has none, for BillModel.GetAvaliableToAgentInvoice to decide on.
CREATE PROCEDURE BillGetAvaliableToAgentInvoice(IN AgentID INT, IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  DROP TEMPORARY TABLE IF EXISTS BillAvaliableToAgentInvoice;
  CREATE TEMPORARY TABLE BillAvaliableToAgentInvoice AS
    SELECT v.* FROM BillView v
    WHERE (v.RequestAgentID = AgentID OR v.ConsolidationAgentID = AgentID) AND v.CreateDate BETWEEN DateFrom AND DateTo
      AND v.StatusIsActive = 0;
  UPDATE BillAvaliableToAgentInvoice v SET v.LastInvoiceStatusArticul =
    (SELECT s.Articul FROM BillInAgentInvoice bai JOIN AgentInvoice ai ON ai.ID = bai.AgentInvoiceID JOIN Status s ON s.ID = ai.StatusID
     WHERE bai.BillID = v.ID AND ai.AgentID = AgentID ORDER BY ai.CreateDate DESC, ai.ID DESC LIMIT 1);
  SELECT v.* FROM BillAvaliableToAgentInvoice v ORDER BY v.CreateDate, v.ID;
  DROP TEMPORARY TABLE BillAvaliableToAgentInvoice;
END //

CREATE PROCEDURE BillGetByPlaceFrom(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20))
BEGIN
  SELECT v.* FROM BillView v WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope) ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetByPlaceFromAndStatus(IN StatusID INT, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20))
BEGIN
  SELECT v.* FROM BillView v
  WHERE v.StatusID = StatusID AND PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
  ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetByPlaceTo(IN PlaceToID INT, IN PlaceToScope VARCHAR(20))
BEGIN
  SELECT v.* FROM BillView v WHERE PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceToID, PlaceToScope) ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetByPlaceToAndStatus(IN StatusID INT, IN PlaceToID INT, IN PlaceToScope VARCHAR(20))
BEGIN
  SELECT v.* FROM BillView v
  WHERE v.StatusID = StatusID AND PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceToID, PlaceToScope)
  ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetByPlaceFromAndPlaceTo(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT, IN PlaceToScope VARCHAR(20))
BEGIN
  SELECT v.* FROM BillView v
  WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
    AND PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceToID, PlaceToScope)
  ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillGetByPlaceFromAndPlaceToAndStatus(IN StatusID INT, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20),
  IN PlaceToID INT, IN PlaceToScope VARCHAR(20))
BEGIN
  SELECT v.* FROM BillView v
  WHERE v.StatusID = StatusID AND PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
    AND PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceToID, PlaceToScope)
  ORDER BY v.CreateDate, v.ID;
END //

-- One place, as the place the bills leave from or the place they go to.
CREATE PROCEDURE BillGetByPlaceFromAndPlaceToAndStatusIDs(IN StatusIDs TEXT, IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  SELECT v.* FROM BillView v
  WHERE IdInList(v.StatusID, StatusIDs)
    AND (PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceID, PlaceScope) OR PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceID, PlaceScope))
  ORDER BY v.CreateDate, v.ID;
END //

-- Bills going to the place in the statuses; a NULL agent list shows all, else only bills whose consolidation
-- agent is in the list or which the user created.
CREATE PROCEDURE BillGetByPlaceToAndStatusIDs(IN StatusIDs TEXT, IN PlaceID INT, IN PlaceScope VARCHAR(20), IN UserAgentsIDsStr TEXT, IN UserId INT)
BEGIN
  SELECT v.* FROM BillView v
  WHERE IdInList(v.StatusID, StatusIDs) AND PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceID, PlaceScope)
    AND (UserAgentsIDsStr IS NULL OR IdInList(v.ConsolidationAgentID, UserAgentsIDsStr) OR v.UserID = UserId)
  ORDER BY v.CreateDate, v.ID;
END //

-- The user's bills (created by the user or on the user's requests) between the two places.
CREATE PROCEDURE BillGetByPlaceFromAndPlaceTo_BillJournal(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT,
  IN PlaceToScope VARCHAR(20), IN UserID INT)
BEGIN
  SELECT v.* FROM BillView v JOIN Request r ON r.ID = v.RequestID
  WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
    AND PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceToID, PlaceToScope)
    AND (v.UserID = UserID OR r.UserID = UserID)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

-- Bill journal page: bills leaving the place whose date named by DateScope (CreateDate by default,
-- LoadingDateTime, AcceptToStoreDate, SetStatusTime or PODDate) is in the interval; NULL status, search
-- and agent filters are open; rows RowNumberStart..RowNumberEnd (1-based, inclusive) of the newest first.
CREATE PROCEDURE BillGetByPlaceFromAndPlaceTo_BillJournal_New(IN PlaceID INT, IN PlaceScope VARCHAR(20), IN UserID INT,
  IN DateFrom DATETIME, IN DateTo DATETIME, IN DateScope VARCHAR(50), IN RowNumberStart INT, IN RowNumberEnd INT,
  IN AvaliableStatusIDsStr TEXT, IN SearchStr VARCHAR(255), IN UserAgentsIDsStr TEXT)
BEGIN
  SELECT p.* FROM (
    SELECT v.*, ROW_NUMBER() OVER (ORDER BY v.CreateDate DESC, v.ID DESC) AS RowNumber FROM BillView v
    WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceID, PlaceScope)
      AND (CASE UPPER(IFNULL(DateScope, '')) WHEN 'LOADINGDATETIME' THEN v.LoadingDateTime WHEN 'ACCEPTTOSTOREDATE' THEN v.AcceptToStoreDate
           WHEN 'SETSTATUSTIME' THEN v.SetStatusTime WHEN 'PODDATE' THEN v.PODDate ELSE v.CreateDate END) BETWEEN DateFrom AND DateTo
      AND (AvaliableStatusIDsStr IS NULL OR IdInList(v.StatusID, AvaliableStatusIDsStr))
      AND BillMatches(SearchStr, v.IDPub, v.ContactName, v.ContactAddress, v.ContactCompany, v.ClientName, v.SenderName, v.Description)
      AND (UserAgentsIDsStr IS NULL OR IdInList(v.RequestAgentID, UserAgentsIDsStr) OR v.UserID = UserID)
  ) p
  WHERE p.RowNumber >= IFNULL(RowNumberStart, 1) AND (RowNumberEnd IS NULL OR p.RowNumber <= RowNumberEnd)
  ORDER BY p.RowNumber;
END //

-- Unfilled bills leaving the place, created in the interval, paged as the journal above.
CREATE PROCEDURE BillGetUncompleteBillsByPlaceFrom(IN PlaceID INT, IN PlaceScope VARCHAR(20), IN DateFrom DATETIME, IN DateTo DATETIME,
  IN UserID INT, IN UserAgentsIDsStr TEXT, IN SearchStr VARCHAR(255), IN RowNumberStart INT, IN RowNumberEnd INT)
BEGIN
  SELECT p.* FROM (
    SELECT v.*, ROW_NUMBER() OVER (ORDER BY v.CreateDate DESC, v.ID DESC) AS RowNumber FROM BillView v
    WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceID, PlaceScope) AND v.CreateDate BETWEEN DateFrom AND DateTo
      AND BillIsUncomplete(v.CargoTypeID, v.ContactAddress, v.ContactName, v.DeliveryTimeMax, v.DeliveryTimeMin, v.DiscountPrice,
        v.InitialPrice, v.NumberOfSeats, v.PayTypeID, v.PlaceToID, v.PlaceToScope, v.ServiceID)
      AND BillMatches(SearchStr, v.IDPub, v.ContactName, v.ContactAddress, v.ContactCompany, v.ClientName, v.SenderName, v.Description)
      AND (UserAgentsIDsStr IS NULL OR IdInList(v.RequestAgentID, UserAgentsIDsStr) OR v.UserID = UserID)
  ) p
  WHERE p.RowNumber >= IFNULL(RowNumberStart, 1) AND (RowNumberEnd IS NULL OR p.RowNumber <= RowNumberEnd)
  ORDER BY p.RowNumber;
END //

-- Bills to hand over to the Moscow delivery agent: arrived (StatusFromID) or received (StatusInID), going
-- to Moscow or its region, created in the interval, of the client when one is given, and not already in a
-- consolidation of that agent.
CREATE PROCEDURE BillGetByMassOperationSetBillsToMoscowAgent(IN StatusFromID INT, IN StatusInID INT, IN PlaceMskID INT,
  IN PlaceMskScope VARCHAR(20), IN PlaceMskRegionID INT, IN PlaceMskRegionScope VARCHAR(20), IN RequestClientID INT,
  IN CreateDateFrom DATETIME, IN CreateDateTo DATETIME, IN AgentToID INT)
BEGIN
  SELECT v.* FROM BillView v
  WHERE v.StatusID IN (StatusFromID, StatusInID)
    AND (PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceMskID, PlaceMskScope)
         OR PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceMskRegionID, PlaceMskRegionScope))
    AND (RequestClientID IS NULL OR v.RequestClientID = RequestClientID)
    AND v.CreateDate BETWEEN CreateDateFrom AND CreateDateTo
    AND NOT (v.ConsolidationAgentID <=> AgentToID)
  ORDER BY v.CreateDate, v.ID;
END //

CREATE PROCEDURE BillExServiceAdd(IN BillID INT, IN ExServiceArticul VARCHAR(50), IN Price DOUBLE)
BEGIN
  INSERT INTO BillExService (BillID, ExServiceArticul, Price) VALUES (BillID, ExServiceArticul, Price);
END //

CREATE PROCEDURE BillExServiceDel(IN ID INT)
BEGIN
  DELETE FROM BillExService WHERE BillExService.ID = ID;
END //

CREATE PROCEDURE BillExServiceGetByID(IN ID INT)
BEGIN
  SELECT e.* FROM BillExService e WHERE e.ID = ID;
END //

CREATE PROCEDURE BillExServiceGetByBillID(IN BillID INT)
BEGIN
  SELECT e.* FROM BillExService e WHERE e.BillID = BillID ORDER BY e.ID;
END //

CREATE PROCEDURE BillExServiceGetByBilIDAndExServiceArticul(IN BillID INT, IN ExServiceArticul VARCHAR(50))
BEGIN
  SELECT e.* FROM BillExService e WHERE e.BillID = BillID AND e.ExServiceArticul = ExServiceArticul ORDER BY e.ID;
END //

DELIMITER ;
