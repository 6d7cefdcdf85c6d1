#!/usr/bin/env bash
# Starts or stops the stand-ins on loopback: the credential service (stubs/CredentialService,
# built by dotnet build) on port 44380, and the directory (Debian's slapd, loaded afresh from
# stubs/directory/users.ldif) on port 3890. Logs and state are in /tmp/quasato-standins.
# Usage: bash stubs/standins.sh start|stop
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run=/tmp/quasato-standins
stop() {
  for pid in "$run"/*.pid; do [ -f "$pid" ] && { kill "$(cat "$pid")" 2>/dev/null || true; rm -f "$pid"; }; done
  sleep 0.5
}
stop
[ "${1:-start}" = stop ] && exit 0
rm -rf "$run" && mkdir -p "$run/data"
bash "$here/make-certs.sh"
sed "s|@RUN@|$run|g" "$here/directory/slapd.conf" > "$run/slapd.conf"
slapadd -q -f "$run/slapd.conf" -l "$here/directory/users.ldif"
slapd -f "$run/slapd.conf" -h ldap://127.0.0.1:3890/
mono "$here/CredentialService/bin/Debug/CredentialService.exe" 44380 /etc/ssl/quasato/server.pfx quasato \
  > "$run/credential-service.log" 2>&1 &
echo $! > "$run/credential-service.pid"
for port in 3890 44380; do
  for try in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
echo "stand-ins up: credential service https://localhost:44380/, directory ldap://127.0.0.1:3890/"
