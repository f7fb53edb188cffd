-- Upgrade of the database schema (PostgreSQL 15) from version 1 (database/schema.sql) to version 2:
-- the tables of the parts 003, 004 and 005. Run after schema.sql: by scripts/db.sh (psql), or by the
-- upgrade wizard, which runs this file (embedded in Telrino.OnTime) in one transaction for a database of
-- version 1. Plain SQL only (no psql commands).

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

-- POP3 accounts that the e-mail service checks every timerinterval minutes; lastchecked is
-- OnTimeConstants.MinValidDate until the first check.
CREATE TABLE mailaccounts (
	accountid serial PRIMARY KEY,
	server varchar(255) NOT NULL,
	port integer NOT NULL DEFAULT 110,
	username varchar(255) NOT NULL,
	password varchar(255) NOT NULL DEFAULT '',
	timerinterval integer NOT NULL DEFAULT 5,
	lastchecked timestamp NOT NULL DEFAULT '1900-01-01',
	isactive boolean NOT NULL DEFAULT true
);

-- 005 tables

-- Defects, features and tasks (DataLayer.Defects, Features, Tasks). Ids of projects, users,
-- statuses, priorities, severities, workflow steps and categories name rows of their tables;
-- 0 = none. Durations are in minutes; 1900-01-01 (OnTimeConstants.MinValidDate) = no date;
-- lastupdatesource is an AuditSources value.
CREATE TABLE defects (
	defectid serial PRIMARY KEY,
	projectid integer NOT NULL DEFAULT 0,
	name varchar(255) NOT NULL DEFAULT '',
	description text NOT NULL DEFAULT '',
	notes text NOT NULL DEFAULT '',
	replicationprocedures text NOT NULL DEFAULT '',
	resolution text NOT NULL DEFAULT '',
	workflowstepid integer NOT NULL DEFAULT 0,
	statustypeid integer NOT NULL DEFAULT 0,
	prioritytypeid integer NOT NULL DEFAULT 0,
	severitytypeid integer NOT NULL DEFAULT 0,
	percentcomplete smallint NOT NULL DEFAULT 0,
	assignedtoid integer NOT NULL DEFAULT 0,
	reportedbyid integer NOT NULL DEFAULT 0,
	estimatedminutes integer NOT NULL DEFAULT 0,
	actualminutes integer NOT NULL DEFAULT 0,
	buildnumber varchar(50) NOT NULL DEFAULT '',
	buildnumberoffix varchar(50) NOT NULL DEFAULT '',
	datefound timestamp NOT NULL DEFAULT now(),
	datefixed timestamp NOT NULL DEFAULT '1900-01-01',
	lastupdateddatetime timestamp NOT NULL DEFAULT now(),
	lastupdatesource integer NOT NULL DEFAULT 0
);
CREATE TABLE features (
	featureid serial PRIMARY KEY,
	projectid integer NOT NULL DEFAULT 0,
	name varchar(255) NOT NULL DEFAULT '',
	description text NOT NULL DEFAULT '',
	notes text NOT NULL DEFAULT '',
	workflowstepid integer NOT NULL DEFAULT 0,
	statustypeid integer NOT NULL DEFAULT 0,
	prioritytypeid integer NOT NULL DEFAULT 0,
	percentcomplete smallint NOT NULL DEFAULT 0,
	assignedtoid integer NOT NULL DEFAULT 0,
	requestedbyid integer NOT NULL DEFAULT 0,
	estimatedminutes integer NOT NULL DEFAULT 0,
	actualminutes integer NOT NULL DEFAULT 0,
	plannedbuildnumber varchar(50) NOT NULL DEFAULT '',
	startdate timestamp NOT NULL DEFAULT now(),
	duedate timestamp NOT NULL DEFAULT '1900-01-01',
	completiondate timestamp NOT NULL DEFAULT '1900-01-01',
	lastupdateddatetime timestamp NOT NULL DEFAULT now(),
	lastupdatesource integer NOT NULL DEFAULT 0
);
-- relateditemtype is an Items.ItemTypes code (1 defect, 2 feature), relateditemid its id.
CREATE TABLE tasks (
	taskid serial PRIMARY KEY,
	projectid integer NOT NULL DEFAULT 0,
	assignedtoid integer NOT NULL DEFAULT 0,
	name varchar(300) NOT NULL DEFAULT '',
	tasknumber varchar(50) NOT NULL DEFAULT '',
	notes text NOT NULL DEFAULT '',
	categorytypeid integer NOT NULL DEFAULT 0,
	startdate timestamp NOT NULL DEFAULT now(),
	duedate timestamp NOT NULL DEFAULT '1900-01-01',
	completiondate timestamp NOT NULL DEFAULT '1900-01-01',
	iscompleted boolean NOT NULL DEFAULT false,
	ispublic boolean NOT NULL DEFAULT false,
	relateditemid integer NOT NULL DEFAULT 0,
	relateditemtype integer NOT NULL DEFAULT 0,
	lastupdateddatetime timestamp NOT NULL DEFAULT now(),
	lastupdatedbyid integer NOT NULL DEFAULT 0
);
-- Task categories, each owned by one user (ownerid).
CREATE TABLE categorytypes (
	categorytypeid serial PRIMARY KEY,
	name varchar(100) NOT NULL,
	ownerid integer NOT NULL,
	displayorder integer NOT NULL DEFAULT 0
);
-- Settings of the whole installation (DataLayer.GlobalSettings).
CREATE TABLE globalsettings (
	name varchar(100) PRIMARY KEY,
	value text NOT NULL DEFAULT ''
);

UPDATE schemaversion SET version = 2;
