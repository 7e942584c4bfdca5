/*
 * Names three product kinds with fixed numeric values 0, 1 and 2.
 */
namespace AldaNia.Model
{
    public enum ThorProductType
    {
        NU = 0,
        CU = 1,
        HUB = 2
    };
}
