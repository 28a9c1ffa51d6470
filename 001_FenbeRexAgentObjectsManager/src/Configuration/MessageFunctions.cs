/*
 * Fills and keeps one login record for outgoing messages. The sender ID comes from the machine ID
 * singleton, the account and password from the agent's HTTP configuration, and the machine name
 * from the environment. Init does the filling and returns false if a required value is missing.
 * LoginInformationType exposes the stored record and lets callers replace it. Unlike
 * GenerateLoginInformation, this record gets no userName.
 */
using System;
using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.BelveRex;

namespace FenbeRex.AgentObjectsManager.Configuration
{
    /// <summary>
    /// This class holds the login information built from the agent configuration
    /// </summary>
    public class MessageFunctions
    {
        #region Members

        /// <summary>
        /// Holds the login information release for servlet processing
        /// </summary>
        private loginInformationType m_loginInformationType;       

        /// <summary>
        /// When true, Init keeps the stored record instead of building a new one and still returns
        /// true.
        /// </summary>
        private bool m_bInit = false;

        #endregion // Members

        #region Public methods
        public bool Init()
        {
            // Set default return value
            bool bRetStatus = true;

            Log4cplus.DEBUG_LogMessage("Enter");    
		    try
            {
                if (m_bInit == true)
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: MessageFunctions already init"));
                }
                else
                {
                    // The record is replaced before any check, so after a failed Init the property
                    // returns this partly filled object, not the previous one.
                    m_loginInformationType = new loginInformationType();
                    // Get the fenberex configuration
                    FenbeRex.ZendaNex.AgentConfiguration.AgentConfig objAgentConfig = CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance();
                    // Machine ID
                    IMachineID pIMachineId = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();

                    m_loginInformationType.SenderID = pIMachineId.MachineID;
                    // Without a sender ID the other fields are not filled at all, and Init returns
                    // false.
                    if (String.IsNullOrEmpty(m_loginInformationType.SenderID))
                    {
                        Log4cplus.WARN_LogMessage(String.Format("The agent don't have ID value"));                    
                        bRetStatus = false;
                    }
                    else
                    {
                        m_loginInformationType.account = objAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;

                        // From here each check sets false but carries on, so one call logs every
                        // missing value. For example, an empty account and an empty Serial give
                        // two errors and a false result, while MachineName is still set.
                        if (String.IsNullOrEmpty(m_loginInformationType.account))
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Error: m_loginInformationType.account is not configured"));
                            bRetStatus = false;
                        }

                        m_loginInformationType.password = objAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Serial;
                        if (String.IsNullOrEmpty(m_loginInformationType.password))
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Error: m_loginInformationType.password is not configured"));
                            bRetStatus = false;
                        }
                        m_loginInformationType.MachineName = System.Environment.MachineName;
                        if (String.IsNullOrEmpty(m_loginInformationType.MachineName))
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Error: m_loginInformationType.password is not configured"));
                            bRetStatus = false;
                        }

                        m_bInit = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Log the error
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                bRetStatus = false;
            }


            Log4cplus.DEBUG_LogMessage("Leave");
		    return bRetStatus;
        }
        #endregion // Public methods


        #region Public Properties
        /// <summary>The login information sent with the messages</summary>
        public loginInformationType LoginInformationType
        {
            // Null until Init runs or a caller sets it. The setter stores any value, including
            // null, without checks.
            get { return m_loginInformationType; }
            set { m_loginInformationType = value; }
        }  
        #endregion // Public Properties
    }
}
