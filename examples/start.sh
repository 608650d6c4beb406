#!/usr/bin/env bash
# Starts the game: the game-server stand-in on 127.0.0.1 when none is running, then the start example.
# Usage: examples/start.sh <username> [data folder]
set -e
cd "$(dirname "$0")/.."
port=${GAMESERVER_PORT:-5080}
export GAME_SERVER_ADDRESS=http://127.0.0.1:$port PINKERTON_LOGGING_ADDRESS=http://127.0.0.1:$port
dotnet build examples/Start -v q -nologo > /dev/null
dotnet build stubs/GameServer -v q -nologo > /dev/null
if ! (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; then
    nohup dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port "$port" > "${TMPDIR:-/tmp}/game-server.log" 2>&1 &
    for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
fi
dotnet examples/Start/bin/Debug/net10.0/Start.dll "${1:-Player}" "${2:-${TMPDIR:-/tmp}/game-data}"
