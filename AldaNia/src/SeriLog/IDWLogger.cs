/*
 * Contract for writing a text message at one of four logging levels.
 */
namespace AldaNia.SeriLog
{
    public interface IDWLogger
    {
        void LogDebug(string message);
        void LogInfo(string message);
        void LogWarning(string message);
        void LogError(string message);
    }
}
