using System;

namespace AldaNia.Model
{
    /// <summary>
    /// The outcome for one image of an upload; Status is one of the SoftwareImageBaseCommon codes:
    /// WAVE2_STATUS_SUCCESS (uploaded), WAVE2_STATUS_NOCHANGE (already current, left alone),
    /// WAVE2_STATUS_FORCECHANGE (current but uploaded as forced) or WAVE2_STATUS_ERROR (failed).
    /// </summary>
    public class ImageFileUploadStatusArgs : EventArgs
    {
        public DordefenEmbeddedImage Image { get; set; }
        public int Status { get; set; }
    }
}
