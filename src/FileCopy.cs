/*
 * Copies from a file or network path. CopyHelper confirms the source exists and then runs the base
 * class's temporary-file pipeline with the web flag off, so the data is read through a FileStream
 * and any signature file is fetched with File.Copy.
 */
using System.IO;
using Utilities;
using TorritixSecurityManager;

namespace DownloadManager
{
    /// <summary>
    ///  Provides the functionality of coping from network path(UNC Path) 
    /// </summary>
    internal class FileCopy : DownloadBase
    {
        #region [Constructor]
        /// <summary>
        /// Initialialize a new instance of the FileCopy Class
        /// </summary>
        public FileCopy(Downloader parent)
        {
            // Both constructors only set m_iSecurity, which CheckSecurity calls during every copy
            // that gets that far.
            m_iSecurity = new UnSecure();
        }

        /// <summary>
        /// Initialialize a new instance of the FileCopy Class
        /// </summary>
        public FileCopy(ISecurity iSecure)
        {
            m_iSecurity = iSecure;
        }
        #endregion [Constructor]


        protected override Token CopyHelper(Token token, bool bAsync)
        {

            FileInfo fileInfo = new FileInfo(token.SourcePath);

            // A missing source returns Failure before any temporary file or stream is created.
            if (!fileInfo.Exists)
            {
                token.Message = string.Format("Downloader is not able to find the mentioned file: {0}",token.SourcePath);

                token.Result = Result.Failure;

                return token;
            }

            return ProcessTempFile( false, token, token.SourcePath);
        }

        #region [DownloadBase Members]

        public override Token Copy( Token token)
        {

            return CopyHelper(token, false);
        }

        public override Token CopyAsync(Token token)
        {
            return CopyHelper(token, true);
        }

        public override void Cancel()
        {
            // Takes effect at the next chunk check in CopyStreamToStream.
            m_bCancel = true;
        }

        protected override string GetFormattedUrl(string strUrl)
        {
            return strUrl;
        }


        #endregion [DownloadBase Members]
    }
}
