-- Agent tariffs (AgentTariffManager) with the services and cargo types they apply to, and carriers' routes
-- between two places (CarrierRoutesManager). Places are (ID, scope text) pairs.

CREATE TABLE AgentTariff (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ContragentID INT NOT NULL,
  Name VARCHAR(255) NOT NULL,
  PriceBase DOUBLE NOT NULL DEFAULT 0,
  PriceOneKilo DOUBLE NOT NULL DEFAULT 0,
  PriceNextKilo DOUBLE NOT NULL DEFAULT 0,
  DeliveryTimeMin INT NULL,
  DeliveryTimeMax INT NULL,
  PlaceID INT NOT NULL,
  PlaceScope VARCHAR(20) NOT NULL,
  IsDelivery BOOLEAN NOT NULL DEFAULT 0,
  KEY (ContragentID)
);

CREATE TABLE AgentTariffServiceBinding (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  TariffID INT NOT NULL,
  ServiceID INT NOT NULL,
  KEY (TariffID)
);

CREATE TABLE AgentTariffCargoTypeBinding (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  TariffID INT NOT NULL,
  CargoTypeID INT NOT NULL,
  KEY (TariffID)
);

CREATE TABLE CarrierRoutes (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ContragentID INT NOT NULL,
  RouteTypeID INT NOT NULL,
  PlaceFromID INT NOT NULL,
  PlaceFromScope VARCHAR(20) NOT NULL,
  PlaceToID INT NOT NULL,
  PlaceToScope VARCHAR(20) NOT NULL,
  MinWeight INT NOT NULL DEFAULT 0,
  MinWeightPrice DOUBLE NOT NULL DEFAULT 0,
  Step DOUBLE NOT NULL DEFAULT 0,
  StepPrice DOUBLE NOT NULL DEFAULT 0,
  DeliveryTimeMin INT NOT NULL DEFAULT 0,
  DeliveryTimeMax INT NOT NULL DEFAULT 0,
  KEY (ContragentID), KEY (PlaceFromID, PlaceToID)
);

DELIMITER //

-- BindedServices and BindedCargoTypes are packed "id,name;id,name" ('' when none), as AgentTariffManager parses them.
CREATE PROCEDURE AgentTariffSelect(IN ID INT, IN ContragentID INT)
BEGIN
  SELECT a.*, c.Name AS ContragentName, PlaceName(a.PlaceID, a.PlaceScope) AS PlaceName,
    COALESCE((SELECT GROUP_CONCAT(s.ID, ',', s.Name ORDER BY s.ID SEPARATOR ';') FROM AgentTariffServiceBinding b
      JOIN Service s ON s.ID = b.ServiceID WHERE b.TariffID = a.ID), '') AS BindedServices,
    COALESCE((SELECT GROUP_CONCAT(ct.ID, ',', ct.Name ORDER BY ct.ID SEPARATOR ';') FROM AgentTariffCargoTypeBinding b
      JOIN CargoType ct ON ct.ID = b.CargoTypeID WHERE b.TariffID = a.ID), '') AS BindedCargoTypes
  FROM AgentTariff a JOIN Contragent c ON c.ID = a.ContragentID
  WHERE (ID IS NULL OR a.ID = ID) AND (ContragentID IS NULL OR a.ContragentID = ContragentID)
  ORDER BY c.Name, a.Name, a.ID;
END //

