#!/usr/bin/env bash
# One-time install (Debian): Mono with Windows Forms, Xvfb, and the npm package epanet-js used by the epanet2 stand-in.
set -euo pipefail
cd "$(dirname "$0")/.."
pkgs="mono-devel libmono-system-windows-forms4.0-cil xvfb xauth"
if ! dpkg -s $pkgs >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $pkgs
fi
if [ -f stubs/epanet2/package.json ]; then npm ci --prefix stubs/epanet2 --no-audit --no-fund; fi
