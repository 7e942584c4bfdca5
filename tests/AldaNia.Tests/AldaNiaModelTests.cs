/*
 * Unit tests that pin down the parsing, display-string, recurrence and version-selection rules of
 * the AldaNia models, each building its input inline and asserting exact results. ListLog stands
 * in for ILog and turns its logging calls into prefixed lines, so the ValidationConstraint tests
 * can assert on what was logged. Config wraps a bare config string in a DeviceSettingModel for the
 * DisplayModel tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AldaNia.ConnectivityModel;
using AldaNia.Model;
using DistributorWave.Model;
using Xunit;

namespace AldaNia.Tests
{
    public class AldaNiaModelTests
    {
        /// <summary>
        /// The caller's log for ValidationConstraint: keeps the lines it is given.
        /// </summary>
        private class ListLog : ILog
        {
            public List<string> Lines = new List<string>();
            public void BeginScope() { }
            public void EndScope() { }
            /// <summary>
            /// S records nothing and E records only the caller, so an S/E pair leaves a bare END
            /// line.
            /// </summary>
            public int S(string caller = "") => Environment.TickCount;
            public void E(int startTick, string caller = "") => Lines.Add($"END {caller}");
            public void I(string text, string caller = "") => Lines.Add($"I {text}");
            public void Info(string text, string caller = "") => I(text, caller);
            public void Er(string text, string caller = "") => Lines.Add($"ER {text}");
            public void Error(string text, string caller = "") => Er(text, caller);
            public void W(string text, string caller = "") => Lines.Add($"W {text}");
            public void Warning(string text, string caller = "") => W(text, caller);
            /// <summary>
            /// Exception calls become 'EX text: message', the form the file test matches with its
            /// row number.
            /// </summary>
            public void Ex(Exception ex, string text, string caller = "") => Lines.Add($"EX {text}: {ex.Message}");
            public void Exception(Exception ex, string text, string caller = "") => Ex(ex, text, caller);
            public void CsvOut(params object[] args) => Lines.Add(string.Join(",", args));
            public void Flush() { }
            public void SuppressInfo() { }
            public bool ToggleInfo() => false;
        }

        private static DeviceSettingModel Config(string config) => new DeviceSettingModel { Config = config };

        [Fact]
        public void DordefenBand_ParsesMatchesAndListsBands()
        {
            // Bands keeps the given order, while BandList is expected sorted: B5/B2/B4 gives
            // B2/B4/B5.
            var band = new DordefenBand("7", "OpA", "B5/B2/B4");
            Assert.Equal(new[] { "B5", "B2", "B4" }, band.Bands);
            Assert.Equal("7-OpA-B5/B2/B4", band.DisplayString);
            Assert.Equal("B2/B4/B5", band.BandList());

            // Code, operator and band order are ignored; a two-band subset does not match.
            Assert.True(band.BandsMatch(new DordefenBand("8", "OpB", "B4/B5/B2")));
            Assert.False(band.BandsMatch(new DordefenBand("8", "OpB", "B2/B4")));
            // The same distinct bands with different repeats must not match, so repeats are
            // counted.
            Assert.False(new DordefenBand("1", "x", "B2/B2/B5").BandsMatch(new DordefenBand("2", "y", "B2/B5/B5")));
            Assert.Equal(new[] { "" }, new DordefenBand("1", "x", "").Bands);
        }

        [Fact]
        public void CodeNameAndOperatorBand_DisplayStrings()
        {
            // An empty operator keeps its slot (7--B2), a missing band adds no trailing dash, and
            // a null code with an empty operator gives nothing.
            Assert.Equal("7--B2", new CodeName("7", "", "B2").DisplayString);
            Assert.Equal("7-OpA", new CodeName("7", "OpA").DisplayString);
            Assert.Equal("", new CodeName(null, "").DisplayString);

            // Band commas become slashes in parentheses; each later step clears one field and
            // drops its part until nothing remains.
            var op = new OperatorBand { OperatorName = "OpA", Config = "C1", Band = "2,4" };
            Assert.Equal("OpA-C1 (2/4)", op.DisplayString);
            op.Band = "";
            Assert.Equal("OpA-C1", op.DisplayString);
            op.Config = null;
            Assert.Equal("OpA", op.DisplayString);
            op.OperatorName = null;
            Assert.Equal("", op.DisplayString);
        }

        [Fact]
        public void SerialEngineReturn_ParsesReplyAndReportsMalformedOne()
        {
            var ok = SerialEngineReturn.ParseXML(
                "<SerialEngineReturn><Status>true</Status><Value>4660</Value><Message>done</Message></SerialEngineReturn>");
            Assert.True(ok.Status);
            Assert.Equal(4660u, ok.Value);
            Assert.Equal("done", ok.Message);

            // A truncated document does not throw: ParseXML reports Status false, Value 0 and a
            // 'parsing error:' message.
            var bad = SerialEngineReturn.ParseXML("<SerialEngineReturn><Status>true</Status><Value>");
            Assert.False(bad.Status);
            Assert.Equal(0u, bad.Value);
            Assert.StartsWith("parsing error:", bad.Message);
        }

        [Fact]
        public void ValidationConstraint_ReadFromFile_SkipsBadRowAndKeepsGoodRow()
        {
            var log = new ListLog();
            string file = Path.GetTempFileName();
            try
            {
                // Row 1 names an unknown action and is expected to be skipped with one EX line,
                // while row 2 parses, reading upper-case TRUE as true and keeping the semicolon
                // list whole.
                File.WriteAllLines(file, new[]
                {
                    "IoTSend,Fail,NoSuchAction,x,1,false",
                    "IoTSend,Fail,SendEmail,a@b.example;c@d.example,3,TRUE"
                });
                var constraints = ValidationConstraint.ReadFromFile(log, file);

                var c = Assert.Single(constraints);
                Assert.Equal(ValidationType.IoTSend, c.ValidationType);
                Assert.Equal(ValidationResult.Fail, c.ValidationResult);
                Assert.Equal(ValidationMonitorAction.SendEmail, c.Action);
                Assert.Equal("a@b.example;c@d.example", c.ActionData);
                Assert.Equal(3, c.RecurrenceCount);
                Assert.True(c.ResetEachRecurrence);
                Assert.Single(log.Lines, l => l.StartsWith("EX Exception parsing row 1"));
            }
            finally
            {
                File.Delete(file);
            }
            // The file is deleted by now, so a missing file must give an empty list, not throw.
            Assert.Empty(ValidationConstraint.ReadFromFile(log, file));
        }

        [Fact]
        public void ValidationConstraint_GetAction_RecurrenceWithAndWithoutReset()
        {
            var log = new ListLog();
            var match = new ValidationData("p", ValidationType.IoTSend, ValidationResult.Fail, null, null, null, null, "m");
            var other = new ValidationData("p", ValidationType.IoTSend, ValidationResult.Pass, null, null, null, null, "m");
            var reset = new ValidationConstraint
            {
                ValidationType = ValidationType.IoTSend, ValidationResult = ValidationResult.Fail,
                Action = ValidationMonitorAction.SendSMS, RecurrenceCount = 3, ResetEachRecurrence = true
            };
            var aggregate = new ValidationConstraint
            {
                ValidationType = ValidationType.IoTSend, ValidationResult = ValidationResult.Fail,
                Action = ValidationMonitorAction.SendSMS, RecurrenceCount = 3, ResetEachRecurrence = false
            };

            var none = ValidationMonitorAction.DoNothing;
            var sms = ValidationMonitorAction.SendSMS;
            // Non-matching data returns DoNothing and leaves the count alone.
            var withReset = new[] { match, other, match, match, match, match, match }.Select(d => reset.GetAction(log, d));
            Assert.Equal(new[] { none, none, none, sms, none, none, sms }, withReset);
            // Without reset the count keeps growing, so every match from the third on fires.
            var withoutReset = new[] { match, match, match, match }.Select(d => aggregate.GetAction(log, d));
            Assert.Equal(new[] { none, none, sms, sms }, withoutReset);
            // Only the non-matching item is expected to log a line naming its Id.
            Assert.Single(log.Lines, l => l.Contains($"Id {other.Id}"));
        }

        [Fact]
        public void DisplayModel_FindTheLatest_OneAsIsOrHighestLastTwoDigits()
        {
            Assert.Equal(string.Empty, DisplayModel.FindTheLatest(new List<DeviceSettingModel>()));
            // A single config is returned as it is, even one too short to parse.
            Assert.Equal("short", DisplayModel.FindTheLatest(new List<DeviceSettingModel> { Config("short") }));
            // Only the last two characters rank: 12 beats 07, the tie between 02-12 and 03-12
            // keeps the earlier, and 09-9 does not win.
            Assert.Equal("CFG-0001US01-02-12", DisplayModel.FindTheLatest(new List<DeviceSettingModel>
            {
                Config("CFG-0001US01-02-07"), Config("CFG-0001US01-02-12"), Config("CFG-0001US01-03-12"), Config("CFG-0001US01-09-9")
            }));
            // With 00 and non-numeric xx nothing qualifies, so the result is empty, not the first
            // config.
            Assert.Equal(string.Empty, DisplayModel.FindTheLatest(new List<DeviceSettingModel>
            {
                Config("CFG-0001US01-02-00"), Config("CFG-0001US01-02-xx")
            }));
        }

        [Fact]
        public void DisplayModel_ChangeNCUSSkuConfig_LatestOfTheSameHardwareSkippingShortConfigs()
        {
            var model = new DisplayModel();
            var image = new ImageDisplayModel { DisplayName = "Configuration", HardwareVersion = "CFG-0001US01-02-05" };
            model.AddImageDisplayModel(image);

            // Only configs with the image's prefix up to the major part (US01-02) compete, so
            // short, 03-11 and CA01 drop out and 09 beats 07; the result lands on the added image
            // object.
            model.ChangeNCUSSkuConfig(new List<DeviceSettingModel>
            {
                Config("short"), Config("CFG-0001US01-02-09"), Config("CFG-0001US01-03-11"), Config("CFG-0001US01-02-07"), Config("CFG-0001CA01-02-12")
            });

            Assert.Equal("CFG-0001US01-02-09", image.TargetVersion);
        }

        [Fact]
        public void DisplayModel_FindLatestAgain_FromFirstCodeMatchByMajorThenMinor()
        {
            var configs = new List<DeviceSettingModel>
            {
                Config("CFG-0001CA01-09-09"),
                Config("CFG-0001US01-02-05"),
                Config("CFG-0001US01-02-07"),
                Config("CFG-0001US01-03-01"),
                Config("CFG-0001US01-02-20")
            };
            // Codes match regardless of case (us01 against US01), and major decides before minor:
            // 03-01 beats 02-20 although 20 > 01.
            Assert.Equal("CFG-0001US01-03-01", DisplayModel.FindLatestAgain(configs, "CFG-0001us01-01-01"));
            Assert.Equal(string.Empty, DisplayModel.FindLatestAgain(configs, "CFG-0001MX01-01-01"));
        }

        [Fact]
        public void HaveIP_IndexOfFirstExactMatchOrMinusOne()
        {
            var ips = new[] { "10.0.0.2", "192.168.1.5", "192.168.1.5" };
            Assert.Equal(1, DHCPIpAddress.HaveIP("192.168.1.5", ips));
            Assert.Equal(-1, DHCPIpAddress.HaveIP("192.168.1.50", ips));
        }

        [Fact]
        public void NoCountryNeeded_OnlyForG43EvoAnd4000ByDisplayName()
        {
            // Across the whole product list, exactly models G43, Q42 and Q44 pass the display-name
            // check, in list order.
            var noCountry = SkuListProduct.GetAllProducts().Where(p => SkuListProduct.NoCountryNeeded(p.DisplayName));
            Assert.Equal(new[] { "G43", "Q42", "Q44" }, noCountry.Select(p => p.ModelNumber));
        }
    }
}
