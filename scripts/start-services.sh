#!/usr/bin/env bash
# Starts what the tests need on this machine, on 127.0.0.1 only: PostgreSQL from Debian's
# packages, with the role and database that src/config.txt names, and the MongoDB stand-in
# from stubs/MongoStandIn. Run as root; safe to run again.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v pg_ctlcluster >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
version=$(ls /etc/postgresql | sort -n | tail -n 1)
pg_ctlcluster "$version" main start 2>/dev/null || true
for i in $(seq 1 30); do pg_isready -q -h 127.0.0.1 -p 5432 && break; sleep 1; done
su postgres -c "psql -v ON_ERROR_STOP=1 -q" <<'SQL'
SELECT 'CREATE ROLE datatrek LOGIN PASSWORD ''datatrek''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'datatrek')\gexec
SELECT 'CREATE DATABASE datatrek OWNER datatrek' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'datatrek')\gexec
SQL

if ! (exec 3<>/dev/tcp/127.0.0.1/27017) 2>/dev/null; then
  dotnet build stubs/MongoStandIn -c Release -o /tmp/MongoStandIn -v q -nologo >/dev/null
  nohup dotnet /tmp/MongoStandIn/MongoStandIn.dll 127.0.0.1 27017 >/tmp/MongoStandIn.log 2>&1 &
  for i in $(seq 1 30); do (exec 3<>/dev/tcp/127.0.0.1/27017) 2>/dev/null && break; sleep 1; done
fi
