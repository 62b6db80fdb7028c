-- Palette: only the rows the code relies on by id or name

-- the install itself (no licence key: the licence checks stay closed until the vendor issues one)
INSERT INTO `pal_Setup` (`recId`, `code`, `customer`, `name`, `surname`, `email`, `tel`, `licenceKey`, `versionNo`, `isActive`) VALUES
(1, 'PALETTE-1', 'Palette', 'Palette', 'Admin', 'admin@palette.example', '', '', '1.0', 1);

-- the module registry: recId = pNums.Module, control = path under ~/controls/, path = the admin page
INSERT INTO `pal_Module` (`recId`, `module`, `control`, `path`, `sequence`, `isCanvas`, `isActive`) VALUES
(1, 'Content', 'module/content.ascx', 'Admin_Content.aspx', 1, 1, 1),
(2, 'Surfaces', 'surface/surface.ascx', 'Admin_Surface.aspx', 2, 1, 1),
(3, 'Tasks', 'module/task.ascx', 'Admin_Tasks.aspx', 3, 1, 1),
(4, 'Products', 'module/products.ascx', 'Admin_Products.aspx', 4, 1, 1),
(8, 'AdminSpaces', 'surface/surface.ascx', '', 8, 0, 0),
(12, 'Banners', '', 'Admin_Banners.aspx', 12, 0, 1),
(13, 'Gallery', '', 'Admin_Gallery.aspx', 13, 0, 1),
(14, 'Pages', '', 'Admin_Canvas.aspx', 14, 0, 1),
(15, 'Product Brands', '', 'Admin_ProductBrands.aspx', 15, 0, 1),
(16, 'Product Categories', '', 'Admin_ProductCategories.aspx', 16, 0, 1),
(17, 'Templates', '', 'Admin_Templates.aspx', 17, 0, 1),
(18, 'Users', '', 'Admin_Users.aspx', 18, 0, 1),
(19, 'FAQ', 'module/faq.ascx', 'Admin_FAQ.aspx', 19, 1, 1),
(20, 'Calendar', 'module/calendar.ascx', 'Admin_Calendar.aspx', 20, 1, 1),
(21, 'Doctors', '', 'Debtors_Doctors.aspx', 21, 0, 1),
(22, 'Medical Administrators', '', 'Debtors_MedAdmins.aspx', 22, 0, 1),
(23, 'Tariffs', '', 'Debtors_Tariffs.aspx', 23, 0, 1),
(24, 'ICD-10 Codes', '', 'Debtors_ICD10.aspx', 24, 0, 1),
(25, 'Practices', '', 'Debtors_Practices.aspx', 25, 0, 1),
(26, 'Procedures', '', 'Debtors_Procedures.aspx', 26, 0, 1);
-- Medical Schemes is also the picklist a surface field binds to (objectName, valueField, displayField): the MSV import fills it by code
INSERT INTO `pal_Module` (`recId`, `module`, `control`, `path`, `objectName`, `valueField`, `displayField`, `sequence`, `isCanvas`, `isPicklist`, `isActive`) VALUES
(27, 'Medical Schemes', '', 'Debtors_Schemes.aspx', 'oMedicalScheme', 'code', 'name', 27, 0, 1, 1);

-- banner types (pNums.BannerType); the name is the upload folder
INSERT INTO `pal_BannerType` (`recId`, `bannerType`, `width`, `height`) VALUES (1, 'Slider', 1140, 400);

-- the e-mail templates the code finds by type (pNums.TemplateType) and by a word of their name
INSERT INTO `pal_Template` (`templateTypeId`, `templateName`, `templateContent`) VALUES
(2, 'User registration', '<p>Dear {name} {surname},</p><p>Thank you for registering. You can now log in with {email}.</p>'),
(2, 'Password reset', '<p>A password reset was asked for your account.</p><p><a href="{WebAddress}/reset?q={encCode}">Choose a new password</a> (the link holds for 12 hours).</p>'),
(2, 'Contact us', '<p>Message from {ContactName} ({ContactFromEmail}):</p><p>{ContactMessageBody}</p>');

-- user types (pNums.UserType)
INSERT INTO `pal_UserType` (`recId`, `userType`, `sequence`, `isActive`) VALUES
(1, 'Patient', 1, 1), (2, 'Practitioner', 2, 1), (3, 'Practice Collaborator', 3, 1), (4, 'Practice Manager', 4, 1),
(5, 'Finance Staff', 5, 1), (6, 'Normal', 6, 1), (7, 'Manager', 7, 1), (8, 'Technical', 8, 1), (9, 'Support Staff', 9, 1),
(10, 'Administrator', 10, 1), (11, 'System Admin', 11, 1), (12, 'System', 12, 1);

