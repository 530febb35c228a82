#!/usr/bin/env bash
# Starts the stand-in hosts (stubs/StandInHosts) on 127.0.0.1:5080 and the client API on 127.0.0.1:5000
# with the stand-in settings (src/PelteRia.ClientApi/appsettings.StandIn.json). Ctrl+C stops both.
set -e
cd "$(dirname "$0")/.."
dotnet build PelteRia.sln
dotnet stubs/StandInHosts/bin/Debug/net10.0/StandInHosts.dll --urls http://127.0.0.1:5080 --RecaptchaSecret stand-in-secret --ArvanApiKey stand-in-arvan-key \
    --ArvanVideos stubs/StandInHosts/arvan-videos.json --FetchKey stand-in-fetch-key --DownloadFolder src/PelteRia.ClientApi/wwwroot &
trap 'kill $!' EXIT
# The API runs from here, not from src/PelteRia.ClientApi: the files it writes relative to its working directory (the
# database, the sitemaps' e:\sitemap outside Production) stay out of the project folder that dotnet build reads.
ASPNETCORE_ENVIRONMENT=StandIn dotnet src/PelteRia.ClientApi/bin/Debug/net10.0/PelteRia.ClientApi.dll --contentRoot "$PWD/src/PelteRia.ClientApi"
