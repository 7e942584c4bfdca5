/*
 * Pairs a list of image groups with an approved job ID, and finds the configuration file's part
 * number in that list.
 */
using System.Collections.Generic;

namespace DistributorWave.Model
{
    public class SoftwareImagesWithAprrovedJobID
    {
        public List<SoftwareUpdateFileType> SoftwareImages { get; set; }
        public int ApprovedJobID { get; set; }

        public SoftwareImagesWithAprrovedJobID()
        {
        }

        public SoftwareImagesWithAprrovedJobID(List<SoftwareUpdateFileType> images, int approveID)
        {
            SoftwareImages = images;
            ApprovedJobID = approveID;
        }

        /// <summary>
        /// Returns the part number of the first file in the first JobTypeConfig group that has any
        /// files, and sets uniqueID to that file's UniqueID. Otherwise it returns an empty string
        /// with uniqueID 0. It throws if SoftwareImages is null, as it is after the parameterless
        /// constructor.
        /// </summary>
        public string GetConfigFilePartNumberWithRevision(out ulong uniqueID)
        {
            uniqueID = 0;
            foreach(SoftwareUpdateFileType fileType in SoftwareImages)
            {
                if(fileType.ImageType == IMAGETYPES.JobTypeConfig)
                {
                    foreach(ImageFile f in fileType.Files)
                    {
                        uniqueID = f.UniqueID;
                        return f.PartNumberWithRevision;
                    }
                }
            }
            return string.Empty;
        }
    }
}
