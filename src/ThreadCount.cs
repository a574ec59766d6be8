namespace DownloadManager
{
    /// <summary>
    /// Used to overcome the problem with the ref int which can't be passed to a different thread
    /// </summary>
    public class ThreadCount
    {
        /// <summary>
        /// A field, not a property, so it can be passed by ref.
        /// </summary>
        public int Count;
    }
}
