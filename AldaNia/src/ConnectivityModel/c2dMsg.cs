using System.IO;
using System.Runtime.InteropServices;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Header of a cloud-to-device message, laid out like d2cMsgHdr (14 bytes: uniqueID int64,
    /// version byte, type byte, payloadSize uint32, little-endian, packed).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct c2dMsgHdr
    {
        public long uniqueID;
        public byte version;
        public C2DMSGTYPE type;
        public uint payloadSize;
    }

    /// <summary>
    /// A cloud-to-device message: the header, then payloadSize bytes of payload.
    /// </summary>
    public class c2dMsg
    {
        public c2dMsgHdr hdr;
        public byte[] payload;

        /// <summary>
        /// Reads one message from the reader: the header, then exactly hdr.payloadSize payload bytes
        /// (EndOfStreamException when the stream is shorter). msgType is the header's type. For
        /// C2DMSG_SWUPDATE, parseResult is the parsed c2dMsg_Swupdate; for every other type it is
        /// the payload bytes as received.
        /// </summary>
        public static c2dMsg FromByteArrayEx(BinaryReader reader, out C2DMSGTYPE msgType, out object parseResult)
        {
            var msg = new c2dMsg();
            msg.hdr.uniqueID = reader.ReadInt64();
            msg.hdr.version = reader.ReadByte();
            msg.hdr.type = (C2DMSGTYPE)reader.ReadByte();
            msg.hdr.payloadSize = reader.ReadUInt32();
            msg.payload = WaveWire.ReadExactly(reader, checked((int)msg.hdr.payloadSize));

            msgType = msg.hdr.type;
            switch (msgType)
            {
                case C2DMSGTYPE.C2DMSG_SWUPDATE:
                    parseResult = c2dMsg_Swupdate.FromByteArray(msg.payload);
                    break;
                default:
                    parseResult = msg.payload;
                    break;
            }
            return msg;
        }
    }
}