-- template types (pNums.TemplateType)
INSERT INTO `pal_TemplateType` (`recId`, `templateType`, `sequence`, `isActive`) VALUES
(1, 'Email', 1, 1), (2, 'Contact', 2, 1), (3, 'Admin Defined', 3, 1), (4, 'Task', 4, 1), (5, 'Billing', 5, 1);

-- picture types (pNums.PictureType); the name is the gallery's upload folder
INSERT INTO `pal_PictureType` (`recId`, `type`) VALUES (1, 'Home'), (2, 'Gallery');

-- the install as a customer of the central database: the users control lists its users under this code
INSERT INTO `pal_Customer` (`code`, `customer`, `isActive`) VALUES ('PALETTE-1', 'Palette', 1);

-- surface field types (pNums.FieldType) offered by the designer
INSERT INTO `pal_SurfaceFieldType` (`recId`, `surfaceFieldType`, `isActive`) VALUES
(1, 'Tab', 1), (2, 'Group', 1), (3, 'Text', 1), (4, 'Number', 1), (5, 'Decimal', 1), (6, 'Picklist', 1), (7, 'Date', 1),
(8, 'Checkbox', 1), (9, 'Radio button list', 1), (10, 'Button', 1), (11, 'Grid', 1), (12, 'Attachment', 1), (13, 'Relational field', 1),
(18, 'Content', 1), (19, 'Placeholder', 1), (20, 'Caption', 1), (21, 'Note', 1), (22, 'Debtors', 1), (23, 'Mediswitch MSV', 1), (24, 'Composite', 1);

-- surface grid edit types (pNums.SurfaceGridEditType)
INSERT INTO `pal_SurfaceGridEditType` (`recId`, `gridEditType`, `isActive`) VALUES (1, 'Form', 1), (2, 'Row', 1), (3, 'Grid', 1);

-- the notification the surfaces send when a patient completes a registration surface (found by its name)
INSERT INTO `pal_Template` (`templateTypeId`, `templateName`, `templateContent`) VALUES
(1, 'patient registration notification', '<p>{FirstName} {Surname} ({Email}, {ContactNumber}) registered on {RegistrationDate} as patient {PatientNumber}.</p><p><a href="{WebAddress}/admin">Open the site</a></p>');

-- attachment types (pNums.AttachmentType); pdf is numbered for generated statements but not offered for upload
INSERT INTO `pal_AttachmentType` (`recId`, `attachmentType`, `isActive`) VALUES (1, 'Image', 1), (2, 'Document', 1), (3, 'PDF', 0);

-- the quote e-mails of the cart: to the admin (type AdminDefined) and to the customer (type Contact), found by "quote" in the name
INSERT INTO `pal_Template` (`templateTypeId`, `templateName`, `templateContent`) VALUES
(3, 'Quote request', '<p>Quote request {orderRef} from {name} {surname} ({email}, {tel}):</p>{orderItems}<p>Total: {orderTotal}</p>'),
(2, 'Quote request received', '<p>Dear {name} {surname},</p><p>Thank you for your quote request {orderRef}. We will be in touch soon.</p>{orderItems}<p>Total: {orderTotal}</p>');

-- note types (pNums.NoteType); only editable notes are offered when adding a note
INSERT INTO `pal_NoteType` (`recId`, `noteType`, `isActive`) VALUES
(1, 'Editable', 1), (2, 'System', 0), (3, 'Surface item', 0), (4, 'Surface item edited', 0), (5, 'Task', 0), (6, 'Account', 0), (7, 'Account claim', 0);

-- task categories and types (pNums.TaskCategory, pNums.TaskType): the type filter lists a type as "<category> <type>"
INSERT INTO `pal_TaskCategory` (`recId`, `taskCategory`, `isActive`) VALUES (1, 'Query', 1), (2, 'Feature', 1);
INSERT INTO `pal_TaskType` (`recId`, `taskCategoryId`, `taskType`, `isActive`) VALUES (1, 1, 'General', 1), (2, 2, 'Development', 1);

-- task priorities (pNums.TaskPriority); a new task defaults to Normal
INSERT INTO `pal_TaskPriority` (`recId`, `taskPriority`, `isActive`) VALUES (1, 'Urgent', 1), (2, 'High', 1), (3, 'Normal', 1), (4, 'Low', 1);

