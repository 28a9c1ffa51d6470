/*
 * Carries remote control settings from a positional argument array into the RcLauncherHandler
 * properties of an agent configuration. InitSettings reads six values (an enable flag, an end-user
 * confirmation flag and four texts) into fields, and VerifySettings checks the texts for control
 * characters. ApplySettings first asks IsNeedApplySettings whether any stored property differs,
 * and only then writes the properties and reinitializes the RcLauncher device. Verify and Apply
 * read only the fields InitSettings sets, so InitSettings has to run first. Each phase records its
 * own error code on failure.
 */
using System;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using UnmanagedInterface = FenbeRex.ZendaNex.UnmanagedInterface;
using AgentConfiguration = FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration.AgentSettingTasks
{
    class RemoteControlSettingTask : BaseSettingTask
    {
        /// <summary>
        /// This is the minimum Args length, and the indices below give each value's fixed position.
        /// </summary>
        public const int SHORTCUT_SETTINGS_VALUE_COUNT = 6;
        public const int ENABLE_VALUE_INDEX = 0;
        public const int END_USER_CONFIRM_VALUE_INDEX = 1;
        public const int CONFIRMATION_HEADER_VALUE_INDEX = 2;
        public const int CONFIRMATION_MESSAGE_VALUE_INDEX = 3;
        public const int ACCEPT_BUTTON_VALUE_INDEX = 4;
        public const int REFUSE_BUTTON_VALUE_INDEX = 5;

        /// <summary>
        /// Filled only by InitSettings. ApplySettings writes the two flags as "1" or "0" and the
        /// texts as they are.
        /// </summary>
        protected bool m_bEnableField;
        protected bool m_bEndUserConfirmField;
        protected string m_szConfirmationHeaderField;
        protected string m_szConfirmationMessageField;
        protected string m_szAcceptButtonField;
        protected string m_szRefuseButtonField;

        /// <summary>
        /// Reads the values in index order and stops at the first one that fails; the failing field
        /// is reset to its default, and later fields keep their previous values. A null element is
        /// accepted and stored as false or null. The finally block also runs when goto leaves the
        /// try or catch, so every false result records
        /// SAHW_ERR_DYMANIC_CONFIGURATION_REMOTE_CONTROL_INIT.
        /// </summary>
        public override bool InitSettings(object[] Args)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetValue = true;
            string szMessage = string.Empty;
            string EventMessage = string.Empty;

            try
            {
                if (Args == null)
                {
                    szMessage = string.Format("The Settings data has not been provided");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;
                }

                // Example: an array of five elements is rejected here as corrupt, while an array
                // of seven passes and its seventh element is never read.
                if (Args.Length < SHORTCUT_SETTINGS_VALUE_COUNT)
                {
                    szMessage = string.Format("The settings data is corrupt");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;
                }

                // The element must already be a boxed bool, so a string such as "true" fails the
                // type check.
                bRetValue = ReadValueFromInputArg<bool>(Args,
                                            ENABLE_VALUE_INDEX,
                                            ref m_bEnableField);

                if (bRetValue == false)
                {
                    szMessage = string.Format("Error: Failed to read the value of Remote Control Enable field");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;
                }

                // The same boxed-bool rule applies here, and a null element leaves end-user
                // confirmation off.
                bRetValue = ReadValueFromInputArg<bool>(Args,
                                                        END_USER_CONFIRM_VALUE_INDEX,
                                                        ref m_bEndUserConfirmField);

                if (bRetValue == false)
                {
                    szMessage = string.Format("Error: Failed to read the value of Remote Control User Confirm field");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;
                }

                // A text may be null. VerifySettings skips null or empty texts, and ApplySettings
                // does not write them.
                bRetValue = ReadValueFromInputArg<string>(Args,
                                        CONFIRMATION_HEADER_VALUE_INDEX,
                                        ref m_szConfirmationHeaderField);

                if (bRetValue == false)
                {
                    szMessage = string.Format("Error: Failed to read the value of Remote Control Header field");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;
                }

                bRetValue = ReadValueFromInputArg<string>(Args,
                                        CONFIRMATION_MESSAGE_VALUE_INDEX,
                                        ref m_szConfirmationMessageField);

                if (bRetValue == false)
                {
                    szMessage = string.Format("Error: Failed to read the value of Remote Control Message field");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;
                }


                bRetValue = ReadValueFromInputArg<string>(Args,
                                        ACCEPT_BUTTON_VALUE_INDEX,
                                        ref m_szAcceptButtonField);

                if (bRetValue == false)
                {
                    szMessage = string.Format("Error: Failed to read the value of Remote Control Accept field");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;
                }

                bRetValue = ReadValueFromInputArg<string>(Args,
                                                        REFUSE_BUTTON_VALUE_INDEX,
                                                        ref m_szRefuseButtonField);

                if (bRetValue == false)
                {
                    szMessage = string.Format("Error: Failed to read the value of Remote Control Refuse field");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;

                }
            }
            catch (Exception exp)
            {
                // The exception text becomes szMessage, so it is the description the finally block
                // records.
                szMessage = string.Format("Exception occurred, System Error {0}, System Description {1}",
                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                bRetValue = false;
                goto Cleaup;
            }
            finally
            {
                // szMessage holds the text of whichever branch failed, and it becomes the
                // description that GetErrorDetails returns.
                if (bRetValue == false)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_REMOTE_CONTROL_INIT;
                    m_szErrorDescription = szMessage;
                }
            }

        Cleaup:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return bRetValue;
        }

        /// <summary>
        /// Runs VerifyStringValue on the header, message, accept and refuse texts in that order,
        /// and stops at the first result whose Success is false; the two flags are not checked. The
        /// bool result is the Success of the last Error examined.
        /// </summary>
        public override bool VerifySettings()
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;

            try
            {
                // Assigned before the first call that can throw, so the catch and finally blocks
                // have an object to use.
                oError = new Error();

                oError = VerifyStringValue(m_szConfirmationHeaderField);
                if (oError.Success == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Failed to verify the string {0} correction value",
                            m_szConfirmationHeaderField));
                    goto Cleaup;
                }

                oError = VerifyStringValue(m_szConfirmationMessageField);
                if (oError.Success == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Failed to verify the string {0} correction value",
                                                m_szConfirmationMessageField));
                    goto Cleaup;
                }

                oError = VerifyStringValue(m_szAcceptButtonField);
                if (oError.Success == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Failed to verify the string {0} correction value",
                                                 m_szAcceptButtonField));
                    goto Cleaup;
                }

                oError = VerifyStringValue(m_szRefuseButtonField);
                if (oError.Success == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Failed to verify the string {0} correction value",
                                                m_szRefuseButtonField));
                    goto Cleaup;
                }
            }
            catch (Exception exp)
            {
                oError.SetError(exp);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                goto Cleaup;
            }
            finally
            {
                // Runs on every exit, including the gotos out of the try. A failed check therefore
                // stores SAHW_ERR_DYMANIC_CONFIGURATION_REMOTE_CONTROL_VERIFY with that Error's
                // description.
                if (oError.Success == false)
                {
                    m_LastError = FenbeRex.BelveRex.eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_REMOTE_CONTROL_VERIFY;
                    m_szErrorDescription = oError.FenbeRexErrorDescription;
                }
            }

        Cleaup:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return oError.Success;
        }

        /// <summary>
        /// Writes the settings only when IsNeedApplySettings finds a difference; if nothing
        /// changed, it returns true without touching the configuration or the device. Otherwise it
        /// writes EnabledRemoteControl, then ConfirmRc, then each non-empty text, and then
        /// reinitializes RcLauncher. The steps stop at the first failure, and properties written by
        /// earlier steps stay as written. Any false result records
        /// SAHW_ERR_DYMANIC_CONFIGURATION_REMOTE_CONTROL_APPLY with the failing step's message.
        /// </summary>
        public override bool ApplySettings(AgentConfiguration.AgentConfig a_pAgentConfig, IHandler a_pCallingHandler)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = new Error();
            bool bRetValue = true;
            string szMessage = string.Empty;
            string EventMessage = string.Empty;
            int iConfirmRemoteControl = 0;
            // Starts false and is filled in by IsNeedApplySettings; only a true value lets the
            // writes below run.
            bool bNeedApplySettings = false;

            try
            {

                // Returns false only when a comparison could not be made; an actual difference
                // comes back through bNeedApplySettings.
                bRetValue = IsNeedApplySettings(a_pAgentConfig, ref bNeedApplySettings);
                if (bRetValue == false)
                {
                    szMessage = string.Format("Error: Failed to verify that Remote Control settings have changed");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;
                }

                if (bNeedApplySettings == false)
                {
                    UnmanagedInterface.Log4cplus.INFO_LogMessage(string.Format("Info: No data has changed not need to apply settings"));
                    goto Cleaup;
                }

                // Stored as the string "1" or "0", which is the same form IsNeedApplySettings
                // compares against ConfirmRc.
                if (m_bEndUserConfirmField == true)
                {
                    iConfirmRemoteControl = 1;
                }
                else
                {
                    iConfirmRemoteControl = 0;
                }

                // The enable state is written first, so if this write fails nothing else is
                // written.
                bRetValue = EnableOrDisableRemoteControl(a_pAgentConfig);
                if (bRetValue == false)
                {
                    szMessage = string.Format("Error: Failed to set Remote Control Enable state to {0}",
                                 m_bEnableField);
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;
                }

                // A failure here leaves EnabledRemoteControl already updated.
                oError = AgentConfiguration.ConfigurationHelper.SetPropertiesValues(a_pAgentConfig,
                                                                  "RcLauncherHandler",
                                                                  "ConfirmRc",
                                                                  iConfirmRemoteControl.ToString());

                if (oError.Success == false)
                {
                    szMessage = string.Format("Error: Failed to set properties values, Handler {0}, Property {1}, Value {2}",
                                "RcLauncherHandler",
                                "ConfirmRc",
                                iConfirmRemoteControl);
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;
                }


                // A null or empty text is not written, so the stored value stays in place. The
                // message, accept and refuse texts below follow the same rule.
                if (string.IsNullOrEmpty(m_szConfirmationHeaderField) == false)
                {
                    oError = AgentConfiguration.ConfigurationHelper.SetPropertiesValues(a_pAgentConfig,
                                                                      "RcLauncherHandler",
                                                                      "RemoteControlHeader",
                                                                       m_szConfirmationHeaderField);
                    if (oError.Success == false)
                    {
                        szMessage = string.Format("Error: Failed to set properties values, Handler {0}, Property {1}, Value {2}",
                                "RcLauncherHandler",
                                "RemoteControlHeader",
                                 m_szConfirmationHeaderField);
                        UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                        bRetValue = false;
                        goto Cleaup;
                    }
                }

                if (string.IsNullOrEmpty(m_szConfirmationMessageField) == false)
                {

                    oError = AgentConfiguration.ConfigurationHelper.SetPropertiesValues(a_pAgentConfig,
                                                                      "RcLauncherHandler",
                                                                      "RCmessage",
                                                                      m_szConfirmationMessageField);

                    if (oError.Success == false)
                    {
                        szMessage = string.Format("Error: Failed to set properties values, Handler {0}, Property {1}, Value {2}",
                                "RcLauncherHandler",
                                "RCmessage",
                                m_szConfirmationMessageField);
                        UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                        bRetValue = false;
                        goto Cleaup;
                    }
                }

                if (string.IsNullOrEmpty(m_szAcceptButtonField) == false)
                {
                    oError = AgentConfiguration.ConfigurationHelper.SetPropertiesValues(a_pAgentConfig,
                                                                      "RcLauncherHandler",
                                                                      "RemoteControlAccept",
                                                                      m_szAcceptButtonField);

                    if (oError.Success == false)
                    {
                        szMessage = string.Format("Error: Failed to set properties values, Handler {0}, Property {1}, Value {2}",
                                "RcLauncherHandler",
                                "RemoteControlAccept",
                                m_szAcceptButtonField);
                        UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                        bRetValue = false;
                        goto Cleaup;
                    }
                }


                // The refuse text is stored under RemoteControlDeny, just as the accept text above
                // is stored under RemoteControlAccept.
                if (string.IsNullOrEmpty(m_szRefuseButtonField) == false)
                {
                    oError = AgentConfiguration.ConfigurationHelper.SetPropertiesValues(a_pAgentConfig,
                                                                      "RcLauncherHandler",
                                                                      "RemoteControlDeny",
                                                                       m_szRefuseButtonField);

                    if (oError.Success == false)
                    {
                        szMessage = string.Format("Error: Failed to set properties values, Handler {0}, Property {1}, Value {2}",
                                "RcLauncherHandler",
                                "RemoteControlDeny",
                                m_szRefuseButtonField);
                        UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                        bRetValue = false;
                        goto Cleaup;
                    }
                }

                // Reached only after every property write has succeeded. If it fails, the whole
                // apply returns false even though the properties are already set.
                bRetValue = AgentActionsHelper.ReInitializeDevice(a_pAgentConfig, "RcLauncher").Success;

                if (bRetValue == false)
                {
                    szMessage = string.Format("Error: Failed to reinitialize device {0}", "RcLauncher");
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                    bRetValue = false;
                    goto Cleaup;

                }

                UnmanagedInterface.Log4cplus.INFO_LogMessage(string.Format("Info: The new Remote control setting as been apply"));
            }
            catch (Exception exp)
            {
                // Exceptions from any step end up here, and the finally block then records the
                // APPLY error with the exception text.
                szMessage = string.Format("Exception occurred, System Error {0}, System Description {1}",
                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(szMessage);
                bRetValue = false;
                goto Cleaup;
            }
            finally
            {
                if (bRetValue == false)
                {
                    m_LastError = FenbeRex.BelveRex.eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_REMOTE_CONTROL_APPLY;
                    m_szErrorDescription = szMessage;
                }
            }

        Cleaup:

            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return bRetValue;
        }

        /// <summary>
        /// Treats null or empty text as valid and returns without further checks. Non-empty text
        /// goes to StringManipulation.IsStringIncludeControlChars. If that call fails or finds a
        /// control character, the returned Error is given a description that names the string, and
        /// VerifySettings logs it.
        /// </summary>
        protected Error VerifyStringValue(string a_szString)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            bool bIsIncludeControlChar = false;

            try
            {
                // oError starts as a new Error, so null or empty input returns it untouched.
                oError = new Error();

                if (string.IsNullOrEmpty(a_szString))
                {
                    UnmanagedInterface.Log4cplus.WARN_LogMessage(string.Format("The hot key value is null or empty"));
                    goto Cleaup;
                }

                // The control-character finding comes back through bIsIncludeControlChar, while
                // oError.Success here tells whether the check itself ran.
                oError = StringManipulation.IsStringIncludeControlChars(a_szString, ref bIsIncludeControlChar);
                if (oError.Success == false)
                {
                    oError.SetError(eSAEnumerationsError.SAHW_NO_ERR, string.Format("Failed to check is string include control chars: {0}", a_szString));

                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    goto Cleaup;
                }

                if (bIsIncludeControlChar == true)
                {
                    oError.SetError(eSAEnumerationsError.SAHW_NO_ERR, string.Format("The string {0} is corrupt", a_szString));

                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                    goto Cleaup;
                }

            }
            catch (Exception exp)
            {
                oError.SetError(exp);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                goto Cleaup;
            }

        Cleaup:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return oError;
        }

        /// <summary>
        /// Maps m_bEnableField to "1" or "0" and writes it to EnabledRemoteControl. The result is
        /// the Success of that write, or of the Error after an exception.
        /// </summary>
        protected bool EnableOrDisableRemoteControl(AgentConfiguration.AgentConfig a_pAgentConfig)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            int iIntEnable = 0;

            try
            {
                oError = new Error();

                if (m_bEnableField == false)
                {
                    iIntEnable = 0;
                }
                else
                {
                    iIntEnable = 1;
                }

                oError = AgentConfiguration.ConfigurationHelper.SetPropertiesValues(a_pAgentConfig,
                                                             "RcLauncherHandler",
                                                             "EnabledRemoteControl",
                                                             iIntEnable.ToString());

                if (oError.Success == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage("Failed to set remote control enabled value");
                    goto Cleaup;
                }
            }
            catch (Exception exp)
            {
                oError.SetError(exp);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                goto Cleaup;
            }

        Cleaup:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return oError.Success;
        }

        /// <summary>
        /// Compares the fields with the stored RcLauncherHandler properties in a fixed order:
        /// enable state, ConfirmRc, header, message, accept, refuse. It stops at the first
        /// difference with a_bNeedApplySettings set to true, so later properties are not read. A
        /// false return means a read failed or threw.
        /// </summary>
        protected bool IsNeedApplySettings(AgentConfiguration.AgentConfig a_pAgentConfig, ref bool a_bNeedApplySettings)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetValue = true;
            string szMessage = string.Empty;
            string EventMessage = string.Empty;
            int iConfirmRemoteControl = 0;

            try
            {
                bRetValue = IsRCEnableStateChanged(a_pAgentConfig, ref a_bNeedApplySettings);
                if (bRetValue == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to check if remote control enable state changed"));
                    goto Cleaup;
                }
                // A changed enable state alone is enough to apply everything, so the remaining
                // properties are not compared.
                if (a_bNeedApplySettings == true)
                {
                    string infor = string.Format("Info: the remote control enable state is different need to apply settings");
                    a_bNeedApplySettings = true;
                    goto Cleaup;
                }

                // ConfirmRc is compared as text, so the stored value must read exactly "1" or "0";
                // a stored "01" would count as changed.
                if (m_bEndUserConfirmField == true)
                {
                    iConfirmRemoteControl = 1;
                }
                else
                {
                    iConfirmRemoteControl = 0;
                }

                // Example: when m_bEndUserConfirmField is true, this builds "1"; a stored "0"
                // flags a change and ends the scan here.
                bRetValue = IsPropertiesValueAsChange(a_pAgentConfig,
                                                        "RcLauncherHandler",
                                                        "ConfirmRc",
                                                        iConfirmRemoteControl.ToString(),
                                                        ref a_bNeedApplySettings);

                if (bRetValue == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(
                        string.Format("Error: Failed to check if properties value as change, Handler {0}, Property name {1}",
                                            "RcLauncherHandler", "ConfirmRc"));
                    bRetValue = false;
                    goto Cleaup;
                }

                if (a_bNeedApplySettings == true)
                {
                    string infor = string.Format("Info: The end user confirm remote control value is different need to apply settings");
                    a_bNeedApplySettings = true;
                    goto Cleaup;
                }

                // The texts are compared as they are, including null; a null field against a
                // stored empty string counts as a change, because null != "".
                bRetValue = IsPropertiesValueAsChange(a_pAgentConfig,
                                                        "RcLauncherHandler",
                                                        "RemoteControlHeader",
                                                        m_szConfirmationHeaderField,
                                                        ref a_bNeedApplySettings);

                if (bRetValue == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(
                        string.Format("Error: Failed to check if properties value as change, Handler {0}, Property name {1}",
                                            "RcLauncherHandler", "RemoteControlHeader"));
                    bRetValue = false;
                    goto Cleaup;
                }

                if (a_bNeedApplySettings == true)
                {
                    string infor = string.Format("Info: The confirm remote control header value is different need to apply settings");
                    a_bNeedApplySettings = true;
                    goto Cleaup;
                }

                bRetValue = IsPropertiesValueAsChange(a_pAgentConfig,
                                                        "RcLauncherHandler",
                                                        "RCmessage",
                                                        m_szConfirmationMessageField,
                                                        ref a_bNeedApplySettings);

                if (bRetValue == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(
                        string.Format("Error: Failed to check if properties value as change, Handler {0}, Property name {1}",
                                            "RcLauncherHandler", "RCmessage"));

                    bRetValue = false;
                    goto Cleaup;
                }

                if (a_bNeedApplySettings == true)
                {
                    string infor = string.Format("Info: The confirm remote control message value is different need to apply settings");
                    a_bNeedApplySettings = true;
                    goto Cleaup;
                }

                bRetValue = IsPropertiesValueAsChange(a_pAgentConfig,
                                                        "RcLauncherHandler",
                                                        "RemoteControlAccept",
                                                        m_szAcceptButtonField,
                                                        ref a_bNeedApplySettings);

                if (bRetValue == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(
                        string.Format("Error: Failed to check if properties value as change, Handler {0}, Property name {1}",
                                            "RcLauncherHandler",
                                            "RemoteControlAccept"));

                    bRetValue = false;
                    goto Cleaup;
                }

                if (a_bNeedApplySettings == true)
                {
                    string infor = string.Format("Info: The confirm remote control accept value is different need to apply settings");
                    a_bNeedApplySettings = true;
                    goto Cleaup;
                }

                bRetValue = IsPropertiesValueAsChange(a_pAgentConfig,
                                                        "RcLauncherHandler",
                                                        "RemoteControlDeny",
                                                        m_szRefuseButtonField,
                                                        ref a_bNeedApplySettings);

                if (bRetValue == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(
                        string.Format("Error: Failed to check if properties value as change, Handler {0}, Property name {1}",
                                              "RcLauncherHandler",
                                              "RemoteControlDeny"));

                    bRetValue = false;
                    goto Cleaup;
                }

                if (a_bNeedApplySettings == true)
                {
                    string infor = string.Format("Info: The confirm remote control refuse value is different need to apply settings");
                    a_bNeedApplySettings = true;
                    goto Cleaup;
                }
            }
            catch (Exception exp)
            {
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Error {0}, System Description {1}",
                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                bRetValue = false;
                goto Cleaup;
            }

        Cleaup:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return bRetValue;
        }

        /// <summary>
        /// Reads EnabledRemoteControl as a number, passing the name in lower case with 0 as the
        /// default, and flags a change when the stored value differs from the 1 or 0 derived from
        /// m_bEnableField. Example: a true field gives 1, and a stored 0 sets a_bNeedApplySettings
        /// to true. The result is oError.Success, which only the catch alters here.
        /// </summary>
        protected bool IsRCEnableStateChanged(AgentConfiguration.AgentConfig a_pAgentConfig, ref bool a_bNeedApplySettings)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            int iIntEnable = 0;

            try
            {
                oError = new Error();
                // Cleared first, so an exception during the read leaves no change flagged.
                a_bNeedApplySettings = false;

                if (m_bEnableField == false)
                {
                    iIntEnable = 0;
                }
                else
                {
                    iIntEnable = 1;
                }

                // A missing value yields the default 0, which equals a disabled field. Turning
                // remote control off on a configuration that lacks the property is therefore seen
                // as no change by this check.
                int oldPropertyValue = ConfigurationHelper.GetPropertiesValueAsNumber(a_pAgentConfig,
                                                        "RcLauncherHandler",
                                                        "EnabledRemoteControl".ToLower(),
                                                        0);

                if (oldPropertyValue != iIntEnable)
                {
                    UnmanagedInterface.Log4cplus.INFO_LogMessage(string.Format("The Remote Control handler enable state is different need to apply settings"));
                    a_bNeedApplySettings = true;
                    goto Cleaup;
                }
            }
            catch (Exception exp)
            {
                oError.SetError(exp);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                goto Cleaup;
            }

        Cleaup:

            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return oError.Success;
        }
    }
}
