/*
 * Shared download pipeline for the copy classes. ProcessTempFile streams the source into a new
 * temporary file, verifies it through m_iSecurity, and only then copies it and any .sign file to
 * the token's destination. DownloadFile opens either a WebClient stream or a FileStream and passes
 * both streams to CopyStreamToStream, which copies in chunks under a byte limit and the cancel
 * flag. Results come back through the Token's Result and Message, and through a status string that
 * ProcessTempFile matches against the exact text set during the copy.
 */
using System;
using Utilities;
using System.IO;
using System.Net;
using TorritixSecurityManager;
using System.Collections.Generic;
using System.Security;

namespace DownloadManager
{
    /// <summary>
    /// Base class for the hierarchy Different sources to fetch the files
    /// </summary>
    internal abstract class DownloadBase
    {

        #region [Private Constants]

        /// <summary>
        /// Upper bound on bytes per download, 5 × 1024³. CopyStreamToStream tests it before each
        /// read, so a source of exactly this size completes, while one byte more fails with the
        /// size error on the next pass.
        /// </summary>
        private const long s_MaxDownloadLength = 5368709120L;

        #endregion [Private Constants]


        #region [Protected Variables]

        /// <summary>
        /// Set by the subclasses' Cancel and read before every chunk in CopyStreamToStream. No
        /// method here clears it, so once it is set, every later copy on the same instance ends as
        /// Cancelled before reading anything.
        /// </summary>
        protected bool m_bCancel;

        /// <summary>
        /// Assigned by each subclass constructor and called by CheckSecurity on every copy that
        /// reaches verification, so it must not be left null.
        /// </summary>
        protected ISecurity m_iSecurity;

        #endregion


        #region [Private Variables]

        /// <summary>
        /// Bytes written so far, keyed by source and target path. DownloadFile removes the key
        /// before each copy, and CopyStreamToStream stores the running total when it exits.
        /// </summary>
        private Dictionary<string, long> m_dicDownloadLengthData;        

        #endregion

        
        #region [Protected Abstract Methods]

        /// <summary>
        /// Each subclass implements this by calling ProcessTempFile with its own web flag and
        /// source path.
        /// </summary>
        protected abstract Token CopyHelper(Token token, bool bAsync);

        /// <summary>
        /// Used to format the URL in the case of HTTP and FTP
        /// </summary>
        /// <param name="strUrl">string: URL to be formated</param>
        /// <returns>string: Formatted URL</returns>
        protected abstract string GetFormattedUrl(string strUrl);

        #endregion [Protected Abstract Methods]


        #region [Public Abstract Methods]

        /// <summary>
        /// Used to copy files synchronously
        /// </summary>
        /// <param name="token">Token: describes the source, destination and protocol policy</param>
        public abstract Token Copy(Token token);

        /// <summary>
        /// Used to copy files asynchronously
        /// </summary>
        /// <param name="token">Token: describes the source, destination and protocol policy</param>
        public abstract Token CopyAsync(Token token);

        /// <summary>
        /// Used ot cancel the downlaoding
        /// </summary>
        public abstract void Cancel();

        #endregion [Public Abstract Methods]

        #region [Constructor]

        public DownloadBase()
        {
            this.m_dicDownloadLengthData = new Dictionary<string, long>();
        }

        #endregion [Constructor]


        #region [Private Helpers]

        private string MakeDownloadLengthKey(string strFrom, string strTo)
        {
            return strFrom + "_" + strTo;
        }

        /// <summary>
        /// Returns true at once if the file already verifies; otherwise it fetches the matching
        /// .sign file and verifies again. A second failed check marks the token Error and deletes
        /// both the file and its signature. A failed signature fetch marks it Failure and deletes
        /// the file only.
        /// </summary>
        private bool CheckSecurity(Token token, WebClient downloadClient, string strSourceFile, string strDestFile)
        {
            if (!m_iSecurity.Verify(strDestFile))
            {
                if (DownloadSignFile( downloadClient, strSourceFile, strDestFile))
                {
                    if (!m_iSecurity.Verify(strDestFile))
                    {
                        token.Message = string.Format("Downloader is not able to verify the signature of '{0}'", strSourceFile);
                        token.Result = Result.Error;
                        File.Delete(strDestFile);
                        if (File.Exists(strDestFile + ".sign"))
                        {
                            File.Delete(strDestFile + ".sign");
                        }
                        return false;
                    }
                }
                else
                {
                    token.Message = string.Format("Downloader is not able to copy 'Sign File' for '{0}'", strSourceFile);
                    token.Result = Result.Failure;
                    File.Delete(strDestFile);
                    return false;
                }
            }

            return true;
        }

