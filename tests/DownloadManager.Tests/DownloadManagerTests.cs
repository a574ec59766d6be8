/*
 * Runs small batches through DownloadManager with a policy of UNC_FILE then HTTP, and checks each
 * reported status, the Errors map and the copied files. StartBatch wires DownloadCompleted to
 * record every status and to release a semaphore once per completion. WaitForCompletions then
 * blocks on that semaphore, so each test waits for an exact number of finished downloads before it
 * asserts. Retry and a second DownloadFiles add completions to the same list and semaphore, so
 * later waits count only the new ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Interfaces.Applications.Objects;
using Xunit;
using BatchManager = DownloadManager.DownloadManager;

namespace DownloadManager.Tests
{
    /// <summary>
    /// Batches run through DownloadManager, which checks each copy against its ".sign" file
    /// </summary>
    public class DownloadManagerTests : TempFolderTests
    {
        #region Private members

        /// <summary>
        /// Every status raised so far, across all runs of the batch. It is locked in both the
        /// handler and WaitForCompletions so they never touch it at the same time.
        /// </summary>
        private List<IStatus> m_lstStatuses = new List<IStatus>();
        /// <summary>
        /// Starts at zero and gains one count per completion, so each Wait consumes exactly one
        /// finished download.
        /// </summary>
        private SemaphoreSlim m_semaphoreCompleted = new SemaphoreSlim(0);

        #endregion

        #region Private Functions

        /// <summary>
        /// Starts a batch that copies each asset into the folder "out", trying UNC_FILE then HTTP
        /// once
        /// </summary>
        private BatchManager StartBatch(params IFileAsset[] arrAssets)
        {
            // Both protocols are tried for each asset, and a zero Delay keeps failing assets from
            // pausing between attempts.
            ProtocolPolicy policy = new ProtocolPolicy(new[] { Protocol.UNC_FILE, Protocol.HTTP }, 1);
            policy.Delay = 0;
            BatchManager manager = new BatchManager(policy);
            Dictionary<IFileAsset, string> dicFiles = new Dictionary<IFileAsset, string>();
            foreach (IFileAsset asset in arrAssets)
            {
                dicFiles.Add(asset, Path.Combine(m_strFolder, "out"));
            }
            manager.SetListOfDownloadFiles(dicFiles);
            manager.SetTotalDownloads(arrAssets.Length);
            manager.DownloadCompleted += delegate(IStatus status)
            {
                lock (m_lstStatuses)
                {
                    m_lstStatuses.Add(status);
                }
                m_semaphoreCompleted.Release();
            };
            manager.DownloadFiles();
            return manager;
        }

        /// <summary>
        /// Waits for the next iCount completions and returns the latest status
        /// </summary>
        private IStatus WaitForCompletions(int iCount)
        {
            for (int i = 0; i < iCount; i++)
            {
                // Each wait is bounded at 20 seconds, so a lost event fails the test instead of
                // hanging it.
                Assert.True(m_semaphoreCompleted.Wait(TimeSpan.FromSeconds(20)));
            }
            lock (m_lstStatuses)
            {
                return m_lstStatuses[m_lstStatuses.Count - 1];
            }
        }

        #endregion

        #region Tests

        [Fact]
        public void DownloadFiles_ReportsEachAsset()
        {
            WriteSignedFile("site/f.bin", "served");
            using (HttpFileServer server = new HttpFileServer(Path.Combine(m_strFolder, "site")))
            {
                IFileAsset served = new GenericFileAsset("http://127.0.0.1:" + server.Port + "/f.bin");
                IFileAsset missing = new GenericFileAsset(Path.Combine(m_strFolder, "missing.txt"));
                BatchManager manager = StartBatch(served, missing);
                WaitForCompletions(2);

                Assert.Equal(2, manager.CurrentDownloads);
                IStatus success = m_lstStatuses.Find(status => status.Status == eStatus.Success);
                IStatus failure = m_lstStatuses.Find(status => status.Status == eStatus.Failure);
                Assert.Contains("successfully copied", success.Message);
                // The missing file is the only key in Errors, and its value is the same message as
                // the failed status.
                Assert.Equal(failure.Message, Assert.Single(manager.Errors, pair => pair.Key == missing).Value);
                Assert.Single(manager.Errors);
                Assert.Equal("served", File.ReadAllText(Path.Combine(m_strFolder, "out", "f.bin")));
                // The signature file is copied next to the download.
                Assert.True(File.Exists(Path.Combine(m_strFolder, "out", "f.bin.sign")));
            }
        }

        [Fact]
        public void RetryAndIgnore_KeepTheErrorsOfFailedAssets()
        {
            IFileAsset first = new GenericFileAsset(Path.Combine(m_strFolder, "first.txt"));
            IFileAsset second = new GenericFileAsset(Path.Combine(m_strFolder, "second.txt"));
            BatchManager manager = StartBatch(first, second);
            WaitForCompletions(2);

            // Both sources are absent, so both fail and the latest download counts as an error.
            Assert.True(manager.CheckError);
            Assert.Equal(2, manager.Errors.Count);
            Assert.Equal(manager.Errors[first], m_lstStatuses.Find(status => status.Message.Contains("first.txt")).Message);
            Assert.Contains(manager.GetLastErrorMessage(), manager.Errors.Values);

            // A second run that fails again replaces the asset's error.
            File.WriteAllText(WriteSignedFile("first.txt", "signed"), "changed");
            // The first file now exists but no longer matches its signature, and the second is
            // still absent. This run adds two more completions, four in all.
            manager.DownloadFiles();
            WaitForCompletions(2);
            Assert.Contains("not able to verify the signature", manager.Errors[first]);

            manager.Ignore(second);
            // Ignore removes only the named asset's error.
            Assert.Equal(new[] { first }, manager.Errors.Keys);

            WriteSignedFile("first.txt", "now there");
            manager.Retry(first);
            // The test expects Retry to add one download to the batch, raising the total from 2 to
            // 3.
            Assert.Equal(3, manager.TotalDownloads);
            Assert.Equal(eStatus.Success, WaitForCompletions(1).Status);

            // Completions add up across runs: 2 from the first DownloadFiles, 2 from the second
            // and 1 from Retry give 5.
            Assert.Equal(5, manager.CurrentDownloads);
            Assert.False(manager.CheckError);
            Assert.Equal("", manager.GetLastErrorMessage());
            Assert.Empty(manager.Errors);
            Assert.Equal("now there", File.ReadAllText(Path.Combine(m_strFolder, "out", "first.txt")));
        }

        [Fact]
        public void CancelDownload_DropsTheQueuedAssets()
        {
            foreach (string strName in new[] { "held.txt", "b.txt", "c.txt" })
            {
                WriteSignedFile("site/" + strName, strName);
            }
            using (HttpFileServer server = new HttpFileServer(Path.Combine(m_strFolder, "site")))
            {
                string strUrl = "http://127.0.0.1:" + server.Port + "/";
                IFileAsset last = new GenericFileAsset(strUrl + "c.txt");
                BatchManager manager = StartBatch(new GenericFileAsset(strUrl + "held.txt"), new GenericFileAsset(strUrl + "b.txt"), last);
                // Blocks until the server is holding the first request, so the cancel lands while
                // that request is in flight.
                Assert.True(server.WaitHeld());

                manager.CancelDownload();
                server.Release();
                manager.Retry(last);
                // Completions are consumed one at a time until a success arrives, which skips any
                // failure reported for the cancelled assets.
                while (WaitForCompletions(1).Status != eStatus.Success)
                {
                }

                Assert.True(File.Exists(Path.Combine(m_strFolder, "out", "c.txt")));
                Assert.False(File.Exists(Path.Combine(m_strFolder, "out", "b.txt")));
                // The server log shows that b.txt was dropped before any request was sent for it.
                Assert.DoesNotContain("/b.txt", server.Requests);
            }
        }

        #endregion
    }
}
