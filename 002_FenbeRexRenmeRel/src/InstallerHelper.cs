/*
 * Checks an account ID and serial against a remote server and returns 1 only when the reply body
 * is exactly "OK", otherwise 0. Inputs are trimmed of '\0' padding, every defined TLS/SSL protocol
 * is enabled, and the request URL is built from the server base plus a deploylogin query. The
 * request runs at most MAX_RETRY_TIMES attempts, sleeping between failed ones, with an optional
 * proxy. Any error message is written to the Windows Application event log under the current
 * process name.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace FenbeRex.RenmeRel
{
    public class InstallerHelper : IInstallerHelper
    {
        /// <summary>
        /// Upper bound on total attempts, compared with retryTimes in the loop condition and after
        /// it.
        /// </summary>
        public const int MAX_RETRY_TIMES = 3;
        /// <summary>
        /// Milliseconds passed to Thread.Sleep after each failed attempt.
        /// </summary>
        public const int MAX_CONNECTIVITY_TIMEOUT_FAILURE = 1500;

        public int check_serial(string AccountID, string Serial, string sURL, string ProxyURL, string ProxyPort)
        {
            string ProxyURLString = null;
            string ProxyPortString = null;
            string AccountIDString = null;
            string SerialString = null;
            string ServerAddressString = null;

            int retVal = 1;
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            string strMessage = null;
            int retryTimes = 0;
            bool retry = false;

            int intProxyPort = 0;

            // Each input loses leading and trailing '\0' characters; a null input stays null.
            AccountIDString = ConvertToDotNetStringAnsi(AccountID);
            SerialString = ConvertToDotNetStringAnsi(Serial);
            ServerAddressString = ConvertToDotNetStringAnsi(sURL);
            ProxyURLString = ConvertToDotNetStringAnsi(ProxyURL);
            ProxyPortString = ConvertToDotNetStringAnsi(ProxyPort);

            string message = null;
            // Runs before any request is created, so the protocol mask set on ServicePointManager
            // applies to these requests.
            SetSecurityProtocol();

            if (ServerAddressString[ServerAddressString.Length - 1] != '/')
            {
                ServerAddressString = ServerAddressString + "/";
            }

            string url = string.Format("{0}deploylogin?accountID={1}&serial={2}", ServerAddressString, AccountIDString, SerialString);

            do
            {
                retryTimes++;
                try
                {


                    // An empty port leaves intProxyPort at 0, so no proxy is used. A non-numeric
                    // port ends the loop at once with retVal 0 and is not retried.
                    if (!string.IsNullOrEmpty(ProxyPortString))
                    {
                        if (!int.TryParse(ProxyPortString, out intProxyPort))
                        {
                            message = string.Format("Error: Proxy port value is not a number {0}:", ProxyPortString);
                            retVal = 0;

                            break;
                        }
                    }

                    request = (HttpWebRequest)WebRequest.Create(url);
                    
                    // A proxy is set only when both an address and a positive port are given. It
                    // uses the process's default credentials and is bypassed for local addresses.
                    if (!string.IsNullOrEmpty(ProxyURLString) && intProxyPort > 0)
                    {
                        WebProxy proxy = new WebProxy(ProxyURLString, intProxyPort);
                        proxy.UseDefaultCredentials = true;
                        proxy.BypassProxyOnLocal = true;
                        request.Proxy = proxy;
                    }

                    // This handler is attached to the process-wide ServicePointManager, so it
                    // applies to every HTTPS request in the process.
                    ServicePointManager.ServerCertificateValidationCallback += new
                    System.Net.Security.RemoteCertificateValidationCallback(ValidateRemoteCertificate);

                    using (response = (HttpWebResponse)request.GetResponse())
                    {
                        // With no response, retry is set and continue jumps to the loop condition.
                        if (!request.HaveResponse)
                        {
                            retry = true;
                            Thread.Sleep(MAX_CONNECTIVITY_TIMEOUT_FAILURE);
                            continue;
                        }

                        using (Stream dataStream = response.GetResponseStream())
                        {
                            StreamReader reader = new StreamReader(dataStream);
                            strMessage = reader.ReadToEnd();
                        }
                    }
                    // The comparison is exact and case-sensitive, so "ok" or "OK" with a trailing
                    // newline counts as rejection. Because retry is false, continue ends the loop
                    // after the sleep.
                    if (strMessage != "OK")
                    {
                        message = string.Format("Error: FenbeRex license not valid,Server response {0}", strMessage);
                        retVal = 0;
                        retry = false;
                        Thread.Sleep(MAX_CONNECTIVITY_TIMEOUT_FAILURE);
                        continue;
                    }

                    retry = false;
                    retVal = 1;
                }

                catch (System.Exception ex)
                {
                    // Any exception, including the WebException that GetResponse throws for HTTP
                    // error statuses, is recorded and marks the attempt for retry.
                    message = string.Format("Error: Exception Occurred, System Error {0},System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                    retry = true;
                    Thread.Sleep(MAX_CONNECTIVITY_TIMEOUT_FAILURE);
                }

            } while (retry && retryTimes < MAX_RETRY_TIMES);

            // After the third attempt, retVal is forced to 0, and a generic message is used if no
            // earlier message was recorded.
            if (retryTimes == MAX_RETRY_TIMES)
            {
                if (string.IsNullOrEmpty(message))
                {
                    message = string.Format("Error: Could not approve FenbeRex license");
                }
                retVal = 0;
            }

            if (response != null)
            {
                response.Close();
            }

            // Logging happens only when a message was set. The event source is registered in the
            // Application log on first use, and any logging exception is swallowed so it cannot
            // change the return value.
            if (!string.IsNullOrEmpty(message))
            {
                try
                {
                    string source = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                    string log = "Application";
                    string logDescription = message;

                    if (!System.Diagnostics.EventLog.SourceExists(source))
                        System.Diagnostics.EventLog.CreateEventSource(source, log);
                    System.Diagnostics.EventLog.WriteEntry(source, logDescription,
                        System.Diagnostics.EventLogEntryType.Error, 0x01); //write to event log
                }
                catch (Exception)
                {
                }
            }
            return retVal;
        }
        protected bool ValidateRemoteCertificate(
            Object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate cert,
            X509Chain chain,
            System.Net.Security.SslPolicyErrors policyErrors)
        {
            // The certificate is accepted only with no policy errors; a name mismatch or chain
            // error rejects it.
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        protected string ConvertToDotNetStringAnsi(string sourceString)
        {
            char[] paramTrimChars = new char[1] { '\0' };

            if (sourceString == null)
                return null;
            // Example: "ABC\0\0" becomes "ABC"; spaces are kept.
            return sourceString.Trim(paramTrimChars);
        }

        private void SetSecurityProtocol()
        {
            uint securityProtocol = 0;
            Array keys = null;
            StringBuilder protocols = null;
            try
            {
                keys = Enum.GetValues(typeof(SecurityProtocolType));
                protocols = new StringBuilder();

                foreach (SecurityProtocolType k in keys)
                {
                    // Every SecurityProtocolType value is ORed into one mask, enabling all
                    // protocols this runtime defines. If assignment throws, the previous setting
                    // stays.
                    securityProtocol |= (uint)k;
                    protocols.Append(string.Format("{0}, ", Enum.GetName(typeof(SecurityProtocolType), k)));
                }

                ServicePointManager.SecurityProtocol = (SecurityProtocolType)securityProtocol;
            }
            catch (Exception)
            { }

        }
    }
}
