using System;

namespace AldaNia.Model
{
    /// <summary>
    /// A line of text for the user about the work under way.
    /// </summary>
    public class MessageArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
