// Stand-in for NxDHCPServer's DHCPStopEventArgs (the NxDHCPServer library is not served here):
// only the members the project calls.
using System;

namespace NxDHCPServer
{
    /// <summary>
    /// Sent with OnStatusChange. Reason is the exception the server stopped on, null for a start or
    /// a requested stop.
    /// </summary>
    public class DHCPStopEventArgs : EventArgs
    {
        public DHCPStopEventArgs(Exception reason)
        {
            Reason = reason;
        }

        public Exception Reason { get; }

        public override string ToString()
        {
            return Reason == null ? "no error" : Reason.Message;
        }
    }
}
