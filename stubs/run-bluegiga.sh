#!/usr/bin/env bash
# Runs BlueGigaDotNet against stubs/BlueGigaStandIn, which stands in for a BlueGiga BLE module and a phone,
# over a socat serial pair (/dev/ttyUSB90 program side, /dev/ttyUSB91 module side), in tmux session "bluegiga":
#   window "emu", top pane: the program (keys a advertise, d disconnect + advertise, r reset, q quit)
#   window "emu", bottom pane: the stand-in (connect | read <handle> [offset] | write <handle> <hex> | disconnect)
#   window "socat": the serial pair.  Stop everything: tmux kill-session -t bluegiga
# Needs root (unshare/mount hide /sys/class so .NET's SerialPort.GetPortNames lists /dev/ttyUSB*), socat and tmux.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$PWD
SESSION=bluegiga
PROGRAM=$ROOT/001_BlueGigaDotNet/src/BlueGigaDotNet/bin/Debug/net10.0/BlueGigaDotNet.dll
STANDIN=$ROOT/stubs/BlueGigaStandIn/bin/Debug/net10.0/BlueGigaStandIn.dll

dotnet build -nologo -v q 001_BlueGigaDotNet/src/BlueGigaDotNet -f net10.0
dotnet build -nologo -v q stubs/BlueGigaStandIn

tmux kill-session -t "$SESSION" 2>/dev/null || true
tmux new-session -d -x 160 -y 60 -s "$SESSION" -n socat \
    "socat pty,raw,echo=0,link=/dev/ttyUSB90 pty,raw,echo=0,link=/dev/ttyUSB91"
for _ in $(seq 50); do [ -e /dev/ttyUSB91 ] && break; sleep 0.1; done

tmux new-window -t "$SESSION" -n emu "dotnet '$STANDIN' /dev/ttyUSB91; read -p 'stand-in ended, enter to close'"
sleep 2 # the stand-in must listen before the program asks for the module's address
tmux split-window -b -t "$SESSION:emu" \
    "unshare -m sh -c 'mount -t tmpfs none /sys/class && exec dotnet \"$PROGRAM\" /dev/ttyUSB90'; read -p 'program ended, enter to close'"

if [ -t 0 ] && [ -z "${TMUX:-}" ]; then
    exec tmux attach -t "$SESSION:emu"
fi
echo "started: tmux attach -t $SESSION"
