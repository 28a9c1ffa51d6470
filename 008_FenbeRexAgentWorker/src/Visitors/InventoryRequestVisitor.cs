/*
 * Reads registry query strings for the "Inventory" element from m_pAgentData into a map keyed 0,
 * 1, 2 and so on, then passes the element to an AgentVisitor. Text that is empty, or that does not
 * begin with "Reg", counts as a successful request without registry fields, and the visitor still
 * runs. Otherwise the "Reg" prefix is cut off, and the rest is split on the simple delimiter with
 * empty entries dropped. Each distinct query is stored at the next free index. The map is a field
 * that is never cleared here, so its contents carry over from call to call.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentWorker.Network;
using System.Collections.Generic;


namespace FenbeRex.AgentWorker.Visitors
{
    public class InventoryRequestVisitor : AgentElementFunctinality, AgentElement
    {
        /// <summary>
        /// Maps a running index to a registry query string; keys are contiguous from 0 for the
        /// values stored by the most recent parse.
        /// </summary>
        private Dictionary<int, string> m_ServerParameterDictionary;
        /// <summary>
        /// Marker that must open the request text for any registry queries to be read.
        /// </summary>
        private const string InvetoryRegDelimiter = "Reg";

        #region Constructors

        public InventoryRequestVisitor()
        {
            m_DeviceName = "Inventory";
            m_ServerParameterDictionary = new Dictionary<int, string>();
        }
        #endregion

        #region Public Methods

        public bool accept(AgentVisitor visitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            try
            {
                // The visitor is called only after a successful parse; a parse failure returns
                // false without visiting.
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
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in inventory visitor"));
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

        #endregion

        #region Protected Methods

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
                // Null or empty request text skips parsing and still returns true, so the visitor
                // sees the map unchanged.
                if (string.IsNullOrEmpty(ServerResponse))
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Inventory was accepted with out parameters"));
                }
                else
                {
                    HttpServerMessagePaser ServerMsgManger = new HttpServerMessagePaser();

                    string[] ServerInputStrings = null;

                    string [] Delimters = ServerMsgManger.SimpleDelimiter;
                    int DelimterSize = InvetoryRegDelimiter.Length;
                    // The count of Math.Min(3, length) limits the search to the first three
                    // characters, so "Reg" must begin the text. Shorter text such as "Re" can
                    // never match and is treated as having no registry field. The Min keeps the
                    // count inside the string.
                    int MarkReg = ServerResponse.IndexOf(InvetoryRegDelimiter, 0, Math.Min(DelimterSize, ServerResponse.Length));
                    if (-1 == MarkReg)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: Registry field were not specified", InvetoryRegDelimiter));
                        bRes = true;
                    }
                    else
                    {
                        // Drops the three marker characters and keeps everything after them.
                        ServerResponse = ServerResponse.Substring(DelimterSize, ServerResponse.Length - DelimterSize);
                        // RemoveEmptyEntries drops blank pieces, so consecutive delimiters do not
                        // produce empty queries.
                        bRes = ServerMsgManger.ParseServerClAddToDicGuard(ref ServerResponse, Delimters, ref ServerInputStrings, StringSplitOptions.RemoveEmptyEntries);
                        if (!bRes)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in ParseServerClAddToDicGuard"));
                        }
                        else
                        {
                            // Next index to assign; it advances only when a value is actually
                            // stored.
                            int i = 0;
                            foreach (string RegistryQuery in ServerInputStrings)
                            {
                                try
                                {
                                    // Duplicates are judged by value against the whole map,
                                    // including entries from earlier calls. Skipped values use no
                                    // index. Example: pieces A, B, A, C on an empty map give {0:A,
                                    // 1:B, 2:C}.
                                    if (m_ServerParameterDictionary.ContainsValue(RegistryQuery))
                                    {
                                        Log4cplus.ERROR_LogMessage(string.Format("Error: Duplicate parameters item = {0} found.", RegistryQuery));
                                        //we don't want it to stop on a bad xml
                                        continue;
                                    }
                                    // The indexer overwrites an existing key. Example: on {0:A,
                                    // 1:B, 2:C}, a later request X, Y gives {0:X, 1:Y, 2:C},
                                    // because keys past the new count are left in place.
                                    m_ServerParameterDictionary[i] = RegistryQuery;
                                    ++i;

                                }
                                catch (Exception exp)
                                {
                                    Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                                    bRes = false;
                                }
                            }
                            // Logs every index and query currently held, old entries included.
                            foreach (int KeyName in m_ServerParameterDictionary.Keys)
                            {
                                Log4cplus.INFO_LogMessage(string.Format("Info: Inventory Key:{0} Value:{1}", KeyName, m_ServerParameterDictionary[KeyName]));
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

        #endregion

        #region Properties

        public Dictionary<int, string> ServerParameterDictionary
        {
            get
            {
                return m_ServerParameterDictionary;
            }
            set
            {
                m_ServerParameterDictionary = value;
            }
        }
        #endregion


    }
}
