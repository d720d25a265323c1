#!/bin/bash
# Builds everything and runs all tests against the program started the README way (start.sh) on a fresh
# database; stops it afterwards. The ports of start.sh must be free.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build EvveDor.Pico.sln
export PICO_DATA=$(mktemp -d) PICO_NO_BUILD=1
./start.sh > "$PICO_DATA/start.log" 2>&1 &
programa=$!
trap 'kill $programa; wait $programa; rm -rf "$PICO_DATA"' EXIT
for i in $(seq 180); do grep -q "PICo en" "$PICO_DATA/start.log" && break; sleep 1; done
dotnet test EvveDor.Pico.sln --no-build "$@"
