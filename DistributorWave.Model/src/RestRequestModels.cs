/*
 * Request models whose settable properties match the parameter lists of the DatabaseService
 * methods (GetSkuOperators, GetSoftwareImages, UpdateActivity, InsertAcitivity, SetSku, GetSkus
 * and GetPortConfigs), so one model carries the arguments of one call.
 */
using System.Collections.Generic;

namespace DistributorWave.Model
{
    public class SkuOperatorsRequest
    {
        public string UniqueID { get; set; } 

        /// <summary>
        /// Starts UniqueID as an empty string rather than null.
        /// </summary>
        public SkuOperatorsRequest()
        {
            UniqueID = string.Empty;
        }

        public SkuOperatorsRequest(string uniqueID)
        {
            UniqueID = uniqueID;
        }
    }

    /// <summary>
    /// Carries the inputs of BuildUpgradeFilelistFromSKU except the connection string, which the
    /// service supplies.
    /// </summary>
    public class BuildUpgradeFilelistFromSKURequestModel
    {
        public ulong UniqueID { get; set; }
        public string Sku { get; set; }
        public bool IsMultiCu { get; set; }
    }
    

    public class UpdateActivityRequestModel
    {
        public int ActivityID { get; set; }
        public bool Success { get; set; }
        /// <summary>
        /// Only entries with ReallyUploaded set are recorded, and only when Success is true.
        /// </summary>
        public List<ImageFile> Images { get; set; }
    }

    public class InsertActivityRequestModel
    {
        public string BaseSku { get; set; }
        public string CurrentSku { get; set; }
        public string NewSku { get; set; }
        public string OriginalOperatorCode { get; set; }
        public string OriginalOperator { get; set; }
        public string NewOperatorCode { get; set; }
        public string NewOperator { get; set; }
        public string UniqueID { get; set; }
        public string SerialNumber { get; set; }
    }

    public class SetSkuRequestModel
    {
        /// <summary>
        /// Sent as a ulong; SetSku casts it to long before it reaches the procedure.
        /// </summary>
        public ulong UniqueID { get; set; }
        public int ApproveJobID { get; set; }
    }

    public class GetSkuRequestModel
    {
        public ulong UniqueID { get; set; }
    }

    public class GetPortConfigRequestModel
    {
        public int JobID { get; set; }
    }
}
