/*
 * Turns image types paired with version strings into a flat list of file name and version pairs,
 * using the file names that BuildUpgradeFilelistFromSKU.ImageFileNames gives for each type.
 */
using System.Collections.Generic;

namespace DistributorWave.Model
{
    public class GetImageVersionResponseModel
    {
        public List<ImagesAndVersionModel> Response { get; set; }

        public GetImageVersionResponseModel()
        {
            Response = new List<ImagesAndVersionModel>();
        }

        /// <summary>
        /// Clears and refills the same Response list and returns it, so a second call overwrites
        /// the first result. A type with two file names yields two entries that share one version.
        /// </summary>
        public List<ImagesAndVersionModel> BuildReponse(Dictionary<IMAGETYPES, string> resultFromDatabase)
        {
            Response.Clear();

            foreach (KeyValuePair<IMAGETYPES, string> keyValuePair in resultFromDatabase)
            {
                foreach (var fileName in BuildUpgradeFilelistFromSKU.ImageFileNames[keyValuePair.Key])
                {
                    Response.Add(new ImagesAndVersionModel(fileName, keyValuePair.Value));
                }
            }
            return Response;
        }
    }
}
