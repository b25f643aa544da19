#!/bin/bash
# Builds LPU, its stand-ins and its tests (Release), and runs the tests under Mono and Xvfb with a fresh
# temp registry, home, temp folder and event log. Installs Mono, Xvfb, libgdiplus and gcc when missing.
set -eu
cd "$(dirname "$0")"

missing=
command -v mono >/dev/null || missing="$missing mono-complete"
command -v xvfb-run >/dev/null || missing="$missing xvfb xauth"
command -v xauth >/dev/null || missing="$missing xauth"
[ -e /usr/lib/libgdiplus.so ] || [ -n "$(ls /usr/lib/*/libgdiplus.so* 2>/dev/null)" ] || missing="$missing libgdiplus"
command -v gcc >/dev/null || missing="$missing gcc"
if [ -n "$missing" ]; then
    apt-get update
    apt-get install -y --no-install-recommends $missing
fi

dotnet build EvritraPatchUtility.sln -c Release -nologo -v q
# The runner is copied beside the tests and runs them in its own AppDomain (-noappdomain): Mono's WinForms does
# not start in a second AppDomain, and LPU looks for its schemas and key in the AppDomain's base directory.
out=tests/LpuEngine.Tests/bin/Release/net48
cp "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"xunit.runner.console/2.9.3/tools/net48/* "$out/"

run=$(mktemp -d)
trap 'rm -rf "$run"' EXIT
mkdir -p "$run/registry" "$run/home" "$run/tmp" "$run/eventlog"
MONO_REGISTRY_PATH=$run/registry HOME=$run/home TMPDIR=$run/tmp MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$run/eventlog \
    xvfb-run -a mono "$out/xunit.console.exe" "$out/LpuEngine.Tests.dll" -noappdomain -parallel none -xml "$run/results.xml" "$@" || rc=$?
sed -n 's/.*<assembly .* passed="\([0-9]*\)" failed="\([0-9]*\)".*/\1 passed, \2 failed/p' "$run/results.xml"
exit ${rc:-0}
