-- Consolidations (ConsolidationManager, BillInConsolidationManager, ConsolidationSpecialMarkingManager):
-- bills packed together and sent from one place to another by an agent (tables in 31_bills.sql).
-- A bill leaves a consolidation by a real DELETE of its BillInConsolidation row.

CREATE TABLE ConsolidationSpecialMarking (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  Articul VARCHAR(50) NOT NULL,
  UNIQUE KEY (Articul)
);

CREATE TABLE ConsolidationInSpecialMarking (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ConsolidationID INT NOT NULL,
  SpecialMarkingID INT NOT NULL,
  UNIQUE KEY (ConsolidationID, SpecialMarkingID)
);

-- The markings SpecialMarkingTypes names (articuls as ConsolidationSpecialMarkingManager.GetArticul writes them).
INSERT INTO ConsolidationSpecialMarking (Name, Articul) VALUES
  ('Хрупкий груз', 'FragileGoods'),
  ('Беречь от света', 'ProtectFromLight'),
  ('Скоропортящийся груз', 'Perishable'),
  ('Беречь от влаги', 'ProtectFromMoisture'),
  ('Герметичная упаковка', 'HermeticallySealedPacking');

CREATE VIEW ConsolidationView AS
SELECT c.*, PlaceName(c.PlaceFromID, c.PlaceFromScope) AS FromName, PlaceName(c.PlaceToID, c.PlaceToScope) AS ToName,
  s.Name AS StatusName, s.Color AS StatusColor, s.IsActive AS StatusIsActive, s.IsTrace AS StatusIsTrace, s.Articul AS StatusArticul,
  ag.Name AS AgentName, cr.Name AS CarrierName, rt.Name AS RouteTypeName, t.Name AS TraceName
FROM Consolidation c
JOIN Status s ON s.ID = c.StatusID
LEFT JOIN Contragent ag ON ag.ID = c.AgentID
LEFT JOIN Contragent cr ON cr.ID = c.CarrierID
LEFT JOIN RouteType rt ON rt.ID = c.RouteTypeID
LEFT JOIN Trace t ON t.ID = c.TraceID;

DELIMITER //

CREATE PROCEDURE ConsolidationAdd(IN SealNumber VARCHAR(255), IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT,
  IN PlaceToScope VARCHAR(20), IN Weight DOUBLE, IN NumberOfSeats INT, IN StorekeeperID INT, IN Description TEXT, IN StatusID INT,
  IN AgentID INT, IN CarrierID INT, IN RouteTypeID INT, IN Price DOUBLE, IN DeliveryTimeMin INT, IN DeliveryTimeMax INT,
  IN Width DOUBLE, IN Height DOUBLE, IN Length DOUBLE, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO Consolidation (SealNumber, PlaceFromID, PlaceFromScope, PlaceToID, PlaceToScope, Weight, NumberOfSeats, StorekeeperID,
    Description, StatusID, AgentID, CarrierID, RouteTypeID, Price, DeliveryTimeMin, DeliveryTimeMax, Width, Height, Length)
  VALUES (SealNumber, PlaceFromID, PlaceFromScope, PlaceToID, PlaceToScope, Weight, NumberOfSeats, StorekeeperID,
    Description, StatusID, AgentID, CarrierID, RouteTypeID, Price, DeliveryTimeMin, DeliveryTimeMax, Width, Height, Length);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE ConsolidationAddFRID(IN ID INT, IN FRID INT)
BEGIN
  UPDATE Consolidation c SET c.FRID = FRID WHERE c.ID = ID;
END //

CREATE PROCEDURE ConsolidationUpd(IN ID INT, IN SealNumber VARCHAR(255), IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20),
  IN PlaceToID INT, IN PlaceToScope VARCHAR(20), IN Weight DOUBLE, IN NumberOfSeats INT, IN StorekeeperID INT, IN Description TEXT,
  IN StatusID INT, IN AgentID INT, IN CarrierID INT, IN RouteTypeID INT, IN Price DOUBLE, IN DeliveryTimeMin INT,
  IN DeliveryTimeMax INT, IN MinWeight INT, IN MinWeightPrice DOUBLE, IN Step DOUBLE, IN StepPrice DOUBLE,
  IN CarrierBillID VARCHAR(255), IN PrevStatusID INT, IN TraceID INT, IN TraceDate DATETIME, IN TraceAuthorID INT,
  IN TraceDescription TEXT, IN TransitDateTime DATETIME, IN Width DOUBLE, IN Height DOUBLE, IN Length DOUBLE,
  IN CloseDate DATETIME, IN ShipperID INT)
