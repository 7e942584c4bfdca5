namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// An interface that is implemented by classes that provide the command line arguments the executable was run with
    /// </summary>
    public interface ICommandLineArgs
    {
        /// <summary>
        /// Gets the value of a command line property.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <returns>The value of the command line property</returns>
        string GetPropertyValue(string argumentName);

        /// <summary>
        /// Gets a switch value.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <returns>the value of the switch provided or false if not present</returns>
        bool GetSwitchValue(string argumentName);

        /// <summary>
        /// Gets the int value of the property.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <returns>the value represented by the agument parsed to integer</returns>
        int GetPropertyValueAsInt(string argumentName);

        /// <summary>
        /// Gets the long integer value of the property.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <returns>the value represented by the agument parsed to a long integer</returns>
        long GetPropertyValueAsLong(string argumentName);
    }
}
