#!/bin/bash
# Builds the plug-in and passes its tests on a clean checkout: installs Mono and PostgreSQL where
# missing, sets up the database, then runs the tests under Mono.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel postgresql
fi
bash db/setup.sh
dotnet test tests
