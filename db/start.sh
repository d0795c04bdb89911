#!/usr/bin/env bash
# Starts a throwaway PostgreSQL for FieldsHelper on 127.0.0.1, creates its database from schema.sql
# when absent, and prints the connection string; leaves one it already started running.
set -e
port=${FIELDSHELPER_DB_PORT:-54329}
data=${TMPDIR:-/tmp}/fieldshelper-db
schema=$(cd "$(dirname "$0")" && pwd)/schema.sql
PATH=$PATH:$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | tail -n 1)

as_owner() {
    if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

if ! as_owner pg_ctl -D "$data" status >/dev/null 2>&1; then
    if [ ! -f "$data/PG_VERSION" ]; then
        mkdir -p "$data"
        [ "$(id -u)" = 0 ] && chown postgres "$data"
        as_owner initdb -D "$data" -U postgres -A trust >/dev/null
    fi
    as_owner pg_ctl -D "$data" -l "$data/log" -w \
        -o "-c listen_addresses=127.0.0.1 -p $port -k $data" start >/dev/null
fi

sql() { psql -h 127.0.0.1 -p "$port" -U postgres -v ON_ERROR_STOP=1 -qtA "$@"; }
if [ -z "$(sql -d postgres -c "SELECT 1 FROM pg_database WHERE datname = 'fieldshelper'")" ]; then
    sql -d postgres -c "CREATE DATABASE fieldshelper" >/dev/null
    sql -d fieldshelper -f "$schema" >/dev/null
fi

echo "Host=127.0.0.1;Port=$port;Username=postgres;Database=fieldshelper"
