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
  `isCanvas` TINYINT(1) NOT NULL DEFAULT 0,
  `isPicklist` TINYINT(1) NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Content` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `title` MEDIUMTEXT NULL,
  `contentHTML` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Template` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `templateTypeId` INT NOT NULL DEFAULT 0,
  `templateName` MEDIUMTEXT NULL,
  `templateContent` MEDIUMTEXT NULL
);

CREATE TABLE IF NOT EXISTS `pal_TemplateType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `templateType` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Subscriber` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `email` MEDIUMTEXT NULL,
  `name` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Banner` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `bannerTypeId` INT NOT NULL DEFAULT 0,
  `title` MEDIUMTEXT NULL,
  `caption` MEDIUMTEXT NULL,
  `path` MEDIUMTEXT NULL,
  `fileName` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `hideTitle` TINYINT(1) NOT NULL DEFAULT 0,
  `hideCaption` TINYINT(1) NOT NULL DEFAULT 0,
  `startDate` DATETIME NULL,
  `endDate` DATETIME NULL,
  `dateSaved` DATETIME NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_BannerType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `bannerType` MEDIUMTEXT NULL,
  `width` INT NOT NULL DEFAULT 0,
  `height` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Gallery` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `pictureTypeId` INT NOT NULL DEFAULT 0,
  `catId` INT NOT NULL DEFAULT 0,
  `title` MEDIUMTEXT NULL,
  `description` MEDIUMTEXT NULL,
  `fileName` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `dateSaved` DATETIME NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_PictureType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `type` MEDIUMTEXT NULL
);

