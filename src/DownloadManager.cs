/*
 * Tracks a batch of file assets being fetched into destination folders, on top of one Downloader.
 * The caller stores the asset-to-destination map, then calls DownloadFiles, which queues every
 * file and records which token belongs to which asset. Completion callbacks arrive from the
 * downloader's workers; they update the finished count, the last error and a per-asset error map,
 * then raise both completion events. Retry and Ignore let the caller act on that error map. The
 * object itself is the lock shared by the queueing, completion, retry and counter code.
 */
using System;
using System.Collections.Generic;
using Interfaces.Applications.Objects;
using Utilities;

namespace DownloadManager
{
    public class DownloadManager : IDownloadManager
    {
        #region Private Members
        /// <summary>
        /// Created anew by each DownloadFiles call, so CancelDownload and Retry must come after
        /// DownloadFiles has run.
        /// </summary>
        private Downloader m_downloader;
        /// <summary>
        /// The caller's map is stored as given, not copied; each value is a destination folder or a
        /// full destination path for its asset.
        /// </summary>
        private Dictionary<IFileAsset, string> m_hashListOfDownloadFiles;
        private int m_iTotalDownloads;
        private int m_iCurrentDownloads;
        private bool m_bError;
        private string m_strErrorMsg;
        #endregion

        private ProtocolPolicy m_protocolPolicy = null;
        /// <summary>
        /// Filled by failed completions and emptied per asset by Retry or Ignore.
        /// </summary>
        private Dictionary<IFileAsset, string> m_dicErrors = new Dictionary<IFileAsset, string>();
        /// <summary>
        /// Lets a completion, which only carries a token, find the asset it belongs to.
        /// </summary>
        private Dictionary<Token, IFileAsset> m_dicComponentTokens = new Dictionary<Token, IFileAsset>();

        #region Events

        internal event DownloadCompletedDelegate FileDownloadCompleted;
        internal event DownloadCancelledDelegate DownloadCancelled;
        #endregion

        #region C#-Tor & D#-Tor

        public DownloadManager(ProtocolPolicy policy)
        {
            m_protocolPolicy = policy;
        }
        #endregion

        #region Downloads

        public void DownloadFiles()
        {
            // With no policy given, the default protocol policy is used.
            if (m_protocolPolicy == null)
            {
                m_protocolPolicy = new ProtocolPolicy();
            }
            // A second call builds a second downloader; only the newest one is reached by
            // CancelDownload and Retry.
            m_downloader = new Downloader(m_protocolPolicy,new TorritixSecurityManager.Secure());
            m_downloader.FileDownloadCompleted += new DownloadFileCompletedDelegate(m_downloader_FileDownloadCompleted);
            m_downloader.DownloadStateChangedEvent += new DownloadStateChangedDelegate(m_downloader_DownloadStateChangedEvent);
            foreach (KeyValuePair<IFileAsset, string> pair in m_hashListOfDownloadFiles)
            {
                string location = pair.Key.FullPath;
                string fileName = System.IO.Path.GetFileName(location);
                string destination = pair.Value;
                // Example: asset \\srv\share\a.zip with destination C:\dl becomes C:\dl\a.zip,
                // while a destination of C:\dl\A.ZIP is kept because the comparison ignores case.
                if (!destination.ToLower().EndsWith(fileName.ToLower()))
                {
                    destination = destination + System.IO.Path.DirectorySeparatorChar + fileName;
                }
                // As in Retry, the lock keeps a completion that comes at once from reading the map
                // before the token is in it.
                lock (this)
                {
                    // DownloadFileAsync returns null for a path it rejects, and Dictionary.Add
                    // throws on a null key, which ends the loop.
                    Token tokenObj = m_downloader.DownloadFileAsync(location, destination);
                    m_dicComponentTokens.Add(tokenObj, pair.Key);
                }
            }
        }

        /// <summary>
        /// Only the Cancelled state is acted on; the Started notice is ignored. Each subscriber is
        /// started with BeginInvoke, so this handler does not wait for them.
        /// </summary>
        void m_downloader_DownloadStateChangedEvent(Token token)
        {
            lock (this)
            {
                if (token.Result == Result.Cancelled)
                {
                    if (DownloadCancelled != null)
                    { 
                        foreach (DownloadCancelledDelegate delegateObj in DownloadCancelled.GetInvocationList())
                        {
                            delegateObj.BeginInvoke(null, null);
                        }
                    }                    
                }
            }            
        }

        #endregion

        #region Set/Get Functions

        /// <summary>
        /// The setters write without the lock that the TotalDownloads and CurrentDownloads getters
        /// take.
        /// </summary>
        public void SetTotalDownloads(int iFilesCount)
        {
            m_iTotalDownloads = iFilesCount;
        }
        public void SetCurrentDownloads(int iFilesCount)
        {
            m_iCurrentDownloads = iFilesCount;
        }
        public void SetError(bool bError)
        {
            m_bError = bError;
        }

