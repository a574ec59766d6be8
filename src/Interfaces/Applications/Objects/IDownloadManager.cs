using System.Collections.Generic;

namespace Interfaces.Applications.Objects
{
    /// <summary>
    /// Downloads a batch of assets and keeps the errors of the failed ones
    /// </summary>
    public interface IDownloadManager
    {
        /// <summary>
        /// Raised once for every finished download
        /// </summary>
        event DownloadCompletedDelegate DownloadCompleted;

        /// <summary>
        /// Gets the number of downloads of the batch
        /// </summary>
        int TotalDownloads { get; }

        /// <summary>
        /// Gets the number of finished downloads
        /// </summary>
        int CurrentDownloads { get; }

        /// <summary>
        /// Gets whether the latest download failed
        /// </summary>
        bool CheckError { get; }

        /// <summary>
        /// Gets each failed asset with its message
        /// </summary>
        Dictionary<IFileAsset, string> Errors { get; }

        /// <summary>
        /// Cancels the downloads of the batch
        /// </summary>
        void CancelDownload();

        /// <summary>
        /// Returns the message of the latest failed download
        /// </summary>
        string GetLastErrorMessage();

        /// <summary>
        /// Downloads the asset again
        /// </summary>
        void Retry(IFileAsset component);

        /// <summary>
        /// Drops the error of the asset
        /// </summary>
        void Ignore(IFileAsset component);
    }
}
