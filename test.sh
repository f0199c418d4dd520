#!/usr/bin/env bash
# Builds every project of both parts and runs every test project; ends with one summary line.
set -euo pipefail
cd "$(dirname "$0")"
export ALSOFT_DRIVERS="${ALSOFT_DRIVERS:-null}"
packages="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
log=$(mktemp)

dotnet tool restore
for project in \
    001_Labyrinth/Game/Labyrinth.csproj \
    001_Labyrinth/MazeViewer/MazeViewer.csproj \
    001_Labyrinth/WpfWindow/WpfWindow.csproj \
    002_SytarixSL/src/Sytarix.SL.csproj \
    002_SytarixSL/Example/Example.csproj \
    001_Labyrinth/tests/Labyrinth.Tests/Labyrinth.Tests.csproj \
    001_Labyrinth/tests/MazeViewer.Tests/MazeViewer.Tests.csproj \
    002_SytarixSL/tests/Sytarix.SL.Tests/Sytarix.SL.Tests.csproj; do
    dotnet build -c Release "$project"
done

status=0
# The game's tests open its window; the viewer's tests make WinForms forms under Mono.
xvfb-run -a dotnet test --no-build -c Release 001_Labyrinth/tests/Labyrinth.Tests | tee -a "$log" || status=1
dotnet test --no-build -c Release 002_SytarixSL/tests/Sytarix.SL.Tests | tee -a "$log" || status=1
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    001_Labyrinth/tests/MazeViewer.Tests/bin/Release/net48/MazeViewer.Tests.dll | tee -a "$log" || status=1

# dotnet test prints "Failed: F, Passed: P"; the xunit console "Total: T, Errors: E, Failed: F".
awk '/Failed: *[0-9]+, Passed: *[0-9]+/ { match($0, /Failed: *[0-9]+/); f += substr($0, RSTART + 7, RLENGTH - 7) + 0;
                                         match($0, /Passed: *[0-9]+/); p += substr($0, RSTART + 7, RLENGTH - 7) + 0 }
     /Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+/ { match($0, /Total: [0-9]+/); t = substr($0, RSTART + 7, RLENGTH - 7) + 0;
                                         match($0, /Errors: [0-9]+/); e = substr($0, RSTART + 8, RLENGTH - 8) + 0;
                                         match($0, /Failed: [0-9]+/); x = substr($0, RSTART + 8, RLENGTH - 8) + 0;
                                         f += e + x; p += t - x }
     END { printf "%d passed, %d failed\n", p, f }' "$log"
rm -f "$log"
exit $status
