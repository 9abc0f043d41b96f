#!/usr/bin/env bash
# Builds the program and runs every test under Mono. Needs mono, dotnet, gcc and python3.
set -euo pipefail
cd "$(dirname "$0")/.."

scratch=$(mktemp -d)
trap 'rm -rf "$scratch"' EXIT
export TEMP="$scratch/temp"
mkdir -p "$TEMP"
export MONO_IOMAP=all

# Lets Mono's SerialPort open the device stand-in's pseudo-terminal (stubs/device/ptyshim.c).
gcc -shared -fPIC -o "$scratch/libptyshim.so" stubs/device/ptyshim.c -ldl

dotnet build src/updater.csproj
dotnet build tests/updater.Tests.csproj
LD_PRELOAD="$scratch/libptyshim.so" dotnet test tests/updater.Tests.csproj --no-build --logger "console;verbosity=normal"
