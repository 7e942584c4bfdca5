namespace DistributorWave.Model
{
    public class DeviceHelper
    {
        /// <summary>
        /// Example: 0x11223344 becomes 0x44332211; applying it twice gives back the input.
        /// </summary>
        public static uint SwapEndian4(uint x)
        {
            // Reverse the byte order of a 32-bit value
            return (x << 24) | ((x << 8) & 0x00FF0000) | ((x >> 8) & 0x0000FF00) | (x >> 24);
        }
    }
}
