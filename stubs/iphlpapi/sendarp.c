/*
 * Stand-in for Windows' iphlpapi.dll SendARP, built as libiphlpapi.so.
 * It sends no packet: it looks destIp up among the complete entries (flag 0x2) of this
 * machine's neighbour table /proc/net/arp, so discovery lists the machines that table knows.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <arpa/inet.h>

#define ATF_COM 0x2
#define ERROR_BAD_NET_NAME 67

/* destIp and srcIp are IPv4 addresses in network byte order; srcIp is not needed here. */
int SendARP(uint32_t destIp, uint32_t srcIp, unsigned char *mac, uint32_t *len)
{
	char line[512], ip[64], hw[64], mask[64], dev[64];
	unsigned int type, flags, b[6];
	struct in_addr addr;
	int found = 0, i;
	FILE *arp = fopen("/proc/net/arp", "r");

	(void)srcIp;
	if (arp == NULL)
		return ERROR_BAD_NET_NAME;
	/* The first line is the column header. */
	if (fgets(line, sizeof line, arp) == NULL) {
		fclose(arp);
		return ERROR_BAD_NET_NAME;
	}
	while (!found && fgets(line, sizeof line, arp) != NULL) {
		if (sscanf(line, "%63s 0x%x 0x%x %63s %63s %63s", ip, &type, &flags, hw, mask, dev) != 6)
			continue;
		if (inet_pton(AF_INET, ip, &addr) != 1 || addr.s_addr != destIp || !(flags & ATF_COM))
			continue;
		if (sscanf(hw, "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != 6)
			continue;
		for (i = 0; i < 6; i++)
			mac[i] = (unsigned char)b[i];
		*len = 6;
		found = 1;
	}
	fclose(arp);
	return found ? 0 : ERROR_BAD_NET_NAME;
}
