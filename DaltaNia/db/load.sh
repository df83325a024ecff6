#!/usr/bin/env bash
# Loads the database afresh: drops and creates it with its user, then runs every .sql file here
# in name order and loads the document templates. Usage: bash DaltaNia/db/load.sh [database]
# (default: enterprise)
set -euo pipefail
db="${1:-enterprise}"
here="$(cd "$(dirname "$0")" && pwd)"
mariadb <<SQL
DROP DATABASE IF EXISTS \`$db\`;
CREATE DATABASE \`$db\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'enterprise'@'127.0.0.1' IDENTIFIED BY 'enterprise';
CREATE USER IF NOT EXISTS 'enterprise'@'localhost' IDENTIFIED BY 'enterprise';
GRANT ALL ON \`$db\`.* TO 'enterprise'@'127.0.0.1';
GRANT ALL ON \`$db\`.* TO 'enterprise'@'localhost';
SQL
for f in "$here"/*.sql; do
  mariadb --default-character-set=utf8mb4 "$db" < "$f"
done
# 60: document templates, db/templates/<Scope>.<Articul>.xlsx, one DocumentTemplates row each
# (scope, articul and file type as DocumentTemplatesManager reads them), the file sent as hex.
for f in "$here"/templates/*.xlsx; do
  n="$(basename "$f" .xlsx)"
  echo "INSERT INTO DocumentTemplates (Articul, Scope, FileType, FileData) VALUES ('${n#*.}', '${n%%.*}', 'Excel', 0x$(od -An -v -tx1 "$f" | tr -d ' \n'));"
done | mariadb "$db"
