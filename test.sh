#!/usr/bin/env bash
# Builds everything and runs all tests; prints xunit's summary and exits non-zero on a failure.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build CMS.slnx -nologo -v q
log=$(mktemp)
status=0
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/CMS.Tests.dll -noshadow | tee "$log" || status=$?
awk '/Total:/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Errors:") e = $(i+1); if ($i == "Failed:") f = $(i+1); if ($i == "Skipped:") s = $(i+1) } }
     END { printf "%d passed, %d failed, %d skipped\n", t - f - s, f + e, s }' "$log"
exit $status
