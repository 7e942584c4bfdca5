namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// An interface that is implemented by an object used to pass context about the execuction environment to a method.  This
    /// object provides connectivity information about configuration, log, and command line arguments.
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// The log object to which informational, warning, errors, and exceptions are logged.
        /// </summary>
        /// <value>
        /// The log object.
        /// </value>
        ILog Log { get; set; }

        /// <summary>
        /// The configuration object, currently the local machine app.config file but in the future potentially also a remote configuration store.
        /// </summary>
        /// <value>
        /// The configuration object.
        /// </value>
        IConfig Config { get; set; }

        /// <summary>
        /// Gets an object that permits access to the command line arguments for the utility.
        /// </summary>
        /// <value>
        /// The command line arguments.
        /// </value>
        ICommandLineArgs CommandLineArgs { get; set; }
    }
}
