using Interfaces.Applications.Objects;

namespace DownloadManager
{
    /// <summary>
    /// File asset identified by its full path
    /// </summary>
    public class GenericFileAsset : IFileAsset
    {
        public GenericFileAsset(string strFullPath)
        {
            // The path is set once here; the private setter keeps it fixed afterwards.
            FullPath = strFullPath;
        }

        public string FullPath { get; private set; }
    }
}
