#!/usr/bin/env bash
# Runs COMMAND... beside the MongoDB stand-in (server.js): installs its packages where they are
# missing, starts it on a free port, exports MONGO_CONNECTION_STRING for it, stops it afterwards
# and exits with the command's status.
set -u
dir=$(cd "$(dirname "$0")" && pwd)
[ -d "$dir/node_modules" ] || (cd "$dir" && npm ci --no-audit --no-fund) || exit 1
portfile=$(mktemp)
node "$dir/server.js" > "$portfile" &
pid=$!
trap 'kill "$pid" 2>/dev/null; rm -f "$portfile"' EXIT
for _ in $(seq 100); do [ -s "$portfile" ] && break; sleep 0.1; done
port=$(head -n 1 "$portfile")
[ -n "$port" ] || { echo "run-with-mongo: the MongoDB stand-in did not start" >&2; exit 1; }
export MONGO_CONNECTION_STRING="mongodb://127.0.0.1:$port"
"$@"
