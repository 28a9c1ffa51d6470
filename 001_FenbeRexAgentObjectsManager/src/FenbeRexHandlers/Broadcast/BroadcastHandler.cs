/*
 * Turns a broadcast event into a pop-up notification in one user's session. Init reads the
 * "PopUpLauncherHandler" configuration section once and sets m_bIsInstall. InvokeAction refuses to
 * work until that flag is set. For a broadcast opcode, LaunchBroadCast maps the server's string
 * dictionary onto a BroadcastNotificationData and hands it to SessionsManager for the given
 * session. The display outcome comes back through SuccessCallback or FailureCallBack, which write
 * a persistent log entry and, unless the user acknowledged, an activity log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.UserInterfaceManager;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.AgentObjectsManager.FenbeRexHandler;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.Broadcast
{
    /// <summary>
    /// Failures are reported as eSAEnumerationsError codes. Exceptions inside Init, InvokeAction
    /// and LaunchBroadCast are caught, logged and turned into SAHW_ERR_INTERNAL, while the
    /// callbacks and SendActivityLog log and swallow them.
    /// </summary>
    class BroadcastHandler : Handler, IDisposable
    {
        /// <summary>
        /// Compared against a lowercased property name, so this value must stay all lowercase or it
        /// will never match.
        /// </summary>
        protected const string POPUP_LAUNCHER_CONTROL_RTL_PROPERTY = "popuplaunchercontrolrtl";
        protected const int MIN_TIME_BETWEEN_TWO_BROADCAST_CALLS = 3;
        /// <summary>
        /// Marker inside the server's message text that is replaced with CRLF, so "ATTTTB" is shown
        /// as "A", a line break, then "B".
        /// </summary>
        private const string FENBEREX_NEW_LINE_VALUE = "TTTT";
        /// <summary>
        /// Property name read from the "PopUpLauncherHandler" section to get the notification
        /// header text.
        /// </summary>
        private const string BROADCAST_MESSAGE_PROPERTY = "BroadcastMessageHeader";
        /// <summary>
        /// Header used whenever the configured header cannot be read, is empty, or the read throws.
        /// </summary>
        private const string DEFAULT_BROADCAST_HEADER_IN_TITLE_TEXT = "Broadcast message";
        /// <summary>
        /// Button text used when the server sends no ShowMoreButtonTxt entry or sends an empty one.
        /// </summary>
        private const string DEFAULT_SHOW_MORE_BUTTON_TXT = "More";

        /// <summary>
        /// Becomes true only after Init completes with SAHW_NO_ERR. Init, IsInstalled and
        /// InvokeAction all branch on it.
        /// </summary>
        protected bool m_bIsInstall;
        /// <summary>
        /// Only ever set to true, and only by InitInternalHandler. Per-message direction in
        /// LaunchBroadCast comes from the server's TextDirection value instead.
        /// </summary>
        protected bool m_bRTL;
        protected MinTimeIntervalBetweenOperations m_pMinTimeIntervalBetweenOperations;
        public BroadcastHandler() : base()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_bIsInstall = false;
            m_pMinTimeIntervalBetweenOperations = new MinTimeIntervalBetweenOperations(MIN_TIME_BETWEEN_TWO_BROADCAST_CALLS);
            Log4cplus.DEBUG_LogMessage("Leave");
        }


        /// <summary>
        /// Always returns SAHW_NO_ERR. Unknown property names are logged but do not fail
        /// initialisation, and only the RTL property has any effect.
        /// </summary>
        protected eSAEnumerationsError InitInternalHandler(HandlerConfig a_oAgentConfig)
        {
            eSAEnumerationsError eRes = eSAEnumerationsError.SAHW_NO_ERR;
            Log4cplus.DEBUG_LogMessage("Enter");

            foreach (HandlerProperty oProperty in a_oAgentConfig.HandlerPropertyList)
            {
                // Lowercasing makes the match case-insensitive, so "PopUpLauncherControlRTL" in
                // the configuration matches the constant.
                string strKey = oProperty.Name.ToLower();

                if (strKey == POPUP_LAUNCHER_CONTROL_RTL_PROPERTY)
                {
                    // "1" must match exactly, while "true" matches in any case, such as "TRUE" or
                    // "True". A null value throws here, and Init turns that into
                    // SAHW_ERR_INTERNAL.
                    if (oProperty.value == "1" || oProperty.value.ToLower() == Boolean.TrueString.ToLower())
                    {
                        m_bRTL = true;
                    }
                }
                else
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error Unknown property name {0}", oProperty.Name));
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return (eRes);
        }

        /// <summary>
        /// Expects a Dictionary&lt;string, string&gt; keyed by SESSION_ID and by
        /// eBroadCastServerKeys member names. Parameter1, MsgText, LeftButtonTxt, DomainName and
        /// TextDirection are required. A wrong type or a missing required key throws, and the
        /// method returns SAHW_ERR_INTERNAL without showing anything.
        /// </summary>
        protected eSAEnumerationsError LaunchBroadCast(object a_pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = new Error();
            eSAEnumerationsError eRes = eSAEnumerationsError.SAHW_NO_ERR;
            Dictionary<string, string> broadCastParams = null;
            int iUserSessionID = 0;
            BroadcastNotificationData oData = null;
            NotificationImp oNotificaion = null;
            string SHOW_MORE_BUTTON_KEY = Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.ShowMoreButtonTxt);
            AgentConfig oConfig = null;
            try
            {
                broadCastParams = (Dictionary<string, string>)a_pData;
                // A SESSION_ID that is not a number leaves iUserSessionID at 0, and the
                // notification is still sent for that id.
                Int32.TryParse(broadCastParams["SESSION_ID"], out iUserSessionID);

                oConfig = CSingleton<AgentConfig>.CreateInstance();

                oData = new BroadcastNotificationData();
                oData.BroadcastType = broadCastParams[Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.Parameter1)];
                oData.MessageBody = broadCastParams[Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.MsgText)].Replace(FENBEREX_NEW_LINE_VALUE, "\r\n");
                oData.ButtonValue = broadCastParams[Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.LeftButtonTxt)];
                oData.UserName = broadCastParams[Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.DomainName)];
                // The header is read from configuration again on every broadcast, not cached from
                // Init.
                oData.MessageHeader = ReadBroadcastHeaderValueFromConfiguration();
                // ContainsKey is tested first so an absent optional key takes the default path
                // instead of throwing KeyNotFoundException.
                if (!broadCastParams.ContainsKey(SHOW_MORE_BUTTON_KEY) || string.IsNullOrEmpty(broadCastParams[SHOW_MORE_BUTTON_KEY]))
                {
                    Log4cplus.WARN_LogMessage("Warning: Show more was not accepted from FenbeRex server, using default value " + DEFAULT_SHOW_MORE_BUTTON_TXT);
                    oData.ShowMoreButtonValue = DEFAULT_SHOW_MORE_BUTTON_TXT;
                }
                else
                {
                    oData.ShowMoreButtonValue = broadCastParams[SHOW_MORE_BUTTON_KEY];
                }
                // Case-insensitive, so "RTL" or "rtl" sets RTL. Any other value, such as "ltr" or
                // "", leaves it false.
                if (broadCastParams[Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.TextDirection)].ToLower() == "rtl")
                {
                    oData.RTL = true;
                }
                else
                {
                    oData.RTL = false;
                }
                oNotificaion = new NotificationImp();
                oNotificaion.BroadcastNotification = oData;
                oNotificaion.NotificationType = eNotificationTypes.eBroadcastNotification;
                // Both callbacks are attached before ShowNotification so the result can reach
                // them; they run against this handler instance.
                oNotificaion.SuccessCallback += SuccessCallback;
                oNotificaion.FailureCallBack += FailureCallBack;
                // Whether the notification may also appear as an action-center toast is taken from
                // the agent configuration on each call.
                oNotificaion.EnableToastNotifications = ConfigurationHelper.IsEnableActionCenterNotification(oConfig);
                // Only an unsuccessful result changes the outcome, to SAHW_ERR_INTERNAL. A
                // successful result leaves SAHW_NO_ERR, and the user's response is handled later
                // by the callbacks.
                var eErrorDesc = CSingleton<SessionsManager>.CreateInstance().ShowNotification(iUserSessionID, oNotificaion);
                if (!eErrorDesc.Success)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to Show Notification in session " + iUserSessionID);
                    eRes = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                            Marshal.GetLastWin32Error(),
                                            e.Message));
                eRes = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return eRes;
        }
        /// <summary>
        /// Never throws and never returns null or empty. A failed read, an empty value and an
        /// exception all yield DEFAULT_BROADCAST_HEADER_IN_TITLE_TEXT.
        /// </summary>
        protected string ReadBroadcastHeaderValueFromConfiguration()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = new Error();
            string messageBroadCast = string.Empty;
            try
            {
                // The configured value arrives through the ref argument, and the returned object
                // only reports whether the lookup worked.
                var resultSettingValue = ConfigurationHelper.GetPropertiesValue
                    (CSingleton<AgentConfig>.CreateInstance(),
                    "PopUpLauncherHandler",
                    BROADCAST_MESSAGE_PROPERTY,
                    ref messageBroadCast);
                if (!resultSettingValue.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to read Properties value {0} form the handler {1}, Set default value: {2}", BROADCAST_MESSAGE_PROPERTY, "PopUpLauncherHandler", DEFAULT_BROADCAST_HEADER_IN_TITLE_TEXT));
                    messageBroadCast = DEFAULT_BROADCAST_HEADER_IN_TITLE_TEXT;
                }

                else if (string.IsNullOrEmpty(messageBroadCast))
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: No value for broadcast message, Set default value {0}", DEFAULT_BROADCAST_HEADER_IN_TITLE_TEXT));
                    messageBroadCast = DEFAULT_BROADCAST_HEADER_IN_TITLE_TEXT;
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                            Marshal.GetLastWin32Error(),
                                            e.Message));

                messageBroadCast = DEFAULT_BROADCAST_HEADER_IN_TITLE_TEXT;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return messageBroadCast;
        }
        /// <summary>
        /// Casts to NotificationImp, so another INotification implementation throws and is only
        /// logged. An acknowledgement is logged locally only; a missing acknowledgement is also
        /// sent as an activity log naming the user.
        /// </summary>
        protected void SuccessCallback(INotification a_INotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            NotificationImp oNotificaion = null;
            string strResponse = null;
            try
            {
                oNotificaion = (NotificationImp)a_INotification;
                if (oNotificaion.BroadcastNotification.UserResponded)
                {
                    Log4cplus.Persistent_LogMessage(string.Format("Info: The User {0} as acknowledge broadcast message", oNotificaion.BroadcastNotification.UserName));
                }
                else
                {
                    strResponse = string.Format("The User {0} has not acknowledged the broadcast message", oNotificaion.BroadcastNotification.UserName);
                    Log4cplus.Persistent_LogMessage(strResponse);

                    SendActivityLog(strResponse);

                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                            Marshal.GetLastWin32Error(),
                                            e.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// The argument is not inspected. Every failure produces the same fixed text in both the
        /// persistent log and the activity log.
        /// </summary>
        protected void FailureCallBack(INotification a_INotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string strResponse = null;
            try
            {
                strResponse = "Encountered an unexpected error";
                Log4cplus.Persistent_LogMessage(strResponse);
                SendActivityLog(strResponse);
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                            Marshal.GetLastWin32Error(),
                                            e.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// Sends under the "BroadCast" category. Exceptions stop here, so a failing activity log
        /// never escapes a callback.
        /// </summary>
        protected void SendActivityLog(string a_message)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                AgentActionsHelper.SendActivityLog(this, "BroadCast", a_message, null);
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                                                       Marshal.GetLastWin32Error(),
                                                       e.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Runs once. A later call returns SAHW_ERR_ALREADY_INITIALIZED without re-reading
        /// configuration, and a failed call leaves the flag false so Init can be retried.
        /// </summary>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eRes = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig oHandlerConfig = null;
            try
            {
                if (m_bIsInstall)
                {
                    eRes = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                    Log4cplus.DEBUG_LogMessage("BroadcastHandler already initialized");
                }
                else
                {
                    // The same section name is used by ReadBroadcastHeaderValueFromConfiguration
                    // and in InvokeAction's log message.
                    oHandlerConfig = ConfigurationHelper.FindHandler("PopUpLauncherHandler", oAgentConfig);

                    if (oHandlerConfig == null)
                    {
                        Log4cplus.ERROR_LogMessage("Missing Handler from config file :" + "PopUpLauncherHandler");
                        eRes = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                    }
                    else
                    {
                        eRes = InitInternalHandler(oHandlerConfig);
                        if (eRes != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.ERROR_LogMessage("Error happened in InitInternalHandler : " + Enum.GetName(typeof(eSAEnumerationsError), eRes));
                        }
                        else
                        {
                            // The flag is set only on full success, which is what unlocks
                            // InvokeAction.
                            m_bIsInstall = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                             Marshal.GetLastWin32Error(),
                                             e.Message));
                eRes = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eRes;
        }

        public override bool Enable(bool _Enable, long ID)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reports SAHW_WARNING_HANDLER_NOT_INSTALL until Init has succeeded, and SAHW_NO_ERR
        /// afterwards.
        /// </summary>
        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eRes = eSAEnumerationsError.SAHW_NO_ERR;
            if (!m_bIsInstall)
            {
                eRes = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eRes;
        }

        /// <summary>
        /// Does no work and always reports true; broadcasts depend only on Init, not on Start.
        /// </summary>
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }

        /// <summary>
        /// Has nothing to release, so Dispose calling it only produces log entries.
        /// </summary>
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Serves only SAHW_BROADCAT, and only after a successful Init. The session
        /// lookup must succeed before LaunchBroadCast reads SESSION_ID from the same data.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode,
                                                          object pData,
                                                          ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eRes = eSAEnumerationsError.SAHW_NO_ERR;
            try
            {
                if (!m_bIsInstall)
                {
                    eRes = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                    Log4cplus.ERROR_LogMessage(string.Format("Error The handler {0} not install", "PopUpLauncherHandler"));
                }
                else if (iOpcode == eSAHWEventID.SAHW_BROADCAT)
                {
                    // A false result stops the call here, so LaunchBroadCast never runs for that
                    // data.
                    if (!ReportSessionHelper.GetUserSessionID(pData))
                    {
                        eRes = eSAEnumerationsError.SAHW_ERR_NO_MACH_CONNECT_SESSION_TO_USER;
                        Log4cplus.ERROR_LogMessage("Error: Failed to get user session id from the user name");
                    }
                    else
                    {
                        // The code from LaunchBroadCast is returned unchanged, so callers see
                        // SAHW_ERR_INTERNAL for both a bad dictionary and a failed display.
                        eRes = LaunchBroadCast(pData);
                        if (eRes != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error: Failed  to launch Popup Window"));
                        }
                    }
                }

                else
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Unknown Type of  iOpcode: {0} in  BroadcastHandler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                    // Any opcode other than SAHW_BROADCAT is rejected as bad parameters, but only
                    // once the handler is installed.
                    eRes = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                             Marshal.GetLastWin32Error(),
                                             e.Message));
                eRes = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            // pResultData is never assigned, so callers get back whatever they passed in.
            return eRes;
        }
        /// <summary>
        /// Calls Stop, which releases nothing, so disposing leaves the handler's state and
        /// installed flag as they were.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Stop();
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
