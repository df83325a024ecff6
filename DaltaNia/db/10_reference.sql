-- Reference data (part 1): Moscow streets and houses, cargo/pay/route types, statuses, traces,
-- constants, SLA calendar and own companies. Del marks a row deleted where the table has a
-- DeleteDate (ShowDel = 1 shows such rows too), else removes it.

CREATE TABLE Streets (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  Socr VARCHAR(50) NULL,
  KLADRCode VARCHAR(50) NULL,
  SSFID CHAR(36) NOT NULL,
  KEY (SSFID)
);

CREATE TABLE Houses (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Number VARCHAR(50) NULL,
  Building VARCHAR(50) NULL,
  Stroen VARCHAR(50) NULL,
  StreetID INT NOT NULL,
  SSFID CHAR(36) NOT NULL,
  KEY (StreetID),
  KEY (SSFID)
);

CREATE TABLE CargoType (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  HaveWeight BOOLEAN NOT NULL DEFAULT 0,
  Position INT NOT NULL DEFAULT 0,
  DeleteDate DATETIME NULL,
  IsDefault BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE PayType (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  Articul VARCHAR(100) NOT NULL,
  IsDefault BOOLEAN NOT NULL DEFAULT 0,
  DeleteDate DATETIME NULL
);

CREATE TABLE RouteType (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Articul VARCHAR(100) NOT NULL,
  Name VARCHAR(255) NOT NULL,
  IsDefault BOOLEAN NOT NULL DEFAULT 0,
  DeleteDate DATETIME NULL
);

CREATE TABLE Status (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  Articul VARCHAR(100) NOT NULL,
  IsActive BOOLEAN NOT NULL DEFAULT 1,
  IsTrace BOOLEAN NOT NULL DEFAULT 0,
  Color VARCHAR(50) NULL,
  Scope VARCHAR(50) NOT NULL,
  KEY (Scope, Articul)
);

CREATE TABLE Trace (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Scope VARCHAR(50) NOT NULL,
  Name VARCHAR(255) NOT NULL,
  Description TEXT NULL,
  IsActive BOOLEAN NOT NULL DEFAULT 1
);

CREATE TABLE Constants (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Articul VARCHAR(100) NOT NULL,
  Value TEXT NULL,
  Scope VARCHAR(50) NOT NULL,
  ObjectID INT NULL,
  KEY (Articul)
);

CREATE TABLE SLA (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  StartInterval BIGINT NOT NULL DEFAULT 0,
  EndInterval BIGINT NOT NULL DEFAULT 0,
  CalendarDate DATETIME NOT NULL,
  IsHoliday BOOLEAN NOT NULL DEFAULT 0,
  Name VARCHAR(255) NULL
);

CREATE TABLE Company (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255) NOT NULL,
  RegisteredOffice VARCHAR(500) NULL,
  PhysicalAddress VARCHAR(500) NULL,
  Director VARCHAR(255) NULL,
  Phone VARCHAR(100) NULL,
  Fax VARCHAR(100) NULL,
  BIN VARCHAR(50) NULL,
  INN VARCHAR(50) NULL,
  KPP VARCHAR(50) NULL,
  OKPO VARCHAR(50) NULL,
  NACE VARCHAR(50) NULL,
  PA VARCHAR(50) NULL,
  CA VARCHAR(50) NULL,
  BIC VARCHAR(50) NULL,
  DeleteDate DATETIME NULL,
  Position INT NOT NULL DEFAULT 0,
  IsDefault BOOLEAN NOT NULL DEFAULT 0
);

DELIMITER //

-- Streets and houses
CREATE PROCEDURE StreetsAdd(IN Name VARCHAR(255), IN Socr VARCHAR(50), IN KLADRCode VARCHAR(50), IN SSFID CHAR(36))
BEGIN
  INSERT INTO Streets (Name, Socr, KLADRCode, SSFID) VALUES (Name, Socr, KLADRCode, SSFID);
END //

CREATE PROCEDURE StreetsGetAll()
BEGIN
  SELECT s.* FROM Streets s ORDER BY s.Name, s.Socr;
END //

CREATE PROCEDURE StreetsGetBySSFID(IN SSFID CHAR(36))
BEGIN
  SELECT s.* FROM Streets s WHERE s.SSFID = SSFID;
END //

CREATE PROCEDURE StreetsGetByID(IN ID INT)
BEGIN
  SELECT s.* FROM Streets s WHERE s.ID = ID;
