#!/usr/bin/env bash
# Installs the Azure blob storage emulator (azurite, from npm) into a local folder if missing and
# starts its blob service on 127.0.0.1:10000 with a throw-away data folder, then waits for the port.
set -euo pipefail
AZURITE_HOME="${AZURITE_HOME:-$HOME/.azurite}"
AZURITE_VERSION="3.35.0"
BLOB="$AZURITE_HOME/node_modules/.bin/azurite-blob"
if (echo > /dev/tcp/127.0.0.1/10000) 2>/dev/null; then
  echo "azurite: 127.0.0.1:10000 already answers"
  exit 0
fi
if [ ! -x "$BLOB" ] || ! grep -q "\"version\": \"$AZURITE_VERSION\"" "$AZURITE_HOME/node_modules/azurite/package.json" 2>/dev/null; then
  npm install --prefix "$AZURITE_HOME" --no-audit --no-fund "azurite@$AZURITE_VERSION"
fi
DATA="$(mktemp -d)"
nohup "$BLOB" --blobHost 127.0.0.1 --blobPort 10000 --location "$DATA" --loose --skipApiVersionCheck \
  > "$DATA/azurite.log" 2>&1 &
echo "$!" > "$AZURITE_HOME/azurite.pid"
for _ in $(seq 1 60); do
  if (echo > /dev/tcp/127.0.0.1/10000) 2>/dev/null; then
    echo "azurite: blob service on 127.0.0.1:10000 (pid $(cat "$AZURITE_HOME/azurite.pid"), data $DATA)"
    exit 0
  fi
  sleep 1
done
echo "azurite did not start; see $DATA/azurite.log" >&2
exit 1
