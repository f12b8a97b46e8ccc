#!/usr/bin/env bash
# Starts the stand-ins that Simplicity2 talks to, runs the command given (by default Simplicity2
# itself) in $SIMPLICITY_RUN, where the serial ports are, and stops them again:
#   prosody, the Jabber server (stubs/prosody), with accounts pc1 (the program), trans1 (a
#     transporter granting security level 1), trans2 (one granting none) and trans3 (for the
#     tests to start), password "secret";
#   stubs/SimplicityDevice as the units on line COM1 (a socat pty) and as trans1 and trans2;
#   stubs/ptyline.c, preloaded so that Mono's SerialPort opens the pty;
#   the printer: Debian's CUPS (cupsd, started when none runs) with its PDF printer as the default
#     queue "PDF", so that Print writes a PDF under ~/PDF.
# Each stand-in gets its own copy of stubs/units.xml in $SIMPLICITY_RUN.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
export SIMPLICITY_RUN=${SIMPLICITY_RUN:-/tmp/simplicity2}
export SIMPLICITY_DEVICE=$top/stubs/SimplicityDevice/bin/Debug/net48/SimplicityDevice.exe
export SIMPLICITY_EXE=$top/src/Simplicity2/bin/Debug/net48/Simplicity2.exe
pkill -f "$SIMPLICITY_RUN" || true
# What this script left there last time goes; a user's files there stay.
rm -rf "$SIMPLICITY_RUN"/{prosody,certs,prosody.pid,prosody.log,ptyline.so,COM1,serial.xml,trans?.xml}
mkdir -p "$SIMPLICITY_RUN/prosody" "$SIMPLICITY_RUN/certs"
dotnet build "$top/stubs/SimplicityDevice" >/dev/null
dotnet build "$top/src/Simplicity2" >/dev/null
gcc -shared -fPIC -O2 -o "$SIMPLICITY_RUN/ptyline.so" "$top/stubs/ptyline.c" -ldl
grep -q ' chat.example' /etc/hosts || echo '127.0.0.1 chat.example' >> /etc/hosts
# The Run key that Windows always has, in Mono's registry.
mkdir -p /etc/mono/registry/LocalMachine/software/microsoft/windows/currentversion/run
cfg=$top/stubs/prosody/prosody.cfg.lua
for user in pc1 trans1 trans2 trans3; do
    prosodyctl --config "$cfg" register $user chat.example secret 2>/dev/null
done
prosody -F --config "$cfg" &
pids=$!
trap 'kill $pids 2>/dev/null; pkill -f "$SIMPLICITY_RUN" || true' EXIT
if ! pgrep -x cupsd >/dev/null; then
    cupsd -f &
    pids="$pids $!"
    for i in $(seq 50); do lpstat -r | grep -qx 'scheduler is running' && break; sleep 0.2; done
fi
lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/5222) 2>/dev/null && break; sleep 0.2; done
cd "$SIMPLICITY_RUN"
for name in serial trans1 trans2 trans3; do cp "$top/stubs/units.xml" $name.xml; done
socat pty,raw,echo=0,link=COM1 EXEC:"mono $SIMPLICITY_DEVICE $SIMPLICITY_RUN/serial.xml" &
pids="$pids $!"
mono "$SIMPLICITY_DEVICE" "$SIMPLICITY_RUN/trans1.xml" trans1 secret pc1 1 &
pids="$pids $!"
mono "$SIMPLICITY_DEVICE" "$SIMPLICITY_RUN/trans2.xml" trans2 secret pc1 0 &
pids="$pids $!"
for i in $(seq 50); do [ -e COM1 ] && break; sleep 0.2; done
[ $# -gt 0 ] || set -- mono "$SIMPLICITY_EXE"
LD_PRELOAD=$SIMPLICITY_RUN/ptyline.so "$@"
