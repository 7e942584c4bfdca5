using System;

namespace AldaNia.ConnectivityModel
{
    /// <summary>
    /// Conversions between the program's values and their text or byte forms.
    /// </summary>
    public static class DataConverter
    {
        /// <summary>
        /// The name of an enum value (its number when the value has no name).
        /// </summary>
        /// <param name="value">The enum value</param>
        /// <returns>The name of the value</returns>
        public static string EnumName(Enum value)
        {
            return Enum.GetName(value.GetType(), value) ?? value.ToString();
        }
    }
}
