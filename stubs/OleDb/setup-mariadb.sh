#!/bin/bash
# Stands in for the Access / SQL Server database that 001_BrateNia, 002_GalveTix and 004_renlatra
# reach through OLE DB: starts the local MariaDB server (Debian's mariadb-server, installed by the
# caller) if it is not running, and creates the databases given as arguments (default: bratenia
# galvetix renlatra oledbtest) plus the user enterprise/enterprise on 127.0.0.1 with rights on them.
# Idempotent; run as root (the server's root account uses the unix socket, no password).
set -e
DBS="${*:-bratenia galvetix renlatra oledbtest}"

if ! mysqladmin ping --silent >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || {
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (mysqld_safe >/dev/null 2>&1 &)
  }
  for i in $(seq 1 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
  mysqladmin ping --silent >/dev/null
fi

SQL="CREATE USER IF NOT EXISTS 'enterprise'@'127.0.0.1' IDENTIFIED BY 'enterprise';
CREATE USER IF NOT EXISTS 'enterprise'@'localhost' IDENTIFIED BY 'enterprise';"
for db in $DBS; do
  SQL="$SQL
CREATE DATABASE IF NOT EXISTS \`$db\`;
GRANT ALL PRIVILEGES ON \`$db\`.* TO 'enterprise'@'127.0.0.1';
GRANT ALL PRIVILEGES ON \`$db\`.* TO 'enterprise'@'localhost';"
done
mariadb -uroot -e "$SQL"
echo "MariaDB on 127.0.0.1:3306, user enterprise/enterprise, databases: $DBS"
