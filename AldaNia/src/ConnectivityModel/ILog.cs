using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// An interface that is implemented by classes that provide logging.  Typically there are multiple implementations
    /// of this interface for the various kinds of logging that are supported.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Begin scope used in Using
        /// </summary>
        void BeginScope();
        /// <summary>
        /// Ends the scope.
        /// </summary>
        void EndScope();
        /// <summary>
        /// Write an entry into the log of start code at <paramref name="caller"/> with START prefix and return the Environment.TickCount for E(int, string) use.
        /// </summary>
        /// <param name="caller">Name of the caller</param>
        int S([CallerMemberName] string caller = "");
        /// <summary>
        /// Write an entry into the log noting end of <paramref name="caller"/> with the prefix END and time elapsed since passed tick count.
        /// </summary>
        /// <param name="startTick">The start tick obtained by calling S(caller) at the beginning of the method</param>
        /// <param name="caller">Name of the caller</param>
        void E(int startTick, [CallerMemberName] string caller = "");
        /// <summary>
        /// Write an entry into the log with the prefix I (informational).
        /// </summary>
        /// <param name="text">The text to be written.</param>
        /// <param name="caller">Name of the caller</param>
        void I(string text, [CallerMemberName] string caller = "");
        /// <summary>
        /// Write an entry into the log with the prefix I (informational)
        /// </summary>
        /// <param name="text">The text to be written.</param>
        /// <param name="caller">Name of the caller</param>
        void Info(string text, [CallerMemberName] string caller = "");
        /// <summary>
        /// Write an entry into the log with the prefix ER (error).
        /// </summary>
        /// <param name="text">The text to be written.</param>
        /// <param name="caller">Name of the caller</param>
        void Er(string text, [CallerMemberName] string caller = "");
        /// <summary>
        /// Write an entry into the log with the prefix ER (error).
        /// </summary>
        /// <param name="text">The text to be written.</param>
        /// <param name="caller">Name of the caller</param>
        void Error(string text, [CallerMemberName] string caller = "");
        /// <summary>
        /// Write an entry into the log with the prefix W (warning).
        /// </summary>
        /// <param name="text">The text to be written.</param>
        /// <param name="caller">Name of the caller</param>
        void W(string text, [CallerMemberName] string caller = "");
        /// <summary>
        /// Write an entry into the log with the prefix W (warning).
        /// </summary>
        /// <param name="text">The text to be written.</param>
        /// <param name="caller">Name of the caller</param>
        void Warning(string text, [CallerMemberName] string caller = "");
        /// <summary>
        /// Write an entry into the log with the prefix EX (exception).
        /// </summary>
        /// <param name="ex">the exception message to be written</param>
        /// <param name="text">Additional text to be written</param>
        /// <param name="caller">Name of the caller</param>
        void Ex(Exception ex, string text, [CallerMemberName] string caller = "");
        /// <summary>
        /// Write an entry into the log with the prefix EX (exception).
        /// </summary>
        /// <param name="ex">the exception message to be written</param>
        /// <param name="text">Additional text to be written</param>
        /// <param name="caller">Name of the caller</param>
        void Exception(Exception ex, string text, [CallerMemberName] string caller = "");
        /// <summary>
        /// Write an entry into CSV log.
        /// </summary>
        /// <param name="args">Arguments.</param>
        void CsvOut(params object[] args);
        /// <summary>
        /// Flushes this instance.
        /// </summary>
        void Flush();
        /// <summary>
        /// Suppresses the "I" Log
        /// </summary>
        void SuppressInfo();
        /// <summary>
        /// Toggles the "I" Log from suppressed and not suppressed.
        /// </summary>
        /// <returns>true if suppressed</returns>
        bool ToggleInfo();
    }
}
