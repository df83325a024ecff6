-- Services (ServiceManager), their extra services, zones with the places bound to them, the zone matrix,
-- tariffs by zone and cargo type, delivery times; services bound to counterparties with their discounts.
-- Places are (ID, scope text 'City'/'Region'/'Country') pairs. Service.Del marks DeleteDate; the others delete.

CREATE TABLE Service (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  Position INT NOT NULL DEFAULT 0,
  IsGeneral BOOLEAN NOT NULL DEFAULT 0,
  InsurancePercent DOUBLE NOT NULL DEFAULT 0,
  PalletPrice DOUBLE NOT NULL DEFAULT 0,
  SortPrice DOUBLE NOT NULL DEFAULT 0,
  PackPrice DOUBLE NOT NULL DEFAULT 0,
  ReturnDocumentsPrice DOUBLE NOT NULL DEFAULT 0,
  EmptyTravelPrice DOUBLE NOT NULL DEFAULT 0,
  CODPercent DOUBLE NOT NULL DEFAULT 0,
  TariffContainsServiceID INT NULL,
  DeleteDate DATETIME NULL
);

CREATE TABLE ExServiceBinding (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceID INT NOT NULL,
  ExServiceArticul VARCHAR(50) NOT NULL,
  ComputeByServiceTarif BOOLEAN NOT NULL DEFAULT 0,
  IsPrivate BOOLEAN NOT NULL DEFAULT 0,
  KEY (ServiceID)
);

CREATE TABLE ServiceZone (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceID INT NOT NULL,
  Name VARCHAR(255) NOT NULL,
  KEY (ServiceID)
);

CREATE TABLE ServiceZoneBinding (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ZoneID INT NOT NULL,
  ObjectID INT NOT NULL,
  Scope VARCHAR(20) NOT NULL,
  KEY (ZoneID), KEY (ObjectID, Scope)
);

CREATE TABLE ServiceZoneMatrix (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceID INT NOT NULL,
  ZoneFromID INT NOT NULL,
  ZoneToID INT NOT NULL,
  ZoneResultID INT NOT NULL,
  KEY (ServiceID), KEY (ZoneFromID, ZoneToID)
);

CREATE TABLE ServiceTarif (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ZoneID INT NOT NULL,
  CargoTypeID INT NOT NULL,
  PriceBase DOUBLE NOT NULL DEFAULT 0,
  PriceOneKilo DOUBLE NOT NULL DEFAULT 0,
  PriceNextKilo DOUBLE NOT NULL DEFAULT 0,
  DeliveryTimeMin INT NOT NULL DEFAULT 0,
  DeliveryTimeMax INT NOT NULL DEFAULT 0,
  ThresoldWeight INT NOT NULL DEFAULT 0,
  KEY (ZoneID, CargoTypeID)
);

CREATE TABLE ServiceDeliveryTimes (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceID INT NOT NULL,
  CargoTypeID INT NOT NULL,
  ObjectFromID INT NOT NULL,
  ObjectFromScope VARCHAR(20) NOT NULL,
  ObjectToID INT NOT NULL,
  ObjectToScope VARCHAR(20) NOT NULL,
  DeliveryTimeMin INT NOT NULL DEFAULT 0,
  DeliveryTimeMax INT NOT NULL DEFAULT 0,
  KEY (ServiceID, CargoTypeID)
);

CREATE TABLE ContragentServiceBinding (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ContragentID INT NOT NULL,
  ServiceID INT NOT NULL,
  IsDefault BOOLEAN NOT NULL DEFAULT 0,
  KEY (ContragentID)
);

CREATE TABLE ContragentDiscountBinding (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ContragentID INT NOT NULL,
  ServiceID INT NOT NULL,
  IsFixed BOOLEAN NOT NULL DEFAULT 0,
  Discount DOUBLE NOT NULL DEFAULT 0,
  MinValue DOUBLE NULL,
  `MaxValue` DOUBLE NULL,
  PlaceFromID INT NOT NULL,
  PlaceFromScope VARCHAR(20) NOT NULL,
  PlaceToID INT NOT NULL,
  PlaceToScope VARCHAR(20) NOT NULL,
  PayTypeID INT NULL,
  KEY (ContragentID, ServiceID)
);

