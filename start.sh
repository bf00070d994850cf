#!/usr/bin/env bash
# Starts the site on 127.0.0.1: builds it, lays it out in a site folder, starts PostgreSQL (with a database and user
# for the install wizard), the debugging SMTP server, fastcgi-mono-server4 and nginx, and prints the address.
#   bash start.sh           start (the site folder and database are kept from an earlier start)
#   bash start.sh --fresh   start with a new site folder and an empty database
#   bash start.sh stop      stop what it started
# Settings (environment): CMS_RUN (folder for the site and logs, default ./run), CMS_PORT (8080), CMS_FCGI_PORT (9000),
# CMS_DB, CMS_DB_USER, CMS_DB_PASSWORD (cms).
set -euo pipefail
cd "$(dirname "$0")"
run=$(mkdir -p "${CMS_RUN:-run}" && cd "${CMS_RUN:-run}" && pwd)
site="$run/site"
port=${CMS_PORT:-8080}
fcgi_port=${CMS_FCGI_PORT:-9000}
db=${CMS_DB:-cms}; db_user=${CMS_DB_USER:-cms}; db_password=${CMS_DB_PASSWORD:-cms}

stop() {
  for name in "$@"; do
    [ -f "$run/$name.pid" ] && kill "$(cat "$run/$name.pid")" 2>/dev/null || true
    rm -f "$run/$name.pid"
  done
}
if [ "${1:-}" = stop ]; then stop nginx fastcgi smtp; exit 0; fi
# A start again (as after the install wizard) restarts the site; the mail server goes on.
stop nginx fastcgi

dotnet build CMS.slnx -nologo -v q >/dev/null

if [ "${1:-}" = --fresh ]; then rm -rf "$site"; fi
if [ ! -d "$site" ]; then
  mkdir -p "$site/Content/Uploads"
  (cd CMSWebUI && cp -r Global.asax Web.config Database.cfg.xml StructureMap.config bin Content Views Areas "$site/")
  fresh_db=1
else
  cp CMSWebUI/bin/*.dll "$site/bin/"
  cp CMSWebUI/bin/Plugin/*.dll "$site/bin/Plugin/"
fi

pg_ctlcluster 15 main start 2>/dev/null || true
# The names and password go to psql as variables, which it quotes (:'x' a literal, :"x" a name).
su postgres -c "psql -q -v ON_ERROR_STOP=1 -v db=\"\$0\" -v db_user=\"\$1\" -v db_password=\"\$2\" -v fresh=\"\$3\"" "$db" "$db_user" "$db_password" "${fresh_db:-0}" <<'SQL'
SELECT format('CREATE ROLE %I LOGIN PASSWORD %L', :'db_user', :'db_password') WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = :'db_user') \gexec
\if :fresh
DROP DATABASE IF EXISTS :"db" WITH (FORCE);
\endif
SELECT format('CREATE DATABASE %I OWNER %I', :'db', :'db_user') WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = :'db') \gexec
SQL

if ! { [ -f "$run/smtp.pid" ] && kill -0 "$(cat "$run/smtp.pid")" 2>/dev/null; }; then
  python3 -u -W ignore -m smtpd -n -c DebuggingServer 127.0.0.1:2525 >> "$run/mail.log" 2>&1 &
  echo $! > "$run/smtp.pid"
fi

MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$fcgi_port" > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"

mkdir -p "$run/nginx-temp"
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx-master.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log $run/nginx-access.log;
  client_max_body_size 50m;
  client_body_temp_path $run/nginx-temp/body;
  fastcgi_temp_path $run/nginx-temp/fastcgi;
  proxy_temp_path $run/nginx-temp/proxy;
  uwsgi_temp_path $run/nginx-temp/uwsgi;
  scgi_temp_path $run/nginx-temp/scgi;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      fastcgi_pass 127.0.0.1:$fcgi_port;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" > "$run/nginx.log" 2>&1 &
echo $! > "$run/nginx.pid"

for i in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/Admin/Install" || true)
  [ "$code" != 000 ] && [ "$code" != 502 ] && break
  sleep 1
done
echo "The site is at http://127.0.0.1:$port/ (install wizard: http://127.0.0.1:$port/Admin/Install;"
echo "database $db, user $db_user, password $db_password on 127.0.0.1; mail goes to $run/mail.log)"
