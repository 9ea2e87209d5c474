#!/usr/bin/env bash
# Builds everything, then runs all tests under Mono and Xvfb; closes with "N passed, N failed".
# -noshadow: Mono finds the native libraries that dllmap puts next to the assemblies (libscsi.so, e_sqlite3) only if these are not shadow-copied.
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build All.sln -c Release -v q -nologo -clp:ErrorsOnly || exit 1
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# The RF gateway tests open pty pairs as serial ports: Mono needs the modem-control ioctl stand-in.
[ -f stubs/ptyioctl/ptyioctl.so ] || gcc -shared -fPIC -o stubs/ptyioctl/ptyioctl.so stubs/ptyioctl/ptyioctl.c -ldl || exit 1
export LD_PRELOAD=$PWD/stubs/ptyioctl/ptyioctl.so
out=$(mktemp)
xvfb-run -a mono "$runner" tests/bin/Release/net48/Tests.dll -parallel none -noshadow 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
line=$(grep -E '^ *=== TEST EXECUTION SUMMARY ===' -A 20 "$out" | grep -Eo 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' | tail -1)
total=$(sed -E 's/Total: ([0-9]+).*/\1/' <<<"$line"); errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line"); skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
if [ -z "$line" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ] && [ "$total" -gt 0 ]
