namespace AldaNia.Model
{
    /// <summary>
    /// One row of the tech data mapping file: names and scales the measurement with the id MeasId.
    /// </summary>
    public class BravoTiaMapping
    {
        public int MeasId { get; set; }
        public string MeasName { get; set; }
        public double Scale { get; set; }
        public string Unit { get; set; }
        public string Description { get; set; }
    }
}
