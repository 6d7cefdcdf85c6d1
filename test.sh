#!/usr/bin/env bash
# Builds everything, starts the stand-ins, runs all tests under Mono, and stops the stand-ins.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Security.slnx
bash stubs/standins.sh start
trap 'bash stubs/standins.sh stop' EXIT
dotnet test Security.slnx --no-build
