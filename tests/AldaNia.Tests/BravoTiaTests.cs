/*
 * Writes a four-row mapping CSV to the path AppConfig gives, has a new BravoTiaMappingProcessor
 * read it, and checks the parsed rows and both FindMapping lookups. Each test rewrites the file
 * before it reads, so neither test depends on the other.
 */
using AldaNia.Model;
using System.IO;
using Xunit;

namespace AldaNia.Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel, so these tests and PortServiceTests
    /// cannot overwrite the file while the other is reading it.
    /// </summary>
    [Collection("SerialEngine")]     // PortServiceTests write the same mapping file
    public class BravoTiaTests
    {
        private static BravoTiaMappingProcessor ReadMappingFile()
        {
            // testhost.dll.config points BravoTiaMappingFile at this file beside the tests.
            File.WriteAllText(AppConfig.ReadBravoTiaMappingFile(),
                "MEAS_ID,MEAS_NAME,SCALE,UNIT,DESCRIPTION\r\n" +
                "101,DL_PWR,0.1,dBm,Downlink power\r\n" +
                "102,UL_PWR,0.5,dBm,Uplink power\r\n" +
                "103,DL_PWR_B,0.1,dBm,DOWNLINK POWER\r\n");
            var processor = new BravoTiaMappingProcessor();
            processor.ReadExcelFile();
            return processor;
        }

        [Fact]
        public void ReadExcelFile_SkipsHeaderAndRereadDoesNotPileUp()
        {
            var processor = ReadMappingFile();
            // A second read of the same file must still leave 3 rows, not 6, so reading replaces
            // the list instead of appending to it.
            processor.ReadExcelFile();

            Assert.Equal(3, processor.Mappings.Count);
            var first = processor.Mappings[0];
            Assert.Equal(101, first.MeasId);
            Assert.Equal("DL_PWR", first.MeasName);
            Assert.Equal(0.1, first.Scale);
            Assert.Equal("dBm", first.Unit);
            Assert.Equal("Downlink power", first.Description);
        }

        [Fact]
        public void FindMapping_ByIdAndByDescriptionIgnoringCase()
        {
            var processor = ReadMappingFile();

            Assert.Equal("UL_PWR", processor.FindMapping(102).MeasName);
            Assert.Null(processor.FindMapping(999));
            // Rows 101 and 103 differ only in the case of their description, so one query finds
            // both, in file order.
            var byDescription = processor.FindMapping("downlink POWER");
            Assert.Equal(new[] { 101, 103 }, byDescription.ConvertAll(m => m.MeasId));
            Assert.Empty(processor.FindMapping("no such measurement"));
        }
    }
}
