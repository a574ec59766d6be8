using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DownloadManager;
using Xunit;

namespace DownloadManager.Tests
{
    /// <summary>
    /// Copies through Downloader as a program that references the library does
    /// </summary>
    public class DownloaderTests : TempFolderTests
    {
        #region Private Functions

        /// <summary>
        /// A zero Delay removes the pause after each failed round, so tests with a failing protocol
        /// finish quickly. The same policy is returned so it can be built inline.
        /// </summary>
        private static ProtocolPolicy NoDelay(ProtocolPolicy policy)
        {
            policy.Delay = 0;
            return policy;
        }

        #endregion

        #region Tests

        [Fact]
        public void DownloadFile_CopiesLocalFileIntoFolder()
        {
            string strSource = WriteFile("a.txt", "local bytes");
            string strDestination = Path.Combine(m_strFolder, "out");

            // With the parameterless Downloader and no protocol argument, a plain local path is
            // copied under its own name into the destination folder.
            Token token = new Downloader().DownloadFile(strSource, strDestination);

            Assert.Equal(Result.Success, token.Result);
            Assert.Equal("local bytes", File.ReadAllText(Path.Combine(strDestination, "a.txt")));
        }

        [Fact]
        public void DownloadFile_PathRules()
        {
            string strSource = WriteFile("a.txt", "named");
            Downloader downloader = new Downloader(NoDelay(new ProtocolPolicy()));

            // Only the last segment counts as the file's name, wherever else its text stands.
            string strNamed = Path.Combine(m_strFolder, "a.txt.d", "a.txt");
            // The destination ends in a segment equal to the source's name, so it is taken as the
            // file path and the folder a.txt.d is its parent.
            Assert.Equal(Result.Success, downloader.DownloadFile(strSource, strNamed, Protocol.UNC_FILE).Result);
            Assert.Equal("named", File.ReadAllText(strNamed));
            // Here the last segment differs from a.txt, so xa.txt is treated as a folder and the
            // file lands at xa.txt/a.txt.
            Assert.Equal(Result.Success, downloader.DownloadFile(strSource, Path.Combine(m_strFolder, "xa.txt"), Protocol.UNC_FILE).Result);
            Assert.Equal("named", File.ReadAllText(Path.Combine(m_strFolder, "xa.txt", "a.txt")));

            // A '..' segment in the source or the destination, with either separator, yields no
            // token at all.
            Assert.Null(downloader.DownloadFile(m_strFolder + "/x/../a.txt", m_strFolder));
            Assert.Null(downloader.DownloadFile(strSource, m_strFolder + "\\..\\out"));
            // An empty source throws at once on the synchronous path.
            Assert.Throws<ArgumentNullException>(() => downloader.DownloadFile("", m_strFolder));

            // A missing local file gives a Failure token rather than an exception.
            Token missing = downloader.DownloadFile(Path.Combine(m_strFolder, "none.txt"), m_strFolder, Protocol.UNC_FILE);
            Assert.Equal(Result.Failure, missing.Result);
            Assert.StartsWith("Downloader is not able to find the mentioned file", missing.Message);
        }

