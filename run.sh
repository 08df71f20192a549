#!/usr/bin/env bash
# bash run.sh test:  installs what the site needs, loads db/okmall.sql into okmall_test, builds and runs the tests
# bash run.sh start: the same for the database okmall (loaded once), then serves the site on http://127.0.0.1:8080
set -euo pipefail
cd "$(dirname "$0")"
mode=${1:-}
[ "$mode" = test ] || [ "$mode" = start ] || { echo "usage: bash run.sh test|start" >&2; exit 2; }

packages="mono-complete mariadb-server nginx-light mono-fastcgi-server4"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi

mysqladmin ping >/dev/null 2>&1 || service mariadb start
# string literals as in SQL Server: a backslash is a plain character (the site writes some values as '...' literals)
mysql -e "SET GLOBAL sql_mode = CONCAT(@@GLOBAL.sql_mode, ',NO_BACKSLASH_ESCAPES')"
db=okmall
[ "$mode" = test ] && db=okmall_test
mysql -e "CREATE DATABASE IF NOT EXISTS $db; CREATE USER IF NOT EXISTS 'okmall'@'localhost' IDENTIFIED BY 'okmall'; GRANT ALL ON $db.* TO 'okmall'@'localhost';"
if [ "$mode" = test ] || [ -z "$(mysql -N "$db" -e 'SHOW TABLES')" ]; then
  mysql "$db" < db/okmall.sql
fi

# WeChat's API stand-in (stubs/WxApi) on 127.0.0.1:8090, which Web.config's WxApiUrl names
dotnet build -nologo -v q stubs/WxApi/WxApi.csproj
if ! (exec 3<>/dev/tcp/127.0.0.1/8090) 2>/dev/null; then
  setsid mono stubs/WxApi/bin/WxApi.exe 8090 >/tmp/okmall-wxapi.log 2>&1 < /dev/null &
  for i in $(seq 30); do (exec 3<>/dev/tcp/127.0.0.1/8090) 2>/dev/null && break; sleep 1; done
fi

if [ "$mode" = test ]; then
  dotnet test tests/OKPlatform.Tests.csproj
  exit
fi

dotnet build -nologo -v q src/OKPlatform.csproj
pkill -f "fastcgi-mono-server4 /applications=/:$PWD/src" || true
setsid fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 >/tmp/okmall-fastcgi.log 2>&1 < /dev/null &
nginx -c "$PWD/nginx.conf" -s stop 2>/dev/null || true
sleep 1
nginx -c "$PWD/nginx.conf"
for i in $(seq 60); do
  curl -sf http://127.0.0.1:8080/api/config/version >/dev/null && { echo "site on http://127.0.0.1:8080"; exit 0; }
  sleep 1
done
echo "the site did not answer; see /tmp/okmall-fastcgi.log" >&2
exit 1
