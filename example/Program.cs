using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DownloadManager;
using Interfaces.Applications.Objects;

namespace DownloadManagerExample
{
    /// <summary>
    /// Copies the sources named on the command line into a folder as one batch, then asks for
    /// each failed asset whether to retry it or to leave it out
    /// </summary>
    public static class Program
    {
        #region Main

        [STAThread]
        public static int Main(string[] arrArgs)
        {
            if (arrArgs.Length < 2)
            {
                Console.WriteLine("Usage: DownloadManagerExample <destination folder> <source> [<source> ...]");
                return 2;
            }

            // A full path, since Mono's MONO_IOMAP does not find a relative path joined with '\'.
            string strDestination = Path.GetFullPath(arrArgs[0]);
            Dictionary<IFileAsset, string> dicFiles = new Dictionary<IFileAsset, string>();
            for (int i = 1; i < arrArgs.Length; i++)
            {
                dicFiles.Add(new GenericFileAsset(arrArgs[i]), strDestination);
            }

            DownloadManager.DownloadManager manager = new DownloadManager.DownloadManager(new ProtocolPolicy());
            manager.SetListOfDownloadFiles(dicFiles);
            manager.SetTotalDownloads(dicFiles.Count);
            manager.DownloadCompleted += delegate(IStatus status)
            {
                Console.WriteLine("{0}: {1} ({2} of {3})", status.Status, status.Message, manager.CurrentDownloads, manager.TotalDownloads);
            };
            manager.DownloadFiles();
            WaitForDownloads(manager);

            int iLeftOut = 0;
            while (manager.Errors.Count > 0)
            {
                IFileAsset asset = new List<IFileAsset>(manager.Errors.Keys)[0];
                using (CustomMessageBox box = new CustomMessageBox("Download failed", asset.FullPath + ": " + manager.Errors[asset]))
                {
                    if (box.ShowDialog() == DialogResult.Retry)
                    {
                        manager.Retry(asset);
                        WaitForDownloads(manager);
                    }
                    else
                    {
                        manager.Ignore(asset);
                        iLeftOut++;
                    }
                }
            }

            // The prompts end only when every asset is copied or left out.
            Console.WriteLine("{0} copied, {1} left out", dicFiles.Count - iLeftOut, iLeftOut);
            return iLeftOut == 0 ? 0 : 1;
        }

        #endregion

        #region Private Functions

        private static void WaitForDownloads(DownloadManager.DownloadManager manager)
        {
            while (manager.CurrentDownloads < manager.TotalDownloads)
            {
                Thread.Sleep(100);
            }
        }

        #endregion
    }
}
