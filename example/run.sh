#!/usr/bin/env bash
# Builds the library into example/bin and serves the example page at http://127.0.0.1:8080/
# (fastcgi-mono-server4 behind nginx, both in the foreground; Ctrl-C ends both).
set -e
cd "$(dirname "$0")"
dotnet build ../src -o bin
fastcgi-mono-server4 --applications=/:"$PWD" --socket=tcp:127.0.0.1:9000 &
trap 'kill $!' EXIT
nginx -p "$PWD" -c nginx.conf
