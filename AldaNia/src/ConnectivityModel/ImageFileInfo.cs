namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// A software image and the version string a unit reports for it.
    /// </summary>
    public class ImageFileInfo
    {
        public IMAGETYPES ImageType { get; set; }
        public string VersionString { get; set; }
    }
}
