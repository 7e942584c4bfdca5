/*
 * Finds the host's Ethernet IPv4 address and derives a two-address range from it, and offers
 * static helpers that change an adapter's address through WMI or netsh. Execute fills IPStart,
 * IPEnd and SubNetMask for consumers such as the DHCP server wrapper. EthernetInf reports the
 * current address and adapter name and whether the address looks link-local. SetIP and
 * SetIPWithCmd apply a new static address. The static helpers share no state with the instance
 * properties.
 */
using AldaNia.SeriLog;
using System;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace AldaNia.Model
{
    public class DHCPIpAddress : IDHCPIpAddress
    {
        private readonly IDWLogger _logger;

        public string IPStart { get; set; }
        public string IPEnd { get; set; }
        public string SubNetMask { get; set; }
        
        public DHCPIpAddress(IDWLogger logger)
        {
            _logger = logger;
        }
        public void SetStaticIP()
        {
        }


        public void Execute()
        {
            // Cleared first, so an adapter that was unplugged or lost its address since the last
            // call leaves no stale address behind.
            IPStart = string.Empty;
            IPEnd = string.Empty;
            // Every up Ethernet adapter is visited and each IPv4 address overwrites the previous
            // one, so the last one found wins, together with its mask.
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                _logger.LogInfo($"{n.Description}, {n.Name}, {n.OperationalStatus}");
                if ((n.NetworkInterfaceType == NetworkInterfaceType.Ethernet && n.OperationalStatus == OperationalStatus.Up))
                {
                    foreach (UnicastIPAddressInformation ip in n.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            IPStart = ip.Address.ToString();
                            SubNetMask = ip.IPv4Mask.ToString();
                        }
                    }
                }
            }

            // SubNetMask stays unchanged when no address is found.
            if (string.IsNullOrEmpty(IPStart))
            {
                _logger.LogError("Could not find the IP Address, please connect to Quatra and Restart the applicaiton");
                return;
            }

            // IPEnd is the same address with the last octet plus one, e.g. a.b.c.10 gives
            // a.b.c.11. A string that does not split into four parts leaves IPEnd empty.
            var ipAddressParts = IPStart.Split(new[] { '.' });
            if (ipAddressParts.Length == 4)
            {
                if (int.TryParse(ipAddressParts[3], out int last))
                    last++;

                IPEnd = $"{ipAddressParts[0]}.{ipAddressParts[1]}.{ipAddressParts[2]}.{last}";
            }
            _logger.LogInfo($"IPStart={IPStart}, IPEnd={IPEnd}, SubnetMask={SubNetMask}");
        }


        /// <summary>
        /// Linear search that returns the index of the first exact, case-sensitive match, or -1
        /// when ip is absent.
        /// </summary>
        public static int HaveIP(string ip, string[] ips)
        {
            for (int i = 0; i < ips.Length; i++)
            {
                if (ip == ips[i])
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Uses WMI to find an IP-enabled adapter whose caption contains nicName and which
        /// currently holds currentIpAddresses. It replaces only that entry, so the adapter's other
        /// addresses are kept, and calls EnableStatic with the whole array. It can also set a
        /// gateway and a comma-separated DNS list. Only the first matching adapter is changed.
        /// </summary>
        public static void SetIP(string nicName, string currentIpAddresses, string newIpAddresses, string SubnetMask, string Gateway = null, string DnsSearchOrder = null)
        {
            using ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            using ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                // Each adapter object is released when its iteration ends.
                using ManagementObject adapter = mo;
                object ipEnabledValue = mo["IPEnabled"];
                // A missing IPEnabled value counts as false, and a value that is not a bool
                // becomes null; both are skipped below.
                bool? ipEnabled = false;
                if (ipEnabledValue != null)
                    ipEnabled = ipEnabledValue as bool?;

                if (ipEnabled != null && ipEnabled.Value)
                {
                    string caption = mo["Caption"] as string; // : "[00000019] Realtek USB GbE Family Controller #2"
                    var ipAddresses = mo["IPAddress"] as string[];
                    int index = HaveIP(currentIpAddresses, ipAddresses);
                    if (caption.Contains(nicName) && index != -1)
                    {
                        ManagementBaseObject enableStaticParameters = mo.GetMethodParameters("EnableStatic");
                        ipAddresses[index] = newIpAddresses;
                        enableStaticParameters["IPAddress"] = ipAddresses;
                        enableStaticParameters["SubnetMask"] = new[] { SubnetMask };
                        mo.InvokeMethod("EnableStatic", enableStaticParameters, null);

                        if (Gateway != null)
                        {
                            ManagementBaseObject setGatewaysParameters = mo.GetMethodParameters("SetGateways");
                            setGatewaysParameters["DefaultIPGateway"] = new[] { Gateway };
                            // A single gateway is set, with a route metric of 1.
                            setGatewaysParameters["GatewayCostMetric"] = new[] { 1 };
                            mo.InvokeMethod("SetGateways", setGatewaysParameters, null);
                        }

                        if (DnsSearchOrder != null)
                        {
                            ManagementBaseObject setDnsServersParameters = mo.GetMethodParameters("SetDNSServerSearchOrder");
                            // The comma-separated list becomes one array entry per DNS server,
                            // e.g. "x,y" gives two servers in that search order.
                            setDnsServersParameters["DNSServerSearchOrder"] = DnsSearchOrder.Split(new char[] { ',' });
                            mo.InvokeMethod("SetDNSServerSearchOrder", setDnsServersParameters, null);
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Like Execute, this keeps the last IPv4 address of an up Ethernet adapter and that
        /// adapter's name. It returns true if any address seen starts with 169, as link-local
        /// addresses do. dns is left empty.
        /// </summary>
        public static bool EthernetInf(out string ip, out string dns, out string nic, IDWLogger logger)
        {
            var useLinkLocal = false;
            ip = "";
            dns = "";
            nic = "";
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                logger.LogInfo($"DHCPIpAddress.EthernetInf: {n.Description}, {n.Name}, {n.OperationalStatus}, {n.NetworkInterfaceType}");
                if ((n.NetworkInterfaceType == NetworkInterfaceType.Ethernet && n.OperationalStatus == OperationalStatus.Up))
                {
                    foreach (UnicastIPAddressInformation unicastAddress in n.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ip = unicastAddress.Address.ToString();
                            nic = n.Name;
                            if (unicastAddress.Address.ToString().StartsWith("169"))
                            {
                                useLinkLocal = true;
                            }
                        }
                    }
                }
            }

            return useLinkLocal;
        }

        /// <summary>
        /// Sets a static address and mask through netsh and asks for elevation with the runas verb,
        /// which needs UseShellExecute. The process is started without waiting for it to finish or
        /// checking its result.
        /// </summary>
        public static void SetIPWithCmd(string nicName, string newIpAddresses, string SubnetMask)
        {
            // Quotes are removed from the adapter name so that it cannot end the quoted argument
            // early.
            string cmdArguments = $@"interface ip set address ""{nicName?.Replace("\"", string.Empty)}"" static {newIpAddresses} {SubnetMask}";
            var processInfo = new ProcessStartInfo("netsh")
            {
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Verb = "runas",
                Arguments = cmdArguments
            };
            Process.Start(processInfo);
        }
        /// <summary>
        /// Same as the overload above, with the gateway appended as the last netsh argument.
        /// </summary>
        public static void SetIPWithCmd(string nicName, string newIpAddresses, string SubnetMask, string gateWay)
        {
            string cmdArguments = $@"interface ip set address ""{nicName?.Replace("\"", string.Empty)}"" static {newIpAddresses} {SubnetMask} {gateWay}";
            var processInfo = new ProcessStartInfo("netsh")
            {
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Verb = "runas",
                Arguments = cmdArguments
            };
            Process.Start(processInfo);
        }
    }
}
