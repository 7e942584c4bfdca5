/*
 * Byte-order helper for 32-bit unsigned values.
 */
namespace AldaNia.Model
{
    public class DeviceHelper
    {
        /// <summary>
        /// Reverses the byte order, e.g. 0x11223344 becomes 0x44332211.
        /// </summary>
        public static uint SwapEndian4(uint x)
        {
            return (((x) << 24) |
            (((x) << 8) & 0x00ff0000) |
            (((x) >> 8) & 0x0000ff00) |
            ((x) >> 24));
        }
    }
}
