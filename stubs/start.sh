#!/usr/bin/env bash
# Starts PriviTix under Mono on the stand-ins for the Windows server it expects: the installed
# service (stubs/register.sh), the registry and event log in folders under .machine/, and notepad.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src" -v q -nologo
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$root/.machine/registry"
export MONO_EVENTLOG_TYPE="local:$root/.machine/eventlog"
"$root/stubs/register.sh"
export PATH="$root/stubs:$PATH"
exe="$root/src/bin/Debug/net48/PriviTix.exe"
if [ -n "${DISPLAY:-}" ]; then exec mono "$exe"; else exec xvfb-run -a mono "$exe"; fi
