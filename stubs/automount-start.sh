#!/usr/bin/env bash
# Starts the auto-mount service (SyriRix) under mono-service after the build, with the Mono registry,
# event log, storage state and mounts in .run/automount (recreated on each start). Stands in for the
# service's installation and for what the GUI would have left in the registry, written here through
# the project's own calls: group MG1's cached credentials and address and one auto-mount policy
# (MG1, Vol1, retention 2) through FenvoLio's API, as the GUI saves them, and the auto-mount root
# (.run/automount/mounts) and the memory-log folder, folders of the run, through NorlaTor's setters.
# The storage system is the stand-in (stubs/HostStandIn) with a copy of sample-state.xml.
#   stubs/automount-start.sh          stubs/automount-start.sh stop
set -euo pipefail
cd "$(dirname "$0")/.."
run="$PWD/.run/automount" bin="$PWD/SyriRix/bin/Debug/net48"
export MONO_IOMAP=all MONO_REGISTRY_PATH="$run/registry" MONO_EVENTLOG_TYPE="local:$run/eventlog" HOST_STANDIN_STATE="$run/state.xml"
if [ -f "$run/service.lock" ]; then
    pid=$(cat "$run/service.lock"); kill "$pid" 2>/dev/null || true
    while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
    rm -f "$run/service.lock"
fi
[ "${1:-}" = stop ] && exit 0
rm -rf "$run" && mkdir -p "$run/eventlog" "$run/registry"
cp stubs/sample-state.xml "$run/state.xml"
# csharp shows errors on stderr only, so any output there stops the script.
csharp -r:"$bin/NorlaTor.dll" -r:"$bin/FenvoLio.dll" 2>&1 >/dev/null <<EOF | (! grep .)
using R = NorlaTor.EVLATRORegistry;
if (!FenvoLio.API.CacheCredentialsReg("127.0.0.2", "MG1", "admin", "admin").Success()) Console.Error.WriteLine("credentials not cached");
if (!FenvoLio.API.SetAutoMountPolicy("MG1", "Vol1", 2, false, null, false)) Console.Error.WriteLine("policy not set");
R.RecoveryMgr_SetAutoMountDirectory("$run/mounts");
R.SetRegistryString(R.m_strStoreVirtualBaseKey_RecoveryManager, R.m_valName_RMMemoryTrackingLogDirectory, "$run");
EOF
mono-service -l:"$run/service.lock" -d:"$run" "$bin/SyriRix.exe"
echo "started; a pass about every 60 s. Mounts: $run/mounts, events: $run/eventlog/Application, storage state: $run/state.xml"
