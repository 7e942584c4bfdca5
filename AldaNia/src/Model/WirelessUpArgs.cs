using System;

namespace AldaNia.Model
{
    /// <summary>
    /// Tells whether the computer reaches the network over a wireless interface.
    /// </summary>
    public class WirelessUpArgs : EventArgs
    {
        public bool WirelessUsed { get; set; }
    }
}
