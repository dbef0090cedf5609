/*
 * Tests address discovery from several sides. ArpSender's list and callback count are checked
 * against an expected set built from this machine's Ethernet interfaces and the kernel ARP table.
 * The other tests cover MacAddress parsing and vendor lookup, AddressInfo equality between its
 * byte and text constructors, and IPAddressEx arithmetic and comparisons. Tests that build
 * MacAddress or AddressInfo values first call TestHost.UseOuiStandIn, so vendor lookups go through
 * the proxy that TestHost sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace Network.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void ArpSenderListsOwnAddressesAndCompleteNeighboursOnce()
        {
            TestHost.UseOuiStandIn();
            // Holds AddressInfo.ToString() keys, so a neighbour reached through two interfaces is
            // counted once; the count comparisons below depend on this.
            var expected = new HashSet<string>();
            // Skip(1) drops the header row; the fields are IP address, HW type, flags and HW
            // address. The flags column is hex, so "0x2" parses to 2 and the row is kept, while
            // "0x0" is dropped.
            string[][] neighbours = File.ReadAllLines("/proc/net/arp").Skip(1)
                .Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => (Convert.ToInt32(fields[2], 16) & 0x2) != 0)
                .ToArray();
            foreach (var own in TestHost.EthernetAddresses())
            {
                var ip = new IPAddressEx(own.Address.Address);
                var network = ip & new IPAddressEx(own.Address.IPv4Mask);
                var broadcast = ip | ~new IPAddressEx(own.Address.IPv4Mask);
                // Own entries are keyed from raw MAC bytes and an IPAddressEx, the same shape
                // TestHost.OwnAddress builds.
                expected.Add(new AddressInfo(own.Interface.GetPhysicalAddress().GetAddressBytes(), ip, "").ToString());
                foreach (string[] fields in neighbours)
                {
                    var neighbour = new IPAddressEx(fields[0]);
                    if (neighbour >= network && neighbour < broadcast)
                    {
                        // Neighbour keys come from the HW address and IP text columns through the
                        // string constructor.
                        expected.Add(new AddressInfo(fields[3], fields[0], "").ToString());
                    }
                }
            }

            int calls = 0;
            // The callback may run off the test thread, so the count uses Interlocked here and
            // Volatile.Read while waiting.
            var arpSender = new ArpSender(() => Interlocked.Increment(ref calls));
            arpSender.Start();
            try
            {
                // The result is ignored; if the count falls short, the asserts below fail instead.
                TestHost.WaitFor(() => Volatile.Read(ref calls) >= expected.Count, 10);
                // Gives late or repeated callbacks time to arrive, so extra notifications show up
                // in the comparison on the next lines.
                Thread.Sleep(1000);
                List<string> listed = arpSender.AddressInfoList.Select(info => info.ToString()).ToList();
                // Sorting makes discovery order irrelevant, but the lists must match exactly, with
                // no extra or repeated keys.
                Assert.Equal(expected.OrderBy(key => key), listed.OrderBy(key => key));
                // Exactly one callback is expected for each listed entry.
                Assert.Equal(listed.Count, calls);
            }
            finally
            {
                arpSender.Stop();
            }

            var withoutCallBack = new ArpSender();
            withoutCallBack.Start();
            try
            {
                // Without a callback, the only check is that at least the expected number of
                // entries appears within 10 s.
                Assert.True(TestHost.WaitFor(() => withoutCallBack.AddressInfoList.Count >= expected.Count, 10));
            }
            finally
            {
                withoutCallBack.Stop();
            }
        }

        [Fact]
        public void MacAddressGetsRegisteredVendorThroughOuiSearch()
        {
            TestHost.UseOuiStandIn();
            // The text before "(hex)" on the first matching line is the prefix, and the text after
            // it is the vendor name that VendorName must return.
            string[] registered = File.ReadLines("/usr/share/ieee-data/oui.txt")
                .Where(line => line.Contains("(hex)"))
                .Select(line => line.Split(new[] { "(hex)" }, StringSplitOptions.None))
                .First();
            string oui = registered[0].Trim();

            // Appending three bytes to the prefix makes a full six-byte address whose first three
            // bytes are that prefix.
            Assert.Equal(registered[1].Trim(), new MacAddress(oui + "-12-34-56").VendorName);
            Assert.Equal(oui, new MacAddress(oui + "-12-34-56").VendorId);
            // The 02-FC-00 prefix is expected to have no registered vendor, so VendorName is null.
            Assert.Null(new MacAddress("02-FC-00-00-00-01").VendorName);
            // 見つからなかったベンダーも覚えておくので、2台目は検索せずに覚えたものを取る
            MacAddress sameVendor = new MacAddress("02-FC-00-00-00-02");
            // VendorId is still returned for a prefix without a vendor.
            Assert.Equal("02-FC-00", sameVendor.VendorId);
            Assert.Null(sameVendor.VendorName);
        }

        [Fact]
        public void AddressInfoKeyFromArpEqualsKeyFromGridText()
        {
            TestHost.UseOuiStandIn();
            var fromArp = new AddressInfo(new byte[] { 0x02, 0xFC, 0x00, 0x00, 0x00, 0x0A }, new IPAddressEx("192.0.2.10"), "");
            // Rebuilt from text, as a grid row would hold it; keys, equality and hash codes must
            // all match the byte-built value.
            var fromGrid = new AddressInfo(fromArp.MacAddress.ToString(), fromArp.IPAddress.ToString(), "");

            Assert.Equal(fromArp.ToString(), fromGrid.ToString());
            Assert.Equal(fromArp, fromGrid);
            Assert.Equal(fromArp.GetHashCode(), fromGrid.GetHashCode());
            // Changing only the IP, or only the MAC on the next line, breaks equality, so both
            // parts take part in it.
            Assert.NotEqual(fromArp, new AddressInfo(fromArp.MacAddress.ToString(), "192.0.2.11", ""));
            Assert.NotEqual(fromArp, new AddressInfo("02-FC-00-00-00-0B", "192.0.2.10", ""));
        }

        [Fact]
        public void IPAddressExWalksSubnetFromNetworkToBroadcast()
        {
            var ip = new IPAddressEx("10.1.2.6");
            var mask = new IPAddressEx("255.255.255.252");
            var network = ip & mask;
            var broadcast = ip | ~mask;
            Assert.Equal("10.1.2.4", network.ToString());
            Assert.Equal("10.1.2.7", broadcast.ToString());

            var walked = new List<string>();
            // The loop stops before broadcast, and ++ advances one address at a time.
            for (IPAddressEx address = network; address < broadcast; address++)
            {
                walked.Add(address.ToString());
            }
            Assert.Equal(new[] { "10.1.2.4", "10.1.2.5", "10.1.2.6" }, walked);

            Assert.True(broadcast > network && broadcast >= network && network <= broadcast);
            Assert.True(ip == new IPAddressEx("10.1.2.6") && ip != broadcast);
            Assert.Equal("10.1.3.0", (new IPAddressEx("10.1.2.255") + 1).ToString());
            // The octets 10, 1, 2, 6 map to 0x0A, 0x01, 0x02, 0x06 from the lowest byte up.
            Assert.Equal(0x0602010Au, ip.ToUInt32());

            var ipv6 = new IPAddressEx("a01:206::");
            Assert.False(ipv6 == ip);
            Assert.True(ip != ipv6);
        }

        [Fact]
        public void MacAddressParsesTextWithAnySeparator()
        {
            TestHost.UseOuiStandIn();
            byte[] expected = { 0x02, 0xAB, 0xCD, 0x01, 0x02, 0x03 };
            Assert.Equal(expected, new MacAddress("02-AB-CD-01-02-03").AddressBytes);
            Assert.Equal(expected, new MacAddress("02:ab:cd:01:02:03").AddressBytes);
            // Dashes, colons, lower case and no separators all give the same bytes, and ToString
            // writes upper-case, dash-separated text.
            Assert.Equal(expected, new MacAddress("02abcd010203").AddressBytes);
            Assert.Equal("02-AB-CD-01-02-03", new MacAddress("02abcd010203").ToString());
            Assert.Throws<FormatException>(() => new MacAddress("no address here"));
        }
    }
}
