#!/usr/bin/env bash
# Builds everything (the controller stand-in, the libraries, the stubs, the examples, the tests) and runs
# all xunit tests under Mono; the dialog tests need a display, so the runner goes under xvfb-run.
# The last line printed is "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
make -s -C stubs/controller || exit 1
dotnet build All.sln -c Release -nologo -v q -clp:ErrorsOnly || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
tests=$(ls tests/*/bin/Release/net48/*.Tests.dll)
log=$(mktemp)
MONO_IOMAP=all xvfb-run -a mono "$runner" $tests -noshadow -parallel none "$@" 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
# xunit prints "Total: N, Errors: N, Failed: N, Skipped: N" per assembly.
grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' "$log" |
  awk -F'[:,] *' '{ t += $2; e += $4; f += $6; s += $8 }
     END { printf "%d passed, %d failed, %d skipped\n", t - f - e - s, f + e, s }'
rm -f "$log"
exit $status
