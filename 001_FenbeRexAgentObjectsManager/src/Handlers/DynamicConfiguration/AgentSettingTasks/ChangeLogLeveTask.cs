/*
 * Handles one dynamic-configuration request that changes the agent's log level, in three steps
 * that share state through two fields. InitSettings copies the requested level name from the first
 * argument into m_LogLevel. VerifySettings maps that name to a number in m_iLogLevel, and
 * ApplySettings writes that number into the given agent configuration and into the logger. Each
 * step returns false on failure and stores its own error code and message in the inherited error
 * fields. A null or empty level name lets Verify and Apply succeed without changing anything.
 */
using System;
using FenbeRex.BelveRex;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Windows.Forms;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration.AgentSettingTasks
{
    internal class ChangeLogLeveTask : BaseSettingTask
    {
        /// <summary>
        /// Expected number of request values: a single level name.
        /// </summary>
        public const int CHANGE_LOG_LEVE_VALUE_COUNT = 1;
        /// <summary>
        /// Position of the level name within the Args array passed to InitSettings.
        /// </summary>
        public const int LEVE_VALUE_VALUE_INDEX = 0;

        /// <summary>
        /// Raw level name as received, filled by InitSettings; while it stays empty, the later
        /// steps change nothing.
        /// </summary>
        protected string m_LogLevel = string.Empty;
        /// <summary>
        /// Numeric level set by VerifySettings and read by ApplySettings; it keeps its initial 0
        /// until VerifySettings accepts a name.
        /// </summary>
        protected int m_iLogLevel = 0;
        /// <summary>
        /// Inits the settings.
        /// </summary>
        /// <param name="Args">The args.</param>
        /// <returns>true if the Class is Initialized correctly. Otherwise - false</returns>
        public override bool InitSettings(Object[] Args)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRet = true;
            string szError = string.Empty;
            string szCmdLine = string.Empty;

            try
            {
                // Null and empty arrays fail with different messages; any longer array is
                // accepted, and only index 0 is read.
                if (Args == null)
                {
                    szError = string.Format("The Settings data has not been provided");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRet = false;
                }
                else if (Args.Length == 0)
                {
                    szError = string.Format("The settings data is corrupt");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRet = false;
                }
                else
                {
                    // Reads element 0 as a string into m_LogLevel through the base-class helper; a
                    // false result becomes the init error below.
                    bRet = ReadValueFromInputArg<string>(Args , LEVE_VALUE_VALUE_INDEX , ref m_LogLevel );
                    if (bRet == false)
                    {
                        szError = string.Format("Error: Failed to read log level value");
                        Log4cplus.ERROR_LogMessage(szError);
                        bRet = false;
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Info: The Log Level is {0}", m_LogLevel));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a false result instead of propagating; the message includes
                // the last Win32 error code alongside the exception text.
                szError = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szError);
                bRet = false;
            }
            finally
            {
                // Runs after both the normal and the exception paths, so every failure, including
                // a caught exception, records the init error code and the message built above.
                if (bRet == false)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_CHANGE_LOG_LEVE_INIT;
                    m_szErrorDescription = szError;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }

        /// <summary>
        /// Validates the data provided to Settings
        /// </summary>
        /// <returns>true if the Settings data is valid Otherwise - false</returns>
        public override bool VerifySettings()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRet = true;
            string szError = string.Empty;
            string szCmdLine = string.Empty;
            string szPath = string.Empty;
            int iLogLevel = -1;

            try
            {
                // A missing level name is not an error: it is logged, and the step reports success
                // so the request passes with no change.
                bRet = string.IsNullOrEmpty(m_LogLevel);
                if (bRet)
                {
                    Log4cplus.WARN_LogMessage( string.Format("Info: The Log level as not value no change need to be done") );
                    bRet = true;
                }
                else
                {
                    bRet = true;

                    // The comparison is case-insensitive via ToLower, so "DEBUG" or "Debug" map to
                    // 3 and "Fatal" maps to 0; any other name, such as "info", fails verification.
                    if ( m_LogLevel.ToLower() == "fatal" )
                    {
                        iLogLevel = 0;
                    }
                    else if ( m_LogLevel.ToLower() == "debug" )
                    {
                        iLogLevel = 3;
                    }
                    else
                    {
                        szError = string.Format("The log level value {0} is not supported " , m_LogLevel );
                        Log4cplus.ERROR_LogMessage(szError);
                        bRet = false;
                    }

                    if (bRet)
                    {
                        // Compares against the level held by the shared AgentConfig singleton; a
                        // match only logs a warning and the value is still stored, so
                        // ApplySettings sets the same level again.
                        if ( FenbeRex.BelveRex.CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.LogLevel == iLogLevel )
                        {
                            Log4cplus.WARN_LogMessage(string.Format("Warning, Dynamic change log message has been accepted, but its equal to current log level in agent = {0}" , iLogLevel ) );
                        }

                        // Reached only when the name was recognised, so after a successful verify
                        // this holds either 0 or 3.
                        m_iLogLevel = iLogLevel;
                    }
                }
            }
            catch (Exception ex)
            {
                szError = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szError);
                bRet = false;
            }
            finally
            {
                if (bRet == false)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_CHANGE_LOG_LEVE_VERIFY;
                    m_szErrorDescription = szError;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }

        /// <summary>
        /// Applies the settings.
        /// </summary>
        /// <param name="a_pAgentConfig">The agent config object</param>
        /// <param name="a_pCallingHandler">The calling handler.</param>
        public override bool ApplySettings(AgentConfig a_pAgentConfig, IHandler a_pCallingHandler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRet = true;
            string szError = string.Empty;
            string szCmdLine = string.Empty;
            string szPath = string.Empty;
            int iOldLogLevel = 0;

            try
            {
                // Same empty-name check as VerifySettings, so Apply succeeds without touching the
                // configuration or the logger.
                bRet = string.IsNullOrEmpty(m_LogLevel);
                if (bRet)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Info: The Log level as not value no change need to be done"));
                    bRet = true;
                }
                else
                {
                    bRet = true;

                    // Kept for the log line below, which reads "from 3 to 0", for example, when
                    // switching from debug to fatal.
                    iOldLogLevel = a_pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.LogLevel;

                    // Updates the passed configuration object and the running logger together;
                    // m_iLogLevel reflects the name only if VerifySettings has run successfully,
                    // and otherwise it is still 0.
                    a_pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.LogLevel = m_iLogLevel;
                    Log4cplus.SetLogLevel( m_iLogLevel );

                    Log4cplus.INFO_LogMessage( string.Format("Info The Log Level as been change from {0} to {1}" , iOldLogLevel , m_iLogLevel ) );
                }
            }
            catch (Exception ex)
            {
                szError = string.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szError);
                bRet = false;
            }
            finally
            {
                // Same pattern as the other steps: any failure, including a caught exception,
                // records the apply-specific error code and message.
                if (bRet == false)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_CHANGE_LOG_LEVE_APPLY;
                    m_szErrorDescription = szError;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }
    }
}
