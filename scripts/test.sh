#!/usr/bin/env bash
# One command: install what is missing, build, start the services and stand-ins, run every test.
set -euo pipefail
source "$(dirname "$0")/setup.sh"
# Should Mono abort the test host natively (no managed exception, nothing on its stderr), that run is
# run once more on a freshly loaded database. Failing tests are not run again.
log=$(mktemp)
if ! xvfb-run -a dotnet test MesServer.sln --no-build -nologo "$@" 2>&1 | tee "$log"; then
  grep -q "Test host process crashed" "$log" || exit 1
  echo "The test host crashed; running the tests once more."
  bash scripts/setup.sh > /dev/null
  xvfb-run -a dotnet test MesServer.sln --no-build -nologo "$@"
fi
