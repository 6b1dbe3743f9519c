#!/usr/bin/env bash
# run.sh start: installs what is missing, builds, starts PostgreSQL with the schema, the sign-in stand-in
#               (stubs/SignIn) and the service under fastcgi-mono-server4 behind nginx, and prints the service's URL.
# run.sh stop:  stops what run.sh start started (PostgreSQL keeps its data).
# run.sh test:  start, then the tests in tests/, then stop.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD RUN=$PWD/.run
PORT=8181 FCGI_PORT=9181 SIGNIN_PORT=8443
URL=http://127.0.0.1:$PORT/api/cloud/charges
mkdir -p "$RUN"

stop() {
  for pid in "$RUN"/*.pid; do
    [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true
    rm -f "$pid"
  done
  if [ -f "$RUN/postgres.started" ]; then
    pg_ctlcluster $(cat "$RUN/postgres.started") stop || true
    rm -f "$RUN/postgres.started"
  fi
}

start() {
  stop
  packages="mono-devel mono-fastcgi-server4 nginx postgresql ca-certificates-mono
    libmono-microsoft-web-infrastructure1.0-cil openssl curl"
  if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $packages
  fi
  dotnet build src/CloudJourneyApi.csproj -v q -nologo
  dotnet build stubs/SignIn/SignIn.csproj -v q -nologo -o "$RUN/signin"

  # PostgreSQL: Debian's cluster, the service's role and database, and the schema.
  read -r version cluster status < <(pg_lsclusters -h | awk '{print $1, $2, $4}')
  if [ "$status" != online ]; then
    pg_ctlcluster "$version" "$cluster" start
    echo "$version $cluster" > "$RUN/postgres.started"
  fi
  as_postgres() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtA -c \"$1\""; }
  [ -n "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'cloudjourney'")" ] ||
    as_postgres "CREATE ROLE cloudjourney LOGIN PASSWORD 'cloudjourney'"
  [ -n "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'cloudjourney'")" ] ||
    as_postgres "CREATE DATABASE cloudjourney OWNER cloudjourney"
  PGPASSWORD=cloudjourney psql -h 127.0.0.1 -U cloudjourney -d cloudjourney -q -v ON_ERROR_STOP=1 \
    -c "SET client_min_messages = warning" -f src/Data/CloudJourneySchema.sql

  # Sign-in stand-in, over HTTPS with a localhost certificate made now, trusted by Mono (its user store, where
  # the certificate of an earlier start, under the same name, goes first) and by the tests (SSL_CERT_FILE).
  openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout "$RUN/signin.key" -out "$RUN/signin.crt" 2>/dev/null
  rm -f ~/.config/.mono/new-certs/Trust/"$(openssl x509 -in "$RUN/signin.crt" -noout -subject_hash)".*
  cert-sync --quiet --user "$RUN/signin.crt"
  setsid dotnet "$RUN/signin/SignIn.dll" $SIGNIN_PORT "$RUN/signin.crt" "$RUN/signin.key" > "$RUN/signin.log" 2>&1 &
  echo $! > "$RUN/signin.pid"

  # The service: fastcgi-mono-server4 behind nginx.
  setsid fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
  echo $! > "$RUN/fastcgi.pid"
  cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.run;
error_log $RUN/nginx.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:$PORT;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $ROOT/src\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
CONF
  setsid nginx -c "$RUN/nginx.conf" &
  echo $! > "$RUN/nginx.pid"

  for _ in $(seq 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "$URL" || true)
    [ "$code" = 401 ] && break
    sleep 1
  done
  [ "$code" = 401 ] || { echo "the service did not start: see $RUN" >&2; exit 1; }
  echo "CloudJourneyApi: http://127.0.0.1:$PORT/api/cloud/{charges|criteria|result}"
  echo "sign-in stand-in: https://localhost:$SIGNIN_PORT/{tenant}/token?audience=...&email=..."
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  test)
    trap stop EXIT
    start
    SSL_CERT_FILE=$RUN/signin.crt dotnet test tests/CloudJourneyApi.Tests -nologo
    ;;
  *) echo "usage: bash run.sh start|stop|test" >&2; exit 2 ;;
esac
