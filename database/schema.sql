-- The database schema (PostgreSQL 15), version 1: the core tables, in their plainest form.
-- Run on an empty database: by scripts/db.sh (psql), or by the upgrade wizard, which runs this
-- file (embedded in Telrino.OnTime) in one transaction for a database of version 0.
-- database/upgrade-2.sql then brings it to version 2 (the parts' tables).
-- Plain SQL only (no psql commands).

-- core tables

-- The schema version (OnTimeConstants.CurrentDBVersion).
CREATE TABLE schemaversion (
	version integer NOT NULL
);
INSERT INTO schemaversion (version) VALUES (1);

-- The oldest product versions that can use this database (OnTimeConstants.Current*Version).
CREATE TABLE minproductversions (
	minontimewebversion integer NOT NULL,
	minemailserviceversion integer NOT NULL
);
INSERT INTO minproductversions VALUES (1, 1);

-- People who sign in. loginid is lower case; password is Security.ComputeHash of the password;
-- settings is the XML of UserSettings.
CREATE TABLE users (
	userid serial PRIMARY KEY,
	loginid varchar(50) NOT NULL UNIQUE,
	windowsid varchar(100) NOT NULL DEFAULT '',
	firstname varchar(50) NOT NULL DEFAULT '',
	lastname varchar(50) NOT NULL DEFAULT '',
	email varchar(100) NOT NULL DEFAULT '',
	password varchar(100) NOT NULL DEFAULT '',
	usewindowsauth boolean NOT NULL DEFAULT false,
	isactive boolean NOT NULL DEFAULT true,
	isadmin boolean NOT NULL DEFAULT false,
	settings text
);
-- The administrator: login admin, password admin (see README).
INSERT INTO users (loginid, firstname, lastname, password, isadmin)
	VALUES ('admin', 'System', 'Administrator', 'jGl25bVBBBW96Qi9Te4V37Fnqchz/Eu4qB9vKrRIqRg=', true);

-- Rights of non-administrators: SecuredFeatures values, and SecuredProjectFeatures values per
-- project (projectid 0 = every project).
CREATE TABLE userpermissions (
	userid integer NOT NULL REFERENCES users ON DELETE CASCADE,
	feature integer NOT NULL,
	PRIMARY KEY (userid, feature)
);
CREATE TABLE userprojectpermissions (
	userid integer NOT NULL REFERENCES users ON DELETE CASCADE,
	projectid integer NOT NULL,
	feature integer NOT NULL,
	PRIMARY KEY (userid, projectid, feature)
);

-- Exceptions recorded by ExceptionPublisher.
CREATE TABLE exceptionlog (
	exceptionlogid serial PRIMARY KEY,
	loggedat timestamp NOT NULL,
	machinename varchar(100) NOT NULL,
	exceptiontype varchar(200) NOT NULL,
	message text NOT NULL,
	details text NOT NULL
);
