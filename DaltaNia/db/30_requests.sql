-- Requests (RequestManager): a client's order to pick cargo up at a place; its bills say where it goes.
-- Lists are ';'-separated ids (a ',' is taken too). A place matches a searched place when it is that
-- place or lies inside it (a city in its region or country, a region in its country): PlaceWithin().

CREATE TABLE Request (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ClientID INT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  PlaceFromID INT NOT NULL,
  PlaceFromScope VARCHAR(20) NOT NULL,
  StatusID INT NOT NULL,
  UserID INT NOT NULL,
  CompanyID INT NOT NULL,
  ContactAddress VARCHAR(1000) NULL,
  ContactName VARCHAR(255) NULL,
  ContactPhone VARCHAR(255) NULL,
  ContactEMail VARCHAR(255) NULL,
  Description TEXT NULL,
  LoadingDateTime DATETIME NULL,
  IsHighPriority BOOLEAN NOT NULL DEFAULT 0,
  PrevStatusID INT NULL,
  TraceID INT NULL,
  TraceDate DATETIME NULL,
  TraceAuthorID INT NULL,
  TraceDescription TEXT NULL,
  SenderName VARCHAR(255) NULL,
  AgentID INT NULL,
  UpdateStatusDate DATETIME NULL,
  ApproximateWeight DOUBLE NULL,
  FRID INT NULL,
  KEY (ClientID), KEY (AgentID), KEY (StatusID), KEY (UserID), KEY (PlaceFromID, PlaceFromScope)
);

DELIMITER //

-- 1 when place (ID, Scope) is the place (ParID, ParScope) or lies inside it.
CREATE FUNCTION PlaceWithin(ID INT, Scope VARCHAR(20), ParID INT, ParScope VARCHAR(20)) RETURNS BOOLEAN READS SQL DATA
BEGIN
  IF ID IS NULL OR ParID IS NULL THEN RETURN 0; END IF;
  IF UPPER(Scope) = UPPER(ParScope) THEN RETURN ID = ParID; END IF;
  IF UPPER(Scope) = 'CITY' AND UPPER(ParScope) = 'REGION' THEN
    RETURN EXISTS (SELECT 1 FROM City c WHERE c.ID = ID AND c.RegionID = ParID);
  END IF;
  IF UPPER(Scope) = 'CITY' AND UPPER(ParScope) = 'COUNTRY' THEN
    RETURN EXISTS (SELECT 1 FROM City c JOIN Region r ON r.ID = c.RegionID WHERE c.ID = ID AND r.CountryID = ParID);
  END IF;
  IF UPPER(Scope) = 'REGION' AND UPPER(ParScope) = 'COUNTRY' THEN
    RETURN EXISTS (SELECT 1 FROM Region r WHERE r.ID = ID AND r.CountryID = ParID);
  END IF;
  RETURN 0;
END //

-- 1 when the id is in a ';'- or ','-separated list.
CREATE FUNCTION IdInList(ID INT, List TEXT) RETURNS BOOLEAN DETERMINISTIC
BEGIN
  RETURN ID IS NOT NULL AND FIND_IN_SET(ID, REPLACE(REPLACE(IFNULL(List, ''), ';', ','), ' ', '')) > 0;
END //

-- Status text of the object's last courier task (CourierTask, part 4), NULL when it has none.
CREATE FUNCTION LastExecuteStatus(ObjectID INT, ObjectScope VARCHAR(20)) RETURNS VARCHAR(50) READS SQL DATA
BEGIN
  RETURN (SELECT t.Status FROM CourierTask t WHERE t.ObjectID = ObjectID AND t.ObjectScope = ObjectScope
          ORDER BY t.CreateDate DESC, t.ID DESC LIMIT 1);
END //

DELIMITER ;

CREATE VIEW RequestView AS
SELECT r.*, IFNULL(cl.Name, '') AS ClientName, PlaceName(r.PlaceFromID, r.PlaceFromScope) AS FromName,
  s.Name AS StatusName, s.Color AS StatusColor, s.IsTrace AS StatusIsTrace, s.Articul AS StatusArticul,
  s.IsActive AS StatusIsActive, co.Name AS CompanyName, t.Name AS TraceName, ag.Name AS AgentName,
  LastExecuteStatus(r.ID, 'Request') AS LastExecuteStatus
FROM Request r
JOIN Status s ON s.ID = r.StatusID
LEFT JOIN Contragent cl ON cl.ID = r.ClientID
LEFT JOIN Contragent ag ON ag.ID = r.AgentID
LEFT JOIN Company co ON co.ID = r.CompanyID
LEFT JOIN Trace t ON t.ID = r.TraceID;

DELIMITER //

