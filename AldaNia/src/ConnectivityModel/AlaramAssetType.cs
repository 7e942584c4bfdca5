/*
 * Lists the asset kinds an alarm can concern, with display text; CoverageUnit is 0, so it is the
 * enum's default value.
 */
using System;
using System.ComponentModel;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// The type of alarm asset.
    /// </summary>
    public enum AlaramAssetType
    {
        [Description("Network Unit")]
        NetworkUnit = 1,
        [Description("Coverage Unit")]
        CoverageUnit = 0,
        [Description("Range Extender")]
        RangeExtender = 2
    }
}
