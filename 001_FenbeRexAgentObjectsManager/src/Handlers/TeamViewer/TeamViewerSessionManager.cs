/*
 * Starts the TeamViewer Windows service when a remote session is requested and stops it again
 * after a set time without an active session. Callers queue requests from any thread, and one
 * worker thread, started by Start, handles them in order. For each request the worker starts the
 * service, sets the session password through a COM wrapper unless the engine is the V13 one,
 * reports the result through the callback and arms a repeating timer. The timer only signals an
 * event, so the session checks also run on the worker thread; a check looks for a
 * TeamViewer_Desktop process and counts idle time from the moment none is found. Init must run
 * before Start, and Stop or Dispose ends the worker thread.
 */
using System;
using System.Threading;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer;
using FenbeRex.ZendaNex.SystemCallFactory;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices;
using System.Diagnostics;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines;
using System.Windows.Forms;
using System.Timers;
using System.Collections.Generic;

namespace FenbeRex.AgentObjectsManager.Handlers.TeamViewer
{
    /// <summary>
    /// Remote control with team viewer manager
    /// The session manager is responsible to managing team viewer session
    /// </summary>
    class TeamViewerSessionManager: IDisposable
    {
        //members for receiving new task
        protected Thread m_WorkingThread;
        /// <summary>
        /// Set by Start and cleared by Stop or by the worker when it sees the stop event. The
        /// worker loop runs only while this is true, and Start reads it to avoid starting the
        /// thread twice.
        /// </summary>
        protected bool m_IsOnLine;
        /// <summary>
        /// Index 0 in the worker's wait array. When several events are set at once, WaitAny reports
        /// this one, so shutdown wins over pending work.
        /// </summary>
        protected AutoResetEvent m_StopEvent;

        /// <summary>
        /// Created in Init for the TeamViewerEmbedded name and used for the installed checks. Stop
        /// sets it to null.
        /// </summary>
        protected IEmbeddedServicesEngine m_TeamViewerServicesEngine;

        /// <summary>
        /// This timer stops nothing itself. Each Elapsed tick, one checker interval apart, only
        /// signals m_SessionConnectedCheckerEvent. It is enabled when a session is prepared, and
        /// disabled when the idle interval runs out, when the service is missing or not installed
        /// by FenbeRex, or when preparing fails.
        /// </summary>
        protected System.Timers.Timer m_StopTeamViewerTimer;
        /// <summary>
        /// Index 1 in the wait array. It is an AutoResetEvent, so several ticks that arrive while
        /// the worker is busy collapse into a single check.
        /// </summary>
        protected AutoResetEvent m_SessionConnectedCheckerEvent;

        /// <summary>
        /// Idle time in milliseconds after which the service is stopped: 300000 (five minutes)
        /// unless a positive value is configured.
        /// </summary>
        protected int m_StopTeamViewerInterval;
        protected int m_StopTeamViewerCountdown;
        /// <summary>
        /// Period of the checker timer in milliseconds: 30000 (thirty seconds) unless a positive
        /// value is configured.
        /// </summary>
        protected int m_SessionConnectedcheckerInterval;
        /// <summary>
        /// Describes the service with action Deploy and the TeamViewerEmbedded name. It is passed
        /// to every installed check the engine performs.
        /// </summary>
        protected EmbeddedServiceData m_EmbeddedServiceData;
        /// <summary>
        /// Start point of the idle countdown. It is reset when a session is prepared and when an
        /// active session is seen to end, and it is compared with DateTime.Now on each check that
        /// finds no session.
        /// </summary>
        protected DateTime m_CountdownStartTime = DateTime.MinValue;
        /// <summary>
        /// Whether the previous check saw a TeamViewer_Desktop process. Its change from true to
        /// false is what restarts the idle countdown.
        /// </summary>
        protected bool m_TeamViewerLastActiveSessionStatus;
        /// <summary>
        /// Receives one TeamViewerStartSessionResultDTO per handled request, through Notify.
        /// </summary>
        protected IHandler m_SendResultCallBack;

        /// <summary>
        /// Filled by StartNewTeamViewerSession on the caller's thread and drained by the worker.
        /// Every access happens under a lock on the queue object itself.
        /// </summary>
        protected Queue<TeamViewerSessionDTO> m_NewSessionQueue;
        /// <summary>
        /// Index 2 in the wait array. It is set after each enqueue.
        /// </summary>
        protected AutoResetEvent m_NewSessionEvent;

