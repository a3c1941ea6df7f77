#!/usr/bin/env bash
# Installs what is missing, builds everything and runs all tests under Mono and Xvfb, against the
# hub stand-in. Prints 'N passed, N failed' last; exits non-zero on any failure.
set -euo pipefail
RUN=$(mktemp -d) HUB_PORT=${HUB_PORT:-5181}
HUB_DATA=$RUN/hub
source "$(dirname "$0")/env.sh"
export ESIGNER_HUB_URL=http://127.0.0.1:$HUB_PORT ESIGNER_HUB_DATA=$HUB_DATA
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
xvfb-run -a -n $((100 + RANDOM % 400)) -e "$RUN/xvfb.log" -s "-screen 0 1280x900x24" mono "$runner" "$root/tests/bin/Debug/net48/ESigner.Tests.dll" \
  -parallel none -noshadow "$@" 2>&1 | tee "$RUN/tests.log"
code=${PIPESTATUS[0]}
set -e
summary=$(grep -E "Total: [0-9]+" "$RUN/tests.log" | tail -1 || true)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit $((code != 0 || failed + errors > 0 || total == 0))
