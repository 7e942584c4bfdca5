/*
 * Mutable record of a product's registration state and identifiers, whose constructor starts both
 * flags false and both strings empty so no property begins null.
 */
using System;

namespace AldaNia.ConnectivityModel
{
    public class ProductRegistrationInfo
    {
        public Boolean IsRegistered { get; set; }
        public Boolean SentTD { get; set; }
        public string NUUniqueId { get; set; }
        public string ProductType { get; set; }

        public ProductRegistrationInfo() //Constructor
        {
            IsRegistered = false;
            SentTD = false;
            NUUniqueId = String.Empty;
            this.ProductType = String.Empty;
        }

    }
}
