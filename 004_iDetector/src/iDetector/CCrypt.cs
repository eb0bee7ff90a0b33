using System;
using System.Text;

namespace iDetector
{
    /// <summary>
    /// Encrypt/Decrypt pair for the credentials stored in MySQL.ini: the UTF-8 bytes are
    /// XOR-ed with a fixed key and written as Base64.
    /// </summary>
    public static class CCrypt
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("iDetector.MACDispatch");

        public static string Encrypt(string plain)
        {
            if (string.IsNullOrEmpty(plain))
                return "";
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(plain)));
        }

        /// <summary>An empty or unreadable value decrypts to "", so the user is asked again.</summary>
        public static string Decrypt(string cipher)
        {
            if (string.IsNullOrEmpty(cipher))
                return "";
            try
            {
                return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(cipher)));
            }
            catch (FormatException)
            {
                return "";
            }
        }

        private static byte[] Xor(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] ^= Key[i % Key.Length];
            return data;
        }
    }
}
