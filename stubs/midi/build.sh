#!/usr/bin/env bash
# Builds the MIDI stand-ins into stubs/midi/build: the librtmidi.so shim and the controller.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p build
gcc -shared -fPIC -o build/librtmidi.so librtmidi.c -l:librtmidi.so.6
gcc -o build/controller controller.c -l:librtmidi.so.6