        private long GetLengthOfRemoteFile(string strRemoteFilePath)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(strRemoteFilePath);
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            httpWebResponse.Close();

            return httpWebResponse.ContentLength;
        }

        /// <param name="strSourceFile">Source File</param>
        /// <param name="strDestFile">Destination File</param>
        /// <param name="bWebFile">Web File</param>
        /// <param name="strError">Error Message</param>
        /// <returns>Error Status</returns>
        private bool DownloadFile(string strSourceFile, string strDestFile, bool bWebFile,ref WebClient downloadClient, ref string strError)
        {
            strError = "";
            // Read before the web/file branch, so a local copy also performs the first proxy
            // lookup and can throw its ConfigurationException.
            IWebProxy proxy = Proxy.WebProxy;
            Stream readStream = null;
            Stream writeStream = null;

            string strDownloadTotalKey = MakeDownloadLengthKey(strSourceFile, strDestFile);

            // Clearing the entry makes CopyStreamToStream start its total at zero for this source
            // and target pair.
            m_dicDownloadLengthData.Remove(strDownloadTotalKey);

            if (bWebFile)
            {
                // Created here and handed back through the ref parameter so CheckSecurity can
                // fetch the signature with the same client and proxy. For local sources it stays
                // null, which steers DownloadSignFile to File.Copy.
                downloadClient = new WebClient();

                downloadClient.Proxy = proxy;

                // Exceptions from opening either source are not caught here; they propagate
                // through ProcessTempFile after its cleanup runs.
                readStream = downloadClient.OpenRead(strSourceFile);
            }
            else
            {
                readStream = new FileStream(strSourceFile, FileMode.Open, FileAccess.Read);
            }

            writeStream = new FileStream(strDestFile, FileMode.OpenOrCreate, FileAccess.Write);

            // CopyStreamToStream closes both streams itself. On failure the partial target is
            // deleted, and a failed delete is only logged, so the error text already in strError
            // is kept.
            if (!CopyStreamToStream(readStream, writeStream, strDownloadTotalKey, Defaults.DEFAULT_CHUNK_SIZE, ref strError))
            {
                try
                {
                    if (File.Exists(strDestFile))
                        File.Delete(strDestFile);
                }
                catch (Exception ex)
                {
                    Logger.WriteLine("[Cancel Exception -  " + ex.Message + " ]");
                }

                return false;
            }

            return true;
        }


