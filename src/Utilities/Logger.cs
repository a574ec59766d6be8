using System.Diagnostics;

namespace Utilities
{
    /// <summary>
    /// Writes the log lines of the library through System.Diagnostics.Trace
    /// </summary>
    internal static class Logger
    {
        #region Public Functions

        /// <summary>
        /// Writes one line to the trace listeners
        /// </summary>
        /// <param name="strMessage">string: Line to be written</param>
        public static void WriteLine(string strMessage)
        {
            Trace.WriteLine(strMessage);
        }

        #endregion
    }
}
