/*
 * Holds a model number and display name for each product, with a fixed catalogue of ten entries
 * and a check on display names. GetAllProducts builds a new array on every call, so callers may
 * change the entries without affecting later calls. NoCountryNeeded compares against display
 * names, not model numbers, so it expects a DisplayName from that catalogue.
 */
namespace AldaNia.Model
{
    public class SkuListProduct
    {
        public string ModelNumber { get; set; }
        public string DisplayName { get; set; }

        public SkuListProduct(string modelNumber, string displayName)
        {
            this.ModelNumber = modelNumber;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// Setting empty strings means an instance built without arguments never has null
        /// properties.
        /// </summary>
        public SkuListProduct()
        {
            this.ModelNumber = string.Empty;
            this.DisplayName = string.Empty;
        }

        public static SkuListProduct[] GetAllProducts()
        {
            return new SkuListProduct[] {
                new SkuListProduct(){ModelNumber = "C41", DisplayName = "CONNECT C41"},
                new SkuListProduct(){ModelNumber = "G41", DisplayName = "GO G41"},
                new SkuListProduct(){ModelNumber = "G43", DisplayName = "GO G43"},
                new SkuListProduct(){ModelNumber = "G51", DisplayName = "GO G51"},
                new SkuListProduct(){ModelNumber = "F42", DisplayName = "SHIELD EXTEND"},
                new SkuListProduct(){ModelNumber = "L41", DisplayName = "SHIELD SOLO"},
                new SkuListProduct(){ModelNumber = "Q40", DisplayName = "QUATRA 4000 Hub"},
                new SkuListProduct(){ModelNumber = "Q42", DisplayName = "QUATRA EVO"},
                new SkuListProduct(){ModelNumber = "Q44", DisplayName = "QUATRA 4000/c/e"},
                new SkuListProduct(){ModelNumber = "R41", DisplayName = "ROAM R41"},
            };
        }

        public static bool NoCountryNeeded(string name)
        {
            // Comparison is exact and case-sensitive: only three display names return true, and
            // any other string, including a model number or null, returns false.
            if (name == "GO G43") return true;
            if (name == "QUATRA EVO") return true;
            if (name == "QUATRA 4000/c/e") return true;
            return false;
        }
    }
}
