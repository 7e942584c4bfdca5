using System;
using System.IO;
using System.Text;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// The string rule of the device/cloud messages. BinaryWriter and BinaryReader are little-endian
    /// on every platform, and the messages are packed with no padding, like
    /// c2dMsg_Register_NewSite_Rsp. A string is a uint16 byte count followed by that many ASCII
    /// bytes, with no terminator; null is written as an empty string.
    /// </summary>
    internal static class WaveWire
    {
        public static void WriteString(BinaryWriter writer, string value)
        {
            var bytes = Encoding.ASCII.GetBytes(value ?? string.Empty);
            if (bytes.Length > ushort.MaxValue)
            {
                throw new ArgumentException($"String of {bytes.Length} bytes does not fit the message");
            }
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        public static string ReadString(BinaryReader reader)
        {
            int length = reader.ReadUInt16();
            return Encoding.ASCII.GetString(ReadExactly(reader, length));
        }

        /// <summary>
        /// Throws EndOfStreamException when the message ends before count bytes.
        /// </summary>
        public static byte[] ReadExactly(BinaryReader reader, int count)
        {
            var bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException($"Message ends after {bytes.Length} of {count} bytes");
            }
            return bytes;
        }
    }
}
