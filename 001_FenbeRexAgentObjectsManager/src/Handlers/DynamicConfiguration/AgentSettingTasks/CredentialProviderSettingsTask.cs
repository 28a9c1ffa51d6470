/*
 * Turns a single enable flag into the installed state of the credential provider handler.
 * InitSettings reads the flag from position 0 of Args after rejecting a null or empty array, and
 * VerifySettings accepts it without checks. ApplySettings writes "install" or "uninstall" into the
 * InstalledState property of CredentialProviderHandler. Only when enabling does it also invoke the
 * force-apply action on the CredentialProviders device. ApplySettings depends on InitSettings
 * having set m_bEnableCredentialProvider; if it was never read, the field stays false and the
 * state written is "uninstall".
 */
using System;
using System.Runtime.InteropServices;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.Devices;

namespace FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration.AgentSettingTasks
{
    internal class CredentialProviderSettingsTask : BaseSettingTask
    {
        //********************************************************************
        public const int CREDENTIAL_PROVIDER_VALUE_COUNT = 1;
        /// <summary>
        /// The array read by InitSettings needs at least CREDENTIAL_PROVIDER_VALUE_COUNT (1) entry,
        /// with the enable flag at index 0.
        /// </summary>
        public const int ENABLE_SETTINGS_CREDENTIAL_PROVIDER_VALUE_INDEX = 0;                      


        //********************************************************************
        private bool m_bEnableCredentialProvider = false;

        //********************************************************************
        public override bool InitSettings(object[] Args)
        {
            // Fails with the CREDENTIAL_PROVIDER_INIT code for a null array, an empty array, or a
            // value at index 0 that cannot be read as a bool. The finally block records the code
            // on the goto paths as well, since leaving the try block runs it.
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetVal = true;
            string szError = String.Empty;
            string szString = String.Empty;
            string szValue = String.Empty;

            try
            {
                if (Args == null)
                {
                    szError = String.Format("The Settings data has not been provided");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }
                else if (Args.Length < 1)
                {
                    szError = String.Format("The settings data is corrupt");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }

                bRetVal = ReadValueFromInputArg<bool>(Args, ENABLE_SETTINGS_CREDENTIAL_PROVIDER_VALUE_INDEX, ref m_bEnableCredentialProvider);
                if (!bRetVal)
                {
                    szError = String.Format("Error: Failed to read the value of Credential Provider Enable field");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }
            }
            catch (Exception Ex)
            {
                szError = String.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message);
                Log4cplus.ERROR_LogMessage(szError);
                bRetVal = false;
            }
            finally
            {
                if (!bRetVal)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_CREDENTIAL_PROVIDER_INIT;
                    m_szErrorDescription = szError;
                }
            }

        finish:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        //********************************************************************
        public override bool VerifySettings()
        {
            // The try block jumps straight to finish, so no checks run, bRetVal stays true and the
            // finally block records nothing.
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetVal = true;
            string szError = String.Empty;
            string szString = String.Empty;
            string szValue = String.Empty;

            try
            {
                goto finish;
            }
            catch (Exception Ex)
            {
                szError = String.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message);
                Log4cplus.ERROR_LogMessage(szError);
                bRetVal = false;
            }
            finally
            {
                if (!bRetVal)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_CREDENTIAL_PROVIDER_VERIFY;
                    m_szErrorDescription = szError;
                }
            }

        finish:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        //********************************************************************
        public override bool ApplySettings(FenbeRex.ZendaNex.AgentConfiguration.AgentConfig a_pAgentConfig, IHandler a_pCallingHandler)
        {
            // Any failure returns false and records the CREDENTIAL_PROVIDER_APPLY code with the
            // message built at that point. This covers a failed property write, a failed device
            // action or an exception.
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            bool bRetVal = true;
            string szError = String.Empty;
            string szString = String.Empty;
            string szValue = String.Empty;
            string szRequestedState = null;
            string szPreviousState = null;
            Error pRetError = null;

            object pParam = null;

            try
            {
                if (m_bEnableCredentialProvider)
                {
                    szRequestedState = "install";
                }
                else
                {
                    szRequestedState = "uninstall";
                }
                
                // The property is addressed by handler name and property name strings through
                // ConfigurationHelper. A failed result stops here, before any device action runs.
                pError = ConfigurationHelper.SetPropertiesValues(a_pAgentConfig, "CredentialProviderHandler", "InstalledState", szRequestedState);                
                if (!pError.Success)
                {
                    szError = String.Format("Error: Failed to set get properties value, Handler {0}, properties{1}", "CredentialProviderHandler", "InstalledState");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }

                Log4cplus.INFO_LogMessage(String.Format("Info: The credential provider state  has changed: from {0} to {1}", szPreviousState, szRequestedState));

                // Disabling only changes the stored state. Enabling also invokes
                // SAWH_FORCE_APPLY_CREDENTIAL_PROVIDERS on the CredentialProviders device, with
                // pParam passed as null.
                if (m_bEnableCredentialProvider)
                {
                    pRetError = AgentActionsHelper.InvokeActionOnDevice("CredentialProviders", eSAHWEventID.SAWH_FORCE_APPLY_CREDENTIAL_PROVIDERS, ref pParam);
                    if (!pRetError.Success)
                    {
                        szError = String.Format("Error: Failed to invoke action {1} action on Device {0}", "CredentialProviders", (eSAHWEventID.SAWH_FORCE_APPLY_CREDENTIAL_PROVIDERS).ToString());
                        Log4cplus.ERROR_LogMessage(szError);
                        bRetVal = false;
                        goto finish;
                    }
                }

            }
            catch (Exception Ex)
            {
                szError = String.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message);
                Log4cplus.ERROR_LogMessage(szError);
                bRetVal = false;
            }
            finally
            {
                if (!bRetVal)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_CREDENTIAL_PROVIDER_APPLY;
                    m_szErrorDescription = szError;
                }
            }

        finish:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

    }
}
