#!/usr/bin/env bash
# Starts the SQL Server stand-in (on its first start: the schema and the sample installation of
# 002_SybeNix/src/Database, with this machine as the email computer), then the Jot Synchronizer window.
# The data, folders and AmosConnect mailbox live under /tmp/JotApps, as the sample settings say.
set -euo pipefail
cd "$(dirname "$0")/.."
root=/tmp/JotApps
mkdir -p "$HOME/Desktop" $root/Sync/Import $root/Sync/Export $root/Sync/SentOut $root/Sync/Log $root/Apps/Uploads/Feedback $root/Mailbox
dotnet build -v q JotSynchronizer.slnx
dotnet build -v q stubs/SqlServer
scripts=()
if [ ! -f $root/jot.db ]; then
    echo "UPDATE Jot_Synch.dbo.TBL_DTL_SYNC_CONFIGURATION SET VARIABLE_VALUE = '$(hostname)' WHERE VARIABLE = 'EmailPC'" > $root/emailpc.sql
    scripts=(002_SybeNix/src/Database/JotSchema.sql 002_SybeNix/src/Database/JotSample.sql $root/emailpc.sql)
fi
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 $root/jot.db "${scripts[@]}" > $root/sqlserver.log 2>&1 &
server=$!
trap 'kill $server' EXIT
until grep -q listening $root/sqlserver.log; do sleep 0.2; done
export AMOSCONNECT_MAILBOX=$root/Mailbox MONO_IOMAP=all
exe=001_JotSynchronizer/src/Jot_Synchronizer/Jot_Synchronizer/bin/Debug/net48/JotSynchronizer.exe
if [ -n "${DISPLAY:-}" ]; then mono $exe; else xvfb-run -a mono $exe; fi
