/*
 * Checks model helpers that need no unit or socket: the flash address lookup for image files, how
 * a version-per-type map expands into per-file response entries, picking the config part number
 * from an update's file types, building the database connection string, and reading the lock state
 * out of a SKU string.
 */
using System.Collections.Generic;
using System.Linq;
using DistributorWave.Model;
using Xunit;

namespace AldaNia.Tests
{
    public class DistributorWaveModelTests
    {
        [Fact]
        public void GetFlashAddress_KnownZeroAndUnknownNames()
        {
            Assert.Equal(0xF8FE0000u, HardwareImagePredefined.GetFlashAddress(DordefenImageFiles.PICFLASHIMG));
            // NUUCFG is a known file that maps to 0, the same value an unknown name gets, so 0
            // alone does not tell the two apart.
            Assert.Equal(0u, HardwareImagePredefined.GetFlashAddress(DordefenImageFiles.NUUCFG));
            Assert.Equal(0u, HardwareImagePredefined.GetFlashAddress("no-such-file.bin"));
        }

        [Fact]
        public void BuildReponse_ExpandsEachTypeToItsFilesAndDoesNotPileUpOnReuse()
        {
            var model = new GetImageVersionResponseModel();
            var fromDatabase = new Dictionary<IMAGETYPES, string>
            {
                { IMAGETYPES.BluetoothSoftwareImage, "3.1" },
                { IMAGETYPES.JobTypeConfig, "7.2" }
            };
            // The same model is built twice from the same map and the result still has three
            // entries, so a rebuild replaces the earlier entries rather than adding to them.
            // JobTypeConfig expands into two files that share its version.
            model.BuildReponse(fromDatabase);
            var result = model.BuildReponse(fromDatabase);

            Assert.Same(model.Response, result);
            Assert.Equal(new[] { "BTFlashImg.bin 3.1", "NuSCfg.bin 7.2", "NuUCfg.bin 7.2" },
                result.Select(r => r.ImageFileName + " " + r.ImageVersion));
        }

        [Fact]
        public void GetConfigFilePartNumberWithRevision_FirstConfigFileOrEmpty()
        {
            var main = new SoftwareUpdateFileType
            {
                ImageType = IMAGETYPES.MainSoftwareImage,
                Files = new List<ImageFile> { new ImageFile { PartNumberWithRevision = "MAIN-A", UniqueID = 5 } }
            };
            var config = new SoftwareUpdateFileType
            {
                ImageType = IMAGETYPES.JobTypeConfig,
                Files = new List<ImageFile>
                {
                    new ImageFile { PartNumberWithRevision = "CFG-B", UniqueID = 42 },
                    new ImageFile { PartNumberWithRevision = "CFG-C", UniqueID = 43 }
                }
            };

            var withConfig = new SoftwareImagesWithAprrovedJobID(new List<SoftwareUpdateFileType> { main, config }, 9);
            // Only the first file of the JobTypeConfig type counts: CFG-B with id 42, not CFG-C,
            // and the main image is ignored.
            Assert.Equal("CFG-B", withConfig.GetConfigFilePartNumberWithRevision(out ulong uniqueID));
            Assert.Equal(42ul, uniqueID);

            var withoutConfig = new SoftwareImagesWithAprrovedJobID(new List<SoftwareUpdateFileType> { main }, 9);
            // Without a config type, the part number is empty and the id comes back as 0.
            Assert.Equal(string.Empty, withoutConfig.GetConfigFilePartNumberWithRevision(out uniqueID));
            Assert.Equal(0ul, uniqueID);
        }

        [Fact]
        public void GetConnectionString_PutsCredentialsIntoConfiguredString()
        {
            // testhost.dll.config sets DestiDBConnectionString with empty User Id and Password.
            Assert.Equal("Data Source=127.0.0.1;Initial Catalog=PartnerDB;User Id=" + ConnectionStringManager.USERNAME
                + ";Password=" + ConnectionStringManager.PASSWORD + ";", ConnectionStringManager.GetConnectionString());
        }

        [Fact]
        public void GetState_592SkuReadsCharacter11AndOthersCharacter17()
        {
            // For a 592 SKU, index 11 decides: "592" and eight ones fill indices 0 to 10, so the
            // "0" at index 11 gives Locked. Other SKUs look at index 17, the character after "G43"
            // and 14 ones: "T" unlocks and "N" locks.
            string ones = new string('1', 14);
            Assert.Equal("Unlocked", new SkuOperator("592" + ones, "OpA", "1", "310").State);
            Assert.Equal("Locked", SkuOperator.GetState("592" + "11111111" + "0" + "LLLLLL"));
            Assert.Equal("Unlocked", SkuOperator.GetState("G43" + ones + "T"));
            Assert.Equal("Locked", SkuOperator.GetState("G43" + ones + "N"));
        }
    }
}
