/*
 * Downloads three files through a Downloader with the Secure check over UNC_FILE copying. A file
 * whose ".sign" digest matches is copied with its ".sign" and gives Success. A file changed after
 * signing gives Error. A file without a ".sign" gives Failure. In both failing cases no copy is
 * left in the output folder.
 */
using System.IO;
using DownloadManager;
using TorritixSecurityManager;
using Xunit;

namespace DownloadManager.Tests
{
    /// <summary>
    /// Copies checked against ".sign" files
    /// </summary>
    public class SecureTests : TempFolderTests
    {
        #region Tests

        [Fact]
        public void Secure_KeepsOnlyCopiesWithMatchingSignature()
        {
            ProtocolPolicy policy = new ProtocolPolicy(Protocol.UNC_FILE, 1);
            policy.Delay = 0;
            Downloader downloader = new Downloader(policy, new Secure());
            string strOut = Path.Combine(m_strFolder, "out");

            Token good = downloader.DownloadFile(WriteSignedFile("good.txt", "good"), strOut);
            Assert.Equal(Result.Success, good.Result);
            Assert.True(File.Exists(Path.Combine(strOut, "good.txt")));
            Assert.True(File.Exists(Path.Combine(strOut, "good.txt.sign")));

            string strWrong = WriteSignedFile("wrong.txt", "signed");
            // The digest in "wrong.txt.sign" was computed over "signed", so it no longer matches
            // the new content.
            File.WriteAllText(strWrong, "changed");
            Token wrong = downloader.DownloadFile(strWrong, strOut);
            Assert.Equal(Result.Error, wrong.Result);
            Assert.Contains("not able to verify the signature", wrong.Message);
            Assert.False(File.Exists(Path.Combine(strOut, "wrong.txt")));

            // WriteFile writes no ".sign" beside the file, so there is no sign file to copy.
            Token unsigned = downloader.DownloadFile(WriteFile("unsigned.txt", "unsigned"), strOut);
            Assert.Equal(Result.Failure, unsigned.Result);
            Assert.Contains("not able to copy 'Sign File'", unsigned.Message);
            Assert.False(File.Exists(Path.Combine(strOut, "unsigned.txt")));
        }

        #endregion
    }
}
