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
