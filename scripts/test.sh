#!/usr/bin/env bash
# Builds every project and runs the xunit tests under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build QProject.sln -nologo -v q
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -name xunit.console.exe -path '*net48*' | head -n 1)
mkdir -p tests/bin
# The config tool's tests open its WinForms window (an X display; xvfb-run when there is none) and use its
# backslash paths (MONO_IOMAP=all, as scripts/config-tool.sh).
x=""; [ -n "${DISPLAY:-}" ] || x="xvfb-run -a"
set +e
MONO_IOMAP=all $x mono "$runner" tests/bin/Debug/net48/QProject.Tests.dll -noshadow -parallel none -xml tests/bin/results.xml "$@"
rc=$?
set -e
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('tests/bin/results.xml').getroot().find('assembly')
print('%s passed, %s failed, %s skipped' % (a.get('passed'), a.get('failed'), a.get('skipped')))
PY
exit $rc