        /// <summary>
        /// constractor 
        /// </summary>
        public TeamViewerSessionManager()
        {
            // The constructor only logs. Every member that the other methods use is created in
            // Init.
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="AgentConfig"></param>
        /// <returns></returns>
        public Error Init(AgentConfig a_AgentConfig, IHandler a_SendResultCallBack)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            try
            {

                // The worker thread is created here but started only by Start.
                m_WorkingThread = new Thread(new ThreadStart(Run));
                m_StopEvent = new AutoResetEvent(false);
                m_NewSessionEvent = new AutoResetEvent(false);
                m_SendResultCallBack = a_SendResultCallBack;
                //read the stop interval and the session connected checker interval
                error = ReadIntervalFromConfigFile(a_AgentConfig);
                // When the intervals cannot be read, the timer, engine, checker event and queue
                // below stay null and the failed Error is returned. Run and the handlers all
                // depend on those members.
                if (error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to read interval from config file");
                }
                else
                {
                    m_EmbeddedServiceData = new EmbeddedServiceData();
                    m_EmbeddedServiceData.Action = eEmbeddedServiceAction.Deploy;
                    m_EmbeddedServiceData.Name = EmbeddedServicesFactory.eEmbeddedServiceNames.TeamViewerEmbedded.ToString();

                    // AutoReset true makes the timer fire repeatedly. It stays disabled until
                    // HandleNewTeamViewerSession sets its interval and enables it.
                    m_StopTeamViewerTimer = new System.Timers.Timer();
                    m_StopTeamViewerTimer.AutoReset = true;
                    m_StopTeamViewerTimer.Elapsed += SessionConnectedCheckerCallback;
                    m_StopTeamViewerTimer.Enabled = false;

                    // The factory picks the engine class from the service name.
                    // HandleNewTeamViewerSession asks the factory again and tests the type of the
                    // engine it returns.
                    m_TeamViewerServicesEngine = EmbeddedServicesFactory.GenerateEmbeddedServiceEngine(m_EmbeddedServiceData.Name);
                    m_SessionConnectedCheckerEvent = new AutoResetEvent(false);
                    m_NewSessionQueue = new Queue<TeamViewerSessionDTO>();
                }
            }
            catch(Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Start the manager to start work
        /// </summary>
        /// <returns></returns>
        public Error Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            try
            {
                // A second Start while the worker is running only logs a warning and still returns
                // success.
                if (m_IsOnLine)
                {
                    Log4cplus.WARN_LogMessage("The team viewer session manager already running");
                }
                else
                {
                    // The flag is set before the thread starts, because Run exits at once if it
                    // finds the flag false.
                    m_IsOnLine = true;
                    m_WorkingThread.Start();
                }
            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;

        }


 

        /// <summary>
        /// Stop the manager
        /// </summary>
        /// <returns></returns>
        public Error Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            try
            {
                // Two steps end Run together: the event wakes a WaitAny that is blocked, and the
                // cleared flag ends the do-while if the worker is inside a handler at that moment.
                m_IsOnLine = false;
                m_StopEvent.Set();
                // Stopping the service here is subject to the same installed-by-FenbeRex checks as
                // the idle stop.
                StopTeamViewerService();

                if (m_StopTeamViewerTimer != null)
                {
                    // Disabling the timer stops ticks from setting the checker event once the
                    // worker is gone.
                    m_StopTeamViewerTimer.Enabled = false;
                }
                if (m_TeamViewerServicesEngine != null)
                {
                    m_TeamViewerServicesEngine = null;
                }
                // The worker gets one second to leave Run. If it is still inside a handler after
                // that, the thread is aborted.
                if (m_WorkingThread.Join(1000)==false)
                {
                    Log4cplus.ERROR_LogMessage("Thread not responds to stop event, call abort");
                    m_WorkingThread.Abort();
                }
            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Main working function the threads running here until Stop function be called
        /// the function observe three events: the STOP event, the session connected checker event and the new session event
        /// </summary>
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            WaitHandle[] observedEventsArray = null;
            int eventHandler = 0;

            try
            {
                // The order of the handles matters. WaitAny returns the lowest index among the
                // signaled handles, so stop comes before a checker tick, and a checker tick comes
                // before a new session.
                observedEventsArray = new WaitHandle[] { m_StopEvent, m_SessionConnectedCheckerEvent, m_NewSessionEvent };
                do
                {
                    if (!m_IsOnLine)
                    {
                        //if scheduler doesn't work yet, quit
                        break;
                    }

                    // Blocks with no timeout, so the thread does nothing until one of the three
                    // events is set.
                    eventHandler = WaitHandle.WaitAny(observedEventsArray);
                    switch (eventHandler)
                    {
                        case 0:     // Stop working event
                            m_IsOnLine = false;
                            Log4cplus.INFO_LogMessage("Stop event occurred");
                            break;
                        // Set by the timer callback once every m_SessionConnectedcheckerInterval
                        // milliseconds while the timer is enabled.
                        case 1:
                            HandleSessionConnectedChecker();
                            break;
                        // One signal can stand for several queued requests, because an
                        // AutoResetEvent does not count how often it was set.
                        // HandleNewSessionEvent therefore drains the whole queue.
                        case 2:
                            HandleNewSessionEvent();
                            break;
                    }
                } while (m_IsOnLine);

            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Stops the service only when it is installed and the FenbeRex registry marker confirms
        /// the installation. Otherwise it returns success without doing anything.
        /// </summary>
        public Error StopTeamViewerService()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = null;

            try
            {
                error = new Error();
                // Decides installation through the engine but ownership through the registry
                // marker read by IsInstalledByFenberex. StartTeamViewerService asks the engine for
                // both.
                if (!m_TeamViewerServicesEngine.IsEmbeddedServiceInstalled(m_EmbeddedServiceData))
                {
                    Log4cplus.INFO_LogMessage("The Team Viewer not found or not installed by FenbeRex therefore the services can not be stooped");
                }
                else if (!IsInstalledByFenberex())
                {
                    Log4cplus.Persistent_LogMessage(string.Format("The TeamViewer not installed by FenbeRex"));
                }
                else
                {
                    // The service name is passed as a literal here and again for the start type.
                    // The start type is changed only after a successful stop; a failed stop is
                    // returned as it is.
                    error = ServiceControlNetInterface.StopService("TeamViewer", true, null);
                    if(!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to stop windows Service {0}", "TeamViewer"));
                    }
                    else
                    {
                        // A manual start type keeps Windows from starting the service at boot. A
                        // failure here is only a warning, and Reset turns the result back into
                        // success.
                        error = ExternalCallServiceControlInterface.SetServiceStartType("TeamViewer", ExternalCallServiceControlInterface.eServiceStartType.manual);
                        if (!error.Success)
                        {
                            Log4cplus.WARN_LogMessage("Failed to set service startup type");
                            error.Reset();
                        }
                    }
                }

            }
            catch(Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }




        /// <summary>
        /// Reads the Installed_By_FenbeRex value under HKLM. A missing key, or a value other than
        /// eInstalledbyFenbeRex.installed, gives false. A caught exception falls through to the final
        /// return.
        /// </summary>
        private bool IsInstalledByFenberex()
        {
            ISystemCall systenCall = null;
            Microsoft.Win32.RegistryKey teamViewerFenberexKey = null;
            string installedByFenbeRex;
            Error error = new Error();

            try
            {
                // The system call object comes from a singleton factory and carries the registry
                // calls used below.
                systenCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                CSingleton<SharedMemoryForEmbeddedServices>.CreateInstance();
                // A null key means the path is absent, which counts as not installed by FenbeRex.
                teamViewerFenberexKey = systenCall.LocalMachineOpenSubKey("SOFTWARE\\FenbeRex\\SAEmbeddedServices\\TeamViewer\\", true);
                if (teamViewerFenberexKey == null)
                {
                    Log4cplus.WARN_LogMessage(string.Format("The path agent embedded services in registry is not found {0}", "SOFTWARE\\FenbeRex\\SAEmbeddedServices\\TeamViewer\\"));
                    return false;
                }

                // "unknown" is the default when the value is missing, so a missing value fails the
                // comparison below.
                installedByFenbeRex = (string)systenCall.RegistryGetValue(teamViewerFenberexKey, "Installed_By_FenbeRex", "unknown");
                Log4cplus.INFO_LogMessage(string.Format("The value in registry {0} is {1}", "Installed_By_FenbeRex", installedByFenbeRex));
                // The stored text must equal the enum member's name exactly, compared as an
                // ordinal string.
                if (string.IsNullOrEmpty(installedByFenbeRex) ||
                    installedByFenbeRex != SharedMemoryForEmbeddedServices.eInstalledbyFenbeRex.installed.ToString())
                {
                    Log4cplus.Persistent_LogMessage(string.Format("The TeamViewer is not installed by FenbeRex"));
                    return false;
                }
            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                // Runs on every path, including the early returns, so an opened key is always
                // closed.
                if (teamViewerFenberexKey != null)
                {
                    systenCall.RegisteryClose(teamViewerFenberexKey);
                }
            }
           
            return true;
        }

        /// <summary>
        /// Makes sure the TeamViewer service runs before a session is prepared. On each failure
        /// path it writes a readable reason into the result DTO, which is later sent to the server.
        /// Running or StartPending count as success and nothing is done. Stopped leads to
        /// StartService. Any other state is reported as an error without trying to start.
        /// </summary>
        protected Error StartTeamViewerService(TeamViewerStartSessionResultDTO a_TeamViewerStartSessionResultDTO)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            ExternalCallServiceControlInterface.ServiceState status = ExternalCallServiceControlInterface.ServiceState.Undefined;

            try
            {
                // Both installed and FenbeRex ownership are decided by the engine here, not by the
                // registry marker that StopTeamViewerService reads.
                if (!m_TeamViewerServicesEngine.IsEmbeddedServiceInstalled(m_EmbeddedServiceData)
                    || !m_TeamViewerServicesEngine.IsEmbeddedServiceInstalledByFenbeRex(m_EmbeddedServiceData))
                {
                    // SetError turns the result into a failure carrying this text.
                    // HandleNewTeamViewerSession reacts to that failure by calling
                    // StopTeamViewerService and disabling the timer.
                    error.SetError(0,"The Team Viewer not found or not installed by FenbeRex therefore the can not start the remote control session");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    a_TeamViewerStartSessionResultDTO.ErrorDescription = error.FenbeRexErrorDescription;
                }
                else
                {
                    // status is filled through ref and is only meaningful when this call succeeds.
                    error = ExternalCallServiceControlInterface.GetServiceStatus("TeamViewer", ref status);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to get service status {0}", "TeamViewer"));
                        a_TeamViewerStartSessionResultDTO.ErrorDescription = string.Format("Failed to get the team viewer service status, Description {0}",error.FenbeRexErrorDescription);
                    }
                    else if (status == ExternalCallServiceControlInterface.ServiceState.StartPending ||
                        status == ExternalCallServiceControlInterface.ServiceState.Running)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("The service {0} is running", "TeamViewer"));
                    }
                    else if (status != ExternalCallServiceControlInterface.ServiceState.Stopped)
                    {
                        error.SetError(0,string.Format("The service {0} status is {1}, can't not start it", "TeamViewer", status.ToString()));
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        a_TeamViewerStartSessionResultDTO.ErrorDescription = string.Format("Failed to start the team viewer service, Description {0}", error.FenbeRexErrorDescription);
                    }
                    else
                    {
                        error = ExternalCallServiceControlInterface.StartService("TeamViewer");
                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to start service {0}", "TeamViewer"));
                            a_TeamViewerStartSessionResultDTO.ErrorDescription = string.Format("Failed to start the team viewer service, Description {0}", error.FenbeRexErrorDescription);
                        }
                    }
                }
 
            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Handle session connected checker, 
        /// if an active session was found mark the session as active
        /// if the active session has ended start the countdown to the designated interval, 
        /// if the countdown time had been elapsed stop the team viewer service 
        /// </summary>
        protected void HandleSessionConnectedChecker()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            DateTime now = DateTime.MinValue;
            TimeSpan timeDif = TimeSpan.MinValue;

            try
            {
                // Runs on the worker thread once per timer tick and chooses one of four branches:
                // service gone, session active, session just ended, or idle countdown.
                if (!m_TeamViewerServicesEngine.IsEmbeddedServiceInstalled(m_EmbeddedServiceData)
                    || !m_TeamViewerServicesEngine.IsEmbeddedServiceInstalledByFenbeRex(m_EmbeddedServiceData))
                {
                    error.SetError(0, "The Team Viewer not found or not installed by FenbeRex therefore the Session must end now");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                    // If the service is no longer installed, or not installed by FenbeRex, the
                    // checker stops itself. The service is not stopped here.
                    m_StopTeamViewerTimer.Enabled = false;
                    Log4cplus.Persistent_LogMessage("The team viewer session has ended");
                }
                else if (IsTeamViewerHaveActiveSession())
                {
                    if (m_TeamViewerLastActiveSessionStatus == false)
                    {
                        Log4cplus.Persistent_LogMessage("New team viewer session started");
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage("The Team Viewer session continued");
                    }

                    m_TeamViewerLastActiveSessionStatus = true;
                }
                else if (m_TeamViewerLastActiveSessionStatus)
                {
                    m_TeamViewerLastActiveSessionStatus = false;
                    m_CountdownStartTime = DateTime.Now;
                    m_StopTeamViewerCountdown = m_StopTeamViewerInterval;
                    Log4cplus.Persistent_LogMessage(string.Format("The Team Viewer session has ended, Start to waite for {0} before stoping the service", TimeSpan.FromMilliseconds(m_StopTeamViewerInterval).TotalMinutes));
                }
                else
                {
                    // This branch is also reached when nobody ever connected; the countdown then
                    // runs from the time set when the session was prepared. Example with the
                    // defaults: a session that ends at time T restarts the countdown at T. Ticks
                    // every 30 s find timeDif below 300000 ms until T+300 s, and the first tick at
                    // or after that point stops the service.
                    timeDif = DateTime.Now - m_CountdownStartTime;
                    if (timeDif.TotalMilliseconds >= m_StopTeamViewerInterval)
                    {
                        error = StopTeamViewerService();
                        if(!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to stop team viewer service");
                        }
                        // The timer is disabled even when stopping failed. Checks stay off until
                        // the next successful session request enables the timer again.
                        m_StopTeamViewerTimer.Enabled = false;
                        Log4cplus.Persistent_LogMessage(string.Format("The team viewer have not received new session in the last {0} minutes stop the team viewer service ", TimeSpan.FromMilliseconds(m_StopTeamViewerInterval).TotalMinutes));
                    }
                }
            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Detects an active session only by the presence of processes named TeamViewer_Desktop;
        /// one such process or several give the same result. When an exception is caught it returns
        /// false, which the checker treats as no session.
        /// </summary>
        protected bool IsTeamViewerHaveActiveSession()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            bool teamViewerHaveActiveSessions = false;
            Process[] teamViewerSessions = null;

            try
            {
                teamViewerSessions = Process.GetProcessesByName("TeamViewer_Desktop");
                if (teamViewerSessions == null || teamViewerSessions.Length == 0)
                {
                    teamViewerHaveActiveSessions = false;
                }
                else
                {
                    teamViewerHaveActiveSessions = true;
                }

            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return teamViewerHaveActiveSessions;
        }

        /// <summary>
        /// Time out callback for the time out timer, only set the session connected checker event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void SessionConnectedCheckerCallback(Object sender, ElapsedEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            DateTime now = DateTime.MinValue;
            TimeSpan timeDif = TimeSpan.MinValue;
            
            try
            {
                // Elapsed runs on a thread-pool thread. Only signaling an event here keeps every
                // session state change on the worker thread, which also handles new requests.
                m_SessionConnectedCheckerEvent.Set();

            }
            catch(Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }



        /// <summary>
        /// Reads both intervals, in milliseconds, from the EmbeddedServicesHandler section, with
        /// the given defaults as fallback. Zero or negative values are replaced by the default.
        /// After a normal return both intervals are positive, and the result carries an error only
        /// when an exception was caught.
        /// </summary>
        protected Error ReadIntervalFromConfigFile(AgentConfig a_AgentConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            try
            {
                // Example: a configured value of 0 or -5 becomes 300000 ms, which the log messages
                // show as 5 minutes.
                m_StopTeamViewerInterval = ConfigurationHelper.GetPropertiesValueAsNumber(a_AgentConfig, "EmbeddedServicesHandler", "StopTeamViewerInterval", 300000);
                if (m_StopTeamViewerInterval <=0)
                {
                    Log4cplus.WARN_LogMessage(string.Format("The stop team viewer interval have illegal value set to default value {0}", 300000));
                    m_StopTeamViewerInterval = 300000;
                }

                m_SessionConnectedcheckerInterval = ConfigurationHelper.GetPropertiesValueAsNumber(a_AgentConfig, "EmbeddedServicesHandler", "SessionConnectedcheckerInterval", 30000);
                if (m_SessionConnectedcheckerInterval <= 0)
                {
                    Log4cplus.WARN_LogMessage(string.Format("The session connected checker interval have illegal value set to default value {0}", 30000));
                    m_SessionConnectedcheckerInterval = 30000;
                }


            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

        
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Can be called from any thread. It only queues the request and wakes the worker, so the
        /// returned Error reflects the queueing alone. Whether TeamViewer became ready reaches the
        /// server later, through the callback.
        /// </summary>
        public Error StartNewTeamViewerSession(TeamViewerSessionDTO a_TeamViewerSessionDTO)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error error = new Error();

            try
            {
                lock(m_NewSessionQueue)
                {
                    m_NewSessionQueue.Enqueue(a_TeamViewerSessionDTO);
                   
                }
                // Set outside the lock. If the worker has already drained this request, the extra
                // wake finds the queue empty and returns.
                m_NewSessionEvent.Set();
            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Drains the queue one request at a time. The lock is held only for the dequeue, so
        /// callers can add requests while one is being handled.
        /// </summary>
        protected void HandleNewSessionEvent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            int newSessionCount=0;

            try
            {
                do
                {

                    TeamViewerSessionDTO newSession = null;
                    lock (m_NewSessionQueue)
                    {
                        if(m_NewSessionQueue.Count > 0)
                        {
                            newSession = m_NewSessionQueue.Dequeue();
                            // The remaining count is read under the lock. Example: with three
                            // queued, the counts after each dequeue are 2, 1 and 0, so one call
                            // handles all three. On an empty queue newSession stays null, the
                            // count stays 0 and the loop ends.
                            newSessionCount = m_NewSessionQueue.Count;
                        }
                    }
                    if (newSession != null)
                    {
                        HandleNewTeamViewerSession(newSession);
                    }

                } while (newSessionCount > 0);
                
            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Creates the COM wrapper with the request's token and hands it back through ref, so the
        /// caller can set the password and then dispose it. On success it also clears the
        /// active-session flag and restarts the countdown, so the idle interval runs from this
        /// moment even if nobody connects.
        /// </summary>
        protected Error PrepareTeamViewerComWrapper(TeamViewerSessionDTO a_TeamViewerSessionDTO, ref TeamViewerComWrapper a_TeamViewerComWrapper, TeamViewerStartSessionResultDTO  a_TeamViewerStartSessionResultDTO)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();

            try
            {

                a_TeamViewerComWrapper = new TeamViewerComWrapper();
                error = a_TeamViewerComWrapper.Init(a_TeamViewerSessionDTO.TeamViewerToken);
                if (error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init team viewer com");
                    a_TeamViewerStartSessionResultDTO.ErrorDescription = string.Format("Failed to init team viewer com object, Description {0}", error.FenbeRexErrorDescription);
                }
                else
                {
                    m_TeamViewerLastActiveSessionStatus = false;
                    m_CountdownStartTime = DateTime.Now;
                }

            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        /// <summary>
        /// Start the team viewer service, prepare the team viewer for the new session
        /// and start the timer that checks whether the session is connected.
        /// The result is always sent to the server, on failure the team viewer service is stopped
        /// </summary>
        protected void HandleNewTeamViewerSession(TeamViewerSessionDTO a_TeamViewerSessionDTO)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            TeamViewerStartSessionResultDTO teamViewerStartSessionResultDTO = null;
            AgentConfig agentConfig = null;
            RetrieveAssetIdFromServer retrieveAssetIdFromServer = null;
            TeamViewerComWrapper teamViewerComWrapper = null;

            try
            {
                // The result carries the request id together with the account and asset id of this
                // agent, both read from singletons.
                agentConfig = CSingleton<AgentConfig>.CreateInstance();
                retrieveAssetIdFromServer = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();
                teamViewerStartSessionResultDTO = new TeamViewerStartSessionResultDTO();
                teamViewerStartSessionResultDTO.RequestId = a_TeamViewerSessionDTO.RequestId;
                teamViewerStartSessionResultDTO.AccountId = agentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                teamViewerStartSessionResultDTO.AssetId = retrieveAssetIdFromServer.MachineID;

                // A new engine is created here only so that its type can be tested. Despite the m_
                // prefix it is a local variable.
                IEmbeddedServicesEngine m_TeamViewerServicesEngineV13 = EmbeddedServicesFactory.GenerateEmbeddedServiceEngine(EmbeddedServicesFactory.eEmbeddedServiceNames.TeamViewerEmbedded.ToString());

                error = StartTeamViewerService(teamViewerStartSessionResultDTO);
                if (error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to start the team viewer service");
                }
                else
                {
                    // This is an exact type check. For the V13 engine no token or password is
                    // applied; only the session flag and the countdown are reset, as
                    // PrepareTeamViewerComWrapper does on the other path.
                    if(m_TeamViewerServicesEngineV13.GetType() == typeof(TeamViewerEmbeddedServicesEngineV13))
                    {
                        m_TeamViewerLastActiveSessionStatus = false;
                        m_CountdownStartTime = DateTime.Now;
                    }
                    else
                    { 
                        error = PrepareTeamViewerComWrapper(a_TeamViewerSessionDTO,ref teamViewerComWrapper, teamViewerStartSessionResultDTO);
                        if (error.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to prepare team viewer com");
                        }
                        else
                        {
                            error = teamViewerComWrapper.SetTeamViewerPassword(a_TeamViewerSessionDTO.Password);
                            if (error.Success == false)
                            {
                                teamViewerStartSessionResultDTO.ErrorDescription = string.Format("Failed to set password into team viewer, Description {0}", error.FenbeRexErrorDescription);
                                Log4cplus.ERROR_LogMessage("Failed to set password into team viewer");
                            }
                        }
                    }

                    // error is successful here only if every earlier step worked. Only then is the
                    // timer armed and TeamViewerReady set to true.
                    if (error.Success)
                    {
                        // Timer interval, for getting the session connected
                        lock (this)
                        {
                            m_StopTeamViewerCountdown = m_StopTeamViewerInterval;
                            // The interval is set before the timer is enabled, so the first check
                            // comes one checker interval after the session is prepared.
                            m_StopTeamViewerTimer.Interval = m_SessionConnectedcheckerInterval;
                            m_StopTeamViewerTimer.Enabled = true;
                        }

                        teamViewerStartSessionResultDTO.TeamViewerReady = true;
                        Log4cplus.Persistent_LogMessage("Starting to wait to team viewer new session");
                    }
                }

                
            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                teamViewerStartSessionResultDTO.TeamViewerReady = false;
                teamViewerStartSessionResultDTO.ErrorDescription = string.Format("Unexpected exception occurred: description: {0}", error.BuildErrorReport());
            }
            finally
            {
                // Runs whether the steps succeeded, failed or threw, so each request sends exactly
                // one result. TeamViewerReady is set true only in the success branch.
                SendTaskResultToServer(teamViewerStartSessionResultDTO);
                if(!error.Success)
                {
                    // A failed request stops the service, subject to the same ownership checks,
                    // and disables the timer. This also ends idle checks for any session armed
                    // earlier.
                    StopTeamViewerService();
                    m_StopTeamViewerTimer.Enabled = false;
                }


                // The wrapper is disposed on every path, so it never outlives the request.
                if (teamViewerComWrapper != null)
                {
                    teamViewerComWrapper.Dispose();
                    teamViewerComWrapper = null;
                }

            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Passes the DTO to Notify as an object by ref, with event ID
        /// SAHW_TEAM_VIEWER_START_SESSION_RESULT. An exception from the callback is logged and not
        /// thrown on, so the finally block in HandleNewTeamViewerSession still goes on to its
        /// cleanup.
        /// </summary>
        protected void SendTaskResultToServer(TeamViewerStartSessionResultDTO a_TeamViewerStartSessionResultDTO)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            object results = null;

            try
            {
                results = a_TeamViewerStartSessionResultDTO;
                m_SendResultCallBack.Notify(eSAHWEventID.SAHW_TEAM_VIEWER_START_SESSION_RESULT, ref results);
            }
            catch (Exception e)
            {
                error.SetError(e);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Calls Stop, which stops the service under its checks and ends the worker, then releases
        /// the timer. Setting the timer to null lets a repeated Dispose skip that step.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Stop();

            if (m_StopTeamViewerTimer != null)
            {
                m_StopTeamViewerTimer.Close();
                m_StopTeamViewerTimer.Dispose();
                m_StopTeamViewerTimer = null;
            }

            

            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
