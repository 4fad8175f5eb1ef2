#!/usr/bin/env bash
# Starts the online-upgrade service under mono-service after the build, with the Mono
# registry, event log and download folder in .run/olu and its upgrade source on this machine:
# an FTP server on 127.0.0.1 (python3-pyftpdlib) serving stubs/olu-source, or that folder as the
# network share. Stands in for the service's installation and the settings the GUI would write.
#   stubs/olu-start.sh [ftp|share] [download|check]      stubs/olu-start.sh stop
set -euo pipefail
cd "$(dirname "$0")/.."
run="$PWD/.run/olu" src="$PWD/stubs/olu-source" bin="$PWD/RecoveryManagerOnlineUpgradeService/bin/Debug/net48"
export MONO_IOMAP=all MONO_REGISTRY_PATH="$run/registry" MONO_EVENTLOG_TYPE="local:$run/eventlog"
for f in service.lock ftp.pid; do
    if [ -f "$run/$f" ]; then
        pid=$(cat "$run/$f"); kill "$pid" 2>/dev/null || true
        while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
        rm -f "$run/$f"
    fi
done
[ "${1:-}" = stop ] && exit 0
mkdir -p "$run/registry" "$run/eventlog" "$run/downloads"
source=1; [ "${1:-ftp}" = share ] && source=2
state=2; [ "${2:-download}" = check ] && state=1
if [ $source = 1 ]; then
    /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -u olu -P olu -d "$src" >"$run/ftp.log" 2>&1 &
    echo $! >"$run/ftp.pid"
fi
# Settings written through NorlaTor's own setters (csharp shows errors on stderr only, so any
# output there stops the script); a last check time of MinValue makes the first pass check.
csharp -r:"$bin/NorlaTor.dll" 2>&1 >/dev/null <<EOF | (! grep .)
using R = NorlaTor.EVLATRORegistry;
R.SetRegistryString(R.m_strStoreVirtualBaseKey_RecoveryManager, R.m_strRegValName_InstalledVersion, "9.0.0.0");
R.RecoveryMgr_SetOLUState((R.RecoveryManagerOLUTypes)$state); R.RecoveryMgr_SetOLUSource((R.RecoveryManagerOLUSourceType)$source);
R.RecoveryMgr_SetOLUSource_UserFTPSiteDetails("ftp://olu:olu@127.0.0.1:2121"); R.RecoveryMgr_SetOLUSource_NetworkPath("$src");
R.RecoveryMgr_SetOLUDownloadDirectory("$run/downloads"); R.RecoveryMgr_SetOLULastCheckForUpdateTime(System.DateTime.MinValue);
EOF
mono-service -l:"$run/service.lock" -d:"$run" "$bin/RecoveryManagerOnlineUpgradeService.exe"
echo "started; first check in about 30 s. Downloads: $run/downloads, events: $run/eventlog/Application"
