/*
 * Holds the single serial number string sent in a removal request.
 */
namespace DistributorWave.Model
{
    public class AzureRemoveRequestModel
    {
        public string SerialNumber { get; set; }
    }
}
