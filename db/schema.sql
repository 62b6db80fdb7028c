-- Palette: the tables, views and procedures of the site (table = pal_ + object name less its leading o; columns = its members)

CREATE TABLE IF NOT EXISTS `pal_User` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `name` MEDIUMTEXT NULL,
  `surname` MEDIUMTEXT NULL,
  `email` MEDIUMTEXT NULL,
  `password` MEDIUMTEXT NULL,
  `tel` MEDIUMTEXT NULL,
  `company` MEDIUMTEXT NULL,
  `addressCompany` MEDIUMTEXT NULL,
  `addressPhysical` MEDIUMTEXT NULL,
  `addressPostal` MEDIUMTEXT NULL,
  `idNumber` MEDIUMTEXT NULL,
  `vatNum` MEDIUMTEXT NULL,
  `userType` INT NOT NULL DEFAULT 0,
  `customerCode` MEDIUMTEXT NULL,
  `modules` MEDIUMTEXT NULL,
  `cookieId` MEDIUMTEXT NULL,
  `resetCode` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0,
  `isSetup` TINYINT(1) NOT NULL DEFAULT 0,
  `isTermsAccepted` TINYINT(1) NOT NULL DEFAULT 0,
  `isReset` TINYINT(1) NOT NULL DEFAULT 0,
  `birthDate` DATETIME NULL,
  `dateCreated` DATETIME NULL,
  `dateUpdated` DATETIME NULL,
  `dateLoggedOn` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_Setup` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `code` MEDIUMTEXT NULL,
  `customer` MEDIUMTEXT NULL,
  `name` MEDIUMTEXT NULL,
  `surname` MEDIUMTEXT NULL,
  `email` MEDIUMTEXT NULL,
  `tel` MEDIUMTEXT NULL,
  `licenceKey` MEDIUMTEXT NULL,
  `licenceDate` DATETIME NULL,
  `versionNo` MEDIUMTEXT NULL,
  `versionDate` DATETIME NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0,
  `dateUpdated` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_Module` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `module` MEDIUMTEXT NULL,
  `control` MEDIUMTEXT NULL,
  `path` MEDIUMTEXT NULL,
  `objectName` MEDIUMTEXT NULL,
  `valueField` MEDIUMTEXT NULL,
  `displayField` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

