/*
 * Serves a folder's files over HTTP on a loopback port so tests can download from it. The
 * constructor picks a port, starts the listener and runs Listen on a background thread. Listen
 * hands each request to the thread pool, where Answer records the path, may block, then writes the
 * file's bytes or a 404. A path ending in "held.txt" sets m_eventHeld and waits on m_eventRelease,
 * so a test calls WaitHeld to see it arrive and Release to let it finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DownloadManager.Tests
{
    /// <summary>
    /// An HttpListener on a free port of 127.0.0.1 that serves the files of a folder and answers
    /// 404 for a missing one. A request whose path ends with "held.txt" waits until Release.
    /// </summary>
    internal sealed class HttpFileServer : IDisposable
    {
        #region Private members

        private HttpListener m_listener;
        private string m_strFolder;
        private List<string> m_lstRequests = new List<string>();
        /// <summary>
        /// Manual-reset and never reset, so once a held request has arrived every later WaitHeld
        /// returns true at once.
        /// </summary>
        private ManualResetEvent m_eventHeld = new ManualResetEvent(false);
        /// <summary>
        /// Never reset, so after Release or Dispose every held request, including later ones, is
        /// answered without waiting.
        /// </summary>
        private ManualResetEvent m_eventRelease = new ManualResetEvent(false);

        #endregion

        #region C#-Tors & D#-Tors

        public HttpFileServer(string strFolder)
        {
            m_strFolder = strFolder;
            Port = GetFreePort();
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Port));
            m_listener.Start();
            // A background thread does not keep the test process alive after the tests end.
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Set before closing so handlers blocked in Answer wake up instead of waiting forever.
            m_eventRelease.Set();
            m_listener.Close();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Returns a port of 127.0.0.1 that nothing listens on
        /// </summary>
        public static int GetFreePort()
        {
            // Port 0 lets the system pick an unused port, read back from LocalEndpoint and freed
            // by Stop so HttpListener can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int iPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return iPort;
        }

        /// <summary>
        /// Waits until a held request has arrived
        /// </summary>
        public bool WaitHeld()
        {
            // Gives false if no held request arrives within 20 seconds.
            return m_eventHeld.WaitOne(TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// Lets the held requests be answered
        /// </summary>
        public void Release()
        {
            m_eventRelease.Set();
        }

        #endregion

        #region Properties

        public int Port { get; private set; }

        /// <summary>
        /// Gets the paths asked for so far
        /// </summary>
        public string[] Requests
        {
            get
            {
                lock (m_lstRequests)
                {
                    // Copied under the lock, since pool threads keep adding paths while a test
                    // reads them.
                    return m_lstRequests.ToArray();
                }
            }
        }

        #endregion

        #region Private Functions

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Blocks until a request comes; after Close it throws, and the catch ends this
                    // thread.
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Answering on the pool keeps a held request from stopping the loop from accepting
                // others.
                ThreadPool.QueueUserWorkItem(delegate { Answer(context); });
            }
        }

        private void Answer(HttpListenerContext context)
        {
            // AbsolutePath drops the query, so "/a.txt?x=1" is recorded and served as "/a.txt".
            string strPath = context.Request.Url.AbsolutePath;
            lock (m_lstRequests)
            {
                m_lstRequests.Add(strPath);
            }
            if (strPath.EndsWith("held.txt"))
            {
                m_eventHeld.Set();
                m_eventRelease.WaitOne();
            }
            // The leading slash is trimmed because Path.Combine would otherwise return the rooted
            // "/a.txt" and ignore the folder.
            string strFile = Path.Combine(m_strFolder, strPath.TrimStart('/'));
            if (File.Exists(strFile))
            {
                byte[] arrBytes = File.ReadAllBytes(strFile);
                context.Response.OutputStream.Write(arrBytes, 0, arrBytes.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            // Closing sends the response, with the default 200 status when the file was written.
            context.Response.Close();
        }

        #endregion
    }
}
