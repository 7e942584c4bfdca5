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
            Assert.Equal(0u, HardwareImagePredefined.GetFlashAddress(DordefenImageFiles.NUUCFG));
            Assert.Equal(0u, HardwareImagePredefined.GetFlashAddress("no-such-file.bin"));
        }
    }
}
