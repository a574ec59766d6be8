namespace Interfaces.Applications.Objects
{
    /// <summary>
    /// The status of one finished download
    /// </summary>
    public interface IStatus
    {
        /// <summary>
        /// Gets whether the download succeeded
        /// </summary>
        eStatus Status { get; }

        /// <summary>
        /// Gets the message of the download
        /// </summary>
        string Message { get; }
    }
}
