/*
 * Request holding a DistiGuid string and a SKU string.
 */
namespace DistributorWave.Model
{
    public class GetImagesVersionBySkuRequestModel 
    {
        public string DistiGuid { get; set; }
        public string Sku { get; set; }
    }
}
