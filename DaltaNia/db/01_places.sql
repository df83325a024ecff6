-- Places: countries, their regions and the regions' cities (CountryManager, RegionManager, CityManager).
-- Del marks a row deleted (DeleteDate); ShowDel = 1 shows such rows too.

CREATE TABLE Country (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  Position INT NOT NULL DEFAULT 0,
  IsRegionRequired BOOLEAN NOT NULL DEFAULT 0,
  DeleteDate DATETIME NULL
);

CREATE TABLE Region (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  CountryID INT NOT NULL,
  Name VARCHAR(255) NOT NULL,
  Position INT NOT NULL DEFAULT 0,
  DeleteDate DATETIME NULL,
  KEY (CountryID)
);

CREATE TABLE City (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  RegionID INT NOT NULL,
  Name VARCHAR(255) NOT NULL,
  Position INT NOT NULL DEFAULT 0,
  IsDefault BOOLEAN NOT NULL DEFAULT 0,
  DeleteDate DATETIME NULL,
  KEY (RegionID)
);

DELIMITER //

CREATE PROCEDURE CountryAdd(IN Name VARCHAR(255), IN Position INT, IN IsRegionRequired BOOLEAN)
BEGIN
  INSERT INTO Country (Name, Position, IsRegionRequired) VALUES (Name, Position, IsRegionRequired);
END //

CREATE PROCEDURE CountryUpd(IN ID INT, IN Name VARCHAR(255), IN Position INT, IN DeleteDate DATETIME, IN IsRegionRequired BOOLEAN)
BEGIN
  UPDATE Country c SET c.Name = Name, c.Position = Position, c.DeleteDate = DeleteDate, c.IsRegionRequired = IsRegionRequired
  WHERE c.ID = ID;
END //

CREATE PROCEDURE CountryGetById(IN ShowDel BOOLEAN, IN ID INT)
BEGIN
  SELECT c.* FROM Country c WHERE c.ID = ID AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CountryGetByPosition(IN Position INT, IN ShowDel BOOLEAN)
BEGIN
  SELECT c.* FROM Country c WHERE c.Position = Position AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CountryGetByName(IN ShowDel BOOLEAN, IN Name VARCHAR(255))
BEGIN
  SELECT c.* FROM Country c WHERE c.Name = Name AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CountrySearch(IN ShowDel BOOLEAN, IN Name VARCHAR(255))
BEGIN
  SELECT c.* FROM Country c WHERE c.Name LIKE CONCAT('%', Name, '%') AND (ShowDel OR c.DeleteDate IS NULL)
  ORDER BY c.Position, c.Name;
END //

CREATE PROCEDURE CountryDel(IN ID INT)
BEGIN
  UPDATE Country c SET c.DeleteDate = NOW() WHERE c.ID = ID;
END //

CREATE PROCEDURE CountryGetMaxPosition(IN ShowDel BOOLEAN)
BEGIN
  SELECT MAX(c.Position) AS maxposition FROM Country c WHERE ShowDel OR c.DeleteDate IS NULL;
END //

CREATE PROCEDURE CountryGetAll(IN ShowDel BOOLEAN)
BEGIN
  SELECT c.* FROM Country c WHERE ShowDel OR c.DeleteDate IS NULL ORDER BY c.Position, c.Name;
END //

