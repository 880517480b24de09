#!/usr/bin/env bash
# Stands in for mt.exe (Windows-only) on Linux, where the Windows App SDK's self-contained targets
# merge the app manifest: with one input manifest the merge is that manifest, so it is copied to
# the -out: path. Several inputs need the real mt.exe.
set -euo pipefail
inputs=()
out=""
for arg in "$@"; do
    case "$arg" in
        -nologo|-manifest) ;;
        -out:*) out="${arg#-out:}" ;;
        *) inputs+=("$arg") ;;
    esac
done
if [ "${#inputs[@]}" -ne 1 ] || [ -z "$out" ]; then
    echo "mt.sh: merges only one manifest (got ${#inputs[@]}); several need mt.exe on Windows" >&2
    exit 1
fi
cp "${inputs[0]}" "$out"
