#!/bin/bash
# Installs what is missing, starts MariaDB, loads the schema, builds and starts the SQL Server stand-in
# on 127.0.0.1:1433. Safe to run twice, and from any folder.
set -e
cd "$(dirname "$0")"
fehlt=""
for paket in mono-complete libgdiplus mariadb-server fonts-dejavu-core; do
    dpkg -s $paket >/dev/null 2>&1 || fehlt="$fehlt $paket"
done
if [ -n "$fehlt" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $fehlt >/dev/null
fi
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql -e "create database if not exists beltatra; create user if not exists beltatra@localhost identified by 'beltatra'; grant all on beltatra.* to beltatra@localhost;"
mysql beltatra < SqlServer/beltatra.sql
if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
    dotnet build SqlServer -v q -nologo -o SqlServer/bin/start
    nohup mono SqlServer/bin/start/SqlServer.exe 1433 "Server=localhost;User ID=beltatra;Password=beltatra;Database=beltatra" > SqlServer/bin/start/log.txt 2>&1 &
    for i in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 1; done
fi
