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
page() { curl -s -c "$TMP/cookies" -b "$TMP/cookies" "$URL/SaveCSV.aspx$1"; }
export_csv() { # query, TableData: clicks Export on a page opened with that query
	local state=$(page "$1" | grep -o 'id="__VIEWSTATE" value="[^"]*' | cut -d'"' -f4)
	curl -s -D "$TMP/headers" -c "$TMP/cookies" -b "$TMP/cookies" "$URL/SaveCSV.aspx$1" \
		--data-urlencode "__VIEWSTATE=$state" -d __EVENTTARGET=lnkExport --data-urlencode "TableData=$2" | tr -d '\r'
}
header() { grep -i "^$1:" "$TMP/headers" | tr -d '\r'; }

# Show a table
read -r customers <<'END'
{"Columns":["CustomerID","CompanyName","ContactName","City","Region","Country"],"Rows":[["ALFKI","Alfreds Futterkiste","Maria Anders","Berlin"," ","Germany"],["ANATR","Ana Trujillo Emparedados y helados","Ana Trujillo","Mexico D.F."," ","Mexico"],["BONAP","Bon app\u0027","Laurence Lebihan","Marseille"," ","France"],["GREAL","Great Lakes Food Market","Howard Snyder","Eugene","OR","USA"],["THEBI","The \u0027Big Cheese\u0027","Liz Nixon","Portland","OR","USA"]]}
END
check "Customers as JSON; NULL and empty give a blank, \" gives '" "$customers" "$(table Customers)"
check "a line break, tab and \\ stay valid JSON" '"40 - 100 g pkgs.\r\n\t1\\2 case"' \
	"$(table Products | node -pe 'JSON.stringify(JSON.parse(require("fs").readFileSync(0)).Rows[5][2])')"
check "a BLOB gives N.A." '["1","Davolio","Nancy","Sales Representative","N.A."]' "$(table Employees | grep -o '\["1"[^]]*]')"
check "a name holding ] is refused" "Error in getTableData: invalid table name" "$(table 'a]b')"
check "an unknown table gives SQLite's error" "Error in getTableData: SQLite error
no such table: Nowhere" "$(table Nowhere)"

# Export a table as CSV
check "page shows the Export link" 'onclick="window.top.DownloadTable();"' "$(page ?FileName=Customers.csv | grep -o 'onclick="[^"]*"' | head -1)"
check "Export answers the CSV" 'A,B
1,2
3,4
Content-Type: text/csv
Content-Disposition: attachment; filename=Customers.csv' "$(export_csv ?FileName=Customers.csv '{"Columns":[{"ColumnNames":"A,B"}],"Rows":[{"row":"1,2"},{"row":"3,4"}]}'
	header Content-Type; header Content-Disposition)"
check "empty TableData answers the page again" '<a id="lnkExport" ' "$(export_csv ?FileName=Customers.csv '' | grep -o '<a id="lnkExport" ')$(header Content-Disposition)"
export_csv '' '{"Columns":[],"Rows":[]}' > /dev/null
check "no FileName exports CrimeData.csv" 'Content-Disposition: attachment; filename=CrimeData.csv' "$(header Content-Disposition)"

# Viewer page: its DownloadTable fills TableData from the handler's JSON for Export
viewer() { node -e 'const field = {}; global.document = { getElementById: () => ({ contentWindow: { document: { getElementById: () => field } } }) };
	eval(require("fs").readFileSync(process.argv[1], "utf8").match(/<script[^>]*>([^]*?)<\/script>/)[1] + "tableData = JSON.parse(process.argv[2]); DownloadTable();");
	console.log(field.value);' src/TableViewer/TableViewer/Default.htm "$1"; }
check "viewer exports Customers" 'CustomerID,CompanyName,ContactName,City,Region,Country
"ALFKI","Alfreds Futterkiste","Maria Anders","Berlin"," ","Germany"' "$(export_csv ?FileName=Customers.csv "$(viewer "$(table Customers)")" | head -2)"

echo "$passed passed, $failed failed"
[ $failed == 0 ]
