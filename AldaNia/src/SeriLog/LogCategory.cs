/*
 * Four logging levels with fixed numeric values 0 to 3 in declaration order.
 */
namespace AldaNia.SeriLog
{
    public enum LogCategory
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
