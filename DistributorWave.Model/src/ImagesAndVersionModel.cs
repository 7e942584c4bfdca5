namespace DistributorWave.Model
{
    public class ImagesAndVersionModel
    {
        public string ImageFileName { get; set; }
        public string ImageVersion { get; set; }

        /// <summary>
        /// Parameterless constructor so serializers can create an empty instance.
        /// </summary>
        public ImagesAndVersionModel()
        {
        }

        //used to add image file name and version to response
        public ImagesAndVersionModel(string fileName, string version)
        {
            ImageFileName = fileName;
            ImageVersion = version;
        }
    }
}
