/*
 * Shows a broadcast message in one user session by launching a helper process there and talking to
 * it over a named pipe, all on a dedicated worker thread. Init reads the message fields from a
 * string dictionary, builds the pipe name and the command line, and must succeed before Start runs
 * Run on the thread. Run registers for popup-exit events, launches the process, sends the message
 * through LaunchPopupUtility, and then blocks in HandleCommunication. Notify and Stop steer that
 * wait by writing m_eSessionManagementCommands and then signalling the shared AutoResetEvent. The
 * worker reads the command once it wakes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.ZendaNex.AgentConfiguration;


namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.Broadcast
{
    /// <summary>
    /// Acts as an IObserver, so PopUpManager can reach it through Notify. Implements IDisposable so
    /// the pipe helper can be released.
    /// </summary>
    class OpenBroardCastThread: IObserver, IDisposable
    {
        #region Internal Structures
        #region Delegates definition
        /// <summary>
        /// Callback that receives a text line for the activity log; InvokeBroadcast calls it
        /// whenever a broadcast attempt ends with an error.
        /// </summary>
        public delegate void SendActivityLogDelegate(string a_Message);
        #endregion
        #endregion

        #region Constants
        /// <summary>
        /// Marker inside the message body; Init replaces each occurrence with two CRLF pairs, so
        /// "Hi TTTT Bye" becomes "Hi \r\n\r\n Bye".
        /// </summary>
        const string FENBEREX_NEW_LINE_VALUE = "TTTT";
        /// <summary>
        /// Property name looked up in the "PopUpLauncherHandler" section of the agent configuration
        /// to get the title header.
        /// </summary>
        const string BROADCAST_MESSAGE_PROPERTY = "BroadcastMessageHeader";
        /// <summary>
        /// Fallback header used when the configured header is null or empty.
        /// </summary>
        const string DEFAULT_BROADCAST_HEADER_IN_TITLE_TEXT = "Broadcast message";
        #endregion

        #region Fields
        /// <summary>
        /// Created in the constructor with Run as its entry point, but not started until Start is
        /// called.
        /// </summary>
        protected Thread m_oWorkingThread;
        /// <summary>
        /// The helper process launched in the session; set only after a successful launch, so it
        /// stays null if the launch failed or never happened.
        /// </summary>
        protected Process m_oSessionProcess;
        protected CreateProcessInSessionUtility m_oCreateProcessInSessionUtility;
        protected LaunchPopupUtility m_oLaunchPopupUtility;
        /// <summary>
        /// Starts unsignalled, so HandleCommunication blocks until Notify or Stop signals it. Being
        /// auto-reset, each Set releases one wait and then resets itself.
        /// </summary>
        protected AutoResetEvent m_oPopUpMgrEvent;
        protected bool m_bIsThreadOnLine = false;
        protected bool m_bRTL = false;

        protected string m_oBroadcastType    = string.Empty;
        protected string m_oBroadcastBody    = string.Empty;
        protected string m_buttonValue       = string.Empty;
        protected string m_BroadCastMsgHeader = string.Empty;

        /// <summary>
        /// Target session id parsed in Init; it is also used to build the pipe name.
        /// </summary>
        protected uint m_oSessionID;
        /// <summary>
        /// Pipe name derived from the session id, for example \\.\pipe\BroadcastPipe_3 for session
        /// 3.
        /// </summary>
        protected string m_szNamePipe;
        protected string m_szCommandLine;


        /// <summary>
        /// Command read by HandleCommunication after each wake-up. Writers must assign it before
        /// calling Set on the event, or the worker could act on the previous value.
        /// </summary>
        protected eSessionManagementCommands m_eSessionManagementCommands;
        private SendActivityLogDelegate m_pSendActivityLogDelegateCallback;
        #endregion

        #region Methods
        #region Public Methods
        /// <summary>
        /// Gets the shared CreateProcessInSessionUtility instance from CSingleton and prepares the
        /// thread and event. Any exception is only logged, so the fields can stay null and Init
        /// then reports the utility as missing.
        /// </summary>
        public OpenBroardCastThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szMessage = string.Empty;

            try
            { 
                m_oCreateProcessInSessionUtility = CSingleton<CreateProcessInSessionUtility>.CreateInstance();
                m_oWorkingThread = new Thread(Run);
                m_oPopUpMgrEvent = new AutoResetEvent(false);
            }
            catch (Exception e)
            {
                szMessage = string.Format("Error: Exception occurred, System Error {0}, System description: {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Finalizer that calls Dispose, so the pipe helper is released even if Dispose was never
        /// called explicitly; exceptions are logged, not rethrown.
        /// </summary>
        ~OpenBroardCastThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szMessage = string.Empty;

            try
            {
                this.Dispose();
            }
            catch (Exception e)
            {
                szMessage = string.Format("Error: Exception occurred, System Error {0}, System description: {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
            }
            Log4cplus.DEBUG_LogMessage("Leave");


        }


        /// <summary>
        /// Expects a_pData to be a Dictionary&lt;string,string&gt;. Initializes the process
        /// launcher, then copies the session id, broadcast type, body, text direction and button
        /// text into fields before building the pipe name and command line used by InvokeBroadcast.
        /// </summary>
        public eSAEnumerationsError Init(object a_pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eResult = eSAEnumerationsError.SAHW_NO_ERR;
            // A cast failure here happens before the try block and propagates to the caller
            // instead of being logged.
            Dictionary<string, string> oBroadCastServerValues = (Dictionary<string,string>) a_pData;
            
            string szValue       = null;
            string szSessionUtilCommandLine = null;
            bool bResult = true;

            string szMessage = string.Empty;
            string warningMessage = String.Empty;

            try
            {
                
                    if (m_oCreateProcessInSessionUtility == null)
                    {
                        eResult = eSAEnumerationsError.SAHW_ERR_INIT_CREATE_PROCESS_AS_USER_LIBRARY;
                        szMessage = string.Format("Error: The create process in session interface can not initialize Error={0}", eResult);
                        Log4cplus.ERROR_LogMessage(szMessage);
                    }
                    else
                    {
                        // A failed launcher Init nulls the field, so a later Init call reports the
                        // launcher as missing instead of retrying it.
                        bResult = m_oCreateProcessInSessionUtility.Init();
                        if (bResult != true)
                        {
                            eResult = eSAEnumerationsError.SAHW_ERR_INIT_CREATE_PROCESS_AS_USER_LIBRARY;
                            szMessage = string.Format("Error: Failed to init create process in session utility");
                            Log4cplus.ERROR_LogMessage(szMessage);
                            m_oCreateProcessInSessionUtility = null;
                        }
                        else
                        {
                            szValue = oBroadCastServerValues["SESSION_ID"];
                            // If SESSION_ID cannot be parsed, TryParse leaves m_oSessionID at 0.
                            uint.TryParse(szValue, out m_oSessionID);

                            // Keys are the enum member names as text, so
                            // eBroadCastServerKeys.Parameter1 looks up the key "Parameter1". A
                            // missing key throws KeyNotFoundException, which the catch below logs.
                            m_oBroadcastType = oBroadCastServerValues[System.Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.Parameter1)];
                            m_oBroadcastBody = oBroadCastServerValues[System.Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.MsgText)];
                            m_oBroadcastBody = m_oBroadcastBody.Replace(FENBEREX_NEW_LINE_VALUE, "\r\n\r\n");

                            szValue = oBroadCastServerValues[System.Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.TextDirection)];

                            // Comparison is case-insensitive, so "RTL" or "Rtl" enables
                            // right-to-left; any other value, including an empty one, means
                            // left-to-right.
                            if (szValue.ToLower() == "rtl")
                            {
                                m_bRTL = true;
                            }
                            else
                            {
                                m_bRTL = false;
                            }

                            m_buttonValue = oBroadCastServerValues[System.Enum.GetName(typeof(eBroadCastServerKeys), eBroadCastServerKeys.LeftButtonTxt)];

                            // A configuration read failure is only a warning, because
                            // ReadBroadcastConfigurationValues has already fallen back to the
                            // default header.
                            bResult = ReadBroadcastConfigurationValues();
                            if (!bResult)
                            {
                                warningMessage = string.Format("Warning: Failed to read broadcast configuration values");
                                Log4cplus.WARN_LogMessage(warningMessage);
                                bResult = true;
                            }

                            // The helper executable is expected in the same folder as the running
                            // assembly.
                            szSessionUtilCommandLine = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FenbeRexSessionUtilities.exe");


                            m_szNamePipe = string.Format(@"\\.\pipe\BroadcastPipe_{0}", m_oSessionID);

                            // Produces a quoted exe path, the word broadcast and the quoted pipe
                            // name, for example "C:\dir\FenbeRexSessionUtilities.exe" broadcast
                            // "\\.\pipe\BroadcastPipe_3" with a trailing space.
                            m_szCommandLine = string.Format("\"{0}\" broadcast \"{1}\" ", szSessionUtilCommandLine, m_szNamePipe);
                        }
                    }
            }
            catch (Exception e)
            {
                szMessage = string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return eResult;
        }

        /// <summary>
        /// Loads the broadcast title header from the shared AgentConfig into m_BroadCastMsgHeader
        /// through a ref argument. A missing or failed property is ignored, and a null or empty
        /// result is replaced with the default header.
        /// </summary>
        protected bool ReadBroadcastConfigurationValues()
        {
            bool bResult = true;
            string szMessage = string.Empty;
            string warningMessage = string.Empty;
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                AgentConfig oConfig = CSingleton<AgentConfig>.CreateInstance();
                ConfigurationHelper oConfigHelper = new ConfigurationHelper();

                // Only the Success flag of the returned result is used; the header value itself
                // arrives through the ref parameter.
                bResult = ConfigurationHelper.GetPropertiesValue(oConfig, "PopUpLauncherHandler", BROADCAST_MESSAGE_PROPERTY, ref m_BroadCastMsgHeader).Success;
                if (!bResult)
                {
                    szMessage = string.Format("Error: Patch management, Failed to get last scan date in config file");
                    Log4cplus.ERROR_LogMessage(szMessage);
                    //ignore
                    bResult = true;
                }

                if (m_BroadCastMsgHeader == null ||
                    m_BroadCastMsgHeader.Length == 0)
                {
                    warningMessage = string.Format("Warning: No value for broadcast message");
                    Log4cplus.WARN_LogMessage(warningMessage);
                    m_BroadCastMsgHeader = DEFAULT_BROADCAST_HEADER_IN_TITLE_TEXT;
                }
                
            }
            catch (Exception e)
            {
                szMessage = string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }

      
        /// <summary>
        /// Runs on the worker thread. Launches the helper in the target session, then initializes
        /// the pipe client, connects and sends the message. Each step runs only if the one before
        /// it succeeded, and the method blocks in HandleCommunication until the exchange ends.
        /// </summary>
        protected eSAEnumerationsError InvokeBroadcast( )
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eResult = eSAEnumerationsError.SAHW_NO_ERR;
            uint uProcessID = 0;
            string szMessage = string.Empty;
            
            try
            {
                
                    // Passed as-is as the third argument of CreateProcessInSession.
                    const int createProcessInNoneConsole = 1;
                    uProcessID = m_oCreateProcessInSessionUtility.CreateProcessInSession(m_oSessionID, m_szCommandLine, createProcessInNoneConsole);
                    // uint.MaxValue is the launcher's failure value; any other value is treated as
                    // a process id.
                    if (uProcessID == uint.MaxValue)
                    {
                        eResult = eSAEnumerationsError.SAHW_ERR_CREATE_CREATE_PROCESS_AS_USER_FAILED;
                        szMessage = string.Format("Error Crate Process In Session  {0} Failed: {1}", m_oSessionID, m_szCommandLine);
                        Log4cplus.ERROR_LogMessage(szMessage);
                    }
                    else
                    {
                        // The process id is cast from uint to int for GetProcessById. Keeping the
                        // Process object lets Stop and HandleCommunication check or wait for its
                        // exit.
                        m_oSessionProcess = Process.GetProcessById((int)uProcessID);

                        m_oLaunchPopupUtility = new LaunchPopupUtility();


                        // The RTL flag travels as text, so bool.ToString yields "True" or "False".
                        if (!m_oLaunchPopupUtility.Init(m_szNamePipe, m_oBroadcastType, m_oBroadcastBody, null, m_bRTL.ToString(),m_buttonValue, m_BroadCastMsgHeader))
                        {
                            eResult = eSAEnumerationsError.SAHW_ERR_IN_INIT_MESSAGE_PIPE_UTILITY;
                            szMessage = string.Format("Error failed Send message to  pipe {0}", m_szNamePipe);
                            Log4cplus.ERROR_LogMessage(szMessage);
                        }
                        else if (!m_oLaunchPopupUtility.ConnectToPipeServer())
                        {
                            eResult = eSAEnumerationsError.SAHW_ERR_IN_INIT_MESSAGE_PIPE_UTILITY;
                            szMessage = string.Format("Error failed to connect to pipe Server {0},System Error {1}", m_szNamePipe, Marshal.GetLastWin32Error());
                            Log4cplus.ERROR_LogMessage(szMessage);
                        }
                        else if (!m_oLaunchPopupUtility.BroadcastMessage())
                        {
                            eResult = eSAEnumerationsError.SAHW_ERR_IN_SEND_MESSAGE_THROUGH_PIPE;
                            szMessage = string.Format("Error failed to send  message through pipe {0},System Error {1}", m_szNamePipe, Marshal.GetLastWin32Error());
                            Log4cplus.ERROR_LogMessage(szMessage);
                        }
                        else
                        {
                            // The bool returned by HandleCommunication does not change eResult, so
                            // a failure there is only logged inside it.
                            HandleCommunication();
                        }
                    }
            }
            catch (Exception e )
            {
                eResult = eSAEnumerationsError.SAHW_ERR_IN_INIT_MESSAGE_PIPE_UTILITY;
                szMessage = string.Format("Exception Happened when try to send  message to  pipe {0}, System Error {1}, System Description:{2}", m_szNamePipe, Marshal.GetLastWin32Error(),e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
            }
            finally
            {
                // Any error code is reported through SendActivityLogCallback, so that callback
                // must be set before Start; the log text includes the last error message when
                // there is one.
                if (eResult != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    if (string.IsNullOrEmpty(szMessage) == false)
                    {
                        m_pSendActivityLogDelegateCallback( string.Format( "Encountered an unexpected error,  Description: {0}", szMessage ));
                    }
                    else
                    {
                        m_pSendActivityLogDelegateCallback( string.Format( "Encountered an unexpected error" ) );
                    }

                    
                }
                // The pipe helper is always released here and the field nulled, so a later Dispose
                // call finds nothing left to release.
                if (m_oLaunchPopupUtility != null)
                {
                    m_oLaunchPopupUtility.Dispose();
                    m_oLaunchPopupUtility = null;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return eResult;

        }

        /// <summary>
        /// Waits on the event in a loop and acts on m_eSessionManagementCommands each time it
        /// wakes. The loop ends when the helper process has been told to exit, or has confirmed it
        /// is exiting, and then waits for that process to exit. It also ends early if a handler
        /// fails.
        /// </summary>
        protected bool HandleCommunication()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            string szMessage = string.Empty;
            bool bExitRequired = true;
            bool bTerminateSessionUtilities = false;

            try
            {
                do
                {
                    // Blocks with no timeout; only Notify or Stop wakes this thread.
                    m_oPopUpMgrEvent.WaitOne();

                    // Reset on every pass so a value left over from an earlier command cannot
                    // trigger the final wait.
                    bTerminateSessionUtilities = false;
                    switch (m_eSessionManagementCommands)
                    {
                        // Raised through Notify. The helper is asked for its status, and the loop
                        // ends only if it answers ProcessExit.
                        case eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities:
                            bResult = HandleSessionUtilitiesExit(ref bTerminateSessionUtilities);
                            if (!bResult)
                            {
                                szMessage = string.Format("Error: Failed to handle session utilities exit");
                                Log4cplus.ERROR_LogMessage(szMessage);
                                bResult = false;
                                bExitRequired = false;
                            }
                            break;

                        // Raised by Stop. The exit command is sent, and the process is then
                        // awaited even if sending failed.
                        case eSessionManagementCommands.eSendExitCommmandToSessionUtilities:
                            bResult = HandleStopEvent();
                            if (!bResult)
                            {
                                szMessage = string.Format("Failed to handle stop event");
                                Log4cplus.ERROR_LogMessage(szMessage);
                                bResult = false;
                                bExitRequired = false;

                            }
                            bTerminateSessionUtilities = true;
                            break;

                        // Any other command value leaves bExitRequired true, so the loop goes back
                        // to waiting.
                        default:
                            break;

                    }

                    if (bTerminateSessionUtilities)
                    {
                        // Waits with no timeout, so this thread stays alive until the helper
                        // process ends. Stop's one-second Join covers the case where it does not
                        // end in time.
                        m_oSessionProcess.WaitForExit();
                        bExitRequired = false;
                        break;

                    }

                } while (bExitRequired);



            }
            catch (Exception e)
            {
                szMessage = string.Format("Error: Exception occurred, System Error {0}, System description: {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
                bResult = false;
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }


        /// <summary>
        /// Sends a "RequestStatus" message over the pipe and reads the reply status.
        /// a_SessionUtilitiesAsExit becomes true only when the reply is "ProcessExit" (compared
        /// case-insensitively). It is set false on send or receive failure or on "ProcessOnLine",
        /// and stays unchanged for any other reply.
        /// </summary>
        protected bool HandleSessionUtilitiesExit(ref bool a_SessionUtilitiesAsExit)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            string szMessage = string.Empty;

            string szExitMessage = string.Empty;

            try
            {
                // CurrentStatus serves both as the outgoing message status and as the field
                // ReceiveMessage fills with the reply, so it is read again after ReceiveMessage.
                m_oLaunchPopupUtility.CurrentStatus = "RequestStatus";
                bResult = m_oLaunchPopupUtility.BroadcastMessage();
                if (!bResult)
                {
                    szMessage = string.Format("Error: Failed to send broadcast message to the session utilities");
                    Log4cplus.ERROR_LogMessage(szMessage);
                    bResult = false;
                    a_SessionUtilitiesAsExit = false;
                }
                else
                {
                    bResult = m_oLaunchPopupUtility.ReceiveMessage();
                    if (!bResult)
                    {
                        szMessage = string.Format("Error: Failed to send receive message from  the session utilities");
                        Log4cplus.ERROR_LogMessage(szMessage);
                        bResult = false;
                        a_SessionUtilitiesAsExit = false;
                    }
                    else if (m_oLaunchPopupUtility.CurrentStatus.ToLower() == "ProcessOnLine".ToLower())
                    {
                        a_SessionUtilitiesAsExit = false;
                    }
                    else if (m_oLaunchPopupUtility.CurrentStatus.ToLower() == "ProcessExit".ToLower())
                    {
                        szExitMessage = string.Format("Info: The session utilities need to be exit");
                        Log4cplus.INFO_LogMessage(szExitMessage);
                        a_SessionUtilitiesAsExit = true;
                    }
                }

            }
            catch (Exception e)
            {
                szMessage = string.Format("Error: Exception occurred, System Error {0}, System description: {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
                bResult = false;
            }



            Log4cplus.DEBUG_LogMessage("Leave");

            return bResult;
        }


        /// <summary>
        /// Tells the helper process to close by sending a message whose status is "ProcessExit";
        /// returns false if that send fails or throws.
        /// </summary>
        protected bool HandleStopEvent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            string szMessage = string.Empty;

            try
            {

                m_oLaunchPopupUtility.CurrentStatus = "ProcessExit";
                bResult = m_oLaunchPopupUtility.BroadcastMessage();
                if (!bResult)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to broadcast message to the session utilities");
                    bResult = false;
                }

            }
            catch (Exception e)
            {
                szMessage = string.Format("Error: Exception occurred, System Error {0}, System description: {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
                bResult = false;
            }


            Log4cplus.DEBUG_LogMessage("Leave");

            return bResult;
        }

        #region unused helper functions
        /// <summary>
        /// Reads the inner text of the first node matching a_Xpath into a_Value. A missing node or
        /// empty text returns false and leaves a_Value unchanged.
        /// </summary>
        protected bool ReadBroadCastParams(XmlDocument a_oInputDocument, string a_Xpath, ref string a_Value)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bResult = true;
            string szMessage = string.Empty;
            XmlNode oNode = null;

            try
            {
                //Get the Required xpath string
                oNode = a_oInputDocument.SelectSingleNode(a_Xpath);
                if (oNode == null || oNode.InnerText == null || oNode.InnerText.Length == 0)
                {
                    bResult = false;
                    szMessage = string.Format("Error: Xpath not found in the input buffer: {0}", a_Xpath);
                    Log4cplus.ERROR_LogMessage(szMessage);
                }
                else
                {
                    a_Value = oNode.InnerText;
                }

            }
            catch (Exception e)
            {

                szMessage = string.Format("Error: Exception occurred, System Error {0}, System description: {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
                bResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bResult;
        }
        #endregion

        /// <summary>
        /// Thread entry point. It registers for SAHW_POP_UP_EXIT_EVENT before the broadcast so
        /// Notify can reach the waiting loop, and deregisters once InvokeBroadcast returns.
        /// </summary>
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szMessage = string.Empty;
            eSAEnumerationsError eRetVal = eSAEnumerationsError.SAHW_NO_ERR;
            PopUpManager pPopupLuancherMgr = null;

            try
            {
                pPopupLuancherMgr = CSingleton<PopUpManager>.CreateInstance();
                pPopupLuancherMgr.Register(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);
     

                eRetVal = InvokeBroadcast();
                if (eRetVal != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    szMessage = string.Format("Error: Failed to invoke broadcast");
                    Log4cplus.ERROR_LogMessage(szMessage);
                }

                // Skipped if InvokeBroadcast throws past its own handler; Stop also deregisters
                // when it has to abort the thread.
                pPopupLuancherMgr.DeRegister(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);
               
            }
            catch (Exception e)
            {
                szMessage = string.Format("Error: Exception occurred, System Error {0}, System description: {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
            }

            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// Starts the worker thread; calling it a second time makes Thread.Start throw, and that
        /// exception is only logged.
        /// </summary>
        public void Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szMessage = string.Empty;

            try
            {
                m_oWorkingThread.Start();
            
            }
            catch (Exception e)
            {
                szMessage = string.Format("Error: Exception occurred, System Error {0}, System description: {1}", Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szMessage);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }



        /// <summary>
        /// Shuts down the broadcast. If the helper process is still running, the worker is told to
        /// send the exit command, and Stop then waits up to one second for the thread. If the
        /// thread is still running after that, the process is killed, the observer is deregistered
        /// and the thread is aborted.
        /// </summary>
        public void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szMessage = string.Empty;
            bool bStopSucceeded = true;

            try
            {
                PopUpManager pPopUpMgr = CSingleton<PopUpManager>.CreateInstance();
                // When no process was launched or it has already exited, no command is sent and
                // only the join and cleanup run.
                if (m_oSessionProcess != null && m_oSessionProcess.HasExited == false)
                {
                    m_eSessionManagementCommands = eSessionManagementCommands.eSendExitCommmandToSessionUtilities;
                    m_oPopUpMgrEvent.Set();
                }
                // Join(1000) waits at most 1000 ms, that is one second, and returns false if the
                // thread is still running.
                bStopSucceeded = m_oWorkingThread.Join(1000);
                if (bStopSucceeded == false)
                {
                    if (m_oSessionProcess.HasExited == false)
                    {
                        szMessage = string.Format("Error: The process not responds to the exit command,Kill the process");
                        Log4cplus.ERROR_LogMessage(szMessage);
                        m_oSessionProcess.Kill();
                    }

                    pPopUpMgr.DeRegister(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);
                    // Aborting leaves Run's own DeRegister unreached, which is why the
                    // deregistration happens just before this line.
                    m_oWorkingThread.Abort();

                }
            }
            catch (Exception e)
            {
                // m_oSessionProcess may be null here, so the id is logged only when it exists.
                Process oSessionProcess = m_oSessionProcess;
                string stageName = String.Format("Exception: Occurred errCode  Error Code {0} with try to kill process id {1},Sytem Description {2}", Marshal.GetLastWin32Error(), oSessionProcess != null ? oSessionProcess.Id.ToString() : "none", e.Message);
                Log4cplus.ERROR_LogMessage(stageName);
            }

            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// True only while the worker thread has been started and has not yet finished; false
        /// before Start.
        /// </summary>
        public bool IsLive 
        {
            get
            {
                if (m_oWorkingThread != null && m_oWorkingThread.IsAlive == true)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns 0 until Init has parsed a session id.
        /// </summary>
        public uint SessionID
        {
            get {return m_oSessionID;}
        }

        /// <summary>
        /// Must be assigned before Start, because InvokeBroadcast calls it on error without
        /// checking for null.
        /// </summary>
        public SendActivityLogDelegate SendActivityLogCallback
        {
            get { return m_pSendActivityLogDelegateCallback; }
            set { m_pSendActivityLogDelegateCallback = value; }
        }
        #endregion

        #region IDisposable functions
        /// <summary>
        /// Releases the pipe helper if it is still held; the thread and the helper process are not
        /// touched here.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            if (m_oLaunchPopupUtility != null)
            {
                m_oLaunchPopupUtility.Dispose();
            }
            Log4cplus.DEBUG_LogMessage("Leave");

        }
        #endregion

        #region IObserver functions
        /// <summary>
        /// Ignores its arguments; any notification is treated as an exit request coming from the
        /// session utilities. The command is written before Set so the woken worker reads the new
        /// value.
        /// </summary>
        public void Notify(long DeviceId, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_eSessionManagementCommands = eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities;
            m_oPopUpMgrEvent.Set();
            Log4cplus.DEBUG_LogMessage("Leave");
        }      
        #endregion

        #endregion
    }
}
