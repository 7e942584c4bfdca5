using System.IO;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// One software image a unit reports as installed. A struct, so the entries of a new array can
    /// be filled in place.
    /// </summary>
    public struct swImageCurrentType
    {
        public IMAGETYPES imagetype;
        public string version;
    }

    /// <summary>
    /// Payload of D2CMSG_SWVER: the software versions a unit runs. On the wire: numImages uint32,
    /// then numImages times imagetype (1 byte) and version (string as in WaveWire).
    /// </summary>
    public class d2cMsg_SwVer
    {
        public uint numImages;
        public swImageCurrentType[] images;

        /// <summary>
        /// Writes the first numImages entries of images.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(numImages);
                for (int index = 0; index < numImages; index++)
                {
                    writer.Write((byte)images[index].imagetype);
                    WaveWire.WriteString(writer, images[index].version);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
