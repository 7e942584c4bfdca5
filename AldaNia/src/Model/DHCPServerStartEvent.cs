using System;

namespace AldaNia.Model
{
    /// <summary>
    /// Raised when the DHCP server for a unit on Ethernet starts (Started true) or stops.
    /// </summary>
    public class DHCPServerStartEvent : EventArgs
    {
        public bool Started { get; set; }
    }
}
