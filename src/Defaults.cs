/*
 * Holds the starting values the downloader reads: the worker limit at construction and the retry
 * count given to single-protocol policies.
 */
using TorritixSecurityManager;

namespace DownloadManager
{
    public class Defaults
    {
        public Defaults() { }

        #region Default Variables
        public static int DEFAULT_MAX_CONNECTIONS = 1;
        public static int DEFAULT_CHUNK_SIZE = 16;
        public static int DEFAULT_RETRY_COUNT = 5;
        public static int DEFAULT_RETRY_DELAY = 5;
        #endregion
    }
}
