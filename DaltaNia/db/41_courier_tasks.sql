-- Courier tasks: a pickup of a request or a delivery of a bill (CourierTaskManager),
-- and the reasons a task can fail (CourierTaskFailReasonManager).
-- Status is the text 'Active', 'Success' or 'Failure'; ObjectScope is 'Request' or 'Bill'.

CREATE TABLE CourierTask (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ObjectID INT NOT NULL,
  ObjectScope VARCHAR(20) NOT NULL,
  ObjectIDDisplay VARCHAR(255) NULL,
  ManagerID INT NOT NULL,
  CourierID INT NOT NULL,
  IsDelivery BOOLEAN NOT NULL,
  Status VARCHAR(20) NOT NULL,
  Address TEXT NULL,
  Comment TEXT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  ExecutionDate DATETIME NOT NULL,
  CloseDate DATETIME NULL,
  ExecutedDate DATETIME NULL,
  PlaceID INT NOT NULL,
  PlaceScope VARCHAR(20) NOT NULL,
  ContactName VARCHAR(255) NULL,
  ContactEMail VARCHAR(255) NULL,
  ContactPhone VARCHAR(255) NULL,
  ContactCompany VARCHAR(255) NULL,
  IsHighPriority BOOLEAN NOT NULL DEFAULT 0,
  Description TEXT NULL,
  PaySumm DOUBLE NULL,
  Weight DOUBLE NULL,
  NumberOfSeats INT NULL,
  ClientLFP VARCHAR(255) NULL,
  KEY (ObjectID, ObjectScope),
  KEY (CourierID),
  KEY (ManagerID)
);

CREATE TABLE CourierTaskFailReason (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  Description TEXT NULL,
  IsDelivery BOOLEAN NOT NULL DEFAULT 0,
  IsTrace BOOLEAN NOT NULL DEFAULT 0
);

INSERT INTO CourierTaskFailReason (Name, Description, IsDelivery, IsTrace) VALUES
('Получатель отсутствует в момент доставки', NULL, 1, 0),
('Офис или квартира получателя закрыты', NULL, 1, 0),
('Телефон получателя не отвечает', NULL, 1, 0),
('Неправильное название компании или контактного лица', NULL, 1, 1),
('Получатель переехал', NULL, 1, 1),
('Доставка перенесена по договоренности с получателем', NULL, 1, 0),
('Получатель отказался от груза', NULL, 1, 1),
('Отправитель отсутствует в момент забора', NULL, 0, 0),
('Груз не готов к отправке', NULL, 0, 0),
('Неверный адрес забора', NULL, 0, 1),
('Отправитель отменил заявку', NULL, 0, 1);

-- The cargo type CourierTaskModel.Add gives a return-documents bill, looked up by this name.
INSERT INTO CargoType (Name, HaveWeight, Position)
SELECT 'Business Pack', 1, 0 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM CargoType c WHERE c.Name = 'Business Pack');

DELIMITER //

