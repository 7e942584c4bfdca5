using System;
using System.IO;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// One name/value attribute of a system being associated.
    /// </summary>
    public struct systemAttribType
    {
        public string nameStr;
        public string valStr;
    }

    /// <summary>
    /// Payload of D2CMSG_REGISTER_ASSOC_SYSTEM: associates a system with a site. On the wire:
    /// siteID uint32, systemID uint64, systemIPAddress as 4 bytes (IPv4, network order as
    /// IPAddress.GetAddressBytes gives them), numSystemAttrib uint32, then numSystemAttrib times
    /// nameStr and valStr (strings as in WaveWire).
    /// </summary>
    public class d2cMsg_Register_Assoc_System
    {
        public uint siteID;
        public ulong systemID;
        public byte[] systemIPAddress;
        public uint numSystemAttrib;
        public systemAttribType[] systemAttrib;

        /// <summary>
        /// Writes the first numSystemAttrib entries of systemAttrib; throws ArgumentException when
        /// systemIPAddress is not 4 bytes, as that would shift every later field.
        /// </summary>
        public byte[] ToByteArray()
        {
            if (systemIPAddress == null || systemIPAddress.Length != 4)
            {
                throw new ArgumentException("systemIPAddress must be the 4 bytes of an IPv4 address");
            }

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(siteID);
                writer.Write(systemID);
                writer.Write(systemIPAddress);
                writer.Write(numSystemAttrib);
                for (int index = 0; index < numSystemAttrib; index++)
                {
                    WaveWire.WriteString(writer, systemAttrib[index].nameStr);
                    WaveWire.WriteString(writer, systemAttrib[index].valStr);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
