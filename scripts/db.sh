#!/usr/bin/env bash
# Starts the PostgreSQL 15 cluster if needed, creates the role "ontime" (password below, may create
# databases) and a fresh database, loads database/schema.sql into it unless --empty is given, and
# prints its connection string (the AppSettings.ConString format).
# Usage: bash scripts/db.sh [database name, default ontime] [--empty]
set -eu
cd "$(dirname "$0")/.."
db=ontime
empty=0
for arg in "$@"; do
	case "$arg" in
		--empty) empty=1 ;;
		*) db="$arg" ;;
	esac
done
password=ontime
if ! pg_lsclusters -h | awk '$1 == "15" && $2 == "main" { print $4 }' | grep -q online; then
	pg_ctlcluster 15 main start
fi
as_postgres() { PGOPTIONS="-c client_min_messages=warning" runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -d postgres "$@"; }
if [ -z "$(as_postgres -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'ontime'")" ]; then
	as_postgres -c "CREATE ROLE ontime LOGIN CREATEDB PASSWORD '$password'"
fi
as_postgres -c "DROP DATABASE IF EXISTS \"$db\" WITH (FORCE)" >/dev/null
as_postgres -c "CREATE DATABASE \"$db\" OWNER ontime"
if [ "$empty" -eq 0 ]; then
	PGPASSWORD=$password psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U ontime -d "$db" -f database/schema.sql >/dev/null
fi
echo "Host=127.0.0.1;Port=5432;Database=$db;Username=ontime;Password=$password"