END //

CREATE PROCEDURE HousesAdd(IN Number VARCHAR(50), IN Building VARCHAR(50), IN Stroen VARCHAR(50), IN SSFID CHAR(36), IN StreetID INT)
BEGIN
  INSERT INTO Houses (Number, Building, Stroen, SSFID, StreetID) VALUES (Number, Building, Stroen, SSFID, StreetID);
END //

CREATE PROCEDURE HousesGetBySSFID(IN SSFID CHAR(36))
BEGIN
  SELECT h.* FROM Houses h WHERE h.SSFID = SSFID;
END //

CREATE PROCEDURE HousesGetByStreetID(IN StreetID INT)
BEGIN
  SELECT h.* FROM Houses h WHERE h.StreetID = StreetID ORDER BY h.Number, h.Building, h.Stroen;
END //

CREATE PROCEDURE HousesGetByID(IN ID INT)
BEGIN
  SELECT h.* FROM Houses h WHERE h.ID = ID;
END //

-- Cargo types
CREATE PROCEDURE CargoTypeAdd(IN Name VARCHAR(255), IN HaveWeight BOOLEAN, IN Position INT, IN IsDefault BOOLEAN)
BEGIN
  INSERT INTO CargoType (Name, HaveWeight, Position, IsDefault) VALUES (Name, HaveWeight, Position, IsDefault);
END //

CREATE PROCEDURE CargoTypeUpd(IN ID INT, IN Name VARCHAR(255), IN HaveWeight BOOLEAN, IN Position INT, IN DeleteDate DATETIME, IN IsDefault BOOLEAN)
BEGIN
  UPDATE CargoType c SET c.Name = Name, c.HaveWeight = HaveWeight, c.Position = Position, c.DeleteDate = DeleteDate,
    c.IsDefault = IsDefault
  WHERE c.ID = ID;
END //

CREATE PROCEDURE CargoTypeGetById(IN ShowDel BOOLEAN, IN ID INT)
BEGIN
  SELECT c.* FROM CargoType c WHERE c.ID = ID AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CargoTypeGetByPosition(IN Position INT, IN ShowDel BOOLEAN)
BEGIN
  SELECT c.* FROM CargoType c WHERE c.Position = Position AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CargoTypeGetByName(IN ShowDel BOOLEAN, IN Name VARCHAR(255))
BEGIN
  SELECT c.* FROM CargoType c WHERE c.Name = Name AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CargoTypeDel(IN ID INT)
BEGIN
  UPDATE CargoType c SET c.DeleteDate = NOW() WHERE c.ID = ID;
END //

CREATE PROCEDURE CargoTypeGetMaxPosition(IN ShowDel BOOLEAN)
BEGIN
  SELECT MAX(c.Position) AS maxposition FROM CargoType c WHERE ShowDel OR c.DeleteDate IS NULL;
END //

CREATE PROCEDURE CargoTypeGetAll(IN ShowDel BOOLEAN)
BEGIN
  SELECT c.* FROM CargoType c WHERE ShowDel OR c.DeleteDate IS NULL ORDER BY c.Position, c.Name;
END //

-- Pay types
CREATE PROCEDURE PayTypeAdd(IN Name VARCHAR(255), IN Articul VARCHAR(100), IN IsDefault BOOLEAN)
BEGIN
  INSERT INTO PayType (Name, Articul, IsDefault) VALUES (Name, Articul, IsDefault);
END //

CREATE PROCEDURE PayTypeUpd(IN ID INT, IN Name VARCHAR(255), IN DeleteDate DATETIME, IN IsDefault BOOLEAN)
BEGIN
  UPDATE PayType p SET p.Name = Name, p.DeleteDate = DeleteDate, p.IsDefault = IsDefault WHERE p.ID = ID;
END //

CREATE PROCEDURE PayTypeGetAll(IN ShowDel BOOLEAN)
BEGIN
  SELECT p.* FROM PayType p WHERE ShowDel OR p.DeleteDate IS NULL ORDER BY p.ID;
END //

CREATE PROCEDURE PayTypeGetById(IN ID INT, IN ShowDel BOOLEAN)
BEGIN
  SELECT p.* FROM PayType p WHERE p.ID = ID AND (ShowDel OR p.DeleteDate IS NULL);
END //

CREATE PROCEDURE PayTypeGetByArticul(IN Articul VARCHAR(100), IN ShowDel BOOLEAN)
BEGIN
  SELECT p.* FROM PayType p WHERE p.Articul = Articul AND (ShowDel OR p.DeleteDate IS NULL);
