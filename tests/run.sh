#!/bin/bash
# Builds everything (the C# projects and the stand-ins in stubs/) and runs the tests under Xvfb.
# The verdict comes from the runner's report: Mono's WinForms may throw in a finalizer while the
# process shuts down, after every test has run, which spoils the runner's exit code.
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
rm -f tests/results.xml
dotnet build tests/VCrash.Tests.csproj && timeout 1200 xvfb-run -a mono tests/bin/Debug/net48/xunit.console.exe tests/bin/Debug/net48/VCrash.Tests.dll -noappdomain -xml tests/results.xml
rc=$?
python3 - "$rc" <<'PY'
import xml.etree.ElementTree as ET, os, sys
if not os.path.exists("tests/results.xml"):
    print("0 passed, 1 failed")
    sys.exit(int(sys.argv[1]) or 1)
a = ET.parse("tests/results.xml").getroot().find("assembly")
failed = int(a.get("failed")) + int(a.get("errors", 0))
print(f"{a.get('passed')} passed, {failed} failed")
sys.exit(1 if failed or int(a.get("passed")) == 0 else 0)
PY
