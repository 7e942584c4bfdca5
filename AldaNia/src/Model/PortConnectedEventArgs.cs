using System;

namespace AldaNia.Model
{
    /// <summary>
    /// Raised by port polling with the port as sender: Connected is true when a unit has come up on
    /// it and false when it has gone.
    /// </summary>
    public class PortConnectedEventArgs : EventArgs
    {
        public bool Connected { get; set; }
    }
}
