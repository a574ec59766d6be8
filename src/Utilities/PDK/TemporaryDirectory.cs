using System;
using System.IO;

namespace Utilities.PDK
{
    /// <summary>
    /// Names files in the temp folder of the system
    /// </summary>
    internal static class TemporaryDirectory
    {
        #region Public Functions

        /// <summary>
        /// Returns the path of a new unique file in the temp folder of the system
        /// </summary>
        public static string GetNewTempFilename()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        #endregion
    }
}
