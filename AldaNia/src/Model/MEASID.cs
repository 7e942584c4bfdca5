namespace AldaNia.Model
{
    /// <summary>
    /// The measurement id of a tech data record (BravoTia.MeasId). The ids and their names come from
    /// the mapping file (BravoTiaMappingProcessor), so no code names a member here.
    /// </summary>
    public enum MEASID
    {
    }
}
