#!/usr/bin/env bash
# bash run.sh test  : build everything, start the SQL Server stand-in and the site, run all tests, stop them
# bash run.sh site  : build, then serve the site at http://127.0.0.1:8080/ until Ctrl+C
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
export MONO_IOMAP=all
nginx_args=(-p "$root/002_eCommerceProductGrid/" -c nginx.conf -e /tmp/catalogue-nginx-error.log)

wait_port() { for _ in $(seq 120); do (echo > "/dev/tcp/127.0.0.1/$1") 2> /dev/null && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; return 1; }

stop() {
    nginx "${nginx_args[@]}" -s stop 2> /dev/null || true
    kill $(jobs -p) 2> /dev/null || true
    wait 2> /dev/null || true
}

start() {
    dotnet build eCommerceProductGrid.slnx
    dotnet stubs/SqlServer/bin/SqlServer.dll 002_eCommerceProductGrid/src/BicycleDatabase.sql &
    fastcgi-mono-server4 /applications=/:"$root/002_eCommerceProductGrid/src/eCommerceProductGrid" /socket=tcp:127.0.0.1:9000 > /tmp/catalogue-fastcgi.log 2>&1 &
    trap stop EXIT
    wait_port 1433
    wait_port 9000
    nginx "${nginx_args[@]}"
    wait_port 8080
}

case "${1:-}" in
    test)
        start
        dotnet test eCommerceProductGrid.slnx --no-build
        ;;
    site)
        start
        echo "The catalogue is at http://127.0.0.1:8080/ (Ctrl+C stops it)"
        wait
        ;;
    *)
        echo "usage: bash run.sh test|site" >&2
        exit 2
        ;;
esac