-- Task rows with the place name, the courier's names and the agent of the task's request
-- (for a bill, the agent of the bill's request). Every reader procedure goes through here.
CREATE PROCEDURE CourierTaskSelect(IN ID INT, IN ObjectID INT, IN ObjectScope VARCHAR(20), IN CourierID INT,
  IN ManagerID INT, IN PlaceID INT, IN PlaceScope VARCHAR(20), IN IsDelivery BOOLEAN, IN Status VARCHAR(20),
  IN DateFrom DATETIME, IN DateTo DATETIME)
BEGIN
  SELECT t.*, PlaceName(t.PlaceID, t.PlaceScope) AS PlaceName,
    c.LastName AS CourierLastName, c.FirstName AS CourierFirstName, c.Patronymic AS CourierPatronymic,
    r.AgentID
  FROM CourierTask t
  LEFT JOIN Courier c ON c.ID = t.CourierID
  LEFT JOIN Bill b ON t.ObjectScope = 'Bill' AND b.ID = t.ObjectID
  LEFT JOIN Request r ON r.ID = b.RequestID OR (t.ObjectScope = 'Request' AND r.ID = t.ObjectID)
  WHERE (ID IS NULL OR t.ID = ID)
    AND (ObjectID IS NULL OR (t.ObjectID = ObjectID AND t.ObjectScope = ObjectScope))
    AND (CourierID IS NULL OR t.CourierID = CourierID)
    AND (ManagerID IS NULL OR t.ManagerID = ManagerID)
    AND (PlaceID IS NULL OR PlaceWithin(t.PlaceID, t.PlaceScope, PlaceID, PlaceScope))
    AND (IsDelivery IS NULL OR t.IsDelivery = IsDelivery)
    AND (Status IS NULL OR t.Status = Status)
    AND (DateFrom IS NULL OR t.ExecutionDate >= DateFrom)
    AND (DateTo IS NULL OR t.ExecutionDate <= DateTo)
  ORDER BY t.ExecutionDate, t.ID;
END //

CREATE PROCEDURE CourierTaskAdd(IN ObjectID INT, IN ObjectScope VARCHAR(20), IN ManagerID INT, IN CourierID INT,
  IN IsDelivery BOOLEAN, IN Status VARCHAR(20), IN Address TEXT, IN ExecutionDate DATETIME, IN PlaceID INT,
  IN PlaceScope VARCHAR(20), IN IsHighPriority BOOLEAN, IN ContactName VARCHAR(255), IN ContactEMail VARCHAR(255),
  IN ContactPhone VARCHAR(255), IN Description TEXT, IN ContactCompany VARCHAR(255), IN PaySumm DOUBLE,
  IN Weight DOUBLE, IN NumberOfSeats INT, IN ObjectIDDisplay VARCHAR(255), OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO CourierTask (ObjectID, ObjectScope, ManagerID, CourierID, IsDelivery, Status, Address, ExecutionDate,
    PlaceID, PlaceScope, IsHighPriority, ContactName, ContactEMail, ContactPhone, Description, ContactCompany,
    PaySumm, Weight, NumberOfSeats, ObjectIDDisplay)
  VALUES (ObjectID, ObjectScope, ManagerID, CourierID, IsDelivery, Status, Address, ExecutionDate,
    PlaceID, PlaceScope, IsHighPriority, ContactName, ContactEMail, ContactPhone, Description, ContactCompany,
    PaySumm, Weight, NumberOfSeats, ObjectIDDisplay);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE CourierTaskUpd(IN ID INT, IN ObjectID INT, IN ObjectScope VARCHAR(20), IN ManagerID INT, IN CourierID INT,
  IN IsDelivery BOOLEAN, IN Status VARCHAR(20), IN Address TEXT, IN ExecutionDate DATETIME, IN PlaceID INT,
  IN PlaceScope VARCHAR(20), IN IsHighPriority BOOLEAN, IN ContactName VARCHAR(255), IN ContactEMail VARCHAR(255),
  IN ContactPhone VARCHAR(255), IN Description TEXT, IN Comment TEXT, IN CloseDate DATETIME,
  IN ContactCompany VARCHAR(255), IN PaySumm DOUBLE, IN Weight DOUBLE, IN NumberOfSeats INT,
  IN ExecutedDate DATETIME, IN ClientLFP VARCHAR(255))
BEGIN
  UPDATE CourierTask t SET t.ObjectID = ObjectID, t.ObjectScope = ObjectScope, t.ManagerID = ManagerID,
    t.CourierID = CourierID, t.IsDelivery = IsDelivery, t.Status = Status, t.Address = Address,
    t.ExecutionDate = ExecutionDate, t.PlaceID = PlaceID, t.PlaceScope = PlaceScope, t.IsHighPriority = IsHighPriority,
    t.ContactName = ContactName, t.ContactEMail = ContactEMail, t.ContactPhone = ContactPhone,
    t.Description = Description, t.Comment = Comment, t.CloseDate = CloseDate, t.ContactCompany = ContactCompany,
    t.PaySumm = PaySumm, t.Weight = Weight, t.NumberOfSeats = NumberOfSeats, t.ExecutedDate = ExecutedDate,
    t.ClientLFP = ClientLFP
  WHERE t.ID = ID;
END //

CREATE PROCEDURE CourierTaskDel(IN ID INT)
BEGIN
  DELETE t FROM CourierTask t WHERE t.ID = ID;
END //

CREATE PROCEDURE CourierTaskGetByID(IN ID INT)
BEGIN
  CALL CourierTaskSelect(ID, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE CourierTaskGetByObjectID(IN ObjectID INT, IN ObjectScope VARCHAR(20))
BEGIN
  CALL CourierTaskSelect(NULL, ObjectID, ObjectScope, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);
END //

-- Tasks of one courier and one direction to be executed between DateFrom and DateTo (both included).
CREATE PROCEDURE CourierTaskGetByCourierIDAndDateInterval(IN CourierID INT, IN DateFrom DATETIME, IN DateTo DATETIME,
  IN IsDelivery BOOLEAN)
BEGIN
  CALL CourierTaskSelect(NULL, NULL, NULL, CourierID, NULL, NULL, NULL, IsDelivery, NULL, DateFrom, DateTo);
END //

CREATE PROCEDURE CourierTaskGetByManagerID(IN ManagerID INT)
BEGIN
  CALL CourierTaskSelect(NULL, NULL, NULL, NULL, ManagerID, NULL, NULL, NULL, NULL, NULL, NULL);
END //

-- Tasks in the place or a place inside it, in one status.
CREATE PROCEDURE CourierTaskGetByPlaceIDAndStatus(IN PlaceID INT, IN PlaceScope VARCHAR(20), IN Status VARCHAR(20))
BEGIN
  CALL CourierTaskSelect(NULL, NULL, NULL, NULL, NULL, PlaceID, PlaceScope, NULL, Status, NULL, NULL);
END //

CREATE PROCEDURE CourierTaskGetByIsDeliveryAndStatus(IN IsDelivery BOOLEAN, IN Status VARCHAR(20))
BEGIN
  CALL CourierTaskSelect(NULL, NULL, NULL, NULL, NULL, NULL, NULL, IsDelivery, Status, NULL, NULL);
END //

CREATE PROCEDURE CourierTaskGetByPlaceID(IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  CALL CourierTaskSelect(NULL, NULL, NULL, NULL, NULL, PlaceID, PlaceScope, NULL, NULL, NULL, NULL);
END //

-- The task journal: tasks in the place, executed between the dates, of the listed agents
-- (';'-separated ids, NULL: all; a task on a bill belongs to the bill's consolidation agent, one on a
-- request to the request's agent), directions and statuses (';'-separated), of the manager
-- (0: every manager), matching SearchStr in id, object number, address, contact, company or courier;
-- ordered by OrderBy (ID, CREATEDATE, EXECUTIONDATE, STATUS, COURIER; ' DESC' reverses) and cut to
-- the 1-based rows RowNumberStart..RowNumberEnd (NULL: open).
CREATE PROCEDURE CourierTaskGetToCourierTasksJournal(IN PlaceID INT, IN PlaceScope VARCHAR(20), IN DateFrom DATETIME,
  IN DateTo DATETIME, IN RowNumberStart INT, IN RowNumberEnd INT, IN UserAgentsIDsStr TEXT, IN OrderBy VARCHAR(50),
  IN ShowTaskIsDelivery BOOLEAN, IN ShowTaskIsFence BOOLEAN, IN AvalStatuses VARCHAR(255), IN ManagerID INT,
  IN SearchStr VARCHAR(255))
BEGIN
  SELECT j.* FROM (
    SELECT t.*, PlaceName(t.PlaceID, t.PlaceScope) AS PlaceName,
      c.LastName AS CourierLastName, c.FirstName AS CourierFirstName, c.Patronymic AS CourierPatronymic, r.AgentID,
      ROW_NUMBER() OVER (ORDER BY
        CASE WHEN OrderBy = 'ID' THEN t.ID END,
        CASE WHEN OrderBy = 'ID DESC' THEN t.ID END DESC,
        CASE WHEN OrderBy = 'CREATEDATE' THEN t.CreateDate END,
        CASE WHEN OrderBy = 'CREATEDATE DESC' THEN t.CreateDate END DESC,
        CASE WHEN OrderBy = 'EXECUTIONDATE DESC' THEN t.ExecutionDate END DESC,
        CASE WHEN OrderBy = 'STATUS' THEN t.Status END,
        CASE WHEN OrderBy = 'STATUS DESC' THEN t.Status END DESC,
        CASE WHEN OrderBy = 'COURIER' THEN c.LastName END,
        CASE WHEN OrderBy = 'COURIER DESC' THEN c.LastName END DESC,
        t.ExecutionDate, t.ID) AS RowNumber
    FROM CourierTask t
    LEFT JOIN Courier c ON c.ID = t.CourierID
    LEFT JOIN BillView b ON t.ObjectScope = 'Bill' AND b.ID = t.ObjectID
    LEFT JOIN Request r ON r.ID = b.RequestID OR (t.ObjectScope = 'Request' AND r.ID = t.ObjectID)
    WHERE PlaceWithin(t.PlaceID, t.PlaceScope, PlaceID, PlaceScope)
      AND t.ExecutionDate >= DateFrom AND t.ExecutionDate <= DateTo
      AND (UserAgentsIDsStr IS NULL OR FIND_IN_SET(IF(t.ObjectScope = 'Bill', b.ConsolidationAgentID, r.AgentID),
           REPLACE(UserAgentsIDsStr, ';', ',')) > 0)
      AND ((t.IsDelivery AND ShowTaskIsDelivery) OR (NOT t.IsDelivery AND ShowTaskIsFence))
      AND FIND_IN_SET(t.Status, REPLACE(AvalStatuses, ';', ',')) > 0
      AND (ManagerID = 0 OR t.ManagerID = ManagerID)
      AND (SearchStr IS NULL OR CONCAT_WS(' ', t.ID, t.ObjectIDDisplay, t.Address, t.ContactName, t.ContactPhone,
           t.ContactCompany, c.LastName, c.FirstName, c.Patronymic) LIKE CONCAT('%', SearchStr, '%'))
  ) j
  WHERE j.RowNumber >= IFNULL(RowNumberStart, 0) AND (RowNumberEnd IS NULL OR j.RowNumber <= RowNumberEnd)
  ORDER BY j.RowNumber;
END //

CREATE PROCEDURE CourierTaskFailReasonAdd(IN Name VARCHAR(255), IN Description TEXT, IN IsDelivery BOOLEAN, IN IsTrace BOOLEAN)
BEGIN
  INSERT INTO CourierTaskFailReason (Name, Description, IsDelivery, IsTrace) VALUES (Name, Description, IsDelivery, IsTrace);
END //

CREATE PROCEDURE CourierTaskFailReasonDel(IN ID INT)
BEGIN
  DELETE f FROM CourierTaskFailReason f WHERE f.ID = ID;
END //

CREATE PROCEDURE CourierTaskFailReasonUpd(IN ID INT, IN Name VARCHAR(255), IN Description TEXT, IN IsDelivery BOOLEAN, IN IsTrace BOOLEAN)
BEGIN
  UPDATE CourierTaskFailReason f SET f.Name = Name, f.Description = Description, f.IsDelivery = IsDelivery, f.IsTrace = IsTrace
  WHERE f.ID = ID;
END //

CREATE PROCEDURE CourierTaskFailReasonGetByID(IN ID INT)
BEGIN
  SELECT f.* FROM CourierTaskFailReason f WHERE f.ID = ID;
END //

-- The reasons of delivery tasks (IsDelivery = 1) or of pickup tasks (0).
CREATE PROCEDURE CourierTaskFailReasonGetAll(IN IsDelivery BOOLEAN)
BEGIN
  SELECT f.* FROM CourierTaskFailReason f WHERE f.IsDelivery = IsDelivery ORDER BY f.ID;
END //

DELIMITER ;
