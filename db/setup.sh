#!/bin/bash
# Sets up the database: starts PostgreSQL, makes the database highway (UTF8) anew and its user, then
# loads the Oracle stand-in's functions (stubs/oracle.sql) and the schema (db/schema.sql).
set -e
cd "$(dirname "$0")/.."
service postgresql start
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SET client_min_messages = warning;
DROP DATABASE IF EXISTS highway;
DROP USER IF EXISTS highway;
CREATE USER highway PASSWORD 'highway';
CREATE DATABASE highway OWNER highway ENCODING 'UTF8' LC_COLLATE 'C' LC_CTYPE 'C' TEMPLATE template0;
SQL
PGPASSWORD=highway psql -q -h localhost -U highway -d highway -v ON_ERROR_STOP=1 -f stubs/oracle.sql -f db/schema.sql
