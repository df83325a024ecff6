-- History and comments on requests, bills, consolidations, courier tasks, invoices and agent invoices
-- (HistoryManager, CommentsManager), the call log (LogManager) and the scheduled tasks (SheduledTasksManager).
-- Scope holds the text HistoryManager/CommentsManager.GetScopeString write. A request's lists also
-- show the entries of its bills. CommentsDel marks a comment deleted: CommentsManager.Del reads the
-- comment back by id after deleting it, and the lists hide it.

CREATE TABLE History (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ObjectID INT NOT NULL,
  Scope VARCHAR(50) NOT NULL,
  AuthorID INT NULL,
  Message TEXT NULL,
  ObjectIDDisplay VARCHAR(255) NULL,
  ShowToClient BOOLEAN NOT NULL DEFAULT 0,
  CreateDate DATETIME NOT NULL DEFAULT NOW(),
  KEY (ObjectID, Scope)
);

CREATE TABLE Comments (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ObjectID INT NOT NULL,
  Scope VARCHAR(50) NOT NULL,
  AuthorID INT NOT NULL,
  Comment TEXT NULL,
  IsPrivate BOOLEAN NOT NULL DEFAULT 0,
  ObjectIDDisplay VARCHAR(255) NULL,
  CreateDate DATETIME NOT NULL DEFAULT NOW(),
  DeleteDate DATETIME NULL,
  KEY (ObjectID, Scope)
);

CREATE TABLE Log (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Message TEXT NULL,
  UserID INT NULL,
  CreateDate DATETIME NOT NULL DEFAULT NOW()
);

CREATE TABLE SheduledTasks (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Articul VARCHAR(100) NOT NULL,
  IntervalType VARCHAR(20) NOT NULL,
  IntervalValue INT NOT NULL DEFAULT 1,
  LastExecuteDate DATETIME NULL
);

-- One task for each SheduledTasksArticul that SheduledTasksModel.RunTask runs.
INSERT INTO SheduledTasks (Articul, IntervalType, IntervalValue) VALUES ('CloseBills', 'Daily', 1), ('BillsDeliveryExpired', 'Hourly', 1);

DELIMITER //

CREATE PROCEDURE HistoryAdd(IN ObjectID INT, IN Scope VARCHAR(50), IN AuthorID INT, IN Message TEXT, IN ObjectIDDisplay VARCHAR(255), IN ShowToClient BOOLEAN)
BEGIN
  INSERT INTO History (ObjectID, Scope, AuthorID, Message, ObjectIDDisplay, ShowToClient)
  VALUES (ObjectID, Scope, AuthorID, Message, ObjectIDDisplay, ShowToClient);
END //

CREATE PROCEDURE HistoryGetByObjectID(IN ObjectID INT, IN Scope VARCHAR(50))
BEGIN
  SELECT h.* FROM History h WHERE h.ObjectID = ObjectID AND h.Scope = Scope ORDER BY h.CreateDate, h.ID;
END //

CREATE PROCEDURE HistoryGetByRequestID(IN RequestID INT)
BEGIN
  SELECT h.* FROM History h
  WHERE (h.Scope = 'Request' AND h.ObjectID = RequestID)
     OR (h.Scope = 'Bill' AND h.ObjectID IN (SELECT b.ID FROM Bill b WHERE b.RequestID = RequestID))
  ORDER BY h.CreateDate, h.ID;
END //

CREATE PROCEDURE HistoryGetByInvoiceID(IN InvoiceID INT)
BEGIN
  SELECT h.* FROM History h WHERE h.Scope = 'Invoice' AND h.ObjectID = InvoiceID ORDER BY h.CreateDate, h.ID;
END //

CREATE PROCEDURE HistoryGetByAgentInvoiceID(IN AgentInvoiceID INT)
BEGIN
  SELECT h.* FROM History h WHERE h.Scope = 'AgentInvoice' AND h.ObjectID = AgentInvoiceID ORDER BY h.CreateDate, h.ID;
END //

CREATE PROCEDURE HistoryGetByCourierTaskID(IN CourierTaskID INT)
BEGIN
  SELECT h.* FROM History h WHERE h.Scope = 'CourierTask' AND h.ObjectID = CourierTaskID ORDER BY h.CreateDate, h.ID;
END //

CREATE PROCEDURE HistoryGetByBillID(IN BillID INT)
BEGIN
  SELECT h.* FROM History h WHERE h.Scope = 'Bill' AND h.ObjectID = BillID ORDER BY h.CreateDate, h.ID;
