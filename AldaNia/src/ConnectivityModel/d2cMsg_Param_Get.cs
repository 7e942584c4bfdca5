using System.IO;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Payload of D2CMSG_PARAM_GET: asks the cloud for one parameter. On the wire: param uint32,
    /// then optarg1, optarg2 and optarg3 as strings (uint16 byte count + ASCII, see WaveWire).
    /// </summary>
    public class d2cMsg_Param_Get
    {
        public PARAMTYPES param;
        public string optarg1;
        public string optarg2;
        public string optarg3;

        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((uint)param);
                WaveWire.WriteString(writer, optarg1);
                WaveWire.WriteString(writer, optarg2);
                WaveWire.WriteString(writer, optarg3);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
