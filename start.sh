#!/bin/sh
# Starts MariaDB with the schema, builds the site and serves it at http://127.0.0.1:8080/OrderHistory.aspx
set -e
cd "$(dirname "$0")"
db/start.sh
dotnet build src
mkdir -p obj
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > obj/fastcgi.log 2>&1 &
nginx -p "$PWD" -c nginx.conf
until curl -sf -o /dev/null "http://127.0.0.1:8080/OrderHistory.aspx?lnSerialNo=0"; do sleep 1; done
echo "Serving http://127.0.0.1:8080/OrderHistory.aspx"
