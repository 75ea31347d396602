#!/bin/bash
# Sets this machine up as the service's host: the Debian packages, the registry's Run key
# (Windows always has it), dbus and an avahi-daemon that publishes on loopback only.
set -e
pkgs="mono-complete xvfb xauth dbus avahi-daemon avahi-utils iproute2"
if ! dpkg -s $pkgs >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $pkgs >/dev/null
fi
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
mkdir -p /run/dbus
if ! pgrep -x dbus-daemon >/dev/null; then
    rm -f /run/dbus/pid
    dbus-daemon --system --fork
fi
ip link set lo multicast on
if ! pgrep -x avahi-daemon >/dev/null; then
    printf '[server]\nallow-interfaces=lo\nuse-ipv6=no\n' > /tmp/avahi-loopback.conf
    rm -f /run/avahi-daemon/pid
    avahi-daemon -D --no-rlimits -f /tmp/avahi-loopback.conf
fi
