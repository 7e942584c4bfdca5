/*
 * Holds one board's numeric ID, serial string, 64-bit MAC address value and unique ID.
 */
namespace DistributorWave.Model
{
    public class BoardInfo
    {
        public int BoardID { get; set; }
        public string BoardSN { get; set; }
        public long MacAddress { get; set; }
        public string UniqueID { get; set; }
    }
}
