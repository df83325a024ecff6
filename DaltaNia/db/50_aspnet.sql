-- ASP.NET membership tables the API's login reads (GalraVik.AspnetDB.aspnet_Users, aspnet_Membership, through
-- stubs/EntityFramework); the client's login (GalreTor.AspnetDB) reads the same. A user's two rows share UserId;
-- its Users row (UsersGetByLogin) carries the same login. No user ships here: the tests and the README make their own.

CREATE TABLE aspnet_Users (
  ApplicationId CHAR(36) NOT NULL,
  UserId CHAR(36) NOT NULL PRIMARY KEY,
  UserName VARCHAR(256) NOT NULL,
  LoweredUserName VARCHAR(256) NOT NULL,
  MobileAlias VARCHAR(16) NULL,
  IsAnonymous BOOLEAN NOT NULL DEFAULT 0,
  LastActivityDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  UNIQUE KEY (ApplicationId, LoweredUserName)
);

CREATE TABLE aspnet_Membership (
  ApplicationId CHAR(36) NOT NULL,
  UserId CHAR(36) NOT NULL PRIMARY KEY,
  Password VARCHAR(128) NOT NULL,
  PasswordFormat INT NOT NULL DEFAULT 0,
  PasswordSalt VARCHAR(128) NOT NULL DEFAULT '',
  MobilePIN VARCHAR(16) NULL,
  Email VARCHAR(256) NULL,
  LoweredEmail VARCHAR(256) NULL,
  PasswordQuestion VARCHAR(256) NULL,
  PasswordAnswer VARCHAR(128) NULL,
  IsApproved BOOLEAN NOT NULL,
  IsLockedOut BOOLEAN NOT NULL,
  CreateDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  LastLoginDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  LastPasswordChangedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  LastLockoutDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  FailedPasswordAttemptCount INT NOT NULL DEFAULT 0,
  FailedPasswordAttemptWindowStart DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  FailedPasswordAnswerAttemptCount INT NOT NULL DEFAULT 0,
  FailedPasswordAnswerAttemptWindowStart DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  Comment TEXT NULL,
  FOREIGN KEY (UserId) REFERENCES aspnet_Users (UserId)
);
