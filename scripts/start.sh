#!/usr/bin/env bash
# One command: install what is missing, build, start the services and stand-ins, start the server.
set -euo pipefail
source "$(dirname "$0")/setup.sh"
cd 016_MesServerWork/bin/Debug
exec xvfb-run -a mono MesServerWork.exe "$@"
