#!/usr/bin/env bash
# Starts the PostgreSQL 15 cluster if needed, creates the role "ontime" (password below, may create
# databases) and, when it does not exist yet, the database with the schema, and prints its connection
# string (the AppSettings.ConString format). The schema is the current one (database/schema.sql, then
# database/upgrade-2.sql), version 1 with --version 1 (schema.sql only), none with --empty. A database
# that exists already is left as it is (its data and schema version are kept).
# Usage: bash scripts/db.sh [database name, default ontime] [--version 1 | --empty]
set -eu
cd "$(dirname "$0")/.."
db=ontime
files="database/schema.sql database/upgrade-2.sql"
while [ $# -gt 0 ]; do
	case "$1" in
		--empty) files="" ;;
		--version)
			case "${2:-}" in
				1) files="database/schema.sql" ;;
				2) ;;
				*) echo "db.sh: --version takes 1 or 2" >&2; exit 2 ;;
			esac
			shift ;;
		*) db="$1" ;;
	esac
	shift
done
password=ontime
if ! pg_lsclusters -h | awk '$1 == "15" && $2 == "main" { print $4 }' | grep -q online; then
	# its messages (e.g. "removed stale pid file.") go to stderr: stdout carries only the connection string
	pg_ctlcluster 15 main start >&2
fi
as_postgres() { PGOPTIONS="-c client_min_messages=warning" runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -d postgres "$@"; }
if [ -z "$(as_postgres -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'ontime'")" ]; then
	as_postgres -c "CREATE ROLE ontime LOGIN CREATEDB PASSWORD '$password'"
fi
if [ -n "$(as_postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
	echo "db.sh: database $db exists already; left as it is" >&2
else
	as_postgres -c "CREATE DATABASE \"$db\" OWNER ontime"
	for file in $files; do
		PGPASSWORD=$password psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U ontime -d "$db" -f "$file" >/dev/null
	done
fi
echo "Host=127.0.0.1;Port=5432;Database=$db;Username=ontime;Password=$password"
