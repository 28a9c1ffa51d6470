/*
 * Drives the reboot prompt shown after patching. It builds a RebootFormLayout from server settings
 * and the agent configuration, shows it as a reboot-settings notification in the active console
 * session through the SessionsManager singleton, and acts on the user's answer. Init must run
 * first: it creates RebootWindowsUtilities, a disabled threading timer for re-showing the prompt,
 * and a one-shot timer that reboots the machine. When the notification finishes, SuccessCallback
 * parses the "selection;value" reply and AnalysisRebootSettingResult reboots now, arms the reboot
 * timer, re-arms the pop-up timer or only records OweReboot on the PatchMgmtRebootSettingImp
 * singleton under its lock. Stop closes the notification and disables both timers without
 * disposing them.
 */
using System;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Management;
using System.Threading;

using FenbeRex.ZendaNex.Heplers;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.NotificationData;
using System.Reflection;
using FenbeRex.AgentObjectsManager.FenbeRexHandler;
using FenbeRex.AgentObjectsManager.UserInterfaceManager;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.RebootHandling
{
    /// <summary>
    /// Holds the two timers and the reboot utilities for one reboot prompt; the notification
    /// callbacks registered in LaunchNotification call back into this same instance.
    /// </summary>
    class LaunchRebootSetting
    {
        /// <summary>
        /// Key looked up in the "PatchManagementHandler" configuration section for the
        /// reboot-settings title; the default below replaces a null or empty result.
        /// </summary>
        protected const string REBOOT_SETTING_MESSAGE_HEADER = "RebootSettingMessageHeader";
        protected const string DEFAULT_REBOOT_SETTINGT_HEADER_IN_TITLE_TEXT = "Reboot Settings";

        /// <summary>
        /// Title used for the broadcast layout when REBOOT_NOTIFICATION_MESSAGE_HEADER yields null
        /// or empty in the configuration.
        /// </summary>
        protected const string DEFAULT_REBOOT_NOTIFICATION_HEADER_IN_TITLE_TEXT = "Reboot Notification";
        protected const string REBOOT_NOTIFICATION_MESSAGE_HEADER = "RebootNotificationMessageHeader";

        /// <summary>
        /// Created in Init; performs the reboot both from the delay-timer callback and for the
        /// RESTART_NOW choice.
        /// </summary>
        protected RebootWindowsUtilities m_pRebootWindowsUtilities;

        /// <summary>
        /// Re-shows the prompt. Init creates it disabled with null state; the REMIND_ME_LT case
        /// replaces it with a timer whose state is the form layout, which reaches
        /// ReLaunchPopUpTimerCallback as its argument.
        /// </summary>
        protected System.Threading.Timer m_pReLaunchPopUpTimer;

        /// <summary>
        /// One-shot timer whose Elapsed runs RebootWindowTimerCallBack; its interval is set only by
        /// StartRebootTimer.
        /// </summary>
        protected System.Timers.Timer m_pDelayRebootTimer;
        

        #region disable timer constanct
        /// <summary>
        /// Replaced in the constructor by -1 ms; as a threading timer period this makes the timer
        /// fire at most once per due time.
        /// </summary>
        protected TimeSpan m_DisablePeriodic = System.TimeSpan.MinValue;

        /// <summary>
        /// Replaced in the constructor by -1 ms; as a due time this keeps a threading timer from
        /// firing at all until it is changed again.
        /// </summary>
        protected TimeSpan m_DisableDueDate = System.TimeSpan.MinValue;

        /// <summary>
        /// Zero span, a due time that would fire a threading timer at once.
        /// </summary>
        protected TimeSpan m_DueDateNow = System.TimeSpan.MinValue;
        #endregion
        /// <summary>
        /// Session id meaning no usable console session; BringUpNewConsoleSession resets its ref
        /// argument to it before each lookup.
        /// </summary>
        protected const int INVALID_UI_SESSION_ID = -1;


        public LaunchRebootSetting()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // A -1 millisecond span equals Timeout.InfiniteTimeSpan, the only negative value
            // System.Threading.Timer accepts; the MinValue initializers above would throw
            // ArgumentOutOfRangeException if passed to it.
            m_DisablePeriodic = new System.TimeSpan(0, 0, 0, 0, -1);
            m_DisableDueDate = new System.TimeSpan(0, 0, 0, 0, -1);
            m_DueDateNow = new System.TimeSpan(0, 0, 0, 0, 0);

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Runs on the finalizer thread; Stop closes any open reboot-settings notification and
        /// disables both timers, then the reboot timer is closed and released.
        /// </summary>
        ~LaunchRebootSetting()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            this.Stop();
            if (m_pDelayRebootTimer != null)
            {
                m_pDelayRebootTimer.Close();
                m_pDelayRebootTimer = null;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Must run before any prompt is launched. When the reboot utilities fail to initialize,
        /// the error is returned and neither timer is created, so StartRebootTimer later returns
        /// false.
        /// </summary>
        public FenbeRex.ZendaNex.Error.Error Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error e = new Error();

            m_pRebootWindowsUtilities= new RebootWindowsUtilities();
            e = m_pRebootWindowsUtilities.Init();
            if (!e.Success)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to init reboot windows utilities"));
            }
            else
            {
                // Infinite due time and period: the timer exists but never fires until Change is
                // called on it or the field is replaced.
                m_pReLaunchPopUpTimer = new System.Threading.Timer(ReLaunchPopUpTimerCallback, null, m_DisableDueDate, m_DisablePeriodic);

                InitRebootTimer();
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return e;
        }

        /// <summary>
        /// Cancels any pending prompt and pending reboot; exceptions are logged, not thrown. The
        /// timers stay alive so a later StartRebootTimer can re-enable the reboot timer.
        /// </summary>
        public void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {

                // Closes every reboot-settings notification the session manager singleton is
                // showing, not just one launched by this instance.
                CSingleton<SessionsManager>.CreateInstance().CloseNotificationByType(eNotificationTypes.eRebootSettingsNotification);
                if (m_pReLaunchPopUpTimer != null)
                {
                    // Change with an infinite due time cancels a scheduled re-launch without
                    // disposing the timer.
                    m_pReLaunchPopUpTimer.Change(m_DisableDueDate, m_DisablePeriodic);
                }

                if (m_pDelayRebootTimer != null)
                {
                    // Disabling stops a scheduled reboot; StartRebootTimer sets Enabled again.
                    m_pDelayRebootTimer.Enabled = false;
                }

            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
         /// <summary>
         /// The Interval is left at the System.Timers.Timer default, but a new timer is not
         /// enabled, so nothing fires until StartRebootTimer sets a real interval and enables it.
         /// </summary>
         protected void InitRebootTimer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                m_pDelayRebootTimer = new System.Timers.Timer();
                m_pDelayRebootTimer.Elapsed += new System.Timers.ElapsedEventHandler(RebootWindowTimerCallBack);
                // With AutoReset off, Elapsed fires once per start, so each armed countdown
                // attempts one reboot.
                m_pDelayRebootTimer.AutoReset = false;
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Builds a fresh layout into the ref argument, replacing whatever object the caller
        /// passed. RemindMeLater yields the interactive reboot prompt and BroadCastMessage a notice
        /// before the reboot; any other value returns an error. Configuration read failures are
        /// logged and reset so they never fail the call; exceptions, such as a null
        /// a_pPatchRebootSetting, become the returned error.
        /// </summary>
        public Error InitRebootStringsFromServer(RebootFormLayout.RebootLayout a_eRebootLayout, setPatchRebootSetting a_pPatchRebootSetting, ref RebootFormLayout a_pRebootFormLayout)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error e = new Error();
            int iMsgCount = 0;
            string szMsgFromServer = String.Empty;
            try
            {

               
                a_pRebootFormLayout = new RebootFormLayout();

                a_pRebootFormLayout.RTL = a_pPatchRebootSetting.notificationRebootRightToLeft;
                a_pRebootFormLayout.RebootLayoutType = a_eRebootLayout;
                if (RebootFormLayout.RebootLayout.RemindMeLater == a_eRebootLayout)
                {
                    // The OK label comes from the server setting, but the default-values path
                    // below replaces it with "Ok".
                    a_pRebootFormLayout.CloseString = a_pPatchRebootSetting.notificationRebootOk;

                    // A failed title lookup is not fatal: the error is reset and the default title
                    // stays in MessageHeaderStr.
                    e = ReadRebootSettingConfigurationValues(a_pRebootFormLayout);
                    if (!e.Success)
                    {
                        Log4cplus.WARN_LogMessage("Failed to read reboot setting from the configuration values");
                        e.Reset();
                    }
                    // The server array is only indexed when it has at least as many entries as
                    // eNotificationRebootMessagesIndex has names; a shorter or null array switches
                    // to the built-in English strings.
                    iMsgCount = Enum.GetNames(typeof(RebootFormLayout.eNotificationRebootMessagesIndex)).Length;

                    if ((a_pPatchRebootSetting.notificationRebootMessages != null) && (a_pPatchRebootSetting.notificationRebootMessages.Length >= iMsgCount))
                    {
                        a_pRebootFormLayout.RebootNowString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.REBOOTNOW_STRING_IDX];
                        a_pRebootFormLayout.RemindInString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.REMINDIN_STRING_IDX];
                        a_pRebootFormLayout.RemindeMinutesString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.REMIND_ME_MINUTES_STRING_IDX];
                        a_pRebootFormLayout.RestartAtString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.RESTARTAT_STRING_IDX];
                        // With the option off the string is emptied even when the server array
                        // supplies one.
                        if(a_pPatchRebootSetting.includeDontBotherMeOption)
                        {
                            a_pRebootFormLayout.DontBotherString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.DONTBOTHER_STRING_IDX];
                        }
                        else
                        {
                            a_pRebootFormLayout.DontBotherString = string.Empty;
                        }
                        a_pRebootFormLayout.RemindeHourString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.REMIND_ME_HOUR_STRING_IDX];
                        a_pRebootFormLayout.RemindeHoursString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.REMIND_ME_HOURS_STRING_IDX];
                        a_pRebootFormLayout.MessageString = a_pPatchRebootSetting.notificationRebootMessages[(int)RebootFormLayout.eNotificationRebootMessagesIndex.REMIND_ME_MESSAGE_STRING_IDX];
                        
                    }
                    else
                    {
                        Log4cplus.Persistent_LogMessage(string.Format("Notification reboot messages array is not valid using default values"));
                        // The default builder allocates a new layout, so the RTL flag and the
                        // title just read are lost: RTL becomes false and MessageHeaderStr is left
                        // unset.
                        BuildRebootFormDefaultValues(a_pPatchRebootSetting, ref a_pRebootFormLayout);
                    }

                }
                else if (RebootFormLayout.RebootLayout.BroadCastMessage == a_eRebootLayout)
                {
                    a_pRebootFormLayout.CloseString = a_pPatchRebootSetting.notificationRebootOk;
                    a_pRebootFormLayout.MessageString = a_pPatchRebootSetting.notificationBeforeRebootMessage;
                    // The server text may hold %X or %x placeholders; ReadAdministratorMessage
                    // fills each one with notificationBeforeRebootMinutes and returns the built
                    // text through szMsgFromServer.
                    e = ReadAdministratorMessage(a_pPatchRebootSetting.notificationBeforeRebootMinutes, a_pRebootFormLayout.MessageString, ref szMsgFromServer);
                    if (!e.Success)
                    {
                        // On this path e keeps the failure and is returned, and MessageString
                        // still holds the raw server text.
                        Log4cplus.ERROR_LogMessage("Failed to Read Administrator Message, message notification will not launch");
                    }
                    else
                    {
                        e = ReadRebootNotificationConfigurationValues(a_pRebootFormLayout);
                        if (!e.Success)
                        {
                            Log4cplus.WARN_LogMessage("Failed to read reboot notification configuration values");
                            e.Reset();
                        }
                        // Replaces the raw server text with the text whose placeholders hold the
                        // minute count.
                        a_pRebootFormLayout.MessageString = szMsgFromServer;
                    }
                }
                else
                {
                    // Code 0 with a message naming the layout value; the partly filled layout is
                    // still left in the ref argument.
                    e.SetError(0, string.Format("Unknown RebootLayout value {0}", a_eRebootLayout));
                    Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
                }
                
                
            }
            catch (Exception ex)
            {
                e.SetError(ex);
                Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
            }

        
            Log4cplus.DEBUG_LogMessage("Leave");
            return e;
        }

        /// <summary>
        /// Sets the reboot-settings title on the given layout from the agent configuration
        /// singleton. A failed lookup is logged and reset, so only an exception makes the returned
        /// error fail; a null or empty value falls back to "Reboot Settings".
        /// </summary>
        protected Error ReadRebootSettingConfigurationValues(RebootFormLayout a_pRebootFormLayout)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error e = new Error();

            string szReboorSettingMsg = string.Empty;
            try
            {
                e = ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "PatchManagementHandler", REBOOT_SETTING_MESSAGE_HEADER, ref szReboorSettingMsg);
                if (!e.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to get last scan date in config file"));
                    e.Reset();
                }

                // Assigned even after a failed lookup; the variable starts empty, so an untouched
                // value falls through to the default below.
                a_pRebootFormLayout.MessageHeaderStr = szReboorSettingMsg;
                if ((a_pRebootFormLayout.MessageHeaderStr == null) || (a_pRebootFormLayout.MessageHeaderStr.Length == 0))
                {
                    Log4cplus.WARN_LogMessage(String.Format("No value for broadcast message"));
                    a_pRebootFormLayout.MessageHeaderStr = DEFAULT_REBOOT_SETTINGT_HEADER_IN_TITLE_TEXT;
                }
            }
            catch (Exception ex)
            {
                e.SetError(ex);
                Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
            }
           
            
        Log4cplus.DEBUG_LogMessage("Leave");
            return e;
        }

        /// <summary>
        /// Allocates a new layout with fixed English strings for the RemindMeLater form; from the
        /// server setting only includeDontBotherMeOption is read. MessageHeaderStr is not set here.
        /// </summary>
        protected void BuildRebootFormDefaultValues(setPatchRebootSetting  setPatchRebootSetting, ref RebootFormLayout a_pRebootFromLayout)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            a_pRebootFromLayout = new RebootFormLayout();
             
            a_pRebootFromLayout.RTL = false;
            a_pRebootFromLayout.RebootLayoutType = RebootFormLayout.RebootLayout.RemindMeLater;
            a_pRebootFromLayout.MessageString = "New software updates were automatically installed on your computer by your IT team.\r\nYour computer needs to be restarted to complete the operation";
            a_pRebootFromLayout.RebootNowString = "Restart now";
            a_pRebootFromLayout.RemindeMinutesString = "Minutes";
            a_pRebootFromLayout.RemindeHourString = "Hour";
            a_pRebootFromLayout.RemindeHoursString = "Hours";
            a_pRebootFromLayout.RemindInString = "Remind me in";
            a_pRebootFromLayout.RestartAtString = "Restart at";
            if (setPatchRebootSetting.includeDontBotherMeOption)
            {
                a_pRebootFromLayout.DontBotherString = "Don't bother me again";
            }
            else
            {
                a_pRebootFromLayout.DontBotherString = String.Empty;
            }
            a_pRebootFromLayout.CloseString = "Ok";
            Log4cplus.DEBUG_LogMessage("Leave");
            return;
        }

  


        /// <summary>
        /// Converts the %X/%x placeholders in the server message and fills every converted slot
        /// with the same minute value. For example, two conversions and a value of 15 give the
        /// array {"15","15"} passed to String.Format. On conversion failure the error is returned
        /// and a_szBuiltMsg stays empty.
        /// </summary>
        protected Error ReadAdministratorMessage(int iNotificationIntervalTime, string a_szMessageString, ref string a_szBuiltMsg)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error e = new Error();

            string szMsgFromServer = String.Empty;

            a_szBuiltMsg = String.Empty;
            int iConversionCount = 0;

            string[] aAnsiToNetOsPatterns = { "%X", "%x" };
            string tmpStr = null;
            string[] szIntervalTimeArray = null;
            try
            {

                tmpStr = a_szMessageString;
                // tmpStr is passed by ref, so the conversion may rewrite it; a_szMessageString
                // itself is not handed over.
                e = StringManipulation.ConvertMsgAnsiToNetStrings(ref tmpStr, ref szMsgFromServer, aAnsiToNetOsPatterns, ref iConversionCount);
                 if (!e.Success)
                 {
                     Log4cplus.ERROR_LogMessage(String.Format("Failed to build reboot message"));
                     szMsgFromServer = String.Format("Your computer will reboot in {0} minutes.Please save your work and close any open files and applications.", iNotificationIntervalTime);
                 }
                 else
                 {
                     // One argument per conversion. With zero conversions the array is empty, so
                     // any brace in the converted text is still read as format syntax, and an
                     // index at or above the count throws a FormatException that the catch below
                     // reports.
                     szIntervalTimeArray = new string[iConversionCount];
                     for (int i = 0; i < iConversionCount; i++)
                     {
                         szIntervalTimeArray[i] = iNotificationIntervalTime.ToString();
                     }
                 
                     a_szBuiltMsg = String.Format(szMsgFromServer, szIntervalTimeArray);
                 }
                 

                
            }
            catch (Exception ex)
            {
                e.SetError(ex);
                Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return e;
        }

        /// <summary>
        /// Same pattern as ReadRebootSettingConfigurationValues, with the notification key and the
        /// "Reboot Notification" default; only an exception makes the returned error fail.
        /// </summary>
        protected Error ReadRebootNotificationConfigurationValues(RebootFormLayout a_pRebootFormLayout)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error e = new Error();
             string szRebootNotificationMsg= String.Empty;
             try
             {
                 e = ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "PatchManagementHandler", REBOOT_NOTIFICATION_MESSAGE_HEADER, ref szRebootNotificationMsg);
                 if (!e.Success)
                 {
                     Log4cplus.ERROR_LogMessage(String.Format("Failed to get reboot notification message from config file"));
                     e.Reset();
                     
                 }

                 a_pRebootFormLayout.MessageHeaderStr = szRebootNotificationMsg;
                 if ((a_pRebootFormLayout.MessageHeaderStr == null) || (a_pRebootFormLayout.MessageHeaderStr.Length == 0))
                 {
                     Log4cplus.WARN_LogMessage(String.Format("No value for reboot notification message"));
                     a_pRebootFormLayout.MessageHeaderStr = DEFAULT_REBOOT_NOTIFICATION_HEADER_IN_TITLE_TEXT;
                 }
             }
             catch (Exception ex)
             {
                 e.SetError(ex);
                 Log4cplus.ERROR_LogMessage(e.BuildErrorReport());
             }

    Log4cplus.DEBUG_LogMessage("Leave");
            return e;
        }

        /// <summary>
        /// Runs on a thread-pool thread when a remind-me-later delay ends. It disarms its own
        /// timer, looks for an active console session and re-shows the same layout there. With no
        /// session the reminder is dropped and nothing is re-armed.
        /// </summary>
        protected void ReLaunchPopUpTimerCallback(object a_Obj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error e = new Error();
            RebootFormLayout l_RebootFormLayout = null;
            int iActiveSessionID = INVALID_UI_SESSION_ID;

            try
            {
                // The state is the layout passed when the REMIND_ME_LT case created this timer.
                l_RebootFormLayout = (RebootFormLayout)a_Obj;
                
                Log4cplus.INFO_LogMessage(String.Format("Info: Remind me message event has been accepted and raising event"));
                // Switches the timer to infinite due time and period so it does not fire again; a
                // false return disposes it and clears the field.
                if (!FenbeRex.ZendaNex.Heplers.TimerWarpper.TimerChangeSetting(m_pReLaunchPopUpTimer, m_DisableDueDate, m_DisablePeriodic))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Remind me later, Failed to change timer setting"));
                    m_pReLaunchPopUpTimer.Dispose();
                    m_pReLaunchPopUpTimer = null;
                }
                else if (false == BringUpNewConsoleSession(ref iActiveSessionID))
                {
                    Log4cplus.INFO_LogMessage(String.Format("Error: Failed to bring up new console session, thread is a aborted"));
                }
                else if (INVALID_UI_SESSION_ID == iActiveSessionID)
                {
                    Log4cplus.INFO_LogMessage(String.Format("Into:, No current console session is available, thread is a aborted"));
                }
                else
                {
                    e = LaunchNotification(iActiveSessionID, l_RebootFormLayout);
                    if (!e.Success)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Error:  Failed to relaunch Invoke Reboot Form, thread is a aborted"));
                    }
                }
                               

}
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }


        /// <summary>
        /// Despite the name, only queries the active session id through ReportSessionHelper.
        /// Returns true with a valid id, and false when the lookup fails, throws or reports
        /// INVALID_UI_SESSION_ID.
        /// </summary>
        protected bool BringUpNewConsoleSession(ref int a_iActiveSessionID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error e = new Error();
            bool result = true;
            a_iActiveSessionID = INVALID_UI_SESSION_ID ;
            try
            {
                e = ReportSessionHelper.GetActiveSessionID(ref a_iActiveSessionID);
                if (!e.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to get active session id"));
                    result = false;
                }
                else if (a_iActiveSessionID == INVALID_UI_SESSION_ID)
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: Patch Management,No Active session found in the machine , windows will not reboot"));
                    result = false;
                }

            }
     catch (Exception ex)
   {
       Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message));
       result = false;
   }

            Log4cplus.DEBUG_LogMessage("Leave");
         return result;
        }



        /// <summary>
        /// a_SpanTime is in minutes and may be fractional; for example 1.5 becomes a 90-second span
        /// and an Interval of 90000 ms. Returns false when InitRebootTimer has not created the
        /// timer or when setting the interval throws, as it does for zero or negative values.
        /// </summary>
        public bool StartRebootTimer(float a_SpanTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool result = true;
            TimeSpan d = TimeSpan.MinValue;

            try
            {
                if (m_pDelayRebootTimer == null)
                {
                    Log4cplus.ERROR_LogMessage("Error: the timer delay reboot was not initialized");
                    result = false;
                }
                else
                {
                    d = TimeSpan.FromMinutes(a_SpanTime);
                
                    // Setting Interval on a timer that is already running restarts its count, so a
                    // second call reschedules the reboot from now.
                    m_pDelayRebootTimer.Interval = d.TotalMilliseconds;
                    m_pDelayRebootTimer.Enabled = true;
                
                    m_pDelayRebootTimer.Start();
                }
                
            }
            catch ( Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message));
                result = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
         return result;
        }
        /// <summary>
        /// Shows one reboot-settings notification carrying the layout in the given session. Success
        /// and failure handlers of this instance are subscribed first, so the user's answer later
        /// reaches SuccessCallback. The returned error only reflects whether showing the
        /// notification worked.
        /// </summary>
        public Error LaunchNotification(int a_SessionID, RebootFormLayout a_pRebootFormLayout )
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            FenbeRex.ZendaNex.Error.Error result = new FenbeRex.ZendaNex.Error.Error();

            FenbeRex.ZendaNex.NotificationData.NotificationImp pRebootSettingNotification = null;
            FenbeRex.ZendaNex.NotificationData.RebootSettingNotificationData settingNotificationData = new FenbeRex.ZendaNex.NotificationData.RebootSettingNotificationData();
            AgentConfig l_AgentConfiguration = null;
            try
            {

                l_AgentConfiguration = CSingleton<AgentConfig>.CreateInstance();
                SessionsManager pSessionsManager = CSingleton<SessionsManager>.CreateInstance();
                pRebootSettingNotification = new FenbeRex.ZendaNex.NotificationData.NotificationImp();
                settingNotificationData = new FenbeRex.ZendaNex.NotificationData.RebootSettingNotificationData();
                settingNotificationData.RebootFormVaues = a_pRebootFormLayout;
                pRebootSettingNotification.RebootSettingNotification = settingNotificationData;
                

                
                pRebootSettingNotification.NotificationType = eNotificationTypes.eRebootSettingsNotification;
                pRebootSettingNotification.SuccessCallback += new FenbeRex.ZendaNex.NotificationData.OnFinish(this.SuccessCallback);
                pRebootSettingNotification.FailureCallBack += new FenbeRex.ZendaNex.NotificationData.OnFinish(this.FailureCallBack);
                // Whether toast (Action Center) notifications are used comes from the agent
                // configuration.
                pRebootSettingNotification.EnableToastNotifications = ConfigurationHelper.IsEnableActionCenterNotification(l_AgentConfiguration);

               
                result = pSessionsManager.ShowNotification(a_SessionID , pRebootSettingNotification);

                if (!result.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to show notification"));
                }
                    
            }
            catch (Exception ex)
            {
                result.SetError(ex);
                Log4cplus.ERROR_LogMessage(result.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return result;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the delay reboot timer fires. It disables the timer
        /// first, then asks RebootWindowsUtilities to reboot; a failed reboot is logged and not
        /// retried.
        /// </summary>
        protected void RebootWindowTimerCallBack(Object sender, System.Timers.ElapsedEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            
            try
            {
                Log4cplus.Persistent_LogMessage(String.Format("Info: Windows will Reboot Now!!!"));
                m_pDelayRebootTimer.Enabled = false;
                
                l_Error = m_pRebootWindowsUtilities.RebootMachine();
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to Reboot Windows"));
                }
            }
            catch (Exception ex)
            { 
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Handles a finished notification: the reply string is parsed into a selection and a
        /// number, which AnalysisRebootSettingResult then acts on. A notification that is not a
        /// NotificationImp throws InvalidCastException, which is logged. An empty reply parses as
        /// NO_VALUE, so it still reaches the analysis and clears OweReboot.
        /// </summary>
        protected void SuccessCallback(INotification a_INotification )
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            FenbeRex.ZendaNex.NotificationData.NotificationImp pRebootSettingNotification = null;
            RebootFormLayout.eEndUserSelection l_ClickedButton = RebootFormLayout.eEndUserSelection.NO_VALUE;
            float NotificationReturnValue = -1;

          
            try
            {
                pRebootSettingNotification = (FenbeRex.ZendaNex.NotificationData.NotificationImp)a_INotification;
                if (!ParserClientResponse(pRebootSettingNotification.RebootSettingNotification.ClientResponse, ref l_ClickedButton , ref NotificationReturnValue))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to parser client response"));
                }
                else if (!AnalysisRebootSettingResult(l_ClickedButton, NotificationReturnValue, pRebootSettingNotification.RebootSettingNotification.RebootFormVaues))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to analysis reboot setting result"));
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// Only logs the failure: no timer is armed and OweReboot is left unchanged.
        /// </summary>
        protected void FailureCallBack(INotification a_INotification)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: The reboot notification  {0},ends with failure, The machine will not reboot it self, so the installed patchs wiil aplly after the reboot", a_INotification.NotificationID));
            }
            catch ( Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// Expects "Name;Number", where Name is an eEndUserSelection member name; for example
        /// "REMIND_ME_LT;30" gives REMIND_ME_LT and 30. A null or empty reply returns true with
        /// NO_VALUE and -1. Every failing case returns false with the same NO_VALUE and -1, and
        /// fields after the second are ignored.
        /// </summary>
        protected bool ParserClientResponse(string a_ClientResponse, ref RebootFormLayout.eEndUserSelection a_eEndUserSelection, ref float a_RebootValue)
        {
        Log4cplus.DEBUG_LogMessage("Enter");
            bool result = true;
            String[] var_Result = null;
            try
            {
               
                result = String.IsNullOrEmpty(a_ClientResponse);
                if (result)
                    {
                        Log4cplus.WARN_LogMessage(String.Format("Warning: There is no response form the end user, cancel reboot"));
                        result = true;
                        a_eEndUserSelection = RebootFormLayout.eEndUserSelection.NO_VALUE;
                        a_RebootValue = -1;
                    }
                else
                {
                    result = true;
                    var_Result = a_ClientResponse.Split(';');
                    // A reply with no ';' splits into one element and counts as invalid.
                    if ((var_Result == null) || (var_Result.Length <= 1))
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: There is no response form the end user, cancel reboot"));
                        result = false;
                        a_eEndUserSelection = RebootFormLayout.eEndUserSelection.NO_VALUE;
                        a_RebootValue = -1;
                    }
                    else
                    {
                        // Enum.IsDefined with a string matches member names exactly and
                        // case-sensitively, so numeric text such as "2" is rejected here.
                        result  = Enum.IsDefined(typeof(RebootFormLayout.eEndUserSelection), var_Result[0]);
                        if (!result)
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Error: Unknown value for the Enum {0}", var_Result[0]));
                            result = false;
                            a_eEndUserSelection = RebootFormLayout.eEndUserSelection.NO_VALUE;
                            a_RebootValue = -1;
                        }
                        else
                        {
                            a_eEndUserSelection = (RebootFormLayout.eEndUserSelection)Enum.Parse(typeof(RebootFormLayout.eEndUserSelection), var_Result[0]);

                            // float.TryParse uses the current culture, so whether "1.5" or "1,5"
                            // parses depends on the machine's settings.
                            result =  float.TryParse(var_Result[1], out a_RebootValue);
                            if (!result)
                            {
                                Log4cplus.ERROR_LogMessage(String.Format("Error: The duration value is not number {0}", var_Result[1]));
                                a_eEndUserSelection = RebootFormLayout.eEndUserSelection.NO_VALUE;
                                a_RebootValue = -1;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                result = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return result;
        }


        /// <summary>
        /// Maps the user's choice to an action and records in OweReboot, under the singleton's
        /// RemediateSyncOperationsObject lock, whether a reboot is still owed. a_RebootValue is a
        /// minute count. A selection not listed in the switch changes nothing and returns true.
        /// </summary>
        protected bool AnalysisRebootSettingResult(RebootFormLayout.eEndUserSelection a_eEndUserSelection, float a_RebootValue, RebootFormLayout a_RebootFormLayout)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            System.TimeSpan l_Timer;
            bool result = true;
   
            // Used only to log the local time at which the reboot or reminder is due.
            System.DateTime l_CurrnetTime = System.DateTime.Now;
          
            PatchMgmtRebootSettingImp l_PatchMgmtRebootSettings = CSingleton<PatchMgmtRebootSettingImp>.CreateInstance();
                
                
            try
            {
                switch (a_eEndUserSelection)
                {
                    // Also reached for an empty reply; clears OweReboot and schedules nothing.
                    case RebootFormLayout.eEndUserSelection.NO_VALUE:
                        Log4cplus.INFO_LogMessage(String.Format("The Reboot Setting UI will not be launched \"Don't Bother me\" selection"));
                        lock (l_PatchMgmtRebootSettings.RemediateSyncOperationsObject)
                        {
                            l_PatchMgmtRebootSettings.OweReboot = false; 
                        }

                        break;
                    // Reboots at once and sets OweReboot to true whatever the reboot returns; only
                    // the return value reports a failure.
                    case RebootFormLayout.eEndUserSelection.RESTART_NOW:
                        Log4cplus.INFO_LogMessage(String.Format("Info: The Reboot Setting \"Restart now\" selection"));
                        l_Error = m_pRebootWindowsUtilities.RebootMachine();
                        if (!l_Error.Success)
                        {
                            result = false;
                            Log4cplus.ERROR_LogMessage(String.Format("Error: Patch Management, Failed to reboot window"));
                        }
                        lock (l_PatchMgmtRebootSettings.RemediateSyncOperationsObject)
                        {
                            l_PatchMgmtRebootSettings.OweReboot = true; 
                        }


                        break;
                    // Arms the one-shot reboot timer; for example, 30 makes it fire 30 minutes
                    // from now. OweReboot is set to true before arming, so it stays true even when
                    // StartRebootTimer fails.
                    case RebootFormLayout.eEndUserSelection.REMIND_ME_BY_AGENT:
                        Log4cplus.INFO_LogMessage(String.Format("Info: The Agent Is active the reboot timer now. Windows will reboot in {0} minutes at time {1}", System.TimeSpan.FromMinutes(a_RebootValue), l_CurrnetTime + System.TimeSpan.FromMinutes(a_RebootValue)));

                        lock (l_PatchMgmtRebootSettings.RemediateSyncOperationsObject)
                        {
                            l_PatchMgmtRebootSettings.OweReboot = true; 
                        }


                        result = StartRebootTimer(a_RebootValue);
                        if (!result)
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Error: failed to start reboot timer"));
                        }
                        else
                        {
                            lock (l_PatchMgmtRebootSettings.RemediateSyncOperationsObject)
                            {
                                l_PatchMgmtRebootSettings.OweReboot = true; 
                            }
                        }
               
                        break;
                    // Creates a new one-shot timer that passes the same layout to
                    // ReLaunchPopUpTimerCallback after a_RebootValue minutes; for example, 60
                    // re-shows the prompt in an hour. A negative value throws, which the catch
                    // turns into false. OweReboot is false while the reminder is pending.
                    case RebootFormLayout.eEndUserSelection.REMIND_ME_LT:
                        
                        Log4cplus.INFO_LogMessage(String.Format("Info: The Reboot Setting UI will relaunched in {0} minutes at time {1}", System.TimeSpan.FromMinutes(a_RebootValue), l_CurrnetTime + System.TimeSpan.FromMinutes(a_RebootValue)));
                        l_Timer = System.TimeSpan.FromMinutes(a_RebootValue);

                        m_pReLaunchPopUpTimer = new System.Threading.Timer(ReLaunchPopUpTimerCallback, a_RebootFormLayout, l_Timer, m_DisablePeriodic);
                         
                        lock (l_PatchMgmtRebootSettings.RemediateSyncOperationsObject)
                        { 
                            l_PatchMgmtRebootSettings.OweReboot = false; 
                        }
       
                        break;
                    // The number is only logged, as the minutes the notification stayed open;
                    // nothing is scheduled and OweReboot is set to true.
                    case RebootFormLayout.eEndUserSelection.USER_CLOSE_NOTIFICATION:
                        Log4cplus.INFO_LogMessage(String.Format("Info: The Reboot notification appeared for {0} minutes", System.TimeSpan.FromMinutes(a_RebootValue)));
                        lock (l_PatchMgmtRebootSettings.RemediateSyncOperationsObject)
                        {
                            l_PatchMgmtRebootSettings.OweReboot = true;
                        }

                        break;
                
                }
            }

                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                    result = false;
                }

            Log4cplus.DEBUG_LogMessage("Leave");
            return result;
        }

        
    }
}
