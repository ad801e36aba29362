#!/usr/bin/env bash
# Builds the solution and runs every test under Mono, in Xvfb when there is no display.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/Vantage.Tests.csproj -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
# The tests' own settings, profile and registry (the add-in's key under HKLM).
export LANG=en_US.UTF-8 MONO_IOMAP=all XDG_DATA_HOME="$work/data" MONO_REGISTRY_PATH="$work/registry"
# A modal message box left open would stop the run: it is ended after 20 minutes.
cmd=(timeout 1200 mono "$runner" tests/bin/Debug/net48/Vantage.Tests.dll -parallel none -noshadow)
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a "${cmd[@]}"; else "${cmd[@]}"; fi
