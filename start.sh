#!/usr/bin/env bash
# Installs what is missing (setup.sh), builds and starts the game: on the display, or under Xvfb without one.
set -euo pipefail
cd "$(dirname "$0")"
source ./setup.sh
dotnet build Matchem.csproj -nologo -v:q
if [ -n "${DISPLAY:-}" ]; then
    dotnet bin/Debug/net10.0/Matchem.dll
else
    xvfb-run -a -s "-screen 0 1280x720x24" dotnet bin/Debug/net10.0/Matchem.dll
fi
