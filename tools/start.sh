#!/usr/bin/env bash
# Starts the hub stand-in and the program (under xvfb-run when there is no DISPLAY), with
# settings, cards and hub data of their own under run/ (never the user's).
set -euo pipefail
RUN=$(cd "$(dirname "$0")/.." && pwd)/run HUB_PORT=${HUB_PORT:-5080}
HUB_DATA=$RUN/hub
source "$(dirname "$0")/env.sh"
[ -f "$RUN/Cards/Reader-0/card.p12" ] || bash "$root/stubs/make-card.sh" "$RUN"
mkdir -p "$HUB_DATA/rootcerts" "$HUB_DATA/requests" "$RUN/config/ESigner"
cp "$RUN/ca.pem" "$HUB_DATA/rootcerts/test-root-ca.pem"
[ -f "$HUB_DATA/rootcert-version.txt" ] || echo 2 > "$HUB_DATA/rootcert-version.txt"
[ -f "$HUB_DATA/requests/123456.json" ] || cat > "$HUB_DATA/requests/123456.json" <<JSON
{"Id": 1, "DigitKey": "123456", "Type": "CadesSignature", "RequestType": "Data", "Data": "İmzalanacak örnek metin",
 "TimeStamp": {"Url": "http://127.0.0.1:$HUB_PORT/tsa", "UserId": 1, "Password": ""}}
JSON
settings=$RUN/config/ESigner/settings.json
[ -f "$settings" ] || cat > "$settings" <<JSON
{
  "WebSocketUrl": "http://127.0.0.1:$HUB_PORT/signhub",
  "RootCertVersion": "1",
  "TimeStampUrl": "http://127.0.0.1:$HUB_PORT/tsa",
  "UpdateUrl": "http://127.0.0.1:$HUB_PORT/api/quasano/updates/check"
}
JSON
export ESIGNER_CARDS=$RUN/Cards
app=$root/ESigner/bin/Debug/net48/ESigner.ClientApp.exe
if [ -n "${DISPLAY:-}" ]; then mono "$app"; else xvfb-run -a -s "-screen 0 1280x900x24" mono "$app"; fi
