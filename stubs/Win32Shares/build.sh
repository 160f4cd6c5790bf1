#!/usr/bin/env bash
# Builds the Netapi32/advapi32 share stand-ins (see netapi32.c) into stubs/Win32Shares/bin.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -o bin/libNetapi32.so netapi32.c
cp bin/libNetapi32.so bin/libadvapi32.so
