namespace Utilities
{
    /// <summary>
    /// Checks on the paths handed to the library
    /// </summary>
    internal static class FileIOOperations
    {
        #region Public Functions

        /// <summary>
        /// True when a segment of the path, split on '/' and '\', is "..". Null or empty paths
        /// give false, so that the callers' own checks still run.
        /// </summary>
        /// <param name="strPath">string: Path to be checked</param>
        public static bool ContainsInvalidRelativePath(string strPath)
        {
            if (string.IsNullOrEmpty(strPath))
            {
                return false;
            }

            foreach (string strSegment in strPath.Split('/', '\\'))
            {
                if (strSegment == "..")
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
