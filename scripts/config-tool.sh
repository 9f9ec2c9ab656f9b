#!/usr/bin/env bash
# Starts the configuration tool (002) under Xvfb against the stand-in that `PORT=... bash scripts/start.sh`
# serves: MONO_REGISTRY_PATH as start.sh writes it (run/$PORT/registry), MONO_IOMAP=all for the tool's
# backslash paths, working folder run/$PORT/config-tool (its Backups\ and configlog.txt). Arguments
# (`install`, `remove`) are passed on. Builds the tool first when it is not built.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD
port=${PORT:-5555}
exe=$root/002_OBVAZAQProjectConfiguration/bin/Debug/net48/OBVAZA.QProject.Configuration.exe
[ -f "$exe" ] || dotnet build 002_OBVAZAQProjectConfiguration/OBVAZA.QProject.Configuration.csproj -nologo -v q
[ -f "run/$port/registry/LocalMachine/software/microsoft/mscrm/values.xml" ] || { echo "Start the stand-in first: PORT=$port bash scripts/start.sh" >&2; exit 1; }
mkdir -p "run/$port/config-tool/Backups"
cd "run/$port/config-tool"
MONO_REGISTRY_PATH=$root/run/$port/registry MONO_IOMAP=all exec xvfb-run -a mono "$exe" "$@"
