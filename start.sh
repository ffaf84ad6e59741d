#!/usr/bin/env bash
# Starts EllaTro here: the SQL Server stand-in on 127.0.0.1 over a SQLite file, the PowerShell
# stand-in on PATH, then the program on the current display.
# usage: bash start.sh [SQLite file, default data/erp.sqlite] [port, default 1433]
set -euo pipefail
cd "$(dirname "$0")"
database="${1:-data/erp.sqlite}"
port="${2:-1433}"
mkdir -p "$(dirname "$database")"
dotnet build EllaTro/EllaTro.csproj -nologo -v q
dotnet build stubs/SqlServerStandIn/SqlServerStandIn.csproj -nologo -v q
mono stubs/SqlServerStandIn/bin/Debug/net48/SqlServerStandIn.exe "$database" "$port" &
standin=$!
trap 'kill $standin 2>/dev/null' EXIT
export PATH="$PWD/stubs/powershell:$PATH" MONO_IOMAP=all
mono EllaTro/bin/Debug/net48/EllaTro.exe
