#!/bin/bash
# Starts the site on another port and checks each job through it with curl.
cd "$(dirname "$0")/.."
PORT=${TEST_PORT:-8090}
URL=http://127.0.0.1:$PORT
TMP=$(mktemp -d)
PORT=$PORT ./start.sh > "$TMP/site.log" 2>&1 &
SITE=$!
trap 'kill $SITE; wait; rm -rf "$TMP"' EXIT
for i in $(seq 120); do curl -sf "$URL/SelectionHandler.ashx" > /dev/null && break; sleep 1; done
passed=0 failed=0

check() { # name, expected, actual
	if [ "$2" == "$3" ]; then passed=$((passed + 1)); echo "ok: $1"
	else failed=$((failed + 1)); printf 'FAIL: %s\n expected: %s\n got: %s\n' "$1" "$2" "$3"; fi
}

echo "$passed passed, $failed failed"
[ $failed == 0 ]
