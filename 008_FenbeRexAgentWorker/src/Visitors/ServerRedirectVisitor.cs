/*
 * Strips a leading ",getRedirect" marker from the agent data and then passes the element to a
 * visitor. ParseServerParameters runs first and, when the marker leads the data and text follows
 * it, replaces AgentData with that text. Empty data, data without the leading marker, or a bare
 * marker leave AgentData as it was and still count as success; only an exception while parsing
 * stops the visit and makes accept return false.
 */
using System;
using FenbeRex.AgentWorker.Network;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentWorker.Visitors
{
    public class ServerRedirectVisitor : AgentElementFunctinality, FenbeRex.AgentWorker.Visitors.AgentElement
    {
        #region Constants

        /// <summary>
        /// Its 12-character length is also the count of characters cut off the front.
        /// </summary>
        private String ServerRedirectDelimiter = ",getRedirect";

        #endregion

        public ServerRedirectVisitor()
        {
            DeviceName = "ServerRedirecting";
        }
        public Boolean accept(AgentVisitor visitor)
        {
            Boolean stRes = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                stRes = ParseServerParameters();
                if (!stRes)
                {
                    // Reached only after an exception inside ParseServerParameters, which that
                    // method has already logged.
                    Log4cplus.INFO_LogMessage(String.Format("Error: ParseServerParameters"));
                }
                else
                {
                    stRes = visitor.Visit(this);
                    if (!stRes)
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to activate Visit");
                    }
                }

                Log4cplus.DEBUG_LogMessage("Leave");
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                stRes = false;
            }
            return stRes;
        }


        /// <summary>
        /// Returns false only from the catch; every other path returns true, so the result does not
        /// tell whether a marker was found.
        /// </summary>
        protected Boolean ParseServerParameters()
        {
            Boolean stRes = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                String agent_data_str = this.m_pAgentData;

                if (String.IsNullOrEmpty(agent_data_str))
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: Inventory was accepted with out parameters"));
                }
                else
                {
                    int iDelimiterLen = ServerRedirectDelimiter.Length;
                    // The search covers only the first 12 characters, so the prefix must lead the
                    // string. Shorter data is searched whole.
                    int index = agent_data_str.IndexOf(ServerRedirectDelimiter, 0, Math.Min(iDelimiterLen, agent_data_str.Length));
                    // Example: "xyz,getRedirect<a/>" yields -1 because the marker does not start
                    // the string, and the data stays unchanged.
                    if (-1 == index)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: Registry field were not specified", ServerRedirectDelimiter));
                        stRes = true;
                    }
                    else
                    {
                        // Example: ",getRedirect<r/>" has length 16, so Substring(12, 4) keeps
                        // "<r/>"; the bare marker yields an empty string.
                        agent_data_str = agent_data_str.Substring(iDelimiterLen, agent_data_str.Length - iDelimiterLen);
                        if (agent_data_str.Length < 1)
                        {
                            Log4cplus.INFO_LogMessage(String.Format("Error: No XML redirect was found"));
                            // The bare marker is not removed from AgentData here, yet success is
                            // reported.
                            stRes = true;
                        }
                        else
                        {
                            this.AgentData = agent_data_str;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                stRes = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return stRes;
        }
    }
}
