/*
 * Pairs a port ID with a job type name.
 */
namespace DistributorWave.Model
{
    public class PortConfig
    {
        public int PortID { get; set; }
        public string JobType { get; set; }
    }
}
