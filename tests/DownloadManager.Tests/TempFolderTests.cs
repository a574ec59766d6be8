using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DownloadManager.Tests
{
    /// <summary>
    /// Gives each test a new temp folder and deletes it afterwards
    /// </summary>
    public abstract class TempFolderTests : IDisposable
    {
        #region Protected members

        protected string m_strFolder;

        #endregion

        #region C#-Tors & D#-Tors

        protected TempFolderTests()
        {
            m_strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_strFolder);
        }

        public virtual void Dispose()
        {
            Directory.Delete(m_strFolder, true);
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Writes the text to a file of the temp folder and returns its path
        /// </summary>
        protected string WriteFile(string strName, string strText)
        {
            string strPath = Path.Combine(m_strFolder, strName);
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            File.WriteAllText(strPath, strText);
            return strPath;
        }

        /// <summary>
        /// Writes the file and a ".sign" beside it in the form "sha256sum f > f.sign" writes
        /// </summary>
        protected string WriteSignedFile(string strName, string strText)
        {
            string strPath = WriteFile(strName, strText);
            using (SHA256 sha256 = SHA256.Create())
            {
                string strDigest = BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(strText))).Replace("-", "").ToLower();
                File.WriteAllText(strPath + ".sign", strDigest + "  " + Path.GetFileName(strPath) + "\n");
            }
            return strPath;
        }

        #endregion
    }
}
