using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using AldaNia.ConnectivityModel;
using AldaNia.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AldaNia.Tests
{
    /// <summary>
    /// The validation monitor with constraints read from a CSV file; mail goes to stubs/Cloud's SendGrid route.
    /// Each test adds a sentinel constraint (BlobWrite/Fail, count 1): its mail arriving shows that the data
    /// reported before it has been handled.
    /// </summary>
    public class ValidationMonitorTests
    {
        static readonly HttpClient _http = new HttpClient();
        readonly string _id = Guid.NewGuid().ToString("N");
        readonly TestLog _log = new TestLog();

        string To(string name) => $"{name}-{_id}@test.local";

        Context StartMonitor(params string[] rows)
        {
            var csv = Path.Combine(Path.GetTempPath(), $"constraints-{_id}.csv");
            File.WriteAllLines(csv, new[] { "ValidationType,ValidationResult,Action,ActionData,RecurrenceCount,ResetEachRecurrence" }
                .Concat(rows).Append($"BlobWrite,Fail,SendEmail,{To("sentinel")},1,false"));
            var context = new Context { Log = _log, Config = new TestConfig() };
            ValidationMonitor.Monitor.StartMonitor(context, CancellationToken.None, ValidationConstraint.ReadFromFile(_log, csv));
            File.Delete(csv);
            return context;
        }

        static void Report(ValidationType type, ValidationResult result, string message = "it failed") =>
            ValidationMonitor.Monitor.Report(new ValidationData("Tests.Provider", type, result, new[] { "deviceId" }, new object[] { "dev-42" }, new[] { "Exception" }, new object[] { "boom-out" }, message));

        static List<JObject> Received(string to) =>
            JArray.Parse(_http.GetStringAsync(AppConfig.ReadSendGridHost().TrimEnd('/') + "/v3/mail/received").Result)
                .Cast<JObject>().Where(m => (string)m["personalizations"][0]["to"][0]["email"] == to).ToList();

        /// <summary>Reports sentinel data and waits until its mail number <paramref name="count"/> arrives.</summary>
        void Drain(int count)
        {
            Report(ValidationType.BlobWrite, ValidationResult.Fail);
            for (int i = 0; i < 100 && Received(To("sentinel")).Count < count; i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(count, Received(To("sentinel")).Count);
        }

        [Fact]
        public void SendEmail_OnRecurrenceCount_ToEachAddress_ResetNeedsFullCountAgain()
        {
            StartMonitor($"BlobRead,Fail,SendEmail,{To("a")}; {To("b")},2,true", $"BlobRead,Fail,SendEmail,{To("total")},2,false");
            try
            {
                Report(ValidationType.BlobRead, ValidationResult.Fail);
                Drain(1);
                Assert.Empty(Received(To("a")));
                Report(ValidationType.BlobRead, ValidationResult.Fail);
                Report(ValidationType.BlobRead, ValidationResult.Fail);
                Drain(2);
                Assert.Single(Received(To("a")));
                Assert.Single(Received(To("b")));
                Assert.Equal(2, Received(To("total")).Count);
                Report(ValidationType.BlobRead, ValidationResult.Fail);
                Drain(3);
                Assert.Equal(2, Received(To("a")).Count);

                var mail = Received(To("a"))[0];
                Assert.Equal("Validation Notification: Tests.Provider - BlobRead - Fail", (string)mail["personalizations"][0]["subject"]);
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
            StartMonitor($"SqlExecuteScalar,Fail,DoNothing,{To("nothing")},1,false", $"SqlExecuteScalar,Pass,SendEmail,{To("pass")},1,false");
            try
            {
                Report(ValidationType.SqlExecuteScalar, ValidationResult.Fail);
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
            var thread = (Thread)typeof(ValidationMonitor).GetField("monitorThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ValidationMonitor.Monitor);
            Assert.True(thread.Join(2000));
            Assert.False(ValidationMonitor.IsRunning);

            // Dropped while stopped: were it queued, a restart would handle it before the next report.
            Report(ValidationType.BlobWrite, ValidationResult.Fail, "while stopped");
            StartMonitor();
            try
            {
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
            StartMonitor("BlobExistenceCheck,Fail,SendEmail,not-an-address,1,false");
            try
            {
                Report(ValidationType.BlobExistenceCheck, ValidationResult.Fail);
                Drain(1);
                Assert.Contains(_log.Lines, l => l.StartsWith("ER Emailer.Send:") && l.Contains("not-an-address failed (400)"));
            }
            finally
            {
                ValidationMonitor.Monitor.StopMonitor();
            }
        }

        sealed class TestLog : ILog
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            public void BeginScope() { }
            public void EndScope() { }
            public int S(string caller = "") => Environment.TickCount;
            public void E(int startTick, string caller = "") { }
            public void I(string text, string caller = "") => Lines.Enqueue("I " + text);
            public void Info(string text, string caller = "") => I(text);
            public void Er(string text, string caller = "") => Lines.Enqueue("ER " + text);
            public void Error(string text, string caller = "") => Er(text);
            public void W(string text, string caller = "") => Lines.Enqueue("W " + text);
            public void Warning(string text, string caller = "") => W(text);
            public void Ex(Exception ex, string text, string caller = "") => Lines.Enqueue($"EX {text}: {ex.Message}");
            public void Exception(Exception ex, string text, string caller = "") => Ex(ex, text);
            public void CsvOut(params object[] args) { }
            public void Flush() { }
            public void SuppressInfo() { }
            public bool ToggleInfo() => false;
        }

        sealed class TestConfig : IConfig
        {
            readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["sendgridApiKey"] = "SG.test-key",
                [Constants.SendGridValidationNotificationFromEmail] = "monitor@test.local",
                [Constants.SendGridValidationNotificationFromEmailName] = "Validation Monitor",
            };
            public string ConfigFile => null;
            public string this[string key] => _values.TryGetValue(key, out var value) ? value : null;
            public string String(string key) => this[key];
            public int Int(string key, bool zeroIfNotFound = false) => throw new NotSupportedException();
            public decimal Decimal(string key, bool zeroIfNotFound = false) => throw new NotSupportedException();
            public double Double(string key, bool zeroIfNotFound) => throw new NotSupportedException();
            public Uri Uri(string key) => throw new NotSupportedException();
            public string SqlConnectionString(string name) => throw new NotSupportedException();
            public string SqlConnectionString(string templateName, string serverName, string dbName, string username, string password) => throw new NotSupportedException();
            public string BlobConnectionString(string templateName, string accountName, string accountKey) => throw new NotSupportedException();
            public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _values.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
