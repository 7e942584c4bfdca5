/*
 * Log severity levels, numbered from zero in declared order, Info through Exception.
 */
using System;

namespace AldaNia.ConnectivityModel
{
    public enum LogType
    {
        Info,
        Warning,
        Error,
        Exception
    }
}
