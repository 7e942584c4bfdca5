using System;
using System.Collections.Generic;
using System.Linq;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// An interface that is implemented by an observer of database name change.
    /// </summary>
    public interface IDatabaseNameChangeObserver
    {
        /// <summary>
        /// observer the database change.
        /// </summary>
        void DatabaseNameChanged();
    }

    /// <summary>
    /// An interface that is implemented by classes that provide configuration.  Most notable among these are configuration
    /// management information and storage connectivity information.
    /// </summary>
    public interface IConfig : IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Gets the configuration file containing the configuration items
        /// </summary>
        string ConfigFile { get; }

        /// <summary>
        /// Gets the configuration item with the specified key (case insensitive).
        /// </summary>
        /// <value>
        /// The configuration value as a string
        /// </value>
        /// <param name="key">The key.</param>
        /// <returns>the value of the configuration item with that key</returns>
        string this[string key] { get; }

        /// <summary>
        /// Gets the configuration item as a string.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>the value of the configuration item with that key</returns>
        string String(string key);

        /// <summary>
        /// Gets the configuration item as an integer.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="zeroIfNotFound">if set to <c>true</c> zero is returned if the parameter key is not found.</param>
        /// <returns>
        /// the value of the configuration item with that key
        /// </returns>
        int Int(string key, bool zeroIfNotFound = false);


        /// <summary>
        /// Gets the configuration item as a decimal.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="zeroIfNotFound">if set to <c>true</c> zero is returned if the parameter key is not found.</param>
        /// <returns>
        /// the value of the configuration item with that key
        /// </returns>
        decimal Decimal(string key, bool zeroIfNotFound = false);

        /// <summary>
        /// Gets the configuration item as a double.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="zeroIfNotFound">if set to <c>true</c> zero is returned if the parameter key is not found.</param>
        /// <returns>
        /// the value of the configuration item with that key
        /// </returns>
        double Double(string key, bool zeroIfNotFound);

        /// <summary>
        /// Gets the uri.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>the Uri based on the value in the configuration item with that key</returns>
        Uri Uri(string key);

        /// <summary>
        /// Gets the SQL connection string.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>a SqlServer connection string based on the templted stored in the configuration item.</returns>
        string SqlConnectionString(string name);

        /// <summary>
        /// Gets the SQL connection string.  This method will create a connection string using the
        /// specified connection string template.
        /// </summary>
        /// <param name="templateName">Name of the template.</param>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="dbName">Name of the database.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>a database connection string constructoed from the provided the parameters</returns>
        string SqlConnectionString(string templateName, string serverName, string dbName, string username, string password);

        /// <summary>
        /// Gets the BLOB connection string.  This method will create a connection string for a blob using the
        /// specified connection string template.
        /// </summary>
        /// <param name="templateName">Name of the template.</param>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="accountKey">The account key.</param>
        /// <returns>a blob connection string constructoed from the provided the parameters</returns>
        string BlobConnectionString(string templateName, string accountName, string accountKey);
    }
}