        /// <param name="downloadClient">Web Client</param>
        /// <param name="strSource">Source File</param>
        /// <param name="strDestination">Destination File</param>
        private bool DownloadSignFile(WebClient downloadClient, string strSource, string strDestination)
        {
            try
            {
                //Downloading Signature Files
                string strWebSignatureFile = string.Format("{0}.{1}", strSource, "sign");

                string strLocalSignatureFile = string.Format("{0}.{1}", strDestination, "sign");

                if (downloadClient != null)
                {
                    downloadClient.DownloadFile(strWebSignatureFile, strLocalSignatureFile);
                }
                else
                {
                    // Without the overwrite flag this throws if the target .sign already exists;
                    // that exception, like any other here, is logged and turned into false.
                    File.Copy(strWebSignatureFile, strLocalSignatureFile);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLine("[Downloader]->[DownloadSignFile]: " + ex.Message);
            }
            return false;
        }

        // copyes one stream into another
        private bool CopyStreamToStream(Stream readStream, Stream writeStream, string strDownloadTotalKey, int iChunkSize, ref string strError)
        {
            // Chunk size is given in kilobytes; a value of 64 would give 65536-byte reads.
            int localChunkSize = 1024 * iChunkSize;
            Byte[] buffer = null;
            int bytesSize = 0;
            int localCount = 0;
            int localTotal = 0;
            long globalTotal = 0;

            if (!m_dicDownloadLengthData.TryGetValue(strDownloadTotalKey, out globalTotal))
            {
                globalTotal = 0;

                m_dicDownloadLengthData.Add(strDownloadTotalKey, globalTotal);
            }

            try
            {
                // Size and cancel checks run before each read and use the bytes written so far, so
                // up to one chunk past the limit can be written before the size error is returned.
                do
                {
                    //check total bytes
                    if (globalTotal + localTotal > s_MaxDownloadLength)
                    {
                        strError = "Download exceeded max allowed file size";
                        return false;
                    }

                    // check for cancel  
                    if (m_bCancel)
                    {
                        // ProcessTempFile compares against this exact text to report Cancelled
                        // rather than Error, so the two strings must stay identical.
                        strError = "Download Cancelled";
                        return false;
                    }

                    //read from buffer
                    buffer = new Byte[localChunkSize];
                    // Read may return fewer bytes than asked before the end of the source, so only
                    // a zero return ends the loop; each short read writes just the bytes received.
                    bytesSize = readStream.Read(buffer, 0, localChunkSize);

                    if (bytesSize > 0)
                    {
                        if (bytesSize == localChunkSize)
                        {
                            writeStream.Write(buffer, 0, localChunkSize);
                            localTotal += localChunkSize;
                        }
                        else
                        {
                            writeStream.Write(buffer, 0, bytesSize);
                            localTotal += bytesSize;
                        }

                        localCount += bytesSize;
                    }
                } while (bytesSize > 0);

                strError = "Success";

                // Both counters grow by the bytes read on every pass, so this is true whenever the
                // loop runs to the end of the source.
                return localCount == localTotal;
            }
            finally
            {
                // Runs on every exit, including the size, cancel and exception paths, so the
                // dictionary records the bytes written and both streams are closed for the caller.
                globalTotal += localTotal;

                m_dicDownloadLengthData[strDownloadTotalKey] = globalTotal;

                if (readStream != null)
                    readStream.Close();
                if (writeStream != null)
                    writeStream.Close();
            }
        }

        /// <summary>
        /// Used to copy a file from source to destination
        /// </summary>
        /// <param name="bWebFile">bool : Whether the source is fetched over the web</param>
        /// <param name="token">Token : Holds the destination and receives the result</param> 
        /// <param name="strSourceFile">string : File to be copied</param>
        protected Token ProcessTempFile(bool bWebFile, Token token, string strSourceFile)
        {
            // All data lands in this temporary file first; the destination is touched only after
            // the signature check passes.
            string strTempFile = Utilities.PDK.TemporaryDirectory.GetNewTempFilename();
            WebClient downloadClient = null;

            try
            {
                string strStatus = "";

                // copy from server location to temporary location first. 
                if (!DownloadFile(strSourceFile, strTempFile, bWebFile, ref downloadClient, ref strStatus))
                {
                    // Matches the text CopyStreamToStream sets on cancel; the size-limit failure
                    // and other copy errors fall through to Error.
                    if (strStatus == "Download Cancelled")
                    {
                        token.Result = Result.Cancelled;
                        token.Message = strStatus;
                    }
                    else
                    {
                        token.Result = Result.Error;
                        token.Message = "Error Occured while copying file";
                    }

                    return token;
                }

                // A false return leaves in place the Result and Message set by CheckSecurity, and
                // the temporary file is already deleted.
                if (CheckSecurity(token, downloadClient, strSourceFile, strTempFile))
                {
                    // copy from temporary location to destination
                    if (File.Exists(strTempFile + ".sign"))
                    {
                        // The signature is copied beside the destination before the file itself,
                        // overwriting any earlier copy. Its ReadOnly attribute is cleared so a
                        // later copy can overwrite it.
                        File.Copy(strTempFile + ".sign", token.DestinationPath + ".sign", true);
                        File.SetAttributes(token.DestinationPath + ".sign", File.GetAttributes(token.DestinationPath + ".sign") & ~FileAttributes.ReadOnly);
                    }

                    File.Copy(strTempFile, token.DestinationPath, true);
                    File.SetAttributes(token.DestinationPath, File.GetAttributes(token.DestinationPath) & ~FileAttributes.ReadOnly);

                    token.Message = string.Format("File '{0}' is successfully copied to the location '{1}'", token.SourcePath, token.DestinationPath);
                    token.Result = Result.Success;

                    return token;
                }

                return token;
            }
            finally
            {
                // Cleanup runs on every path. Only errors from deleting the .sign file are
                // swallowed, so a failure removing the main temporary file propagates.
                if (File.Exists(strTempFile))
                    File.Delete(strTempFile);

                try
                {
                    if (File.Exists(strTempFile + ".sign"))
                        File.Delete(strTempFile + ".sign");
                }
                catch (IOException)       // Ignore IOException
                {
                }
                catch (UnauthorizedAccessException)   // Ignore UnauthorizedAccessException
                {
                }
            }
        }


        #endregion [Private Helpers]

    }
}