END //

-- Route types
CREATE PROCEDURE RouteTypeAdd(IN Name VARCHAR(255), IN Articul VARCHAR(100), IN IsDefault BOOLEAN)
BEGIN
  INSERT INTO RouteType (Name, Articul, IsDefault) VALUES (Name, Articul, IsDefault);
END //

CREATE PROCEDURE RouteTypeUpd(IN ID INT, IN Name VARCHAR(255), IN DeleteDate DATETIME, IN IsDefault BOOLEAN)
BEGIN
  UPDATE RouteType r SET r.Name = Name, r.DeleteDate = DeleteDate, r.IsDefault = IsDefault WHERE r.ID = ID;
END //

CREATE PROCEDURE RouteTypeGetAll(IN ShowDel BOOLEAN)
BEGIN
  SELECT r.* FROM RouteType r WHERE ShowDel OR r.DeleteDate IS NULL ORDER BY r.ID;
END //

CREATE PROCEDURE RouteTypeGetById(IN ID INT, IN ShowDel BOOLEAN)
BEGIN
  SELECT r.* FROM RouteType r WHERE r.ID = ID AND (ShowDel OR r.DeleteDate IS NULL);
END //

CREATE PROCEDURE RouteTypeGetByArticul(IN Articul VARCHAR(100), IN ShowDel BOOLEAN)
BEGIN
  SELECT r.* FROM RouteType r WHERE r.Articul = Articul AND (ShowDel OR r.DeleteDate IS NULL);
END //

-- Statuses
CREATE PROCEDURE StatusAdd(IN Name VARCHAR(255), IN Articul VARCHAR(100), IN IsActive BOOLEAN, IN Color VARCHAR(50), IN Scope VARCHAR(50), IN IsTrace BOOLEAN)
BEGIN
  INSERT INTO Status (Name, Articul, IsActive, Color, Scope, IsTrace) VALUES (Name, Articul, IsActive, Color, Scope, IsTrace);
END //

CREATE PROCEDURE StatusUpd(IN ID INT, IN Name VARCHAR(255), IN Articul VARCHAR(100), IN IsActive BOOLEAN, IN IsTrace BOOLEAN, IN Color VARCHAR(50), IN Scope VARCHAR(50))
BEGIN
  UPDATE Status s SET s.Name = Name, s.Articul = Articul, s.IsActive = IsActive, s.IsTrace = IsTrace, s.Color = Color, s.Scope = Scope
  WHERE s.ID = ID;
END //

CREATE PROCEDURE StatusGetAll()
BEGIN
  SELECT s.* FROM Status s ORDER BY s.Scope, s.ID;
END //

CREATE PROCEDURE StatusGetByID(IN ID INT)
BEGIN
  SELECT s.* FROM Status s WHERE s.ID = ID;
END //

CREATE PROCEDURE StatusGetByArticul(IN Articul VARCHAR(100), IN Scope VARCHAR(50))
BEGIN
  SELECT s.* FROM Status s WHERE s.Articul = Articul AND s.Scope = Scope ORDER BY s.ID;
END //

CREATE PROCEDURE StatusGetByScope(IN Scope VARCHAR(50))
BEGIN
  SELECT s.* FROM Status s WHERE s.Scope = Scope ORDER BY s.ID;
END //

-- Traces; CountTracedObjects counts the requests, bills, consolidations and invoices carrying the trace.
CREATE PROCEDURE TraceAdd(IN Scope VARCHAR(50), IN Name VARCHAR(255), IN Description TEXT, IN IsActive BOOLEAN)
BEGIN
  INSERT INTO Trace (Scope, Name, Description, IsActive) VALUES (Scope, Name, Description, IsActive);
END //

CREATE PROCEDURE TraceUpd(IN ID INT, IN Scope VARCHAR(50), IN Name VARCHAR(255), IN Description TEXT, IN IsActive BOOLEAN)
BEGIN
  UPDATE Trace t SET t.Scope = Scope, t.Name = Name, t.Description = Description, t.IsActive = IsActive WHERE t.ID = ID;
END //

CREATE PROCEDURE TraceDel(IN ID INT)
BEGIN
  DELETE FROM Trace WHERE Trace.ID = ID;
END //

CREATE PROCEDURE TraceGetByID(IN ID INT)
BEGIN
  SELECT t.*, TraceCount(t.ID) AS CountTracedObjects FROM Trace t WHERE t.ID = ID;
