/*
 * Byte-backed enums for license actions, states and types, each reserving zero for Unknown.
 */
namespace AldaNia.ConnectivityModel
{
    public enum LicenseAction : byte
    {
        Unknown = 0,
        Payment,
        RefundAndCancel,
        RefundWithoutCancel,
        MarkedExpired
    }

    public enum LicenseState : byte
    {
        Unknown = 0,
        Active,
        Inactive,
        Canceled,
        /// <summary>
        /// Expired is pinned to 5, so no member takes the value 4.
        /// </summary>
        Expired = 5
    }

    public enum LicenseType : byte
    {
        Unknown = 0,
        Starter,
        Renewal,
        Type3
    }
}
