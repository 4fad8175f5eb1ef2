#!/usr/bin/env bash
# Builds every part (and the stand-ins in stubs/), then runs all tests under Mono with the
# registry and event log kept in folders of this run (.run/test.PID), never the machine's own.
set -euo pipefail
cd "$(dirname "$0")"
make -s -C stubs
dotnet build StorageClient.slnx -nologo -v q
run="$PWD/.run/test.$$"
rm -rf "$run" && mkdir -p "$run/registry" "$run/eventlog"
export MONO_IOMAP=all MONO_REGISTRY_PATH="$run/registry" MONO_EVENTLOG_TYPE="local:$run/eventlog"
export TEST_RUN_DIR="$run" HOST_STANDIN_STATE="$run/state.xml"
mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    Tests/bin/Debug/net48/Tests.dll -parallel none -noshadow "$@"
