using System;
using System.IO;
using DownloadManager;
using Xunit;

namespace DownloadManager.Tests
{
    /// <summary>
    /// Copies through Downloader as a program that references the library does
    /// </summary>
    public class DownloaderTests : IDisposable
    {
        #region Private members

        private string m_strFolder;

        #endregion

        #region C#-Tors & D#-Tors

        public DownloaderTests()
        {
            m_strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_strFolder);
        }

        public void Dispose()
        {
            Directory.Delete(m_strFolder, true);
        }

        #endregion

        #region Tests

        [Fact]
        public void DownloadFile_CopiesLocalFileIntoFolder()
        {
            string strSource = Path.Combine(m_strFolder, "a.txt");
            File.WriteAllText(strSource, "local bytes");
            string strDestination = Path.Combine(m_strFolder, "out");

            Token token = new Downloader().DownloadFile(strSource, strDestination);

            Assert.Equal(Result.Success, token.Result);
            Assert.Equal("local bytes", File.ReadAllText(Path.Combine(strDestination, "a.txt")));
        }

        #endregion
    }
}
