using System;
using System.IO;
using System.Security.Cryptography;

namespace TorritixSecurityManager
{
    /// <summary>
    /// Accepts a file only when the first word of the file's ".sign" file is the hex SHA-256
    /// digest of its bytes, as "sha256sum f > f.sign" writes it
    /// </summary>
    public class Secure : ISecurity
    {
        #region ISecurity Members

        /// <summary>
        /// False when the ".sign" file is missing, empty or holds another digest. Case is ignored.
        /// </summary>
        public bool Verify(string strFile)
        {
            string strSignFile = strFile + ".sign";
            if (!File.Exists(strSignFile))
            {
                return false;
            }

            string[] arrWords = File.ReadAllText(strSignFile).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (arrWords.Length == 0)
            {
                return false;
            }

            return string.Equals(arrWords[0], GetDigest(strFile), StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Private Functions

        private static string GetDigest(string strFile)
        {
            using (SHA256 sha256 = SHA256.Create())
            using (FileStream stream = File.OpenRead(strFile))
            {
                return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "");
            }
        }

        #endregion
    }
}
