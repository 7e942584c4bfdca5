/*
 * Plain data holder for one measured value tagged with an id, port and subport.
 */
namespace AldaNia.Model
{
    public class BravoTia
    {
        public MEASID MeasId { get; set; }
        public byte Port { get; set; }
        public byte Subport { get; set; }
        public int Value { get; set; }

        public BravoTia()
        {

        }
    }
}
