#!/usr/bin/env bash
# Builds every part into bin/ and runs all tests under Mono, with an X display (Xvfb) for the
# Windows Forms program and the VARIO SQL Server stand-in on 127.0.0.1 for hideStudy.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build TorbeLia.slnx -nologo -v quiet
cd bin
export MONO_IOMAP=all VARIO_DB="$PWD/VarioTest.db"
mono VarioServer.exe "$VARIO_DB" &
vario=$!
# The stand-in, and any helper program that a failed test left running, end with the tests.
trap 'kill $vario; pkill -f "$PWD/(SyveVia|DALTATOReceiver).exe" || true' EXIT
status=0
xvfb-run -a mono xunit.console.exe Tests.dll -noappdomain -parallel none > TestResults.log 2>&1 || status=$?
cat TestResults.log
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' TestResults.log |
    { read -r total errors failed; echo "$((total - errors - failed)) passed, $((errors + failed)) failed"; }
exit $status
