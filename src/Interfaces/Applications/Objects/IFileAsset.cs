namespace Interfaces.Applications.Objects
{
    /// <summary>
    /// A file to be downloaded
    /// </summary>
    public interface IFileAsset
    {
        /// <summary>
        /// Gets the full path of the file
        /// </summary>
        string FullPath { get; }
    }
}
