using System;
using System.Net;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex.AgentConfiguration
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// Builds the proxy a request to the server or RDS goes through, from its network parameters.
    /// </summary>
    public class ExamineProxyAvailabilityHelper
    {
        /// <summary>
        /// UseSystemProxySetting 1 gives the system proxy; otherwise an address with a port gives
        /// that proxy, with the user name and the decrypted password; otherwise a_pWebProxy is
        /// null and the request goes direct.
        /// </summary>
        public Error BuildProxyObjectHelper(NetworkParameters a_pNetworkParameters, ref IWebProxy a_pWebProxy)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            WebProxy l_pWebProxy = null;
            string l_szPlainPassword = null;

            try
            {
                a_pWebProxy = null;
                if (a_pNetworkParameters.UseSystemProxySetting == 1)
                {
                    a_pWebProxy = WebRequest.GetSystemWebProxy();
                    a_pWebProxy.Credentials = CredentialCache.DefaultCredentials;
                }
                else if (!string.IsNullOrEmpty(a_pNetworkParameters.ProxyAddress) && a_pNetworkParameters.ProxyPort > 0)
                {
                    l_pWebProxy = new WebProxy(a_pNetworkParameters.ProxyAddress, a_pNetworkParameters.ProxyPort);
                    if (!string.IsNullOrEmpty(a_pNetworkParameters.ProxyUserName))
                    {
                        l_Error = DecryptProxyPassword(a_pNetworkParameters.ProxyPassword, ref l_szPlainPassword);
                        if (!l_Error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to decrypt proxy password");
                            Log4cplus.DEBUG_LogMessage("Leave");
                            return l_Error;
                        }
                        l_pWebProxy.Credentials = new NetworkCredential(a_pNetworkParameters.ProxyUserName, l_szPlainPassword);
                    }
                    a_pWebProxy = l_pWebProxy;
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// The proxy password is kept encrypted in the agent configuration; an empty one stays empty.
        /// </summary>
        public Error DecryptProxyPassword(string a_szEncryptedPassword, ref string a_szPlainPassword)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            try
            {
                if (string.IsNullOrEmpty(a_szEncryptedPassword))
                {
                    a_szPlainPassword = string.Empty;
                }
                else
                {
                    l_Error = new EncryptionUtilities().DecryptString(a_szEncryptedPassword, ref a_szPlainPassword);
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
    }
}
