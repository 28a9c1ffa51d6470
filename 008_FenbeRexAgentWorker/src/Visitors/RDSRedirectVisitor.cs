/*
 * Prepares the "RDSRedirecting" element by checking whether its request text begins with the
 * ",rdsRedirect" marker. If it does, AgentData is replaced with the text that follows the marker,
 * and the visitor then handles the element. Empty text, a missing marker, or a marker with nothing
 * after it are all treated as success and leave AgentData unchanged; only an exception makes
 * parsing return false.
 */
using System;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentWorker.Network;

namespace FenbeRex.AgentWorker.Visitors
{
    public class RDSRedirectVisitor : AgentElementFunctinality, AgentElement
    {
        /// <summary>
        /// Marker that must open the request text; its 12 characters are removed before the
        /// remainder is stored.
        /// </summary>
        private string ServerRedirectDelimiter = ",rdsRedirect";

        public RDSRedirectVisitor()
        {
            DeviceName ="RDSRedirecting"; 
        }

        public bool accept(AgentVisitor visitor)
        {
            bool bRes = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                // Parsing runs before Visit so the visitor sees the stripped text; if parsing
                // fails, Visit is not called.
                bRes = ParseServerParameters();
                if (!bRes)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Error: ParseServerParameters"));
                }
                else
                {
                    bRes = visitor.Visit(this);
                    if (!bRes)
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to activate Visit");
                    }
                }
                // Inside the try, so Leave is logged only when no exception occurred.
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            catch (Exception exp)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                bRes = false;
            }
            return bRes;
        }


        /// <summary>
        /// parse the server input
        /// </summary>
        /// <returns></returns>
        protected bool ParseServerParameters()
        {
            bool bRes = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                string ServerResponse = m_pAgentData;
                if (string.IsNullOrEmpty(ServerResponse))
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Inventory was accepted with out parameters"));
                }
                else
                {
                    HttpServerMessagePaser ServerMsgManger = new HttpServerMessagePaser();

                    string[] Delimters = { ServerRedirectDelimiter };
                    int DelimterSize = ServerRedirectDelimiter.Length;
                    // The count of Math.Min(12, length) restricts the search to the first 12
                    // characters, so the marker must start the text. Shorter text can never match
                    // and falls into the no-marker branch.
                    int MarkReg = ServerResponse.IndexOf(ServerRedirectDelimiter, 0, Math.Min(DelimterSize, ServerResponse.Length));
                    if (-1 == MarkReg)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: Registry field were not specified", ServerRedirectDelimiter));
                        bRes = true;
                    }
                    else
                    {
                        // Example: ",rdsRedirectabc" becomes "abc".
                        ServerResponse = ServerResponse.Substring(DelimterSize, ServerResponse.Length - DelimterSize);
                        // A marker with nothing after it is logged but still returns true, and
                        // AgentData is not touched.
                        if (ServerResponse.Length < 1)
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Error: No XML redirect was found"));
                            bRes = true;
                        }
                        else
                        {
                            // Writes the remainder back through the base-class AgentData property
                            // before the visitor runs.
                            AgentData = ServerResponse;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                bRes = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRes;
        }

    }
}
