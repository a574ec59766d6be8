/*
 * An immutable result handed to completion subscribers: a status and its message, set once in the
 * constructor; the one-argument form uses an empty message.
 */
using Interfaces.Applications.Objects;

namespace DownloadManager
{
    internal class DownloadStatus : IStatus
    {
        public DownloadStatus(eStatus status)
        {
            Init(status, "");
        }

        public DownloadStatus(eStatus status, string strMessage)
        {
            Init(status, strMessage);
        }

        private void Init(eStatus status, string strMessage)
        {
            this.Status = status;
            this.Message = strMessage;
        }
        #region IStatus Members

        /// <summary>
        /// Private setters keep the values fixed after Init.
        /// </summary>
        public eStatus Status
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            private set;
        }

        #endregion
    }
}
