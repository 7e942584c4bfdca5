using System.IO;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// One file of a software update: its image type and where it lies (directory and file name).
    /// </summary>
    public struct swUpdateFileType
    {
        public IMAGETYPES imagetype;
        public string filename;
        public string dirname;
    }

    /// <summary>
    /// Payload of C2DMSG_SWUPDATE: the files a unit should update to. On the wire: numFiles uint32,
    /// then numFiles times imagetype (1 byte), filename and dirname (strings as in WaveWire).
    /// </summary>
    public class c2dMsg_Swupdate
    {
        public uint numFiles;
        public swUpdateFileType[] files;

        /// <summary>
        /// Parses the payload of a C2DMSG_SWUPDATE; EndOfStreamException when it is shorter than its
        /// numFiles says.
        /// </summary>
        public static c2dMsg_Swupdate FromByteArray(byte[] payload)
        {
            using (var reader = new BinaryReader(new MemoryStream(payload)))
            {
                var swupdate = new c2dMsg_Swupdate();
                swupdate.numFiles = reader.ReadUInt32();
                swupdate.files = new swUpdateFileType[swupdate.numFiles];
                for (int index = 0; index < swupdate.numFiles; index++)
                {
                    swupdate.files[index].imagetype = (IMAGETYPES)reader.ReadByte();
                    swupdate.files[index].filename = WaveWire.ReadString(reader);
                    swupdate.files[index].dirname = WaveWire.ReadString(reader);
                }
                return swupdate;
            }
        }
    }
}
