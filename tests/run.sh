#!/usr/bin/env bash
# Builds everything, then runs the xunit tests under Mono on a virtual display; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build ZALBENEX.sln -nologo -v q || exit 1
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
rm -f tests/results.xml
MONO_IOMAP=all timeout 1800 xvfb-run -a mono "$runner" tests/ZALBENEX.Tests/bin/Debug/net48/ZALBENEX.Tests.dll \
  -noshadow -parallel none -xml tests/results.xml
status=$?
[ -f tests/results.xml ] || { echo "no test results"; exit 1; }
count() { grep -o '<assembly [^>]*' tests/results.xml | grep -o " $1=\"[0-9]*\"" | grep -o '[0-9]*' | awk '{s+=$1} END {print s+0}'; }
passed=$(count passed); failed=$(count failed)
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$status" -eq 0 ] && [ "${failed:-0}" -eq 0 ]
