#!/usr/bin/env bash
# Builds everything (the helper, the library, the stand-ins, the tests) and runs the tests under
# Mono with Xvfb. The tests get a registry of their own (HOME and MONO_REGISTRY_PATH in a
# temporary folder), never the machine's. Ends with the line "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build VallaVio.sln -c Release -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
run=$(mktemp -d)
trap 'rm -rf "$run"' EXIT
export HOME="$run/home" MONO_REGISTRY_PATH="$run/machine" PATH="$PWD/stubs/notepad:$PATH"
mkdir -p "$HOME" "$MONO_REGISTRY_PATH"
set +e
xvfb-run -a mono "$runner" tests/VallaVio.Tests/bin/Release/net48/VallaVio.Tests.dll -noshadow -noappdomain -parallel none 2>&1 | tee "$run/out.txt"
status=${PIPESTATUS[0]}
set -e
totals=$(grep -E 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' "$run/out.txt" | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$totals"); total=${total:-0}
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$totals"); errors=${errors:-0}
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$totals"); failed=${failed:-0}
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$totals"); skipped=${skipped:-0}
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$status" -eq 0 ] && [ "$total" -gt 0 ] && [ "$((failed + errors))" -eq 0 ]
