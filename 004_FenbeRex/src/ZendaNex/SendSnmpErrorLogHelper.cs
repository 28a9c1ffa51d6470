/*
 * Reports an error message to a remote servlet with an HTTP GET, taking the target URL and an
 * optional proxy from ReportProgressParameters. The message is URL-escaped and appended as a
 * message parameter, and the response text is logged. The proxy is used only when both an address
 * and a non-zero numeric port are given. The method returns true when reporting is not configured,
 * and false only when an exception is thrown along the way.
 */
using System;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using System.Net;
using System.IO;

namespace FenbeRex.ZendaNex
{

    public class SendSnmpErrorLogHelper
    {
        /*
        * brief: Function Used to send the Error Log message to the snmp servelt via http 
        * params:
        *   [IN] a_szMessage - the massage text 
        * return: 
        */
        public bool SendLogToServerSnmpServlet(String a_szMessage, ReportProgressParameters a_pReportProgressParameters)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Boolean l_bStatus = true;
            HttpWebRequest l_pWebRequest = null;
            WebProxy l_pProxy = null;
            StreamReader l_pResponseReader = null;
            String l_szResponseString = null;
            String l_szEscapeEncodingMessage = null;
            Int32 l_iReportProgressProxyPort = 0;

            try
            {
                // A missing parameter object, or an empty ReportURL below, means there is nothing
                // to report; this returns true, not failure.
                if (a_pReportProgressParameters == null)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: no snmp servelt to report"));
                    l_bStatus = true;
                }
                else
                {
                    l_bStatus = string.IsNullOrEmpty(a_pReportProgressParameters.ReportURL);
                    if (l_bStatus == true)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: no snmp servelt to report"));
                        l_bStatus = true;
                    }
                    else
                    {
                        l_bStatus = true;

                        l_szEscapeEncodingMessage = System.Uri.EscapeDataString(a_szMessage);

                        // ReportURL must already contain a query string, because '&' is appended
                        // rather than '?'. Example: the message "disk full" becomes
                        // "<ReportURL>&message=disk%20full".
                        l_pWebRequest = (HttpWebRequest)HttpWebRequest.Create(string.Format("{0}&message={1}",
                            a_pReportProgressParameters.ReportURL, l_szEscapeEncodingMessage));
                        l_pWebRequest.Method = "GET";
                        l_pWebRequest.KeepAlive = false;
                        // If the server challenges, the request answers with the current process's
                        // Windows credentials.
                        l_pWebRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;


                        // An empty port only logs here. The TryParse below still runs, fails and
                        // logs a warning as well, so the port ends up 0.
                        l_bStatus = string.IsNullOrEmpty(a_pReportProgressParameters.ProxyPort);
                        if (l_bStatus == true)
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Info: Report Progress Proxy Port  not have value"));
                            l_iReportProgressProxyPort = 0;
                            l_bStatus = true;
                        }

                        l_bStatus = true;
                        // A non-numeric port sets the port to 0, which turns the proxy off below;
                        // it does not fail the call.
                        l_bStatus = Int32.TryParse(a_pReportProgressParameters.ProxyPort, out l_iReportProgressProxyPort);

                        if (l_bStatus == false )
                        {
                            Log4cplus.WARN_LogMessage(string.Format("Warning: Report Progress Proxy Port not have int type value"));
                            l_iReportProgressProxyPort = 0;
                            l_bStatus = true;
                        }

                        //
                        // Set the initial value of the Proxy settings.
                        //
                        if ((string.IsNullOrEmpty(a_pReportProgressParameters.ProxyAddress) == false) &&
                             (l_iReportProgressProxyPort != 0))
                        {
                            l_pProxy = new WebProxy(a_pReportProgressParameters.ProxyAddress, l_iReportProgressProxyPort);
                            l_pWebRequest.Proxy = l_pProxy;
                        }

                        // GetResponse throws a WebException for network failures and HTTP error
                        // statuses, and the catch turns that into false.
                        using (l_pResponseReader = new StreamReader(((HttpWebResponse)l_pWebRequest.GetResponse()).GetResponseStream()))
                        {
                            l_szResponseString = l_pResponseReader.ReadToEnd();
                        }

                        if(string.IsNullOrEmpty(l_szResponseString) == false)
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Info: Response Stream {0}",l_szResponseString));
                        }
                    }
                }
            }
            catch (System.Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception occurred ,System Error {0}, System Description {1}", (uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error(),l_Exception.Message));
                l_bStatus = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bStatus;
        }
    }
}
