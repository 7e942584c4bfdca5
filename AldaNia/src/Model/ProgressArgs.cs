using System;

namespace AldaNia.Model
{
    /// <summary>
    /// Upload progress in percent (0 to 100), of one image or of all images of an upload.
    /// </summary>
    public class ProgressArgs : EventArgs
    {
        public int Progress { get; set; }
    }
}