CREATE TABLE IF NOT EXISTS `pal_GalleryCategory` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `category` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Canvas` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `parentId` INT NOT NULL DEFAULT 0,
  `name` MEDIUMTEXT NULL,
  `display` MEDIUMTEXT NULL,
  `description` MEDIUMTEXT NULL,
  `externalPath` MEDIUMTEXT NULL,
  `userTypes` MEDIUMTEXT NULL,
  `seoTitle` MEDIUMTEXT NULL,
  `seoKeywords` MEDIUMTEXT NULL,
  `seoDescription` MEDIUMTEXT NULL,
  `seoAnalyticsCode` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0,
  `isVisible` TINYINT(1) NOT NULL DEFAULT 0,
  `isVisibleFooter` TINYINT(1) NOT NULL DEFAULT 0,
  `isAccessible` TINYINT(1) NOT NULL DEFAULT 0,
  `isRestricted` TINYINT(1) NOT NULL DEFAULT 0,
  `isExternal` TINYINT(1) NOT NULL DEFAULT 0,
  `isComposite` TINYINT(1) NOT NULL DEFAULT 0,
  `isPanelShown` TINYINT(1) NOT NULL DEFAULT 0,
  `isDefaultToForm` TINYINT(1) NOT NULL DEFAULT 0,
  `isRightAligned` TINYINT(1) NOT NULL DEFAULT 0,
  `dateCreated` DATETIME NULL,
  `dateUpdated` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_CanvasMetaData` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `canvasId` INT NOT NULL DEFAULT 0,
  `moduleId` INT NOT NULL DEFAULT 0,
  `entityId` INT NOT NULL DEFAULT 0,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Composite` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `canvasId` INT NOT NULL DEFAULT 0,
  `name` MEDIUMTEXT NULL,
  `composite` MEDIUMTEXT NULL,
  `dateCreated` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_UserType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `userType` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_FAQ` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `question` MEDIUMTEXT NULL,
  `answer` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Surface` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surface` MEDIUMTEXT NULL,
  `name` MEDIUMTEXT NULL,
  `isModal` TINYINT(1) NOT NULL DEFAULT 0,
  `isPublished` TINYINT(1) NOT NULL DEFAULT 0,
  `isDefaultToForm` TINYINT(1) NOT NULL DEFAULT 0,
  `isWizzard` TINYINT(1) NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0,
  `dateCreated` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_SurfaceField` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceId` INT NOT NULL DEFAULT 0,
  `parentId` INT NOT NULL DEFAULT 0,
  `surfaceFieldTypeId` INT NOT NULL DEFAULT 0,
  `surfaceFieldDisplay` MEDIUMTEXT NULL,
  `surfaceFieldName` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `colSequence` INT NOT NULL DEFAULT 0,
  `length` INT NOT NULL DEFAULT 0,
  `placeholder` MEDIUMTEXT NULL,
  `lookupCategory` INT NOT NULL DEFAULT 0,
  `relationalObject` MEDIUMTEXT NULL,
  `relationalSurface` MEDIUMTEXT NULL,
  `relationalFields` MEDIUMTEXT NULL,
  `contentId` INT NOT NULL DEFAULT 0,
  `controlledValue` MEDIUMTEXT NULL,
  `controlText` MEDIUMTEXT NULL,
  `isControlled` TINYINT(1) NOT NULL DEFAULT 0,
  `defaultToCurrent` TINYINT(1) NOT NULL DEFAULT 0,
  `required` TINYINT(1) NOT NULL DEFAULT 0,
  `isUnique` TINYINT(1) NOT NULL DEFAULT 0,
  `isGrid` TINYINT(1) NOT NULL DEFAULT 0,
  `isFilter` TINYINT(1) NOT NULL DEFAULT 0,
  `isHidden` TINYINT(1) NOT NULL DEFAULT 0,
  `isReadOnly` TINYINT(1) NOT NULL DEFAULT 0,
  `isAutoPostback` TINYINT(1) NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_SurfaceFieldType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceFieldType` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_SurfaceItem` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceId` INT NOT NULL DEFAULT 0,
  `createdBy` INT NOT NULL DEFAULT 0,
  `updatedBy` INT NOT NULL DEFAULT 0,
  `dateCreated` DATETIME NULL,
  `dateUpdated` DATETIME NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_SurfaceFieldData` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceId` INT NOT NULL DEFAULT 0,
  `surfaceItemId` INT NOT NULL DEFAULT 0,
  `surfaceFieldID` INT NOT NULL DEFAULT 0,
  `surfaceFieldValueChar` MEDIUMTEXT NULL,
  `surfaceFieldValueNum` INT NOT NULL DEFAULT 0,
  `surfaceFieldValueDecimal` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `surfaceFieldValueDate` DATETIME NULL,
  `surfaceFieldValueBool` TINYINT(1) NOT NULL DEFAULT 0,
  `surfaceFieldLookupID` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_SurfaceLookupCategory` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `lookupCategory` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_SurfaceLookup` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `categoryId` INT NOT NULL DEFAULT 0,
  `display` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `wantsReason` TINYINT(1) NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_SurfaceGridOptions` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceId` INT NOT NULL DEFAULT 0,
  `surfaceGridEditTypeId` INT NOT NULL DEFAULT 0,
  `pagingCount` INT NOT NULL DEFAULT 0,
  `viewIcon` MEDIUMTEXT NULL,
  `allowAdd` TINYINT(1) NOT NULL DEFAULT 0,
  `allowEdit` TINYINT(1) NOT NULL DEFAULT 0,
  `allowRemove` TINYINT(1) NOT NULL DEFAULT 0,
  `allowView` TINYINT(1) NOT NULL DEFAULT 0,
  `allowSort` TINYINT(1) NOT NULL DEFAULT 0,
  `allowFilter` TINYINT(1) NOT NULL DEFAULT 0,
  `isTabbed` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_SurfaceGridEditType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `gridEditType` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Note` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `moduleId` INT NOT NULL DEFAULT 0,
  `entityId` INT NOT NULL DEFAULT 0,
  `typeId` INT NOT NULL DEFAULT 0,
  `title` MEDIUMTEXT NULL,
  `caption` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0,
  `dateSaved` DATETIME NULL,
  `dateUpdated` DATETIME NULL,
  `userIdSaved` INT NOT NULL DEFAULT 0,
  `userIdUpdated` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_NoteType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `noteType` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Product` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `catId` INT NOT NULL DEFAULT 0,
  `typeId` INT NOT NULL DEFAULT 0,
  `brandId` INT NOT NULL DEFAULT 0,
  `name` MEDIUMTEXT NULL,
  `display` MEDIUMTEXT NULL,
  `description` MEDIUMTEXT NULL,
  `specifications` MEDIUMTEXT NULL,
  `size` MEDIUMTEXT NULL,
  `price` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `fileName` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isFeatured` TINYINT(1) NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_ProductCategory` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `parentId` INT NOT NULL DEFAULT 0,
  `name` MEDIUMTEXT NULL,
  `category` MEDIUMTEXT NULL,
  `caption` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Order` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `userId` INT NOT NULL DEFAULT 0,
  `orderRef` MEDIUMTEXT NULL,
  `orderTotal` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `orderSent` TINYINT(1) NOT NULL DEFAULT 0,
  `dateSent` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_OrderItems` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `orderId` INT NOT NULL DEFAULT 0,
  `productId` INT NOT NULL DEFAULT 0,
  `qty` INT NOT NULL DEFAULT 0,
  `unitPrice` DECIMAL(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Customer` (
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
  `isPublished` TINYINT(1) NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0,
  `dateCreated` DATETIME NULL,
  `dateUpdated` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_Doctor` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `title` MEDIUMTEXT NULL,
  `initials` MEDIUMTEXT NULL,
  `surname` MEDIUMTEXT NULL,
  `BHFRegNo` MEDIUMTEXT NULL,
  `practiceId` INT NOT NULL DEFAULT 0,
  `isMember` TINYINT(1) NOT NULL DEFAULT 0,
  `isAssistant` TINYINT(1) NOT NULL DEFAULT 0,
  `assistantType` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_MedicalAdministrator` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `medSchemeName` MEDIUMTEXT NULL,
  `msDestinationCode` MEDIUMTEXT NULL,
  `msMSVAllowed` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_TariffPlan` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `code` MEDIUMTEXT NULL,
  `name` MEDIUMTEXT NULL,
  `liableIndicator` INT NOT NULL DEFAULT 0,
  `claimActivated` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_TariffRate` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `planCode` MEDIUMTEXT NULL,
  `procedureCode` MEDIUMTEXT NULL,
  `rate` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `iHRate` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `oHRate` DECIMAL(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_ICD10` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `icdCode` MEDIUMTEXT NULL,
  `icdDescription` MEDIUMTEXT NULL,
  `isExternal` TINYINT(1) NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Practice` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `vatNum` MEDIUMTEXT NULL,
  `vatRate` DECIMAL(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Procedure` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `code` MEDIUMTEXT NULL,
  `description` MEDIUMTEXT NULL,
  `codeType` INT NOT NULL DEFAULT 0,
  `consumableCode` MEDIUMTEXT NULL,
  `nappi` MEDIUMTEXT NULL,
  `nappiSuffix` MEDIUMTEXT NULL,
  `nonSurgical` TINYINT(1) NOT NULL DEFAULT 0,
  `modifier` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `icd1` MEDIUMTEXT NULL
);

CREATE TABLE IF NOT EXISTS `pal_MedicalScheme` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `code` MEDIUMTEXT NULL,
  `name` MEDIUMTEXT NULL,
  `msDestinationCode` MEDIUMTEXT NULL,
  `planCode` MEDIUMTEXT NULL,
  `email` MEDIUMTEXT NULL
);

CREATE TABLE IF NOT EXISTS `pal_CustomerCode` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `prefix` MEDIUMTEXT NULL,
  `lastNumberUsed` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Project` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `customerCode` MEDIUMTEXT NULL,
  `projectCode` MEDIUMTEXT NULL,
  `name` MEDIUMTEXT NULL,
  `description` MEDIUMTEXT NULL,
  `dateCreated` DATETIME NULL,
  `dateUpdated` DATETIME NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_ProjectNumber` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `custCode` MEDIUMTEXT NULL,
  `prefix` MEDIUMTEXT NULL,
  `lastNumberUsed` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Release` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `versionNo` MEDIUMTEXT NULL,
  `ReleaseNotes` MEDIUMTEXT NULL,
  `isAvailable` TINYINT(1) NOT NULL DEFAULT 0,
  `versionDate` DATETIME NULL,
  `dateSaved` DATETIME NULL,
  `dateUpdated` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_ProductBrand` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `brand` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Attachment` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `moduleId` INT NOT NULL DEFAULT 0,
  `entityId` INT NOT NULL DEFAULT 0,
  `typeId` INT NOT NULL DEFAULT 0,
  `display` MEDIUMTEXT NULL,
  `fileName` MEDIUMTEXT NULL,
  `folderName` MEDIUMTEXT NULL,
  `sourcePath` MEDIUMTEXT NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0,
  `dateSaved` DATETIME NULL,
  `dateUpdated` DATETIME NULL,
  `userIdSaved` INT NOT NULL DEFAULT 0,
  `userIdUpdated` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_AttachmentType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `attachmentType` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Task` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `customerCode` MEDIUMTEXT NULL,
  `projectCode` MEDIUMTEXT NULL,
  `taskNumber` MEDIUMTEXT NULL,
  `name` MEDIUMTEXT NULL,
  `description` MEDIUMTEXT NULL,
  `taskCategoryId` INT NOT NULL DEFAULT 0,
  `taskTypeId` INT NOT NULL DEFAULT 0,
  `taskStatusId` INT NOT NULL DEFAULT 0,
  `taskPriorityId` INT NOT NULL DEFAULT 0,
  `initiatorUserId` INT NOT NULL DEFAULT 0,
  `assigneeUserId` INT NOT NULL DEFAULT 0,
  `canvasId` INT NOT NULL DEFAULT 0,
  `taskSnapshotId` INT NOT NULL DEFAULT 0,
  `taskSnapshotPosX` INT NOT NULL DEFAULT 0,
  `taskSnapshotPosY` INT NOT NULL DEFAULT 0,
  `createdDate` DATETIME NULL,
  `updatedDate` DATETIME NULL,
  `dueDate` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_TaskHistory` (
  `taskId` INT NOT NULL DEFAULT 0,
  `changeNum` INT NOT NULL DEFAULT 0,
  `changeType` MEDIUMTEXT NULL,
  `changeDate` DATETIME NULL,
  `userId` INT NOT NULL DEFAULT 0,
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `customerCode` MEDIUMTEXT NULL,
  `projectCode` MEDIUMTEXT NULL,
  `taskNumber` MEDIUMTEXT NULL,
  `name` MEDIUMTEXT NULL,
  `description` MEDIUMTEXT NULL,
  `taskCategoryId` INT NOT NULL DEFAULT 0,
  `taskTypeId` INT NOT NULL DEFAULT 0,
  `taskStatusId` INT NOT NULL DEFAULT 0,
  `taskPriorityId` INT NOT NULL DEFAULT 0,
  `initiatorUserId` INT NOT NULL DEFAULT 0,
  `assigneeUserId` INT NOT NULL DEFAULT 0,
  `canvasId` INT NOT NULL DEFAULT 0,
  `taskSnapshotId` INT NOT NULL DEFAULT 0,
  `taskSnapshotPosX` INT NOT NULL DEFAULT 0,
  `taskSnapshotPosY` INT NOT NULL DEFAULT 0,
  `createdDate` DATETIME NULL,
  `updatedDate` DATETIME NULL,
  `dueDate` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_TaskCategory` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `taskCategory` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_TaskType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `taskCategoryId` INT NOT NULL DEFAULT 0,
  `taskType` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_TaskStatus` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `taskStatus` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_TaskPriority` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `taskPriority` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_TaskNumber` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `custCode` MEDIUMTEXT NULL,
  `projCode` MEDIUMTEXT NULL,
  `prefix` MEDIUMTEXT NULL,
  `lastNumberUsed` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_TaskSnapshot` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `canvasId` INT NOT NULL DEFAULT 0,
  `customerCode` MEDIUMTEXT NULL,
  `version` INT NOT NULL DEFAULT 0,
  `fileName` MEDIUMTEXT NULL,
  `sourcePath` MEDIUMTEXT NULL,
  `createdByUserId` INT NOT NULL DEFAULT 0,
  `dateCreated` DATETIME NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_Account` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` INT NOT NULL DEFAULT 0,
  `userId` INT NOT NULL DEFAULT 0,
  `title` MEDIUMTEXT NULL,
  `name` MEDIUMTEXT NULL,
  `surname` MEDIUMTEXT NULL,
  `initials` MEDIUMTEXT NULL,
  `idNumber` MEDIUMTEXT NULL,
  `gender` MEDIUMTEXT NULL,
  `postalAddress` MEDIUMTEXT NULL,
  `email` MEDIUMTEXT NULL,
  `birthDate` DATETIME NULL,
  `patientNumber` INT NOT NULL DEFAULT 0,
  `patientTitle` MEDIUMTEXT NULL,
  `patientName` MEDIUMTEXT NULL,
  `patientSurname` MEDIUMTEXT NULL,
  `patientInitials` MEDIUMTEXT NULL,
  `patientCode` MEDIUMTEXT NULL,
  `medAidNumber` MEDIUMTEXT NULL,
  `medCode` MEDIUMTEXT NULL,
  `medAidName` MEDIUMTEXT NULL,
  `isIOD` TINYINT(1) NOT NULL DEFAULT 0,
  `iodEmployerName` MEDIUMTEXT NULL,
  `iodEmployerRegNo` MEDIUMTEXT NULL,
  `iodEmployeeNo` MEDIUMTEXT NULL,
  `iodRefNo` MEDIUMTEXT NULL,
  `iodDate` DATETIME NULL,
  `sequence` INT NOT NULL DEFAULT 0,
  `dateOfService` DATETIME NULL,
  `dateOfCapture` DATETIME NULL,
  `invoiceNo` INT NOT NULL DEFAULT 0,
  `receiptNo` INT NOT NULL DEFAULT 0,
  `procedureType` MEDIUMTEXT NULL,
  `procedureCode` MEDIUMTEXT NULL,
  `procedureDescription` MEDIUMTEXT NULL,
  `procedureNAPPI` MEDIUMTEXT NULL,
  `consumableCode` MEDIUMTEXT NULL,
  `icd1` MEDIUMTEXT NULL,
  `icd2` MEDIUMTEXT NULL,
  `icd3` MEDIUMTEXT NULL,
  `icd4` MEDIUMTEXT NULL,
  `icd5` MEDIUMTEXT NULL,
  `externalCause` MEDIUMTEXT NULL,
  `modifier1` MEDIUMTEXT NULL,
  `modifier2` MEDIUMTEXT NULL,
  `modifier3` MEDIUMTEXT NULL,
  `modifier4` MEDIUMTEXT NULL,
  `qty` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `unitFee` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `amount` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `runningBal` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `liableMed` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `liablePat` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `allocated` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `allocatedReference` MEDIUMTEXT NULL,
  `allocatedAssist` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `allocatedAssistReference` MEDIUMTEXT NULL,
  `isVisible` TINYINT(1) NOT NULL DEFAULT 0,
  `claimSend` TINYINT(1) NOT NULL DEFAULT 0,
  `claimSent` TINYINT(1) NOT NULL DEFAULT 0,
  `planCode` MEDIUMTEXT NULL,
  `placeOfService` INT NOT NULL DEFAULT 0,
  `vatRate` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `serviceType` MEDIUMTEXT NULL,
  `inHospital` TINYINT(1) NOT NULL DEFAULT 0,
  `category` INT NOT NULL DEFAULT 0,
  `authorisationNo` MEDIUMTEXT NULL,
  `referringDocNo` MEDIUMTEXT NULL,
  `referringDoctor` MEDIUMTEXT NULL,
  `doctor` MEDIUMTEXT NULL,
  `doctorNo` INT NOT NULL DEFAULT 0,
  `practiceNo` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_AccountNumber` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `numberType` MEDIUMTEXT NULL,
  `lastNumberUsed` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_PaymentType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `transactionTypeId` INT NOT NULL DEFAULT 0,
  `paymentType` MEDIUMTEXT NULL,
  `paymentCode` MEDIUMTEXT NULL,
  `allowAllocations` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_PlaceOfService` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `indicator` MEDIUMTEXT NULL,
  `display` MEDIUMTEXT NULL,
  `rateType` MEDIUMTEXT NULL,
  `isActive` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_TransactionType` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `transactionType` MEDIUMTEXT NULL
);

CREATE TABLE IF NOT EXISTS `pal_UserAccess` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `userId` INT NOT NULL DEFAULT 0,
  `allowCredit` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_MSClaimLog` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `surfaceItemId` INT NOT NULL DEFAULT 0,
  `invoiceNo` INT NOT NULL DEFAULT 0,
  `transactionType` MEDIUMTEXT NULL,
  `claimResponse` MEDIUMTEXT NULL,
  `isQueued` TINYINT(1) NOT NULL DEFAULT 0,
  `requestText` MEDIUMTEXT NULL,
  `responseText` MEDIUMTEXT NULL,
  `dateSent` DATETIME NULL,
  `userId` INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_MSClaimResponse` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `claimLogId` INT NOT NULL DEFAULT 0,
  `claimRefNo` MEDIUMTEXT NULL,
  `respondingParty` MEDIUMTEXT NULL,
  `msDeliveryTypeInd` MEDIUMTEXT NULL,
  `responseResultCode` MEDIUMTEXT NULL,
  `reversalAllowed` TINYINT(1) NOT NULL DEFAULT 0,
  `dateReceived` DATETIME NULL
);

CREATE TABLE IF NOT EXISTS `pal_MSClaimResponseDetail` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `responseId` INT NOT NULL DEFAULT 0,
  `accountId` INT NOT NULL DEFAULT 0,
  `treatmentClaimedAmount` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `authAmountToProvider` DECIMAL(18,2) NOT NULL DEFAULT 0,
  `patientLiableAmount` DECIMAL(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `pal_MSClaimResponseError` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `detailId` INT NOT NULL DEFAULT 0,
  `errorCode` MEDIUMTEXT NULL,
  `errorDescription` MEDIUMTEXT NULL
);

CREATE TABLE IF NOT EXISTS `pal_MSVLog` (
  `recId` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `destinationCode` MEDIUMTEXT NULL,
  `memberNo` MEDIUMTEXT NULL,
  `isFound` TINYINT(1) NOT NULL DEFAULT 0,
  `responseText` MEDIUMTEXT NULL,
  `dateSent` DATETIME NULL
);

-- views and procedures
DELIMITER //

-- the task list of a customer's project, with the names the list shows and filters on
CREATE OR REPLACE PROCEDURE `sp_Tasks`(IN `CustomerCode` VARCHAR(255), IN `ProjectCode` VARCHAR(255))
BEGIN
  SELECT t.*, p.`name` AS `Project`, c.`taskCategory` AS `Category`, ty.`taskType` AS `Type`, s.`taskStatus` AS `Status`,
         pr.`taskPriority` AS `Priority`, ui.`name` AS `Initiator`, ua.`name` AS `Assignee`
  FROM `pal_Task` t
  LEFT JOIN `pal_Project` p ON p.`projectCode` = t.`projectCode` AND p.`customerCode` = t.`customerCode`
  LEFT JOIN `pal_TaskCategory` c ON c.`recId` = t.`taskCategoryId`
  LEFT JOIN `pal_TaskType` ty ON ty.`recId` = t.`taskTypeId`
  LEFT JOIN `pal_TaskStatus` s ON s.`recId` = t.`taskStatusId`
  LEFT JOIN `pal_TaskPriority` pr ON pr.`recId` = t.`taskPriorityId`
  LEFT JOIN `pal_User` ui ON ui.`recId` = t.`initiatorUserId`
  LEFT JOIN `pal_User` ua ON ua.`recId` = t.`assigneeUserId`
  WHERE t.`customerCode` = `CustomerCode` AND (IFNULL(`ProjectCode`, '') IN ('', '0') OR t.`projectCode` = `ProjectCode`)
  ORDER BY t.`recId` DESC;
END //

-- a task's history rows, newest change first, with who made each change and the names of what it held
CREATE OR REPLACE PROCEDURE `sp_TaskActivityLog`(IN `taskId` INT)
BEGIN
  SELECT h.*, uc.`name` AS `ChangedBy`, s.`taskStatus` AS `Status`, ty.`taskType` AS `Type`, pr.`taskPriority` AS `Priority`,
         ui.`name` AS `Initiator`, ua.`name` AS `Assignee`
  FROM `pal_TaskHistory` h
  LEFT JOIN `pal_User` uc ON uc.`recId` = h.`userId`
  LEFT JOIN `pal_TaskStatus` s ON s.`recId` = h.`taskStatusId`
  LEFT JOIN `pal_TaskType` ty ON ty.`recId` = h.`taskTypeId`
  LEFT JOIN `pal_TaskPriority` pr ON pr.`recId` = h.`taskPriorityId`
  LEFT JOIN `pal_User` ui ON ui.`recId` = h.`initiatorUserId`
  LEFT JOIN `pal_User` ua ON ua.`recId` = h.`assigneeUserId`
  WHERE h.`taskId` = `taskId`
  ORDER BY h.`changeNum` DESC, h.`recId` DESC;
END //

-- the notes filed under a module against any history row of the task
CREATE OR REPLACE PROCEDURE `sp_TaskNotes`(IN `moduleId` INT, IN `taskId` INT)
BEGIN
  SELECT n.* FROM `pal_Note` n JOIN `pal_TaskHistory` h ON h.`recId` = n.`entityId`
  WHERE n.`moduleId` = `moduleId` AND h.`taskId` = `taskId`
  ORDER BY n.`dateSaved` DESC;
END //

-- the attachments filed under a module against any history row of the task
CREATE OR REPLACE PROCEDURE `sp_TaskAttachments`(IN `moduleId` INT, IN `taskId` INT)
BEGIN
  SELECT a.* FROM `pal_Attachment` a JOIN `pal_TaskHistory` h ON h.`recId` = a.`entityId`
  WHERE a.`moduleId` = `moduleId` AND h.`taskId` = `taskId`
  ORDER BY a.`sequence`, a.`dateSaved` DESC;
END //

-- the debtors reports. Each line is dated by its dateOfService, as the ledger orders its lines (a credit note or a reversal
-- carries the date of the line it cancels, so both fall in one period), and amounts keep the ledger's signs (bills and debit
-- notes positive; payments, credit journals and credit notes negative). reportType is the line's procedureType, except that the
-- reversal of a credit journal (a PM line whose allocatedReference is the journal's recId) is reported with the journal (CJ)
CREATE OR REPLACE VIEW `v_AccountReportLine` AS
  SELECT a.*, CASE WHEN a.`procedureType` = 'PM' AND a.`amount` > 0 AND EXISTS (SELECT 1 FROM `pal_Account` o
                   WHERE o.`procedureType` = 'CJ' AND CONCAT(o.`recId`) = a.`allocatedReference`) THEN 'CJ'
              ELSE COALESCE(a.`procedureType`, '') END AS `reportType`
  FROM `pal_Account` a //

-- an invoice: the bill lines (TI) of an account's invoice number; Credited = its lines cancelled by a credit note
CREATE OR REPLACE VIEW `v_InvoiceListing` AS
  SELECT `invoiceNo` AS `InvoiceNumber`, MIN(`dateOfService`) AS `InvoiceDate`, `surfaceItemId` AS `AccountId`, MAX(`patientNumber`) AS `PatientNumber`,
         MAX(`patientName`) AS `PatientName`, MAX(`patientSurname`) AS `PatientSurname`, MAX(`medAidName`) AS `MedicalAid`,
         MAX(`medAidNumber`) AS `MedicalAidNo`, MAX(`doctor`) AS `Doctor`, COUNT(*) AS `Lines`, SUM(`amount`) AS `Amount`,
         SUM(CASE WHEN `isVisible` = 0 THEN `amount` ELSE 0 END) AS `Credited`
  FROM `pal_Account` WHERE `procedureType` = 'TI'
  GROUP BY `surfaceItemId`, `invoiceNo` //

-- a receipt: a payment (PM) or a payment's reversal, by its receipt number
CREATE OR REPLACE VIEW `v_ReceiptListing` AS
  SELECT `receiptNo` AS `ReceiptNumber`, `dateOfService` AS `ReceiptDate`, `surfaceItemId` AS `AccountId`, `patientNumber` AS `PatientNumber`,
         `patientName` AS `PatientName`, `patientSurname` AS `PatientSurname`, `medAidName` AS `MedicalAid`, `procedureCode` AS `Method`,
         `procedureDescription` AS `Description`, `doctor` AS `Doctor`, `amount` AS `Amount`
  FROM `v_AccountReportLine` WHERE `reportType` = 'PM' //

-- a debit note: a debit journal (DJ), numbered from the invoice series
CREATE OR REPLACE VIEW `v_DebitListing` AS
  SELECT `invoiceNo` AS `DebitNoteNumber`, `dateOfService` AS `DebitDate`, `surfaceItemId` AS `AccountId`, `patientNumber` AS `PatientNumber`,
         `patientName` AS `PatientName`, `patientSurname` AS `PatientSurname`, `medAidName` AS `MedicalAid`,
         `procedureDescription` AS `Description`, `doctor` AS `Doctor`, `amount` AS `Amount`
  FROM `pal_Account` WHERE `procedureType` = 'DJ' //

-- a credit: a credit note on a bill or debit line (CN, numbered by its invoiceNo; InvoiceNumber = the credited line's invoice),
-- or a credit journal or its reversal (CJ, numbered by its receiptNo)
CREATE OR REPLACE VIEW `v_CreditListing` AS
  SELECT CASE WHEN a.`reportType` = 'CN' THEN a.`invoiceNo` ELSE a.`receiptNo` END AS `CreditNoteNumber`, a.`dateOfService` AS `CreditDate`,
         a.`reportType` AS `CreditType`, a.`surfaceItemId` AS `AccountId`, a.`patientNumber` AS `PatientNumber`, a.`patientName` AS `PatientName`,
         a.`patientSurname` AS `PatientSurname`, a.`medAidName` AS `MedicalAid`, a.`procedureDescription` AS `Description`, a.`doctor` AS `Doctor`,
         COALESCE(o.`invoiceNo`, 0) AS `InvoiceNumber`, a.`amount` AS `Amount`
  FROM `v_AccountReportLine` a
  LEFT JOIN `pal_Account` o ON a.`reportType` = 'CN' AND CONCAT(o.`recId`) = a.`allocatedReference`
  WHERE a.`reportType` IN ('CN', 'CJ') //

CREATE OR REPLACE PROCEDURE `sp_InvoiceListingByDate`(IN `dateFrom` DATETIME, IN `dateTo` DATETIME)
BEGIN
  SELECT * FROM `v_InvoiceListing` WHERE DATE(`InvoiceDate`) BETWEEN DATE(`dateFrom`) AND DATE(`dateTo`) ORDER BY `InvoiceDate`, `InvoiceNumber`;
END //

CREATE OR REPLACE PROCEDURE `sp_ReceiptListingByDate`(IN `dateFrom` DATETIME, IN `dateTo` DATETIME)
BEGIN
  SELECT * FROM `v_ReceiptListing` WHERE DATE(`ReceiptDate`) BETWEEN DATE(`dateFrom`) AND DATE(`dateTo`) ORDER BY `ReceiptDate`, `ReceiptNumber`;
END //

CREATE OR REPLACE PROCEDURE `sp_DebitListingByDate`(IN `dateFrom` DATETIME, IN `dateTo` DATETIME)
BEGIN
  SELECT * FROM `v_DebitListing` WHERE DATE(`DebitDate`) BETWEEN DATE(`dateFrom`) AND DATE(`dateTo`) ORDER BY `DebitDate`, `DebitNoteNumber`;
END //

CREATE OR REPLACE PROCEDURE `sp_CreditListingByDate`(IN `dateFrom` DATETIME, IN `dateTo` DATETIME)
BEGIN
  SELECT * FROM `v_CreditListing` WHERE DATE(`CreditDate`) BETWEEN DATE(`dateFrom`) AND DATE(`dateTo`) ORDER BY `CreditDate`, `CreditNoteNumber`;
END //

-- the ledger by fiscal period (month), all periods: what each kind of document moved, and the balances the periods open and
-- close with; the assistants' lines (PA, CA) are left out as the account balance leaves them, so the last Closing is the sum of
-- the accounts' balances
CREATE OR REPLACE PROCEDURE `sp_ReconByFiscalPeriod`()
BEGIN
  SELECT `FiscalPeriod`, SUM(`Movement`) OVER (ORDER BY `FiscalPeriod`) - `Movement` AS `Opening`, `Invoices`, `DebitNotes`, `CreditNotes`,
         `Receipts`, `Movement`, SUM(`Movement`) OVER (ORDER BY `FiscalPeriod`) AS `Closing`
  FROM (SELECT DATE_FORMAT(`dateOfService`, '%Y-%m') AS `FiscalPeriod`,
               SUM(CASE WHEN `reportType` = 'TI' THEN `amount` ELSE 0 END) AS `Invoices`,
               SUM(CASE WHEN `reportType` = 'DJ' THEN `amount` ELSE 0 END) AS `DebitNotes`,
               SUM(CASE WHEN `reportType` IN ('CN', 'CJ') THEN `amount` ELSE 0 END) AS `CreditNotes`,
               SUM(CASE WHEN `reportType` = 'PM' THEN `amount` ELSE 0 END) AS `Receipts`,
               SUM(`amount`) AS `Movement`
        FROM `v_AccountReportLine` WHERE `reportType` NOT IN ('PA', 'CA')
        GROUP BY DATE_FORMAT(`dateOfService`, '%Y-%m')) p
  ORDER BY `FiscalPeriod`;
END //

DELIMITER ;

-- the medical-aid claims (MediSwitch): what can be claimed, what was claimed and what the switch answered
CREATE OR REPLACE VIEW `v_AccountsClaimable` AS
  SELECT MIN(`recId`) AS `recId`, `surfaceItemId`, `invoiceNo`, MIN(`dateOfService`) AS `dateOfService`, MIN(`icd1`) AS `icd1`,
         SUM(`amount`) AS `amount`, '' AS `claimResponse`
  FROM `pal_Account` WHERE `procedureType` = 'TI' AND `isVisible` = 1 AND `claimSend` = 1 AND `claimSent` = 0 AND `invoiceNo` > 0
  GROUP BY `surfaceItemId`, `invoiceNo`;

CREATE OR REPLACE VIEW `v_AccountClaimHistory` AS
  SELECT l.`surfaceItemId`, l.`recId` AS `claimLogId`, l.`invoiceNo`,
         (SELECT MIN(a.`dateOfService`) FROM `pal_Account` a WHERE a.`invoiceNo` = l.`invoiceNo` AND a.`procedureType` = 'TI') AS `dateOfService`,
         (SELECT MIN(a.`icd1`) FROM `pal_Account` a WHERE a.`invoiceNo` = l.`invoiceNo` AND a.`procedureType` = 'TI') AS `icd1`,
         l.`claimResponse`, r.`responseResultCode`, r.`respondingParty`, COALESCE(r.`reversalAllowed`, 0) AS `reversalAllowed`
  FROM `pal_MSClaimLog` l
  LEFT JOIN `pal_MSClaimResponse` r ON r.`recId` = (SELECT MAX(x.`recId`) FROM `pal_MSClaimResponse` x WHERE x.`claimLogId` = l.`recId`);

CREATE OR REPLACE VIEW `v_AccountsVerifiedMSV` AS
  SELECT DISTINCT a.`surfaceItemId` FROM `pal_Account` a JOIN `pal_MSVLog` m ON m.`memberNo` = a.`medAidNumber` AND m.`isFound` = 1;

CREATE OR REPLACE VIEW `v_AccountClaimResponseHeader` AS
  SELECT `recId`, `claimLogId`, `recId` AS `responseId` FROM `pal_MSClaimResponse`;

CREATE OR REPLACE VIEW `v_AccountClaimResponseDetail` AS
  SELECT `recId`, `responseId`, `treatmentClaimedAmount`, `authAmountToProvider`, `patientLiableAmount` FROM `pal_MSClaimResponseDetail`;

-- an error is found by the id of its response line
CREATE OR REPLACE VIEW `v_AccountClaimResponseErrors` AS
  SELECT `detailId` AS `recId`, `errorDescription` FROM `pal_MSClaimResponseError`;

CREATE OR REPLACE VIEW `v_AccountClaimHistoryLog` AS
  SELECT `recId` AS `claimLogId`, `invoiceNo`, CONCAT(DATE_FORMAT(`dateSent`, '%d/%m/%Y %H:%i'), ' ', `transactionType`, ': ', `claimResponse`) AS `claimResponse`
  FROM `pal_MSClaimLog`;

DELIMITER //

-- the lines of a claimed invoice with what the switch last answered for each
CREATE OR REPLACE PROCEDURE `sp_GetClaimResultDetails`(IN `invoiceNo` INT)
BEGIN
  SELECT a.`recId`, a.`surfaceItemId`, a.`invoiceNo`, a.`dateOfService`, a.`icd1`, a.`amount`,
         COALESCE(CONCAT(a.`procedureCode`, ': ', FORMAT(d.`authAmountToProvider`, 2), ' to the provider, ', FORMAT(d.`patientLiableAmount`, 2), ' by the patient'), '') AS `claimResponse`
  FROM `pal_Account` a
  LEFT JOIN `pal_MSClaimResponseDetail` d ON d.`recId` = (SELECT MAX(y.`recId`) FROM `pal_MSClaimResponseDetail` y WHERE y.`accountId` = a.`recId`)
  WHERE a.`invoiceNo` = `invoiceNo` AND a.`procedureType` = 'TI' AND a.`isVisible` = 1
  ORDER BY a.`sequence`;
END //

DELIMITER ;
