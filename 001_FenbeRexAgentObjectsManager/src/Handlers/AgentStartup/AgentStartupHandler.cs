/*
 * Reports once, through an activity log entry, how the agent was installed or upgraded. Init reads
 * the startup property, the send interval, the versions and the RDS name from configuration, then
 * creates a disabled timer. Start enables the timer; its first Elapsed event disables it again and
 * runs Execute, which builds a message from the startup property and tries to queue it, retrying
 * every SleepBetweenSending milliseconds until it is queued or stopped. CallBackFromServer gets
 * the post result: a failure re-enables the timer for another round, and a success stores "true"
 * in UpdateMessageToServerSuccessfullySent so later rounds send nothing. Stop signals the stop
 * event and disposes the timer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex;
using Error = FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.Handlers;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using System.Diagnostics;
using System.ServiceProcess;

namespace FenbeRex.AgentObjectsManager.Handlers.AgentStartup
{
    /// <summary>
    /// Call order is Init, then Start, then Stop. Start enables nothing when Init did not create
    /// the timer, and Init can run again after Stop because Stop clears m_bIsInstall.
    /// </summary>
    class AgentStartupHandler : Handler
    {     
        /// <summary>
        /// Holds an eAgentStartupProperty member name that BuildAndSendInstallSourceToServer
        /// parses. Init sets it to the read value, to NONE when the value is empty, or to the
        /// literal "AgentStartupProperty" when the read fails.
        /// </summary>
        private string m_ReturnValueAgentStartupProperty = string.Empty;
        /// <summary>
        /// Compared only against the lowercase string "true"; any other value, including "True",
        /// lets Execute send again.
        /// </summary>
        private string m_ReturnValueUpdateMessageToServerSuccessfullySent = string.Empty;
        private string m_ReturnValueSleepSending = string.Empty;
        private string m_ReturnValueOldAgentVersion = string.Empty;
        private string m_ReturnValueMsiUninstallGuidProperty = string.Empty;
        private string m_MessageForAgentStartupProperty = string.Empty;
        private string m_CurrentAgentVersion = string.Empty;
        private string m_returnValueAgentStartupPropertyDescription = string.Empty;

        private bool m_bIsInstall;
        private AgentConfig m_AgentConfig;
        /// <summary>
        /// Static, so every AgentStartupHandler instance shares it. Start sets it, and Stop or a
        /// signalled stop event clears it. It ends the retry loop and, when false, stops
        /// CallBackFromServer from re-enabling the timer.
        /// </summary>
        private static bool m_isThreadRunning;
        /// <summary>
        /// Milliseconds, used both as the timer interval and as the wait between failed send
        /// attempts.
        /// </summary>
        private int m_returnValueSleepSendingInt;
        /// <summary>
        /// Created in Init only together with the timer; Stop sets it to cut a retry wait short.
        /// Because it is auto-reset, a Set with no waiter stays signalled until the next WaitOne
        /// consumes it.
        /// </summary>
        private AutoResetEvent m_StopEvent;
        /// <summary>
        /// Serialises Start, timer callbacks and the re-enabling of the timer in
        /// CallBackFromServer; Execute runs while this lock is held.
        /// </summary>
        private object l_lock = new object();
        /// <summary>
        /// Taken only by Stop, so Stop does not wait for a running Execute to finish.
        /// </summary>
        private object l_objectLockForTimer = new object();
        /// <summary>
        /// Copy of the code Init last returned, whatever the outcome.
        /// </summary>
        protected eSAEnumerationsError m_eInitLastError;
        protected System.Timers.Timer m_Timer;     
        protected bool m_ConfirmProp = true;
        protected bool m_SendResult;
        private string m_RdsName;

        public AgentStartupHandler()
        {
        }

        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
            Error.Error l_Error = new Error.Error();

            eSAEnumerationsError leRc = eSAEnumerationsError.SAHW_NO_ERR;

            m_AgentConfig = CSingleton<AgentConfig>.CreateInstance();
            try
            {
                // A second Init without a Stop in between returns SAHW_ERR_ALREADY_INITIALIZED and
                // leaves the existing timer and settings in place.
                if( m_bIsInstall ) 
                {
                    leRc = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                    Log4cplus.WARN_LogMessage(string.Format("The Handler {0} is already_initialized", "AgentStartupHandler"));
                    
                }
                else 
                {
                    Log4cplus.Persistent_LogMessage(string.Format("Start to init {0}", "AgentStartupHandler"));

                    if (!ConfigurationHelper.GetPropertiesValue(m_AgentConfig,"AgentStartupHandler", "AgentStartupProperty",ref m_ReturnValueAgentStartupProperty).Success)
                    {
                        m_ReturnValueAgentStartupProperty = "AgentStartupProperty";
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to read Properties value {0} form the handler {1}, Set default value: {2}", "AgentStartupProperty", "AgentStartupHandler", m_ReturnValueAgentStartupProperty));
                    }
                    else
                    {
                        if (m_ReturnValueAgentStartupProperty.Equals(string.Empty))
                        {
                            // NONE has no case in BuildAndSendInstallSourceToServer, so a manual
                            // install produces an empty message.
                            m_ReturnValueAgentStartupProperty = eAgentStartupProperty.NONE.ToString();
                            Log4cplus.ERROR_LogMessage(string.Format("The property value {0} from hendlar {1} is Empty It means the Agent install manually", "AgentStartupProperty", "AgentStartupHandler"));

                        }
                        
                        // The sleep interval is required. If it cannot be read or parsed, Init
                        // reports an error, the timer is never created and m_bIsInstall stays
                        // false. The other reads fall back to defaults.
                        if (!ConfigurationHelper.GetPropertiesValue(m_AgentConfig, "AgentStartupHandler", "UpdateMessageToServerSuccessfullySent", ref m_ReturnValueUpdateMessageToServerSuccessfullySent).Success)
                        {
                            // A failed read stores a value other than "true", so the message will
                            // still be sent.
                            m_ReturnValueUpdateMessageToServerSuccessfullySent = "UpdateMessageToServerSuccessfullySent";
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to read Properties value {0} form the handler {1}, Set default value: {2}", "AgentStartupProperty", "AgentStartupHandler", m_ReturnValueUpdateMessageToServerSuccessfullySent));
                        }
  
                        if (!ConfigurationHelper.GetPropertiesValue(m_AgentConfig, "AgentStartupHandler", "SleepBetweenSending", ref m_ReturnValueSleepSending).Success)
                        {
                            m_ReturnValueSleepSending = "SleepBetweenSending";
                            leRc = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to read Properties value {0} form the handler {1}, Set default value: {2}", "AgentStartupProperty", "AgentStartupHandler", m_ReturnValueSleepSending));
                        }
                        else if (!int.TryParse(m_ReturnValueSleepSending , out m_returnValueSleepSendingInt ))
                        {
                            m_ReturnValueSleepSending = "SleepBetweenSending";
                            leRc = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to parse value {0} form the handler {1}, Set default value: {2}", "SleepBetweenSending", "AgentStartupHandler", m_ReturnValueSleepSending));
                        }
                        else
                        {
                            if (!ConfigurationHelper.GetPropertiesValue(m_AgentConfig, "AgentStartupHandler", "OldAgentVersion", ref m_ReturnValueOldAgentVersion).Success)
                            {
                                m_ReturnValueOldAgentVersion = "OldAgentVersion";
                                Log4cplus.ERROR_LogMessage(string.Format("Failed to read Properties value {0} form the handler {1}, Set default value: {2}", "OldAgentVersion", "AgentStartupHandler", m_ReturnValueOldAgentVersion));
                            }
                            // Read from the AgentUpgradeHandler section. A failed read is only
                            // logged, and INSTALL_FROM_MSI then builds its message only if the
                            // field is non-empty.
                            if (!ConfigurationHelper.GetPropertiesValue(m_AgentConfig, "AgentUpgradeHandler", "MsiUninstallGUID", ref m_ReturnValueMsiUninstallGuidProperty).Success)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Failed to read Properties value {0} form the handler {1}", "MsiUninstallGUID", "AgentUpgradeHandler"));
                            }

                            if (!ConfigurationHelper.GetPropertiesValue(m_AgentConfig, "AgentStartupHandler", "AgentStartupPropertyDescription", ref m_returnValueAgentStartupPropertyDescription ).Success)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Failed to read Properties value {0} form the handler {1}, Set default value: {2}", "AgentStartupPropertyDescription", "AgentStartupHandler", m_returnValueAgentStartupPropertyDescription));
                            }

                            // The RDS name and the current version are read once here and reused
                            // in every message built later.
                            m_RdsName = ConfigurationHelper.GetRdsName( m_AgentConfig );

                            m_CurrentAgentVersion = ManagedToolLib.GetAgentVersion();

                            if (leRc != eSAEnumerationsError.SAHW_NO_ERR)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error happened in AgentStartupHandler : {0}", System.Enum.GetName(typeof(eSAEnumerationsError), leRc)));
                            }
                            else
                            {
                                // Created disabled, so nothing runs until Start enables it.
                                m_Timer = new System.Timers.Timer();
                                m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
                                m_Timer.Enabled = false;
                                // System.Timers.Timer rejects an interval of zero or less with
                                // ArgumentException. A SleepBetweenSending of 0 therefore lands in
                                // the catch below, Init returns SAHW_ERR_INTERNAL and m_bIsInstall
                                // stays false.
                                m_Timer.Interval = m_returnValueSleepSendingInt ;
                                m_StopEvent = new AutoResetEvent(false);
                                // Set last, so IsInstalled and Start report success only when
                                // every step above has completed.
                                m_bIsInstall = true;
                            }

                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as one from the interval setter, is turned into
                // SAHW_ERR_INTERNAL.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                leRc = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
            
            m_eInitLastError = leRc;
            return leRc;
        }

        public override eSAEnumerationsError IsInstalled()
        {
            // Reports not installed before a successful Init, and again after Stop.
            if( false == m_bIsInstall ) return eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            
            return eSAEnumerationsError.SAHW_NO_ERR;

        }
        
        // plugin start. enable the timer
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage( "Enter" );
         
            lock (l_lock)
            {
                // Set even when Init failed; the return value below is what tells the caller
                // whether Start worked.
                m_isThreadRunning = true;

                if (m_Timer !=null )
                {
                    // Because l_lock is held here, enabling waits until any running Execute has
                    // returned.
                    m_Timer.Enabled = true;
                }
                else
                {
                    Log4cplus.Persistent_LogMessage(string.Format("In start function m_Timer is null"));
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            // Returns false when Init did not complete, even though m_isThreadRunning has already
            // been set.
            return m_bIsInstall;
        }

        // plugin stop.
        // 1) signal the stop event
        // 2) dispose the timer
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            lock (l_objectLockForTimer)
            {
                Log4cplus.Persistent_LogMessage("START: stop Agent startup handler");
                try
                {

                    m_bIsInstall = false;
                    m_isThreadRunning = false;
                    // Wakes a WaitOne in SendInstallSourceToServer, so the retry loop ends without
                    // waiting out the interval.
                    m_StopEvent.Set();
                    if (m_Timer != null)
                    {
                        m_Timer.Dispose();
                        // With the field null, a later Start only logs instead of enabling a
                        // timer.
                        m_Timer = null;
                    }
                    Log4cplus.Persistent_LogMessage("END: stop Agent startup handler");

                }
                catch (Exception e)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));


                }
                finally
                {
                    // Cleared again even if disposal threw, so IsInstalled reports not installed
                    // after any Stop.
                    m_bIsInstall = false;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        
        // execute the commands
        private void Execute()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Error = new Error.Error();

            // Skips sending once a post has been confirmed, either during this run or in an
            // earlier run whose stored value Init read back.
            if (!m_ReturnValueUpdateMessageToServerSuccessfullySent.Equals(bool.TrueString.ToLower()))
            {
                if( m_ReturnValueAgentStartupProperty != string.Empty)
                {
                    SendInstallSourceToServer();
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        protected void SendInstallSourceToServer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // The loop ends on the first successful queueing (break) or on a stop signal. A failed
            // send waits the configured number of milliseconds and then retries.
            TimeSpan sendingDurTimeSpanTryEvery = TimeSpan.MinValue;

            // the post-queue callback interface
            PostFinalizeOperationDelegate callBack = new PostFinalizeOperationDelegate( CallBackFromServer );
            
            // Attempt to send it to the server
            do
            {
                // The built message text is kept in a local, so the startup property stays an
                // enum name for later calls to BuildAndSendInstallSourceToServer.
                string l_Message = BuildAndSendInstallSourceToServer();
                
                // True only means the log was handed off for posting; the actual post result
                // arrives later in CallBackFromServer.
                if( AgentActionsHelper.SendActivityLog(this,"Deployment", l_Message, callBack) )
                {
                    //the activity log is sent no need for try again...
                    Log4cplus.INFO_LogMessage("The Activity Log was sent wait for response");
                    break;
                }
                    
                Log4cplus.ERROR_LogMessage(String.Format( "Failed to send Activity Log to the server the message is: {0}", l_Message ));

                // Example: a SleepBetweenSending of 30000 gives a 30-second wait before the
                // message is rebuilt and queued again.
                sendingDurTimeSpanTryEvery = TimeSpan.FromMilliseconds( m_returnValueSleepSendingInt );

                // Returns true when Stop set the event during the wait, or set it earlier with no
                // waiter; the loop then ends after this pass.
                if ( m_StopEvent.WaitOne( sendingDurTimeSpanTryEvery ))
                {
                    Log4cplus.INFO_LogMessage( "Stop event occurred" );
                    m_isThreadRunning = false;   
                }
            } while (m_isThreadRunning);

            Log4cplus.DEBUG_LogMessage("Leave");
        }
        
        private string BuildAndSendInstallSourceToServer()
        {
            // Reset first, so a parse failure or an unmatched case returns an empty string rather
            // than the previous message.
            m_MessageForAgentStartupProperty = string.Empty;
            try
            {
                // Enum.Parse is case-sensitive here and throws for a name that is not a member;
                // the catch below then leaves the message empty.
                eAgentStartupProperty eAgentStartupPropertyTemp = (eAgentStartupProperty)System.Enum.Parse(typeof(eAgentStartupProperty), m_ReturnValueAgentStartupProperty);

                switch (eAgentStartupPropertyTemp)
                {
                    case eAgentStartupProperty.INSTALL_FROM_MSI:
                        // Without an uninstall GUID this case produces an empty message.
                        if (!string.IsNullOrEmpty(m_ReturnValueMsiUninstallGuidProperty))
                        {
                            m_MessageForAgentStartupProperty = string.Format("Agent version {0} was deployed using an MSI package", m_CurrentAgentVersion);
                        }
                        break;
                    case eAgentStartupProperty.INSTALL_FROM_NETWORK_DISCOVERY:
                        m_MessageForAgentStartupProperty =  string.Format("Agent version {0} was deployed from RDS '{1}'", m_CurrentAgentVersion, m_RdsName );
                        break;
                    case eAgentStartupProperty.UPDATE_FROM_MSI:
                        m_MessageForAgentStartupProperty = string.Format( "Agent upgraded from {0} to {1} using an MSI package", m_ReturnValueOldAgentVersion, m_CurrentAgentVersion );
                        break;

                    case eAgentStartupProperty.UPDATE_FROM_NETWORK_DISCOVERY:
                        m_MessageForAgentStartupProperty = string.Format( "Agent upgraded from {0} to {1} by RDS '{2}'", m_ReturnValueOldAgentVersion, m_CurrentAgentVersion , m_RdsName );
                        break;
                        
                    case eAgentStartupProperty.UPDATE_AGENT_REGULAR:
                        m_MessageForAgentStartupProperty = string.Format("Agent upgraded from {0} to {1} by scheduled agent upgrade task", m_ReturnValueOldAgentVersion, m_CurrentAgentVersion);
                        break;
                    
                    case eAgentStartupProperty.UPDATE_FAILURE:
                        // The current version fills the first slot and the old version the second.
                        m_MessageForAgentStartupProperty = string.Format("Failed to upgrade agent from {0} to {1} - Rollback performed. Check the agent logs for more information", m_CurrentAgentVersion, m_ReturnValueOldAgentVersion);
                        break;

                    case eAgentStartupProperty.TextWithMessage:
                        // The text comes straight from AgentStartupPropertyDescription, which may
                        // be empty if its read failed.
                        m_MessageForAgentStartupProperty = m_returnValueAgentStartupPropertyDescription;
                        break;

                    // Handles NONE and any other member without its own case; the message stays
                    // empty.
                    default:
                        Log4cplus.ERROR_LogMessage(String.Format("Unknown value for property {0}, value = '{1}'", "AgentStartupHandler", eAgentStartupPropertyTemp.ToString()));
                        break;
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to convert property value {0} from hendlar {1}, the exception {2}", "AgentStartupProperty", "AgentStartupHandler", e.Message));
            }
            
            // The caller sends this value even when it is empty.
            return m_MessageForAgentStartupProperty;
        }

        void OnTimedEvent(Object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread. The lock makes a second elapsed event
            // wait until Execute, including its retry loop, has returned.
            lock (l_lock)
            {
                //waiting to the first event no need to do it every time the timer start
                m_Timer.Enabled = false;

                Execute();
            }
        }

        // the post callback interface
        public Boolean CallBackFromServer
        (
            Object ReturnedRefData /* a reference to the packet that was sent */,
            Boolean bWasPostSuccess /* was the post itself successful or not */,
            Object a_Sender
        )
        {
            Error.Error l_Error = new Error.Error();
            // Only a failed post while running re-arms the timer. After the interval, OnTimedEvent
            // runs Execute again, which still sees the flag unset and resends.
            if( false == bWasPostSuccess && m_isThreadRunning)
            {      
                try
                {
                    
                    lock (l_lock)
                    {
                        //Try to send again when the timer elapses
                        m_Timer.Enabled = true;
                    }
   
                }
                catch (Exception e)
                {
                    l_Error.SetError(e);
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    
                }
            }

            if (bWasPostSuccess)
            {
                // The flag is updated in memory first, so Execute skips sending even if writing to
                // the configuration file fails. The file copy is what Init reads on the next
                // start.
                m_ReturnValueUpdateMessageToServerSuccessfullySent = bool.TrueString.ToLower();
                l_Error = ConfigurationHelper.SetPropertiesValues(m_AgentConfig, AgentConfig.GetFilePath(), "AgentStartupHandler", "UpdateMessageToServerSuccessfullySent", m_ReturnValueUpdateMessageToServerSuccessfullySent);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Can't change field {0} to {1}", "UpdateMessageToServerSuccessfullySent", m_ReturnValueUpdateMessageToServerSuccessfullySent));

                }
            }
            // Passes the post result back unchanged.
            return bWasPostSuccess;
        }

        //handle the requested action or data retrieval
        public override eSAEnumerationsError InvokeAction
        (
            eSAHWEventID iOpcode, /* the action or data ID to handle */
            object pData, /* specific data */
            ref object pResultData /* if not NULL, filled with the return result. Specific type dependent on iOpcode */
        )
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // No opcode is handled: every call returns SAHW_NO_ERR and leaves pResultData as it
            // was passed.
            eSAEnumerationsError leRc = eSAEnumerationsError.SAHW_NO_ERR;
                       
            Log4cplus.DEBUG_LogMessage("Leave");
            return leRc;
        }
        
    }
}
