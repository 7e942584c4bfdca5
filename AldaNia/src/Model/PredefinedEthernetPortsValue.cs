/*
 * Builds and filters lists of IPv4 address strings: GetAllLocalIPv4 reads the addresses on this
 * machine's active interfaces of one type, and RemoveComputerOwnIPAddress drops every listed
 * address, so the first's result can serve as the second's exclusions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace AldaNia.Model
{
    public class PredefinedEthernetPortsValue
    {
        public static List<string> RemoveComputerOwnIPAddress(List<string> inputIPAddresses, List<string> ipAddressesToBeRemoved)
        {
            List<string> outIPAddresses = new List<string>();
            foreach (var ipaddress in inputIPAddresses)
            {
                if (!ipAddressesToBeRemoved.Contains(ipaddress))
                {
                    outIPAddresses.Add(ipaddress);
                }
            }

            return outIPAddresses;
        }

        public static List<string> GetAllLocalIPv4(NetworkInterfaceType type)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.NetworkInterfaceType == type && x.OperationalStatus == OperationalStatus.Up)
                .SelectMany(x => x.GetIPProperties().UnicastAddresses)
                .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(x => x.Address.ToString()).ToList();
        }
    }
}
