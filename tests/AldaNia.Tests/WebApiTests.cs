using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using AldaNia.Model;
using AldaNia.SeriLog;
using AldaNia.Service;
using Xunit;

namespace AldaNia.Tests
{
    /// <summary>
    /// The back end's web API, config server and blob storage as the services call them, on stubs/Cloud
    /// (started by .ci/test) and the SQL Server stand-in; each test puts its own data there.
    /// </summary>
    public class WebApiTests
    {
        static readonly HttpClient _http = new HttpClient { BaseAddress = new Uri(AppConfig.ReadWebApiBaseUrl()) };
        readonly ListLogger _logger = new ListLogger();

        [Fact]
        public void GetUserFromCloudDB_KnownAndUnknownEmail_HttpErrorLoggedAndRethrown()
        {
            string email = $"user-{Guid.NewGuid():N}@test.local";
            _http.PostAsJsonAsync("stub/users", new { Emailid = email, FirstName = "Ada", LastName = "Lee", Company = "Acme" }).Result.EnsureSuccessStatusCode();
            var service = new UserService(_logger);

            User known = service.GetUserFromCloudDB(email.ToUpperInvariant());
            User unknown = service.GetUserFromCloudDB("nobody-" + email);

            Assert.Equal((true, email, "Ada", "Lee", "Acme"), (known.isUserExists, known.Emailid, known.FirstName, known.LastName, known.Company));
            Assert.False(unknown.isUserExists);
            Assert.Throws<HttpRequestException>(() => service.GetUserFromCloudDB(null));
            Assert.Contains(_logger.Errors, e => e.Contains("400"));
        }

        private class ListLogger : IDWLogger
        {
            public readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();

            public void LogDebug(string message) { }
            public void LogInfo(string message) { }
            public void LogWarning(string message) { }
            public void LogError(string message) => Errors.Enqueue(message);
        }
    }
}
