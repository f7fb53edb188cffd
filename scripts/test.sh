#!/usr/bin/env bash
# Builds everything and runs all tests under Mono with xunit.runner.console.
# Starts what the tests need; ends with a line "N passed, N failed" and exits non-zero on any failure.
set -u
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
log=$(mktemp)
if ! dotnet build Telrino.slnx -c Release -nologo -v q -clp:ErrorsOnly > "$log" 2>&1; then
	cat "$log"
	echo "0 passed, 1 failed"
	exit 1
fi
cleanup=""
trap 'eval "$cleanup"' EXIT
if [ -z "${DISPLAY:-}" ]; then
	Xvfb :97 -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
	xvfb_pid=$!
	cleanup="$cleanup kill $xvfb_pid 2>/dev/null;"
	export DISPLAY=:97
	sleep 1
fi
# A fresh database with the schema for this run (a name of its own, from the process id and the time, so
# parallel runs don't meet and db.sh never hands over a database left by an earlier run); the tests find
# its connection string in ONTIME_TEST_CONSTRING.
test_db="ontime_test_$$_$(date +%s)"
if ! ONTIME_TEST_CONSTRING=$(bash scripts/db.sh "$test_db"); then
	echo "0 passed, 1 failed"
	exit 1
fi
export ONTIME_TEST_CONSTRING
cleanup="$cleanup runuser -u postgres -- psql -q -d postgres -c 'DROP DATABASE IF EXISTS \"$test_db\" WITH (FORCE)' >/dev/null 2>&1;"
# Part 003: test copies of the site served through nginx + fastcgi-mono-server4 on loopback ports, one with an
# ontime.config for the test database and the test-only host page, one without a database; the tests find them
# in TELRINO_SITE_URL and TELRINO_SITE_NODB_URL.
site_dir=$(mktemp -d /tmp/telrino-003-test.XXXXXX)
site_port=$((20000 + $$ % 20000))
cp -r 003_TelrinoCustomerPortalAdmin/web "$site_dir/site" && cp -r 003_TelrinoCustomerPortalAdmin/web "$site_dir/nodb"
cp tests/003_TelrinoCustomerPortalAdmin/host/TestHost.aspx "$site_dir/site/"
rm -f "$site_dir"/*/ontime.config
printf '<?xml version="1.0"?>\n<AppSettings>\n  <ShowLoginInfo>false</ShowLoginInfo>\n</AppSettings>\n' > "$site_dir/nodb/ontime.config"
ONTIME_CONSTRING="$ONTIME_TEST_CONSTRING" NO_BUILD=1 bash scripts/serve-003.sh start "$site_port" "$site_dir/site" >/dev/null
NO_BUILD=1 bash scripts/serve-003.sh start "$((site_port + 1))" "$site_dir/nodb" >/dev/null
cleanup="$cleanup bash $PWD/scripts/serve-003.sh stop $site_port; bash $PWD/scripts/serve-003.sh stop $((site_port + 1)); rm -rf $site_dir;"
export TELRINO_SITE_URL="http://127.0.0.1:$site_port" TELRINO_SITE_NODB_URL="http://127.0.0.1:$((site_port + 1))"
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# A test left waiting (e.g. in a dialog nobody answers) ends the run as failed after 20 minutes instead of stalling CI.
timeout 1200 mono "$runner" tests/bin/Release/net48/Telrino.Tests.dll -noshadow -parallel none 2>&1 | tee "$log"
summary=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$log" | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<< "$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<< "$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<< "$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<< "$summary")
if [ -z "$summary" ]; then total=0; errors=1; failed=0; skipped=0; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$failed" -eq 0 ] && [ "$errors" -eq 0 ] && [ "$total" -gt 0 ]
