/*
 * Runs one chat request in a user's desktop session on its own worker thread. Init reads the
 * session id and chat URL from a string dictionary, takes the inviting admin name out of the URL,
 * formats the prompt and builds a command line that starts FenbeRexSessionUtilities.exe with a
 * named pipe made for this request. Start runs Run on the worker thread. Run registers with the
 * PopUpManager, and InvokeChat then starts the helper process in the session, sends the popup
 * content over the pipe and waits in HandleCommunication on an AutoResetEvent. Notify and Stop
 * each write m_eSessionManagementCommands and then set that event to wake the loop. Init must
 * succeed and SendActivityLogDelegateCallback must be set before Start is called.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.ZendaNex.UnmanagedInterface;


namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.Chat
{
    /// <summary>
    /// Each instance handles a single chat request. As an IObserver it receives calls to Notify
    /// from the PopUpManager once Run has registered it for the pop-up exit event.
    /// </summary>
    internal class OpenChatThread : IObserver,IDisposable
    {
        public delegate void SendActivityLogDelegate(string a_Message);

        /// <summary>
        /// Query-string key whose value is taken as the inviting user name. It is matched with a
        /// plain case-sensitive IndexOf, so the first occurrence anywhere in the URL wins.
        /// </summary>
        protected const string ADMIN_KEY = "admin=";

        protected Thread m_oWorkingThread;
        /// <summary>
        /// Auto-reset: each Set releases a single WaitOne and then resets. Two Sets made before the
        /// loop waits again count as one wake-up.
        /// </summary>
        protected AutoResetEvent m_oChatMgrEvent;
        protected Boolean m_bIsRuning;
        /// <summary>
        /// Set in InvokeChat only after the helper process has started. Until then it is null,
        /// which is why Stop checks for null before reading HasExited.
        /// </summary>
        private Process m_oSessionProcess;
        protected CreateProcessInSessionUtility m_oCreateProcessInSessionUtility;
        protected string m_Chatmessage = String.Empty;
        
        protected string m_CommandLine;
        /// <summary>
        /// Parsed in Init. It chooses the session the helper is started in and is also part of the
        /// pipe name.
        /// </summary>
        protected uint m_SessionID;
        /// <summary>
        /// Built anew on each Init with a random suffix, so two chats in the same session get
        /// different pipe names.
        /// </summary>
        protected string m_szNamePipe = String.Empty;
        protected string m_ChatControlDeny = String.Empty;
        protected string m_ChatControlAccept = String.Empty;
        protected string m_ChatMessageHeader = String.Empty;

        protected Boolean m_bRTL;
        protected string m_ChatURL = String.Empty;
        
        /// <summary>
        /// Holds the ClientResponse captured when the helper reports ProcessExit.
        /// </summary>
        protected string m_ClientReplay = String.Empty;

        protected LaunchPopupUtility m_oLaunchPopupUtility;
        /// <summary>
        /// Single command slot. Notify or Stop writes it just before setting the event, and
        /// HandleCommunication reads it after waking. A second write made before the loop reads the
        /// slot replaces the first.
        /// </summary>
        protected eSessionManagementCommands m_eSessionManagementCommands;
        protected SendActivityLogDelegate m_SendActivityLogDelegateCallback;

        /// <summary>
        /// Creates the worker thread without starting it, the wake-up event and the shared
        /// process-creation utility. Exceptions are logged and not rethrown, so the fields can stay
        /// null if construction fails.
        /// </summary>
        public OpenChatThread()
        {

            Log4cplus.DEBUG_LogMessage("Enter");
            
            string szErrMsg = String.Empty;
            
            try
            {
                this.m_oWorkingThread = new Thread(this.Run);
                this.m_oChatMgrEvent = new AutoResetEvent(false);
                m_oCreateProcessInSessionUtility = CSingleton<CreateProcessInSessionUtility>.CreateInstance();
            }
            catch (Exception e)
            {
                szErrMsg = String.Format("Error: Exception occurred, System Error {0}, System description: {1}",
                    Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szErrMsg);
            }

            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// The finalizer calls Dispose, which releases the popup utility if it is still held.
        /// </summary>
        ~OpenChatThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            string szErrMsg = String.Empty;

            try
            {
                Dispose();
            }
            catch (Exception e)
            {
                szErrMsg = String.Format("Error: Exception occurred, System Error {0}, System description: {1}",
                    Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szErrMsg);
            }

            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// Returns SAHW_NO_ERR on success. The cast of a_inputArgs to
        /// Dictionary&lt;string,string&gt; happens outside the try, so an argument of the wrong
        /// type throws to the caller. A missing dictionary key or a bad format string is caught
        /// instead and returns SAHW_ERR_INTERNAL.
        /// </summary>
        public eSAEnumerationsError Init(object a_inputArgs,
            string a_Chatmessage,
            string a_ChatControlDeny,
            string a_ChatControlAccept,
            Boolean a_bRTL,
            string a_szChatMessageHeader)
        {
            
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eRetErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            Boolean bRetVal = true;
            string szErrMsg = String.Empty;
            string szSessionID = null;
            string szChatExePath = null;
            string szInvitingUserName = null;
            Dictionary<string,string> dict = (Dictionary<string,string>)a_inputArgs;
            // Supplies only the random suffix of the pipe name.
            System.Random rand = new System.Random();
            try
            {

                bRetVal = m_oCreateProcessInSessionUtility.Init();
                if (bRetVal == false)
                {
                    eRetErrorCode = eSAEnumerationsError.SAHW_ERR_INIT_CREATE_PROCESS_AS_USER_LIBRARY;
                    szErrMsg = String.Format("Error: Failed to create process in session utility");
                    Log4cplus.ERROR_LogMessage(szErrMsg);
                    // Nulling the utility means a later Start fails inside InvokeChat rather than
                    // starting a process.
                    m_oCreateProcessInSessionUtility = null;
                }
                else
                {
                    szSessionID = dict["SESSION_ID"];

                    // "3" parses to 3. An empty string, a negative number or a value above
                    // UInt32.MaxValue fails here and nulls the utility just as an init failure
                    // does.
                    bRetVal = UInt32.TryParse(szSessionID, out m_SessionID);
                    if (bRetVal == false)
                    {
                        eRetErrorCode = eSAEnumerationsError.SAHW_ERR_INIT_CREATE_PROCESS_AS_USER_LIBRARY;
                        szErrMsg = String.Format("Error: Failed to convert the SessionID to number {0}",szSessionID);
                        Log4cplus.ERROR_LogMessage(szErrMsg);
                        m_oCreateProcessInSessionUtility = null;
                    }
                    else
                    {
                        // The key is the enum member's name, "ChatURL", looked up through
                        // Enum.GetName.
                        m_ChatURL = dict[Enum.GetName(typeof(eChatServerKeys), eChatServerKeys.ChatURL)];

                        //Extract admin from url
                        ExtractAdminFromTheURL(m_ChatURL, ref szInvitingUserName);

                        // a_Chatmessage is a format string whose {0} receives the admin name. For
                        // example "{0} wants to chat" with admin=agent1 in the URL gives "agent1
                        // wants to chat". If the key is absent, {0} becomes empty.
                        m_Chatmessage = string.Format(a_Chatmessage, szInvitingUserName);

                        //Build the chat command line
                        szChatExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                            "FenbeRexSessionUtilities.exe");

                        // The random suffix keeps pipe names distinct even for repeated chats in
                        // one session.
                        m_szNamePipe = String.Format("\\\\.\\pipe\\Chat_{0}_{1}",
                            m_SessionID, rand.Next());

                        // The exe path and the pipe name are both quoted, so spaces in the install
                        // folder do not split the arguments. The result looks like
                        // "C:\dir\FenbeRexSessionUtilities.exe" chat "\\.\pipe\Chat_3_12345".
                        m_CommandLine = String.Format("\"{0}\" chat \"{1}\"", szChatExePath,
                            m_szNamePipe);

                        m_bRTL = a_bRTL;
                        m_ChatControlAccept = a_ChatControlAccept;
                        m_ChatControlDeny = a_ChatControlDeny;
                        m_ChatMessageHeader = a_szChatMessageHeader;
                    }
                }
            }
            catch (Exception e)
            {
                szErrMsg = String.Format("Error: Exception occurred, System Error {0}, System description: {1}",
                    Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szErrMsg);
                eRetErrorCode = eSAEnumerationsError.SAHW_ERR_INTERNAL;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eRetErrorCode;
        }

        /// <summary>
        /// Entry point of the worker thread. Registration comes before InvokeChat so that Notify
        /// can reach this object while HandleCommunication waits, and deregistration follows once
        /// the chat has ended.
        /// </summary>
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            string szErrMsg = String.Empty;
            eSAEnumerationsError errCode = eSAEnumerationsError.SAHW_NO_ERR;
            PopUpManager oPopupMgr = null;
            
            try
            {
                
                oPopupMgr = CSingleton<PopUpManager>.CreateInstance();
                oPopupMgr.Register(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);
                
                errCode = InvokeChat();

                if (errCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    szErrMsg = String.Format("Error: Failed to invoke chat");
                    Log4cplus.ERROR_LogMessage(szErrMsg);
                }

                oPopupMgr.DeRegister(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);
            
            }
            catch (Exception e)
            {
                szErrMsg = String.Format("Error: Exception occurred, System Error {0}, System description: {1}",
                    Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szErrMsg);
                
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Carries out the chat in order: it starts the helper in the session, opens the popup
        /// utility on the pipe, connects, sends the popup content, then blocks in
        /// HandleCommunication. Each step runs only if the one before it succeeded, and the first
        /// failure decides the returned error code.
        /// </summary>
        protected eSAEnumerationsError InvokeChat()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Boolean bRetVal = true;
            string szErrMsg = String.Empty;
            eSAEnumerationsError errCode = eSAEnumerationsError.SAHW_NO_ERR;
            uint processId = 0;

            try
            {
                // Called without a null check. If the callback is not set, the exception is caught
                // below and the method returns SAHW_ERR_IN_INIT_MESSAGE_PIPE_UTILITY.
                m_SendActivityLogDelegateCallback(String.Format("The Chat request was sent to the agent"));
                processId = m_oCreateProcessInSessionUtility.
                            CreateProcessInSession(m_SessionID, m_CommandLine, CreateProcessInSessionUtility.eCreateProcessInSessionMode.SEND_TASK_MANAGER_TOKEN);
                
                // UInt32.MaxValue is the value CreateProcessInSession returns when it fails.
                if (processId == UInt32.MaxValue)
                {
                    errCode = eSAEnumerationsError.SAHW_ERR_CREATE_CREATE_PROCESS_AS_USER_FAILED;
                    szErrMsg = String.Format("Error: Failed to crate process in session  {0}, command line: {1}",
                                                    m_SessionID, m_CommandLine);
                    Log4cplus.ERROR_LogMessage(szErrMsg);
                }
                else
                {
                    // The Process object is kept so that HandleCommunication can wait for exit and
                    // Stop can check HasExited or kill the process.
                    m_oSessionProcess = System.Diagnostics.Process.
                                            GetProcessById((int)processId);

                    m_oLaunchPopupUtility = new LaunchPopupUtility();

                    // Hands every piece of popup content to the utility, along with the pipe name
                    // passed to the helper on its command line.
                    if (m_oLaunchPopupUtility.Init(m_szNamePipe, m_Chatmessage, m_ChatURL, m_bRTL,  m_ChatControlDeny, m_ChatControlAccept, m_ChatMessageHeader) == false)
                    {
                        errCode = eSAEnumerationsError.SAHW_ERR_IN_INIT_MESSAGE_PIPE_UTILITY;
                        string szInitErrMsg = String.Format("Error: Failed to send message to  pipe {0}",
                            m_szNamePipe);
                        Log4cplus.ERROR_LogMessage(szInitErrMsg);
                    }
                    else
                    {
                        bRetVal = m_oLaunchPopupUtility.ConnectToPipeServer();
                        if (bRetVal == false)
                        {
                            errCode = eSAEnumerationsError.SAHW_ERR_IN_INIT_MESSAGE_PIPE_UTILITY;
                            szErrMsg = String.Format("Error: Failed to connect to pipe Server {0},System Error {1}",
                                m_szNamePipe,Marshal.GetLastWin32Error());
                            Log4cplus.ERROR_LogMessage(szErrMsg);
                        }
                        else if (m_oLaunchPopupUtility.BroadcastMessage() == false)
                        {
                            errCode = eSAEnumerationsError.SAHW_ERR_IN_SEND_MESSAGE_THROUGH_PIPE;
                            szErrMsg = String.Format("Error: Failed to send  message through pipe {0},System Error {1}",
                                m_szNamePipe, Marshal.GetLastWin32Error());
                            Log4cplus.ERROR_LogMessage(szErrMsg);
                        }
                        else
                        {
                            // Blocks until the helper exits or a handler fails.
                            bRetVal = HandleCommunication();
                            if (bRetVal == false)
                            {
                                errCode = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                                szErrMsg = String.Format("Error: Failed to Handle Communication");
                                Log4cplus.ERROR_LogMessage(szErrMsg);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                errCode = eSAEnumerationsError.SAHW_ERR_IN_INIT_MESSAGE_PIPE_UTILITY;
                szErrMsg = String.Format("Error: Exception occurred, System Error {0}, System description: {1}",
                    Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szErrMsg);
            }
            finally
            {
                // bRetVal changes only through ConnectToPipeServer and HandleCommunication, so
                // only those failures produce an activity-log message here.
                try
                {
                    //Check if no connection
                    if (bRetVal == false)
                    {
                        if (!String.IsNullOrEmpty(szErrMsg))
                        {
                            m_SendActivityLogDelegateCallback(String.Format("Encountered an unexpected error,  Description: {0}", szErrMsg));
                        }
                        else
                        {
                            m_SendActivityLogDelegateCallback(String.Format("Encountered an unexpected error"));
                        }
                    }
                    // The popup utility is released on every path, so a later Dispose finds it
                    // null.
                    if (m_oLaunchPopupUtility != null)
                    {
                        m_oLaunchPopupUtility.Dispose();
                        m_oLaunchPopupUtility = null;
                    }
                }
                catch (Exception e)
                {
                    szErrMsg = String.Format("Error: Exception occurred, System Error {0}, System description: {1}",
                    Marshal.GetLastWin32Error(), e.Message);
                    Log4cplus.ERROR_LogMessage(szErrMsg);
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return errCode;

        }

        /// <summary>
        /// Loops until the helper is known to have exited or a handler fails, sleeping on the event
        /// between commands. Returns false on any handler failure or exception.
        /// </summary>
        protected Boolean HandleCommunication()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Boolean bRetVal = true;
            string szErrMsg = String.Empty;
            Boolean bworking = true;
            Boolean bSessionUtiAsExit = false;

            try
            {
                do
                {
                    //Wait for a notification
                    m_oChatMgrEvent.WaitOne();

                    //Wait that the session utilities exit or send stop request.
                    bSessionUtiAsExit = false;

                    
                    // Any other command value leaves bSessionUtiAsExit false, and the loop waits
                    // again.
                    switch (m_eSessionManagementCommands)
                    {
                        case eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities:
                            //Ask the session utilities for their status
                            bRetVal = HandleSessionUtilitiesExit(ref bSessionUtiAsExit);
                            // A failed status query ends the loop without waiting for the process.
                            if(bRetVal == false)
                            {
                                szErrMsg = String.Format("Error: Failed to handle session utilities exit");
                                Log4cplus.ERROR_LogMessage(szErrMsg);
                                bRetVal = false;
                                bworking = false;
                            }
                            break;

                        case eSessionManagementCommands.eSendExitCommmandToSessionUtilities:
                            //Send signal telling that the process need to exit
                            bRetVal = HandleStopEvent();
                            if (bRetVal == false)
                            {
                                szErrMsg = String.Format("Error: Failed to handle session utilities stop");
                                Log4cplus.ERROR_LogMessage(szErrMsg);
                                bRetVal = false;
                                bworking = false;
                            }
                            // The exit flag is set even when the stop message failed, so the loop
                            // still waits on the process below.
                            bSessionUtiAsExit = true;
                            break;
                    }


                    //Check if the process as exited
                    if (bSessionUtiAsExit == true)
                    {
                        // WaitForExit has no timeout. If the helper never exits, Stop's one-second
                        // Join times out, and Stop kills the process and aborts the thread.
                        m_oSessionProcess.WaitForExit();
                        bworking = false;
                        // This break leaves the do loop directly.
                        break;
                    }

                }while(bworking);
            }
            catch (Exception e)
            {
                szErrMsg = String.Format("Error: Exception occurred, System Error {0}, System description: {1}",
                    Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szErrMsg);
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Sends "RequestStatus" over the pipe and reads the reply. The status is compared
        /// case-insensitively. "ProcessOnLine" leaves the flag false, and "ProcessExit" sets it and
        /// saves the client's response. Any other reply leaves the flag as the caller set it, which
        /// is false.
        /// </summary>
        protected Boolean HandleSessionUtilitiesExit(ref Boolean a_SessionUtilitiesAsExit)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Boolean bRetVal = true;
            string szErrMsg = String.Empty;

            try
            {

                // CurrentStatus carries both the outgoing request and, after ReceiveMessage, the
                // helper's reply.
                m_oLaunchPopupUtility.CurrentStatus = "RequestStatus";
                bRetVal = m_oLaunchPopupUtility.BroadcastMessage();
                if (bRetVal == false)
                {
                    szErrMsg = String.Format("Error: Failed to send broadcast message to the session utilities");
                    Log4cplus.ERROR_LogMessage(szErrMsg);
                    bRetVal = false;
                    a_SessionUtilitiesAsExit = false; //Dont know the status of the session utility.
                }
                else
                {
                    bRetVal = m_oLaunchPopupUtility.ReceiveMessage();
                    if (bRetVal == false)
                    {
                        szErrMsg = String.Format("Error: Failed to receive  message from  the session utilities");
                        Log4cplus.ERROR_LogMessage(szErrMsg);
                        bRetVal = false;
                        a_SessionUtilitiesAsExit = false; //Dont know the status of the session utility.
                    }
                    else if (m_oLaunchPopupUtility.CurrentStatus.ToLower() == "ProcessOnLine".ToLower())
                    {
                        a_SessionUtilitiesAsExit = false;
                    }
                    else if (m_oLaunchPopupUtility.CurrentStatus.ToLower() == "ProcessExit".ToLower())
                    {
                        Log4cplus.INFO_LogMessage("Info: The session utilities need to be Exit");

                        // Captured before the caller waits for the process to exit.
                        m_ClientReplay = m_oLaunchPopupUtility.ClientResponse;
                        a_SessionUtilitiesAsExit = true;
                    }
                }

            }
            catch (Exception e)
            {
                szErrMsg = String.Format("Error: Exception occurred, System Error {0}, System description: {1}",
                    Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szErrMsg);
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Sends "ProcessExit" to tell the helper to close. It waits for no reply, because
        /// HandleCommunication then waits on the process itself.
        /// </summary>
        protected Boolean HandleStopEvent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Boolean bRetVal = true;
            string szErrMsg = String.Empty;

            try
            {

                m_oLaunchPopupUtility.CurrentStatus = "ProcessExit";
                bRetVal = m_oLaunchPopupUtility.BroadcastMessage();
                if (bRetVal == false)
                {
                    szErrMsg = String.Format("Error: Failed to send broadcast message to the session utilities");
                    Log4cplus.ERROR_LogMessage(szErrMsg);
                    bRetVal = false;
                }
            }
            catch (Exception e)
            {
                szErrMsg = String.Format("Error: Exception occurred, System Error {0}, System description: {1}",
                    Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szErrMsg);
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Returns the text between "admin=" and the next '&amp;', or to the end of the URL if
        /// there is none. For example "x?admin=agent1&amp;lang=en" gives "agent1". If the key is
        /// absent the result is empty. The value is not URL-decoded.
        /// </summary>
        protected void ExtractAdminFromTheURL(string a_szChatURL, ref string a_szInvitingUserName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            int iIndex = 0;

            iIndex = a_szChatURL.IndexOf(ADMIN_KEY);
            if (iIndex == -1)
            {
                Log4cplus.ERROR_LogMessage("Error can not find the admin values in the chat url");
                a_szInvitingUserName = string.Empty;
            }
            else
            {
                iIndex += ADMIN_KEY.Length;
                a_szInvitingUserName = a_szChatURL.Substring(iIndex);

                iIndex = a_szInvitingUserName.IndexOf('&');
                if (iIndex != -1)
                {
                    a_szInvitingUserName = a_szInvitingUserName.Substring(0, iIndex);
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// A thread can be started only once, so a second Start throws ThreadStateException. Init
        /// should have succeeded before this call.
        /// </summary>
        public void Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            this.m_oWorkingThread.Start();
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Sends the exit command only while the helper is still running, then gives the worker
        /// 1000 ms to finish. If the worker is still running after that, Stop kills a live helper,
        /// deregisters from the PopUpManager on the worker's behalf and aborts the worker thread.
        /// </summary>
        public void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {

                // Fetched up front so that the forced path below can deregister this observer.
                PopUpManager oPopupMgr = CSingleton<PopUpManager>.CreateInstance();

                if ((this.m_oSessionProcess != null) && (this.m_oSessionProcess.HasExited == false))
                {
                    this.m_eSessionManagementCommands = eSessionManagementCommands.eSendExitCommmandToSessionUtilities;
                    m_oChatMgrEvent.Set();
                }

                //give 1 sec for worker thread to finish and then kill it.
                if ((this.m_oWorkingThread.Join(1000) == false))
                {
                    //Give another chance for the session util to exit before we exit.
                    if ((this.m_oSessionProcess != null) && (this.m_oSessionProcess.HasExited == false))
                    {
                        Log4cplus.ERROR_LogMessage("Error The process not responds to the exit command,Kill the process");
                        this.m_oSessionProcess.Kill();
                    }
                    oPopupMgr.DeRegister(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);
                    this.m_oWorkingThread.Abort();
                }



            }
            catch (Exception e)
            {
                string szErr = String.Format("Exception: Occurred errCode {0}, System Description {1}",
                   Marshal.GetLastWin32Error(), e.Message);
                Log4cplus.ERROR_LogMessage(szErr);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// True only while the worker thread is running. It is false before Start and after Run
        /// returns.
        /// </summary>
        public Boolean IsLive
        {
           get
            {
                if ((this.m_oWorkingThread != null) && (this.m_oWorkingThread.IsAlive)) { return true; }
                return false;
            }
        }

        /// <summary>
        /// InvokeChat calls this without a null check, so it must be set before Start.
        /// </summary>
        public SendActivityLogDelegate SendActivityLogDelegateCallback
        {
            get { return m_SendActivityLogDelegateCallback; }
            set { m_SendActivityLogDelegateCallback = value; }
        }

        /// <summary>
        /// Zero until Init parses the session id.
        /// </summary>
        public uint SessionID
        {
            get { return m_SessionID; }
        }


        /// <summary>
        /// Releases only the popup utility. It neither stops the worker thread nor ends the helper
        /// process.
        /// </summary>
        public void Dispose()
        {
            if (m_oLaunchPopupUtility != null)
            {
                m_oLaunchPopupUtility.Dispose();
                m_oLaunchPopupUtility = null;
            }

        }
        /// <summary>
        /// All arguments are ignored. Every call is treated as the helper asking to exit, and it
        /// wakes HandleCommunication to query the helper's status.
        /// </summary>
        public void Notify(Int64 DeviceId, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_eSessionManagementCommands = eSessionManagementCommands.eReceivedExitCommmandFromSessionUtilities;
            m_oChatMgrEvent.Set();
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
