#!/usr/bin/env bash
# Ends what start.sh started, by the PIDs it wrote to .run/.
cd "$(dirname "$0")"
for f in .run/*.pid; do
    [ -f "$f" ] || continue
    kill "$(cat "$f")" 2>/dev/null
    rm -f "$f"
done
exit 0
