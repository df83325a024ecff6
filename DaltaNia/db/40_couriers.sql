-- Couriers, their class tree and the places they serve (CourierManager, CourierTreeManager, CourierInPlaceManager).
-- A courier is deleted by CourierUpd with a DeleteDate; ShowDel = 1 shows deleted couriers too.
-- A place is served when it lies inside a courier's place: PlaceWithin() (30_requests.sql).

CREATE TABLE CourierTree (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ParID INT NULL,
  Name VARCHAR(255) NOT NULL,
  Description TEXT NULL,
  Position INT NOT NULL DEFAULT 0,
  KEY (ParID)
);

CREATE TABLE Courier (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  CourierTreeID INT NULL,
  LastName VARCHAR(255) NOT NULL,
  FirstName VARCHAR(255) NULL,
  Patronymic VARCHAR(255) NULL,
  Description TEXT NULL,
  DeleteDate DATETIME NULL,
  KEY (CourierTreeID)
);

CREATE TABLE CourierInPlace (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  CourierID INT NOT NULL,
  PlaceID INT NOT NULL,
  PlaceScope VARCHAR(20) NOT NULL,
  KEY (CourierID),
  KEY (PlaceID, PlaceScope)
);

DELIMITER //

CREATE PROCEDURE CourierAdd(IN CourierTreeID INT, IN LastName VARCHAR(255), IN FirstName VARCHAR(255),
  IN Patronymic VARCHAR(255), IN Description TEXT)
BEGIN
  INSERT INTO Courier (CourierTreeID, LastName, FirstName, Patronymic, Description)
  VALUES (CourierTreeID, LastName, FirstName, Patronymic, Description);
END //

CREATE PROCEDURE CourierUpd(IN ID INT, IN CourierTreeID INT, IN LastName VARCHAR(255), IN FirstName VARCHAR(255),
  IN Patronymic VARCHAR(255), IN Description TEXT, IN DeleteDate DATETIME)
BEGIN
  UPDATE Courier c SET c.CourierTreeID = CourierTreeID, c.LastName = LastName, c.FirstName = FirstName,
    c.Patronymic = Patronymic, c.Description = Description, c.DeleteDate = DeleteDate
  WHERE c.ID = ID;
END //

CREATE PROCEDURE CourierGetByID(IN ID INT, IN ShowDel BOOLEAN)
BEGIN
  SELECT c.* FROM Courier c WHERE c.ID = ID AND (ShowDel OR c.DeleteDate IS NULL);
END //

-- Couriers of one tree branch (NULL: couriers outside the tree) whose last name starts with Name.
CREATE PROCEDURE CourierGetByName(IN Name VARCHAR(255), IN ShowDel BOOLEAN, IN CourierTreeID INT)
BEGIN
  SELECT c.* FROM Courier c
  WHERE c.LastName LIKE CONCAT(Name, '%') AND c.CourierTreeID <=> CourierTreeID AND (ShowDel OR c.DeleteDate IS NULL)
  ORDER BY c.LastName, c.FirstName, c.Patronymic;
END //

-- Couriers serving a place inside the user's place (UserInPlaceID, UserInPlaceScope).
CREATE PROCEDURE CourierGetByUserInPlaceID(IN UserInPlaceID INT, IN ShowDel BOOLEAN, IN UserInPlaceScope VARCHAR(20))
BEGIN
  SELECT c.* FROM Courier c
  WHERE (ShowDel OR c.DeleteDate IS NULL)
    AND EXISTS (SELECT 1 FROM CourierInPlace p WHERE p.CourierID = c.ID
                AND PlaceWithin(p.PlaceID, p.PlaceScope, UserInPlaceID, UserInPlaceScope))
  ORDER BY c.LastName, c.FirstName, c.Patronymic;
END //

-- Couriers serving the place or a place inside it.
CREATE PROCEDURE CourierGetByPlaceID(IN PlaceID INT, IN ShowDel BOOLEAN, IN PlaceScope VARCHAR(20))
BEGIN
  SELECT c.* FROM Courier c
  WHERE (ShowDel OR c.DeleteDate IS NULL)
    AND EXISTS (SELECT 1 FROM CourierInPlace p WHERE p.CourierID = c.ID
                AND PlaceWithin(p.PlaceID, p.PlaceScope, PlaceID, PlaceScope))
  ORDER BY c.LastName, c.FirstName, c.Patronymic;
END //

CREATE PROCEDURE CourierGetByCourierTreeID(IN ShowDel BOOLEAN, IN CourierTreeID INT)
BEGIN
  SELECT c.* FROM Courier c WHERE c.CourierTreeID <=> CourierTreeID AND (ShowDel OR c.DeleteDate IS NULL)
  ORDER BY c.LastName, c.FirstName, c.Patronymic;
END //

-- Name holds any part of "last first patronymic".
CREATE PROCEDURE CourierSearchByName(IN Name VARCHAR(255), IN ShowDel BOOLEAN)
BEGIN
  SELECT c.* FROM Courier c
  WHERE CONCAT_WS(' ', c.LastName, c.FirstName, c.Patronymic) LIKE CONCAT('%', Name, '%') AND (ShowDel OR c.DeleteDate IS NULL)
  ORDER BY c.LastName, c.FirstName, c.Patronymic;
END //

