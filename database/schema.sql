-- The database schema (PostgreSQL 15), version 1, in its plainest form.
-- Run on an empty database: by scripts/db.sh (psql), or by the upgrade wizard, which runs this
-- file (embedded in Telrino.OnTime) in one transaction for a database of version 0.
-- Plain SQL only (no psql commands). Each part appends its tables in a block "-- <part> tables".

-- core tables

-- The schema version (OnTimeConstants.CurrentDBVersion).
CREATE TABLE schema_version (
	version integer NOT NULL
);
INSERT INTO schema_version (version) VALUES (1);

-- The oldest product versions that can use this database (OnTimeConstants.Current*Version).
CREATE TABLE min_product_versions (
	min_ontime_web_version integer NOT NULL,
	min_email_service_version integer NOT NULL,
	min_vsnet_version integer NOT NULL
);
INSERT INTO min_product_versions VALUES (1, 1, 1);

-- People who sign in. login_id is lower case; password is Security.ComputeHash of the password;
-- settings is the XML of UserSettings.
CREATE TABLE users (
	user_id serial PRIMARY KEY,
	login_id varchar(50) NOT NULL UNIQUE,
	windows_id varchar(100) NOT NULL DEFAULT '',
	first_name varchar(50) NOT NULL DEFAULT '',
	last_name varchar(50) NOT NULL DEFAULT '',
	email varchar(100) NOT NULL DEFAULT '',
	password varchar(100) NOT NULL DEFAULT '',
	use_windows_auth boolean NOT NULL DEFAULT false,
	is_active boolean NOT NULL DEFAULT true,
	is_admin boolean NOT NULL DEFAULT false,
	settings text
);
-- The administrator: login admin, password admin (see README).
INSERT INTO users (login_id, first_name, last_name, password, is_admin)
	VALUES ('admin', 'System', 'Administrator', 'jGl25bVBBBW96Qi9Te4V37Fnqchz/Eu4qB9vKrRIqRg=', true);

-- Rights of non-administrators: SecuredFeatures values, and SecuredProjectFeatures values per
-- project (project_id 0 = every project).
CREATE TABLE user_permissions (
	user_id integer NOT NULL REFERENCES users ON DELETE CASCADE,
	feature integer NOT NULL,
	PRIMARY KEY (user_id, feature)
);
CREATE TABLE user_project_permissions (
	user_id integer NOT NULL REFERENCES users ON DELETE CASCADE,
	project_id integer NOT NULL,
	feature integer NOT NULL,
	PRIMARY KEY (user_id, project_id, feature)
);

-- Exceptions recorded by ExceptionPublisher.
CREATE TABLE exception_log (
	exception_log_id serial PRIMARY KEY,
	logged_at timestamp NOT NULL,
	machine_name varchar(100) NOT NULL,
	exception_type varchar(200) NOT NULL,
	message text NOT NULL,
	details text NOT NULL
);

-- 003 tables (customer portal admin site; projects, filters, fields, workflow and lookup lists shared with 005)
CREATE TABLE customers (
	customerid serial PRIMARY KEY,
	companyname varchar(255) NOT NULL DEFAULT '',
	companyurl varchar(255) NOT NULL DEFAULT ''
);

CREATE TABLE customercontacts (
	customercontactid serial PRIMARY KEY,
	customerid integer NOT NULL DEFAULT 0,
	firstname varchar(100) NOT NULL DEFAULT '',
	lastname varchar(100) NOT NULL DEFAULT '',
	email varchar(255) NOT NULL DEFAULT '',
	phone varchar(50) NOT NULL DEFAULT '',
	password varchar(255) NOT NULL DEFAULT '',
	status integer NOT NULL DEFAULT 0 -- CustomerContactStatus: 0 New, 1 Approved, 2 Rejected
);

-- CustomerPortalSettings: one row per property (plus SmtpServer/SmtpPort for Mail)
CREATE TABLE customerportalsettings (
	name varchar(100) PRIMARY KEY,
	value text
);

-- AccessibleFields: listname is one of ViewDefectFields, AddDefectFields, EditDefectFields, ViewFeatureFields, AddFeatureFields, EditFeatureFields
CREATE TABLE customerportalfields (
	listname varchar(50) NOT NULL,
	position integer NOT NULL,
	fieldid integer NOT NULL,
	selected boolean NOT NULL DEFAULT false,
	displayorder integer NOT NULL DEFAULT 0,
	defaultvalue text NOT NULL DEFAULT '',
	PRIMARY KEY (listname, position)
);

