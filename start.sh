#!/bin/bash
# Builds the site and serves it at http://127.0.0.1:${PORT:-8080}/ until Ctrl-C or TERM.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FCGI_PORT=$((PORT + 1))
SITE=$PWD/src/TableViewer/TableViewer
RUN=$(mktemp -d)
dotnet build "$SITE/TableViewer.csproj" -nologo -v q
sed "s|@RUN@|$RUN|; s|@PORT@|$PORT|; s|@SITE@|$SITE|; s|@FCGI_PORT@|$FCGI_PORT|" nginx.conf > "$RUN/nginx.conf"
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT &
FCGI=$!
nginx -c "$RUN/nginx.conf" &
WEB=$!
trap 'kill $FCGI $WEB 2>/dev/null; rm -rf "$RUN"' EXIT
trap exit INT TERM
echo "Serving http://127.0.0.1:$PORT/"
wait $WEB
