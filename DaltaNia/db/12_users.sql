-- Application users (UsersManager), roles and their binding to users (RoleManager), and the places a
-- user works in (UserInPlaceManager). UserID is the user's id as the rest of the code passes it
-- (author ids, UserInRole.UserID, UserInPlace.UserID); ID is the row's own key.

CREATE TABLE Users (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  UserID INT NOT NULL,
  Login VARCHAR(255) NOT NULL,
  DisplayName VARCHAR(255) NULL,
  UNIQUE KEY (UserID),
  KEY (Login)
);

CREATE TABLE Role (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Articul VARCHAR(100) NOT NULL
);

CREATE TABLE UserInRole (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  UserID INT NOT NULL,
  RoleID INT NOT NULL,
  KEY (UserID)
);

CREATE TABLE UserInPlace (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  UserID INT NOT NULL,
  PlaceID INT NOT NULL,
  PlaceScope VARCHAR(20) NOT NULL,
  IsResidentPlace BOOLEAN NULL,
  KEY (UserID),
  KEY (PlaceID, PlaceScope)
);

-- One role for each RoleArticul, as RoleManager.GetRoleArticulString writes it.
INSERT INTO Role (Articul) VALUES ('Agent'), ('Manager'), ('Storekeeper'), ('Finance'), ('Client'), ('Administrator'),
  ('OfficeManager'), ('BillController'), ('BillingManager'), ('ClientManager'), ('Operator');

DELIMITER //

CREATE PROCEDURE UsersGetByUserID(IN UserID INT)
BEGIN
  SELECT u.* FROM Users u WHERE u.UserID = UserID;
END //

CREATE PROCEDURE UsersGetAll()
BEGIN
  SELECT u.UserID, u.DisplayName FROM Users u ORDER BY u.DisplayName;
END //

CREATE PROCEDURE UsersGetByLogin(IN Login VARCHAR(255))
BEGIN
  SELECT u.* FROM Users u WHERE u.Login = Login;
END //

CREATE PROCEDURE UsersAddOrUpdate(IN UserID INT, IN Login VARCHAR(255), IN DisplayName VARCHAR(255))
BEGIN
  INSERT INTO Users (UserID, Login, DisplayName) VALUES (UserID, Login, DisplayName)
  ON DUPLICATE KEY UPDATE Login = VALUES(Login), DisplayName = VALUES(DisplayName);
END //

CREATE PROCEDURE RoleAdd(IN Articul VARCHAR(100))
BEGIN
  INSERT INTO Role (Articul) VALUES (Articul);
END //

CREATE PROCEDURE UserInRoleAdd(IN UserID INT, IN RoleID INT)
BEGIN
  INSERT INTO UserInRole (UserID, RoleID) VALUES (UserID, RoleID);
END //

CREATE PROCEDURE UserInRoleDel(IN UserID INT, IN RoleID INT)
BEGIN
  DELETE FROM UserInRole WHERE UserInRole.UserID = UserID AND UserInRole.RoleID = RoleID;
END //

CREATE PROCEDURE RoleGetAll()
BEGIN
  SELECT r.* FROM Role r ORDER BY r.ID;
END //

CREATE PROCEDURE RoleGetByUserID(IN UserID INT)
BEGIN
  SELECT DISTINCT r.* FROM Role r JOIN UserInRole ur ON ur.RoleID = r.ID WHERE ur.UserID = UserID ORDER BY r.ID;
END //

CREATE PROCEDURE RoleGetNotBindedRolesByUserID(IN UserID INT)
BEGIN
  SELECT r.* FROM Role r
  WHERE NOT EXISTS (SELECT 1 FROM UserInRole ur WHERE ur.RoleID = r.ID AND ur.UserID = UserID)
  ORDER BY r.ID;
END //

CREATE PROCEDURE RoleGetByID(IN ID INT)
BEGIN
  SELECT r.* FROM Role r WHERE r.ID = ID;
END //

CREATE PROCEDURE RoleGetByArticul(IN Articul VARCHAR(100))
BEGIN
  SELECT r.* FROM Role r WHERE r.Articul = Articul;
END //

CREATE PROCEDURE UserInPlaceAdd(IN UserID INT, IN PlaceID INT, IN PlaceScope VARCHAR(20), IN IsResidentPlace BOOLEAN)
BEGIN
  INSERT INTO UserInPlace (UserID, PlaceID, PlaceScope, IsResidentPlace) VALUES (UserID, PlaceID, PlaceScope, IsResidentPlace);
END //

CREATE PROCEDURE UserInPlaceUpd(IN ID INT, IN IsResidentPlace BOOLEAN)
BEGIN
  UPDATE UserInPlace p SET p.IsResidentPlace = IsResidentPlace WHERE p.ID = ID;
END //

CREATE PROCEDURE UserInPlaceDel(IN ID INT)
BEGIN
  DELETE FROM UserInPlace WHERE UserInPlace.ID = ID;
END //

-- Removes the user's bindings to the places inside the given one: a country's regions and cities,
-- or a region's cities.
CREATE PROCEDURE UserInPlaceDelAllNestedObjects(IN UserID INT, IN Scope VARCHAR(20), IN ObjectID INT)
BEGIN
  DELETE p FROM UserInPlace p
  WHERE p.UserID = UserID AND (
    (Scope = 'Country' AND p.PlaceScope = 'Region' AND p.PlaceID IN (SELECT r.ID FROM Region r WHERE r.CountryID = ObjectID))
    OR (Scope = 'Country' AND p.PlaceScope = 'City' AND p.PlaceID IN
        (SELECT c.ID FROM City c JOIN Region r ON r.ID = c.RegionID WHERE r.CountryID = ObjectID))
    OR (Scope = 'Region' AND p.PlaceScope = 'City' AND p.PlaceID IN (SELECT c.ID FROM City c WHERE c.RegionID = ObjectID)));
END //

CREATE PROCEDURE UserInPlaceGetByID(IN ID INT)
BEGIN
  SELECT p.*, PlaceName(p.PlaceID, p.PlaceScope) AS PlaceName, PlaceFullName(p.PlaceID, p.PlaceScope) AS FullPlaceName
  FROM UserInPlace p WHERE p.ID = ID;
END //

CREATE PROCEDURE UserInPlaceGetByPlaceIDAndUserID(IN UserID INT, IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  SELECT p.*, PlaceName(p.PlaceID, p.PlaceScope) AS PlaceName, PlaceFullName(p.PlaceID, p.PlaceScope) AS FullPlaceName
  FROM UserInPlace p WHERE p.UserID = UserID AND p.PlaceID = PlaceID AND p.PlaceScope = PlaceScope;
END //

CREATE PROCEDURE UserInPlaceGetByPlaceID(IN PlaceID INT, IN PlaceScope VARCHAR(20))
BEGIN
  SELECT p.*, PlaceName(p.PlaceID, p.PlaceScope) AS PlaceName, PlaceFullName(p.PlaceID, p.PlaceScope) AS FullPlaceName
  FROM UserInPlace p WHERE p.PlaceID = PlaceID AND p.PlaceScope = PlaceScope ORDER BY p.UserID;
END //

CREATE PROCEDURE UserInPlaceGetByUserID(IN UserID INT)
BEGIN
  SELECT p.*, PlaceName(p.PlaceID, p.PlaceScope) AS PlaceName, PlaceFullName(p.PlaceID, p.PlaceScope) AS FullPlaceName
  FROM UserInPlace p WHERE p.UserID = UserID ORDER BY PlaceFullName(p.PlaceID, p.PlaceScope);
END //

DELIMITER ;
