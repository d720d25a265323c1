#!/bin/bash
# Starts the program: the SQL Server stand-in (schema loaded on first start), the outside-service stand-ins,
# and the web site under fastcgi-mono-server4 behind nginx on 127.0.0.1:8080. Data goes to $PICO_DATA
# (default ./.pico). Stops everything on Ctrl-C or when killed.
set -euo pipefail
cd "$(dirname "$0")"
raiz=$(pwd)
datos=$(mkdir -p "${PICO_DATA:-.pico}" && cd "${PICO_DATA:-.pico}" && pwd)
sitio=$raiz/src/EvveDor.Pico.WebPortal
[ "${PICO_NO_BUILD:-}" ] || dotnet build EvveDor.Pico.sln -v q -nologo
mkdir -p "$datos/tmp" /tmp/pico-mail "$sitio/Views/Vistas" "$sitio/Views/Objetos"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 "$datos/pico.db" src/EvveDor.Pico.Data/Pico_Dev.sql > "$datos/sqlserver.log" 2>&1 &
pids+=($!)
dotnet stubs/Gateways/bin/Debug/net10.0/Gateways.dll 8090 > "$datos/gateways.log" 2>&1 &
pids+=($!)
fastcgi-mono-server4 --applications=/:"$sitio" --socket=tcp:127.0.0.1:9000 > "$datos/fastcgi.log" 2>&1 &
pids+=($!)
sed -e "s#SITE#$sitio#; s#DATA#$datos#g; s#WEBPORT#8080#; s#FCGIPORT#9000#" "$sitio/nginx.conf" > "$datos/nginx.conf"
nginx -p "$datos" -c "$datos/nginx.conf" &
pids+=($!)
for i in $(seq 100); do curl -s -o /dev/null http://127.0.0.1:8080/Home/AuthIndex && break; sleep 1; done
echo "PICo en http://127.0.0.1:8080"
wait
