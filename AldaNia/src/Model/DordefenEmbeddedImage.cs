using DistributorWave.Model;

namespace AldaNia.Model
{
    /// <summary>
    /// One image file to put on a unit: the file's data and flash target (ImageFile), its image type,
    /// the version the unit holds now and its place in the upload order.
    /// </summary>
    public class DordefenEmbeddedImage : ImageFile
    {
        public IMAGETYPES ImageType { get; set; }

        /// <summary>
        /// The version of this image on the unit, as DordefenDeviceParam.SoftwareVersion gives it.
        /// </summary>
        public string HardwareVersion { get; set; }

        /// <summary>
        /// Images are uploaded in rising order of this value (ImagesForPort.SortUploadSequence).
        /// </summary>
        public int UploadSequence { get; set; }

        /// <summary>
        /// True when the unit already holds this image: both versions are known and they are equal or
        /// the longer contains the shorter (the rule ImageDisplayModel shows), e.g. a FileVersion
        /// "Main/012-034-02" is current on a unit at "012-034-02".
        /// </summary>
        public bool Compare()
        {
            if (string.IsNullOrEmpty(FileVersion) || string.IsNullOrEmpty(HardwareVersion))
            {
                return false;
            }

            return FileVersion.Length >= HardwareVersion.Length
                ? FileVersion.Contains(HardwareVersion)
                : HardwareVersion.Contains(FileVersion);
        }
    }
}
