#!/usr/bin/env bash
# Installs what is missing (setup.sh), builds the game and its content, runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
source ./setup.sh
xvfb-run -a -s "-screen 0 1280x720x24" dotnet test tests/Matchem.Tests.csproj
