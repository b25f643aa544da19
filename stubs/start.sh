#!/bin/bash
# Runs LpuEngine.exe on this machine under Mono against stand-ins (none of this is part of LPU):
# the PatchServer stand-in serves PatchServer/www and SamplePatch.exe on 127.0.0.1, and a stand-in
# Mono registry gives ServerPath and the facts of a Win7 Professional X64 machine.
# Usage: stubs/start.sh [LpuEngine parameters]; exits with LpuEngine's exit code.
# LPU_WORK (default: a new temp folder) holds the served files, the registry, the event log and TMPDIR;
# LPU_PORT (default 8931) is the server's port; MONO_REGISTRY_PATH may point at another registry.
set -u
here=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$here")
work=${LPU_WORK:-$(mktemp -d)}
port=${LPU_PORT:-8931}
lpu=$top/src/bin/Release/net48/LpuEngine.exe
server=$here/PatchServer/bin/Release/net48/PatchServer.exe
sample=$here/SamplePatch/bin/Release/net48/SamplePatch.exe
if [ ! -f "$lpu" ] || [ ! -f "$server" ] || [ ! -f "$sample" ]; then
    dotnet build "$top/EvritraPatchUtility.sln" -c Release -v q -nologo >&2 || exit 1
fi

mkdir -p "$work/www" "$work/tmp" "$work/eventlog"
cp "$here"/PatchServer/www/* "$sample" "$work/www/"

export MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-$work/registry}
# value KEY NAME DATA: sets a string value of HKLM\KEY in Mono's registry files.
value() {
    local file=$MONO_REGISTRY_PATH/LocalMachine/$1/values.xml
    mkdir -p "$(dirname "$file")"
    [ -f "$file" ] || printf '<values>\n</values>\n' > "$file"
    # -z reads the file as one line: a value goes whether it stands on one line or on several, as Mono writes it.
    sed -z -i "s#<value name=\"$2\"[^>]*\(/>\|>[^<]*</value>\)\n\?##; s|</values>|<value name=\"$2\" type=\"string\">$3</value>\n</values>|" "$file"
}
value software/evritra/lpu ServerPath "http://127.0.0.1:$port"
value hardware/description/system/bios SystemProductName "2241W1B"
value hardware/description/system/bios BIOSVersion "6FET92WW"
value "software/microsoft/windows nt/currentversion" CurrentVersion "6.1"
value "software/microsoft/windows nt/currentversion" EditionID "Professional"
value "system/currentcontrolset/control/session manager/environment" PROCESSOR_ARCHITECTURE "AMD64"

export MONO_EVENTLOG_TYPE=local:$work/eventlog
export TMPDIR=$work/tmp
# Lets the Windows paths of LPU (ExecuteFolder is %TEMP%\Evritra\LPU) stay as they are.
export MONO_IOMAP=all

mono "$server" "$work/www" "http://127.0.0.1:$port/" "$here/PatchServer/rsaKeyPrivate.xml" > "$work/server.log" 2>&1 &
server_pid=$!
for i in $(seq 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.2
done

if [ -n "${DISPLAY:-}" ]; then
    mono "$lpu" "$@"
else
    xvfb-run -a mono "$lpu" "$@"
fi
rc=$?
kill "$server_pid" 2>/dev/null
wait "$server_pid" 2>/dev/null
echo "LpuEngine exit code $rc; event log: $work/eventlog; downloads and SamplePatch.log: $TMPDIR/Evritra/LPU" >&2
exit $rc
