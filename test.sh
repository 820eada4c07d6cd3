#!/usr/bin/env bash
# Builds and runs every test. MariaDB and PostgreSQL come from Debian's packages: they are
# installed and started here when they are not running, with the test user and database.
set -euo pipefail
cd "$(dirname "$0")"
export BACKEND_DB_USER="${BACKEND_DB_USER:-backend}" BACKEND_DB_PASS="${BACKEND_DB_PASS:-backend}" BACKEND_DB_NAME="${BACKEND_DB_NAME:-backend_test}"

if ! command -v mariadbd >/dev/null 2>&1 || ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server postgresql
fi
mysqladmin ping --silent >/dev/null 2>&1 || service mariadb start
pg_lsclusters -h | grep -q online || service postgresql start
for i in $(seq 30); do
    mysqladmin ping --silent >/dev/null 2>&1 && su postgres -c "pg_isready -q" && break
    sleep 1
done

mysql -uroot <<SQL
CREATE DATABASE IF NOT EXISTS $BACKEND_DB_NAME;
CREATE DATABASE IF NOT EXISTS ${BACKEND_DB_NAME}_other;
CREATE USER IF NOT EXISTS '$BACKEND_DB_USER'@'localhost' IDENTIFIED BY '$BACKEND_DB_PASS';
CREATE USER IF NOT EXISTS '$BACKEND_DB_USER'@'%' IDENTIFIED BY '$BACKEND_DB_PASS';
GRANT ALL ON $BACKEND_DB_NAME.* TO '$BACKEND_DB_USER'@'localhost';
GRANT ALL ON $BACKEND_DB_NAME.* TO '$BACKEND_DB_USER'@'%';
GRANT ALL ON ${BACKEND_DB_NAME}_other.* TO '$BACKEND_DB_USER'@'localhost';
GRANT ALL ON ${BACKEND_DB_NAME}_other.* TO '$BACKEND_DB_USER'@'%';
SQL
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<SQL
SELECT 'CREATE ROLE $BACKEND_DB_USER LOGIN CREATEDB PASSWORD ''$BACKEND_DB_PASS''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname='$BACKEND_DB_USER')\gexec
SELECT 'CREATE DATABASE $BACKEND_DB_NAME OWNER $BACKEND_DB_USER' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname='$BACKEND_DB_NAME')\gexec
SQL

dotnet test Backend.sln
