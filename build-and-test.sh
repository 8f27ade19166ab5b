#!/usr/bin/env bash
# Installs the Debian packages the game and its tests need (when missing), builds, runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
packages="xvfb xauth libsdl2-2.0-0 libgl1-mesa-dri libglx-mesa0"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
xvfb-run -a -s "-screen 0 1280x720x24" dotnet test tests/Matchem.Tests.csproj
