using System;
using System.IO;
using System.Text;

namespace SoftwareLicenseGenerator
{
    /// <summary>
    /// Symmetric stream transform (RC4 style) of the licence file text.
    /// The same call with the same key encrypts and decrypts.
    /// </summary>
    public class AraCrypt
    {
        /// <summary>
        /// The text of a file, at most maxLen characters, or null when it cannot be read.
        /// </summary>
        public static string loadFile(string fileName, int maxLen)
        {
            try
            {
                string text = File.ReadAllText(fileName).Trim();
                return text.Length > maxLen ? text.Substring(0, maxLen) : text;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Hex digits to a string holding one character per byte.
        /// </summary>
        public static string HexToBin(string hex)
        {
            StringBuilder bin = new StringBuilder(hex.Length / 2);
            for (int i = 0; i + 1 < hex.Length; i += 2)
                bin.Append((char)Convert.ToByte(hex.Substring(i, 2), 16));
            return bin.ToString();
        }

        public string BinaryTransform(string key, string data)
        {
            byte[] s = new byte[256];
            for (int i = 0; i < s.Length; i++)
                s[i] = (byte)i;
            for (int i = 0, j = 0; i < s.Length; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 0xff;
                swap(s, i, j);
            }
            StringBuilder result = new StringBuilder(data.Length);
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 0xff;
                j = (j + s[i]) & 0xff;
                swap(s, i, j);
                result.Append((char)(data[n] ^ s[(s[i] + s[j]) & 0xff]));
            }
            return result.ToString();
        }

        private static void swap(byte[] s, int i, int j)
        {
            byte tmp = s[i];
            s[i] = s[j];
            s[j] = tmp;
        }
    }
}
