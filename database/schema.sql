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
