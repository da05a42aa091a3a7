#!/usr/bin/env bash
# The README's test command: starts the services (scripts/services.sh), loads the table rows and directory
# people that only the tests need (tests/data/), then runs the tests.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/services.sh"
mysql jwdb < "$root/tests/data/jwdb_rows.sql"
PGPASSWORD=omni_channel psql -h 127.0.0.1 -U omni_channel -d omni_channel -v ON_ERROR_STOP=1 -q -f "$root/tests/data/omni_channel_rows.sql"
ldapadd -x -H ldaps://127.0.0.1:3636 -D cn=admin,dc=program,dc=local -w admin -c -f "$root/tests/data/people.ldif" >/dev/null 2>&1 || [ $? -eq 68 ]
dotnet test "$root/tests/Tests.csproj"
