#!/usr/bin/env bash
# Starts the RF gateway stand-in: a socat pty pair whose one end is linked as the tool's serial
# port (argument, default /dev/ttyUSB0: needs root), with gateway.exe (Mono) on the other end.
# Builds ../ptyioctl/ptyioctl.so and gateway.exe when missing. Ctrl-C stops it.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
link=${1:-/dev/ttyUSB0}
end=/tmp/gateway-end.$$
so=$here/../ptyioctl/ptyioctl.so
[ -f "$so" ] || gcc -shared -fPIC -o "$so" "$here/../ptyioctl/ptyioctl.c" -ldl
exe=$here/bin/Release/net48/gateway.exe
[ -f "$exe" ] || dotnet build "$here/gateway.csproj" -c Release -v q -nologo >&2
socat pty,raw,echo=0,link="$link" pty,raw,echo=0,link="$end" & spid=$!
trap 'kill $spid 2>/dev/null' EXIT
while [ ! -e "$link" ] || [ ! -e "$end" ]; do sleep 0.1; done
mono "$exe" "$end"
