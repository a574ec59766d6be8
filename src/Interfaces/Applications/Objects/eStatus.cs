namespace Interfaces.Applications.Objects
{
    /// <summary>
    /// Outcome of one download
    /// </summary>
    public enum eStatus
    {
        Success,
        Failure
    }
}