        public void SetErrorMessage(string strError)
        {
            m_strErrorMsg = strError;
        }

        public void SetListOfDownloadFiles(Dictionary<IFileAsset, string> hashListOfDownloadFiles)
        {
            m_hashListOfDownloadFiles = hashListOfDownloadFiles;
        }

        public Dictionary<IFileAsset, string> GetListOfDownloadFiles()
        {
            return m_hashListOfDownloadFiles;
        }
        #endregion

        #region Events Handler

        /// <summary>
        /// Runs for each finished, non-cancelled token. It counts the file as done, then treats a
        /// Failure or Error result, or a destination file that does not exist, as a failure: the
        /// message becomes the last error and is stored in Errors against the token's asset. A
        /// success clears the last error. Both events are raised while the lock is held.
        /// </summary>
        void m_downloader_FileDownloadCompleted(Token token)
        {
            IStatus statusObj = null;
            lock (this)
            {
                try
                {
                    #region Set progress
                    // CurrentDownloads takes the same lock again, which is allowed because the
                    // lock is re-entrant on one thread.
                    SetCurrentDownloads(CurrentDownloads + 1);
                    #endregion

                    // The file check also turns a token that ended with any other result into a
                    // failure when nothing was written.
                    if (token.Result == Result.Failure
                        || token.Result == Result.Error
                        || !System.IO.File.Exists(token.DestinationPath))
                    {
                        statusObj = new DownloadStatus(eStatus.Failure, token.Message);
                        m_bError = true;
                        m_strErrorMsg = token.Message;
                        if (m_dicComponentTokens.ContainsKey(token))
                        {
                            IFileAsset asset = m_dicComponentTokens[token];
                            m_dicErrors[asset] = token.Message;
                        }
                        // Returning from the try still runs the finally block, so failures are
                        // reported to both events as well.
                        return;
                    }

                    statusObj = new DownloadStatus(eStatus.Success, token.Message);
                    m_bError = false;
                    m_strErrorMsg = "";
                }
                finally
                {
                    // The internal event is called directly, so an exception from it leaves this
                    // handler, while each DownloadCompleted subscriber below is called on its own
                    // and only has its exception logged.
                    if (FileDownloadCompleted != null)
                    {
                        FileDownloadCompleted(statusObj);
                    }
                    if (DownloadCompleted != null)
                    {
                        foreach (DownloadCompletedDelegate invokeObj in DownloadCompleted.GetInvocationList())
                        {
                            try
                            {
                                invokeObj(statusObj);
                            }
                            catch (Exception ex)
                            {
                                Utilities.Logger.WriteLine(ex.ToString());
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region IDownloadManager Members

        /// <summary>
        /// Needs DownloadFiles to have created the downloader first.
        /// </summary>
        public void CancelDownload()
        {
            m_downloader.Cancel();
        }

        public event DownloadCompletedDelegate DownloadCompleted;

        public int TotalDownloads
        {
            get 
            {
                int iRetVal;
                lock (this)
                {
                    iRetVal = m_iTotalDownloads;
                }
                return iRetVal;
            }
        }

        public int CurrentDownloads
        {
            get 
            {
                int iRetVal;
                lock (this)
                {
                    iRetVal = m_iCurrentDownloads;
                }

                return iRetVal;
            }
        }

        /// <summary>
        /// Reflects only the latest completion: a success after a failure sets it back to false.
        /// </summary>
        public bool CheckError
        {
            get { return m_bError; }
        }

        public string GetLastErrorMessage()
        {
            return m_strErrorMsg;
        }

        /// <summary>
        /// The live dictionary is returned, so Retry and Ignore change what the caller holds.
        /// </summary>
        public Dictionary<IFileAsset, string> Errors
        {
            get { return m_dicErrors; }
        }

        /// <summary>
        /// Raises the total by one so the finished count can reach it again, then requeues the
        /// asset with its stored destination, which Downloader extends with the file name when
        /// needed. An asset missing from the download list makes the dictionary lookup throw
        /// KeyNotFoundException.
        /// </summary>
        public void Retry(IFileAsset component)
        {
            lock (this)
            {
                SetTotalDownloads(TotalDownloads + 1);
                string source = component.FullPath;
                string destination = m_hashListOfDownloadFiles[component];
                Token tokenObj = m_downloader.DownloadFileAsync(source, destination);
                m_dicComponentTokens.Add(tokenObj, component);
                m_dicErrors.Remove(component);
            }
        }

        /// <summary>
        /// Drops only the asset's error entry; the counts stay as they are.
        /// </summary>
        public void Ignore(IFileAsset component)
        {
            lock (this)
            {
                if (m_dicErrors.ContainsKey(component))
                {
                    m_dicErrors.Remove(component);
                }
            }
        }
        #endregion
    }
}