-- recordtype: FieldRecordTypes 1 Defect, 2 Feature, 3 Task
CREATE TABLE fields (
	fieldid serial PRIMARY KEY,
	recordtype integer NOT NULL,
	fieldlabel varchar(100) NOT NULL,
	tablefieldname varchar(100) NOT NULL,
	iseditable boolean NOT NULL DEFAULT true,
	displayorder integer NOT NULL DEFAULT 0
);

-- filtertype: FilterTypes 1 Defect, 2 Feature, 3 Task, 4 CustomerPortalFeatures; filterstring is a DataTable.Select expression
CREATE TABLE filters (
	filterid serial PRIMARY KEY,
	name varchar(100) NOT NULL,
	filtertype integer NOT NULL,
	private boolean NOT NULL DEFAULT false,
	userid integer NOT NULL DEFAULT 0,
	filterstring text NOT NULL DEFAULT ''
);

CREATE TABLE projects (
	projectid serial PRIMARY KEY,
	name varchar(255) NOT NULL,
	parentid integer NOT NULL DEFAULT 0,
	isactive boolean NOT NULL DEFAULT true,
	startdate timestamp NOT NULL DEFAULT '1900-01-01',
	duedate timestamp NOT NULL DEFAULT '1900-01-01',
	description text NOT NULL DEFAULT ''
);

CREATE TABLE statustypes (statustypeid serial PRIMARY KEY, name varchar(100) NOT NULL, displayorder integer NOT NULL DEFAULT 0);
CREATE TABLE prioritytypes (prioritytypeid serial PRIMARY KEY, name varchar(100) NOT NULL, displayorder integer NOT NULL DEFAULT 0);
CREATE TABLE severitytypes (severitytypeid serial PRIMARY KEY, name varchar(100) NOT NULL, displayorder integer NOT NULL DEFAULT 0);
CREATE TABLE timeunittypes (timeunittypeid serial PRIMARY KEY, name varchar(100) NOT NULL, minutes integer NOT NULL DEFAULT 1, displayorder integer NOT NULL DEFAULT 0);

-- workflowsteptype: WorkflowStepTypes 1 Defect, 2 Feature; edittype ForceEditTypes; completiondate CompletionDateTypes; reassignuserid -1 = the current user
CREATE TABLE workflowsteps (
	workflowstepid serial PRIMARY KEY,
	name varchar(100) NOT NULL,
	workflowsteptype integer NOT NULL,
	displayorder integer NOT NULL DEFAULT 0,
	forceedit boolean NOT NULL DEFAULT false,
	edittype integer NOT NULL DEFAULT 0,
	setstatus boolean NOT NULL DEFAULT false,
	statustypeid integer NOT NULL DEFAULT 0,
	setpercentcomplete boolean NOT NULL DEFAULT false,
	percentcomplete integer NOT NULL DEFAULT 0,
	setcompletiondate boolean NOT NULL DEFAULT false,
	completiondate integer NOT NULL DEFAULT 0,
	reassignitem boolean NOT NULL DEFAULT false,
	reassignuserid integer NOT NULL DEFAULT 0
);

INSERT INTO statustypes (name, displayorder) VALUES ('Open', 1), ('In progress', 2), ('Fixed', 3), ('Closed', 4);
INSERT INTO prioritytypes (name, displayorder) VALUES ('Low', 1), ('Medium', 2), ('High', 3);
INSERT INTO severitytypes (name, displayorder) VALUES ('Minor', 1), ('Major', 2), ('Critical', 3);
INSERT INTO timeunittypes (name, minutes, displayorder) VALUES ('Minutes', 1, 1), ('Hours', 60, 2), ('Days', 480, 3);
INSERT INTO workflowsteps (name, workflowsteptype, displayorder, setstatus, statustypeid) VALUES
	('New', 1, 1, true, 1), ('Assigned', 1, 2, true, 2), ('Fixed', 1, 3, true, 3), ('Verified', 1, 4, true, 4),
	('Proposed', 2, 1, true, 1), ('Approved', 2, 2, true, 2), ('Implemented', 2, 3, true, 3);

