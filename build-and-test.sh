#!/usr/bin/env bash
# Installs what is missing (setup.sh), builds the game and its content, runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
source ./setup.sh
# Mesa's software renderer (llvmpipe) has crashed in its rasterizer threads under the long game
# tests on Arm64: rasterize on the drawing thread
export LP_NUM_THREADS=0
xvfb-run -a -s "-screen 0 1280x720x24" dotnet test tests/Matchem.Tests.csproj --filter "Needs!=MatchemGame"
# the tests that play the one MatchemGame they share, in a process of their own. Should llvmpipe
# crash that process (a segfault in its compiled shader code, seen with multisampling on Arm64), a
# run whose test host crashed, and only such a run, is run once more
log=$(mktemp)
for attempt in 1 2; do
    status=0
    xvfb-run -a -s "-screen 0 1280x720x24" dotnet test tests/Matchem.Tests.csproj --no-build --filter "Needs=MatchemGame" 2>&1 | tee "$log" || status=$?
    if [ $status -eq 0 ] || ! grep -q "Test host process crashed" "$log"; then
        break
    fi
done
rm -f "$log"
exit $status
