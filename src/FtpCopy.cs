using System;
using Utilities;
using TorritixSecurityManager;

namespace DownloadManager
{
    internal class FtpCopy : DownloadBase
    {
        #region [Constructor]
        /// <summary>
        /// Initialialize a new instance of the FtpCopy Class
        /// </summary>
        public FtpCopy()
        {
            m_iSecurity = new UnSecure();
        }
        /// <summary>
        /// Initialialize a new instance of the FtpCopy Class
        /// </summary>
        public FtpCopy(ISecurity iSecure)
        {
            m_iSecurity = iSecure;
        }

        #endregion [Constructor]

         protected override Token CopyHelper(Token token, bool bAsync)
         {
            return ProcessTempFile(true,token, GetFormattedUrl(token.SourcePath));
         }

        #region [ Download Base Members ]

        /// <summary>
        /// Used to Copy the source file to destination synchronously
        /// </summary>
        /// <param name="token">Token: Source and destination of the copy</param>
        public override Token Copy( Token token)
        {
            return CopyHelper(token, false);
        }

        /// <param name="token">Token: Source and destination of the copy</param>
        public override Token CopyAsync( Token token)
        {
            return CopyHelper(token, true);
        }

        public override void Cancel()
        {
            m_bCancel = true;
        }

        protected override string GetFormattedUrl(string strSourceFile)
        {
            if (!strSourceFile.StartsWith("ftp://", StringComparison.CurrentCultureIgnoreCase))
            {
                strSourceFile = "ftp://" + strSourceFile;
            }
            strSourceFile = strSourceFile.Replace(@"\", "/");

            return strSourceFile;
        }
        #endregion [ Download Base Members ]
    }
}
