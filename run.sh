#!/usr/bin/env bash
# ./run.sh serve : builds the proxy, starts the REST stand-in, fastcgi-mono-server4 and nginx, and
#                  serves http://127.0.0.1:8080/Proxy1.asmx until stopped (Ctrl-C).
# ./run.sh test  : builds everything, starts the same service, runs all tests, stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
PROXY=$ROOT/002_TFaceAuthProxy
pids=()

stop() {
    for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
    wait 2>/dev/null || true
}

start() {
    mkdir -p "$PROXY/logs"
    trap stop EXIT
    trap 'exit 130' INT TERM
    python3 stubs/face_server.py 5080 >"$PROXY/logs/stub.out" 2>&1 & pids+=($!)
    (cd "$PROXY" && exec fastcgi-mono-server4 /applications=/:"$PROXY" /socket=tcp:127.0.0.1:9000) \
        >"$PROXY/logs/fastcgi.out" 2>&1 & pids+=($!)
    nginx -p "$PROXY/" -c nginx.conf -e logs/nginx-error.log & pids+=($!)
    for _ in $(seq 90); do
        if curl -sf -o /dev/null http://127.0.0.1:8080/Proxy1.asmx; then return; fi
        sleep 1
    done
    echo "the proxy did not answer at http://127.0.0.1:8080/Proxy1.asmx" >&2
    exit 1
}

case "${1:-}" in
    serve)
        dotnet build "$PROXY/TFaceAuthProxy.csproj" -nologo -v q
        start
        echo "Serving http://127.0.0.1:8080/Proxy1.asmx (Ctrl-C stops)"
        wait
        ;;
    test)
        for project in 002_TFaceAuthProxy/TFaceAuthProxy.csproj 001_Logger/example/Example.csproj tests/Tests.csproj; do
            dotnet build "$project" -nologo -v q
        done
        start
        packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
        mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Tests.dll
        ;;
    *)
        echo "usage: ./run.sh serve|test" >&2
        exit 2
        ;;
esac
