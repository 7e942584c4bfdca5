/*
 * Links a job ID and job name to a part number.
 */
namespace DistributorWave.Model
{
    public class DordefenSKU
    {
        public int JobID { get; set; }
        public string JobName { get; set; }
        public string PartNumber { get; set; }
    }
}