INSERT INTO fields (recordtype, fieldlabel, tablefieldname, iseditable, displayorder) VALUES
	(1, 'Defect ID', 'DefectId', false, 1), (1, 'Project', 'ProjectId', true, 2), (1, 'Name', 'Name', true, 3),
	(1, 'Description', 'Description', true, 4), (1, 'Assigned to', 'AssignedToId', true, 5), (1, 'Reported by', 'ReportedById', true, 6),
	(1, 'Reported by customer', 'ReportedByCustomerContactId', true, 7), (1, 'Status', 'StatusTypeId', true, 8), (1, 'Priority', 'PriorityTypeId', true, 9),
	(1, 'Severity', 'SeverityTypeId', true, 10), (1, 'Workflow step', 'WorkflowStepId', true, 11), (1, 'Estimated duration', 'EstimatedDuration', true, 12),
	(1, 'Estimated unit', 'DurationUnitTypeId', true, 13), (1, 'Actual duration', 'ActualDuration', true, 14), (1, 'Actual unit', 'ActualUnitTypeId', true, 15),
	(1, 'Publicly viewable', 'PubliclyViewable', true, 16), (1, 'Date found', 'DateFound', true, 17), (1, 'Build number', 'BuildNumber', true, 18),
	(1, 'Notes', 'Notes', true, 19), (1, 'Steps to reproduce', 'ReplicationProcedures', true, 20), (1, 'Resolution', 'Resolution', true, 21),
	(1, 'Last updated', 'LastUpdatedDateTime', false, 22),
	(2, 'Feature ID', 'FeatureId', false, 1), (2, 'Project', 'ProjectId', true, 2), (2, 'Name', 'Name', true, 3),
	(2, 'Description', 'Description', true, 4), (2, 'Assigned to', 'AssignedToId', true, 5), (2, 'Requested by', 'RequestedById', true, 6),
	(2, 'Requested by customer', 'RequestedByCustomerContactId', true, 7), (2, 'Status', 'StatusTypeId', true, 8), (2, 'Priority', 'PriorityTypeId', true, 9),
	(2, 'Workflow step', 'WorkflowStepId', true, 10), (2, 'Estimated duration', 'EstimatedDuration', true, 11), (2, 'Estimated unit', 'DurationUnitTypeId', true, 12),
	(2, 'Actual duration', 'ActualDuration', true, 13), (2, 'Actual unit', 'ActualUnitTypeId', true, 14), (2, 'Publicly viewable', 'PubliclyViewable', true, 15),
	(2, 'Planned build', 'PlannedBuildNumber', true, 16), (2, 'Start date', 'StartDate', true, 17), (2, 'Due date', 'DueDate', true, 18),
	(2, 'Notes', 'Notes', true, 19), (2, 'Last updated', 'LastUpdatedDateTime', false, 20);

INSERT INTO customerportalsettings (name, value) VALUES
	('SmtpServer', 'localhost'), ('SmtpPort', '25'),
	('DefectAttachmentSettings', '1'), ('FeatureAttachmentSettings', '1'),
	('RegistrationApprovalEmailSubject', 'Your customer portal account'),
	('RegistrationApprovalEmailMessage', 'Your customer portal account has been approved. Sign in with the e-mail address [email] and the password [password].'),
	('ForgotPasswordEmailSubject', 'Your customer portal password'),
	('ForgotPasswordEmailMessage', 'Your customer portal password is [password].'),
	('NotificationEmailSubject', 'Customer portal notification'),
	('NotificationEmailMessage', 'A customer has registered on the customer portal.');

-- 004 tables

-- POP3 accounts that the e-mail service checks every timer_interval minutes; last_checked is
-- OnTimeConstants.MinValidDate until the first check.
CREATE TABLE mail_accounts (
	account_id serial PRIMARY KEY,
	server varchar(255) NOT NULL,
	port integer NOT NULL DEFAULT 110,
	user_name varchar(255) NOT NULL,
	password varchar(255) NOT NULL DEFAULT '',
	timer_interval integer NOT NULL DEFAULT 5,
	last_checked timestamp NOT NULL DEFAULT '1900-01-01',
	is_active boolean NOT NULL DEFAULT true
);
