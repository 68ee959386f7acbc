#!/bin/bash
# Builds everything and runs all the tests: starts the SQL Server stand-in (stubs/SqlServer) on
# 127.0.0.1:${LANNEVIA_TEST_PORT:-1433} with a fresh data folder, runs the tests under Mono and
# Xvfb, stops the stand-in. Arguments go to dotnet test (e.g. --filter).
set -e
cd "$(dirname "$0")/.."
DATA="$(mktemp -d)"
dotnet build stubs/SqlServer -c Release -v q -nologo
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --port "${LANNEVIA_TEST_PORT:-1433}" --data "$DATA" \
  LanneVia=src/Database/LanneVia.sql Source=tests/data/source.sql > "$DATA/standin.log" 2>&1 &
STANDIN=$!
trap 'kill $STANDIN 2>/dev/null; rm -rf "$DATA"' EXIT
for i in $(seq 1 100); do grep -q listening "$DATA/standin.log" && break; sleep 0.2; done
export MONO_IOMAP=all
xvfb-run -a dotnet test tests/LanneVia.Sync.WinForms.Tests -nologo "$@"
