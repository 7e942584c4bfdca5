/*
 * These tests drive the static ValidationMonitor.Monitor through StartMonitor, Report and
 * StopMonitor, and check the mail it posts by polling the mail host's received-mail list. Each
 * monitor test writes a constraints CSV, starts the monitor from it and reports data. It then
 * calls Drain, which reports the sentinel and waits for the sentinel's mail. Because the sentinel
 * goes in last, its mail marks the point by which earlier reports have been handled. The monitor
 * is shared static state, so each monitor test stops it in finally. The last two tests check
 * DWLoggerLog output and AppSettingsConfig reading without the monitor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using AldaNia.ConnectivityModel;
using AldaNia.Model;
using AldaNia.SeriLog;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AldaNia.Tests
{
    /// <summary>
    /// The validation monitor, started as App starts it: the program's ILog and IConfig, and the constraints
    /// file that the settings name; mail goes to stubs/Cloud's SendGrid route.
    /// Each test adds a sentinel constraint (BlobWrite/Fail, count 1): its mail arriving shows that the data
    /// reported before it has been handled.
    /// </summary>
    public class ValidationMonitorTests
    {
        /// <summary>
        /// Static, so one client serves every test; xUnit builds a new class instance per test, so
        /// _id and _logger are fresh each time.
        /// </summary>
        static readonly HttpClient _http = new HttpClient();
        /// <summary>
        /// Format "N" gives 32 hex digits without hyphens, so To yields addresses unique to this
        /// test and Received ignores mail from other tests still listed by the host.
        /// </summary>
        readonly string _id = Guid.NewGuid().ToString("N");
        readonly ListLogger _logger = new ListLogger();

        string To(string name) => $"{name}-{_id}@test.local";

        /// <summary>Writes the constraints file that the settings name and starts the monitor as App does.</summary>
        void StartMonitor(params string[] rows)
        {
            // The same setting is read again when the monitor loads the file, so both calls
            // resolve to this path.
            var csv = AppConfig.ReadValidationConstraintsFile();
            // The header comes first, then the test's rows, then the sentinel last; with count 1
            // and no reset, every sentinel report sends one mail.
            File.WriteAllLines(csv, new[] { "ValidationType,ValidationResult,Action,ActionData,RecurrenceCount,ResetEachRecurrence" }
                .Concat(rows).Append($"BlobWrite,Fail,SendEmail,{To("sentinel")},1,false"));
            // The monitor's log calls reach _logger.Lines through DWLoggerLog, which is how the
            // error lines asserted later are seen.
            var context = new Context { Log = new DWLoggerLog(_logger), Config = new AppSettingsConfig() };
            ValidationMonitor.Monitor.StartMonitor(context, CancellationToken.None, ValidationConstraint.ReadFromFile(context.Log, AppConfig.ReadValidationConstraintsFile()));
            // Deleted only after ReadFromFile has returned, so the constraints come from memory
            // from here on.
            File.Delete(csv);
        }

        /// <summary>
        /// Each collection holds one name and one value; the body checks expect these values
        /// JSON-quoted, as "dev-42" and "boom-out".
        /// </summary>
        static void Report(ValidationType type, ValidationResult result, string message = "it failed") =>
            ValidationMonitor.Monitor.Report(new ValidationData("Tests.Provider", type, result, new[] { "deviceId" }, new object[] { "dev-42" }, new[] { "Exception" }, new object[] { "boom-out" }, message));

        /// <summary>
        /// Blocks on .Result and keeps only mails whose first personalization's first recipient is
        /// exactly the given address.
        /// </summary>
        static List<JObject> Received(string to) =>
            JArray.Parse(_http.GetStringAsync(AppConfig.ReadSendGridHost().TrimEnd('/') + "/v3/mail/received").Result)
                .Cast<JObject>().Where(m => (string)m["personalizations"][0]["to"][0]["email"] == to).ToList();

        /// <summary>Reports sentinel data and waits until its mail number <paramref name="count"/> arrives.</summary>
        void Drain(int count)
        {
            // The sentinel mail count grows by one per Drain within a test, so the caller passes
            // how many Drains it has made so far.
            Report(ValidationType.BlobWrite, ValidationResult.Fail);
            // Polls at most 100 times at 50 ms, roughly five seconds, and stops early once the
            // count is reached.
            for (int i = 0; i < 100 && Received(To("sentinel")).Count < count; i++)
            {
                Thread.Sleep(50);
            }
            // An exact match, so an extra sentinel mail fails the test as surely as a missing one.
            Assert.Equal(count, Received(To("sentinel")).Count);
        }

        [Fact]
        public void SendEmail_OnRecurrenceCount_ToEachAddress_ResetNeedsFullCountAgain()
        {
            // The first row has count 2 and resets, so it mails both addresses on reports 2 and 4.
            // The second row has count 2 without reset, so it mails on report 2 and on every later
            // report.
            StartMonitor($"BlobRead,Fail,SendEmail,{To("a")}; {To("b")},2,true", $"BlobRead,Fail,SendEmail,{To("total")},2,false");
            try
            {
                Report(ValidationType.BlobRead, ValidationResult.Fail);
                // Report 1 has been handled by now, and its count of 1 is still below 2, so
                // nothing has gone to a.
                Drain(1);
                Assert.Empty(Received(To("a")));
                Report(ValidationType.BlobRead, ValidationResult.Fail);
                Report(ValidationType.BlobRead, ValidationResult.Fail);
                Drain(2);
                Assert.Single(Received(To("a")));
                Assert.Single(Received(To("b")));
                // The non-resetting row reached its count at report 2 and sent again at report 3.
                Assert.Equal(2, Received(To("total")).Count);
                Report(ValidationType.BlobRead, ValidationResult.Fail);
                Drain(3);
                // After the reset, reports 3 and 4 fill the count again, giving a second mail to
                // a.
                Assert.Equal(2, Received(To("a")).Count);

                var mail = Received(To("a"))[0];
                Assert.Equal("Validation Notification: Tests.Provider - BlobRead - Fail", (string)mail["personalizations"][0]["subject"]);
                // The same sender setting is read back directly in the Config test.
                Assert.Equal("monitor@test.local", (string)mail["from"]["email"]);
                Assert.Equal("text/html", (string)mail["content"][0]["type"]);
                var body = (string)mail["content"][0]["value"];
                Assert.Contains("Test Operation: BlobRead</p><p>Test Result: Fail", body);
                Assert.Contains("<tr><td>deviceId</td><td>\"dev-42\"</td></tr>", body);
                Assert.Contains("<tr><td>Exception</td><td>\"boom-out\"</td></tr>", body);
            }
            finally
            {
                ValidationMonitor.Monitor.StopMonitor();
            }
        }

        [Fact]
        public void NothingSent_ForUnmatchedOrDoNothing_OrWhileStopped_AndStopEndsThread()
        {
            // The DoNothing row carries an address to show the address alone sends nothing. The
            // Pass row differs from the reports below in result or type.
            StartMonitor($"SqlExecuteScalar,Fail,DoNothing,{To("nothing")},1,false", $"SqlExecuteScalar,Pass,SendEmail,{To("pass")},1,false");
            try
            {
                Report(ValidationType.SqlExecuteScalar, ValidationResult.Fail);
                // Same type as both rows, but a result neither row names.
                Report(ValidationType.SqlExecuteScalar, ValidationResult.ItemNotFound);
                Report(ValidationType.SqlExecuteReader, ValidationResult.Pass);
                Drain(1);
                Assert.Empty(Received(To("nothing")));
                Assert.Empty(Received(To("pass")));
            }
            finally
            {
                ValidationMonitor.Monitor.StopMonitor();
            }
            // The thread is in a private field, so reflection is used; Join returns false if it is
            // still alive after two seconds.
            var thread = (Thread)typeof(ValidationMonitor).GetField("monitorThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ValidationMonitor.Monitor);
            Assert.True(thread.Join(2000));
            Assert.False(ValidationMonitor.IsRunning);

            // Dropped while stopped: were it queued, a restart would handle it before the next report.
            Report(ValidationType.BlobWrite, ValidationResult.Fail, "while stopped");
            // No extra rows, only the sentinel.
            StartMonitor();
            try
            {
                // The count continues from the first run because _id is unchanged. The report made
                // while stopped is BlobWrite/Fail, which matches the sentinel row, so handling it
                // would make three.
                Drain(2);
                Assert.DoesNotContain(Received(To("sentinel")), m => ((string)m["content"][0]["value"]).Contains("Provider Message: while stopped"));
            }
            finally
            {
                ValidationMonitor.Monitor.StopMonitor();
            }
        }

        [Fact]
        public void RejectedSend_IsLogged_AndMonitorGoesOn()
        {
            // The recipient is not a valid address, so the send is rejected with a 400. The later
            // Drain shows the monitor still handles data after the failure.
            StartMonitor("BlobExistenceCheck,Fail,SendEmail,not-an-address,1,false");
            try
            {
                Report(ValidationType.BlobExistenceCheck, ValidationResult.Fail);
                Drain(1);
                Assert.Contains(_logger.Lines, l => l.StartsWith("Error ER Send: Emailer.Send:") && l.Contains("not-an-address failed (400)"));
            }
            finally
            {
                ValidationMonitor.Monitor.StopMonitor();
            }
        }

        [Fact]
        public void FailedCheck_ReportedByCloudConnectionTestClass_SendsTheRowsEmail()
        {
            StartMonitor($"IoTGetDeviceKey,UnexpectedException,SendEmail,{To("hub")},1,false");
            try
            {
                // The hub host is unique per test, and the device id is unknown, so
                // IsDevicePresent returns false and reports its own validation data.
                var registrar = new IoTDeviceRegistrar(_logger, DataConverter.MakeIotConnectonString($"hub-{_id}.azure-devices.test", Constants.ReadRegistryKeyName, "registry-key"));
                Assert.False(registrar.IsDevicePresent($"unknown-{_id}"));
                Drain(1);
                // Picks the one mail whose body names this device, since the row could also match
                // reports from other sources.
                var mail = Assert.Single(Received(To("hub")), m => ((string)m["content"][0]["value"]).Contains($"unknown-{_id}"));
                Assert.Equal("Validation Notification: IoTDeviceRegistrar.IsDevicePresent - IoTGetDeviceKey - UnexpectedException", (string)mail["personalizations"][0]["subject"]);
            }
            finally
            {
                ValidationMonitor.Monitor.StopMonitor();
            }
        }

        [Fact]
        public void DataWithoutCollections_IsMailed_AFailingSendIsLogged_AndMonitorGoesOn()
        {
            StartMonitor($"SWUpdateContent,Fail,SendEmail,{To("bare")},1,false", $"IoTSend,UnexpectedException,SendEmail,{To("send")},1,false");
            try
            {
                // All four collections are null, so the mail can only carry the provider message.
                ValidationMonitor.Monitor.Report(new ValidationData("Tests.Provider", ValidationType.SWUpdateContent, ValidationResult.Fail, null, null, null, null, "no data"));
                // A device without an id cannot connect; the send failure is reported with its message,
                // whose body stream does not serialize, so the e-mail for it fails.
                Assert.ThrowsAny<Exception>(() => new IoTClientImpersonator(_logger, $"hub-{_id}.azure-devices.test", "", "key").Send("id", new byte[] { 1 }));
                Drain(1);
                Assert.Contains("Provider Message: no data", (string)Assert.Single(Received(To("bare")))["content"][0]["value"]);
                // The logged failure is the monitor thread's own; Drain passing after it shows the
                // thread kept running.
                Assert.Contains(_logger.Lines, l => l.StartsWith("Error EX MonitorThread: Sending e-mail for validation data with Id"));
            }
            finally
            {
                ValidationMonitor.Monitor.StopMonitor();
            }
        }

        [Fact]
        public void ConstraintsAddedAndRemovedWhileDataIsHandled_MonitorGoesOn()
        {
            StartMonitor();
            var monitor = ValidationMonitor.Monitor;
            // A hundred DoNothing Fail rows; the Pass reports below match none of them, so only
            // the changing list is under test.
            var others = Enumerable.Range(0, 100).Select(i => new ValidationConstraint { ValidationType = ValidationType.SqlOpenConnection, ValidationResult = ValidationResult.Fail, Action = ValidationMonitorAction.DoNothing }).ToList();
            bool done = false;
            var changer = new Thread(() =>
            {
                // Volatile read and write make the loop see done from the test thread.
                while (!Volatile.Read(ref done))
                {
                    // The same instances are added and then removed on every pass, so the list
                    // keeps changing size while the monitor reads it.
                    others.ForEach(monitor.AddConstraint);
                    others.ForEach(monitor.RemoveConstraint);
                }
            });
            changer.Start();
            try
            {
                // Queued at once, so each is handled while the constraints change.
                for (int i = 0; i < 200; i++)
                {
                    monitor.Report(new ValidationData("Tests.Provider", ValidationType.SqlOpenConnection, ValidationResult.Pass, null, null, null, null, "passed"));
                }
                Drain(1);
            }
            finally
            {
                Volatile.Write(ref done, true);
                // The changer is joined before StopMonitor, so nothing changes constraints after
                // the monitor stops.
                changer.Join();
                ValidationMonitor.Monitor.StopMonitor();
            }
        }

        [Fact]
        public void Log_WritesPrefixAndCaller_InfoSwitchesOffAndOn_EndTimesFromStart()
        {
            var log = new DWLoggerLog(_logger);
            log.Info("one");
            // I("hidden") below produces no line while Info is suppressed, and W still does.
            log.SuppressInfo();
            log.I("hidden");
            log.W("careful");
            // After the toggle, Info is on again, as the START line written by S shows.
            Assert.False(log.ToggleInfo());
            log.Ex(new InvalidOperationException("boom"), "failed");
            // Moving the start value back 250 makes E report at least 250 ms elapsed; the regex
            // allows 250 to 299.
            log.E(log.S() - 250);
            // The null argument becomes an empty field, giving the trailing comma.
            log.CsvOut("a", 1, null);
            // Each line is the level, the tag and then the calling method's name, taken from this
            // test.
            Assert.Equal(new[] { "Info I Log_WritesPrefixAndCaller_InfoSwitchesOffAndOn_EndTimesFromStart: one", "Warning W Log_WritesPrefixAndCaller_InfoSwitchesOffAndOn_EndTimesFromStart: careful",
                "Error EX Log_WritesPrefixAndCaller_InfoSwitchesOffAndOn_EndTimesFromStart: failed: boom", "Info START Log_WritesPrefixAndCaller_InfoSwitchesOffAndOn_EndTimesFromStart" }, _logger.Lines.Take(4));
            Assert.Matches(@"^Info END Log_WritesPrefixAndCaller_InfoSwitchesOffAndOn_EndTimesFromStart \(2[5-9]\d ms\)$", _logger.Lines.ElementAt(4));
            Assert.Equal("Info a,1,", _logger.Lines.Last());
        }

        [Fact]
        public void Config_ReadsSettingsWhateverTheCase_ConvertsThem_MissingIsZeroOnlyWhenAsked()
        {
            var config = new AppSettingsConfig();
            // The key is found though written in capitals, so lookup ignores case.
            Assert.Equal("monitor@test.local", config["SENDGRIDVALIDATIONNOTIFICATIONFROMEMAIL"]);
            Assert.Equal(500, config.Int("DeviceReceiveTimeoutInMS"));
            Assert.Equal(500.0, config.Double("devicereceivetimeoutinms", false));
            Assert.Equal(20m, config.Decimal("PortsPollingIntervalInMS"));
            Assert.Equal(5080, config.Uri("WebApiBaseUrl").Port);
            // With the flag true a missing key gives zero, and without it an
            // ArgumentException-derived error is thrown.
            Assert.Equal(0, config.Int("NoSuchSetting", true));
            Assert.ThrowsAny<ArgumentException>(() => config.Int("NoSuchSetting"));
            Assert.Contains(new KeyValuePair<string, string>("sendgridApiKey", "SG.test-key"), config);
            Assert.EndsWith("testhost.dll.config", config.ConfigFile);
        }

        /// <summary>
        /// A ConcurrentQueue, because the monitor thread writes lines while the test thread reads
        /// them.
        /// </summary>
        sealed class ListLogger : IDWLogger
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            public void LogDebug(string message) => Lines.Enqueue("Debug " + message);
            public void LogInfo(string message) => Lines.Enqueue("Info " + message);
            public void LogWarning(string message) => Lines.Enqueue("Warning " + message);
            public void LogError(string message) => Lines.Enqueue("Error " + message);
        }
    }
}
