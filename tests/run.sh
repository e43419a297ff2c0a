#!/usr/bin/env bash
# Builds the add-in, the stand-ins and the tests, makes and trusts the service's certificate and
# registers the browser stand-in as the start command does, then runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Norroro.slnx -nologo -v q
bash stubs/start.sh --server-only >/dev/null
bash stubs/start.sh --stop
xvfb-run -a dotnet test tests/CyviFen.Tests.csproj --no-build
