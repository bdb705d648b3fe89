#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono with xunit's net48 console runner, under
# Xvfb (the forms' library wants a display), with a fresh home so the Mono registry (HKCU) starts empty.
# Ends with the line "N passed, N failed".
set -eu
cd "$(dirname "$0")/.."
dotnet build tests/BackupUSB.Tests -c Release -nologo -v quiet
packages=$(dotnet msbuild tests/BackupUSB.Tests -getProperty:NuGetPackageRoot)
home=$(mktemp -d)
set +e
HOME="$home" xvfb-run -a mono "${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/BackupUSB.Tests/bin/Release/net48/BackupUSB.Tests.dll -parallel none -noappdomain | tee "$home/out.txt"
rc=${PIPESTATUS[0]}
set -e
totals=$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' "$home/out.txt" | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$totals")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$totals")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$totals")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$totals")
rm -rf "$home"
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ -n "$totals" ] && [ "$total" -gt 0 ] || exit 1
exit "$rc"