-- Tree rows with the path of names from the root, the branch's own couriers and those of the whole subtree.
CREATE PROCEDURE CourierTreeSelect(IN Filter VARCHAR(20), IN ID INT, IN ParID INT, IN Name VARCHAR(255), IN Position INT)
BEGIN
  WITH RECURSIVE path AS (
    SELECT t.ID, t.ParID, CAST(t.Name AS CHAR(2000)) AS FullName FROM CourierTree t WHERE t.ParID IS NULL
    UNION ALL
    SELECT t.ID, t.ParID, CONCAT(p.FullName, ' / ', t.Name) FROM CourierTree t JOIN path p ON t.ParID = p.ID
  ), sub AS (
    SELECT t.ID AS RootID, t.ID FROM CourierTree t
    UNION ALL
    SELECT s.RootID, t.ID FROM CourierTree t JOIN sub s ON t.ParID = s.ID
  )
  SELECT t.*, p.FullName,
    CAST((SELECT COUNT(*) FROM Courier c WHERE c.CourierTreeID = t.ID AND c.DeleteDate IS NULL) AS INT) AS CouriersInBranch,
    CAST((SELECT COUNT(*) FROM sub s JOIN Courier c ON c.CourierTreeID = s.ID
          WHERE s.RootID = t.ID AND c.DeleteDate IS NULL) AS INT) AS TotalCouriers
  FROM CourierTree t LEFT JOIN path p ON p.ID = t.ID
  WHERE Filter = 'All'
     OR (Filter = 'ID' AND t.ID = ID)
     OR (Filter = 'Name' AND t.ParID <=> ParID AND t.Name = Name)
     OR (Filter = 'ParID' AND t.ParID <=> ParID)
     OR (Filter = 'Position' AND t.ParID <=> ParID AND t.Position = Position)
  ORDER BY p.FullName, t.Position;
END //

CREATE PROCEDURE CourierTreeAdd(IN ParID INT, IN Name VARCHAR(255), IN Description TEXT, IN Position INT)
BEGIN
  INSERT INTO CourierTree (ParID, Name, Description, Position) VALUES (ParID, Name, Description, Position);
END //

-- Removes the branch; its couriers stay, outside the tree.
CREATE PROCEDURE CourierTreeDel(IN ID INT)
BEGIN
  UPDATE Courier c SET c.CourierTreeID = NULL WHERE c.CourierTreeID = ID;
  DELETE t FROM CourierTree t WHERE t.ID = ID;
END //

CREATE PROCEDURE CourierTreeUpd(IN ID INT, IN ParID INT, IN Name VARCHAR(255), IN Description TEXT, IN Position INT)
BEGIN
  UPDATE CourierTree t SET t.ParID = ParID, t.Name = Name, t.Description = Description, t.Position = Position
  WHERE t.ID = ID;
END //

CREATE PROCEDURE CourierTreeGetByID(IN ID INT)
BEGIN
  CALL CourierTreeSelect('ID', ID, NULL, NULL, NULL);
END //

CREATE PROCEDURE CourierTreeGetByName(IN Name VARCHAR(255), IN ParID INT)
BEGIN
  CALL CourierTreeSelect('Name', NULL, ParID, Name, NULL);
END //

CREATE PROCEDURE CourierTreeGetAll()
BEGIN
  CALL CourierTreeSelect('All', NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE CourierTreeGetByParID(IN ParID INT)
BEGIN
  CALL CourierTreeSelect('ParID', NULL, ParID, NULL, NULL);
END //

CREATE PROCEDURE CourierTreeGetByPosition(IN ParID INT, IN Position INT)
BEGIN
  CALL CourierTreeSelect('Position', NULL, ParID, NULL, Position);
END //

CREATE PROCEDURE CourierTreeGetMaxPosition(IN ParID INT)
BEGIN
  SELECT MAX(t.Position) AS maxposition FROM CourierTree t WHERE t.ParID <=> ParID;
END //

CREATE PROCEDURE CourierInPlaceAdd(IN CourierID INT, IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  INSERT INTO CourierInPlace (CourierID, PlaceID, PlaceScope) VALUES (CourierID, PlaceID, PlaceScope);
END //

CREATE PROCEDURE CourierInPlaceDel(IN ID INT)
BEGIN
  DELETE p FROM CourierInPlace p WHERE p.ID = ID;
END //

-- Removes the courier's links to places inside the object (ObjectID, Scope), the object itself excluded.
CREATE PROCEDURE CourierInPlaceDelAllNestedObjects(IN CourierID INT, IN Scope VARCHAR(20), IN ObjectID INT)
BEGIN
  DELETE p FROM CourierInPlace p
  WHERE p.CourierID = CourierID AND UPPER(p.PlaceScope) <> UPPER(Scope)
    AND PlaceWithin(p.PlaceID, p.PlaceScope, ObjectID, Scope);
END //

CREATE PROCEDURE CourierInPlaceSelect(IN ID INT, IN CourierID INT, IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  SELECT p.*, CONCAT_WS(' ', c.LastName, c.FirstName, c.Patronymic) AS CourierLFP
  FROM CourierInPlace p JOIN Courier c ON c.ID = p.CourierID
  WHERE (ID IS NULL OR p.ID = ID) AND (CourierID IS NULL OR p.CourierID = CourierID)
    AND (PlaceID IS NULL OR (p.PlaceID = PlaceID AND p.PlaceScope = PlaceScope))
  ORDER BY p.ID;
END //

CREATE PROCEDURE CourierInPlaceGetByID(IN ID INT)
BEGIN
  CALL CourierInPlaceSelect(ID, NULL, NULL, NULL);
END //

CREATE PROCEDURE CourierInPlaceGetByPlaceIDAndCourierID(IN CourierID INT, IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  CALL CourierInPlaceSelect(NULL, CourierID, PlaceID, PlaceScope);
END //

CREATE PROCEDURE CourierInPlaceGetByCourierID(IN CourierID INT)
BEGIN
  CALL CourierInPlaceSelect(NULL, CourierID, NULL, NULL);
END //

DELIMITER ;
