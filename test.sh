#!/usr/bin/env bash
# Builds everything and runs the tests under Mono (Windows Forms needs a display: xvfb-run).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/EllaTro.Tests/EllaTro.Tests.csproj -nologo -v q
dotnet build examples/ErpCaller/ErpCaller.csproj -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
MONO_IOMAP=all timeout 1200 xvfb-run -a mono "$runner" tests/EllaTro.Tests/bin/Debug/net48/EllaTro.Tests.dll -noshadow -parallel none | tee test-output.log
status=${PIPESTATUS[0]}
set -e
totals=$(grep -E "^=== TEST EXECUTION SUMMARY|Total: [0-9]+" test-output.log | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$totals")
failed=$(( $(sed -E "s/.*Failed: ([0-9]+).*/\1/" <<<"$totals") + $(sed -E "s/.*Errors: ([0-9]+).*/\1/" <<<"$totals") ))
rm -f test-output.log
echo "$((total - failed)) passed, $failed failed"
[[ $status -eq 0 && $failed -eq 0 && $total -gt 0 ]]
