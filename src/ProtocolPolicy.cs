using System;
using System.Collections.Generic;

namespace DownloadManager
{
    /// <summary>
    /// Specifies the protocol, number of retry to download the file in case of failurse along with the delay between to retries.
    /// </summary>
    public class ProtocolPolicy
    {
        #region [Private]

        private List<Protocol> m_lstProtocols;
        private int m_iRetryCount;
        /// <summary>
        /// Stored in milliseconds; the Delay property reads and writes seconds.
        /// </summary>
        private int m_iDelay;

        #endregion

        #region [ Constructor]

        /// <summary>
        /// Initilializes a new instance of the ProtocolPolicy Class
        /// </summary>
        public ProtocolPolicy()
        {
            m_lstProtocols = new List<Protocol>();

            foreach (int val in Enum.GetValues(typeof(Protocol)))
            {
                m_lstProtocols.Add((Protocol)val);
            }

            m_iRetryCount = Defaults.DEFAULT_RETRY_COUNT;
            m_iDelay = Defaults.DEFAULT_RETRY_DELAY * 1000;
        }

        /// <summary>
        /// Initilializes a new instance of the ProtocolPolicy Class
        /// </summary>
        /// <param name="protocol">Protocol: Specifies the protocol type</param>
        /// <param name="iRetrycount">int: Specifies the number of times to be retried in case of failure</param>
        public ProtocolPolicy(Protocol protocol, int iRetrycount)
        {
           // Any retry count is kept here, including zero or negative; the array overload below
           // replaces non-positive values with the default.
           m_lstProtocols = new List<Protocol>();
           m_lstProtocols.Add(protocol);
           m_iRetryCount = iRetrycount;
           m_iDelay = Defaults.DEFAULT_RETRY_DELAY * 1000;
        }

        /// <summary>
        /// Initilializes a new instance of the ProtocolPolicy Class
        /// </summary>
        /// <param name="arrProtocols">Protocol[]: Specifies the array of protocols</param>
        /// <param name="iRetrycount">int: Specifies the number of times to be retried in case of failure</param>
        public ProtocolPolicy(Protocol[] arrProtocols, int iRetrycount)
        {
            m_lstProtocols = new List<Protocol>();

            // A null array means every protocol in declaration order. An empty array leaves the
            // list empty.
            if (arrProtocols != null )
            {
                foreach (Protocol value in arrProtocols)
	            {
                    m_lstProtocols.Add(value);
	            }
            }
            else
            {
                foreach (int val in Enum.GetValues(typeof(Protocol)))
                {
                    m_lstProtocols.Add((Protocol)val);
                }
            }
            
           
           if (iRetrycount > 0)
           {
               m_iRetryCount = iRetrycount;
           }
           else
           {
               m_iRetryCount = Defaults.DEFAULT_RETRY_COUNT;
           }
           m_iDelay = Defaults.DEFAULT_RETRY_DELAY * 1000;
        }

        #endregion [ Constructor]

         #region [ Properties ]

        /// <summary>
        /// Gets or sets the protocol to be used to copy the application
        /// </summary>
        public Protocol[] Protocols
        {
            get 
            { 
                // Returns a copy, so changing the array does not change the policy.
                Protocol[] arrProtocols = new Protocol[m_lstProtocols.Count];
                
                m_lstProtocols.CopyTo(arrProtocols);

                return arrProtocols;
            }
            set 
            {
                // null is ignored and the list is left unchanged. An empty array clears the list.
                if (value != null)
                {
                    m_lstProtocols.Clear();
                    foreach (Protocol protocol in value)
                    {
                        if (value.Length > 0)
                        {
                            m_lstProtocols.Add(protocol);
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Gets or sets the Retry Count
        /// </summary>
        public int RetryCount
        {
            get { return m_iRetryCount; }
            set { m_iRetryCount = value; }  
        }

        /// <summary>
        /// Gets or sets Retries Delay
        /// </summary>
        public int Delay
        {
            // Integer division: a stored delay of 2500 ms reads back as 2 seconds.
            get { return m_iDelay/1000; }
            // Example: 3 stores 3000 ms.
            set { m_iDelay = value * 1000; }
        }

        #endregion

         #region [ Methods ]

         /// <summary>
        /// Adds new download protocol to the end of the download priority list.
        /// </summary>
        /// <param name="protocol">Protocol: Add specified protocol to the end of the priority list</param>
        public void AddProtocol(Protocol protocol)
        {
            // Duplicates are not rejected.
            m_lstProtocols.Add(protocol);
        }

        /// <summary>
        /// Insert the protocol to the specified priority position.
        /// </summary>
        /// <param name="index">int: Specify the index at which the particular protocol.</param>
        /// <param name="protocol">Protocol: Specifies the protocol to be added.</param>
        public void InsertProtocol(int index, Protocol protocol)
        {
            // An index equal to Count appends. Any other out-of-range index is ignored silently.
            if (index >= 0 && index <= m_lstProtocols.Count)
            {
                m_lstProtocols.Insert(index, protocol);
            }
        }

        /// <summary>
        /// Removes the protocol from the download list.
        /// </summary>
        /// <param name="index">Int: Specifies the index of the protocol to be removed from the list.</param>
        public void RemoveProtocol(int index)
        {
            // An out-of-range index is ignored silently.
            if (index >= 0 && index < m_lstProtocols.Count)
            {
                m_lstProtocols.RemoveAt(index);
            }
        }

        /// <summary>
        /// Removes the specifed protocol from the download list
        /// </summary>
        /// <param name="protocol">Protocol: Specifies the protocol to be removed.</param>
        public void RemoveProtocol(Protocol protocol)
        {
            // List.Remove drops only the first occurrence of the protocol.
            m_lstProtocols.Remove(protocol);
        }

        /// <summary>
        /// Clear the downlaod list.
        /// </summary>
        public void ClearPolicy()
        {
            m_lstProtocols.Clear();
        }
        #endregion
    }
}
