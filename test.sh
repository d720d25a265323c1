#!/bin/bash
# Builds everything and runs all tests, with the SQL Server stand-in on a fresh database (port 14330).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build EvveDor.Pico.sln
datos=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 "$datos/pico.db" 003_EvveDorPicoData/src/EvveDor.Pico.Data/Pico_Dev.sql > "$datos/sqlserver.log" 2>&1 &
servidor=$!
trap 'kill $servidor; rm -rf "$datos"' EXIT
for i in $(seq 50); do grep -q "127.0.0.1:14330" "$datos/sqlserver.log" && break; sleep 0.2; done
dotnet test EvveDor.Pico.sln --no-build "$@"
