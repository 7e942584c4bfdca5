#!/usr/bin/env bash
# Stand-in for SQL Server (cannot be had here): installs PostgreSQL from Debian's packages if it is
# missing, starts it on 127.0.0.1:5432, creates the database and the login that
# ConnectionStringManager's strings name, and loads schema.sql. Safe to run again; runs as root.
set -euo pipefail
cd "$(dirname "$0")"

DATABASE=PartnerDB
# ConnectionStringManager inserts its USERNAME and PASSWORD after "User Id=" and "Password=".
DB_USER='<db-user>'
DB_PASSWORD='<db-password>'

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update
    apt-get install -y postgresql
fi

VERSION=$(ls /usr/lib/postgresql | sort -V | tail -n 1)
if [ ! -d "/etc/postgresql/$VERSION/main" ]; then
    pg_createcluster "$VERSION" main
fi
if ! pg_ctlcluster "$VERSION" main status >/dev/null 2>&1; then
    pg_ctlcluster "$VERSION" main start -o "-c listen_addresses=127.0.0.1"
fi

as_postgres()
{
    runuser -u postgres -- "$@"
}

for attempt in $(seq 1 30); do
    as_postgres pg_isready -q -h 127.0.0.1 && break
    sleep 1
done

as_postgres psql -q -v ON_ERROR_STOP=1 -v user="$DB_USER" -v password="$DB_PASSWORD" <<'SQL'
SELECT format('CREATE ROLE %I LOGIN PASSWORD %L', :'user', :'password')
WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = :'user') \gexec
SQL

if [ -z "$(as_postgres psql -tAc "SELECT 1 FROM pg_database WHERE datname = '$DATABASE'")" ]; then
    as_postgres createdb -O "$DB_USER" "$DATABASE"
fi

PGPASSWORD="$DB_PASSWORD" PGOPTIONS="-c client_min_messages=warning" psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U "$DB_USER" -d "$DATABASE" -f schema.sql
echo "SQL Server stand-in: PostgreSQL $VERSION on 127.0.0.1:5432, database $DATABASE loaded"
