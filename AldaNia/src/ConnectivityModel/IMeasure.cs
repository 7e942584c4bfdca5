/*
 * Contract exposing an untyped measure identifier and a randomly produced measure.
 */
namespace AldaNia.ConnectivityModel
{
    public interface IMeasure
    {
        object GetMeasureID();

        object GetRandomMeasure();
    }
}
