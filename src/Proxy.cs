/*
 * Keeps one process-wide IWebProxy for DownloadFile. The getter lazily takes the system default
 * proxy, attaches the current user's default credentials and caches it, while the setter replaces
 * the cached value.
 */
using System.Configuration;
using System.Net;

namespace DownloadManager
{
    public sealed class Proxy
    {
        private static IWebProxy m_webProxy;

        public static IWebProxy WebProxy
        {
            get
            {
                // A null cache, including one left by setting null, causes a new lookup. A null
                // default proxy is not cached, so every read retries.
                if (m_webProxy == null)
                {
                    try
                    {
                        m_webProxy = WebRequest.DefaultWebProxy;
                        if (m_webProxy != null)
                        {
                            m_webProxy.Credentials = CredentialCache.DefaultCredentials;
                        }
                        return m_webProxy;
                    }
                    catch (ConfigurationException)
                    {
                        throw new ConfigurationException("You don’t have sufficient privileges to access internet either directly or through a proxy server.");
                    }
                }
                else
                {
                    return m_webProxy;
                }
            }

            set
            {
                m_webProxy = value;
            }
        }
    }
}
