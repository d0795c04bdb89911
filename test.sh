#!/usr/bin/env bash
# Builds FieldsHelper and runs its tests against a throwaway report database (db/start.sh).
set -e
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libmono-system-windows-forms4.0-cil libmono-system-web4.0-cil
fi

FIELDSHELPER_DB=$(db/start.sh)
export FIELDSHELPER_DB
dotnet test tests
