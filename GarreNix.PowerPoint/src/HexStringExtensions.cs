/*
 * Converts bytes to lowercase two-digit hex and back; parsing takes character pairs, so an odd
 * last character is ignored and a non-hex pair throws FormatException.
 */
using System;
using System.Linq;

namespace GarreNix
{
    public static class HexStringExtensions
    {
        public static string ToHexString(this byte[] self)
        {
            return string.Concat(self.Select(o => o.ToString("x2")));
        }

        public static byte[] HexStringToByteArray(this string self)
        {
            return Enumerable.Range(0, self.Length / 2)
                .Select(i => Convert.ToByte(self.Substring(i * 2, 2), 16))
                .ToArray();
        }
    }
}
