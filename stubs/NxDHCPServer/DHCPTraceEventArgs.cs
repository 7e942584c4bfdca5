// Stand-in for NxDHCPServer's DHCPTraceEventArgs (the NxDHCPServer library is not served here):
// only the members the project calls.
using System;

namespace NxDHCPServer
{
    /// <summary>
    /// Sent with OnTrace for each message the server receives or sends; its text is the trace line.
    /// </summary>
    public class DHCPTraceEventArgs : EventArgs
    {
        public DHCPTraceEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString()
        {
            return Message;
        }
    }
}