CREATE PROCEDURE RegionAdd(IN CountryID INT, IN Name VARCHAR(255), IN Position INT, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO Region (CountryID, Name, Position) VALUES (CountryID, Name, Position);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE RegionUpd(IN ID INT, IN CountryID INT, IN Name VARCHAR(255), IN Position INT, IN DeleteDate DATETIME)
BEGIN
  UPDATE Region r SET r.CountryID = CountryID, r.Name = Name, r.Position = Position, r.DeleteDate = DeleteDate
  WHERE r.ID = ID;
END //

CREATE PROCEDURE RegionGetById(IN ShowDel BOOLEAN, IN ID INT)
BEGIN
  SELECT r.* FROM Region r WHERE r.ID = ID AND (ShowDel OR r.DeleteDate IS NULL);
END //

CREATE PROCEDURE RegionSearch(IN Name VARCHAR(255), IN ShowDel BOOLEAN)
BEGIN
  SELECT r.* FROM Region r WHERE r.Name LIKE CONCAT('%', Name, '%') AND (ShowDel OR r.DeleteDate IS NULL)
  ORDER BY r.Position, r.Name;
END //

CREATE PROCEDURE RegionGetByPosition(IN ShowDel BOOLEAN, IN Position INT, IN CountryID INT)
BEGIN
  SELECT r.* FROM Region r WHERE r.Position = Position AND r.CountryID = CountryID AND (ShowDel OR r.DeleteDate IS NULL);
END //

CREATE PROCEDURE RegionDel(IN ID INT)
BEGIN
  UPDATE Region r SET r.DeleteDate = NOW() WHERE r.ID = ID;
END //

-- A null CountryID lists the regions of every country.
CREATE PROCEDURE RegionGetByCountryId(IN ShowDel BOOLEAN, IN CountryID INT)
BEGIN
  SELECT r.* FROM Region r WHERE (CountryID IS NULL OR r.CountryID = CountryID) AND (ShowDel OR r.DeleteDate IS NULL)
  ORDER BY r.Position, r.Name;
END //

CREATE PROCEDURE RegionGetMaxPosition(IN ShowDel BOOLEAN, IN CountryID INT)
BEGIN
  SELECT MAX(r.Position) AS maxposition FROM Region r WHERE r.CountryID = CountryID AND (ShowDel OR r.DeleteDate IS NULL);
END //

CREATE PROCEDURE CityAdd(IN RegionID INT, IN Name VARCHAR(255), IN Position INT, IN IsDefault BOOLEAN)
BEGIN
  INSERT INTO City (RegionID, Name, Position, IsDefault) VALUES (RegionID, Name, Position, IsDefault);
END //

CREATE PROCEDURE CityUpd(IN ID INT, IN RegionID INT, IN Name VARCHAR(255), IN Position INT, IN IsDefault BOOLEAN, IN DeleteDate DATETIME)
BEGIN
  UPDATE City c SET c.RegionID = RegionID, c.Name = Name, c.Position = Position, c.IsDefault = IsDefault, c.DeleteDate = DeleteDate
  WHERE c.ID = ID;
END //

CREATE PROCEDURE CityGetById(IN ShowDel BOOLEAN, IN ID INT)
BEGIN
  SELECT c.* FROM City c WHERE c.ID = ID AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CityGetByPosition(IN ShowDel BOOLEAN, IN RegionID INT, IN Position INT)
BEGIN
  SELECT c.* FROM City c WHERE c.RegionID = RegionID AND c.Position = Position AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CityGetByName(IN ShowDel BOOLEAN, IN RegionID INT, IN Name VARCHAR(255))
BEGIN
  SELECT c.* FROM City c WHERE c.RegionID = RegionID AND c.Name = Name AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CityGetDefaultByRegionId(IN ShowDel BOOLEAN, IN RegionID INT)
BEGIN
  SELECT c.* FROM City c WHERE c.RegionID = RegionID AND c.IsDefault AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CityDel(IN ID INT)
BEGIN
  UPDATE City c SET c.DeleteDate = NOW() WHERE c.ID = ID;
END //

CREATE PROCEDURE CityGetByRegionId(IN ShowDel BOOLEAN, IN RegionID INT)
BEGIN
  SELECT c.* FROM City c WHERE c.RegionID = RegionID AND (ShowDel OR c.DeleteDate IS NULL) ORDER BY c.Position, c.Name;
END //

CREATE PROCEDURE CitySearch(IN ShowDel BOOLEAN, IN Name VARCHAR(255))
BEGIN
  SELECT c.* FROM City c WHERE c.Name LIKE CONCAT('%', Name, '%') AND (ShowDel OR c.DeleteDate IS NULL)
  ORDER BY c.Position, c.Name;
END //

CREATE PROCEDURE CityGetByCountryId(IN ShowDel BOOLEAN, IN CountryID INT)
BEGIN
  SELECT c.* FROM City c JOIN Region r ON r.ID = c.RegionID
  WHERE r.CountryID = CountryID AND (ShowDel OR c.DeleteDate IS NULL) ORDER BY c.Position, c.Name;
END //

CREATE PROCEDURE CityGetAll(IN ShowDel BOOLEAN)
BEGIN
  SELECT c.* FROM City c WHERE ShowDel OR c.DeleteDate IS NULL ORDER BY c.Position, c.Name;
END //

CREATE PROCEDURE CityGetMaxPosition(IN ShowDel BOOLEAN, IN RegionID INT)
BEGIN
  SELECT MAX(c.Position) AS maxposition FROM City c WHERE c.RegionID = RegionID AND (ShowDel OR c.DeleteDate IS NULL);
END //

-- The name of a place given by id and scope ('City', 'Region', 'Country'), for the mappers that
-- read a place's name (PlaceName, FromName, ToName, ...).
CREATE FUNCTION PlaceName(PlaceID INT, PlaceScope VARCHAR(50)) RETURNS VARCHAR(255) READS SQL DATA
BEGIN
  RETURN CASE UPPER(PlaceScope)
    WHEN 'CITY' THEN (SELECT c.Name FROM City c WHERE c.ID = PlaceID)
    WHEN 'REGION' THEN (SELECT r.Name FROM Region r WHERE r.ID = PlaceID)
    WHEN 'COUNTRY' THEN (SELECT n.Name FROM Country n WHERE n.ID = PlaceID)
  END;
END //

-- The full name of a place: country, region and city, comma-separated (FullPlaceName, FullFromName, ...).
CREATE FUNCTION PlaceFullName(PlaceID INT, PlaceScope VARCHAR(50)) RETURNS VARCHAR(800) READS SQL DATA
BEGIN
  RETURN CASE UPPER(PlaceScope)
    WHEN 'CITY' THEN (SELECT CONCAT_WS(', ', n.Name, r.Name, c.Name) FROM City c
                      JOIN Region r ON r.ID = c.RegionID JOIN Country n ON n.ID = r.CountryID WHERE c.ID = PlaceID)
    WHEN 'REGION' THEN (SELECT CONCAT_WS(', ', n.Name, r.Name) FROM Region r
                        JOIN Country n ON n.ID = r.CountryID WHERE r.ID = PlaceID)
    WHEN 'COUNTRY' THEN (SELECT n.Name FROM Country n WHERE n.ID = PlaceID)
  END;
END //

DELIMITER ;
