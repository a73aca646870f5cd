#!/usr/bin/env bash
# Builds and runs the tests against the started back end, then stops what start.sh started.
cd "$(dirname "$0")"
# Fresh databases, so that every run starts from the same data.
rm -f src/App_Data/AppUser.db .run/erp.db
./start.sh || { ./stop.sh; exit 1; }
dotnet test tests/AppWebService.Tests.csproj -nologo
status=$?
./stop.sh
exit $status
