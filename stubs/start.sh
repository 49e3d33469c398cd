#!/usr/bin/env bash
# Starts the stand-ins on this machine, after a build: SQL Server on 127.0.0.1:1433 with both schemas, the sample
# reports and any further scripts given, the ER report engine on ports 9020 and 9021, and the DwGenerateReportService
# web service at the URL of MMDSettings.ini; lays out /tmp/RDW as RDWDesktopSettings.xml expects it.
# Stop them with: kill $(cat /tmp/RDW/standins.pid)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p /tmp/RDW/ReportFiles /tmp/RDW/Desktop /tmp/RDW/WebReports
cp "$root/stubs/RDW_Desktop/bin/Debug/net48/RDW_Desktop.exe" /tmp/RDW/Desktop/
mono "$root/stubs/SqlServer/bin/Debug/net48/SqlServer.exe" --port 1433 "$root/001_AutoMMDService/MMDSchema.sql" \
    "$root/002_DwMetaDataClassLibrary/DwSchema.sql" "$root/002_DwMetaDataClassLibrary/example/SampleReports.sql" "$@" \
    > /tmp/RDW/SqlServer.log 2>&1 &
echo $! > /tmp/RDW/standins.pid
mono "$root/stubs/ReportServer/bin/Debug/net48/ReportServer.exe" --er-port 9020 --er-port 9021 \
    --web http://localhost:8091/reimsweb/Infrastructure/InfrastructureServices/DwGenerateReportService.asmx /tmp/RDW/WebReports \
    > /tmp/RDW/ReportServer.log 2>&1 &
echo $! >> /tmp/RDW/standins.pid
for i in $(seq 60); do
    if grep -q listening /tmp/RDW/SqlServer.log && grep -q DwGenerateReportService /tmp/RDW/ReportServer.log; then
        cat /tmp/RDW/SqlServer.log /tmp/RDW/ReportServer.log
        exit 0
    fi
    sleep 0.5
done
echo "the stand-ins did not start: see /tmp/RDW/*.log" >&2
exit 1
