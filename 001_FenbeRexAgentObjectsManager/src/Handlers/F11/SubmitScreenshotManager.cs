/*
 * Drives screenshot submission for one user session. CreateProcessToCaptureUserDesktop launches a
 * capture utility in the session, waits for it to exit, and loads the JPEG it wrote into that
 * session's HotKeyEventNotificationData.ImageBuffer. InvokeSubmitScreenshot then posts the image
 * at once if a server session ID is already stored, or first asks the base handler for one, with
 * ProcessingSessionIDResponseCallBack continuing once the response comes back.
 * HandlePostImageToTheServer posts the image when the agent is enabled and opens the browser
 * directly when it is disabled; after a successful post, ProcessingPostResponseCallBack opens the
 * browser. All steps share per-session data through the HotKeyEventManager indexer, failure paths
 * call UnRegistrationTask, and OpenWebBrowser unregisters in its finally block whatever the
 * outcome; Init must run before any other member.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.AgentObjectsManager.UserInterfaceManager;
using FenbeRex.ZendaNex.SystemCallFactory;

namespace FenbeRex.AgentObjectsManager.Handlers.F11
{
    /// <summary>
    /// Holds only the collaborators handed to Init; the constructor sets none of them, so every
    /// other member depends on Init having run first.
    /// </summary>
    class SubmitScreenshotManager
    {
        /// <summary>
        /// Per-session store indexed by session ID; each step reads the session's notification data
        /// from it, and failed steps remove the session with UnRegistrationTask.
        /// </summary>
        protected HotKeyEventManager m_HotKeyEventManager;
        /// <summary>
        /// Receives the Notify calls that carry both the server-session-ID request and the image
        /// post.
        /// </summary>
        protected Handler m_BaseHandler;
        /// <summary>
        /// Folder where the capture utility writes FenbeRexImage_{session}.jpg and from which the
        /// file is read back.
        /// </summary>
        protected string m_szCaptureDesktopFolderPath;
        /// <summary>
        /// Launches the helper executables inside a user session; it returns uint.MaxValue when the
        /// launch fails, which both callers check.
        /// </summary>
        protected CreateProcessInSessionUtility m_oCreateProcessInSessionInterface;
        /// <summary>
        /// Base URL that the browser opens, with the server session ID and ignoreSSO appended in
        /// OpenWebBrowser.
        /// </summary>
        protected string m_szSubmitURL;

        /// <summary>
        /// Constructor
        /// </summary>
        public SubmitScreenshotManager()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// Init method for submit screen shot manager
        /// </summary>
        /// <param name="a_HotKeyEventManager">HotKey Event manager</param>
        /// <param name="a_oCreateProcessInSessionInterface">interface for creating process in session</param>
        /// <param name="a_szSubmitURL">URL for upload captured desktop image</param>
        /// <param name="a_szCaptureDesktopFolderPath">Path to temporal folder to save captured desktop image</param>
        /// <param name="a_BaseHandler">Handler Base parent</param>
        public void Init(HotKeyEventManager a_HotKeyEventManager, CreateProcessInSessionUtility a_oCreateProcessInSessionInterface,
            string a_szSubmitURL, string a_szCaptureDesktopFolderPath, Handler a_BaseHandler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_HotKeyEventManager = a_HotKeyEventManager;
            m_BaseHandler = a_BaseHandler;
            m_oCreateProcessInSessionInterface = a_oCreateProcessInSessionInterface;
            m_szSubmitURL = a_szSubmitURL;
            m_szCaptureDesktopFolderPath = a_szCaptureDesktopFolderPath;
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// Invoke delegate that will process submit desktop screen shot
        /// </summary>
        /// <param name="a_TargetSessionID">session  id</param>
        public void InvokeSubmitScreenshot(uint a_TargetSessionID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error objError = new Error();
            PostFinalizeOperationDelegate PostFinalizeOperationDelegate = null;
            HotKeyEventNotificationData objHotKeyEventNotificationData = null;

            try
            {
                // close the capture desktop image bubble notification
                CSingleton<SessionsManager>.CreateInstance().CloseNotificationByType(eNotificationTypes.eShowLoadingNotification);
                // The indexer needs a task already registered for this session; a lookup failure
                // throws into the catch below, which unregisters using the argument.
                objHotKeyEventNotificationData = m_HotKeyEventManager[a_TargetSessionID];

                // check if the server sent new server session id
                if (false == String.IsNullOrEmpty(objHotKeyEventNotificationData.ServerSessionID))
                {
                    objError = HandlePostImageToTheServer(objHotKeyEventNotificationData.SessionID);
                    if (!objError.Success)
                    {
                        // SetError replaces whatever error HandlePostImageToTheServer returned
                        // with a generic code-0 message before it is logged.
                        objError.SetError((long)0, "Failed to handle post image to the server");
                        Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                        m_HotKeyEventManager.UnRegistrationTask(objHotKeyEventNotificationData.SessionID);
                    }
                }
                else
                {
                    // The callback continues the flow once the server answers the session-ID
                    // request.
                    PostFinalizeOperationDelegate = ProcessingSessionIDResponseCallBack;
                    objError = GetServerSessionID(a_TargetSessionID, PostFinalizeOperationDelegate);
                    if (!objError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to send request message the FenbeRex server for getting image session ID");
                        m_HotKeyEventManager.UnRegistrationTask(a_TargetSessionID);
                    }
                }
            }
            catch(Exception ex)
            {
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                // Uses a_TargetSessionID rather than the notification data, because the exception
                // may come from the lookup itself.
                m_HotKeyEventManager.UnRegistrationTask(a_TargetSessionID);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return;
        }

        /// <summary>
        /// Send post request to the server for getting session id. </summary>
        /// <param name="a_SessionID">session ID to get session id for</param>
        /// <param name="a_PostFinalizeOperationDelegate">callback function</param>
        /// <returns>the error object</returns>
        public virtual Error GetServerSessionID(uint a_SessionID, PostFinalizeOperationDelegate a_PostFinalizeOperationDelegate)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error objError = new Error();
            object oPostInformationData = null;
            HotKeyEventNotificationData objHotKeyEventNotificationData = null;
            // Looked up only to fill LogInUserName; an unregistered session throws, since this
            // method has no catch.
            objHotKeyEventNotificationData = m_HotKeyEventManager[a_SessionID];

            ObjectManagerHelper.HandlerPostInformationData objHandlerPostInformationData = new ObjectManagerHelper.HandlerPostInformationData
            { 
                // fill common fields
                ActionDescription = "HotKeyHandler",
                // fill the specific fields
                GetServerResp = true,
            };
            // Add callback for end process send
            objHandlerPostInformationData.PostFinalizeOperationDelegate += a_PostFinalizeOperationDelegate;
            // The notification data is cast to its BaseNotificationData base to read UserName.
            objHandlerPostInformationData.LogInUserName = ((BaseNotificationData)objHotKeyEventNotificationData).UserName;
            objHandlerPostInformationData.SessionID = a_SessionID;
            // Unlike the image post, this request is forced even when the agent is disabled,
            // because the disabled-agent branch of HandlePostImageToTheServer still builds its
            // browser URL from the server session ID this request returns.
            objHandlerPostInformationData.ForceSendRequestInDisableAgentState = true;
            // Notify takes its data by ref as object, so the request is held in an object variable
            // first.
            oPostInformationData = objHandlerPostInformationData;

            // send post request
            m_BaseHandler.Notify(eSAHWEventID.SAHW_REQUEST_HOTKEY_SESSION_ID, ref oPostInformationData);

            Log4cplus.DEBUG_LogMessage("Leave");
            // Nothing here changes objError, so the caller gets the freshly created Error; the
            // outcome of the request reaches the flow only through the callback.
            return objError;
        }
        /// <summary>
        /// Callback method
        /// will be called on the post done after the get session id is done 
        /// </summary>
        /// <param name="a_obj">the server return value</param>
        /// <param name="a_bWasPostSuccess">true if the first step was done with success false otherwise</param>
        /// <param name="a_Sender">the sender object</param>
        /// <returns>true if success false otherwise</returns>
        protected bool ProcessingSessionIDResponseCallBack(object a_obj, bool a_bWasPostSuccess, object a_Sender)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error objError = new Error();
            statusType ObjStatus = null;
            StringReader objStringReader = null;
            ImplPostStructureEx objImplPostStructureEx = null;
            HotKeyEventNotificationData objHotKeyEventNotificationData = null;

            try
            {
                // The sender is taken first, so the catch block can unregister the task. The
                // response is cast to String before a_bWasPostSuccess is checked, so a null or
                // non-string response throws even on the failure path.
                objImplPostStructureEx = (ImplPostStructureEx)a_Sender;
                objStringReader = new StringReader((String)a_obj);
                if (!a_bWasPostSuccess)
                {
                    Log4cplus.ERROR_LogMessage("Error: Unable to get server session value");
                    m_HotKeyEventManager.UnRegistrationTask(objImplPostStructureEx.SessionID);
                }
                else
                {
                    // The sender's SessionID is the local session ID that GetServerSessionID
                    // placed in the request.
                    objHotKeyEventNotificationData = m_HotKeyEventManager[objImplPostStructureEx.SessionID];
                    XmlSerializer objSerializer = new XmlSerializer(typeof(messageType));
                    // The response is expected to be a messageType XML whose body.Item is a
                    // statusType; a different body type makes the cast throw into the catch, which
                    // unregisters the session.
                    ObjStatus = (statusType)(((messageType)objSerializer.Deserialize(objStringReader)).body.Item);
                    // The value is stored before it is checked, so a later InvokeSubmitScreenshot
                    // for the same session can skip the request; an empty value leads to
                    // unregistering instead.
                    objHotKeyEventNotificationData.ServerSessionID = ObjStatus.statusMessage;
                    if (String.IsNullOrEmpty(objHotKeyEventNotificationData.ServerSessionID))
                    {
                        objError.SetError((long)0, "Failed to get server session value from the server");
                        Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                        m_HotKeyEventManager.UnRegistrationTask(objImplPostStructureEx.SessionID);
                    }
                    else
                    {
                        // Continues into the same posting step that InvokeSubmitScreenshot uses
                        // when the ID is already known.
                        objError = HandlePostImageToTheServer(objHotKeyEventNotificationData.SessionID);
                        if (!objError.Success)
                        {
                            objError.SetError((long)0, "Failed to handle post image to the server");
                            Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                            m_HotKeyEventManager.UnRegistrationTask(objImplPostStructureEx.SessionID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                // If the cast of a_Sender itself failed, objImplPostStructureEx is null here, and
                // this line throws out of the catch block.
                m_HotKeyEventManager.UnRegistrationTask(objImplPostStructureEx.SessionID);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            // Returns the success of the last Error assigned, e.g. the post step's result on the
            // normal path.
            return objError.Success;
        }
		
        /// <summary>
        /// Determine which action to invoke post to the server or open web browser
        /// </summary>
        /// <param name="a_dwSessionID">target Session to handle</param>
        /// <returns>the error object</returns>
        protected Error HandlePostImageToTheServer(uint a_dwSessionID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error objError = new Error();
            try
            {
                 // Enabled agent: post the image and let ProcessingPostResponseCallBack open the
                 // browser; disabled agent: skip the post and open the browser right away.
                 if(ManagedToolLib.IsAgentDisabled() == false)
                 {
                    // PostImageToTheServer returns nothing, so in this branch objError stays as
                    // created unless an exception is thrown.
                    PostImageToTheServer(a_dwSessionID);
                 }
                 else
                 {
                    // Agent Disalbed
                    objError = OpenWebBrowser(a_dwSessionID);
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to open Web Browser to session {0}", a_dwSessionID));
                 }
            }
            catch (Exception ex)
            {
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                // An exception unregisters the session here, so callers that also unregister on a
                // failed result may do so a second time.
                m_HotKeyEventManager.UnRegistrationTask(a_dwSessionID);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return objError;
        }

        /// <summary>
        /// When handle a post request, need to send good status to the server in order to know that the sending is connected
        /// </summary>
        /// <param name="a_SessionID">Session that capture desktop screen image</param>
        protected void PostImageToTheServer(uint a_SessionID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            object oPostInformationData = null;
            HotKeyEventNotificationData objHotKeyEventNotificationData = null;
            // Reads ImageBuffer and ServerSessionID from the data that the capture step and the
            // session-ID callback filled in.
            objHotKeyEventNotificationData = m_HotKeyEventManager[a_SessionID];

            // HandlerData carries the captured image bytes; UrlTail appends the server session,
            // e.g. ServerSessionID "abc" gives "?jsessionid=abc".
            oPostInformationData = new ObjectManagerHelper.HandlerPostInformationData
            { 
                // fill common fields
                ActionDescription = "HotKeyHandler",
                // fill the specific fields
                HandlerData = objHotKeyEventNotificationData.ImageBuffer, 
                PostFinalizeOperationDelegate = ProcessingPostResponseCallBack,
                UrlTail = String.Format("?jsessionid={0}",objHotKeyEventNotificationData.ServerSessionID),
                ForceSendRequestInDisableAgentState = false,
                SessionID = a_SessionID,
            };

            // The post runs through the base handler; its result arrives in
            // ProcessingPostResponseCallBack.
            m_BaseHandler.Notify(eSAHWEventID.SAHW_HOT_KEY_EVENT, ref oPostInformationData);
            Log4cplus.DEBUG_LogMessage("Leave");
            return;
        }

        /// <summary>
        /// Callback method
        /// will be called on the post done after the communicating with the server
        /// </summary>
        /// <param name="a_obj">the server return value</param>
        /// <param name="a_bWasPostSuccess">true if the first step was done with success false otherwise</param>
        /// <param name="a_Sender">the sender object</param>
        /// <returns>true if success</returns>
        protected bool ProcessingPostResponseCallBack(Object a_obj, bool a_bWasPostSuccess, object a_Sender)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error objError = new Error();
            ImplPostStructureEx objImplPostStructureEx = null;
            try
            {
                objImplPostStructureEx = (ImplPostStructureEx)a_Sender;
                // A failed post unregisters here, because OpenWebBrowser, which unregisters
                // otherwise, is not reached.
                if (!a_bWasPostSuccess)
                {
                    objError.SetError(0, "Unable to send image to the server");
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                    m_HotKeyEventManager.UnRegistrationTask(objImplPostStructureEx.SessionID);
                }
                else
                {
                    // OpenWebBrowser unregisters the session itself in its finally block, so this
                    // branch does not.
                    objError = OpenWebBrowser(objImplPostStructureEx.SessionID);
                    if(!objError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to open Web Browser to session {0}", objImplPostStructureEx.SessionID));
                    }
                }
            }
            catch (Exception ex)
            {
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                m_HotKeyEventManager.UnRegistrationTask(objImplPostStructureEx.SessionID);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return objError.Success;
        }

        /// <summary>
        /// create Create Process In Session Utilities process in the session in order to open 
        /// web browser in the target session
        /// </summary>
        /// <param name="a_SessionId">target session that browse</param>
        /// <returns>Error object indicator for success or failure</returns>
        protected Error OpenWebBrowser(uint a_SessionId)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error objError = new Error();
            String szCommandLine = null;
            String szUtilityExePath = null;
            uint dwReturnerdSessionPID = 0;
            int dwProcessExitCode = 0;
            String szSubmitURLWithSessionId = null;
             HotKeyEventNotificationData objHotKeyEventNotificationData = null;	
		

            try
            {
                // Build the lunch process with session parameter command line
                objHotKeyEventNotificationData = m_HotKeyEventManager[a_SessionId];
                AgentConfig objAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                szSubmitURLWithSessionId = String.Format("{0}?jsessionid={1}&ignoreSSO=true", m_szSubmitURL, objHotKeyEventNotificationData.ServerSessionID);
                // Without the interface the error is returned, and the finally block still
                // unregisters the session.
                if(m_oCreateProcessInSessionInterface == null)
                {
                    objError.SetError(0, "Failed to create process in session interface can not initialize");
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                }
                else
                {
                    // The session utility is expected in the same folder as the executing
                    // assembly.
                    szUtilityExePath = Path.Combine(Path.GetDirectoryName(
                               Assembly.GetExecutingAssembly().Location), "FenbeRexSessionUtilities.exe");
                    // The command line is the quoted utility path, the quoted verb "runprocess"
                    // and the quoted URL.
                    szCommandLine = String.Format("\"{0}\" \"runprocess\" \"{1}\"", szUtilityExePath, szSubmitURLWithSessionId);
                    dwReturnerdSessionPID = m_oCreateProcessInSessionInterface.CreateProcessInSession(a_SessionId, szCommandLine, 1);
                    // uint.MaxValue is the launch-failure value; the Win32 last error is taken as
                    // the error code.
                    if (dwReturnerdSessionPID == uint.MaxValue)
                    {
                        objError.SetError(Marshal.GetLastWin32Error(),
                            string.Format(string.Format("Failed to crate process in session  {0} failed: {1}", a_SessionId, szCommandLine)));
                        Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Process was created {0} {1} pid {2}", szUtilityExePath, szCommandLine, dwReturnerdSessionPID));
                        try
                        {
                            Process objProcess = Process.GetProcessById((int)dwReturnerdSessionPID);
                            // Blocks the calling thread, which may be a post callback, until the
                            // launched utility exits.
                            objProcess.WaitForExit();
                            dwProcessExitCode = objProcess.ExitCode;
                            // Any nonzero exit code of the utility is returned as a code-0 error
                            // carrying that exit code.
                            if (dwProcessExitCode != 0)
                            {
                                objError.SetError(0, String.Format("Process exit with error :{0}", dwProcessExitCode));
                                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                            }
                        }
                        catch (InvalidOperationException ex)
                        {
                            // Failing to attach to the process is only a warning: Reset clears the
                            // error, so the launch still counts as success.
                            objError.SetError((long)0,
                                String.Format("When try to create process object from PID {0}", dwReturnerdSessionPID), ex);
                            Log4cplus.WARN_LogMessage(objError.BuildErrorReport());
                            objError.Reset();
                        }
                        catch (Exception ex)
                        {
                            // Any other exception while waiting is also logged as a warning and
                            // cleared, so the method still reports success.
                            objError.SetError(ex);
                            Log4cplus.WARN_LogMessage(objError.BuildErrorReport());
                            objError.Reset();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
            }
            finally
            {
                // Runs on every outcome, so opening the browser ends the session's task whether or
                // not it succeeded.
                m_HotKeyEventManager.UnRegistrationTask(a_SessionId);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return objError;
        }
		
        /// <summary>
        /// create Create Process In Session Utilities process in the session in order to create capture desktop
        /// image utility to run in the target session
        /// </summary>
        /// <param name="a_dwSessionID">target session that need to capture desktop</param>
        /// <returns>Error object indicator for success or failure</returns>
        public Error CreateProcessToCaptureUserDesktop(uint a_dwSessionID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error objError = new Error();
            String szCommandLine = null;
            String szUtilityExePath = null;
            uint dwReturnerdSessionPID = 0;
            Process objProcess = null;
            int dwProcessExitCode = 0;
            String szImageFileFullPath = null;
            ISystemCall objISystemCall = null;
            bool bIsCaptureProcessFailed = false;
            try
            {
                // Process lookup, waiting and exit code go through ISystemCall instead of Process
                // directly.
                objISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                // With folder F and session 2 the image path is F\FenbeRexImage_2.jpg, which the
                // utility is told to write.
                szImageFileFullPath = Path.Combine(m_szCaptureDesktopFolderPath,
                                                    String.Format("FenbeRexImage_{0}.jpg", a_dwSessionID));

                szUtilityExePath = Path.Combine(Path.GetDirectoryName(
                               Assembly.GetExecutingAssembly().Location), "FenbeRexDesktopImageCaptureUtility.exe");
                // Command line: quoted utility path, two spaces, then the quoted image path as the
                // only argument.
                szCommandLine = String.Format("\"{0}\"  \"{1}\"", szUtilityExePath, szImageFileFullPath);
                dwReturnerdSessionPID =  m_oCreateProcessInSessionInterface.CreateProcessInSession(a_dwSessionID, szCommandLine, 0);
                if (dwReturnerdSessionPID == uint.MaxValue)
                {
                    objError.SetError(Marshal.GetLastWin32Error(),
                        String.Format("Failed to create process in session  {0} command line : {1}", a_dwSessionID, szCommandLine));
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                }
                else
                {
                    Log4cplus.INFO_LogMessage(String.Format("Process was created {0} {1} PID {2}", szUtilityExePath, szCommandLine, dwReturnerdSessionPID));
                    try
                    {
                        objProcess = objISystemCall.GetProcessById((int)dwReturnerdSessionPID);
                        objISystemCall.ProcessWaitForExit(objProcess);
                        dwProcessExitCode = objISystemCall.GetProcessExitCall(objProcess);
                        if (dwProcessExitCode != 0)
                        {
                            objError.SetError((long)0,
                               String.Format("Capture user desktop process  failed, Process exit code {0}", dwProcessExitCode));
                            Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                            // This flag is the only thing that skips reading the image file
                            // afterwards.
                            bIsCaptureProcessFailed = true;
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        objError.SetError((long)0,
                            String.Format("When try to create process object from PID {0}", dwReturnerdSessionPID), ex);
                        Log4cplus.WARN_LogMessage(objError.BuildErrorReport());
                        // Reset clears the error, so a failed attach still falls through to
                        // reading the image file.
                        objError.Reset();
                    }
                    catch (Exception ex)
                    {
                        // The error stays set, but the flag stays false, so the file is still read
                        // and a successful read resets the error.
                        objError.SetError(ex);
                        Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                    }
                   
                    if (!bIsCaptureProcessFailed)
                    {
                        try
                        {
                            // If no file was written, ImageBuffer is left unchanged and the method
                            // returns whatever error is already set, which may be success.
                            if (File.Exists(szImageFileFullPath))
                            {
                                // Stores the image in the session's notification data, where
                                // PostImageToTheServer takes it as HandlerData.
                                m_HotKeyEventManager[a_dwSessionID].ImageBuffer = File.ReadAllBytes(szImageFileFullPath);
                                // The file is deleted as soon as its bytes are in memory, so it is
                                // not left in the capture folder.
                                File.Delete(szImageFileFullPath);
                                // A successful read clears any error left by the generic catch
                                // above.
                                objError.Reset();
                            }
                        }
                        catch (Exception ex)
                        {
                            objError.SetError((long)0, String.Format("When try to read file {0} into buffer", szImageFileFullPath), ex);
                            Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return objError;
       }

    }
}
