#!/usr/bin/env bash
# Builds SMSGateway, its stand-ins and its tests into bin/, starts the stand-ins, then
#   bash run.sh test    runs the tests under Xvfb (on a fresh database, bin/test.db)
#   bash run.sh start   starts the program (database bin/Trans.db, kept between starts)
set -eu
cd "$(dirname "$0")"

for project in stubs/*/*.csproj src/SMSGateway.csproj tests/SMSGateway.Tests.csproj; do
    log=$(xbuild /nologo /v:quiet "$project") || { echo "$log"; exit 1; }
done

# The gateway's host names point at this machine through stubs/hosts.
export LD_PRELOAD="libnss_wrapper.so${LD_PRELOAD:+ $LD_PRELOAD}" NSS_WRAPPER_HOSTS=$PWD/stubs/hosts
cd bin
start_stand_ins() {
    mono TdsServer.exe "$1" & pids=$!
    mono WebServer.exe & pids="$pids $!"
    trap 'kill $pids' EXIT
    for port in 1444 80; do
        for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
    done
}

case "${1:-start}" in
test)
    rm -f test.db
    start_stand_ins test.db
    status=0
    xvfb-run -a nunit-console -nologo -noshadow SMSGateway.Tests.dll || status=$?
    sed -n 's/^<test-results .* total="\([0-9]*\)" errors="\([0-9]*\)" failures="\([0-9]*\)".*/\1 \2 \3/p' TestResult.xml |
        { read -r total errors failures; echo "$((total - errors - failures)) passed, $((errors + failures)) failed"; }
    exit $status ;;
start)
    start_stand_ins Trans.db
    mono SMSGateway.exe ;;
esac
