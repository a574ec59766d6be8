using System;
using Interfaces.Applications.Objects;

namespace DownloadManager
{
    public class Token
    {
        #region [Private Data Member]

        private string m_strMessage;

        private Result m_enumResult;

        private string m_strSourcePath;

        private string m_strDestinationPath;

        private ProtocolPolicy m_objProtocolPolicy;

        private object m_objUserState;

        private string m_strTokenId;

        #endregion

        #region [constructor]

        /// <summary>
        /// Initialises the new instance of the Token Class
        /// </summary>
        public Token()
        {
            m_strMessage = "";
            // New tokens start as Queued, with empty paths and a policy holding every protocol.
            // TokenId stays null until it is set.
            m_enumResult = Result.Queued;
            m_strDestinationPath = "";
            m_strSourcePath = "";
            m_objProtocolPolicy = new ProtocolPolicy();
            m_objUserState = null;
        }

        /// <summary>
        /// Initiliazes a new instance of the Token class
        /// </summary>
        /// <param name="result">Result : Download state such as Sucess , Failure or Error</param>
        /// <param name="strMessage">string: Message to know the status of the download</param>
        /// <param name="strSourceFile">string: Source file</param>
        /// <param name="strDestinationFile">string: Destination File</param>
        public Token(string strMessage, Result result, string strSourceFile, string strDestinationFile, ProtocolPolicy protocolPolicy, object userState)
        {
            m_strMessage = strMessage;
            m_enumResult = result;
            m_strSourcePath = strSourceFile;
            m_strDestinationPath = strDestinationFile;
            m_objUserState = userState;
            // The policy is stored as given, including null; the default constructor is the only
            // one that creates one.
            m_objProtocolPolicy = protocolPolicy;
            
        }

        #endregion [constructor]

        #region [Public Properties]
        /// <summary>
        /// Gets or sets the message
        /// </summary>
        public string Message
        {
            get { return m_strMessage; }
            set { m_strMessage = value; }
        }

        /// <summary>
        /// Gets or sets the result
        /// </summary>
        public Result Result
        {
            get { return m_enumResult; }
            set { m_enumResult = value; }
        }

        /// <summary>
        /// Gets or sets the Source file path
        /// </summary>
        public string SourcePath
        {
            get { return m_strSourcePath; }
            set { m_strSourcePath = value; }
        }

        /// <summary>
        /// Gets or sets the destination file path
        /// </summary>
        public string DestinationPath
        {
            get { return m_strDestinationPath; }
            set { m_strDestinationPath = value; }
        }

        /// <summary>
        /// Get or sets the Protocol Policy
        /// </summary>
        public ProtocolPolicy ProtocolPolicy
        {
            get { return m_objProtocolPolicy; }
            set { m_objProtocolPolicy = value;}
        }

        /// <summary>
        /// Gets or sets the user token
        /// </summary>
        public object UserToken
        {
            // Backed by the userState given to the constructor.
            get { return m_objUserState; }
           set { m_objUserState = value; }
        }

        public string TokenId
        {
            get { return m_strTokenId; }
            set { m_strTokenId = value; }
        }

        #endregion [Public Properties]

        #region [ Private Members ]

        /// <summary>
        /// Returns a new GUID string on each call. It is not assigned to TokenId automatically.
        /// </summary>
        public static string GetUniqueId()
        {
            return Guid.NewGuid().ToString();
        }

        #endregion [ Private Members ]

    }
}
