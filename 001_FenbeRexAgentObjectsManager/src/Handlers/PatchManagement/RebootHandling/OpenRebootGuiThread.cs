/*
 * Runs a dedicated worker thread that shows a reboot prompt in a user session and acts on the
 * user's answer. Init must come before Start: it prepares the create-process utility, the reboot
 * utilities and the form interface, loads the prompt strings from the server settings and builds
 * the pipe name and command line. The thread loops in ManageThreadUsage on three events: the
 * first-time event, the relaunch event raised by the remind-me timer, and the stop event raised by
 * Stop. Each prompt goes through InvokeRebootForm, whose parsed answer AnalysisRebootSettingResult
 * turns into a change of the shared OweReboot flag and possibly an immediate reboot, a one-shot
 * delay timer or a re-armed relaunch timer. Stop signals the form and the loop, closes the events
 * and timers, then waits briefly before killing the form process and aborting the thread.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

using System.Diagnostics;

using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

using System.Timers; 
using System.Threading;
using System.ServiceProcess;

using System.Runtime.CompilerServices;

using System.Runtime.Remoting;

using FenbeRex.AgentObjectsManager.FenbeRexHandlers;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.RebootHandling
{
    using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler;

    /// <summary>
    /// Implements IObserver so that PopUpManager can forward pop-up exit events through Notify
    /// while a prompt is on screen, and IDisposable to release the form interface and the reboot
    /// utilities.
    /// </summary>
    public class OpenRebootGuiThread : IObserver,IDisposable
    {
        private const string        FENBEREX_NEW_LINE_VALUE = "TTTT";

        /// <summary>
        /// Created in the constructor with Run as its entry point; Start launches it, and a thread
        /// can be started only once, so each instance gives one prompting session.
        /// </summary>
        protected Thread                    m_oWorkingThread;
        protected CreateProcessInSessionUtility   m_oCreateProcessInSessionUtility;
        /// <summary>
        /// Session the form is shown in; set by Init, then replaced by the current active console
        /// session before each relaunch.
        /// </summary>
        protected uint                    m_uiSessionID;
        /// <summary>
        /// Built in Init from the session number, for example session 3 gives \\.\pipe\Reboot_3; it
        /// also appears in exception logs of InvokeRebootForm.
        /// </summary>
        protected string                    m_szNamePipe;
        /// <summary>
        /// Holds the quoted session utility path, the word broadcast and the quoted pipe name,
        /// built in Init.
        /// </summary>
        protected string                    m_szCommandLine;
        /// <summary>
        /// Delay passed to the form; it is cast to int when handed over, so any fraction is
        /// dropped, for example 5.7 becomes 5.
        /// </summary>
        private double                      m_dwWaitTimeBeforReboot;

        /// <summary>
        /// Set to RESERVED by Stop and to START_PROCESS by Notify.
        /// </summary>
        protected eSessionManagementCommands    m_eSessionManagementCommands;
        LaunchRebootFormInterface           m_opLaunchRebootFormInterface;
        /// <summary>
        /// Created in Init with due time and period both infinite, so it stays idle unless its
        /// settings are changed.
        /// </summary>
        System.Threading.Timer              m_LaunchScheduleTimer;
        /// <summary>
        /// Loop condition of ManageThreadUsage; cleared by any failure inside the loop and by Stop.
        /// </summary>
        bool                                m_bContinueThread = true;
        /// <summary>
        /// Created signaled, so the first WaitAny returns index 0 at once and the prompt appears
        /// without delay; being auto-reset, it fires only that one time.
        /// </summary>
        protected AutoResetEvent            m_InvokeUiFirstTimeImediately;
        /// <summary>
        /// One-shot timer (AutoReset false) armed by the close-in choice; when it elapses
        /// RebootWindowTimerCallBack reboots the machine.
        /// </summary>
        protected System.Timers.Timer       m_pDelayRebootTimer;
        /// <summary>
        /// Starts disarmed; the remind-me-later choice arms it for one shot, and its callback
        /// disarms it again after waking the loop.
        /// </summary>
        protected System.Threading.Timer    m_pReLaunchPopUpTimer;
        protected RebootWindowsUtilities    m_pRebootWindowsUtilities;
        /// <summary>
        /// Raised by ReLaunchPopUpTimerCallback; wakes ManageThreadUsage at index 1 to show the
        /// prompt again.
        /// </summary>
        protected AutoResetEvent            m_pRelaunchLaunchUIEvent;
        /// <summary>
        /// Raised by Stop; wakes ManageThreadUsage at index 2 so the loop ends.
        /// </summary>
        protected AutoResetEvent            m_pStopManageThreadUsageEvent;
        /// <summary>
        /// A -1 millisecond span equals Timeout.Infinite, which for System.Threading.Timer means no
        /// periodic repeat.
        /// </summary>
        private TimeSpan                    m_DisablePeriodic = new TimeSpan(0, 0, 0, 0, -1);
        /// <summary>
        /// Same -1 millisecond value used as a due time, which keeps a timer from firing at all.
        /// </summary>
        private TimeSpan                    m_DisableDueDate = new TimeSpan(0, 0, 0, 0, -1);
        /// <summary>
        /// A zero due time makes a System.Threading.Timer fire immediately.
        /// </summary>
        private TimeSpan                    m_DueDateNow = new TimeSpan(0, 0, 0, 0, 0);
        /// <summary>
        /// Marker for no usable session; BringUpNewConsoleSession resets its out value to this
        /// before querying.
        /// </summary>
        public int                          INVALID_UI_SESSION_ID = -1;

        /// <summary>
        /// Builds the events, the worker thread and both timers; any exception is only logged, so
        /// fields after the failing step stay null.
        /// </summary>
        public OpenRebootGuiThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                m_oCreateProcessInSessionUtility = (CreateProcessInSessionUtility)CSingleton< CreateProcessInSessionUtility>.CreateInstance();
                m_pRelaunchLaunchUIEvent = new AutoResetEvent(false);
                m_pStopManageThreadUsageEvent = new AutoResetEvent(false);

                m_oWorkingThread = new Thread(new ThreadStart(Run));
                m_InvokeUiFirstTimeImediately = new AutoResetEvent(true);

                m_pDelayRebootTimer = new System.Timers.Timer();
                m_pDelayRebootTimer.Elapsed += new System.Timers.ElapsedEventHandler(RebootWindowTimerCallBack);
                m_pDelayRebootTimer.AutoReset = false;

                // Passes this instance as timer state, and the timer is created with an infinite
                // due time so it waits until the remind-me-later choice arms it.
                m_pReLaunchPopUpTimer = new System.Threading.Timer(new TimerCallback(ReLaunchPopUpTimerCallback), this, m_DisableDueDate, m_DisablePeriodic); // second parameter interval
            }

            catch (Exception ex)
            {
                string szExceptionMessage = string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message);
                Log4cplus.ERROR_LogMessage(szExceptionMessage);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Finalizer runs on the finalizer thread and only releases the form interface and reboot
        /// utilities through Dispose.
        /// </summary>
        ~OpenRebootGuiThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            this.Dispose();

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Returns 0 on success, SAHW_ERR_INIT_CREATE_PROCESS_AS_USER_LIBRARY when the
        /// create-process utility is missing or fails, and SAHW_ERR_PATCH_MANAGEMENT_INIT_REBOOT
        /// when any later step fails; steps run in order and each runs only after the one before it
        /// succeeds.
        /// </summary>
        public eSAEnumerationsError    Init(  object a_pData,
            double   a_dwWaitTimeBeforReboot,
            uint       a_uActiveSessionID,
            FenbeRex.ZendaNex.UnmanagedInterface.RebootFormLayout.RebootLayout eRequiredGui)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // The create-process utility checks set this value directly. Later init failures are
            // logged and also make the method return an error.
            eSAEnumerationsError eInitResult = 0;

            string szErrorMessage           = string.Empty;
            string ExecuteCommand           = null;
            // Starts true so the create-process failure paths, which never touch it, keep their
            // own error code instead of being overwritten below.
            bool                 bInitResult = true;

            if (m_oCreateProcessInSessionUtility == null)
            {
                eInitResult = eSAEnumerationsError.SAHW_ERR_INIT_CREATE_PROCESS_AS_USER_LIBRARY;
                string szErrorLog = string.Format("Error Create Process In Session Interface can not Initialize Error={0}", eInitResult);
                Log4cplus.ERROR_LogMessage(szErrorLog);
            }

            else if (m_oCreateProcessInSessionUtility.Init() == false)
            {
                eInitResult = eSAEnumerationsError.SAHW_ERR_INIT_CREATE_PROCESS_AS_USER_LIBRARY;
                Log4cplus.ERROR_LogMessage("Error in  Init Create Process As User Interface");
                // With the field cleared, a repeated Init call takes the null branch above and
                // reports the same error.
                m_oCreateProcessInSessionUtility = null;
            }

            else
            {
                // The session is stored before the later steps, so a failed Init can still leave
                // it set.
                m_uiSessionID = a_uActiveSessionID;
                m_pRebootWindowsUtilities = new RebootWindowsUtilities();

                bInitResult               = m_pRebootWindowsUtilities.Init();
                if (bInitResult == false)
                {
                    string szErrorLog = string.Format("Error: Failed to init reboot windows utilities");
                    Log4cplus.ERROR_LogMessage(szErrorLog);
                    bInitResult = false;
                }

                else
                {
                    m_dwWaitTimeBeforReboot = a_dwWaitTimeBeforReboot;
                    m_opLaunchRebootFormInterface = new LaunchRebootFormInterface();

                    bInitResult = m_opLaunchRebootFormInterface.Init();
                    if (bInitResult == false)
                    {
                        string szErrorLog = string.Format("Error: Failed to init reboot from");
                        Log4cplus.ERROR_LogMessage(szErrorLog);
                        bInitResult = false;
                    }

                    else
                    {
                        // The cast requires a_pData to be a setPatchRebootSetting; Init has no
                        // catch, so any other object makes the InvalidCastException leave the
                        // method.
                        setPatchRebootSetting setPatchRebootSettingDataResult = (setPatchRebootSetting)a_pData;

                        szErrorMessage = string.Format("Error: Patch Management, Required Reboot method is: \"{0}\"", eRequiredGui.ToString());

                        Log4cplus.INFO_LogMessage(szErrorMessage);

                        // Loads the prompt texts for the chosen layout from the server-supplied
                        // reboot settings.
                        bInitResult = m_opLaunchRebootFormInterface.InitRebootStringsFromServer(eRequiredGui, (setPatchRebootSetting)a_pData);
                        if (bInitResult == false)
                        {
                            string szErrorLog = string.Format("Error: Failed to init reboot from string from server");
                            Log4cplus.ERROR_LogMessage(szErrorLog);
                            bInitResult = false;
                        }

                        else
                        {
                            // The session utility executable is expected in the same folder as the
                            // executing assembly.
                            ExecuteCommand = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "FenbeRexSessionUtilities.exe");

                            m_szNamePipe = string.Format("\\\\.\\pipe\\Reboot_{0}", a_uActiveSessionID);
                            // For example, an install folder of C:\Agent and session 3 produce
                            // "C:\Agent\FenbeRexSessionUtilities.exe" broadcast
                            // "\\.\pipe\Reboot_3".
                            m_szCommandLine = string.Format("\"{0}\" broadcast \"{1}\"", ExecuteCommand, m_szNamePipe);

                            // Uses the same callback as the relaunch timer but with null state and
                            // infinite times, so it does nothing until its settings are changed.
                            m_LaunchScheduleTimer = new System.Threading.Timer(new TimerCallback(ReLaunchPopUpTimerCallback), null, m_DisableDueDate, m_DisablePeriodic);
                        }
                    }
                }
            }

            // Any failure from the reboot utilities onward is reported by one error code; the
            // detail is only in the log.
            if (bInitResult == false)
            {
                eInitResult = eSAEnumerationsError.SAHW_ERR_PATCH_MANAGEMENT_INIT_REBOOT;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return eInitResult;
        }

        /// <summary>
        /// Shows one prompt and processes the answer as a chain: launch the form in m_uiSessionID,
        /// handle the pipe exchange, parse the reply, then act on it; each step runs only if the
        /// one before it returned true, and the first failure is logged and returned.
        /// </summary>
        protected bool InvokeRebootForm()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szErrorMessage = string.Empty;
            string szDebugMessage = string.Empty;

            bool bRetVal = true;
            PopUpManager pUiNotficationInstance = null;

            try
            {
                pUiNotficationInstance = CSingleton<PopUpManager>.CreateInstance();
                pUiNotficationInstance.Register(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);  // Because of the timer callback

                // The form receives the session number and the wait time cast to int, for example
                // 10.9 becomes 10.
                bRetVal = m_opLaunchRebootFormInterface.InvokeRebootForm(m_uiSessionID, (int)m_dwWaitTimeBeforReboot);

                if (bRetVal == false)
                {
                    szErrorMessage = string.Format("Error: Patch Management, failed in InvokeRebootForm, session Id = {0}", m_uiSessionID);
                    Log4cplus.ERROR_LogMessage(szErrorMessage);
                }

                else
                {
                    // Stop sets the interface's StopEvent, which its own log text describes as
                    // telling this exchange to stop.
                    bRetVal = m_opLaunchRebootFormInterface.HandleCommunication();
                    if (bRetVal == false)
                    {
                        szErrorMessage = string.Format("Error: Patch Management, to handle communication");
                        Log4cplus.ERROR_LogMessage(szErrorMessage);
                    }

                    else
                    {
                        // Parsing fills EndUserSelection and RebootSubValue, which
                        // AnalysisRebootSettingResult reads next.
                        bRetVal = m_opLaunchRebootFormInterface.ParserClientResponse();
                        if (bRetVal == false)
                        {
                            szErrorMessage = string.Format("Error: Patch Management, Failed in ParserClientResponse");
                            Log4cplus.ERROR_LogMessage(szErrorMessage);
                        }
                        else
                        {
                            bRetVal = AnalysisRebootSettingResult();
                            if (bRetVal == false)
                            {
                                szErrorMessage = string.Format("Error: Patch Management, Failed in AnalysisRebootSettingResult");
                                Log4cplus.ERROR_LogMessage(szErrorMessage);
                            }

                            else
                            {
                                if (m_opLaunchRebootFormInterface.SessionProcess != null)
                                {

                                    szDebugMessage = string.Format("Info: Patch Management, freeing reboot setting UI process resources ");
                                    Log4cplus.INFO_LogMessage(szDebugMessage);
                                    // Dispose releases only the Process object's handle; the form
                                    // process itself is not terminated here.
                                    m_opLaunchRebootFormInterface.SessionProcess.Dispose(); // free the process information resources
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception exp)
            {
                string szLog = string.Format("Exception Happened when try to send  message to  pipe {0}, System Error {1}, System Description:{2}",
                                            m_szNamePipe, Marshal.GetLastWin32Error(), exp.Message);

                Log4cplus.ERROR_LogMessage(szLog);

                bRetVal = false;
            }
            finally
            {
                // The singleton is fetched again because the fetch in the try block may have
                // thrown; a deregistration failure also turns the result false.
                try
                {
                    pUiNotficationInstance = CSingleton<PopUpManager>.CreateInstance();
                    if (pUiNotficationInstance != null)
                    {
                        pUiNotficationInstance.DeRegister(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);  // Because of the timer callback
                    }
                }

                catch (Exception exp)
                {
                    string expMsg = string.Format("Error: Patch Management, failed to DeRegister the UI from PopUpManager");
                    Log4cplus.ERROR_LogMessage(expMsg);
                    expMsg = string.Format("Exception Happened when try to send  message to  pipe {0}, System Error {1}, System Description:{2}",
                                                m_szNamePipe, Marshal.GetLastWin32Error(), exp.Message);

                    Log4cplus.ERROR_LogMessage(expMsg);
                    bRetVal = false;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        // Will be call from the Start method to retrieve from the Work pool
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szErrorMessage = string.Empty;
            bool bRetVal = true;

            try
            {
                bRetVal = ManageThreadUsage();
                if (bRetVal == false)
                {
                    szErrorMessage = string.Format("Error:Patch Management, Failed in ManageThreadUsage");
                    Log4cplus.ERROR_LogMessage(szErrorMessage);
                }
            }

            catch (Exception exp)
            {
                szErrorMessage = string.Format("Exception: Occurred Error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), exp.Message);
                Log4cplus.ERROR_LogMessage(szErrorMessage);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Must follow a successful Init, since the loop uses the form interface and reboot
        /// utilities that Init creates.
        /// </summary>
        public void Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_oWorkingThread.Start();

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Repeats until the loop flag is cleared: waits for one of three events, shows the prompt
        /// on the first-time or relaunch event, and stops on the stop event or on any failure; an
        /// exception also ends the loop and returns false.
        /// </summary>
        protected bool ManageThreadUsage()
        {
            bool bRetVal = true;
            string sDebugMessage = string.Empty;
            string sErrorMessage = string.Empty;
            // Kept across iterations; each relaunch overwrites it with the current console
            // session.
            int iActiveSessionID = INVALID_UI_SESSION_ID;

            try
            {
                do
                {
                    Log4cplus.DEBUG_LogMessage("Enter");
                    // Wait for the m_InvokeUiFirstTimeImediately eventor timer to expired with the m_pRelaunchLaunchUIEvent
                    // Once the user select the remind me latter
                    WaitHandle[] handles = new WaitHandle[] { m_InvokeUiFirstTimeImediately, m_pRelaunchLaunchUIEvent, m_pStopManageThreadUsageEvent };
                    // WaitAny with -1 waits without a time limit and returns the lowest index
                    // among signaled handles, so a pending first-time event is served before a
                    // stop request.
                    int      eventNumber = WaitHandle.WaitAny(handles, -1);

                    switch (eventNumber)
                    {
                        // First display, in the session given to Init.
                        case 0:
                            bRetVal = InvokeRebootForm();
                            if (bRetVal == false)
                            {
                                sErrorMessage = string.Format("Error: Patch Management, Failed in first time InvokeRebootForm, thread is a aborted");
                                Log4cplus.INFO_LogMessage(sErrorMessage);

                                m_bContinueThread = false;
                            }

                            break;

                        // In this relaunch case need to check for the current Active Session Number
                        case 1:
                            // A relaunch can happen minutes later, after the user may have logged
                            // off or switched, so the active console session is looked up again.
                            bRetVal = BringUpNewConsoleSession(ref iActiveSessionID);
                            if (bRetVal == false)
                            {
                                sErrorMessage = string.Format("Error: Patch Management, Failed in BringUpNewConsoleSession, thread is a aborted");
                                Log4cplus.INFO_LogMessage(sErrorMessage);
                                m_bContinueThread = false;
                            }

                            else
                            {
                                if (iActiveSessionID == INVALID_UI_SESSION_ID )
                                {
                                    sErrorMessage = string.Format("Error: Patch Management, Failed in No current console session is available, thread is a aborted");
                                    Log4cplus.INFO_LogMessage(sErrorMessage);
                                    m_bContinueThread = false;
                                }

                                else
                                {
                                    // Reached only when the ID is not -1, and the prompt then
                                    // moves to this session for this and any later display.
                                    m_uiSessionID = (uint)iActiveSessionID;
                                    bRetVal = InvokeRebootForm();
                                    if (bRetVal == false)
                                    {
                                        sErrorMessage = string.Format("Error: Patch Management, Failed in relaunch InvokeRebootForm, thread is a aborted");
                                        Log4cplus.INFO_LogMessage(sErrorMessage);

                                        m_bContinueThread = false;
                                    }
                                }
                            }

                            break;


                        // Stop also clears the loop flag before setting this event, so the loop
                        // ends here either way.
                        case 2: 
                            sDebugMessage = string.Format("Info: Patch Management, Failed in relaunch InvokeRebootForm, ManageThreadUsage thread has accepted a stop signal");
                            Log4cplus.INFO_LogMessage(sDebugMessage);
                            m_bContinueThread = false;
                            break;
                    }
                }while (m_bContinueThread);
            }

            catch (Exception exp)
            {
                string szLog = string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), exp.Message);
                Log4cplus.ERROR_LogMessage(szLog);
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        // This method will be called when the payload finish
        public void Stop()
        {
            string DebugLog = string.Empty;
            string szErrLog = string.Empty;

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                PopUpManager pUiNotficationInstance = CSingleton<PopUpManager>.CreateInstance();
                try
                {
                    m_eSessionManagementCommands = eSessionManagementCommands.RESERVED;
                    // Assumes Init created the form interface; a null reference is caught just
                    // below and only logged.
                    m_opLaunchRebootFormInterface.StopEvent.Set();
                }

                catch (Exception exp)
                {
                    szErrLog = string.Format("Exception: Patch Management, Occurred errCode {0}, System Description {1}, Signaling HandleCommunication to stop failed", Marshal.GetLastWin32Error(), exp.Message);
                    Log4cplus.ERROR_LogMessage(szErrLog);
                }


                try
                {
                    if (m_InvokeUiFirstTimeImediately != null)
                    {
                        m_InvokeUiFirstTimeImediately.Close();
                        m_InvokeUiFirstTimeImediately = null;
                    }
                }
                catch (Exception exp)
                {
                    szErrLog = string.Format("Exception: Patch Management, Occurred errCode {0}, System Description {1}, In First time imeditae UI event", Marshal.GetLastWin32Error(), exp.Message);
                    Log4cplus.ERROR_LogMessage(szErrLog);
                }

                try
                {
                    if (m_pStopManageThreadUsageEvent != null)
                    {
                        // this will cause the while loop in the Run method to stop running
                        DebugLog = string.Format("Info: Patch Management, stopping ManageThreadUsage");
                        Log4cplus.INFO_LogMessage(DebugLog);
                        // Clearing the flag first means the loop also ends after a prompt that is
                        // still running when the event is raised.
                        m_bContinueThread = false;
                        m_pStopManageThreadUsageEvent.Set();
                        // The handle is closed right after being set; the waiting thread is
                        // released by the Set, and the field is nulled so later calls skip this
                        // step.
                        m_pStopManageThreadUsageEvent.Close();
                        m_pStopManageThreadUsageEvent = null;
                    }
                }
                catch (Exception exp)
                {
                    szErrLog = string.Format("Exception: Patch Management, Occurred errCode {0}, System Description {1}, in stoping ManageThreadUsage", Marshal.GetLastWin32Error(), exp.Message);
                    Log4cplus.ERROR_LogMessage(szErrLog);
                }

                try
                {
                    if (m_pRelaunchLaunchUIEvent!= null)
                    {
                        DebugLog = string.Format("Info: Patch Management, canceling relaunch timer from UI");
                        Log4cplus.INFO_LogMessage(DebugLog);
                        m_pRelaunchLaunchUIEvent.Close();
                        m_pRelaunchLaunchUIEvent = null;
                    }
                }

                catch (Exception exp)
                {
                    szErrLog = string.Format("Exception: Patch Management, Occurred errCode {0}, System Description {1}, In relaunch UI event", Marshal.GetLastWin32Error(), exp.Message);
                    Log4cplus.ERROR_LogMessage(szErrLog);
                }

                if (m_pDelayRebootTimer != null)
                {
                    DebugLog = string.Format("Info: Patch Management, canceling Delay timer from UI");
                    Log4cplus.INFO_LogMessage(DebugLog);
                    m_pDelayRebootTimer.Enabled = false;
                    // Disabling and closing the delay timer cancels a pending close-in reboot.
                    m_pDelayRebootTimer.Close();
                }

                // Join waits up to 1000 ms and returns false when the thread is still running, for
                // example while a prompt is waiting for the user.
                if (m_oWorkingThread.Join(1000) == false)
                {
                    // handle the abort of the thread
                    if (m_opLaunchRebootFormInterface.SessionProcess != null && m_opLaunchRebootFormInterface.SessionProcess.HasExited == false)
                    {
                        FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus.ERROR_LogMessage("Error The process not responds to the exit command, Kill the process");
                        // A form process still running after the stop signal is killed so the
                        // worker thread is not held by it.
                        m_opLaunchRebootFormInterface.SessionProcess.Kill();
                    }

                    // The thread may still be inside InvokeRebootForm with its registration
                    // active, so the observer is removed here as well.
                    pUiNotficationInstance.DeRegister(this, eSAHWEventID.SAHW_POP_UP_EXIT_EVENT);
                    if (m_oWorkingThread != null && m_oWorkingThread.IsAlive == true)
                    {
                        szErrLog = string.Format("Error: Patch Management, abort thread since timeout has been occurred");
                        Log4cplus.ERROR_LogMessage(szErrLog); 
                        // Abort raises ThreadAbortException in the worker thread; this is reached
                        // only after the one-second join failed.
                        m_oWorkingThread.Abort();
                    }
                }  
            }

            catch (Exception exp)
            {
                // Any failure in the steps above lands here; the process ID text is fetched
                // defensively because the process may be missing.
                string expLog = string.Format("Exception occured while try to kill process id {0}, Error Code {1},Sytem Description {2}",
                                               GetSessionProcessIdText(), Marshal.GetLastWin32Error(), exp.Message);
                Log4cplus.ERROR_LogMessage(expLog);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Returns the form process ID as text, or "unknown" when there is no form interface or
        /// process, or when reading Id throws, as Process.Id does for a process object without an
        /// associated process.
        /// </summary>
        private string GetSessionProcessIdText()
        {
            try
            {
                if (m_opLaunchRebootFormInterface != null && m_opLaunchRebootFormInterface.SessionProcess != null)
                {
                    return m_opLaunchRebootFormInterface.SessionProcess.Id.ToString();
                }
            }
            catch (Exception)
            {
            }
            return "unknown";
        }

        /// <summary>
        /// Acts on the user's choice read from the form interface, using RebootSubValue as a delay
        /// in minutes. The shared OweReboot flag is changed only under
        /// RemediateSyncOperationsObject, because the settings object is a singleton. A choice
        /// outside the five cases changes nothing and returns true.
        /// </summary>
        protected bool AnalysisRebootSettingResult()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetVal = true;

            FenbeRex.ZendaNex.UnmanagedInterface.RebootFormLayout.eEndUserSelection eSelection    = FenbeRex.ZendaNex.UnmanagedInterface.RebootFormLayout.eEndUserSelection.DoNotDisturb;
            float             fDelayTime    = (float)0.0;
            TimeSpan          m_DelayTime;
            string            szDebugMessage = string.Empty;
            string            szErrMessage = string.Empty;
            DateTime          pCurrentDate = DateTime.Now;

            PatchMgmtRebootSettingImp pRemediationImp = (PatchMgmtRebootSettingImp)CSingleton<PatchMgmtRebootSettingImp>.CreateInstance();

            try
            {
                eSelection = m_opLaunchRebootFormInterface.EndUserSelection;
                fDelayTime = m_opLaunchRebootFormInterface.RebootSubValue;

                switch (eSelection)
                {
                    case FenbeRex.ZendaNex.UnmanagedInterface.RebootFormLayout.eEndUserSelection.DoNotDisturb:
                        szDebugMessage = string.Format("Info: Patch Management,==========>  The Reboot Setting UI will not be launched \"Don't Bother me\" selection");
                        Log4cplus.INFO_LogMessage(szDebugMessage);

                        lock (pRemediationImp.RemediateSyncOperationsObject)
                        {
                            // Do not disturb: no prompt follows and no reboot is owed.
                            pRemediationImp.OweReboot = false;
                        }

                        break;

                    case FenbeRex.ZendaNex.UnmanagedInterface.RebootFormLayout.eEndUserSelection.ImmediateReStart:
                        szDebugMessage = string.Format("Info: Patch Management,==========>  The Reboot Setting \"Restart now\" selection");
                        Log4cplus.INFO_LogMessage(szDebugMessage);
                        // Restart now: the owed flag is set only after the reboot request reports
                        // success.
                        bRetVal = m_pRebootWindowsUtilities.RebootMachine();
                        if (bRetVal == false)
                        {
                            szDebugMessage = string.Format("Error: Patch Management, Failed to reboot window");
                            Log4cplus.ERROR_LogMessage(szDebugMessage);
                            bRetVal = false;
                        }
                        else
                        {
                            lock(pRemediationImp.RemediateSyncOperationsObject)
                            {
                                pRemediationImp.OweReboot = true;
                            }
                        }
                        break;

                    case FenbeRex.ZendaNex.UnmanagedInterface.RebootFormLayout.eEndUserSelection.DoWindowsUpdateCloseIn:
                    {
                        // Close in: for example a sub value of 15 gives an interval of 900000 ms
                        // and a logged reboot time of now plus 15 minutes.
                        szDebugMessage = string.Format("Info: The Agent Is active the reboot timer now. Windows will reboot in {0} minutes at time {1}",
                                               TimeSpan.FromMinutes(fDelayTime), pCurrentDate + TimeSpan.FromMinutes(fDelayTime));
                        
                        Log4cplus.INFO_LogMessage(szDebugMessage);
                        lock (pRemediationImp.RemediateSyncOperationsObject)
                        {
                            pRemediationImp.OweReboot = true;
                        }
                        m_DelayTime = TimeSpan.FromMinutes(fDelayTime);
                        // A zero sub value gives a zero interval, which System.Timers.Timer
                        // rejects with an ArgumentException; that exception is caught below and
                        // returns false.
                        m_pDelayRebootTimer.Interval = m_DelayTime.TotalMilliseconds;
                        m_pDelayRebootTimer.Enabled = true;
                        m_pDelayRebootTimer.Start();

                        lock (pRemediationImp.RemediateSyncOperationsObject)
                        {
                            pRemediationImp.OweReboot = true;
                        }
                    }
                    break;

                    case FenbeRex.ZendaNex.UnmanagedInterface.RebootFormLayout.eEndUserSelection.RemindMeLater:
                        szDebugMessage = string.Format("Info: PatchManagement,==========>  The Reboot Setting UI will relaunched in {0} minutes at time {1}",
                                                     TimeSpan.FromMinutes(fDelayTime), pCurrentDate + TimeSpan.FromMinutes(fDelayTime));
                        Log4cplus.INFO_LogMessage(szDebugMessage);
                        m_DelayTime = TimeSpan.FromMinutes(fDelayTime);
                        HandlerHelper handlerHelper              = new HandlerHelper();
                        
                        // Remind me later: for example 30 arms the relaunch timer to fire once
                        // after 30 minutes, with period -1 so it does not repeat.
                        bRetVal = handlerHelper.TimerChangeSetting(m_pReLaunchPopUpTimer, m_DelayTime, m_DisablePeriodic); 

                        if (bRetVal == false)
                        {
                            szErrMessage = string.Format("Error: Patch Management, Remind me later, Failed in TimerChangeSetting!");
                            Log4cplus.ERROR_LogMessage(szErrMessage);
                        }
                        else
                        {
                            lock (pRemediationImp.RemediateSyncOperationsObject)
                            {
                                // The owed flag is cleared only when the timer was armed;
                                // otherwise it keeps its previous value.
                                pRemediationImp.OweReboot = false;
                            }
                        }
                        break;

                    case FenbeRex.ZendaNex.UnmanagedInterface.RebootFormLayout.eEndUserSelection.TimedDueDateReboot:
                        // Timed due date: only the owed flag is set; no timer is armed and no
                        // reboot is requested here.
                        szDebugMessage = string.Format("Info: PatchManagement,==========>  The Reboot notification appeared for {0} minutes",
                                                     TimeSpan.FromMinutes(fDelayTime));
                        lock (pRemediationImp.RemediateSyncOperationsObject)
                        {
                            pRemediationImp.OweReboot = true;
                        }

                        break;
                }

            }

            catch (Exception exp)
            {
                string szLog = string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                                Marshal.GetLastWin32Error(), exp.Message);
                Log4cplus.ERROR_LogMessage(szLog);
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// True only while the worker thread has been started and has not yet finished.
        /// </summary>
        public bool IsLive
        {
            get
            {
                bool bRetVal = false;

                if (m_oWorkingThread != null)
                {
                    if (m_oWorkingThread.IsAlive == true)
                    {
                        bRetVal = true;
                    }
                }

                return bRetVal;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the close-in delay elapses; the timer is disabled
        /// before rebooting, and a failed reboot is only logged.
        /// </summary>
        protected void RebootWindowTimerCallBack(Object sender, ElapsedEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetVal = true;
            try
            {
                string szDebugMessage = string.Format("Info: Windows will Reboot Now!!!");
                Log4cplus.INFO_LogMessage(szDebugMessage);
                m_pDelayRebootTimer.Enabled = false;
                bRetVal = m_pRebootWindowsUtilities.RebootMachine();
                if (bRetVal == false)
                {
                    string szErrMessage = string.Format("Error: Failed to Reboot Windows");
                    Log4cplus.ERROR_LogMessage(szErrMessage);
                }
            }

            catch (Exception exp)
            {
                string szLog = string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                               Marshal.GetLastWin32Error(), exp.Message);
                Log4cplus.ERROR_LogMessage(szLog);
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Fires when the remind-me delay ends: raises the relaunch event so the worker loop shows
        /// the prompt again, then disarms the timer so it fires only once; if disarming fails, the
        /// timer is disposed and its field cleared.
        /// </summary>
        protected void ReLaunchPopUpTimerCallback(Object Obj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            string      szDebugMessage = string.Empty;
            string      szErrMessage = string.Empty;
            bool        bRetVal = true;

            try
            {
                OpenRebootGuiThread pThis = (OpenRebootGuiThread)Obj;
                szDebugMessage = string.Format("Info: Patch Management, remind me message event has been accepted and raising event");
                Log4cplus.INFO_LogMessage(szDebugMessage);
                // Setting the event first means the loop wakes even if the timer change below
                // fails.
                m_pRelaunchLaunchUIEvent.Set();
                
                HandlerHelper handlerHelper = new HandlerHelper();
                bRetVal = handlerHelper.TimerChangeSetting(m_pReLaunchPopUpTimer, m_DisableDueDate, m_DisablePeriodic); // disable the periodic call

                if (bRetVal == false)
                {
                    szErrMessage = string.Format("Error: Patch Management, Remind me later, Failed in TimerChangeSetting!");
                    Log4cplus.ERROR_LogMessage(szErrMessage);
                    m_pReLaunchPopUpTimer.Dispose();
                    m_pReLaunchPopUpTimer = null;
                }
            }

            catch (Exception exp)
            {
                string szLog = string.Format("Exception Occurred, System Error {0}, System Description {1}",
                                                  Marshal.GetLastWin32Error(), exp.Message);
                Log4cplus.ERROR_LogMessage(szLog);
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        // This will find the active console session int
        protected bool BringUpNewConsoleSession(ref int a_iActiveSessionID)
        {
            bool                    bRetVal = true;
            string                  szErrMessage = string.Empty;
            HandlerHelper           pHandlerHelper = null;
            a_iActiveSessionID      = INVALID_UI_SESSION_ID;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                pHandlerHelper               = new HandlerHelper();
                bRetVal                      = pHandlerHelper.GetActiveSessionID(ref a_iActiveSessionID);

                if (bRetVal != true)
                {
                    string szErrMessageComplete = string.Format("Error: Patch Management, Failed to get active session id");
                    Log4cplus.ERROR_LogMessage(szErrMessageComplete);
                    bRetVal = false;
                }

                else
                {
                    if (a_iActiveSessionID == INVALID_UI_SESSION_ID)
                    {
                        string szInfoMessage = string.Format("Info: Patch Management,No Active session found in the machine , windows will not reboot");
                        Log4cplus.INFO_LogMessage(szInfoMessage);
                        bRetVal = false;
                    }
                }
            }

            catch (Exception exp)
            {
                string szLog = string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), exp.Message);
                Log4cplus.ERROR_LogMessage(szLog);
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Reflects the latest session used, which changes after a relaunch into a new console
        /// session.
        /// </summary>
        public uint SessionID
        {
            get
            {
                return m_uiSessionID;
            }
        }

        // the IDispose inteface method implementation
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            if (m_opLaunchRebootFormInterface != null)
            {
                m_opLaunchRebootFormInterface.Dispose();
            }
            if (m_pRebootWindowsUtilities != null)
            {
                m_pRebootWindowsUtilities.Dispose();
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Called by PopUpManager while this instance is registered for pop-up exit events; the
        /// command is set to START_PROCESS and the event is forwarded unchanged to the form
        /// interface.
        /// </summary>
        public void Notify(Int64 DeviceId, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_eSessionManagementCommands = eSessionManagementCommands.START_PROCESS;
            m_opLaunchRebootFormInterface.Notify(DeviceId, iOpcode, ref pData);
            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
