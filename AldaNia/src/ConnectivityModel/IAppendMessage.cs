namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// An interface that is implemented by classes that provide logging.
    /// </summary>
    public interface IAppendMessage
    {
        /// <summary>
        /// Clear the content of the log/textbox
        /// </summary>
        void ClearContent();
        /// <summary>
        /// Append a text line to the log
        /// </summary>
        /// <param name="text">the text to be appended</param>
        void AppendTextLine(string text);
    }
}
