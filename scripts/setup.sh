#!/usr/bin/env bash
# Installs what a new machine lacks for all parts, quietly; does nothing when it is all there.
set -e
packages="mono-complete xvfb xauth libgdiplus postgresql nginx-light mono-fastcgi-server4"
missing=""
for p in $packages; do
	dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing="$missing $p"
done
if [ -n "$missing" ]; then
	export DEBIAN_FRONTEND=noninteractive
	apt-get update -qq
	apt-get install -y -qq --no-install-recommends $missing >/dev/null
fi