        [Fact]
        public void DownloadFile_OverHttp()
        {
            WriteFile("site/dir/f.bin", "http bytes");
            string strOut = Path.Combine(m_strFolder, "out");
            Downloader downloader = new Downloader(NoDelay(new ProtocolPolicy()));
            using (HttpFileServer server = new HttpFileServer(Path.Combine(m_strFolder, "site")))
            {
                // A source with no scheme is fetched over HTTP when that protocol is named.
                Token token = downloader.DownloadFile("127.0.0.1:" + server.Port + "/dir/f.bin", strOut, Protocol.HTTP);
                Assert.Equal(Result.Success, token.Result);
                Assert.Equal("http bytes", File.ReadAllText(Path.Combine(strOut, "f.bin")));

                token = downloader.DownloadFile("http://127.0.0.1:" + server.Port + "/dir/none.bin", strOut, Protocol.HTTP);
                Assert.Equal(Result.Failure, token.Result);
                // The server's 404 status reaches the token's message.
                Assert.Contains("404", token.Message);
            }

            // A secure URL keeps its scheme: the copy opens its TLS handshake at the given port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<int> firstByte = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // The listener stops after its one client, and only the first byte that client
                    // sends is read.
                    listener.Stop();
                    return client.GetStream().ReadByte();
                }
            });
            // The port is read from LocalEndpoint because the listener was bound to port 0 and got
            // a free port from the system. The call's own result is not checked.
            downloader.DownloadFile("https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/f.bin", strOut, Protocol.HTTP);
            Assert.True(firstByte.Wait(TimeSpan.FromSeconds(20)));
            // 0x16 is the content type of a TLS handshake record, so the request went out as TLS
            // rather than plain HTTP.
            Assert.Equal(0x16, firstByte.Result);
        }

        [Fact]
        public void DownloadFile_OverFtp()
        {
            WriteFile("site/f.txt", "ftp bytes");
            string strOut = Path.Combine(m_strFolder, "out");
            using (FtpServer server = new FtpServer(Path.Combine(m_strFolder, "site")))
            {
                Token token = new Downloader().DownloadFile("ftp://127.0.0.1:" + server.Port + "/f.txt", strOut, Protocol.FTP);
                Assert.Equal(Result.Success, token.Result);
                Assert.Equal("ftp bytes", File.ReadAllText(Path.Combine(strOut, "f.txt")));
            }
        }

        [Fact]
        public void ProtocolPolicy_FallsBackInOrder()
        {
            // The list goes from FTP, to FTP then UNC_FILE, to HTTP, FTP, UNC_FILE after the
            // insert at 0. The calls with index 9, past the end, must not throw. After FTP and
            // index 9 are removed, the test expects exactly HTTP then UNC_FILE.
            ProtocolPolicy policy = new ProtocolPolicy(Protocol.FTP, 1);
            policy.AddProtocol(Protocol.UNC_FILE);
            policy.InsertProtocol(0, Protocol.HTTP);
            policy.InsertProtocol(9, Protocol.FTP);
            policy.RemoveProtocol(Protocol.FTP);
            policy.RemoveProtocol(9);
            Assert.Equal(new[] { Protocol.HTTP, Protocol.UNC_FILE }, policy.Protocols);

            string strSource = WriteFile("a.txt", "fallback");
            // The local path is copied even though HTTP comes first, so the next protocol in the
            // list is tried.
            Token token = new Downloader(policy).DownloadFile(strSource, Path.Combine(m_strFolder, "out"));

            Assert.Equal(Result.Success, token.Result);
            Assert.Equal("fallback", File.ReadAllText(Path.Combine(m_strFolder, "out", "a.txt")));

            policy.ClearPolicy();
            Assert.Empty(policy.Protocols);
        }

        [Fact]
        public void DownloadFile_RetriesDefaultRoundsWithDelay()
        {
            int iOldRetryCount = Defaults.DEFAULT_RETRY_COUNT;
            // Lowered to 2 so the failing download makes exactly two rounds. The old value is put
            // back in finally because Defaults is static.
            Defaults.DEFAULT_RETRY_COUNT = 2;
            try
            {
                ProtocolPolicy policy = new ProtocolPolicy();
                policy.Delay = 1;
                using (HttpFileServer server = new HttpFileServer(m_strFolder))
                {
                    Stopwatch watch = Stopwatch.StartNew();
                    // none.bin is absent from the served folder, so every round ends in a failed
                    // request.
                    Token token = new Downloader(policy).DownloadFile("127.0.0.1:" + server.Port + "/none.bin", m_strFolder, Protocol.HTTP);

                    Assert.Equal(Result.Failure, token.Result);
                    // With only HTTP named, two rounds give two requests, and two pauses of 1
                    // second give at least 2 seconds.
                    Assert.Equal(2, server.Requests.Length);
                    // Each of the two rounds ends with a pause of Delay seconds.
                    Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(2), "rounds are Delay seconds apart");
                }
            }
            finally
            {
                Defaults.DEFAULT_RETRY_COUNT = iOldRetryCount;
            }
        }

        [Fact]
        public void DownloadFileAsync_QueuesAndReportsEachToken()
        {
            string strOut = Path.Combine(m_strFolder, "out");
            List<Token> lstCompleted = new List<Token>();
            // Each event has two subscribers, and both are called for each of the four tokens.
            CountdownEvent started = new CountdownEvent(8);
            CountdownEvent completed = new CountdownEvent(8);
            Downloader downloader = new Downloader(NoDelay(new ProtocolPolicy(new[] { Protocol.UNC_FILE, Protocol.HTTP }, 1)));
            downloader.DownloadStateChangedEvent += delegate { started.Signal(); };
            downloader.DownloadStateChangedEvent += delegate { started.Signal(); };
            downloader.FileDownloadCompleted += delegate { completed.Signal(); };
            downloader.FileDownloadCompleted += delegate(Token token)
            {
                lock (lstCompleted)
                {
                    lstCompleted.Add(token);
                }
                completed.Signal();
            };
            using (HttpFileServer server = new HttpFileServer(m_strFolder))
            {
                WriteFile("held.txt", "held");
                // The server holds this request open, so the calls that follow have to queue
                // behind it.
                Token held = downloader.DownloadFileAsync("http://127.0.0.1:" + server.Port + "/held.txt", strOut, "held");
                Assert.True(server.WaitHeld());
                // An empty source fails on its own, and the worker goes on with the queue.
                downloader.DownloadFileAsync("", strOut, "empty");
                // The sources written here are local paths, which UNC_FILE copies once the worker
                // reaches them.
                Token first = downloader.DownloadFileAsync(WriteFile("b.txt", "b"), strOut, "b");
                Token second = downloader.DownloadFileAsync(WriteFile("c.txt", "c"), strOut, "c");

                // One connection: the held request keeps the others queued.
                Assert.Equal(Result.Queued, first.Result);
                Assert.Equal(Result.Queued, second.Result);
                Assert.NotEqual(first.TokenId, second.TokenId);

                // Releasing the held request lets the worker drain the queue. Both countdowns
                // reach zero only after all four tokens have passed both subscribers.
                server.Release();
                Assert.True(completed.Wait(TimeSpan.FromSeconds(20)));
                Assert.True(started.Wait(TimeSpan.FromSeconds(20)));
            }

            // Only the token for the empty source may fail; every other token must end in Success.
            Assert.All(lstCompleted, token => Assert.Equal("empty".Equals(token.UserToken) ? Result.Failure : Result.Success, token.Result));
            List<object> lstUserTokens = lstCompleted.ConvertAll(token => token.UserToken);
            lstUserTokens.Sort();
            // Sorting makes the check independent of completion order. The list of four shows that
            // each token reached the recording subscriber exactly once.
            Assert.Equal(new object[] { "b", "c", "empty", "held" }, lstUserTokens);
            Assert.Equal("c", File.ReadAllText(Path.Combine(strOut, "c.txt")));
        }

        [Fact]
        public void Cancel_DropsQueuedAndLetsLaterDownloadsRun()
        {
            string strOut = Path.Combine(m_strFolder, "out");
            foreach (string strName in new[] { "held.txt", "b.txt", "c.txt", "d.txt" })
            {
                WriteFile("site/" + strName, strName);
            }
            ManualResetEvent later = new ManualResetEvent(false);
            Downloader downloader = new Downloader(NoDelay(new ProtocolPolicy(Protocol.HTTP, 1)));
            // A single connection makes held.txt block b.txt and c.txt in the queue while the
            // server holds it.
            downloader.MaxConnections = 1;
            using (HttpFileServer server = new HttpFileServer(Path.Combine(m_strFolder, "site")))
            {
                string strUrl = "127.0.0.1:" + server.Port + "/";
                downloader.DownloadFileAsync(strUrl + "held.txt", strOut);
                downloader.DownloadFileAsync(strUrl + "b.txt", strOut);
                downloader.DownloadFileAsync(strUrl + "c.txt", strOut);
                Assert.True(server.WaitHeld());

                // Cancel comes while held.txt is in flight, so only the queued work is dropped.
                downloader.Cancel();
                server.Release();

                // A download queued after the cancel must still run, so Cancel leaves the
                // downloader usable.
                Token token = downloader.DownloadFileAsync(strUrl + "d.txt", strOut);
                downloader.FileDownloadCompleted += delegate(Token done)
                {
                    if (done.TokenId == token.TokenId)
                    {
                        later.Set();
                    }
                };
                Assert.True(later.WaitOne(TimeSpan.FromSeconds(20)));

                Assert.Equal(Result.Success, token.Result);
                // Neither cancelled file was ever requested from the server.
                Assert.DoesNotContain("/b.txt", server.Requests);
                Assert.DoesNotContain("/c.txt", server.Requests);
                Assert.False(File.Exists(Path.Combine(strOut, "b.txt")));
            }
        }

        [Fact]
        public void Proxy_CarriesHttpDownloads()
        {
            IWebProxy oldProxy = Proxy.WebProxy;
            // The default proxy carries the process's default credentials.
            Assert.Same(CredentialCache.DefaultCredentials, oldProxy.Credentials);

            WriteFile("dir/f.txt", "proxied");
            string strRequestLine = null;
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread proxyThread = new Thread(delegate()
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream()))
                {
                    // The first line is the request line. The loop then skips header lines up to
                    // the blank line that ends them.
                    strRequestLine = reader.ReadLine();
                    while (reader.ReadLine() != "")
                    {
                    }
                    // The path of the requested URL is mapped onto the temp folder, so the proxy
                    // serves dir/f.txt from disk.
                    byte[] arrBody = File.ReadAllBytes(Path.Combine(m_strFolder, new Uri(strRequestLine.Split(' ')[1]).AbsolutePath.TrimStart('/')));
                    byte[] arrHead = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + arrBody.Length + "\r\n\r\n");
                    client.GetStream().Write(arrHead, 0, arrHead.Length);
                    client.GetStream().Write(arrBody, 0, arrBody.Length);
                }
            });
            // As a background thread, it cannot keep the test process alive if no request ever
            // arrives.
            proxyThread.IsBackground = true;
            proxyThread.Start();

            Proxy.WebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                // The .invalid domain is reserved and never resolves, so success shows that the
                // request went through the proxy.
                Token token = new Downloader().DownloadFile("http://files.invalid/dir/f.txt", m_strFolder, Protocol.HTTP);

                Assert.Equal(Result.Success, token.Result);
                Assert.Equal("proxied", File.ReadAllText(Path.Combine(m_strFolder, "f.txt")));
                // Through a proxy, the request line carries the full absolute URL, not just the
                // path.
                Assert.StartsWith("GET http://files.invalid/dir/f.txt ", strRequestLine);
            }
            finally
            {
                // Proxy.WebProxy is static, so it is restored for the tests that follow.
                Proxy.WebProxy = oldProxy;
                listener.Stop();
            }
        }

        #endregion
    }
}
