using System.Runtime.InteropServices;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Payload of D2CMSG_BRAVOTIA: one tech-data measurement a unit sends, the wire form of
    /// AldaNia.Model.BravoTia (measId as in the BravoTia mapping file, port, subport, raw value).
    /// A packed sequential struct like c2dMsg_Register_NewSite_Rsp, so its marshalled bytes are the
    /// wire form: measId int32, port byte, subport byte, value int32, little-endian, 10 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct d2cMsg_Bravotia
    {
        public int measId;
        public byte port;
        public byte subport;
        public int value;
    }
}
