#!/usr/bin/env bash
# Renders the example page for a user with what it needs running: the stand-ins, and the SSO
# server as a service for AccessType=Server. Build first: dotnet build Security.slnx
# Usage: bash example/render.sh 'user=QUASATO%5Calice[&email=...][&AccessType=Server]'
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/stubs/standins.sh" start >&2
lock=/tmp/quasato-standins/sso-server.lock
mono-service -l:$lock "$root/src/Quasato.Windows.Live.SSOServer/bin/Debug/Quasato.Windows.Live.SSOServer.exe"
trap 'kill $(cat $lock); bash "$root/stubs/standins.sh" stop' EXIT
for try in $(seq 50); do (: > /dev/tcp/127.0.0.1/11000) 2>/dev/null && break; sleep 0.2; done
mono "$root/example/bin/Host.exe" "${1:-user=QUASATO%5Calice}"
