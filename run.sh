#!/usr/bin/env bash
# ./run.sh start | stop | test
#   start: installs what is missing, builds, loads db/ into a new MariaDB and serves the application:
#          nginx on 127.0.0.1:$PORT -> mono-fastcgi-server4 on $PORT+1 -> the pages.
#   test:  the same, runs the tests in tests/, then stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
PORT=${PORT:-8085}
DB_PORT=3307 # as in web.config's connection strings
RUN=${RUN_DIR:-/tmp/surgery-run}
PKGS="nginx mono-fastcgi-server4 mono-mcs libmono-system-web4.0-cil libmono-system-data4.0-cil mariadb-server odbc-mariadb unixodbc"

install() {
    dpkg -s $PKGS >/dev/null 2>&1 && return
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q --no-install-recommends $PKGS
}

stop() {
    for p in nginx mono db; do
        pid=$(cat $RUN/$p.pid 2>/dev/null) || continue
        kill $pid 2>/dev/null || true
        for _ in $(seq 100); do ps -o stat= -p $pid | grep -q '^[^Z]' || break; sleep 0.2; done
    done
    rm -rf $RUN
}

start() {
    install
    dotnet build -nologo -v q Surgery.csproj
    stop
    mkdir -p $RUN/nginx
    mariadb-install-db --no-defaults --datadir=$RUN/db --auth-root-authentication-method=normal --user=root >$RUN/db-install.log
    setsid mariadbd --no-defaults --datadir=$RUN/db --socket=$RUN/db.sock --port=$DB_PORT --bind-address=127.0.0.1 \
        --user=root --pid-file=$RUN/db.pid >$RUN/db.log 2>&1 < /dev/null &
    for _ in $(seq 60); do mariadb-admin --socket=$RUN/db.sock ping >/dev/null 2>&1 && break; sleep 1; done
    mariadb --socket=$RUN/db.sock -uroot -e "create database surgery"
    cat db/schema.sql db/sample.sql | mariadb --socket=$RUN/db.sock -uroot surgery

    setsid fastcgi-mono-server4 /applications=/:$ROOT /socket=tcp:127.0.0.1:$((PORT + 1)) >$RUN/mono.log 2>&1 < /dev/null &
    echo $! >$RUN/mono.pid
    cat >$RUN/nginx.conf <<EOF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/nginx;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$((PORT + 1));
        }
    }
}
EOF
    nginx -c $RUN/nginx.conf -p $RUN/nginx
    # the first request compiles the pages
    for _ in $(seq 120); do curl -sf -o /dev/null http://127.0.0.1:$PORT/stubs/SignIn.aspx && break; sleep 1; done
    echo "Serving http://127.0.0.1:$PORT/src/Basic_mnt_06.aspx and http://127.0.0.1:$PORT/src/Basic_dw_mnt_05.aspx"
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    test)
        start
        trap stop EXIT
        APP_URL=http://127.0.0.1:$PORT dotnet test tests/Tests.csproj
        ;;
    *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac
