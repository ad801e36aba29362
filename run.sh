#!/usr/bin/env bash
# Starts the program: builds if needed, starts the VantageWS stand-in on a free local port, registers
# the add-in with an install folder and starts the Excel stand-in, which loads it.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
install="$root/.run/install"
# Mono keeps HKEY_LOCAL_MACHINE under MONO_REGISTRY_PATH: the add-in's key stays in the project.
# US culture, which the add-in's background threads and data tables take as Excel's.
export MONO_REGISTRY_PATH="$root/.run/registry" MONO_IOMAP=all LANG=en_US.UTF-8

# Builds a project when its output is missing or older than one of its sources.
build() {
    local dir out
    dir="$(dirname "$1")"
    out="$(ls "$dir"/bin/Debug/*/"$2" 2>/dev/null | head -1 || true)"
    if [ -z "$out" ] || [ -n "$(find "$dir" "$root/stubs/Excel" \( -name bin -o -name obj \) -prune -o -type f -newer "$out" -print -quit)" ]; then
        dotnet build "$1" -nologo -v q
    fi
}
build "$root/src/TalreRio.AddIn.csproj" TalreRio.AddIn.dll
[ -f "$root/stubs/VantageWS/VantageWS.csproj" ] && build "$root/stubs/VantageWS/VantageWS.csproj" VantageWS.exe

excel="$root/stubs/Excel/bin/Debug/net48/Excel.exe"
ws="$(ls "$root"/stubs/VantageWS/bin/Debug/*/VantageWS.exe 2>/dev/null | head -1 || true)"

mkdir -p "$install/Templates" "$install/Models"
cp -r "$root/src/bin/Debug/net48/." "$install/"
for f in "Templates/Income Statement.xlt" "Templates/Balance Sheet.xlt" "Models/DCF Model.xlt" \
         "Models/APV Model.xlt" "Models/Dividend Discount Model.xlt" "VELTETRA Vantage.xla"; do
    [ -f "$install/$f" ] || : > "$install/$f"
done
mono "$excel" --register DALNORIA.TalreRio "$install"

if [ -n "$ws" ]; then
    # Port 8731 when it is free, so the web server saved in the User Profile holds across starts.
    port="$(python3 -c '
import socket
s = socket.socket()
try: s.bind(("127.0.0.1", 8731))
except OSError: s.bind(("127.0.0.1", 0))
print(s.getsockname()[1])')"
    (cd "$(dirname "$ws")" && exec mono "$ws" "$port") &
    ws_pid=$!
    trap 'kill "$ws_pid" 2>/dev/null || true' EXIT
    echo "Web server for the User Profile dialog: localhost:$port"
else
    echo "The VantageWS stand-in is not built: there is no web server to sign in to."
fi

if [ -n "${DISPLAY:-}" ]; then
    mono "$excel"
else
    xvfb-run -a mono "$excel"
fi
