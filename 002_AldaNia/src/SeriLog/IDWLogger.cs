using System.IO.Ports;
using System.Net.NetworkInformation;
using DistributorWave.Model;
using AldaNia.Model;
using static AldaNia.Model.WirelessUpArgs;
using L = AldaNia.SeriLog.Logger;
using Color = System.Windows.Media.Color;

namespace AldaNia.SeriLog
{
    /// <summary>
    /// Minimal logging contract with one method per severity, matching the levels in LogCategory.
    /// </summary>
    public interface IDWLogger
    {
        void LogDebug(string message);
        void LogInfo(string message);
        void LogWarning(string message);
        void LogError(string message);
    }
}
