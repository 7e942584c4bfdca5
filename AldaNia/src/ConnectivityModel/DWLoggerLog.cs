/*
 * Implements ILog on top of IDWLogger. Each entry is a tag (START, END, I, ER, W or EX), the
 * calling member's name, which CallerMemberName fills in, and the text. The long-named methods
 * forward to the short ones and pass the caller along, so the logged name stays that of the
 * original caller. Only informational entries can be switched off; scopes and Flush do nothing.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using AldaNia.SeriLog;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// The log of the Cloud Connection Test classes and the validation monitor, written through the
    /// program's <see cref="IDWLogger"/>: each entry is its prefix, the caller's name and the text.
    /// </summary>
    public class DWLoggerLog : ILog
    {
        private readonly IDWLogger _logger;
        private bool _infoSuppressed;

        public DWLoggerLog(IDWLogger logger)
        {
            _logger = logger;
        }

        public void BeginScope()
        {
        }

        public void EndScope()
        {
        }

        public int S([CallerMemberName] string caller = "")
        {
            _logger.LogInfo($"START {caller}");
            // The returned tick count is meant to be passed to E. For example, S returns 1000 and
            // E called at tick 1250 logs "END caller (250 ms)".
            return Environment.TickCount;
        }

        public void E(int startTick, [CallerMemberName] string caller = "")
        {
            _logger.LogInfo($"END {caller} ({Environment.TickCount - startTick} ms)");
        }

        public void I(string text, [CallerMemberName] string caller = "")
        {
            if (!_infoSuppressed)
            {
                _logger.LogInfo($"I {caller}: {text}");
            }
        }

        /// <summary>
        /// Passing caller explicitly keeps the original caller's name instead of "Info".
        /// </summary>
        public void Info(string text, [CallerMemberName] string caller = "") => I(text, caller);

        public void Er(string text, [CallerMemberName] string caller = "")
        {
            _logger.LogError($"ER {caller}: {text}");
        }

        public void Error(string text, [CallerMemberName] string caller = "") => Er(text, caller);

        public void W(string text, [CallerMemberName] string caller = "")
        {
            _logger.LogWarning($"W {caller}: {text}");
        }

        public void Warning(string text, [CallerMemberName] string caller = "") => W(text, caller);

        public void Ex(Exception ex, string text, [CallerMemberName] string caller = "")
        {
            // Only the exception's Message is logged; its type and stack trace are dropped.
            _logger.LogError($"EX {caller}: {text}: {ex.Message}");
        }

        public void Exception(Exception ex, string text, [CallerMemberName] string caller = "") => Ex(ex, text, caller);

        public void CsvOut(params object[] args)
        {
            // Each argument is converted with Convert.ToString, so a null argument becomes an
            // empty field. For example, (1, null, "a") logs "1,,a".
            _logger.LogInfo(string.Join(",", args.Select(arg => Convert.ToString(arg))));
        }

        public void Flush()
        {
        }

        public void SuppressInfo()
        {
            _infoSuppressed = true;
        }

        public bool ToggleInfo()
        {
            _infoSuppressed = !_infoSuppressed;
            // The returned value is the new state: true means informational entries are now
            // suppressed.
            return _infoSuppressed;
        }
    }
}
