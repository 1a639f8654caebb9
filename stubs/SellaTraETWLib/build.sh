#!/bin/bash
# Builds the SellaTraETWLib.dll stand-in for Windows x64 (needs Debian's gcc-mingw-w64-x86-64).
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
x86_64-w64-mingw32-gcc -shared -O2 -Wall -o bin/SellaTraETWLib.dll SellaTraETWLib.c -ladvapi32
