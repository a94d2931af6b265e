#!/bin/bash
# Stand-in start: makes the line with socat (a pty pair: COMn in the working directory, or for USB
# a pty that ASI_USB_PTY names for the WinUSB stand-in), runs the ASi master stand-in on its other
# end, then the program with the stand-in library preloaded, under xvfb-run where there is no
# display, and returns the program's exit code.
# Use: start.sh [PROGRAM.exe] OPTIONS   (the line from -S=COMn / -S=USB or a bare COMn / USB;
# default program ASiFirmwareUpdate.exe; the master writes a firmware update to $ASI_MASTER_DATEI)
hier=$(cd "$(dirname "$0")/.." && pwd)
prog=$hier/ASiFirmwareUpdate/bin/Debug/net48/ASiFirmwareUpdate.exe
case "$1" in *.exe) prog=$1; shift;; esac
for a in "$@"; do
    case "${a^^}" in -S=COM*|-S=USB) line=${a:3};; COM*|USB) line=$a;; esac
done
line=${line^^}
export LD_PRELOAD=$hier/stubs/bin/libasistub.so
tmp=$(mktemp -d)
if [ -n "$line" ]; then
    if [ "$line" = USB ]; then export ASI_USB_PTY=$tmp/usb; dev=$ASI_USB_PTY; else dev=$PWD/$line; fi
    socat pty,raw,echo=0,link="$dev" pty,raw,echo=0,link="$tmp/master" & socat_pid=$!
    while [ ! -e "$tmp/master" ]; do sleep 0.1; done
    mono "$hier/stubs/ASiMaster/bin/Debug/net48/ASiMaster.exe" "$tmp/master" \
        "$hier/stubs/ASiMaster/abbild.txt" "${ASI_MASTER_DATEI:-MASTER.BIN}" & master_pid=$!
fi
[ -n "$DISPLAY" ] || x=(xvfb-run -a)
"${x[@]}" mono "$prog" "$@"
rc=$?
kill $master_pid $socat_pid 2>/dev/null
wait 2>/dev/null
rm -rf "$tmp"
exit $rc
