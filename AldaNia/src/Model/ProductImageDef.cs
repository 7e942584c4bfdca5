namespace AldaNia.Model
{
    /// <summary>
    /// A product as a connected unit reports it: its board configuration, its SKU and model number.
    /// </summary>
    public class ProductImageDef
    {
        public uint BoardConfig { get; set; }
        public string Sku { get; set; }
        public string ModelNumber { get; set; }

        /// <summary>
        /// The first three characters of the SKU (all of it when shorter).
        /// </summary>
        public string Sku3 => Sku == null || Sku.Length <= 3 ? Sku : Sku.Substring(0, 3);
    }
}
