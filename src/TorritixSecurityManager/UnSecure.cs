namespace TorritixSecurityManager
{
    /// <summary>
    /// Verifies nothing: every file is accepted
    /// </summary>
    public class UnSecure : ISecurity
    {
        #region ISecurity Members

        public bool Verify(string strFile)
        {
            return true;
        }

        #endregion
    }
}
