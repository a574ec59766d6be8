using System;
using TorritixSecurityManager;
using Interfaces.Applications.Objects;
using Utilities;

namespace DownloadManager
{
    /// <summary>
    /// Repesents the File Retriver from HTTP siteserver
    /// </summary>
    internal class HttpCopy : DownloadBase
    {
        #region [Constructor]
        /// <summary>
        /// Initialialize a new instacne of the HttpCopy class.
        /// </summary>
        public HttpCopy()
        {
            m_iSecurity = new UnSecure();
        }
        /// <summary>
        /// Initialialize a new instacne of the HttpCopy class.
        /// </summary>
        public HttpCopy(ISecurity iSecure)
        {
            m_iSecurity = iSecure;
        }

        #endregion [Constructor]


        protected override Token CopyHelper(Token token, bool bAsync)
        {
            // The path is turned into an http(s) URL first, and true makes the transfer go through
            // WebClient.
            return ProcessTempFile(true, token, GetFormattedUrl(token.SourcePath));
        }

        #region [Download Base Members]

        /// <summary>
        /// Used to Copy the source file to destination synchronously
        /// </summary>
        /// <param name="token">Token: Source and destination of the copy</param>
        public override Token Copy(Token token)
        {
            return CopyHelper(token, false);
        }

        /// <param name="token">Token: Source and destination of the copy</param>
        public override Token CopyAsync(Token token)
        {
            return CopyHelper(token, true);
        }

        public override void Cancel()
        {
            m_bCancel = true;
        }

        protected override string GetFormattedUrl(string strSourceFile)
        {
            if (!strSourceFile.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase)
                && !strSourceFile.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
            {
                strSourceFile = "http://" + strSourceFile;
            }
            strSourceFile = strSourceFile.Replace(@"\", "/");

            return strSourceFile;
        }

        #endregion [Download Base Members]

    }
}