CREATE PROCEDURE AgentTariffAdd(IN Name VARCHAR(255), IN ContragentID INT, IN PriceBase DOUBLE, IN PriceOneKilo DOUBLE, IN PriceNextKilo DOUBLE,
  IN DeliveryTimeMin INT, IN DeliveryTimeMax INT, IN PlaceID INT, IN PlaceScope VARCHAR(20), IN IsDelivery BOOLEAN, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO AgentTariff (Name, ContragentID, PriceBase, PriceOneKilo, PriceNextKilo, DeliveryTimeMin, DeliveryTimeMax, PlaceID, PlaceScope, IsDelivery)
  VALUES (Name, ContragentID, PriceBase, PriceOneKilo, PriceNextKilo, DeliveryTimeMin, DeliveryTimeMax, PlaceID, PlaceScope, IsDelivery);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE AgentTariffUpd(IN ID INT, IN Name VARCHAR(255), IN PriceBase DOUBLE, IN PriceOneKilo DOUBLE, IN PriceNextKilo DOUBLE,
  IN DeliveryTimeMin INT, IN DeliveryTimeMax INT, IN PlaceID INT, IN PlaceScope VARCHAR(20), IN IsDelivery BOOLEAN)
BEGIN
  UPDATE AgentTariff a SET a.Name = Name, a.PriceBase = PriceBase, a.PriceOneKilo = PriceOneKilo, a.PriceNextKilo = PriceNextKilo,
    a.DeliveryTimeMin = DeliveryTimeMin, a.DeliveryTimeMax = DeliveryTimeMax, a.PlaceID = PlaceID, a.PlaceScope = PlaceScope, a.IsDelivery = IsDelivery
  WHERE a.ID = ID;
END //

-- The tariff goes with its service and cargo-type bindings.
CREATE PROCEDURE AgentTariffDel(IN ID INT)
BEGIN
  DELETE b FROM AgentTariffServiceBinding b WHERE b.TariffID = ID;
  DELETE b FROM AgentTariffCargoTypeBinding b WHERE b.TariffID = ID;
  DELETE a FROM AgentTariff a WHERE a.ID = ID;
END //

CREATE PROCEDURE AgentTariffGetByID(IN ID INT)
BEGIN
  CALL AgentTariffSelect(ID, NULL);
END //

CREATE PROCEDURE AgentTariffGetByContragentID(IN ContragentID INT)
BEGIN
  CALL AgentTariffSelect(NULL, ContragentID);
END //

CREATE PROCEDURE AgentTariffGetAll()
BEGIN
  CALL AgentTariffSelect(NULL, NULL);
END //

CREATE PROCEDURE AgentTariffServiceBindingAdd(IN TariffID INT, IN ServiceID INT, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO AgentTariffServiceBinding (TariffID, ServiceID) VALUES (TariffID, ServiceID);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE AgentTariffServiceBindingDel(IN ID INT)
BEGIN
  DELETE b FROM AgentTariffServiceBinding b WHERE b.ID = ID;
END //

CREATE PROCEDURE AgentTariffServiceBindingGetByID(IN ID INT)
BEGIN
  SELECT b.* FROM AgentTariffServiceBinding b WHERE b.ID = ID;
END //

CREATE PROCEDURE AgentTariffServiceBindingGetByTariffID(IN TariffID INT)
BEGIN
  SELECT b.* FROM AgentTariffServiceBinding b WHERE b.TariffID = TariffID ORDER BY b.ID;
END //

CREATE PROCEDURE AgentTariffCargoTypeBindingAdd(IN TariffID INT, IN CargoTypeID INT, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO AgentTariffCargoTypeBinding (TariffID, CargoTypeID) VALUES (TariffID, CargoTypeID);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE AgentTariffCargoTypeBindingDel(IN ID INT)
BEGIN
  DELETE b FROM AgentTariffCargoTypeBinding b WHERE b.ID = ID;
END //

CREATE PROCEDURE AgentTariffCargoTypeBindingGetByID(IN ID INT)
BEGIN
  SELECT b.* FROM AgentTariffCargoTypeBinding b WHERE b.ID = ID;
END //

CREATE PROCEDURE AgentTariffCargoTypeBindingGetByTariffID(IN TariffID INT)
BEGIN
  SELECT b.* FROM AgentTariffCargoTypeBinding b WHERE b.TariffID = TariffID ORDER BY b.ID;
END //

-- A NULL filter matches every row; places match by id and scope together.
CREATE PROCEDURE CarrierRoutesSelect(IN ID INT, IN ContragentID INT, IN RouteTypeID INT, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20),
  IN PlaceToID INT, IN PlaceToScope VARCHAR(20))
BEGIN
  SELECT r.*, c.Name AS ContragentName, rt.Name AS RouteTypeName,
    PlaceName(r.PlaceFromID, r.PlaceFromScope) AS PlaceFromName, PlaceName(r.PlaceToID, r.PlaceToScope) AS PlaceToName
  FROM CarrierRoutes r JOIN Contragent c ON c.ID = r.ContragentID LEFT JOIN RouteType rt ON rt.ID = r.RouteTypeID
  WHERE (ID IS NULL OR r.ID = ID) AND (ContragentID IS NULL OR r.ContragentID = ContragentID) AND (RouteTypeID IS NULL OR r.RouteTypeID = RouteTypeID)
    AND (PlaceFromID IS NULL OR (r.PlaceFromID = PlaceFromID AND r.PlaceFromScope = PlaceFromScope))
    AND (PlaceToID IS NULL OR (r.PlaceToID = PlaceToID AND r.PlaceToScope = PlaceToScope))
  ORDER BY c.Name, r.MinWeightPrice, r.ID;
END //

CREATE PROCEDURE CarrierRoutesAdd(IN ContragentID INT, IN RouteTypeID INT, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT,
  IN PlaceToScope VARCHAR(20), IN MinWeight INT, IN MinWeightPrice DOUBLE, IN Step DOUBLE, IN StepPrice DOUBLE, IN DeliveryTimeMin INT,
  IN DeliveryTimeMax INT, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO CarrierRoutes (ContragentID, RouteTypeID, PlaceFromID, PlaceFromScope, PlaceToID, PlaceToScope, MinWeight, MinWeightPrice, Step, StepPrice,
    DeliveryTimeMin, DeliveryTimeMax)
  VALUES (ContragentID, RouteTypeID, PlaceFromID, PlaceFromScope, PlaceToID, PlaceToScope, MinWeight, MinWeightPrice, Step, StepPrice,
    DeliveryTimeMin, DeliveryTimeMax);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE CarrierRoutesUpd(IN ID INT, IN ContragentID INT, IN RouteTypeID INT, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT,
  IN PlaceToScope VARCHAR(20), IN MinWeight INT, IN MinWeightPrice DOUBLE, IN Step DOUBLE, IN StepPrice DOUBLE, IN DeliveryTimeMin INT, IN DeliveryTimeMax INT)
BEGIN
  UPDATE CarrierRoutes r SET r.ContragentID = ContragentID, r.RouteTypeID = RouteTypeID, r.PlaceFromID = PlaceFromID, r.PlaceFromScope = PlaceFromScope,
    r.PlaceToID = PlaceToID, r.PlaceToScope = PlaceToScope, r.MinWeight = MinWeight, r.MinWeightPrice = MinWeightPrice, r.Step = Step,
    r.StepPrice = StepPrice, r.DeliveryTimeMin = DeliveryTimeMin, r.DeliveryTimeMax = DeliveryTimeMax
  WHERE r.ID = ID;
END //

CREATE PROCEDURE CarrierRoutesDel(IN ID INT)
BEGIN
  DELETE r FROM CarrierRoutes r WHERE r.ID = ID;
END //

CREATE PROCEDURE CarrierRoutesGetByID(IN ID INT)
BEGIN
  CALL CarrierRoutesSelect(ID, NULL, NULL, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE CarrierRoutesGetByContragentID(IN ContragentID INT)
BEGIN
  CALL CarrierRoutesSelect(NULL, ContragentID, NULL, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE CarrierRoutesGetByPlaceFromAndPlaceTo(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT, IN PlaceToScope VARCHAR(20))
BEGIN
  CALL CarrierRoutesSelect(NULL, NULL, NULL, PlaceFromID, PlaceFromScope, PlaceToID, PlaceToScope);
END //

CREATE PROCEDURE CarrierRoutesGetByPlaceFromAndPlaceToAndContragent(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT,
  IN PlaceToScope VARCHAR(20), IN ContragentID INT)
BEGIN
  CALL CarrierRoutesSelect(NULL, ContragentID, NULL, PlaceFromID, PlaceFromScope, PlaceToID, PlaceToScope);
END //

CREATE PROCEDURE CarrierRoutesGetByPlaceFromAndPlaceToAndRouteType(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT,
  IN PlaceToScope VARCHAR(20), IN RouteTypeID INT)
BEGIN
  CALL CarrierRoutesSelect(NULL, NULL, RouteTypeID, PlaceFromID, PlaceFromScope, PlaceToID, PlaceToScope);
END //

CREATE PROCEDURE CarrierRoutesGetByPlaceFromAndPlaceToAndRouteTypeAndContragent(IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT,
  IN PlaceToScope VARCHAR(20), IN RouteTypeID INT, IN ContragentID INT)
BEGIN
  CALL CarrierRoutesSelect(NULL, ContragentID, RouteTypeID, PlaceFromID, PlaceFromScope, PlaceToID, PlaceToScope);
END //

DELIMITER ;
