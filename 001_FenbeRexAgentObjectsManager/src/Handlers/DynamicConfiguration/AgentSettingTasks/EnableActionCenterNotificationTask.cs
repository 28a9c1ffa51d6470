/*
 * Carries one on/off value for action center notifications from the settings arguments into the
 * agent settings configuration. InitSettings reads a bool from index 0 of Args, VerifySettings
 * accepts it without checks, and ApplySettings writes it as the string "1" or "0" to
 * EnableActionCenterNotification. Failures in InitSettings and ApplySettings set the same
 * CHANGE_ENABLE_ACTION_CENTER_NOTIFICATION error code, with pError's description.
 */
using System;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration.AgentSettingTasks
{
    internal class EnableActionCenterNotificationTask : BaseSettingTask
    {
        //********************************************************************
        public const int ENABLE_ACTION_CENTER_NOTIFICATION_VALUE_COUNT = 1;
        /// <summary>
        /// The flag sits at index 0, so the array needs at least one entry.
        /// </summary>
        public const int ENABLE_ACTION_CENTER_NOTIFICATION_VALUE_INDEX = 0;
              
        //********************************************************************
        protected bool m_EnableActionCenterNotification = false;

        //********************************************************************
        public override bool InitSettings(object[] Args)
        {
            // Checks run as one else-if chain (null array, empty array, unreadable bool), so only
            // the first problem is reported. On success the value read is logged, and pError's
            // Success becomes the return value.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = null;

            try
            {
                pError = new Error();
                if (Args == null)
                {
                    pError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, "The Settings data has not been provided");
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                }
                else if (Args.Length == 0)
                {
                    pError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, "The settings data is corrupt");
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                }
                else if (!ReadValueFromInputArg<bool>(Args, ENABLE_ACTION_CENTER_NOTIFICATION_VALUE_INDEX, ref m_EnableActionCenterNotification))
                {
                    pError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, "Error: Failed to read enable action center notification value");
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                }
                else
                {
                    Log4cplus.INFO_LogMessage(String.Format("Enable action center notification value: {0}", m_EnableActionCenterNotification));
                }

            }
            catch (Exception Ex)
            {
                pError.SetError(Ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            finally
            {
                if (!pError.Success)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_CHANGE_ENABLE_ACTION_CENTER_NOTIFICATION;
                    m_szErrorDescription = pError.FenbeRexErrorDescription;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pError.Success;
        }

        //********************************************************************
        public override bool VerifySettings()
        {
            // Has no checks; any value read by InitSettings is accepted.
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }

        //********************************************************************
        public override bool ApplySettings(FenbeRex.ZendaNex.AgentConfiguration.AgentConfig a_pAgentConfig, IHandler a_pCallingHandler)
        {
            // The setting is stored as a string, with true becoming "1" and false becoming "0",
            // and a_pCallingHandler is not notified.
            Log4cplus.DEBUG_LogMessage("Enter");

            Error pError = null;
            
            try
            {
                pError = new Error();
                if (m_EnableActionCenterNotification)
                {
                    a_pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.EnableActionCenterNotification = "1";
                }
                else
                {
                    a_pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.EnableActionCenterNotification = "0";
                }                
                
            }
            catch (Exception Ex)
            {
                pError.SetError(Ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            finally
            {
                if (!pError.Success)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_CHANGE_ENABLE_ACTION_CENTER_NOTIFICATION;
                    m_szErrorDescription = pError.FenbeRexErrorDescription;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError.Success;
        }

    }
}