CREATE PROCEDURE RequestAdd(IN ClientID INT, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN StatusID INT, IN UserID INT,
  IN CompanyID INT, IN ContactAddress VARCHAR(1000), IN ContactName VARCHAR(255), IN ContactPhone VARCHAR(255),
  IN ContactEMail VARCHAR(255), IN Description TEXT, IN LoadingDateTime DATETIME, IN IsHighPriority BOOLEAN,
  IN SenderName VARCHAR(255), IN AgentID INT, IN ApproximateWeight DOUBLE, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO Request (ClientID, PlaceFromID, PlaceFromScope, StatusID, UserID, CompanyID, ContactAddress, ContactName,
    ContactPhone, ContactEMail, Description, LoadingDateTime, IsHighPriority, SenderName, AgentID, ApproximateWeight, UpdateStatusDate)
  VALUES (ClientID, PlaceFromID, PlaceFromScope, StatusID, UserID, CompanyID, ContactAddress, ContactName,
    ContactPhone, ContactEMail, Description, LoadingDateTime, IsHighPriority, SenderName, AgentID, ApproximateWeight, NOW());
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE RequestAddFRID(IN ID INT, IN FRID INT)
BEGIN
  UPDATE Request r SET r.FRID = FRID WHERE r.ID = ID;
END //

CREATE PROCEDURE RequestUpd(IN ID INT, IN ClientID INT, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN StatusID INT,
  IN UserID INT, IN CompanyID INT, IN ContactAddress VARCHAR(1000), IN ContactName VARCHAR(255), IN ContactPhone VARCHAR(255),
  IN ContactEMail VARCHAR(255), IN Description TEXT, IN LoadingDateTime DATETIME, IN IsHighPriority BOOLEAN,
  IN PrevStatusID INT, IN TraceID INT, IN TraceDate DATETIME, IN TraceAuthorID INT, IN TraceDescription TEXT,
  IN SenderName VARCHAR(255), IN AgentID INT, IN UpdateStatusDate DATETIME, IN ApproximateWeight DOUBLE)
BEGIN
  UPDATE Request r SET r.ClientID = ClientID, r.PlaceFromID = PlaceFromID, r.PlaceFromScope = PlaceFromScope,
    r.StatusID = StatusID, r.UserID = UserID, r.CompanyID = CompanyID, r.ContactAddress = ContactAddress,
    r.ContactName = ContactName, r.ContactPhone = ContactPhone, r.ContactEMail = ContactEMail, r.Description = Description,
    r.LoadingDateTime = LoadingDateTime, r.IsHighPriority = IsHighPriority, r.PrevStatusID = PrevStatusID,
    r.TraceID = TraceID, r.TraceDate = TraceDate, r.TraceAuthorID = TraceAuthorID, r.TraceDescription = TraceDescription,
    r.SenderName = SenderName, r.AgentID = AgentID, r.UpdateStatusDate = UpdateStatusDate, r.ApproximateWeight = ApproximateWeight
  WHERE r.ID = ID;
END //

CREATE PROCEDURE RequestGetByID(IN ID INT)
BEGIN
  SELECT v.* FROM RequestView v WHERE v.ID = ID;
END //

CREATE PROCEDURE RequestGetByUserID(IN UserID INT)
BEGIN
  SELECT v.* FROM RequestView v WHERE v.UserID = UserID ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE RequestGetByUserIDAndStatus(IN UserID INT, IN StatusID INT)
BEGIN
  SELECT v.* FROM RequestView v WHERE v.UserID = UserID AND v.StatusID = StatusID ORDER BY v.CreateDate DESC, v.ID DESC;
END //

-- Contragents are matched as the request's client or its agent.
CREATE PROCEDURE RequestGetByContragentsAndStatuses(IN Contragents TEXT, IN Statuses TEXT)
BEGIN
  SELECT v.* FROM RequestView v
  WHERE (IdInList(v.ClientID, Contragents) OR IdInList(v.AgentID, Contragents)) AND IdInList(v.StatusID, Statuses)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

-- A NULL ClientID leaves the client open.
CREATE PROCEDURE RequestGetByClientIDAndPlaceFromAndStatuses(IN ClientID INT, IN StatusesIDs TEXT, IN PlaceID INT,
  IN PlaceScope VARCHAR(20), IN LoadingDateTimeFrom DATETIME, IN LoadingDateTimeTo DATETIME)
BEGIN
  SELECT v.* FROM RequestView v
  WHERE (ClientID IS NULL OR v.ClientID = ClientID) AND IdInList(v.StatusID, StatusesIDs)
    AND PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceID, PlaceScope)
    AND v.LoadingDateTime BETWEEN LoadingDateTimeFrom AND LoadingDateTimeTo
  ORDER BY v.LoadingDateTime, v.ID;
