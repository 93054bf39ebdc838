using System;

namespace Fresh.Util
{
    /// <summary>
    /// Hex text of bytes: upper-case, two digits a byte, no separators.
    /// </summary>
    public static class HexExtensions
    {
        public static string ToHexString(this byte[] bytes) => Convert.ToHexString(bytes);

        public static byte[] ToByteArray(this string hex) => Convert.FromHexString(hex);
    }
}
