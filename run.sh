#!/usr/bin/env bash
# Builds SMSGateway, its stand-ins and its tests into bin/, then
#   bash run.sh test    runs the tests under Xvfb
#   bash run.sh start   starts the program
set -eu
cd "$(dirname "$0")"

for project in stubs/*/*.csproj src/SMSGateway.csproj tests/SMSGateway.Tests.csproj; do
    log=$(xbuild /nologo /v:quiet "$project") || { echo "$log"; exit 1; }
done

cd bin
case "${1:-start}" in
test)
    status=0
    xvfb-run -a nunit-console -nologo -noshadow SMSGateway.Tests.dll || status=$?
    sed -n 's/^<test-results .* total="\([0-9]*\)" errors="\([0-9]*\)" failures="\([0-9]*\)".*/\1 \2 \3/p' TestResult.xml |
        { read -r total errors failures; echo "$((total - errors - failures)) passed, $((errors + failures)) failed"; }
    exit $status ;;
start)
    mono SMSGateway.exe ;;
esac
