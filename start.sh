#!/usr/bin/env bash
# Builds HW_CPainting and starts it on 127.0.0.1: the SQL Server stand-in (stubs/tds_server.py),
# fastcgi-mono-server4 and nginx. Ports: HTTP_PORT (8080), FCGI_PORT (9000) and DB_PORT (14330,
# the port in the site's Web.config). SITE_DIR serves another copy of the site; NO_BUILD=1 skips
# the build. Ctrl-C stops it all.
set -e
here=$(cd "$(dirname "$0")" && pwd)
site=${SITE_DIR:-$here/src/HW_CPainting}
[ -n "$NO_BUILD" ] || dotnet build "$here/src/HW_CPainting/HW_CPainting.csproj" -nologo -v q
run=$(mktemp -d)
mkdir "$run/tmp"
trap 'exit' INT TERM
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
python3 "$here/stubs/tds_server.py" "${DB_PORT:-14330}" "$here/db/schema.sql" &
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"${FCGI_PORT:-9000}" &
sed -e "s/:8080;/:${HTTP_PORT:-8080};/" -e "s/:9000;/:${FCGI_PORT:-9000};/" "$here/host/nginx.conf" > "$run/nginx.conf"
nginx -p "$run" -c nginx.conf -e stderr -g 'daemon off;' &
echo "HW_CPainting: http://127.0.0.1:${HTTP_PORT:-8080}/Index.aspx"
wait