END //

CREATE PROCEDURE TraceGetByScope(IN Scope VARCHAR(50), IN OnlyActive BOOLEAN)
BEGIN
  SELECT t.*, TraceCount(t.ID) AS CountTracedObjects FROM Trace t
  WHERE t.Scope = Scope AND (NOT OnlyActive OR t.IsActive) ORDER BY t.Name;
END //

CREATE PROCEDURE TraceGetAll(IN OnlyActive BOOLEAN)
BEGIN
  SELECT t.*, TraceCount(t.ID) AS CountTracedObjects FROM Trace t
  WHERE NOT OnlyActive OR t.IsActive ORDER BY t.Scope, t.Name;
END //

CREATE FUNCTION TraceCount(TraceID INT) RETURNS INT READS SQL DATA
BEGIN
  RETURN (SELECT COUNT(*) FROM Request r WHERE r.TraceID = TraceID)
       + (SELECT COUNT(*) FROM Bill b WHERE b.TraceID = TraceID)
       + (SELECT COUNT(*) FROM Consolidation c WHERE c.TraceID = TraceID)
       + (SELECT COUNT(*) FROM Invoice i WHERE i.TraceID = TraceID)
       + (SELECT COUNT(*) FROM AgentInvoice a WHERE a.TraceID = TraceID);
END //

-- Constants
CREATE PROCEDURE ConstantsAdd(IN Articul VARCHAR(100), IN Value TEXT, IN Scope VARCHAR(50), IN ObjectID INT)
BEGIN
  INSERT INTO Constants (Articul, Value, Scope, ObjectID) VALUES (Articul, Value, Scope, ObjectID);
END //

CREATE PROCEDURE ConstantsUpd(IN ID INT, IN Articul VARCHAR(100), IN Value TEXT, IN Scope VARCHAR(50), IN ObjectID INT)
BEGIN
  UPDATE Constants c SET c.Articul = Articul, c.Value = Value, c.Scope = Scope, c.ObjectID = ObjectID WHERE c.ID = ID;
END //

CREATE PROCEDURE ConstantsDel(IN ID INT)
BEGIN
  DELETE FROM Constants WHERE Constants.ID = ID;
END //

CREATE PROCEDURE ConstantsGetByID(IN ID INT)
BEGIN
  SELECT c.* FROM Constants c WHERE c.ID = ID;
END //

CREATE PROCEDURE ConstantsGetByArticul(IN Articul VARCHAR(100))
BEGIN
  SELECT c.* FROM Constants c WHERE c.Articul = Articul ORDER BY c.ID;
END //

CREATE PROCEDURE ConstantsGetAll()
BEGIN
  SELECT c.* FROM Constants c ORDER BY c.Scope, c.Articul;
END //

CREATE PROCEDURE ConstantsGetByObjectIDAndScope(IN Scope VARCHAR(50), IN ObjectID INT)
BEGIN
  SELECT c.* FROM Constants c WHERE c.Scope = Scope AND c.ObjectID <=> ObjectID ORDER BY c.Articul;
END //

-- SLA calendar
CREATE PROCEDURE SLAAdd(IN StartInterval BIGINT, IN EndInterval BIGINT, IN CalendarDate DATETIME, IN IsHoliday BOOLEAN, IN Name VARCHAR(255))
BEGIN
  INSERT INTO SLA (StartInterval, EndInterval, CalendarDate, IsHoliday, Name) VALUES (StartInterval, EndInterval, CalendarDate, IsHoliday, Name);
END //

CREATE PROCEDURE SLAUpd(IN ID INT, IN StartInterval BIGINT, IN EndInterval BIGINT, IN CalendarDate DATETIME, IN IsHoliday BOOLEAN, IN Name VARCHAR(255))
BEGIN
  UPDATE SLA s SET s.StartInterval = StartInterval, s.EndInterval = EndInterval, s.CalendarDate = CalendarDate,
    s.IsHoliday = IsHoliday, s.Name = Name
  WHERE s.ID = ID;
END //

CREATE PROCEDURE SLADel(IN ID INT)
BEGIN
  DELETE FROM SLA WHERE SLA.ID = ID;
END //

CREATE PROCEDURE SLAGetByCalendarDate(IN CalendarDate DATETIME)
BEGIN
  SELECT s.* FROM SLA s WHERE DATE(s.CalendarDate) = DATE(CalendarDate) ORDER BY s.ID;