-- task statuses (pNums.TaskStatus): the list colours a status whose name, less its spaces, is an enum name; a new task is Open.
-- RESOLVED (11) and CLOSED (14) match the rows Resolved and Closed by name, so they have no rows of their own
INSERT INTO `pal_TaskStatus` (`recId`, `taskStatus`, `isActive`) VALUES
(1, 'Open', 1), (2, 'New', 1), (3, 'Assigned', 1), (4, 'In Progress', 1), (5, 'In_Progress', 1), (6, 'On Hold', 1), (7, 'Blocked', 1),
(8, 'In Testing', 1), (9, 'Review', 1), (10, 'Resolved', 1), (12, 'Re_Opened', 1), (13, 'Closed', 1);

-- the task notification, found by "task" in the name: the support desk reads it as type Task, the task module as type Email
INSERT INTO `pal_Template` (`templateTypeId`, `templateName`, `templateContent`) VALUES
(4, 'Task', '<p>Task {TaskNumber} ({Project}): {Subject}</p><p>Initiator: {Initiator}<br/>Assignee: {Assignee}<br/>Status: {Status}</p><p><a href="{WebAddress}/admin">Open the site</a></p>'),
(1, 'Task', '<p>Task {TaskNumber} ({Project}): {Subject}</p><p>Initiator: {Initiator}<br/>Assignee: {Assignee}<br/>Status: {Status}</p><p><a href="{WebAddress}/admin">Open the site</a></p>');

-- patient billing: the account enquiry module (pNums.Module.Debtors) and the canvas the surfaces' Debtors button opens by name
INSERT INTO `pal_Module` (`recId`, `module`, `control`, `path`, `sequence`, `isCanvas`, `isActive`) VALUES
(7, 'Debtors', 'module/enquiry.ascx', '', 7, 1, 1);
INSERT INTO `pal_Canvas` (`name`, `display`, `userTypes`, `isActive`, `isVisible`, `isAccessible`, `isRestricted`, `isPanelShown`) VALUES
('enquiry', 'Account enquiry', '2,3,4,5,6,7,8,9,10,11,12', 1, 0, 1, 1, 1);
INSERT INTO `pal_CanvasMetaData` (`canvasId`, `moduleId`, `entityId`, `sequence`, `isActive`)
SELECT `recId`, 7, 0, 1, 1 FROM `pal_Canvas` WHERE `name` = 'enquiry';

-- the ledger's number series, by name: invoice (bills and debit journals) and receipt (payments and credit journals)
INSERT INTO `pal_AccountNumber` (`numberType`, `lastNumberUsed`) VALUES ('invoice', 0), ('receipt', 0);

-- transaction types and their payment methods (found by the names Payment and Journal; CRED and DEB post journals)
INSERT INTO `pal_TransactionType` (`recId`, `transactionType`) VALUES (1, 'Payment'), (2, 'Journal');
INSERT INTO `pal_PaymentType` (`transactionTypeId`, `paymentType`, `paymentCode`, `allowAllocations`) VALUES
(1, 'Cash', 'CASH', 1), (1, 'EFT', 'EFT', 1), (1, 'Cheque', 'CHQ', 1), (1, 'Card', 'CARD', 1),
(2, 'Credit journal', 'CRED', 1), (2, 'Debit journal', 'DEB', 0);

-- places of service (claim indicators; 11, consulting rooms, is the default the forms select); IH/OH picks the tariff rate
INSERT INTO `pal_PlaceOfService` (`indicator`, `display`, `rateType`, `isActive`) VALUES
('11', 'Consulting rooms', 'OH', 1), ('21', 'Inpatient hospital', 'IH', 1), ('22', 'Outpatient hospital', 'IH', 1), ('24', 'Day clinic', 'IH', 1);

-- the statement's templates (type Billing), found by a word of their name: invoice header and body, and the e-mail
INSERT INTO `pal_Template` (`templateTypeId`, `templateName`, `templateContent`) VALUES
(5, 'Invoice header', '<h2>{Heading}</h2><p>Date: {Date}</p><p>{Account.title} {Account.initials} {Account.surname}<br/>{Account.postalAddress}</p><p>Patient: {Account.patientTitle} {Account.patientName} {Account.patientSurname}, medical aid {Account.medAidName} {Account.medAidNumber}</p><p>VAT no. {Practice.vatNum}</p>'),
(5, 'Invoice body', '{PatientMessage}{AccountLines}<p><strong>Balance due: {Balance}</strong></p>'),
(5, 'Email statement', '<p>Dear {Account.title} {Account.surname},</p><p>Your statement of {Date} is attached.</p><p>{Message}</p>');

-- the debtors reports, a module an admin puts on a canvas page
INSERT INTO `pal_Module` (`recId`, `module`, `control`, `path`, `sequence`, `isCanvas`, `isActive`) VALUES
(28, 'Debtors Reports', 'module/debtorsReports.ascx', '', 28, 1, 1);
