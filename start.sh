#!/usr/bin/env bash
# Starts the app as Android would (stubs/Launcher), against the backend stand-in on 127.0.0.1:5080.
# End the input (Ctrl-D) to put the app to sleep and stop; the backend stops with it.
set -e
cd "$(dirname "$0")"
dotnet build EvleDor.sln -v q
dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll --urls http://127.0.0.1:5080 >/dev/null &
trap 'kill $!' EXIT
sleep 3
EVLEDOR_BACKEND_URL=http://127.0.0.1:5080/ dotnet stubs/Launcher/bin/Debug/net10.0/Launcher.dll
