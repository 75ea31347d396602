using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using landeNix;
using Xunit;

namespace alvoLin.Tests
{
    public class LandeNixTests
    {
        [Fact]
        public void TheARPTableHoldsEachEntryOfTheSystemsCache()
        {
            var table = new ARPTable();
            // a refresh replaces what the table held
            table.Refresh();
            string[] lines = File.ReadAllLines("/proc/net/arp").Skip(1).ToArray();
            foreach (string line in lines)
            {
                string[] f = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (f[3] == "00:00:00:00:00:00") continue;
                var entry = table.LookupByIP(IPAddress.Parse(f[0]));
                Assert.Equal(PhysicalAddress.Parse(f[3].Replace(':', '-').ToUpper()), entry.MacAddress);
                Assert.Contains(entry, table.LookupByMac(entry.MacAddress));
                Assert.Equal(lines.Count(l => l.Contains(" " + f[3] + " ")), table.LookupByMac(entry.MacAddress).Count);
            }
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => table.LookupByIP(IPAddress.Parse("127.0.0.9")));
        }
    }
}
