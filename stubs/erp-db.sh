#!/usr/bin/env bash
# Stand-in for the ERP's SQL Server database: starts MariaDB in --sql-mode=MSSQL on 127.0.0.1:3306
# when none answers there, then (re)loads erp-db.sql, the Ice tables with sample rows and the login erp/erp.
set -e
dir=${TMPDIR:-/tmp}/erp-db
if ! mariadb-admin --protocol=tcp -h 127.0.0.1 -P 3306 -u erp -perp ping >/dev/null 2>&1; then
	if [ ! -d "$dir/data" ]; then
		mkdir -p "$dir"
		mariadb-install-db --user=root --datadir="$dir/data" --auth-root-authentication-method=normal >"$dir/install.log" 2>&1
	fi
	setsid mariadbd --user=root --datadir="$dir/data" --socket="$dir/socket" --pid-file="$dir/pid" \
		--bind-address=127.0.0.1 --port=3306 --sql-mode=MSSQL </dev/null >"$dir/log" 2>&1 &
	for i in $(seq 60); do
		mariadb-admin --socket="$dir/socket" -u root ping >/dev/null 2>&1 && break
		sleep 1
	done
fi
mariadb --socket="$dir/socket" -u root <"$(dirname "$0")/erp-db.sql"
