using System.IO;
using System.Runtime.InteropServices;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Header of a device-to-cloud message, 14 bytes on the wire: uniqueID int64, version byte, type
    /// byte, payloadSize uint32, all little-endian and packed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct d2cMsgHdr
    {
        public long uniqueID;
        public byte version;
        public D2CMSGTYPE type;
        public uint payloadSize;
    }

    /// <summary>
    /// A device-to-cloud message: the header, then payloadSize bytes of payload (the ToByteArray of
    /// one of the d2cMsg_ payload types). The caller sets hdr.payloadSize to the payload length.
    /// </summary>
    public class d2cMsg
    {
        public d2cMsgHdr hdr;
        public byte[] payload;

        /// <summary>
        /// Writes the header as it stands and then the payload; a null payload writes no payload
        /// bytes.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(hdr.uniqueID);
                writer.Write(hdr.version);
                writer.Write((byte)hdr.type);
                writer.Write(hdr.payloadSize);
                if (payload != null)
                {
                    writer.Write(payload);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        public override string ToString()
        {
            return $"Unique ID: {hdr.uniqueID:X16}, Version: {hdr.version}, Type: {hdr.type}, Payload Size: {hdr.payloadSize}";
        }
    }
}
