#!/bin/sh
# Builds the plug-in, the stand-ins and the tests, then runs the tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build tests/TELVATIX.Tests.csproj -nologo -v q
xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/TELVATIX.Tests.dll -noshadow -parallel none "$@"
