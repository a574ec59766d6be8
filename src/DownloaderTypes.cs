using System.Net.NetworkInformation;
using Interfaces.Applications.Objects;
using Utilities;
using TorritixSecurityManager;

namespace DownloadManager
{
    /// <summary>
    /// Download status types.
    /// </summary>
    public enum Result
    {
        /// <summary>
        /// Specified that the download has been successfully completed.
        /// </summary>
        Success,

        /// <summary>
        /// Specifies that the download has failed for an unknown reason.
        /// </summary>
        Failure,

        /// <summary>
        /// Specifies that the error has been occurred id downloading the file.
        /// </summary>
        Error,

        /// <summary>
        /// Specifies that the download was cancelled by calling Cancel method
        /// </summary>
        Cancelled,

        ///<summary>
        ///Specifies that Download is queued 
        /// </summary>
        Queued,

        ///<summary>
        ///Specifies that Download has started 
        /// </summary>
        Started

    }

    /// <summary>
    /// Declaration order is the default priority order, because ProtocolPolicy adds these values in
    /// the order Enum.GetValues returns them.
    /// </summary>
    public enum Protocol
    {
        UNC_FILE,
        FTP,
        HTTP
    }


    /// <summary>
    /// Event call back mechanism to responsible with the downloading status during download cancellation.
    /// </summary>
    public delegate void DownloadCancelledDelegate();

    /// <summary>
    /// Event call back mechanism to responsible with the downloading status during state changed.
    /// </summary>
    public delegate void DownloadStateChangedDelegate(Token token);

    /// <summary>
    /// Receives the token carrying the final Result and Message.
    /// </summary>
    public delegate void DownloadFileCompletedDelegate(Token token);
}