END //

CREATE PROCEDURE HistoryGetByConsolidationID(IN ConsolidationID INT)
BEGIN
  SELECT h.* FROM History h WHERE h.Scope = 'Consolidation' AND h.ObjectID = ConsolidationID ORDER BY h.CreateDate, h.ID;
END //

CREATE PROCEDURE CommentsAdd(IN ObjectID INT, IN Scope VARCHAR(50), IN AuthorID INT, IN Comment TEXT, IN IsPrivate BOOLEAN, IN ObjectIDDisplay VARCHAR(255))
BEGIN
  INSERT INTO Comments (ObjectID, Scope, AuthorID, Comment, IsPrivate, ObjectIDDisplay)
  VALUES (ObjectID, Scope, AuthorID, Comment, IsPrivate, ObjectIDDisplay);
END //

CREATE PROCEDURE CommentsUpd(IN ID INT, IN Comment TEXT, IN IsPrivate BOOLEAN)
BEGIN
  UPDATE Comments c SET c.Comment = Comment, c.IsPrivate = IsPrivate WHERE c.ID = ID;
END //

CREATE PROCEDURE CommentsDel(IN ID INT)
BEGIN
  UPDATE Comments c SET c.DeleteDate = NOW() WHERE c.ID = ID;
END //

CREATE PROCEDURE CommentsGetByID(IN ID INT)
BEGIN
  SELECT c.* FROM Comments c WHERE c.ID = ID;
END //

CREATE PROCEDURE CommentsGetByObjectID(IN ObjectID INT, IN Scope VARCHAR(50))
BEGIN
  SELECT c.* FROM Comments c WHERE c.ObjectID = ObjectID AND c.Scope = Scope AND c.DeleteDate IS NULL ORDER BY c.CreateDate, c.ID;
END //

CREATE PROCEDURE CommentsGetByRequestID(IN RequestID INT)
BEGIN
  SELECT c.* FROM Comments c
  WHERE c.DeleteDate IS NULL AND ((c.Scope = 'Request' AND c.ObjectID = RequestID)
     OR (c.Scope = 'Bill' AND c.ObjectID IN (SELECT b.ID FROM Bill b WHERE b.RequestID = RequestID)))
  ORDER BY c.CreateDate, c.ID;
END //

CREATE PROCEDURE CommentsGetByCourierTaskID(IN CourierTaskID INT)
BEGIN
  SELECT c.* FROM Comments c WHERE c.Scope = 'CourierTask' AND c.ObjectID = CourierTaskID AND c.DeleteDate IS NULL ORDER BY c.CreateDate, c.ID;
END //

CREATE PROCEDURE CommentsGetByBillID(IN BillID INT)
BEGIN
  SELECT c.* FROM Comments c WHERE c.Scope = 'Bill' AND c.ObjectID = BillID AND c.DeleteDate IS NULL ORDER BY c.CreateDate, c.ID;
END //

CREATE PROCEDURE CommentsGetByInvoiceID(IN InvoiceID INT)
BEGIN
  SELECT c.* FROM Comments c WHERE c.Scope = 'Invoice' AND c.ObjectID = InvoiceID AND c.DeleteDate IS NULL ORDER BY c.CreateDate, c.ID;
END //

CREATE PROCEDURE CommentsGetByAgentInvoiceID(IN AgentInvoiceID INT)
BEGIN
  SELECT c.* FROM Comments c WHERE c.Scope = 'AgentInvoice' AND c.ObjectID = AgentInvoiceID AND c.DeleteDate IS NULL ORDER BY c.CreateDate, c.ID;
END //

CREATE PROCEDURE CommentsGetByConsolidationID(IN ConsolidationID INT)
BEGIN
  SELECT c.* FROM Comments c WHERE c.Scope = 'Consolidation' AND c.ObjectID = ConsolidationID AND c.DeleteDate IS NULL ORDER BY c.CreateDate, c.ID;
END //

CREATE PROCEDURE LogAdd(IN Message TEXT, IN UserID INT)
BEGIN
  INSERT INTO Log (Message, UserID) VALUES (Message, UserID);
END //

CREATE PROCEDURE SheduledTasksGetAll()
BEGIN
  SELECT s.* FROM SheduledTasks s ORDER BY s.ID;
END //

CREATE PROCEDURE SheduledTasksExecute(IN ID INT)
BEGIN
  UPDATE SheduledTasks s SET s.LastExecuteDate = NOW() WHERE s.ID = ID;
END //

DELIMITER ;
