#!/usr/bin/env bash
# Builds the program and runs every test under Mono. Needs mono, dotnet, gcc and python3.
set -euo pipefail
cd "$(dirname "$0")/.."

scratch=$(mktemp -d)
trap 'rm -rf "$scratch"' EXIT
export TEMP="$scratch/temp"
mkdir -p "$TEMP"
export MONO_IOMAP=all

dotnet build src/updater.csproj
dotnet test tests/updater.Tests.csproj --logger "console;verbosity=normal"
