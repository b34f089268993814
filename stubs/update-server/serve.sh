#!/usr/bin/env bash
# Stand-in for the game's update server, which is not rebuilt: zips each
# <installed>_<available>/patch folder into <installed>_<available>/patch.zip, then serves this
# folder (versions.txt, release notes, patches) on 127.0.0.1.
# Usage: serve.sh <port>
set -e
cd "$(dirname "$0")"
for patch in */patch; do
    python3 -c 'import shutil, sys; shutil.make_archive(sys.argv[1], "zip", sys.argv[1])' "$patch"
done
exec python3 -m http.server "$1" --bind 127.0.0.1
