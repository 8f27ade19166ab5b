#!/usr/bin/env bash
# Sourced by build-and-test.sh and start.sh: installs the Debian packages the game, its content
# build and its tests need (when missing), and sets up what they expect.
packages="xvfb xauth libsdl2-2.0-0 libgl1-mesa-dri libglx-mesa0 libopenal-dev libfreeimage-dev ffmpeg fonts-dejavu-core"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
# mgcb's audio importer calls ffmpeg and ffprobe under these names
for tool in ffmpeg ffprobe; do
    command -v "mgcb-$tool" >/dev/null || ln -sf "$(command -v "$tool")" "/usr/local/bin/mgcb-$tool"
done
# OpenAL starts without a sound card
export ALSOFT_DRIVERS="${ALSOFT_DRIVERS:-null}"
