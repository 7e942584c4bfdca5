/*
 * A static check, needing no instance state, of whether any 802.11 wireless interface reports an
 * operational status of Up.
 */
using System.Linq;
using System.Net.NetworkInformation;
using Prism.Mvvm;

namespace AldaNia.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        /// <summary>
        /// True when a wireless network interface is up.
        /// </summary>
        public static bool IfWirelessNetworkUp()
        {
            // Any stops at the first match; with no interfaces at all, the result is false.
            return NetworkInterface.GetAllNetworkInterfaces().Any(ni =>
                ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 &&
                ni.OperationalStatus == OperationalStatus.Up);
        }
    }
}
