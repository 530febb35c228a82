#!/usr/bin/env bash
# Starts the stand-in hosts (stubs/StandInHosts) on 127.0.0.1:5080 and the client API on 127.0.0.1:5000
# with the stand-in settings (001_Controllers/appsettings.StandIn.json). Ctrl+C stops both.
set -e
cd "$(dirname "$0")/.."
dotnet build PelteRia.sln
dotnet run --no-build --project stubs/StandInHosts -- --urls http://127.0.0.1:5080 --RecaptchaSecret stand-in-secret &
trap 'kill $!' EXIT
cd 001_Controllers
ASPNETCORE_ENVIRONMENT=StandIn dotnet run --no-build --no-launch-profile

