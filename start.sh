#!/bin/bash
# Starts the program on this machine: builds it, starts the SQL Server stand-in
# (stubs/SqlServer) on 127.0.0.1:1433 with its data in ${LANNEVIA_DATA:-$HOME/.lannevia-data},
# runs the program under Mono (under xvfb-run when there is no screen), then stops the stand-in.
set -e
cd "$(dirname "$0")"
DATA="${LANNEVIA_DATA:-$HOME/.lannevia-data}"
mkdir -p "$DATA"
dotnet build src -v q -nologo
dotnet build stubs/SqlServer -c Release -v q -nologo
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --port 1433 --data "$DATA" LanneVia=src/Database/LanneVia.sql > "$DATA/standin.log" 2>&1 &
STANDIN=$!
trap 'kill $STANDIN 2>/dev/null' EXIT
for i in $(seq 1 100); do grep -q listening "$DATA/standin.log" 2>/dev/null && break; sleep 0.2; done
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then RUN=""; else RUN="xvfb-run -a"; fi
$RUN mono src/bin/Debug/net48/LanneVia.Sync.WinForms.exe
