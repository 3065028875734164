#!/usr/bin/env bash
# Builds SytaTor and the radar module stand-in, joins them by a virtual serial port (a socat pty
# pair) and starts both: the program in its window, the stand-in on this terminal as its console.
# Usage: bash start.sh [presence|counter|bootloader]
set -e
cd "$(dirname "$0")"
app=${1:-presence}
dotnet build SytaTor.sln -c Release -v q -nologo
mkdir -p stubs/bin
gcc -shared -fPIC -O2 -o stubs/bin/libmodem_lines.so stubs/modem_lines.c -ldl
ports=$(mktemp -d)
socat pty,raw,echo=0,link="$ports/sytator" pty,raw,echo=0,link="$ports/module" &
socat_pid=$!
trap 'kill $program_pid $socat_pid 2>/dev/null; rm -rf "$ports"' EXIT
while [ ! -e "$ports/module" ]; do sleep 0.1; done
LD_PRELOAD="$PWD/stubs/bin/libmodem_lines.so" mono src/bin/Release/net48/SytaTor.exe &
program_pid=$!
echo "Type $ports/sytator into Comport and press Connect. Ctrl+D here ends both."
mono stubs/RadarModule/bin/Release/net48/RadarModule.exe "$app" "$ports/module"
