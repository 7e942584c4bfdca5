namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// The execution context handed to a method: the log, configuration and command line arguments
    /// supplied by its caller.
    /// </summary>
    public class Context : IContext
    {
        /// <summary>
        /// The log object to which informational, warning, errors, and exceptions are logged.
        /// </summary>
        public ILog Log { get; set; }

        /// <summary>
        /// The configuration object.
        /// </summary>
        public IConfig Config { get; set; }

        /// <summary>
        /// The command line arguments.
        /// </summary>
        public ICommandLineArgs CommandLineArgs { get; set; }
    }
}
