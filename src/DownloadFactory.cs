/*
 * Turns a protocol value into the copier object that serves it, handing the same security object
 * to each; Downloader calls it once for every download attempt.
 */
using TorritixSecurityManager;

namespace DownloadManager
{
    class DownloadFactory
    {
        public static DownloadBase Create(Protocol protocol, ISecurity iSecurity)
        {
            DownloadBase downloadObj = null;
            switch (protocol)
            {
                case Protocol.FTP:
                    downloadObj = new FtpCopy(iSecurity);
                    break;
                case Protocol.HTTP:
                    downloadObj = new HttpCopy(iSecurity);
                    break;
                case Protocol.UNC_FILE:
                    downloadObj = new FileCopy(iSecurity);
                    break;
                // Any other protocol value leaves the result null, which Download reports as a
                // Failure token instead of throwing.
                default:
                    break;
            }
            return downloadObj;
        }
    }
}
