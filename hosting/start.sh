#!/bin/bash
# Builds BikeGuard when needed and serves it on http://127.0.0.1:$PORT/ (8080) through nginx and
# fastcgi-mono-server4, with the central-registry stand-in on 127.0.0.1:8090 (Web.config CentralUrl) for the
# organisation $CENTRAL_CODE / $CENTRAL_EMAIL / $CENTRAL_API_KEY; Ctrl+C (or SIGTERM) stops them all.
set -e
cd "$(dirname "$0")/.."
site=$PWD/001_BikeGuard/src
port=${PORT:-8080}
fcgi=${FCGI_PORT:-9000}

dotnet build BikeGuard.sln -nologo -v quiet

run=$(mktemp -d /tmp/bikeguard-site.XXXXXX)
sed -e "s|@RUN@|$run|g" -e "s|@SITE@|$site|g" -e "s|@PORT@|$port|g" -e "s|@FCGI@|$fcgi|g" hosting/nginx.conf > "$run/nginx.conf"

pids=""
trap 'kill $pids 2>/dev/null; wait; exit 0' INT TERM
mono stubs/CentralRegistry/bin/CentralRegistry.exe 8090 "${CENTRAL_CODE:-bikeguard}" "${CENTRAL_EMAIL:-registry@localhost}" \
    "${CENTRAL_API_KEY:-central-api-key}" "${CENTRAL_ALLOW_RESTORE:-true}" > "$run/central.log" 2>&1 &
pids="$pids $!"
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
pids="$pids $!"
nginx -c "$run/nginx.conf" -p "$run" &
pids="$pids $!"
echo "BikeGuard: http://127.0.0.1:$port/ (logs in $run; Ctrl+C stops)"
wait
