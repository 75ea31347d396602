#!/bin/bash
# Starts the built service in the foreground under Xvfb with mono-service; stop it with
#   kill $(cat /tmp/alvoLinService.lock)
# The stand-ins for Windows Firewall, and this machine for the WOL broadcast and the primary-IP
# probe (its first own address: the UDP client only picks a route, nothing is sent), are named in
# alvoLinService.local.config beside the exe.
set -e
own=$(hostname -I | awk '{print $1}')
cd "$(dirname "$0")/../alvoLinService/bin/${CONFIGURATION:-Debug}/net48"
cat > alvoLinService.local.config <<CONFIG
<appSettings>
  <add key="firewallManagerType" value="NetFw.FirewallManager, NetFw" />
  <add key="firewallAuthorizedApplicationType" value="NetFw.AuthorizedApplication, NetFw" />
  <add key="wolBroadcastAddress" value="127.0.0.1" />
  <add key="primaryIPProbeAddress" value="${own:-127.0.0.1}" />
</appSettings>
CONFIG
rm -f /tmp/alvoLinService.lock
exec xvfb-run -a mono-service --debug -l:/tmp/alvoLinService.lock alvoLinService.exe
