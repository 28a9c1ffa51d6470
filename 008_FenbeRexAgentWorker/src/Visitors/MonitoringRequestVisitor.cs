/*
 * Builds a two-level map for the "PerformanceMonitoring" element from a comma-separated list of
 * monitor names in m_pAgentData, then passes the element to an AgentVisitor. ParseServerParameters
 * cuts the text at the earliest occurrence of any prefix in MonitoringKeyDictionary.m_PrefixDelim
 * and splits the rest on commas. For each name, CheckPrefixMonitoring finds the leading prefix,
 * which becomes the outer key. The inner key is the name with its prefix stripped, except
 * "comp_update", which has no prefix, and the "cust" prefix, which keeps the full name. The map is
 * a field that is never cleared here, so entries from earlier calls remain and count as
 * duplicates.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentWorker.Network;
using System.Collections.Generic;

namespace FenbeRex.AgentWorker.Visitors
{
    public class MonitoringRequestVisitor : AgentElementFunctinality, AgentElement
    {
        /// <summary>
        /// Outer key is the detected prefix (category). The inner map goes from monitor name to a
        /// value that is either an empty string or, for "cust", the full name, so every value is a
        /// string.
        /// </summary>
        protected Dictionary<string, Dictionary<string, object>> m_PerfMonServerDic;
        /// <summary>
        /// Single comma delimiter used to split the monitor list.
        /// </summary>
        private string[] JoinDelim = { ","};
        public MonitoringRequestVisitor()
        {
            try
            {
                m_DeviceName = "PerformanceMonitoring";
                m_PerfMonServerDic = new Dictionary<string, Dictionary<string, object>>();


            }
            catch (Exception exp)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
            }
        }


        public  bool accept(AgentVisitor visitor)
        {
            bool bRes = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                // Visit runs only after parsing succeeds; a failure returns false without
                // visiting.
                bRes = ParseServerParameters();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in ParseServerParameters"));
                }
                else
                {
                    bRes = visitor.Visit(this);
                    if (!bRes)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in Monitoring visitor"));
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


        protected bool ParseServerParameters()
        {
            bool bRes = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                string ServerResponse = m_pAgentData;

                HttpServerMessagePaser ServerMsgManger = new HttpServerMessagePaser();
                string[] ServerInputStrings = null;
                
                // MessageEnd starts at the text length and is lowered to the earliest prefix hit.
                // A null m_pAgentData throws on Length here and is reported as false by the outer
                // catch.
                int MessageEnd = ServerResponse.Length;
                int FoundPoint = 0;
                bool isDetected = false;
                // Each prefix is searched anywhere in the text and the smallest index wins.
                // Example: if one prefix first appears at 12 and another at 7, MessageEnd becomes
                // 7 and the first 7 characters are dropped below.
                for (int i = 0; i < MonitoringKeyDictionary.m_PrefixDelim.Length; ++i)
                {
                    FoundPoint = ServerResponse.IndexOf(MonitoringKeyDictionary.m_PrefixDelim[i]);
                    if (-1 == FoundPoint)
                    {
                        continue;
                    }
                    MessageEnd = (MessageEnd < FoundPoint) ? MessageEnd : FoundPoint;
                    isDetected = true;
                }
                // No prefix anywhere in the text means an empty request, which is still a success,
                // so the visitor runs with the map as it is.
                if (!isDetected)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: An empty monitoring request was requested"));
                    bRes = true;
                }
                else if (MessageEnd == ServerResponse.Length)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in input from server is not formated Input = {0}", ServerResponse));
                    bRes = false;
                }
                else if ( ServerResponse.Length <= (MessageEnd))
                {
                    string OutErr = string.Format("Error: Failed in input server param: is smaller than prefix = {1}", ServerResponse, MessageEnd);
                    bRes = false;
                    Log4cplus.ERROR_LogMessage(OutErr);
                }
                else
                {
                    // Keeps the text from the earliest prefix to the end, so any header before the
                    // first monitor name is discarded.
                    string AfterServerRes = ServerResponse.Substring(MessageEnd, (ServerResponse.Length - MessageEnd));
                    // StringSplitOptions.None keeps empty pieces; the loop skips them itself.
                    bRes = ServerMsgManger.ParseServerClAddToDicGuard(ref AfterServerRes, JoinDelim, ref ServerInputStrings, StringSplitOptions.None);
                    if (!bRes)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in ParseServerClAddToDicGuard"));
                    }
                    else
                    {
                        foreach (string MonitoringName in ServerInputStrings)
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(MonitoringName))
                                {
                                    //empty string skip
                                    continue;
                                }
                                string PrefixMonitoring = string.Empty;
                                string PrefixDetected = string.Empty;
                                string MonitoringToBeAdded = MonitoringName;
                                // "comp_update" is taken as both category and inner key without a
                                // prefix check. Any other name must pass CheckPrefixMonitoring;
                                // names that fail are logged and skipped so one bad entry does not
                                // stop the rest.
                                if ("comp_update" == MonitoringToBeAdded)
                                {
                                   //this monitoring doesn't have a header
                                    PrefixMonitoring = PrefixDetected = "comp_update";
                                }
                                else if (!CheckPrefixMonitoring(ref MonitoringToBeAdded, ref PrefixDetected, ref PrefixMonitoring))
                                {
                                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in CheckPrefixMonitoring for ", MonitoringToBeAdded));
                                    //we don't want it to stop on a bad xml
                                    continue;
                                }
                                // A category's inner map is created the first time a name with
                                // that prefix appears.
                                if(!m_PerfMonServerDic.ContainsKey(PrefixDetected))
                                {
                                    Dictionary<string, object> NewDic = new Dictionary<string, object>();
                                    m_PerfMonServerDic.Add(PrefixDetected, NewDic);
                                }

                                // For the "cust" prefix, the unstripped name is stored as both key
                                // and value. MonitoringToBeAdded is still the original name,
                                // because CheckPrefixMonitoring does not change it. Repeats are
                                // warned about and skipped.
                                if ("cust" == PrefixDetected)
                                {
                                    //custom special case keep whole name
                                    if (m_PerfMonServerDic[PrefixDetected].ContainsKey(MonitoringToBeAdded))
                                    {
                                        Log4cplus.WARN_LogMessage(string.Format("Warn: Duplicate custom monitor detected: {0}", MonitoringToBeAdded));
                                        continue;
                                    }
                                    m_PerfMonServerDic[PrefixDetected].Add(MonitoringToBeAdded, MonitoringToBeAdded);
                                    // This continue keeps custom names out of the stripped-name
                                    // handling below.
                                    continue;
                                }

                                // Other categories store the stripped name with an empty value; a
                                // repeated name is only logged at INFO, and the first entry stays.
                                if (!m_PerfMonServerDic[PrefixDetected].ContainsKey(PrefixMonitoring))
                                {
                                    string MonitoringNamesValue = string.Empty;
                                    m_PerfMonServerDic[PrefixDetected].Add(PrefixMonitoring, MonitoringNamesValue);
                                }
                                else
                                {
                                    Log4cplus.INFO_LogMessage(string.Format("Info: got duplicate process name:{0}", PrefixMonitoring));
                                }
                                
                            }
                            catch (Exception exp)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                                bRes = false;
                            }
                        }
                        // Logs every category, monitor and value. The string cast works because
                        // every value stored above is a string.
                        foreach (string CategoryName in m_PerfMonServerDic.Keys)
                        {
                            Dictionary<string, object> MonitoringCategoryParams = m_PerfMonServerDic[CategoryName];
                            foreach ( string MonitorName in MonitoringCategoryParams.Keys)
                            {

                                string DisplayCategory = CategoryName.ToString();
                                string DisplayMonitor = MonitorName;
                                object MonitorParameters = MonitoringCategoryParams[MonitorName];
                                Log4cplus.INFO_LogMessage(string.Format("Info: Monitoring:Server Monitor category: {0} Monitor name: {1} Monitor parameters:{2}", DisplayCategory, DisplayMonitor, (string) MonitorParameters));
                            }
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

        /// <summary>
        /// Walks m_PrefixDelim in array order and takes the first prefix that begins MonitorName.
        /// That prefix comes back in PrefixDetected and the rest of the name in CleanMonitorName;
        /// MonitorName itself is not modified. If one prefix begins with another, the one listed
        /// first wins.
        /// </summary>
        private bool CheckPrefixMonitoring(ref string MonitorName, ref string PrefixDetected, ref string CleanMonitorName)
        {
            bool bRes = false;

            // Outputs are reset to null, so a false result never carries values the caller had in
            // those variables.
            CleanMonitorName = null;
            PrefixDetected = null;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                for (int i = 0; i < MonitoringKeyDictionary.m_PrefixDelim.Length; ++i)
                {
                    // A name no longer than the prefix cannot hold the prefix plus a monitor name,
                    // so that prefix is skipped with an error log. The log also appears when a
                    // later, shorter prefix goes on to match.
                    if ((MonitorName.Length - MonitoringKeyDictionary.m_PrefixDelim[i].Length) <= 0)
                    {
                        //we don't want it to stop on a bad xml
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Iliegal Fenberex Monitor name: {0} is shorter than prefix: {1} length ", MonitorName, MonitoringKeyDictionary.m_PrefixDelim[i]));
                        continue;
                    }
                    // Searching only the first prefix-length characters means a match can only be
                    // at index 0; a prefix appearing later in the name is ignored.
                    int nMark = MonitorName.IndexOf(MonitoringKeyDictionary.m_PrefixDelim[i], 0, MonitoringKeyDictionary.m_PrefixDelim[i].Length);
                    if (-1 == nMark)
                    {
                        continue;
                    }

                    // Example: a 4-character prefix on a 10-character name gives Substring(4, 6),
                    // the last 6 characters.
                    int RemovePrefix = MonitorName.Length - MonitoringKeyDictionary.m_PrefixDelim[i].Length;
                    CleanMonitorName = MonitorName.Substring(MonitoringKeyDictionary.m_PrefixDelim[i].Length, RemovePrefix);
                    PrefixDetected = MonitoringKeyDictionary.m_PrefixDelim[i];
                    bRes = true;
                    // Stops at the first match so later prefixes cannot override it.
                    break;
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

        public Dictionary<string, Dictionary<string, object>> ServerParameterDictionary
        {
            get
            {
                return m_PerfMonServerDic;
            }
            set
            {
                m_PerfMonServerDic = value;
            }
        }
    }
}