BEGIN
  UPDATE Consolidation c SET c.SealNumber = SealNumber, c.PlaceFromID = PlaceFromID, c.PlaceFromScope = PlaceFromScope,
    c.PlaceToID = PlaceToID, c.PlaceToScope = PlaceToScope, c.Weight = Weight, c.NumberOfSeats = NumberOfSeats,
    c.StorekeeperID = StorekeeperID, c.Description = Description, c.StatusID = StatusID, c.AgentID = AgentID,
    c.CarrierID = CarrierID, c.RouteTypeID = RouteTypeID, c.Price = Price, c.DeliveryTimeMin = DeliveryTimeMin,
    c.DeliveryTimeMax = DeliveryTimeMax, c.MinWeight = MinWeight, c.MinWeightPrice = MinWeightPrice, c.Step = Step,
    c.StepPrice = StepPrice, c.CarrierBillID = CarrierBillID, c.PrevStatusID = PrevStatusID, c.TraceID = TraceID,
    c.TraceDate = TraceDate, c.TraceAuthorID = TraceAuthorID, c.TraceDescription = TraceDescription,
    c.TransitDateTime = TransitDateTime, c.Width = Width, c.Height = Height, c.Length = Length, c.CloseDate = CloseDate,
    c.ShipperID = ShipperID
  WHERE c.ID = ID;
END //

CREATE PROCEDURE ConsolidationGetByID(IN ID INT)
BEGIN
  SELECT v.* FROM ConsolidationView v WHERE v.ID = ID;
END //

CREATE PROCEDURE ConsolidationGetByStatusID(IN StatusID INT)
BEGIN
  SELECT v.* FROM ConsolidationView v WHERE v.StatusID = StatusID ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE ConsolidationGetByStorekeeperID(IN StorekeeperID INT)
BEGIN
  SELECT v.* FROM ConsolidationView v WHERE v.StorekeeperID = StorekeeperID ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE ConsolidationGetByStorekeeperIDAndStatus(IN StorekeeperID INT, IN StatusID INT)
BEGIN
  SELECT v.* FROM ConsolidationView v WHERE v.StorekeeperID = StorekeeperID AND v.StatusID = StatusID
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE ConsolidationGetByPlaceFrom(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20))
BEGIN
  SELECT v.* FROM ConsolidationView v WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE ConsolidationGetByPlaceTo(IN PlaceToID INT, IN PlaceToScope VARCHAR(20))
BEGIN
  SELECT v.* FROM ConsolidationView v WHERE PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceToID, PlaceToScope)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE ConsolidationGetByPlaceFromAndPlaceTo(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT, IN PlaceToScope VARCHAR(20))
BEGIN
  SELECT v.* FROM ConsolidationView v
  WHERE PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
    AND PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceToID, PlaceToScope)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE ConsolidationGetByPlaceFromAndPlaceToAndStatus(IN StatusID INT, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20),
  IN PlaceToID INT, IN PlaceToScope VARCHAR(20))
BEGIN
  SELECT v.* FROM ConsolidationView v
  WHERE v.StatusID = StatusID AND PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
    AND PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceToID, PlaceToScope)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

CREATE PROCEDURE ConsolidationGetByPlaceFromAndPlaceToAndStatusAndAgent(IN StatusID INT, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20),
  IN PlaceToID INT, IN PlaceToScope VARCHAR(20), IN AgentID INT)
BEGIN
  SELECT v.* FROM ConsolidationView v
  WHERE v.StatusID = StatusID AND v.AgentID = AgentID AND PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceFromID, PlaceFromScope)
    AND PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceToID, PlaceToScope)
  ORDER BY v.CreateDate DESC, v.ID DESC;
END //

-- Storekeeper's journal: consolidations leaving or arriving at the place, created in the interval; NULL
-- status and search filters are open (the search looks in the seal number, description, agent, carrier,
-- carrier bill and the public numbers of the bills inside); a NULL agent list (an administrator) shows all,
-- else only the listed agents' consolidations and the storekeeper's own. OrderBy: 'Status' (default),
-- 'CreateDate', 'Agent' or 'ID'; rows RowNumberStart..RowNumberEnd (1-based, inclusive).
CREATE PROCEDURE ConsolidationGetByPlaceFromAndPlaceTo_StorekeeperJournal(IN DateFrom DATETIME, IN DateTo DATETIME, IN PlaceID INT,
  IN PlaceScope VARCHAR(20), IN RowNumberStart INT, IN RowNumberEnd INT, IN AvaliableStatusIDsStr TEXT, IN SearchStr VARCHAR(255),
  IN UserAgentsIDsStr TEXT, IN StorekeeperID INT, IN OrderBy VARCHAR(50))
