using System;
using System.IO;
using System.Net;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.BelveRex.Communication
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// One HTTP request to the server or RDS: POST with a body or GET, through the proxy the
    /// network parameters name, with the agent's HttpTimeOut (milliseconds). The reply body is
    /// handed back as text.
    /// </summary>
    public class HttpGetAndPostMethods
    {
        public Error PostToServer(string a_szURL, NetworkParameters a_pNetworkParameters, string a_szContentType, byte[] a_pBody, ref string a_szResponse)
        {
            return SendRequest("POST", a_szURL, a_pNetworkParameters, a_szContentType, a_pBody, ref a_szResponse);
        }

        public Error GetRequest(string a_szURL, NetworkParameters a_pNetworkParameters, ref string a_szResponse)
        {
            return SendRequest("GET", a_szURL, a_pNetworkParameters, null, null, ref a_szResponse);
        }

        protected Error SendRequest(string a_szMethod, string a_szURL, NetworkParameters a_pNetworkParameters, string a_szContentType, byte[] a_pBody, ref string a_szResponse)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            IWebProxy l_pWebProxy = null;
            HttpWebRequest l_pRequest = null;
            int l_iTimeOut = 0;

            try
            {
                l_Error = new ExamineProxyAvailabilityHelper().BuildProxyObjectHelper(a_pNetworkParameters, ref l_pWebProxy);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build proxy object");
                    Log4cplus.DEBUG_LogMessage("Leave");
                    return l_Error;
                }

                l_pRequest = (HttpWebRequest)WebRequest.Create(a_szURL);
                l_pRequest.Proxy = l_pWebProxy;
                l_pRequest.Credentials = CredentialCache.DefaultCredentials;
                l_pRequest.KeepAlive = false;
                l_pRequest.Method = a_szMethod;

                // Zero or less keeps the framework's default timeout.
                l_iTimeOut = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentHttpConfig.HttpTimeOut;
                if (l_iTimeOut > 0)
                {
                    l_pRequest.Timeout = l_iTimeOut;
                    l_pRequest.ReadWriteTimeout = l_iTimeOut;
                }

                if (a_szMethod == "POST")
                {
                    if (!string.IsNullOrEmpty(a_szContentType))
                    {
                        l_pRequest.ContentType = a_szContentType;
                    }
                    byte[] l_pBody = a_pBody ?? new byte[0];
                    l_pRequest.ContentLength = l_pBody.Length;
                    using (Stream l_pRequestStream = l_pRequest.GetRequestStream())
                    {
                        l_pRequestStream.Write(l_pBody, 0, l_pBody.Length);
                    }
                }

                using (HttpWebResponse l_pResponse = (HttpWebResponse)l_pRequest.GetResponse())
                using (StreamReader l_pReader = new StreamReader(l_pResponse.GetResponseStream()))
                {
                    a_szResponse = l_pReader.ReadToEnd();
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(string.Format("{0} {1} failed: {2}", a_szMethod, a_szURL, l_Error.BuildErrorReport()));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
    }
}
