using System;
using System.Text;

namespace Garlatix
{
    /// <summary>
    /// Reversible encoding of the saved files (Server.dat, AppSettings.dat, OptionSettings.dat):
    /// each byte is XORed with a key stream that depends on its position, so the same call
    /// restores it. It keeps the files from being read as plain text; it is not encryption.
    /// </summary>
    public static class ByteArrayObfuscationHelper
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("lordaTra.MediaTransporter");

        public static byte[] Encrypt(byte[] data)
        {
            return Transform(data);
        }

        public static byte[] Decrypt(byte[] data)
        {
            return Transform(data);
        }

        private static byte[] Transform(byte[] data)
        {
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ Key[i % Key.Length] ^ (byte)(i * 31));
            }

            return result;
        }
    }

    /// <summary>
    /// Reversible encoding of a string (the device passwords in Server.dat): the UTF-8 bytes
    /// encoded as above, then Base64 so the result is XML-safe text.
    /// </summary>
    public static class StringObfuscationHelper
    {
        public static string Encrypt(string text)
        {
            return Convert.ToBase64String(ByteArrayObfuscationHelper.Encrypt(Encoding.UTF8.GetBytes(text)));
        }

        public static string Decrypt(string text)
        {
            return Encoding.UTF8.GetString(ByteArrayObfuscationHelper.Decrypt(Convert.FromBase64String(text)));
        }
    }
}