BEGIN
  SELECT p.* FROM (
    SELECT v.*, ROW_NUMBER() OVER (ORDER BY
        CASE UPPER(IFNULL(OrderBy, 'STATUS')) WHEN 'STATUS' THEN v.StatusName WHEN 'AGENT' THEN v.AgentName ELSE '' END,
        CASE UPPER(IFNULL(OrderBy, 'STATUS')) WHEN 'ID' THEN v.ID ELSE 0 END,
        v.CreateDate DESC, v.ID DESC) AS RowNumber
    FROM ConsolidationView v
    WHERE (PlaceWithin(v.PlaceFromID, v.PlaceFromScope, PlaceID, PlaceScope) OR PlaceWithin(v.PlaceToID, v.PlaceToScope, PlaceID, PlaceScope))
      AND v.CreateDate BETWEEN DateFrom AND DateTo
      AND (AvaliableStatusIDsStr IS NULL OR IdInList(v.StatusID, AvaliableStatusIDsStr))
      AND (SearchStr IS NULL OR TRIM(SearchStr) = ''
           OR CONCAT_WS(' ', v.ID, v.SealNumber, v.Description, v.AgentName, v.CarrierName, v.CarrierBillID) LIKE CONCAT('%', TRIM(SearchStr), '%')
           OR EXISTS (SELECT 1 FROM BillInConsolidation bic JOIN Bill b ON b.ID = bic.BillID
                      WHERE bic.ConsolidationID = v.ID AND b.IDPub LIKE CONCAT('%', TRIM(SearchStr), '%')))
      AND (UserAgentsIDsStr IS NULL OR IdInList(v.AgentID, UserAgentsIDsStr) OR v.StorekeeperID = StorekeeperID)
  ) p
  WHERE p.RowNumber >= IFNULL(RowNumberStart, 1) AND (RowNumberEnd IS NULL OR p.RowNumber <= RowNumberEnd)
  ORDER BY p.RowNumber;
END //

CREATE PROCEDURE ConsolidationInSpecialMarkingAdd(IN ConsolidationID INT, IN SpecialMarkingID INT)
BEGIN
  INSERT IGNORE INTO ConsolidationInSpecialMarking (ConsolidationID, SpecialMarkingID) VALUES (ConsolidationID, SpecialMarkingID);
END //

CREATE PROCEDURE ConsolidationInSpecialMarkingDel(IN ConsolidationID INT, IN SpecialMarkingID INT)
BEGIN
  DELETE FROM ConsolidationInSpecialMarking
  WHERE ConsolidationInSpecialMarking.ConsolidationID = ConsolidationID AND ConsolidationInSpecialMarking.SpecialMarkingID = SpecialMarkingID;
END //

CREATE PROCEDURE ConsolidationSpecialMarkingGetAll()
BEGIN
  SELECT m.* FROM ConsolidationSpecialMarking m ORDER BY m.ID;
END //

CREATE PROCEDURE ConsolidationSpecialMarkingGetByID(IN ID INT)
BEGIN
  SELECT m.* FROM ConsolidationSpecialMarking m WHERE m.ID = ID;
END //

CREATE PROCEDURE ConsolidationSpecialMarkingGetByArticul(IN Articul VARCHAR(50))
BEGIN
  SELECT m.* FROM ConsolidationSpecialMarking m WHERE m.Articul = Articul;
END //

CREATE PROCEDURE ConsolidationSpecialMarkingGetByConsolidationID(IN ConsolidationID INT)
BEGIN
  SELECT m.* FROM ConsolidationSpecialMarking m JOIN ConsolidationInSpecialMarking cm ON cm.SpecialMarkingID = m.ID
  WHERE cm.ConsolidationID = ConsolidationID ORDER BY m.ID;
END //

CREATE PROCEDURE BillInConsolidationAdd(IN BillID INT, IN ConsolidationID INT, IN StorekeeperID INT, IN Description TEXT)
BEGIN
  INSERT INTO BillInConsolidation (BillID, ConsolidationID, StorekeeperID, Description) VALUES (BillID, ConsolidationID, StorekeeperID, Description);
END //

CREATE PROCEDURE BillInConsolidationDel(IN ID INT)
BEGIN
  DELETE FROM BillInConsolidation WHERE BillInConsolidation.ID = ID;
END //

CREATE PROCEDURE BillinConsolidationGetByID(IN ID INT)
BEGIN
  SELECT bic.* FROM BillInConsolidation bic WHERE bic.ID = ID;
END //

-- The manager keeps the last row read: the bill's latest link comes last.
CREATE PROCEDURE BillinConsolidationGetByBillID(IN BillID INT)
BEGIN
  SELECT bic.* FROM BillInConsolidation bic WHERE bic.BillID = BillID ORDER BY bic.ID;
END //

CREATE PROCEDURE BillinConsolidationGetByConsolidationID(IN ConsolidationID INT)
BEGIN
  SELECT bic.* FROM BillInConsolidation bic WHERE bic.ConsolidationID = ConsolidationID ORDER BY bic.ID;
END //

DELIMITER ;
