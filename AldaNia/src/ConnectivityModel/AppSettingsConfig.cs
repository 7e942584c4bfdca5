/*
 * Reads settings from the appSettings section of the executable's config file and converts them to
 * numbers, URIs and filled-in connection string templates. Every lookup goes through the indexer,
 * which returns null for a missing key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// The configuration of the Cloud Connection Test classes and the validation monitor: the
    /// appSettings of the program's config file.
    /// </summary>
    public class AppSettingsConfig : IConfig
    {
        /// <summary>
        /// This is the path of the executable's config file, which is opened again on each read.
        /// </summary>
        public string ConfigFile => ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;

        public string this[string key] => ConfigurationManager.AppSettings[key];

        public string String(string key) => this[key];

        public int Int(string key, bool zeroIfNotFound = false)
        {
            var value = this[key];
            // A missing key with zeroIfNotFound gives 0. Without that flag, null reaches int.Parse
            // and throws ArgumentNullException. The invariant culture makes parsing the same on
            // every machine locale.
            return value == null && zeroIfNotFound ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public decimal Decimal(string key, bool zeroIfNotFound = false)
        {
            var value = this[key];
            // With the invariant culture "1.5" parses as 1.5 even where the local decimal
            // separator is a comma.
            return value == null && zeroIfNotFound ? 0 : decimal.Parse(value, CultureInfo.InvariantCulture);
        }

        public double Double(string key, bool zeroIfNotFound)
        {
            var value = this[key];
            return value == null && zeroIfNotFound ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }

        public Uri Uri(string key) => new Uri(this[key]);

        public string SqlConnectionString(string name) => this[name];

        public string SqlConnectionString(string templateName, string serverName, string dbName, string username, string password)
        {
            // The template value fills placeholders {0} to {3} with the server, database, user
            // name and password, in that order.
            return string.Format(this[templateName], serverName, dbName, username, password);
        }

        public string BlobConnectionString(string templateName, string accountName, string accountKey)
        {
            // The template fills {0} with the account name and {1} with the account key.
            return string.Format(this[templateName], accountName, accountKey);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            var settings = ConfigurationManager.AppSettings;
            // The settings are read afresh at each enumeration, giving one pair per key in the
            // section's order.
            return settings.AllKeys.Select(key => new KeyValuePair<string, string>(key, settings[key])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