END //

CREATE PROCEDURE RequestGetByClientIDAndStatusAndPlaceFrom(IN ClientID INT, IN StatusID INT, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20))
BEGIN
  SELECT v.* FROM RequestView v
  WHERE (ClientID IS NULL OR v.ClientID = ClientID) AND v.StatusID = StatusID
    AND PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

-- Date bounds apply to the creation date, both inclusive; a NULL bound is open.
CREATE PROCEDURE RequestGetByPlaceFrom(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN StartDate DATETIME, IN EndDate DATETIME)
BEGIN
  SELECT v.* FROM RequestView v
  WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
    AND (StartDate IS NULL OR v.CreateDate >= StartDate) AND (EndDate IS NULL OR v.CreateDate <= EndDate)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

-- A request goes to a place when one of its bills does.
CREATE PROCEDURE RequestGetByPlaceTo(IN PlaceToID INT, IN PlaceToScope VARCHAR(20), IN StartDate DATETIME, IN EndDate DATETIME)
BEGIN
  SELECT v.* FROM RequestView v
  WHERE EXISTS (SELECT 1 FROM Bill b WHERE b.RequestID = v.ID AND PlaceWithin(b.PlaceToID, b.PlaceToScope, PlaceToID, PlaceToScope))
    AND (StartDate IS NULL OR v.CreateDate >= StartDate) AND (EndDate IS NULL OR v.CreateDate <= EndDate)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE RequestGetByPlaceFromAndPlaceTo(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT,
  IN PlaceToScope VARCHAR(20), IN StartDate DATETIME, IN EndDate DATETIME)
BEGIN
  SELECT v.* FROM RequestView v
  WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
    AND EXISTS (SELECT 1 FROM Bill b WHERE b.RequestID = v.ID AND PlaceWithin(b.PlaceToID, b.PlaceToScope, PlaceToID, PlaceToScope))
    AND (StartDate IS NULL OR v.CreateDate >= StartDate) AND (EndDate IS NULL OR v.CreateDate <= EndDate)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE RequestGetByPlaceFromAndPlaceToAndStatus(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT,
  IN PlaceToScope VARCHAR(20), IN StatusID INT)
BEGIN
  SELECT v.* FROM RequestView v
  WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope) AND v.StatusID = StatusID
    AND EXISTS (SELECT 1 FROM Bill b WHERE b.RequestID = v.ID AND PlaceWithin(b.PlaceToID, b.PlaceToScope, PlaceToID, PlaceToScope))
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE RequestGetByPlaceFromAndStatus(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN StatusID INT)
BEGIN
  SELECT v.* FROM RequestView v
  WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope) AND v.StatusID = StatusID
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE RequestGetByPlaceToAndStatus(IN PlaceToID INT, IN PlaceToScope VARCHAR(20), IN StatusID INT)
BEGIN
  SELECT v.* FROM RequestView v
  WHERE v.StatusID = StatusID
    AND EXISTS (SELECT 1 FROM Bill b WHERE b.RequestID = v.ID AND PlaceWithin(b.PlaceToID, b.PlaceToScope, PlaceToID, PlaceToScope))
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE RequestGetByStatuses(IN Statuses TEXT)
BEGIN
  SELECT v.* FROM RequestView v WHERE IdInList(v.StatusID, Statuses) ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE RequestGetByStatusesAndCreateDateInterval(IN Statuses TEXT, IN StartDate DATETIME, IN EndDate DATETIME)
BEGIN
  SELECT v.* FROM RequestView v
  WHERE IdInList(v.StatusID, Statuses) AND v.CreateDate BETWEEN StartDate AND EndDate
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

-- Requests the agent carried out in the period (created then, no longer active) whose last invoice of this
-- agent (RequestInAgentInvoice, part 4), if any, is closed with trace.
CREATE PROCEDURE RequestGetAvaliableToAgentInvoice(IN AgentID INT, IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  SELECT v.* FROM RequestView v
  WHERE v.AgentID = AgentID AND v.CreateDate BETWEEN DateFrom AND DateTo AND v.StatusIsActive = 0
    AND IFNULL((SELECT s.Articul FROM RequestInAgentInvoice ri JOIN AgentInvoice ai ON ai.ID = ri.AgentInvoiceID
                JOIN Status s ON s.ID = ai.StatusID WHERE ri.RequestID = v.ID AND ai.AgentID = AgentID
                ORDER BY ai.CreateDate DESC, ai.ID DESC LIMIT 1), 'closewithtrace') = 'closewithtrace'
  ORDER BY v.CreateDate, v.ID;
END //

DELIMITER ;
