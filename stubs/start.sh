#!/bin/bash
# Starts the RX900 Utility with the device stand-ins: the RX900 mux bus on COM1 and the TRL8080
# board on /dev/ttyUSB9, both pseudo-terminals, and the Notepad.exe and wordpad.exe stand-ins on
# the PATH. It needs an X display (here: xvfb-run -a stubs/start.sh). The program runs in
# stubs/run/, which holds the COM1 link and opened.log.
set -e
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")
run="$here/run"
mkdir -p "$run"
gcc -shared -fPIC -O2 -o "$run/ioctl_shim.so" "$here/ioctl_shim.c" -ldl
dotnet build "$root/src/AldaRia/AldaRia.csproj" -nologo -v q
cd "$run"
rm -f COM1
python3 "$here/rx900_bus.py" COM1 &
bus=$!
python3 "$here/trl8080_board.py" /dev/ttyUSB9 &
board=$!
trap 'kill $bus $board; rm -f COM1 /dev/ttyUSB9' EXIT
# Windows lists the present serial ports here; Setup > Com Ports enables its entries from it.
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DEVICEMAP\SERIALCOMM", @"\Device\Serial0", "COM1");'
while [ ! -e COM1 ] || [ ! -e /dev/ttyUSB9 ]; do sleep 0.1; done
LANG=en_US.ISO-8859-1 MONO_IOMAP=all LD_PRELOAD="$run/ioctl_shim.so" PATH="$here/bin:$PATH" \
	mono "$root/src/AldaRia/bin/Debug/net48/AldaRia.exe"
