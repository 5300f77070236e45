/*
 * Extension method that decodes Base64 text to bytes; malformed text throws FormatException.
 */
using System;

namespace Helper
{
    public static class EncodeExtensions
    {
        public static byte[] DecodeBase642ByteArray(this string base64)
        {
            return Convert.FromBase64String(base64);
        }
    }
}
