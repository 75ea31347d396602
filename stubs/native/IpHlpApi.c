/* Stand-in for Windows' IpHlpApi.dll: GetIpNetTable fills the MIB_IPNETTABLE that
 * landeNix.ARPTable reads, from /proc/net/arp. */
#include <arpa/inet.h>
#include <net/if.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef struct {
    uint32_t dwIndex, dwPhysAddrLen;
    uint8_t bPhysAddr[8];
    uint32_t dwAddr, dwType;
} MIB_IPNETROW;

int GetIpNetTable(void *table, int *size, int order)
{
    MIB_IPNETROW rows[256];
    char line[256], ip[64], mac[64], dev[64];
    unsigned int hwtype, flags, m[6];
    uint32_t n = 0;
    FILE *f = fopen("/proc/net/arp", "r");
    (void)order;
    if (!f) return 2; /* ERROR_FILE_NOT_FOUND */
    fgets(line, sizeof line, f);
    while (n < 256 && fgets(line, sizeof line, f)) {
        if (sscanf(line, "%63s %x %x %63s %*s %63s", ip, &hwtype, &flags, mac, dev) != 5) continue;
        if (sscanf(mac, "%x:%x:%x:%x:%x:%x", &m[0], &m[1], &m[2], &m[3], &m[4], &m[5]) != 6) continue;
        MIB_IPNETROW *r = &rows[n++];
        memset(r, 0, sizeof *r);
        r->dwIndex = if_nametoindex(dev);
        r->dwPhysAddrLen = 6;
        for (int i = 0; i < 6; i++) r->bPhysAddr[i] = (uint8_t)m[i];
        r->dwAddr = inet_addr(ip);
        r->dwType = (flags & 4) ? 4 : (flags & 2) ? 3 : 2; /* static, dynamic, invalid */
    }
    fclose(f);
    int needed = (int)(sizeof(uint32_t) + n * sizeof(MIB_IPNETROW));
    if (table == NULL || *size < needed) {
        *size = needed;
        return 122; /* ERROR_INSUFFICIENT_BUFFER */
    }
    memcpy(table, &n, sizeof n);
    memcpy((char *)table + sizeof n, rows, n * sizeof(MIB_IPNETROW));
    *size = needed;
    return 0;
}
