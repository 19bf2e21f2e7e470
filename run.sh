#!/usr/bin/env bash
# ./run.sh start: creates and loads the database, builds the site and serves it at http://127.0.0.1:8080/
# ./run.sh test:  the same, then runs the tests against the served site.
set -euo pipefail
cd "$(dirname "$0")"
site=$PWD/src/ASP.POS_stuff

cluster=$(pg_lsclusters -h | head -1 | cut -d' ' -f1,2)
# A server stopped hard can leave its socket's lock file behind, naming a process not yet gone: clear it, and retry.
pg_lsclusters -h | grep ' down ' > /dev/null && rm -f /var/run/postgresql/.s.PGSQL.*.lock
for i in $(seq 30); do pg_ctlcluster $cluster start 2>/dev/null || true; pg_isready -q && break; sleep 1; done
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
drop database if exists pos with (force);
drop role if exists pos;
create role pos login password 'pos';
create database pos owner pos;
SQL
PGPASSWORD=pos psql -q -h 127.0.0.1 -U pos -d pos -v ON_ERROR_STOP=1 -f "$site/App_Data/POS.sql"

if [ "${1:-start}" = test ]; then dotnet build tests; else dotnet build "$site"; fi

pkill -f fastcgi-mono-server4 || true
nginx -p "$site" -c "$PWD/nginx.conf" -s stop 2>/dev/null || true
sleep 1
(cd "$site" && exec setsid fastcgi-mono-server4 /applications=/:. /socket=tcp:127.0.0.1:9000) > /tmp/pos-fastcgi.log 2>&1 &
nginx -p "$site" -c "$PWD/nginx.conf"
for i in $(seq 180); do curl -sf -o /dev/null http://127.0.0.1:8080/MainPage.aspx && break; sleep 1; done
echo "serving http://127.0.0.1:8080/"

if [ "${1:-start}" = test ]; then
    mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/nunit.consolerunner/3.16.3/tools/nunit3-console.exe" tests/bin/Debug/net48/Tests.dll --noresult
fi