DELIMITER //

CREATE PROCEDURE ServiceSelect(IN ShowDel BOOLEAN, IN ID INT, IN Position INT, IN Name VARCHAR(255), IN NotOfContragentID INT)
BEGIN
  SELECT s.*, t.Name AS TariffContainsServiceName FROM Service s LEFT JOIN Service t ON t.ID = s.TariffContainsServiceID
  WHERE (ShowDel OR s.DeleteDate IS NULL) AND (ID IS NULL OR s.ID = ID) AND (Position IS NULL OR s.Position = Position)
    AND (Name IS NULL OR s.Name = Name)
    AND (NotOfContragentID IS NULL OR NOT EXISTS (SELECT 1 FROM ContragentServiceBinding b WHERE b.ContragentID = NotOfContragentID AND b.ServiceID = s.ID))
  ORDER BY s.Position, s.Name;
END //

CREATE PROCEDURE ServiceAdd(IN Name VARCHAR(255), IN Position INT, IN IsGeneral BOOLEAN, IN InsurancePercent DOUBLE, IN PalletPrice DOUBLE,
  IN SortPrice DOUBLE, IN PackPrice DOUBLE, IN ReturnDocumentsPrice DOUBLE, IN EmptyTravelPrice DOUBLE, IN CODPercent DOUBLE,
  IN TariffContainsServiceID INT, OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO Service (Name, Position, IsGeneral, InsurancePercent, PalletPrice, SortPrice, PackPrice, ReturnDocumentsPrice, EmptyTravelPrice, CODPercent, TariffContainsServiceID)
  VALUES (Name, Position, IsGeneral, InsurancePercent, PalletPrice, SortPrice, PackPrice, ReturnDocumentsPrice, EmptyTravelPrice, CODPercent, TariffContainsServiceID);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE ServiceUpd(IN ID INT, IN Name VARCHAR(255), IN Position INT, IN DeleteDate DATETIME, IN IsGeneral BOOLEAN, IN InsurancePercent DOUBLE,
  IN PalletPrice DOUBLE, IN SortPrice DOUBLE, IN PackPrice DOUBLE, IN ReturnDocumentsPrice DOUBLE, IN EmptyTravelPrice DOUBLE, IN CODPercent DOUBLE,
  IN TariffContainsServiceID INT)
BEGIN
  UPDATE Service s SET s.Name = Name, s.Position = Position, s.DeleteDate = DeleteDate, s.IsGeneral = IsGeneral, s.InsurancePercent = InsurancePercent,
    s.PalletPrice = PalletPrice, s.SortPrice = SortPrice, s.PackPrice = PackPrice, s.ReturnDocumentsPrice = ReturnDocumentsPrice,
    s.EmptyTravelPrice = EmptyTravelPrice, s.CODPercent = CODPercent, s.TariffContainsServiceID = TariffContainsServiceID
  WHERE s.ID = ID;
END //

CREATE PROCEDURE ServiceDel(IN ID INT)
BEGIN
  UPDATE Service s SET s.DeleteDate = NOW() WHERE s.ID = ID;
END //

CREATE PROCEDURE ServiceGetById(IN ShowDel BOOLEAN, IN ID INT)
BEGIN
  CALL ServiceSelect(ShowDel, ID, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceGetByPosition(IN Position INT, IN ShowDel BOOLEAN)
BEGIN
  CALL ServiceSelect(ShowDel, NULL, Position, NULL, NULL);
END //

CREATE PROCEDURE ServiceGetByName(IN ShowDel BOOLEAN, IN Name VARCHAR(255))
BEGIN
  CALL ServiceSelect(ShowDel, NULL, NULL, Name, NULL);
END //

CREATE PROCEDURE ServiceGetAll(IN ShowDel BOOLEAN)
BEGIN
  CALL ServiceSelect(ShowDel, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceGetNotBindingByContragentID(IN ContragentID INT, IN ShowDel BOOLEAN)
BEGIN
  CALL ServiceSelect(ShowDel, NULL, NULL, NULL, ContragentID);
END //

CREATE PROCEDURE ServiceGetMaxPosition(IN ShowDel BOOLEAN)
BEGIN
  SELECT MAX(s.Position) AS maxposition FROM Service s WHERE ShowDel OR s.DeleteDate IS NULL;
END //

CREATE PROCEDURE ExServiceBindingAdd(IN ServiceID INT, IN ExServiceArticul VARCHAR(50), IN ComputeByServiceTarif BOOLEAN, IN IsPrivate BOOLEAN)
BEGIN
  INSERT INTO ExServiceBinding (ServiceID, ExServiceArticul, ComputeByServiceTarif, IsPrivate) VALUES (ServiceID, ExServiceArticul, ComputeByServiceTarif, IsPrivate);
END //

CREATE PROCEDURE ExServiceBindingUpd(IN ID INT, IN ServiceID INT, IN ExServiceArticul VARCHAR(50), IN ComputeByServiceTarif BOOLEAN, IN IsPrivate BOOLEAN)
BEGIN
  UPDATE ExServiceBinding e SET e.ServiceID = ServiceID, e.ExServiceArticul = ExServiceArticul, e.ComputeByServiceTarif = ComputeByServiceTarif,
    e.IsPrivate = IsPrivate WHERE e.ID = ID;
END //

CREATE PROCEDURE ExServiceBindingDel(IN ID INT)
BEGIN
  DELETE e FROM ExServiceBinding e WHERE e.ID = ID;
END //

CREATE PROCEDURE ExServiceBindingGetById(IN ID INT)
BEGIN
  SELECT e.* FROM ExServiceBinding e WHERE e.ID = ID;
END //

CREATE PROCEDURE ExServiceBindingGetByServiceIDAndArticul(IN ServiceID INT, IN ExServiceArticul VARCHAR(50))
BEGIN
  SELECT e.* FROM ExServiceBinding e WHERE e.ServiceID = ServiceID AND e.ExServiceArticul = ExServiceArticul ORDER BY e.ID;
END //

CREATE PROCEDURE ExServiceBindingGetByServiceID(IN ServiceID INT)
BEGIN
  SELECT e.* FROM ExServiceBinding e WHERE e.ServiceID = ServiceID ORDER BY e.ID;
END //

CREATE PROCEDURE ServiceZoneAdd(IN ServiceID INT, IN Name VARCHAR(255), OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO ServiceZone (ServiceID, Name) VALUES (ServiceID, Name);
  SET RETURN_VALUE = LAST_INSERT_ID();
END //

CREATE PROCEDURE ServiceZoneUpd(IN ID INT, IN Name VARCHAR(255))
BEGIN
  UPDATE ServiceZone z SET z.Name = Name WHERE z.ID = ID;
END //

-- The zone goes with the places bound to it.
CREATE PROCEDURE ServiceZoneDel(IN ID INT)
BEGIN
  DELETE b FROM ServiceZoneBinding b WHERE b.ZoneID = ID;
  DELETE z FROM ServiceZone z WHERE z.ID = ID;
END //

CREATE PROCEDURE ServiceZoneGetByServiceID(IN ServiceID INT)
BEGIN
  SELECT z.* FROM ServiceZone z WHERE z.ServiceID = ServiceID ORDER BY z.Name;
END //

-- The zone of the service that the place is bound to.
CREATE PROCEDURE ServiceZoneGetByServiceAndObject(IN ServiceID INT, IN ObjectID INT, IN Scope VARCHAR(20))
BEGIN
  SELECT z.* FROM ServiceZone z JOIN ServiceZoneBinding b ON b.ZoneID = z.ID
  WHERE z.ServiceID = ServiceID AND b.ObjectID = ObjectID AND b.Scope = Scope ORDER BY z.ID;
END //

CREATE PROCEDURE ServiceZoneGetByID(IN ID INT)
BEGIN
  SELECT z.* FROM ServiceZone z WHERE z.ID = ID;
END //

CREATE PROCEDURE ServiceZoneGetByName(IN ServiceID INT, IN Name VARCHAR(255))
BEGIN
  SELECT z.* FROM ServiceZone z WHERE z.ServiceID = ServiceID AND z.Name = Name;
END //

CREATE PROCEDURE ServiceZoneBindingSelect(IN ID INT, IN ZoneID INT, IN ServiceID INT, IN ObjectID INT, IN Scope VARCHAR(20))
BEGIN
  SELECT b.ID, b.ZoneID AS ZoneId, z.Name AS ZoneName, s.Name AS ServiceName, b.ObjectID, b.Scope
  FROM ServiceZoneBinding b JOIN ServiceZone z ON z.ID = b.ZoneID JOIN Service s ON s.ID = z.ServiceID
  WHERE (ID IS NULL OR b.ID = ID) AND (ZoneID IS NULL OR b.ZoneID = ZoneID) AND (ServiceID IS NULL OR z.ServiceID = ServiceID)
    AND (ObjectID IS NULL OR (b.ObjectID = ObjectID AND b.Scope = Scope))
  ORDER BY s.Name, z.Name, b.ID;
END //

CREATE PROCEDURE ServiceZoneBindingGetByZoneID(IN ZoneID INT)
BEGIN
  CALL ServiceZoneBindingSelect(NULL, ZoneID, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceZoneBindingGetByServiceID(IN ServiceID INT)
BEGIN
  CALL ServiceZoneBindingSelect(NULL, NULL, ServiceID, NULL, NULL);
END //

CREATE PROCEDURE ServiceZoneBindingGetAll()
BEGIN
  CALL ServiceZoneBindingSelect(NULL, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceZoneBindingGetByID(IN ID INT)
BEGIN
  CALL ServiceZoneBindingSelect(ID, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceZoneBindingGetByObjectID(IN ObjectID INT, IN Scope VARCHAR(20))
BEGIN
  CALL ServiceZoneBindingSelect(NULL, NULL, NULL, ObjectID, Scope);
END //

CREATE PROCEDURE ServiceZoneBindingAdd(IN ZoneID INT, IN ObjectID INT, IN Scope VARCHAR(20))
BEGIN
  INSERT INTO ServiceZoneBinding (ZoneID, ObjectID, Scope) VALUES (ZoneID, ObjectID, Scope);
END //

CREATE PROCEDURE ServiceZoneBindingDel(IN ID INT)
BEGIN
  DELETE b FROM ServiceZoneBinding b WHERE b.ID = ID;
END //

CREATE PROCEDURE ServiceZoneMatrixSelect(IN ID INT, IN ServiceID INT, IN ZoneFromID INT, IN ZoneToID INT)
BEGIN
  SELECT m.*, f.Name AS ZoneFromName, t.Name AS ZoneToName, r.Name AS ZoneResultName, s.Name AS ServiceName
  FROM ServiceZoneMatrix m JOIN Service s ON s.ID = m.ServiceID JOIN ServiceZone f ON f.ID = m.ZoneFromID
    JOIN ServiceZone t ON t.ID = m.ZoneToID JOIN ServiceZone r ON r.ID = m.ZoneResultID
  WHERE (ID IS NULL OR m.ID = ID) AND (ServiceID IS NULL OR m.ServiceID = ServiceID)
    AND (ZoneFromID IS NULL OR m.ZoneFromID = ZoneFromID) AND (ZoneToID IS NULL OR m.ZoneToID = ZoneToID)
  ORDER BY s.Name, f.Name, t.Name, m.ID;
END //

CREATE PROCEDURE ServiceZoneMatrixAdd(IN ServiceID INT, IN ZoneFromID INT, IN ZoneToID INT, IN ZoneResultID INT)
BEGIN
  INSERT INTO ServiceZoneMatrix (ServiceID, ZoneFromID, ZoneToID, ZoneResultID) VALUES (ServiceID, ZoneFromID, ZoneToID, ZoneResultID);
END //

CREATE PROCEDURE ServiceZoneMatrixUpd(IN ID INT, IN ZoneResultID INT)
BEGIN
  UPDATE ServiceZoneMatrix m SET m.ZoneResultID = ZoneResultID WHERE m.ID = ID;
END //

CREATE PROCEDURE ServiceZoneMatrixDel(IN ID INT)
BEGIN
  DELETE m FROM ServiceZoneMatrix m WHERE m.ID = ID;
END //

CREATE PROCEDURE ServiceZoneMatrixGetByZoneFromAndZoneTo(IN ZoneFromID INT, IN ZoneToID INT)
BEGIN
  CALL ServiceZoneMatrixSelect(NULL, NULL, ZoneFromID, ZoneToID);
END //

CREATE PROCEDURE ServiceZoneMatrixGetByID(IN ID INT)
BEGIN
  CALL ServiceZoneMatrixSelect(ID, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceZoneMatrixGetByServiceID(IN ServiceID INT)
BEGIN
  CALL ServiceZoneMatrixSelect(NULL, ServiceID, NULL, NULL);
END //

CREATE PROCEDURE ServiceZoneMatrixGetByZoneFromID(IN ZoneFromID INT)
BEGIN
  CALL ServiceZoneMatrixSelect(NULL, NULL, ZoneFromID, NULL);
END //

CREATE PROCEDURE ServiceZoneMatrixGetAll()
BEGIN
  CALL ServiceZoneMatrixSelect(NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceTarifSelect(IN ID INT, IN ServiceID INT, IN ZoneID INT, IN CargoTypeID INT)
BEGIN
  SELECT t.*, ct.Name AS CargoType, s.Name AS Service, z.Name AS ServiceZone
  FROM ServiceTarif t JOIN ServiceZone z ON z.ID = t.ZoneID JOIN Service s ON s.ID = z.ServiceID LEFT JOIN CargoType ct ON ct.ID = t.CargoTypeID
  WHERE (ID IS NULL OR t.ID = ID) AND (ServiceID IS NULL OR z.ServiceID = ServiceID) AND (ZoneID IS NULL OR t.ZoneID = ZoneID)
    AND (CargoTypeID IS NULL OR t.CargoTypeID = CargoTypeID)
  ORDER BY s.Name, z.Name, ct.Name, t.ThresoldWeight, t.ID;
END //

CREATE PROCEDURE ServiceTarifAdd(IN ZoneID INT, IN CargoTypeID INT, IN PriceBase DOUBLE, IN PriceOneKilo DOUBLE, IN PriceNextKilo DOUBLE,
  IN DeliveryTimeMin INT, IN DeliveryTimeMax INT, IN ThresoldWeight INT)
BEGIN
  INSERT INTO ServiceTarif (ZoneID, CargoTypeID, PriceBase, PriceOneKilo, PriceNextKilo, DeliveryTimeMin, DeliveryTimeMax, ThresoldWeight)
  VALUES (ZoneID, CargoTypeID, PriceBase, PriceOneKilo, PriceNextKilo, DeliveryTimeMin, DeliveryTimeMax, ThresoldWeight);
END //

CREATE PROCEDURE ServiceTarifUpd(IN ID INT, IN PriceBase DOUBLE, IN PriceOneKilo DOUBLE, IN PriceNextKilo DOUBLE,
  IN DeliveryTimeMin INT, IN DeliveryTimeMax INT, IN ThresoldWeight INT)
BEGIN
  UPDATE ServiceTarif t SET t.PriceBase = PriceBase, t.PriceOneKilo = PriceOneKilo, t.PriceNextKilo = PriceNextKilo,
    t.DeliveryTimeMin = DeliveryTimeMin, t.DeliveryTimeMax = DeliveryTimeMax, t.ThresoldWeight = ThresoldWeight WHERE t.ID = ID;
END //

CREATE PROCEDURE ServiceTarifDel(IN ID INT)
BEGIN
  DELETE t FROM ServiceTarif t WHERE t.ID = ID;
END //

CREATE PROCEDURE ServiceTarifGetAll()
BEGIN
  CALL ServiceTarifSelect(NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceTarifGetByID(IN ID INT)
BEGIN
  CALL ServiceTarifSelect(ID, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceTarifGetByCargoTypeID(IN CargoTypeID INT)
BEGIN
  CALL ServiceTarifSelect(NULL, NULL, NULL, CargoTypeID);
END //

CREATE PROCEDURE ServiceTarifGetByServiceID(IN ServiceID INT)
BEGIN
  CALL ServiceTarifSelect(NULL, ServiceID, NULL, NULL);
END //

CREATE PROCEDURE ServiceTarifGetByZoneID(IN ZoneID INT)
BEGIN
  CALL ServiceTarifSelect(NULL, NULL, ZoneID, NULL);
END //

CREATE PROCEDURE ServiceTarifGetByServiceIDAndCargoTypeID(IN ServiceID INT, IN CargoTypeID INT)
BEGIN
  CALL ServiceTarifSelect(NULL, ServiceID, NULL, CargoTypeID);
END //

CREATE PROCEDURE ServiceTarifGetByZoneIDAndCargoTypeID(IN ZoneID INT, IN CargoTypeID INT)
BEGIN
  CALL ServiceTarifSelect(NULL, NULL, ZoneID, CargoTypeID);
END //

CREATE PROCEDURE ServiceDeliveryTimesSelect(IN ID INT, IN ServiceID INT, IN CargoTypeID INT, IN ObjectFromID INT, IN ObjectFromScope VARCHAR(20),
  IN ObjectToID INT, IN ObjectToScope VARCHAR(20))
BEGIN
  SELECT d.*, s.Name AS ServiceName, ct.Name AS CargoTypeName,
    PlaceFullName(d.ObjectFromID, d.ObjectFromScope) AS FromName, PlaceFullName(d.ObjectToID, d.ObjectToScope) AS ToName
  FROM ServiceDeliveryTimes d JOIN Service s ON s.ID = d.ServiceID LEFT JOIN CargoType ct ON ct.ID = d.CargoTypeID
  WHERE (ID IS NULL OR d.ID = ID) AND (ServiceID IS NULL OR d.ServiceID = ServiceID) AND (CargoTypeID IS NULL OR d.CargoTypeID = CargoTypeID)
    AND (ObjectFromID IS NULL OR (d.ObjectFromID = ObjectFromID AND d.ObjectFromScope = ObjectFromScope))
    AND (ObjectToID IS NULL OR (d.ObjectToID = ObjectToID AND d.ObjectToScope = ObjectToScope))
  ORDER BY s.Name, ct.Name, d.ID;
END //

CREATE PROCEDURE ServiceDeliveryTimesAdd(IN ServiceID INT, IN CargoTypeID INT, IN ObjectFromID INT, IN ObjectFromScope VARCHAR(20),
  IN ObjectToID INT, IN ObjectToScope VARCHAR(20), IN DeliveryTimeMin INT, IN DeliveryTimeMax INT)
BEGIN
  INSERT INTO ServiceDeliveryTimes (ServiceID, CargoTypeID, ObjectFromID, ObjectFromScope, ObjectToID, ObjectToScope, DeliveryTimeMin, DeliveryTimeMax)
  VALUES (ServiceID, CargoTypeID, ObjectFromID, ObjectFromScope, ObjectToID, ObjectToScope, DeliveryTimeMin, DeliveryTimeMax);
END //

CREATE PROCEDURE ServiceDeliveryTimesUpd(IN ID INT, IN ServiceID INT, IN CargoTypeID INT, IN ObjectFromID INT, IN ObjectFromScope VARCHAR(20),
  IN ObjectToID INT, IN ObjectToScope VARCHAR(20), IN DeliveryTimeMin INT, IN DeliveryTimeMax INT)
BEGIN
  UPDATE ServiceDeliveryTimes d SET d.ServiceID = ServiceID, d.CargoTypeID = CargoTypeID, d.ObjectFromID = ObjectFromID,
    d.ObjectFromScope = ObjectFromScope, d.ObjectToID = ObjectToID, d.ObjectToScope = ObjectToScope,
    d.DeliveryTimeMin = DeliveryTimeMin, d.DeliveryTimeMax = DeliveryTimeMax WHERE d.ID = ID;
END //

CREATE PROCEDURE ServiceDeliveryTimesDel(IN ID INT)
BEGIN
  DELETE d FROM ServiceDeliveryTimes d WHERE d.ID = ID;
END //

CREATE PROCEDURE ServiceDeliveryTimesGetByID(IN ID INT)
BEGIN
  CALL ServiceDeliveryTimesSelect(ID, NULL, NULL, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceDeliveryTimesGetByFromAndTo(IN ServiceID INT, IN CargoTypeID INT, IN ObjectFromID INT, IN ObjectFromScope VARCHAR(20),
  IN ObjectToID INT, IN ObjectToScope VARCHAR(20))
BEGIN
  CALL ServiceDeliveryTimesSelect(NULL, ServiceID, CargoTypeID, ObjectFromID, ObjectFromScope, ObjectToID, ObjectToScope);
END //

CREATE PROCEDURE ServiceDeliveryTimesGetByServiceAndCargoType(IN ServiceID INT, IN CargoTypeID INT)
BEGIN
  CALL ServiceDeliveryTimesSelect(NULL, ServiceID, CargoTypeID, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceDeliveryTimesGetByService(IN ServiceID INT)
BEGIN
  CALL ServiceDeliveryTimesSelect(NULL, ServiceID, NULL, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceDeliveryTimesGetByCargoType(IN CargoTypeID INT)
BEGIN
  CALL ServiceDeliveryTimesSelect(NULL, NULL, CargoTypeID, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE ServiceDeliveryTimesGetAll()
BEGIN
  CALL ServiceDeliveryTimesSelect(NULL, NULL, NULL, NULL, NULL, NULL, NULL);
END //

CREATE PROCEDURE ContragentServiceBindingSelect(IN ID INT, IN ContragentID INT, IN OnlyDefault BOOLEAN, IN ShowDel BOOLEAN)
BEGIN
  SELECT b.*, s.Name AS ServiceName, s.DeleteDate AS ServiceDeleteDate
  FROM ContragentServiceBinding b JOIN Service s ON s.ID = b.ServiceID
  WHERE (ID IS NULL OR b.ID = ID) AND (ContragentID IS NULL OR b.ContragentID = ContragentID) AND (NOT OnlyDefault OR b.IsDefault)
    AND (ShowDel OR s.DeleteDate IS NULL)
  ORDER BY s.Position, s.Name, b.ID;
END //

CREATE PROCEDURE ContragentServiceBindingAdd(IN ContragentID INT, IN ServiceID INT, IN IsDefault BOOLEAN)
BEGIN
  INSERT INTO ContragentServiceBinding (ContragentID, ServiceID, IsDefault) VALUES (ContragentID, ServiceID, IsDefault);
END //

CREATE PROCEDURE ContragentServiceBindingDel(IN ID INT)
BEGIN
  DELETE b FROM ContragentServiceBinding b WHERE b.ID = ID;
END //

CREATE PROCEDURE ContragentServiceBindingUpd(IN ID INT, IN IsDefault BOOLEAN)
BEGIN
  UPDATE ContragentServiceBinding b SET b.IsDefault = IsDefault WHERE b.ID = ID;
END //

CREATE PROCEDURE ContragentServiceBindingGetByID(IN ID INT)
BEGIN
  CALL ContragentServiceBindingSelect(ID, NULL, 0, 1);
END //

CREATE PROCEDURE ContragentServiceBindingGetByIsDefault(IN ContragentID INT)
BEGIN
  CALL ContragentServiceBindingSelect(NULL, ContragentID, 1, 0);
END //

CREATE PROCEDURE ContragentServiceBindingGetByContragentID(IN ShowDel BOOLEAN, IN ContragentID INT)
BEGIN
  CALL ContragentServiceBindingSelect(NULL, ContragentID, 0, ShowDel);
END //

CREATE PROCEDURE ContragentDiscountBindingSelect(IN ID INT, IN ContragentID INT, IN ServiceID INT)
BEGIN
  SELECT d.*, s.Name AS ServiceName, s.DeleteDate AS ServiceDeleteDate,
    PlaceName(d.PlaceFromID, d.PlaceFromScope) AS FromName, PlaceFullName(d.PlaceFromID, d.PlaceFromScope) AS FullFromName,
    PlaceName(d.PlaceToID, d.PlaceToScope) AS ToName, PlaceFullName(d.PlaceToID, d.PlaceToScope) AS FullToName
  FROM ContragentDiscountBinding d JOIN Service s ON s.ID = d.ServiceID
  WHERE (ID IS NULL OR d.ID = ID) AND (ContragentID IS NULL OR d.ContragentID = ContragentID) AND (ServiceID IS NULL OR d.ServiceID = ServiceID)
  ORDER BY s.Name, d.ID;
END //

CREATE PROCEDURE ContragentDiscountBindingAdd(IN ContragentID INT, IN ServiceID INT, IN IsFixed BOOLEAN, IN Discount DOUBLE, IN MinValue DOUBLE,
  IN `MaxValue` DOUBLE, IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT, IN PlaceToScope VARCHAR(20), IN PayTypeID INT)
BEGIN
  INSERT INTO ContragentDiscountBinding (ContragentID, ServiceID, IsFixed, Discount, MinValue, `MaxValue`, PlaceFromID, PlaceFromScope, PlaceToID, PlaceToScope, PayTypeID)
  VALUES (ContragentID, ServiceID, IsFixed, Discount, MinValue, `MaxValue`, PlaceFromID, PlaceFromScope, PlaceToID, PlaceToScope, PayTypeID);
END //

CREATE PROCEDURE ContragentDiscountBindingUpd(IN ID INT, IN IsFixed BOOLEAN, IN Discount DOUBLE, IN MinValue DOUBLE, IN `MaxValue` DOUBLE,
  IN PlaceFromID INT, IN PlaceFromScope VARCHAR(20), IN PlaceToID INT, IN PlaceToScope VARCHAR(20), IN PayTypeID INT)
BEGIN
  UPDATE ContragentDiscountBinding d SET d.IsFixed = IsFixed, d.Discount = Discount, d.MinValue = MinValue, d.`MaxValue` = `MaxValue`,
    d.PlaceFromID = PlaceFromID, d.PlaceFromScope = PlaceFromScope, d.PlaceToID = PlaceToID, d.PlaceToScope = PlaceToScope, d.PayTypeID = PayTypeID
  WHERE d.ID = ID;
END //

CREATE PROCEDURE ContragentDiscountBindingDel(IN ID INT)
BEGIN
  DELETE d FROM ContragentDiscountBinding d WHERE d.ID = ID;
END //

CREATE PROCEDURE ContragentDiscountBindingGetByID(IN ID INT)
BEGIN
  CALL ContragentDiscountBindingSelect(ID, NULL, NULL);
END //

CREATE PROCEDURE ContragentDiscountBindingGetAll(IN ContragentID INT)
BEGIN
  CALL ContragentDiscountBindingSelect(NULL, ContragentID, NULL);
END //

CREATE PROCEDURE ContragentDiscountBindingGetByServiceID(IN ContragentID INT, IN ServiceID INT)
BEGIN
  CALL ContragentDiscountBindingSelect(NULL, ContragentID, ServiceID);
END //

DELIMITER ;
