using System;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// An interface to be implemented by a ViewModel to permit it to request that its window be closed.
    /// </summary>
    internal interface ICloseable
    {
        /// <summary>
        /// Raised when [close].
        /// </summary>
        event EventHandler<EventArgs> RequestClose;
    }
}
