using System;
using System.ComponentModel;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// String representation of an Active status enum.
    /// </summary>
    public enum ActiveString
    {
        /// <summary>
        /// Inactive
        /// </summary>
        [Description("Inactive")]
        Inactive = 0,
        /// <summary>
        /// Active
        /// </summary>
        [Description("Active")]
        Active = 1,
    }

    /// <summary>
    /// Status for active or inactive set, for example, a board
    /// </summary>
    public enum Active
    {
        /// <summary>
        /// Values match ActiveString (0 and 1), so a cast between the two keeps the meaning. This
        /// enum carries no Description text.
        /// </summary>
        Inactive = 0,
        Active = 1
    }

    /// <summary>
    /// Go Type Status
    /// </summary>
    public enum GoTypeStatus
    {
        // The type is not installed
        [Description("Not installed")]
        not_installed = 0,
        // Connected
        [Description("Connected")]
        connected = 1,        
        // Connected but not relaying
        [Description("Connected, not relaying")]
        connected_not_relaying = 2,
        // Connected but with hardware error
        [Description("Connected, hardware error")]
        connected_hardware_error = 3,
        // Scanning
        [Description("Scanning")]
        Scanning = 4,
        // Can't connect
        [Description("Cannot connect")]
        cannot_connect = 5
    }
}
