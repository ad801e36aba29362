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
[ -n "${DISPLAY:-}" ] || cmd=(xvfb-run -a "${cmd[@]}")
status=0
"${cmd[@]}" 2>&1 | tee "$work/out" || status=$?
# The runner's totals as one closing line: "N passed, N failed".
read -r total errors failed < <(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*' "$work/out" | tail -1 | tr -dc '0-9 \n')
echo "$((${total:-0} - ${errors:-0} - ${failed:-0})) passed, $((${errors:-0} + ${failed:-0})) failed"
exit $status
