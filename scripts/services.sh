#!/usr/bin/env bash
# Installs (Debian's packages, only what is missing) and starts on loopback, each only when not already
# running, every service the program's jobs need, and loads the project's schemas from db/:
# MariaDB (jwdb), PostgreSQL 15 (omni_channel), RabbitMQ, the program's own slapd, ffmpeg,
# and the partner stand-in server of stubs/. Run as root.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
ldap_url=ldaps://127.0.0.1:3636
ldap_admin=(-x -H "$ldap_url" -D cn=admin,dc=program,dc=local -w admin)

missing=()
[ -x /usr/sbin/mariadbd ] || missing+=(mariadb-server)
[ -x /usr/lib/postgresql/15/bin/postgres ] || missing+=(postgresql-15)
[ -x /usr/sbin/rabbitmq-server ] || missing+=(rabbitmq-server)
[ -x /usr/sbin/slapd ] || missing+=(slapd)
command -v ldapadd >/dev/null || missing+=(ldap-utils)
[ -x /usr/bin/ffmpeg ] && [ -x /usr/bin/ffprobe ] || missing+=(ffmpeg)
command -v python3 >/dev/null || missing+=(python3)
command -v openssl >/dev/null || missing+=(openssl)
command -v update-ca-certificates >/dev/null || missing+=(ca-certificates)
if [ ${#missing[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update
  apt-get install -y --no-install-recommends "${missing[@]}"
fi

wait_for() { # description, command...
  local what=$1; shift
  for _ in $(seq 120); do "$@" >/dev/null 2>&1 && return 0; sleep 1; done
  echo "services: $what did not come up" >&2; return 1
}
port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# MariaDB: database jwdb and the account that ConnectionStrings name.
if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start
fi
wait_for MariaDB mysqladmin ping
mysql < "$root/db/jwdb.sql"

# PostgreSQL 15: database and account that connect_database_omni_channel names.
pg_lsclusters -h | grep -q '^15 *main ' || pg_createcluster 15 main
pg_lsclusters -h | grep -q '^15 *main .*online' || pg_ctlcluster 15 main start
wait_for PostgreSQL runuser -u postgres -- psql -tAc 'select 1'
runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q <<'SQL'
SELECT 'CREATE ROLE omni_channel LOGIN PASSWORD ''omni_channel''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'omni_channel')\gexec
SELECT 'CREATE DATABASE omni_channel OWNER omni_channel' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'omni_channel')\gexec
SQL
PGPASSWORD=omni_channel psql -h 127.0.0.1 -U omni_channel -d omni_channel -v ON_ERROR_STOP=1 -q -f "$root/db/omni_channel.sql"

# RabbitMQ, guest/guest on 127.0.0.1:5672.
if ! port_open 5672; then
  (cd /tmp && RABBITMQ_NODE_IP_ADDRESS=127.0.0.1 ERL_EPMD_ADDRESS=127.0.0.1 \
    RABBITMQ_SERVER_ADDITIONAL_ERL_ARGS='-kernel inet_dist_use_interface {127,0,0,1}' rabbitmq-server -detached)
fi
wait_for RabbitMQ port_open 5672

# slapd from scripts/slapd.conf over TLS, with the base entries of db/ldap_base.ldif. Its certificate, made
# here once, joins the system's CAs so that the program and ldap-utils can check it.
if ! port_open 3636; then
  mkdir -p /var/lib/program-ldap/data /var/lib/program-ldap/tls
  if [ ! -f /var/lib/program-ldap/tls/cert.pem ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
      -keyout /var/lib/program-ldap/tls/key.pem -out /var/lib/program-ldap/tls/cert.pem 2>/dev/null
  fi
  cp /var/lib/program-ldap/tls/cert.pem /usr/local/share/ca-certificates/program-ldap.crt
  update-ca-certificates >/dev/null
  /usr/sbin/slapd -f "$root/scripts/slapd.conf" -h "$ldap_url/"
fi
wait_for slapd port_open 3636
ldapsearch -x -H "$ldap_url" -b dc=program,dc=local -s base >/dev/null 2>&1 || ldapadd "${ldap_admin[@]}" -f "$root/db/ldap_base.ldif" >/dev/null

# The folders that ConvertWav:Folder and ImportExcelBangTinhCuoc:Folder name.
mkdir -p /var/lib/program/audio /var/lib/program/import

# The partner services' stand-in (Map:URL, SMS:URL) on 127.0.0.1:8099.
if ! port_open 8099; then
  nohup python3 "$root/stubs/partner_server.py" >/tmp/partner_server.log 2>&1 &
fi
wait_for "partner stand-in" port_open 8099
echo "services: all up"
