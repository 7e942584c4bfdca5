using System;

namespace AldaNia.Model
{
    /// <summary>
    /// Raised when port polling starts (Polling true) or stops (Polling false).
    /// </summary>
    public class PortsPollingArgs : EventArgs
    {
        public bool Polling { get; set; }
    }
}
