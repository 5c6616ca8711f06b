#!/usr/bin/env bash
# Starts the backend stand-in and a scene: ./start.sh beard|lookalike|wobble [--admin]
# The backend listens on 127.0.0.1:${APP_PORT:-5080} with its data in ${SERVER_DATA_DIR:-server-data}; the app keeps
# its data in ${APP_DATA_DIR:-data}. Commands are read from standard input; the backend ends with the scene.
set -euo pipefail
cd "$(dirname "$0")"
port=${APP_PORT:-5080}
dotnet build example -v q -nologo >/dev/null
dotnet build stubs/server -v q -nologo >/dev/null
dotnet stubs/server/bin/Debug/net10.0/Server.dll --port "$port" --data "${SERVER_DATA_DIR:-server-data}" >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 100); do
	curl -s -o /dev/null "http://127.0.0.1:$port/" && break
	sleep 0.1
done
APP_SERVER_URL="http://127.0.0.1:$port" APP_DATA_DIR="${APP_DATA_DIR:-data}" dotnet example/bin/Debug/net10.0/Example.dll "$@"
