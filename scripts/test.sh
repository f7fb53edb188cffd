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
# A fresh database with the schema for this run (its own name, so parallel runs don't meet);
# the tests find its connection string in ONTIME_TEST_CONSTRING.
test_db="ontime_test_$$"
if ! ONTIME_TEST_CONSTRING=$(bash scripts/db.sh "$test_db"); then
	echo "0 passed, 1 failed"
	exit 1
fi
export ONTIME_TEST_CONSTRING
cleanup="$cleanup runuser -u postgres -- psql -q -d postgres -c 'DROP DATABASE IF EXISTS \"$test_db\" WITH (FORCE)' >/dev/null 2>&1;"
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mono "$runner" tests/bin/Release/net48/Telrino.Tests.dll -noshadow -parallel none 2>&1 | tee "$log"
summary=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$log" | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<< "$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<< "$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<< "$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<< "$summary")
if [ -z "$summary" ]; then total=0; errors=1; failed=0; skipped=0; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$failed" -eq 0 ] && [ "$errors" -eq 0 ] && [ "$total" -gt 0 ]
