/*
 * Checks whether a server accepts an account and serial by calling its deploy-login URL and
 * expecting the reply "ok_<account>". TestConnectToNewServer tries the optional RDS endpoint
 * first. It moves on to the main server only when the RDS call fails or returns another reply.
 * Each call goes through TesConnection, which builds a proxy, retries the request up to the given
 * count and hands the body back through a ref string. The returned Error describes the last
 * endpoint tried, and ValidateRemoteCertificate accepts a server certificate only when no SSL
 * policy error was reported.
 */
using System;
using System.IO;
using System.Threading;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Security;
using System.Security;
using Microsoft.Win32;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;


namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers
{
    class TestConnectHelper
    {
        public static Error TestConnectToNewServer(NetworkParameters a_pServerNetworkParameters, NetworkParameters a_RdsNetworkParameters,string a_szAccount,string a_szSerial,int a_iMaxRetryTimes)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string l_RedirectionResponse = null;
            string redirectURL = string.Empty;
            string rdsURL = string.Empty;
            Error l_ConnectionError = null;
            try
            {
                l_ConnectionError = new Error();
                // The RDS step runs only when RDS parameters exist and carry a non-empty URL;
                // otherwise control goes straight to the main server.
                if (a_RdsNetworkParameters != null && !string.IsNullOrEmpty(a_RdsNetworkParameters.URL))
                {
                    rdsURL = string.Format("{0}/rdsdeploylogin?accountID={1}&serial={2}&protocolVersion=1", a_RdsNetworkParameters.URL, a_szAccount, a_szSerial);
                    l_ConnectionError = TesConnection(a_RdsNetworkParameters, rdsURL, a_iMaxRetryTimes, ref l_RedirectionResponse);
                    if (!l_ConnectionError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("The RDS {0} did not replay", a_RdsNetworkParameters.URL));
                    }
                    else
                    {
                        // The match ignores case, so for account "Acme01" a body of "OK_ACME01"
                        // passes and "ok_other" does not. Any extra text, such as a trailing
                        // newline, also fails the match.
                        if (l_RedirectionResponse.ToLower() != string.Format("ok_{0}", a_szAccount.ToLower()))
                        {
                            l_ConnectionError.SetError(0,
                                                       string.Format("The server {0} don't accepted the license parameters AccountID={1},Serial={2},Response={3}",
                                                                      a_RdsNetworkParameters.URL, a_szAccount, a_szSerial, l_RedirectionResponse));
                            Log4cplus.ERROR_LogMessage(l_ConnectionError.BuildErrorReport());
                        }
                        else
                        {
                            Log4cplus.INFO_LogMessage("The license values are valid using rds");
                            // Jumps past the main-server attempt, so an accepted RDS reply is the
                            // final result.
                            goto foundRedirectionUrl;
                        }
                    }

                }

                // Clears the RDS reply and error so that the returned result comes only from the
                // main-server attempt.
                l_RedirectionResponse = null;
                l_ConnectionError.Reset();

                redirectURL = String.Format("{0}/deploylogin?accountID={1}&serial={2}&protocolVersion=1", a_pServerNetworkParameters.URL,a_szAccount,a_szSerial);
                Log4cplus.INFO_LogMessage(String.Format("New Server Redirecting URL {0}", redirectURL));
                l_ConnectionError = TesConnection(a_pServerNetworkParameters, redirectURL, a_iMaxRetryTimes, ref l_RedirectionResponse);
                if (!l_ConnectionError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("The Server {0} did not replay", a_pServerNetworkParameters.URL));
                }
                else
                {
                    if (l_RedirectionResponse.ToLower() != string.Format("ok_{0}", a_szAccount.ToLower()))
                    {
                        // The HTTP exchange worked, but the body was not the expected token, so
                        // the result becomes an error with code 0.
                        l_ConnectionError.SetError(0,
                                                   string.Format(" The server {0} don't accepted the license parameters AccountID={1},Serial={2},Response={3}",
                                                                  a_pServerNetworkParameters.URL, a_szAccount, a_szSerial, l_RedirectionResponse));
                        Log4cplus.ERROR_LogMessage(l_ConnectionError.BuildErrorReport());
                    }
                }


            foundRedirectionUrl:;
            }
            catch (Exception e)
            {
                // Any exception thrown while building URLs or comparing replies is recorded in the
                // returned Error rather than rethrown.
                l_ConnectionError.SetError(e);
                Log4cplus.ERROR_LogMessage(l_ConnectionError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_ConnectionError;
        }

        /// <summary>
        /// Fills a_ResponseBuffer from the first attempt that gets a response, then stops. After
        /// all attempts fail, it returns the error of the last attempt. With zero or negative
        /// retries the loop never runs, so the buffer is untouched and the returned Error is the
        /// one from the proxy helper.
        /// </summary>
        static Error TesConnection(NetworkParameters a_NetworkParameters, string a_URL, int a_iMaxRetryTimes, ref string a_ResponseBuffer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            IWebProxy l_pProxy = null;
            // The handler is added to the process-wide callback on every call, so it affects every
            // later HTTPS request in the process.
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateRemoteCertificate);

            ManagedToolLib.SetSecurityProtocol();
            // If no proxy object can be built, no request is sent and that failure is returned.
            l_Error = new ExamineProxyAvailabilityHelper().BuildProxyObjectHelper(a_NetworkParameters, ref l_pProxy);
            if (!l_Error.Success)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Failed to build proxy object"));
                goto leave;
            }
            for (int Seq = 0; Seq < a_iMaxRetryTimes; Seq++)
            {
                request = (HttpWebRequest)WebRequest.Create(a_URL);
                request.Proxy = l_pProxy;
               
                // Sends the credentials of the current security context to the server and proxy
                // when they ask for authentication.
                request.Credentials = System.Net.CredentialCache.DefaultCredentials;

                try
                {
                    // Cleared at the start of each attempt so that a success after earlier
                    // failures is returned without the old error.
                    l_Error.Reset();
                    using ( response = (HttpWebResponse)request.GetResponse())
                    {
                        // A missing response counts as a failed attempt: it waits 1.5 s and
                        // retries. Leaving the using block on continue disposes the response.
                        if (!request.HaveResponse)
                        {
                            l_Error.SetError(0, string.Format("Did not get any response from the server {0}", a_URL));
                            Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                            Thread.Sleep(1500);
                            continue;
                        }
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            StreamReader reader = new StreamReader(responseStream);
                            // Reads the whole body as text and ends the retry loop after the first
                            // readable response.
                            a_ResponseBuffer = reader.ReadToEnd();
                            break;
                        }
                    }

                }
                catch (Exception e)
                {
                    // GetResponse also throws WebException for HTTP error statuses, so those are
                    // retried like network failures. With 3 attempts that all fail, about 4.5 s is
                    // spent sleeping in total, because there is a pause even after the last
                    // attempt.
                    l_Error.SetError(Marshal.GetLastWin32Error(),
                                     string.Format("Exception Happened when try to Connect to Server {0}", a_URL),
                                     e);
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    Thread.Sleep(1500);
                }

            }
        leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
        protected static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            // Gives the same verdict as default validation: the certificate is accepted only when
            // the chain, name and availability checks report no error.
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
