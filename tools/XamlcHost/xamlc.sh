#!/usr/bin/env bash
# Runs the WinUI XAML compiler under Wine through XamlcHost (see README).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
export WINEPREFIX="${XAMLC_WINEPREFIX:-${XDG_CACHE_HOME:-$HOME/.cache}/xamlc-wineprefix}"
export WINEDEBUG=-all
export WINEDLLOVERRIDES="mshtml="
export DOTNET_EnableWriteXorExecute=0
mkdir -p "$WINEPREFIX"
wine=$(command -v wine64 || echo /usr/lib/wine/wine64)
exec "$wine" "$here/bin/publish/XamlcHost.exe" "$@"
