#!/usr/bin/env bash
# Runs a command inside a private network namespace of its own (unshare -n, as root), with two
# stand-in boards (stubs/BoardStandIn) on port 7000. Scans broadcast to 255.255.255.255, so every
# run that scans or talks to boards goes through this script and never reaches this machine's network.
#   usage: bash stubs/privnet.sh COMMAND [ARGS...]   (build the solution first)
# Inside, PG_PC_IP is the PC's own address (on an Ethernet card, pgpc) and PG_BOARDS lists the boards
# as IP,SystemID,MAC; every address of PG_SUBNET is local, so a board can move to a new one.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if [ -z "${PG_PRIVNET:-}" ]; then
  exec env PG_PRIVNET=1 unshare -n -- bash "$0" "$@"
fi
export PG_SUBNET=10.77.0.0/24 PG_PC_IP=10.77.0.1
export PG_BOARDS="10.77.0.10,1,02-00-00-00-00-0A 10.77.0.11,2,02-00-00-00-00-0B"
ip link set lo up
ip link add pgpc type veth peer name pgnet
ip addr add "$PG_PC_IP/24" dev pgpc
ip link set pgnet up
ip link set pgpc up
ip route add local "$PG_SUBNET" dev lo
ip route add default dev pgpc
log=$(mktemp)
mono "$here/BoardStandIn/bin/Debug/net48/BoardStandIn.exe" $PG_BOARDS >"$log" 2>&1 &
board=$!
trap 'kill $board 2>/dev/null; rm -f "$log"' EXIT
for _ in $(seq 100); do
  [ "$(grep -c listening "$log")" -ge 2 ] && break
  kill -0 $board 2>/dev/null || { cat "$log"; exit 1; }
  sleep 0.1
done
status=0
"$@" || status=$?
exit $status