END //

CREATE PROCEDURE SLAGetByID(IN ID INT)
BEGIN
  SELECT s.* FROM SLA s WHERE s.ID = ID;
END //

CREATE PROCEDURE SLAGetByYear(IN Year INT)
BEGIN
  SELECT s.* FROM SLA s WHERE YEAR(s.CalendarDate) = Year ORDER BY s.CalendarDate;
END //

CREATE PROCEDURE SLAGetAll()
BEGIN
  SELECT s.* FROM SLA s ORDER BY s.CalendarDate;
END //

CREATE PROCEDURE SLAGetAllYears()
BEGIN
  SELECT DISTINCT YEAR(s.CalendarDate) AS year FROM SLA s ORDER BY year;
END //

-- Own companies
CREATE PROCEDURE CompanyAdd(IN Name VARCHAR(255), IN RegisteredOffice VARCHAR(500), IN PhysicalAddress VARCHAR(500), IN Director VARCHAR(255),
  IN Phone VARCHAR(100), IN Fax VARCHAR(100), IN BIN VARCHAR(50), IN INN VARCHAR(50), IN KPP VARCHAR(50), IN OKPO VARCHAR(50),
  IN NACE VARCHAR(50), IN PA VARCHAR(50), IN CA VARCHAR(50), IN BIC VARCHAR(50), IN Position INT, IN IsDefault BOOLEAN)
BEGIN
  INSERT INTO Company (Name, RegisteredOffice, PhysicalAddress, Director, Phone, Fax, BIN, INN, KPP, OKPO, NACE, PA, CA, BIC, Position, IsDefault)
  VALUES (Name, RegisteredOffice, PhysicalAddress, Director, Phone, Fax, BIN, INN, KPP, OKPO, NACE, PA, CA, BIC, Position, IsDefault);
END //

CREATE PROCEDURE CompanyUpd(IN ID INT, IN Name VARCHAR(255), IN RegisteredOffice VARCHAR(500), IN PhysicalAddress VARCHAR(500), IN Director VARCHAR(255),
  IN Phone VARCHAR(100), IN Fax VARCHAR(100), IN BIN VARCHAR(50), IN INN VARCHAR(50), IN KPP VARCHAR(50), IN OKPO VARCHAR(50),
  IN NACE VARCHAR(50), IN PA VARCHAR(50), IN CA VARCHAR(50), IN BIC VARCHAR(50), IN Position INT, IN DeleteDate DATETIME, IN IsDefault BOOLEAN)
BEGIN
  UPDATE Company c SET c.Name = Name, c.RegisteredOffice = RegisteredOffice, c.PhysicalAddress = PhysicalAddress, c.Director = Director,
    c.Phone = Phone, c.Fax = Fax, c.BIN = BIN, c.INN = INN, c.KPP = KPP, c.OKPO = OKPO, c.NACE = NACE, c.PA = PA, c.CA = CA, c.BIC = BIC,
    c.Position = Position, c.DeleteDate = DeleteDate, c.IsDefault = IsDefault
  WHERE c.ID = ID;
END //

CREATE PROCEDURE CompanyGetById(IN ShowDel BOOLEAN, IN ID INT)
BEGIN
  SELECT c.* FROM Company c WHERE c.ID = ID AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CompanyGetByPosition(IN Position INT, IN ShowDel BOOLEAN)
BEGIN
  SELECT c.* FROM Company c WHERE c.Position = Position AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CompanyGetByName(IN ShowDel BOOLEAN, IN Name VARCHAR(255))
BEGIN
  SELECT c.* FROM Company c WHERE c.Name = Name AND (ShowDel OR c.DeleteDate IS NULL);
END //

CREATE PROCEDURE CompanyDel(IN ID INT)
BEGIN
  UPDATE Company c SET c.DeleteDate = NOW() WHERE c.ID = ID;
END //

CREATE PROCEDURE CompanyGetMaxPosition(IN ShowDel BOOLEAN)
BEGIN
  SELECT MAX(c.Position) AS maxposition FROM Company c WHERE ShowDel OR c.DeleteDate IS NULL;
END //

CREATE PROCEDURE CompanyGetAll(IN ShowDel BOOLEAN)
BEGIN
  SELECT c.* FROM Company c WHERE ShowDel OR c.DeleteDate IS NULL ORDER BY c.Position, c.Name;
END //

DELIMITER ;
