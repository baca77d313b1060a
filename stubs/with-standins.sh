#!/usr/bin/env bash
# Installs and starts the stand-ins (PGlite with pgvector as the database, model-server.js for LM Studio
# and Ollama), runs the given command with the settings that point at them, then stops them.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
db_port=${GRAPH_DB_PORT:-54329}
model_port=${GRAPH_MODEL_PORT:-12349}

(cd "$here" && npm ci --no-audit --no-fund --loglevel=error)

"$here/node_modules/.bin/pglite-server" -p "$db_port" -e @electric-sql/pglite-pgvector:vector >"$here/pglite.log" 2>&1 &
pids=$!
node "$here/model-server.js" "$model_port" >"$here/model-server.log" 2>&1 &
pids="$pids $!"
trap 'kill $pids 2>/dev/null || true' EXIT

for port in "$db_port" "$model_port"; do
  for _ in $(seq 1 120); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.5
  done
done

export ConnectionStrings__Graph="Host=127.0.0.1;Port=$db_port;Username=postgres;Password=postgres;Database=postgres"
export AI__LMStudio__BaseUrl="http://127.0.0.1:$model_port"
export AI__Ollama__BaseUrl="http://127.0.0.1:$model_port"
"$@"
