namespace Interfaces.Applications.Objects
{
    /// <summary>
    /// Event call back raised when one download of a batch is finished
    /// </summary>
    public delegate void DownloadCompletedDelegate(IStatus status);
}
