#!/usr/bin/env bash
# Starts MMD AutoPrint on this machine, after a build: the stand-ins (stubs/start.sh; any .sql files given are run on
# the SQL Server stand-in too), then the service under Mono's mono-service, started from the service's own folder.
# EventLog entries are written as files under /tmp/RDW/EventLog, the host's output goes to /tmp/RDW/AutoPrintMMDService.log.
# Stop the service with: kill $(cat /tmp/RDW/AutoPrintMMDService.lock)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bin=$root/001_AutoMMDService/src/norvano_MmdAutoPrint/AutoMMDService/bin/Debug/net48
bash "$root/stubs/start.sh" "$@"
mkdir -p /tmp/RDW/EventLog
MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:/tmp/RDW/EventLog \
    mono "$bin/mono-service.exe" -d:"$bin" -l:/tmp/RDW/AutoPrintMMDService.lock "$bin/AutoPrintMMDService.exe" \
    > /tmp/RDW/AutoPrintMMDService.log 2>&1 &
echo "MMD AutoPrint started (pid $!)"
