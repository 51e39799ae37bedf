#!/bin/sh
# Starts MariaDB with the schema, builds and runs the tests.
set -e
cd "$(dirname "$0")"
db/start.sh
dotnet test tests
