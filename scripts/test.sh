#!/usr/bin/env bash
# One command: install what is missing, build, start the services and stand-ins, run every test.
set -euo pipefail
source "$(dirname "$0")/setup.sh"
xvfb-run -a dotnet test MesServer.sln --no-build -nologo "$@"
