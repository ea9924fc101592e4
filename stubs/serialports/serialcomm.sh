#!/bin/sh
# Stand-in for the registry key HKEY_LOCAL_MACHINE\HARDWARE\DEVICEMAP\SERIALCOMM that
# SerialPorts (001) reads: writes this machine's serial ports (/dev/ttyS*, ttyUSB*, ttyACM*,
# ttyAMA*) and the devices given as arguments (e.g. a socat pty) into Mono's registry store,
# $MONO_REGISTRY_PATH or /etc/mono/registry. Each value's name and data is the device path.
# Usage: serialcomm.sh [DEVICE...]
dir="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/hardware/devicemap/serialcomm"
mkdir -p "$dir" || exit 1
{
    echo "<values>"
    for port in /dev/ttyS* /dev/ttyUSB* /dev/ttyACM* /dev/ttyAMA* "$@"; do
        [ -e "$port" ] && printf '<value name="%s"\ntype="string">%s</value>\n' "$port" "$port"
    done
    echo "</values>"
} > "$dir/values.xml"
