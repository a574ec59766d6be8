namespace TorritixSecurityManager
{
    /// <summary>
    /// Decides whether a copied file may be kept
    /// </summary>
    public interface ISecurity
    {
        /// <summary>
        /// Verifies the file against its signature
        /// </summary>
        /// <param name="strFile">string: File to be verified</param>
        /// <returns>bool: True when the file may be kept</returns>
        bool Verify(string strFile);
    }
}
