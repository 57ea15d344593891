#!/usr/bin/env bash
# Stand-in for the plant's Oracle MES database: a private MariaDB server on 127.0.0.1 (port
# MESDB_PORT, 3307 by default) with lower_case_table_names=1, and the database "mes" created
# afresh from stubs/mesdb.sql (tables, procedures, sample plant) each time this runs.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=${MESDB_DIR:-/tmp/mesdb}
port=${MESDB_PORT:-3307}
command -v mariadbd >/dev/null || { apt-get update && apt-get install -y mariadb-server; }
client=(mariadb --socket="$dir/mysqld.sock" -uroot --default-character-set=utf8mb4)
if ! "${client[@]}" -e 'select 1' >/dev/null 2>&1; then
  if [ ! -d "$dir/data/mysql" ]; then
    mkdir -p "$dir"
    mariadb-install-db --user=root --datadir="$dir/data" --lower-case-table-names=1 >"$dir/install.log" 2>&1
  fi
  nohup mariadbd --user=root --datadir="$dir/data" --socket="$dir/mysqld.sock" --port="$port" \
    --bind-address=127.0.0.1 --lower-case-table-names=1 --pid-file="$dir/mysqld.pid" >"$dir/mariadbd.log" 2>&1 &
  for _ in $(seq 60); do "${client[@]}" -e 'select 1' >/dev/null 2>&1 && break; sleep 1; done
fi
"${client[@]}" <"$here/mesdb.sql"
echo "stand-in MES database ready on 127.0.0.1:$port"
