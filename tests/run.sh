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
table() { curl -sg "$URL/SelectionHandler.ashx?TableName=$1" | tr -d '\r'; }

# Show a table
read -r customers <<'END'
{"Columns":["CustomerID","CompanyName","ContactName","City","Region","Country"],"Rows":[["ALFKI","Alfreds Futterkiste","Maria Anders","Berlin"," ","Germany"],["ANATR","Ana Trujillo Emparedados y helados","Ana Trujillo","Mexico D.F."," ","Mexico"],["BONAP","Bon app'","Laurence Lebihan","Marseille"," ","France"],["GREAL","Great Lakes Food Market","Howard Snyder","Eugene","OR","USA"],["THEBI","The 'Big Cheese'","Liz Nixon","Portland","OR","USA"]]}
END
check "Customers as JSON; NULL and empty give a blank, \" gives '" "$customers" "$(table Customers)"
check "a BLOB gives N.A." '["1","Davolio","Nancy","Sales Representative","N.A."]' "$(table Employees | grep -o '\["1"[^]]*]')"
check "a name holding ] is refused" "Error in getTableData: invalid table name" "$(table 'a]b')"
check "an unknown table gives SQLite's error" "Error in getTableData: SQLite error
no such table: Nowhere" "$(table Nowhere)"

echo "$passed passed, $failed failed"
[ $failed == 0 ]
