/*
 * Fetches files by trying each protocol of a policy in turn, with retry rounds and a pause between
 * them. DownloadFile works on the caller's thread; DownloadFileAsync puts a token on a queue and,
 * while fewer than MaxConnections workers run, starts a background worker that drains that queue.
 * Each queued token's copier is kept by token id while it copies, and the outcome is announced
 * through FileDownloadCompleted or, on cancel, DownloadStateChangedEvent, with subscribers started
 * asynchronously. Cancel raises a flag, aborts the workers and clears the queue and the copier map
 * under three locks taken in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Utilities;
using TorritixSecurityManager;

namespace DownloadManager
{
    public class Downloader
    {
        #region Private members

        /// <summary>
        /// Read at each enqueue, so a change applies only to later enqueues; the default of 1
        /// fetches queued files one at a time.
        /// </summary>
        private int m_iMaxConnections;
        /// <summary>
        /// Shared by enqueuers and workers, always touched under a lock on itself.
        /// </summary>
        private Queue<Token> m_queueTokens;
        /// <summary>
        /// Every worker started is kept so Cancel can abort it; entries that have ended are skipped
        /// there.
        /// </summary>
        private List<Thread> m_lstThreads;
        private ProtocolPolicy m_objProtocolPolicy;
        /// <summary>
        /// Read by workers without a lock; Cancel holds it true only while it runs, so downloads
        /// queued afterwards proceed normally.
        /// </summary>
        private bool m_bCancel;
        /// <summary>
        /// Number of running workers; the object is also the lock for that count and for the worker
        /// list.
        /// </summary>
        private ThreadCount m_threadCount;
        private ISecurity m_iSecurity;

        private delegate void FileDownloadCompletedDelegate(Token token);
        public event DownloadFileCompletedDelegate FileDownloadCompleted;

        /// <summary>
        /// Token id to the copier serving it, filled in Download, removed in the worker's finally
        /// block and cleared by Cancel.
        /// </summary>
        Dictionary<string, DownloadBase> m_hashDownloads;

        #endregion


        public event DownloadStateChangedDelegate DownloadStateChangedEvent;

        #region C#-Tors & D#-Tors

        /// <summary>
        /// When a policy or security object is not passed, the default policy and UnSecure are
        /// used.
        /// </summary>
        public Downloader()
        {
            Init(new ProtocolPolicy(),new UnSecure());
        }

        public Downloader(ISecurity iSecurity)
        {
            Init(new ProtocolPolicy(),iSecurity);
        }

        public Downloader(ProtocolPolicy protocolPolicy)
        {
            Init(protocolPolicy,new UnSecure());
        }

        public Downloader(ProtocolPolicy protocolPolicy,ISecurity iSecure)
        {
            Init(protocolPolicy,iSecure);
        }
            
        private void Init(ProtocolPolicy protocolPolicy,ISecurity iSecure)
        {
            m_objProtocolPolicy = protocolPolicy;
            m_bCancel = false;
            m_queueTokens = new Queue<Token>();
            m_iSecurity = iSecure;
            m_threadCount = new ThreadCount();
            m_iMaxConnections = Defaults.DEFAULT_MAX_CONNECTIONS;
            m_hashDownloads = new Dictionary<string, DownloadBase>();
            m_lstThreads = new List<Thread>();
        }


        /// <summary>
        /// Finalization runs Cancel, which aborts any live worker and empties the queue.
        /// </summary>
        ~Downloader()
        {
            Cancel();
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// The queue lock is released before the count lock is taken. Example: with MaxConnections
        /// 1 and one busy worker, the count is already 1, so no thread starts and the token waits
        /// until that worker dequeues it.
        /// </summary>
        private void EnqueueToken(Token token)
        {
            lock (m_queueTokens)
            {
                m_queueTokens.Enqueue(token);
                Utilities.Logger.WriteLine("[Downloader - File Queued - " + token.SourcePath + " ]");
            }

            lock (m_threadCount) 
            {
                if (m_threadCount.Count < m_iMaxConnections) 
                {
                    m_threadCount.Count += 1;

                    ThreadStart tsStart = new ThreadStart(this.WorkerThread);
                    Thread tFileDownload = new Thread(tsStart);
                    tFileDownload.IsBackground = true;

                    m_lstThreads.Add(tFileDownload);

                    tFileDownload.Start();


                }
            }
        }

        /// <summary>
        /// Loops until the queue is empty or the cancel flag is seen. Leaving on the flag does not
        /// give the slot back; Cancel sets the count to zero itself.
        /// </summary>
        private void WorkerThread() 
        {
            Token tokenObj = null;

            while (true)
            {
                if (m_bCancel)
                {
                    return;
                }

                lock (m_queueTokens)
                {
                    if (m_queueTokens.Count > 0)
                    {
                        tokenObj = m_queueTokens.Dequeue();
                    }
                    else
                    {
                        // The slot is given up inside the queue lock, so an enqueue that comes
                        // after the empty check finds it free and starts a new worker.
                        lock (m_threadCount)
                        {
                            m_threadCount.Count -= 1;
                        }
                        break;
                    }
                }

                // The copy runs outside the queue lock so new enqueues are not held up by a long
                // download.
                DownloadFileAsyncHelper(tokenObj);
            }
        }

        /// <summary>
        /// Checks both paths, derives the full destination, makes sure its folder exists, picks a
        /// copier and runs it. Exceptions become token results: missing file, web, argument,
        /// unsupported-format and IO errors give Failure, while access denied and anything else
        /// give Error. The empty-path exceptions are thrown before any try block and reach the
        /// caller.
        /// </summary>
        private Token Download(Token token,Protocol protocol,bool bAsync)
        {
            if (string.IsNullOrEmpty(token.SourcePath))
            {
                throw new ArgumentNullException("Source Path");
            }

            if (string.IsNullOrEmpty(token.DestinationPath))
            {
                throw new ArgumentNullException("Destination Path");
            }

            string strSource = token.SourcePath;
            string strDestination = "";
            bool bDestinationContainsFileName = false;
            string strTarget = "";
            string strFolder = "";

            try
            {
                int lastIndex = token.SourcePath.LastIndexOf("/");
                if (lastIndex == -1)
                    lastIndex = token.SourcePath.LastIndexOf("\\");
                strTarget = token.SourcePath.Substring(lastIndex + 1);
                // Only a whole last segment after '\' or '/' counts as the file name.
                if (System.IO.Path.GetFileName(token.DestinationPath.Replace("\\", "/")) == strTarget)
                {
                    bDestinationContainsFileName = true;
                }

                if (bDestinationContainsFileName)
                {
                    strDestination = token.DestinationPath;
                    // The folder keeps its trailing separator: C:\dl\a.zip gives C:\dl\.
                    strFolder = token.DestinationPath.Substring(0, token.DestinationPath.Length - strTarget.Length);
                }
                else
                {
                    
                    // Joined with '\' whatever separator the destination uses: C:\dl becomes
                    // C:\dl\a.zip.
                    strDestination = string.Format(@"{0}\{1}", token.DestinationPath, strTarget);
                    strFolder = token.DestinationPath;
                }

                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(strFolder);

                if (!dir.Exists) 
                {
                    dir.Create();
                }
            }
            catch (UnauthorizedAccessException unauthEx) {
                Utilities.Logger.WriteLine("[Downloader] -> [Download File] -> " + unauthEx.Message + "\r\n" + unauthEx.StackTrace);
                token.Result = Result.Error;
                token.Message = "Access is denied while creating the destination folder";
                return token;
            } catch (Exception ex) {
                Utilities.Logger.WriteLine(ex.Message);
            }

            // Writing the full path back means a later attempt sees a destination that already
            // ends in the file name, so it is not extended a second time.
            token.DestinationPath = strDestination;
            DownloadBase downloadBaseObj = DownloadFactory.Create(protocol,m_iSecurity);
           
            if (downloadBaseObj == null)
            {
                token.Result = Result.Failure;
                token.Message = "Unknown Protoctol provided";
                return token;
            }

            try
            {
                if (bAsync) 
                {
                    // The copier is stored under the token id, replacing the one from an earlier
                    // attempt.
                    lock (m_hashDownloads) 
                    {
                        if (!m_hashDownloads.ContainsKey(token.TokenId))
                        {
                            m_hashDownloads.Add(token.TokenId, downloadBaseObj);
                        }
                        else 
                        {
                            m_hashDownloads[token.TokenId] = downloadBaseObj;
                        }
                    }
                    return downloadBaseObj.CopyAsync(token);
                }
                else 
                {
                    return downloadBaseObj.Copy(token);
                }

            }
            catch (System.IO.FileNotFoundException ex)
            {
                Utilities.Logger.WriteLine("[FileNotFoundException][Downloader] -> [Download File] -> " + ex.Message + "\r\n" + ex.StackTrace);
                token.Result = Result.Failure;
                token.Message = ex.Message;
                return token;
            }
            catch (System.UnauthorizedAccessException ex)
            {
                Utilities.Logger.WriteLine("[UnauthorizedAccessException][Downloader] -> [Download File] -> " + ex.Message + "\r\n" + ex.StackTrace);
                // Access denied is an Error, which the synchronous helper treats as final.
                token.Result = Result.Error;
                token.Message = ex.Message;
                return token;
            }
            catch (System.Net.WebException ex)
            {
                Utilities.Logger.WriteLine("[WebException][Downloader] -> [Download File] -> " + ex.Message + "\r\n" + ex.StackTrace);
                token.Result = Result.Failure;
                token.Message = ex.Message;
                return token;
            }
            catch (System.ArgumentException ex)
            {
                Utilities.Logger.WriteLine("[ArgumentException][Downloader] -> [Download File] -> " + ex.Message + "\r\n" + ex.StackTrace);
                token.Result = Result.Failure;
                token.Message = ex.Message;
                return token;
            }
            catch (System.NotSupportedException ex)
            {
                Utilities.Logger.WriteLine("[NotSupportedException][Downloader] -> [Download File] -> " + ex.Message + "\r\n" + ex.StackTrace);
                token.Result = Result.Failure;
                token.Message = ex.Message;
                return token;
            }
            catch (System.IO.IOException ex)
            {
                Utilities.Logger.WriteLine("[IOException][Downloader] -> [Download File] -> " + ex.Message + "\r\n" + ex.StackTrace);
                token.Result = Result.Failure;
                token.Message = ex.Message;
                return token;
            }
            catch (Exception ex)
            {
                // Anything not matched above is reported as an Error.
                Utilities.Logger.WriteLine("[Exception][Downloader] -> [Download File] -> " + ex.Message + "\r\n" + ex.StackTrace);
                token.Result = Result.Error;
                token.Message = ex.Message;
                return token;
            }
        }

        /// <summary>
        /// Runs the attempts on the calling thread and returns null without trying when either path
        /// is rejected. Each round tries the protocols in order; Success or Error ends everything,
        /// otherwise it pauses and starts another round. Example: RetryCount 5 with two protocols
        /// that both fail makes 10 attempts and 5 pauses, the last one after the final round. With
        /// RetryCount 0 the Started token comes back untried.
        /// </summary>
        private Token DownloadFileHelper(string strSource, string strDestination, ProtocolPolicy policy)
        {
			if(Utilities.FileIOOperations.ContainsInvalidRelativePath(strSource) ||
				Utilities.FileIOOperations.ContainsInvalidRelativePath(strDestination))
			{
				return null;
			}
            Token retToken = new Token("Download Started", Result.Started, strSource, strDestination, policy, null);
            for (int i = 0; i < policy.RetryCount; i++)
            {
                foreach (Protocol protocol in policy.Protocols)
                {
                    retToken = Download(retToken, protocol, false);
                    if (retToken.Result == Result.Failure)
                    {
                        // For these two messages the attempt is repeated once with '\' turned into
                        // '/', e.g. \\h\f becomes //h/f, and the source is then restored so the
                        // next round starts from the original path.
                        if (retToken.Message.Equals("URI formats are not supported.") || retToken.Message.Equals("The given path's format is not supported."))
                        {
                            retToken.SourcePath = retToken.SourcePath.Replace("\\", "/");
                            retToken = Download(retToken, protocol, false);
                            retToken.SourcePath = strSource;
                        }
                    }
                    if (retToken.Result == Result.Success || retToken.Result == Result.Error)
                    {
                        break;
                    }
                }
                if (retToken.Result == Result.Success || retToken.Result == Result.Error)
                {
                    break;
                }
                // The pause uses the downloader's own policy delay, also when DownloadFile was
                // given a single-protocol policy.
                Thread.Sleep(m_objProtocolPolicy.Delay * 1000);
            }

            return retToken;
        }
        /// <summary>
        /// Runs a queued token on a worker thread, using the token's own policy. Success or
        /// Cancelled ends it, while Error only skips the remaining protocols of the round, so a
        /// further round follows after the pause. Example: RetryCount 3 with an Error every time
        /// gives 3 attempts and 3 pauses. The finally block announces the outcome once.
        /// </summary>
        private void DownloadFileAsyncHelper(Token infoToken)
        {
            ProtocolPolicy policy = infoToken.ProtocolPolicy;
            try
            {
                if (m_bCancel)
                {
                    infoToken.Message = "Download Canceled";
                    infoToken.Result = Result.Cancelled;
                    return;
                }
                Utilities.Logger.WriteLine("[Downloader - File Started - " + infoToken.SourcePath + " ]");
                if (DownloadStateChangedEvent != null)
                {
                    // Result is set to Started only when there is a subscriber. BeginInvoke takes
                    // one target, so each subscriber is invoked on its own.
                    infoToken.Result = Result.Started;
                    foreach (DownloadStateChangedDelegate delegateObj in DownloadStateChangedEvent.GetInvocationList())
                    {
                        delegateObj.BeginInvoke(infoToken, null, null);
                    }
                }
                for (int i = 0; i < policy.RetryCount; i++)
                {
                    foreach (Protocol protocol in policy.Protocols)
                    {
                        infoToken = Download(infoToken, protocol, true);
                        if (infoToken.Result == Result.Success || infoToken.Result == Result.Cancelled)
                            return;
                        if(infoToken.Result == Result.Error)
                            break;
                    }
                    // Pauses after each round that did not return, the last round included.
                    Thread.Sleep(policy.Delay * 1000);
                }
            }
            catch (ArgumentNullException ex)
            {
                // An empty path ends the request here, so the worker goes on with the queue.
                infoToken.Result = Result.Failure;
                infoToken.Message = ex.Message;
            }
            finally
            {
                // A cancelled token keeps its copier entry; Cancel clears the whole map itself.
                if (infoToken.Result == Result.Cancelled)
                {
                    infoToken.Message = string.Format("Download Cancelled: File '{0}'", infoToken.SourcePath);
                    Utilities.Logger.WriteLine("[Downloader - File Cancelled - " + infoToken.SourcePath + " ]");
                    if (DownloadStateChangedEvent != null)
                    {
                        foreach (DownloadStateChangedDelegate delegateObj in DownloadStateChangedEvent.GetInvocationList())
                        {
                            delegateObj.BeginInvoke(infoToken, null, null);
                        }
                    }
                }
                else
                {
                    // For every other result the copier entry is dropped before subscribers hear
                    // of it.
                    lock (m_hashDownloads)
                    {
                        if (m_hashDownloads.ContainsKey(infoToken.TokenId))
                        {
                            m_hashDownloads.Remove(infoToken.TokenId);
                        }
                    }
                    Utilities.Logger.WriteLine("[Downloader - File Completed - " + infoToken.SourcePath + " : " + infoToken.DestinationPath + " ]");
                    if (FileDownloadCompleted != null)
                    {
                        foreach (DownloadFileCompletedDelegate delegateObj in FileDownloadCompleted.GetInvocationList())
                        {
                            // BeginInvoke lets the worker move on to the next queued token without
                            // waiting for the subscriber.
                            delegateObj.BeginInvoke(infoToken, null, null);
                        }
                    }
                }
            }
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Uses the policy given at construction.
        /// </summary>
        public Token DownloadFile(string strSourceFile, string strDestinationFile)
        {
            return DownloadFileHelper(strSourceFile, strDestinationFile, m_objProtocolPolicy);
        }
        /// <summary>
        /// Builds a policy with only the given protocol and the default retry count.
        /// </summary>
        public Token DownloadFile(string strSourceFile, string strDestinationFile, Protocol protocol)
        {
            ProtocolPolicy policy = new ProtocolPolicy(protocol,Defaults.DEFAULT_RETRY_COUNT);

            return DownloadFileHelper(strSourceFile, strDestinationFile,policy);
        }

        public Token DownloadFileAsync(string strSourceFile, string strDestinationFile)
        {
            return DownloadFileAsync(strSourceFile, strDestinationFile, m_objProtocolPolicy, null);
        }
        public Token DownloadFileAsync(string strSourceFile, string strDestinationFile, object userToken)
        {
            return DownloadFileAsync(strSourceFile, strDestinationFile, m_objProtocolPolicy, userToken);
        }
        public Token DownloadFileAsync(string strSourceFile, string strDestinationFile, Protocol protocol)
        {
            return DownloadFileAsync(strSourceFile, strDestinationFile, new ProtocolPolicy(protocol,Defaults.DEFAULT_RETRY_COUNT), null);
        }

        /// <summary>
        /// Returns null without queuing when either path is rejected, and uses a default policy
        /// when none is given. The same token object that is queued is returned, so the caller's
        /// reference sees the worker's later changes to it, and its unique id keeps copier map
        /// entries of different tokens apart.
        /// </summary>
        public Token DownloadFileAsync(string strSourceFile, string strDestinationFile, ProtocolPolicy protocolPolicy, object userToken)
        {
			if(Utilities.FileIOOperations.ContainsInvalidRelativePath(strSourceFile) ||
				Utilities.FileIOOperations.ContainsInvalidRelativePath(strDestinationFile))
			{
				return null;
			}
            ProtocolPolicy policy = null;
            if (protocolPolicy != null)
            {
                policy = protocolPolicy;
            }
            else
            {
                policy = new ProtocolPolicy();
            }

            Token retToken = new Token("File Queued", Result.Queued, strSourceFile, strDestinationFile, policy, userToken);
            retToken.TokenId = Token.GetUniqueId();
            EnqueueToken(retToken);
            return retToken;
        }

        /// <summary>
        /// The queue lock is taken first, then the count lock, which guards the worker list as in
        /// EnqueueToken, then the map lock. No other method takes them in another order.
        /// </summary>
        public void Cancel()
        {
            // Raised first so a worker stops at its next check instead of taking another token.
            m_bCancel = true;
            lock (m_queueTokens)
            {
                lock (m_threadCount)
                {
                    // The threads are aborted outside the map lock: an abort waits for a finally
                    // block to end, and a worker's finally block takes that lock.
                    KillAllDownloadThreads();
                    lock (m_hashDownloads)
                    {
                        m_hashDownloads.Clear();
                    }
                    // Queued tokens are dropped without any completion or cancel event.
                    m_queueTokens.Clear();
                    // Reset here because workers that leave on the cancel flag, or are aborted, do
                    // not lower the count themselves.
                    m_threadCount.Count = 0;
                }
            }
            m_bCancel = false;
        }

        /// <summary>
        /// Runs under the count lock, which guards the worker list; threads that have already ended
        /// are left alone.
        /// </summary>
        private void KillAllDownloadThreads()
        {
            foreach (Thread t in m_lstThreads)
            {
                if (t.IsAlive)
                {
                    t.Abort();
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set without a lock; lowering it does not stop workers that are already running.
        /// </summary>
        public int MaxConnections
        {
            get { return m_iMaxConnections; }
            set { m_iMaxConnections = value; }
        }

        
        #endregion
    }
}
