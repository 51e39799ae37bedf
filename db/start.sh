#!/bin/sh
# Starts MariaDB if it isn't running and loads the schema.
set -e
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mariadb < "$(dirname "$0")/schema.sql"
