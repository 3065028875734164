#!/usr/bin/env bash
# Builds everything and runs all tests on a virtual display, with the modem-line stand-in
# preloaded so that Mono's SerialPort opens the tests' virtual serial ports.
set -e
cd "$(dirname "$0")"
mkdir -p stubs/bin
gcc -shared -fPIC -O2 -o stubs/bin/libmodem_lines.so stubs/modem_lines.c -ldl
xvfb-run -a -s "-screen 0 1280x1024x24" env LD_PRELOAD="$PWD/stubs/bin/libmodem_lines.so" dotnet test SytaTor.sln "$@"
