using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace DownloadManager.Tests
{
    /// <summary>
    /// Debian's pyftpdlib serving a folder on a free port of 127.0.0.1, ended on Dispose
    /// </summary>
    internal sealed class FtpServer : IDisposable
    {
        #region Private members

        private Process m_process;

        #endregion

        #region C#-Tors & D#-Tors

        public FtpServer(string strFolder)
        {
            Port = HttpFileServer.GetFreePort();
            m_process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -d \"{1}\"", Port, strFolder))
            {
                UseShellExecute = false
            });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        // A successful connect means the server is listening, and the probe
                        // connection is closed at once.
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Dispose();
            throw new TimeoutException("pyftpdlib did not start");
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
            {
                m_process.Kill();
            }
            m_process.WaitForExit();
        }

        #endregion

        #region Properties

        public int Port { get; private set; }

        #endregion
    }
}
