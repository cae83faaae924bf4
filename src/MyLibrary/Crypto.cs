/*
 * Produces lowercase hexadecimal digests: SHA1 of a string's UTF-8 bytes and MD5 of a file's
 * contents, both formatted by the shared hex helper.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MyLibrary
{
    public static class Crypto
    {
        /// <summary>
        /// Вычисление хеша SHA1
        /// </summary>
        /// <param name="str">Входная строка</param>
        /// <returns>Хеш</returns>
        public static string SHA1Hex(string str)
        {
            var bytesToHash = Encoding.UTF8.GetBytes(str);
            return HexStringFromBytes(SHA1.Create().ComputeHash(bytesToHash));
        }

        public static string Md5Hex(string fileName)
        {
            // A missing file yields null, which never equals a non-null expected checksum, so
            // UpdateItem treats it as changed.
            if (!File.Exists(fileName)) 
                return null;

            string result;

            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var CSP = new MD5CryptoServiceProvider();
                result = HexStringFromBytes(CSP.ComputeHash(fs));
                fs.Close();
            }

            return result;
        }

        public static string HexStringFromBytes(byte[] bytes)
        {
            var sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Each byte becomes two lowercase digits, so a 16-byte MD5 gives 32 characters and
                // a 20-byte SHA1 gives 40.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

    }
}
