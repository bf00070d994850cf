#!/usr/bin/env bash
# Builds everything and runs all tests; prints xunit's summary and exits non-zero on a failure.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build CMS.slnx -nologo -v q

# A fresh PostgreSQL database for this run, made from the site's Content/db.sql, and the site's
# hibernate.cfg.xml with its placeholders filled as the install wizard fills them.
pg_ctlcluster 15 main start 2>/dev/null || true
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
DROP DATABASE IF EXISTS cms_test WITH (FORCE);
DO $$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'cms_test') THEN CREATE ROLE cms_test LOGIN PASSWORD 'cms_test'; END IF; END $$;
CREATE DATABASE cms_test OWNER cms_test;
SQL
PGPASSWORD=cms_test psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U cms_test -d cms_test -f CMSWebUI/Content/db.sql
sed -e 's/\[host\]/127.0.0.1/; s/\[databaseName\]/cms_test/; s/\[databaseUsername\]/cms_test/; s/\[password\]/cms_test/' \
  CMSWebUI/bin/hibernate.cfg.xml > tests/bin/hibernate.cfg.xml
# The site, started as the README's start command starts it, on its own ports, folder and database; its debugging
# SMTP server (127.0.0.1:2525, as the configs say) receives the mail of all the tests. Its user's password has a quote in it.
export CMS_RUN="$PWD/tests/bin/run" CMS_PORT=18080 CMS_FCGI_PORT=19000 CMS_DB=cms_site_test CMS_DB_USER=cms_site_test CMS_DB_PASSWORD="cms_test's"
export CMS_SITE_URL="http://127.0.0.1:$CMS_PORT" SMTP_LOG="$CMS_RUN/mail.log"
bash start.sh --fresh > /dev/null
log=$(mktemp)
trap 'bash start.sh stop; rm -f "$log"' EXIT
status=0
mono --debug ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/CMS.Tests.dll -noshadow | tee "$log" || status=$?
awk '/Total:/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Errors:") e = $(i+1); if ($i == "Failed:") f = $(i+1); if ($i == "Skipped:") s = $(i+1) } }
     END { printf "%d passed, %d failed, %d skipped\n", t - f - s, f + e, s }' "$log"
exit $status
