#!/usr/bin/env bash
# Builds the program and the tests, then runs every test under Xvfb with a home folder of its own
# (Mono keeps the registry there). Ends with "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build src/Bribenia.csproj -nologo -v q
dotnet build tests/Bribenia.Tests.csproj -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
results=$(mktemp -d)
status=0
HOME=$(mktemp -d) xvfb-run -a -s "-screen 0 1280x1024x24" \
  mono "$runner" tests/bin/Debug/net48/Bribenia.Tests.dll -noappdomain -parallel none -xml "$results/results.xml" || status=$?
python3 - "$results/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed")
PY
exit $status
