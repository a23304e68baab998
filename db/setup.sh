#!/usr/bin/env bash
# Starts MariaDB on 127.0.0.1:3306 unless it already runs, then creates the system database from
# db/SystemDatabase.sql (dropping any earlier one) and its user csla.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run=/tmp/csla-mariadb
sock=$run/mysqld.sock
if ! mariadb-admin --socket=$sock ping >/dev/null 2>&1; then
  mkdir -p $run && chown mysql:mysql $run
  setsid mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 --socket=$sock \
    --pid-file=$run/mysqld.pid --log-error=$run/error.log </dev/null >/dev/null 2>&1 &
  for i in $(seq 60); do mariadb-admin --socket=$sock ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb --socket=$sock -uroot <<'SQL'
DROP DATABASE IF EXISTS SystemDatabase;
CREATE DATABASE SystemDatabase;
CREATE USER IF NOT EXISTS 'csla'@'%' IDENTIFIED BY 'csla';
GRANT ALL ON SystemDatabase.* TO 'csla'@'%';
SQL
mariadb --socket=$sock -uroot SystemDatabase < "$here/SystemDatabase.sql"
echo "System database ready on 127.0.0.1:3306"
