/*
 * Parses the request text of the "ChatLauncher" element into a map keyed by the eChatServerKeys
 * names, then passes the element to an AgentVisitor. The constructor puts every enum name in the
 * map with an empty value. accept first fills the map from m_pAgentData and only then calls
 * visitor.Visit. Values are matched to names purely by position in the returned array, following
 * the enum's name order. The map lives across calls and can be swapped through
 * ServerParameterDictionary.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentWorker.Network;
using System.Collections.Generic;


namespace FenbeRex.AgentWorker.Visitors
{
    public class ChatRequestVisitor : AgentElementFunctinality, AgentElement
    {
        /// <summary>
        /// One entry per eChatServerKeys name; a value is only overwritten when its position in the
        /// request holds a non-empty piece.
        /// </summary>
        private Dictionary<string, string> m_ServerParameterDictionary;

        #region Constructors

        public ChatRequestVisitor()
        {
            try
            {
                m_DeviceName = "ChatLauncher";
                m_ServerParameterDictionary = new Dictionary<string, string>();

                Array ar_ServerKeys = Enum.GetValues(typeof(eChatServerKeys));
                Array ar_ServerKeyNames = Enum.GetNames(typeof(eChatServerKeys));

                // Prefilling every enum name means parsing never has to add keys, and the log at
                // the end shows unfilled fields as empty.
                foreach (string EnumName in ar_ServerKeyNames)
                {
                    if (m_ServerParameterDictionary.ContainsKey(EnumName))
                        Log4cplus.INFO_LogMessage(string.Format("Error: Chat parameters problem duplicate key= {0} was detected.", EnumName));
                    else
                        m_ServerParameterDictionary.Add(EnumName, string.Empty);
                }
            }
            catch (Exception exp)
            {
                // A failure during construction is only logged, together with the thread's last
                // Win32 error code.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
            }
        }
        #endregion

        #region Public Methods


        public bool accept(AgentVisitor visitor)
        {
            bool bRes = true;
            try
            {
                Log4cplus.DEBUG_LogMessage(string.Format("Enter"));
                // The map must be filled before the visitor runs; if parsing fails, false is
                // returned and Visit is not called.
                bRes = ParseServerParameters();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in ParseServerParameters"));
                }
                else
                {
                    // The visitor gets this element; the parsed values are exposed through
                    // ServerParameterDictionary.
                    bRes = visitor.Visit(this);
                    if (!bRes)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in chat visitor"));
                    }
                }

            }
            catch (Exception exp)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                // Exceptions from either step are logged and reported as false instead of
                // propagating.
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage(string.Format("Leave"));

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
                Log4cplus.DEBUG_LogMessage(string.Format("Enter"));

                // The text to split is the base-class m_pAgentData.
                string ServerResponse = m_pAgentData;

                HttpServerMessagePaser ServerMsgManger = new HttpServerMessagePaser();
                string[] ServerInputStrings = null;

                // The split uses the first major and the first inner delimiter. Empty pieces are
                // kept (StringSplitOptions.None) so a blank field does not shift later fields onto
                // the wrong enum name.
                string[] Delimters = { ServerMsgManger.MajorDelimiter[0], ServerMsgManger.InnerDelimiter[0] };
                bRes = ServerMsgManger.ParseServerClAddToDicGuard(ref ServerResponse, Delimters, ref ServerInputStrings, StringSplitOptions.None);
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in ParseServerClAddToDicGuard"));
                }
                else
                {
                    Array ar_ServerKeys = Enum.GetValues(typeof(eChatServerKeys));
                    Array ar_ServerKeyNames = Enum.GetNames(typeof(eChatServerKeys));
                    // Position counter into ServerInputStrings, advanced once per enum name
                    // whether the name is skipped, fails or is stored.
                    int i = 0;
                    //according to the enum file
                    foreach (string EnumName in ar_ServerKeyNames)
                    {
                        try
                        {
                            // This check only fails when a replacement dictionary lacking the key
                            // was set through the property; the name is logged and its position
                            // skipped.
                            bRes = m_ServerParameterDictionary.ContainsKey(EnumName);
                            if (!bRes)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error:  Chat parameters problem item = {0} wasn't found.", EnumName));
                                //we don't want it to stop on a bad xml
                                ++i;
                                continue;
                            }

                            string Reminder;
                            Reminder = string.Empty;
                            // An empty piece leaves the existing value, possibly one from a
                            // previous request. A piece missing at the end of the array throws
                            // here; the inner catch logs it and sets false, and the loop
                            // continues.
                            if (string.IsNullOrEmpty(ServerInputStrings[i]))
                            {
                                ++i;
                                continue;
                            }

                            m_ServerParameterDictionary[EnumName] = ServerInputStrings[i];

                        }
                        catch (Exception exp)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                            bRes = false;
                        }
                        ++i;
                    }
                    // Writes every key and value to the INFO log after parsing.
                    foreach (string KeyName in m_ServerParameterDictionary.Keys)
                    {
                        string KeyDisplay = KeyName.ToString();
                        Log4cplus.INFO_LogMessage(string.Format("Info: Chat:Server Key:{0} Value:{1}", KeyDisplay, m_ServerParameterDictionary[KeyDisplay]));
                    }
                }

            }
            catch (Exception exp)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage(string.Format("Leave"));

            return bRes;
        }

        #endregion


        #region Properties

        public Dictionary<string, string> ServerParameterDictionary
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
