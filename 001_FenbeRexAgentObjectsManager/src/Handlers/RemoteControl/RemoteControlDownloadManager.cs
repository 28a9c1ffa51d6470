/*
 * Keeps a remote control component installed and up to date by polling on a timer. Init connects a
 * System.Timers.Timer to Run, and Start enables it. On each tick, Run checks whether the feature
 * is enabled in configuration. It then derives a status from the ModularComponents\RemoteControl
 * folder and the Windows service, and either installs the component, registers only the service,
 * or asks the server whether a newer version exists. Server version queries go out through the
 * base handler's Notify and block until OnServerResponse or Stop signals an event. New packages
 * are downloaded, unzipped, checked for protocol version 1 in a separate AppDomain and registered
 * as a service. Upgrades are guarded by a backup in the temp folder, and polling stops once a tick
 * succeeds with status eReady.
 */
#region Using
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Policy;
using System.Security.Permissions;
using System.Threading;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.TransactionFileHelper;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using Newtonsoft;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.SystemCallFactory;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines;
#endregion

namespace FenbeRex.AgentObjectsManager.Handlers.RemoteControl
{
    /// <summary>
    /// Derives from MarshalByRefObject, so callers in another AppDomain reach this instance through
    /// a proxy. Init must run before Start, Stop or any tick, because the timer and both events are
    /// created only there.
    /// </summary>
    internal class RemoteControlDownloadManager : MarshalByRefObject
    {
        #region Const

        /// <summary>
        /// File name of the downloaded package in the component folder and of its copy in the
        /// scratch folder. The download's finally deletes the file of this name from the component
        /// folder.
        /// </summary>
        private const string RC_INSTALL_FILE = "install.zip";
        /// <summary>
        /// Timer period in milliseconds, so a tick runs about every 10 seconds. Run writes it back
        /// into the timer at the start of each tick.
        /// </summary>
        private const int WAITING_CYCLE = 10000;
        /// <summary>
        /// Command-line argument registered with the service executable when the service is
        /// created.
        /// </summary>
        private const string REMOTECONTROL_CMD_PARAM = "-service";
        /// <summary>
        /// Service name used to test for, stop, delete and create the Windows service. Every check
        /// in this class finds the service only by this exact name.
        /// </summary>
        private const string REMOTECONTROL_SERVICE_NAME = "FenbeRexRCC Remote";
        private const string REMOTECONTROL_SERVICE_DISPLAY_NAME = "FenbeRexRCC Remote";
        /// <summary>
        /// Joined with REMOTECONTROL_FOLDER_NAME below to form ModularComponents\RemoteControl
        /// beside the running assembly. This is the one folder where the component is installed,
        /// checked, backed up and removed.
        /// </summary>
        private const string MODULARCOMPONENTS_PATH_NAME = "ModularComponents";
        private const string REMOTECONTROL_FOLDER_NAME = "RemoteControl";
        /// <summary>
        /// Component name sent both in the server version request and in the download command.
        /// </summary>
        private const string REMOTE_CONTORL_COMPONENT = "RemoteControl";
        /// <summary>
        /// Subfolder of the system temp folder used as scratch space for each extraction. It is
        /// deleted after every extraction.
        /// </summary>
        private const string TEMP_FOLDER_NAME = "TempRemortControl";
        /// <summary>
        /// Assembly whose file version counts as the local component version and which is loaded to
        /// read the protocol version.
        /// </summary>
        private const string INTERFACE_DLL_FILE_NAME = "RemoteControlInterface.dll";
        /// <summary>
        /// Full type name looked up by reflection in the interface assembly. The lookup is case
        /// sensitive, so the casing must match the assembly exactly.
        /// </summary>
        private const string LAUNCH_REMOTECONTROL_OBJ_TYPE = "Fenberex.ModularComponents.RemoteControlInterface.LaunchRemoteControl";
        private const string GET_PROTOCOL_VERSION_FUNC = "GetProtocolVersion";
        /// <summary>
        /// The only protocol version accepted. A package that reports any other value fails
        /// validation and is removed.
        /// </summary>
        private const int REMOTECONTROL_PROTOCOLVERSION = 1;

        #endregion

        #region member

        /// <summary>
        /// Set by Start and cleared by Stop or by Run once the component is ready. Stop returns
        /// early when it is false.
        /// </summary>
        private bool m_IsOnLine;
        /// <summary>
        /// Current status. RemoteControlStatus reads and writes it under m_SyncObject, but several
        /// methods below assign this field directly.
        /// </summary>
        private eRemoteControlStatus m_eRemoteControlStatus;
        /// <summary>
        /// Lock object guarding the status field through the property.
        /// </summary>
        private object m_SyncObject;
        /// <summary>
        /// A System.Timers.Timer whose Elapsed event calls Run on a pool thread every WAITING_CYCLE
        /// milliseconds while enabled.
        /// </summary>
        private System.Timers.Timer m_DownloadThread;
        /// <summary>
        /// Signalled by Stop to end a wait on the server response, and also passed to the download
        /// call. As an AutoResetEvent it stays signalled until one wait consumes it.
        /// </summary>
        private AutoResetEvent m_stopEvent;
        private Handler m_BaseHandler;
        /// <summary>
        /// Signalled by OnServerResponse once m_ComponentlVersionResponse holds a result.
        /// SyncOnServerResponse waits on it.
        /// </summary>
        private AutoResetEvent m_ServerResultEvent;
        /// <summary>
        /// Result of the latest server version request. The callback fills it in, and the
        /// requesting thread reads it after the wait returns.
        /// </summary>
        private ComponentlVersionResponse m_ComponentlVersionResponse;
        /// <summary>
        /// Abstraction used for folder, file, temp path, version and Windows service operations.
        /// </summary>
        private ISystemCall m_ISystemCall;
        /// <summary>
        /// Unzip routine supplied to Init. It receives the path of the zip copy in the scratch
        /// folder and returns an Error.
        /// </summary>
        private UnZipDlegate m_UnZipDlegate;
        private String m_RemoteControServiceDesc; 
        /// <summary>
        /// Static, so Run bodies of every instance in the process are serialised. This includes
        /// overlapping ticks of one timer when a tick lasts longer than the interval.
        /// </summary>
        private static object m_Synchronize = new object();

        #endregion

        #region CTOR

        /// <summary>
        /// Starts with status eNotFound and gets the system call object. The timer and the events
        /// are created later, in Init.
        /// </summary>
        public RemoteControlDownloadManager()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_SyncObject = new Object();
            m_eRemoteControlStatus = eRemoteControlStatus.eNotFound;
            m_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();


            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Locked access to the status, so timer threads and outside callers exchange a whole
        /// value.
        /// </summary>
        public eRemoteControlStatus RemoteControlStatus
        {
            get
            {
                eRemoteControlStatus eTempRemoteControlStatus = eRemoteControlStatus.eNotFound;

                
                lock (m_SyncObject)
                {
                    eTempRemoteControlStatus = m_eRemoteControlStatus;                    
                }
                return eTempRemoteControlStatus;

            }
            set
            {
                lock (m_SyncObject)
                {                    
                    m_eRemoteControlStatus = value;
                }
            }
        }
        #endregion

        #region Public API

        /// <summary>
        /// Init
        /// </summary>
        public Error Init(String a_RemoteControServiceDesc ,Handler a_BaseHandler ,UnZipDlegate a_UnZipDlegate)
        {
            Log4cplus.DEBUG_LogMessage("Enter");   

            Error Err = null;

            // Both events start unsignalled and the timer starts disabled, so nothing runs until
            // Start. A second Init replaces the timer and events held in the fields.
            try
            {
                Err = new Error();
                
                m_RemoteControServiceDesc = a_RemoteControServiceDesc ;

                m_stopEvent = new AutoResetEvent(false);
                m_ServerResultEvent = new AutoResetEvent(false);
                m_DownloadThread = new System.Timers.Timer();
                // Each Elapsed event runs Run. With AutoReset at its default, the timer keeps
                // firing until it is disabled.
                m_DownloadThread.Elapsed +=new System.Timers.ElapsedEventHandler(Run);               
                m_DownloadThread.Interval = WAITING_CYCLE;
                m_DownloadThread.Enabled = false;
                m_BaseHandler = a_BaseHandler;
                m_UnZipDlegate = a_UnZipDlegate;
            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());

            }


            Log4cplus.DEBUG_LogMessage("Leave");       
        
            return Err;
        }

        /// <summary>
        /// Start
        /// </summary>
        public Error Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error Err = new Error();

            try
            {

                // A second Start while the timer is enabled only logs and returns success.
                if (m_DownloadThread.Enabled)
                {

                    Log4cplus.INFO_LogMessage("The remote control download manager already started");
                    return Err;
                }

                // The first tick arrives one interval (10 s) after this, not immediately.
                m_DownloadThread.Enabled = true;
                m_DownloadThread.Start();
                // Marks the manager online so that a later Stop goes ahead.
                m_IsOnLine = true;

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());

            }



            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;
        }
        /// <summary>
        /// Stop
        /// </summary>
        public Error Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error Err = new Error();
            try
            {
                // Nothing to do if Start never ran or if Run already turned polling off after
                // reaching eReady.
                if (!m_IsOnLine)
                {

                    Log4cplus.INFO_LogMessage("The remote control download manager already stoped");
                    return Err;
                }
                m_IsOnLine = false;

                // The stop event is signalled first so a Run blocked in SyncOnServerResponse wakes
                // up and abandons its tick. Disabling the timer only prevents new ticks; it does
                // not end a Run already in progress.
                m_stopEvent.Set();
                m_DownloadThread.Enabled = false;
                m_DownloadThread.Stop();

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());

            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return Err;
        }

        #endregion


        #region Privte API

        /// <summary>
        /// Start thread 
        /// </summary>

        private void Run(Object source, System.Timers.ElapsedEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");


            Error Err = new Error();

            eRemoteControlStatus remoteControlStatus = eRemoteControlStatus.eNotFound;

            String ServiceFileExePath = null;                                                             

            try
            {

                // The static lock is held for the whole tick, so the install, upgrade and service
                // steps of overlapping ticks never interleave.
                lock (m_Synchronize)
                {

                    {
                        // Setting Interval on an enabled System.Timers.Timer restarts its
                        // countdown, so the next tick is measured from this point.
                        m_DownloadThread.Interval = WAITING_CYCLE;

                        // Reads the enabledremotecontrol property of RcLauncherHandler on every
                        // tick, with 0 as the default. A value of 0 skips the tick. Because the
                        // status is not eReady in that case, the finally leaves the timer running,
                        // and enabling the property later takes effect on a following tick.
                        if (ConfigurationHelper.GetPropertiesValueAsNumber(CSingleton<AgentConfig>.CreateInstance(), "RcLauncherHandler", "EnabledRemoteControl".ToLower(), 0) == 0)
                        {

                            Log4cplus.INFO_LogMessage("The remote control is not enable, skip on download");
                            return;
                        }

                        // Refreshes the status from the folder and the service manager before
                        // choosing an action.
                        Err = GetRemoteControlState();
                        if (!Err.Success)
                        {

                            Log4cplus.ERROR_LogMessage("Failed to get remote control state");
                            return;
                        }

                        remoteControlStatus = this.RemoteControlStatus;

                        // Worked cases: a missing folder gives eNotFound and a full install. A
                        // folder without the service gives eWindowsServiceNotFound, and only the
                        // service is created. Folder and service together give eReady and a
                        // version check against the server.
                        switch (remoteControlStatus)
                        {
                            case eRemoteControlStatus.eReady:
                                {
                                    Log4cplus.Persistent_LogMessage("The remote control is ready to use");

                                    // When the server reports no newer version, this succeeds
                                    // while the status stays eReady, so the finally below stops
                                    // polling.
                                    Err = UpgradeRemoteControlComponent();

                                    break;
                                }

                            case eRemoteControlStatus.eNotFound:
                                {

                                    Log4cplus.Persistent_LogMessage("The Remote Control is not found");

                                    // If this fails, Prepare removes what it put down and leaves
                                    // eNotFound, so the next tick tries the whole install again.
                                    Err = InstallRemoteControl();
                                    break;
                                }
                            case eRemoteControlStatus.eWindowsServiceNotFound:
                                {

                                    Log4cplus.Persistent_LogMessage(String.Format("The Remote Control windows Service is to add to the service manager"));



                                    // The service is pointed at the existing component folder. The
                                    // status is not changed here, so the next tick's state check
                                    // finds the service, moves to eReady and runs the version
                                    // check.
                                    ServiceFileExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), MODULARCOMPONENTS_PATH_NAME + "\\" + REMOTECONTROL_FOLDER_NAME);                                
                                    
                                    Err = InstallRemoteControlWindowsService(ServiceFileExePath);

                                    if (!Err.Success)
                                    {
                                        Log4cplus.ERROR_LogMessage(String.Format("Failed to install remote control windows service"));

                                        break;
                                    }

                                    break;
                                }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Err.SetError(ex);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }
            finally
            {
                // Runs on every exit, including the early returns inside the lock. Polling stops
                // only when the tick succeeded and the status is eReady. Any failure or other
                // status leaves the timer running, so the work is retried WAITING_CYCLE ms later.
                // Clearing m_IsOnLine turns a later Stop into a no-op, while Start can enable the
                // timer again.
                if ((Err.Success) && (this.RemoteControlStatus == eRemoteControlStatus.eReady))
                {
                    m_DownloadThread.Enabled = false;
                    m_IsOnLine = false;
                }
            }

           
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Get remote control state
        /// </summary>      
        private Error GetRemoteControlState()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error Err = new Error();

            eRemoteControlStatus remoteControlStatus = eRemoteControlStatus.eNotFound;

            String tempPath = null;

            try
            {
                tempPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), MODULARCOMPONENTS_PATH_NAME + "\\" + REMOTECONTROL_FOLDER_NAME);

                // A missing folder means nothing is installed, whatever the service manager
                // reports. The service is checked only after the folder is found.
                if (!m_ISystemCall.DirectoryExists(tempPath))
                {
                    Log4cplus.INFO_LogMessage("The Remote Control folder is not exists, the remote control will not be available.");
                    remoteControlStatus = eRemoteControlStatus.eNotFound;
                    return Err;
                }

                if (!m_ISystemCall.IsWindowsServiceinstalled(REMOTECONTROL_SERVICE_NAME))
                {

                    Log4cplus.INFO_LogMessage("The remote control service not found on the local machine");
                    remoteControlStatus = eRemoteControlStatus.eWindowsServiceNotFound;
                    return Err;
                }
                
                // Ready means only that both the folder and the service exist. Neither the
                // protocol nor the version is checked here.
                remoteControlStatus = eRemoteControlStatus.eReady;

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());

            }
            finally
            {
                // The finally always publishes the local result. An exception before the checks
                // finish therefore leaves the status at eNotFound.
                this.RemoteControlStatus = remoteControlStatus;
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;
        }

        /// <summary>
        /// IsNeedtoUpgrade Verify
        /// </summary>      
        private Error IsNeedtoUpgradeRemoteControlComponent(String a_RemoteControlInterfacePath, ref bool a_IsNeedtoUpgrade, ref String a_LocalComponentVersion, ref String a_ServerComponentVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = null;
            
            String[] ServerComponentVersionPars = null;
            String[] LocalComponentVersionPars = null;


            try
            {
                // Gets the local version first. A failure in either lookup returns without
                // touching a_IsNeedtoUpgrade, which the caller passes in as false.
                Err = GetRemoteControlComponentVersionLocally(a_RemoteControlInterfacePath, ref a_LocalComponentVersion);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to get local component version");

                    return Err;
                }

                Err = GetRemoteControlComponentVersionFromServer(ref a_ServerComponentVersion);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to get component version from server");
                    return Err;
                }

                // Both versions are split on dots and compared as integers, part by part from the
                // left. The first unequal pair decides the result.
                ServerComponentVersionPars = a_ServerComponentVersion.Split('.');
                LocalComponentVersionPars = a_LocalComponentVersion.Split('.');

                for (int i = 0; i < ServerComponentVersionPars.Length; i++)
                {                

                        if ( i < LocalComponentVersionPars.Length)
                        {                                
                            // int.Parse throws on a part that is not a plain integer, such as the
                            // empty part in 1..2, or on an overflowing number. The catch turns
                            // that into an error, and no upgrade is reported.
                            int ServerParseNumber = int.Parse(ServerComponentVersionPars[i]);
                             int LocalParseNumber = int.Parse(LocalComponentVersionPars[i]);

                            if (ServerParseNumber > LocalParseNumber)
                            {
                                a_IsNeedtoUpgrade = true;
                                break;
                            }
                            else if (ServerParseNumber < LocalParseNumber)
                            {
                                // A lower server part means the local copy is newer, so no
                                // downgrade happens.
                                break;
                            }
                    }else
                     {
                         break;
                     }
                }
            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// Request Get Component version from server
        /// </summary>      
        private Error GetRemoteControlComponentVersionFromServer(ref String a_ComponentVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = null;

            ComponentlVersionRequest ComponentVersionRequest = null;
            AgentConfig AgentConfig = null;

            Object ComponentVersionCommand = null;

            try
            {
                Err = new Error();
                AgentConfig = CSingleton<AgentConfig>.CreateInstance();

                // The request carries the account and agent version from the agent configuration,
                // plus the fixed component name.
                ComponentVersionRequest = new ComponentlVersionRequest();
                ComponentVersionRequest.accountId = AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                ComponentVersionRequest.agentVersion = AgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;
                ComponentVersionRequest.componentName = REMOTE_CONTORL_COMPONENT;



                // OnServerResponse is the callback that fills m_ComponentlVersionResponse and
                // signals m_ServerResultEvent. The wait below is released only by that signal or
                // by Stop.
                ComponentVersionCommand = new ComponentlVersionCommand
                {
                    ComponentlVersionRequest = ComponentVersionRequest,
                    Callback = OnServerResponse

                };

                // Notify takes the command by ref as an object, which is why
                // ComponentVersionCommand is declared as Object.
                m_BaseHandler.Notify(eSAHWEventID.SAHW_GET_REMOTE_CONTROL_VERSION, ref ComponentVersionCommand);

                // Blocks this timer thread with no timeout until the callback fires or Stop
                // signals. If neither happens, the tick stays blocked and keeps holding the static
                // lock.
                Err = SyncOnServerResponse();

                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to sync on server response");

                    return Err;
                }

                // A response can arrive and still report failure, either from the server or from
                // the callback's own failure paths. Its errorDescription is copied into the error.
                if (!m_ComponentlVersionResponse.requestStatus)
                {
                    Err.SetError(0, String.Format("Failed to get the component version from the FenbeRex server. Description: {0}", m_ComponentlVersionResponse.errorDescription));

                    Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
                    return Err;
                }

                a_ComponentVersion = m_ComponentlVersionResponse.componentVersion;
            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());

            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// sync Server Resul
        /// </summary>
        /// <returns>Error</returns>     
        private Error SyncOnServerResponse()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error Err = null;
            int EventToWaitFor = 0;

            try
            {
                Err = new Error();
                // WaitAny returns the index of the handle that woke it, so the array order defines
                // the cases below: 0 is Stop and 1 is the server result. If both are signalled,
                // the lower index, Stop, is reported.
                EventToWaitFor = WaitHandle.WaitAny(new WaitHandle[]
                {
                    m_stopEvent,
                    m_ServerResultEvent
                });

                switch (EventToWaitFor)
                {
                    case 0:
                        {
                            // Turns a stop into an error, so the version request and everything
                            // after it in the tick is abandoned.
                            Err.SetError(0, "Stop Event occurred");
                            Log4cplus.WARN_LogMessage(Err.BuildErrorReport());
                            break;
                        }

                    case 1:
                        {
                            Log4cplus.INFO_LogMessage("The server has return the version");
                            break;
                        }
                }

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }
        /// <summary>
        /// Hadler server response call back
        /// </summary>
        private bool OnServerResponse(Object ReturnedRefData, bool bWasPostSuccess, Object a_Sender)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();

            try
            {
                // A failed post still produces a response object marked as failed, so the waiting
                // caller always has something to read.
                if (!bWasPostSuccess)
                {
                    m_ComponentlVersionResponse = new ComponentlVersionResponse();
                    m_ComponentlVersionResponse.requestStatus = false;
                    m_ComponentlVersionResponse.errorDescription = "Failed to send the request to FenbeRex server";

                    // Returning from inside try still runs the finally, so the result event is
                    // signalled on this path as well.
                    return true;
                }

                // The returned data is cast to a string and parsed as JSON. A cast or parse
                // failure goes to the catch and becomes a failed response carrying the exception
                // message.
                m_ComponentlVersionResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ComponentlVersionResponse>((String)ReturnedRefData);


            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());

                m_ComponentlVersionResponse = new ComponentlVersionResponse();
                m_ComponentlVersionResponse.requestStatus = false;
                m_ComponentlVersionResponse.errorDescription = e.Message;
            }
            finally
            {
                // Signalled on every path, whether the request succeeded or failed, so a callback
                // that ran always releases SyncOnServerResponse.
                m_ServerResultEvent.Set();
            }

            Log4cplus.DEBUG_LogMessage("Leave");


            // The callback returns true on every path, failures included.
            return true;
        }



        /// <summary>
        /// Get the in stalled component version 
        /// </summary>      
        private Error GetRemoteControlComponentVersionLocally(String a_RemoteControlInterfacePath, ref String a_ComponentVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = null;

            FileVersion InterfaceDLLVersion = null;

            try
            {

                Err = new Error();
                // Reads the file version resource of the interface DLL.
                InterfaceDLLVersion = m_ISystemCall.GetVersionInfo(a_RemoteControlInterfacePath);

                // All four file version parts are joined with dots, for example 3.1.0.12.
                // IsNeedtoUpgradeRemoteControlComponent later splits the string on those dots.
                a_ComponentVersion = string.Format("{0}.{1}.{2}.{3}", InterfaceDLLVersion.FileMajorPart, InterfaceDLLVersion.FileMinorPart, InterfaceDLLVersion.FileBuildPart, InterfaceDLLVersion.FilePrivatePart);


            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;
        }

        /// <summary>
        /// UpgradetRemoteControlComponent
        /// </summary>      
        private Error UpgradetRemoteControlComponent(String a_ComponentVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();

            eRemoteControlStatus TempeRemoteControlStatus = eRemoteControlStatus.eNotFound;

            try
            {

                // Removal stops and deletes the service if it still exists, deletes the component
                // folder, and reports eNotFound.
                Err = RemoveRemoteControlComponent(ref TempeRemoteControlStatus);

                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to remove old version of remote control component");

                    return Err;
                }

                // Any status other than eNotFound after removal counts as failure, before any new
                // files are written.
                if (TempeRemoteControlStatus != eRemoteControlStatus.eNotFound)
                {
                    Err.SetError(0, "Failed to remove old version of remote control component");
                    Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
                    return Err;
                }

                this.RemoteControlStatus = TempeRemoteControlStatus;

                // Passes the server version that is already known, so Prepare does not ask the
                // server again.
                Err = PrepareRemoteControlComponent(a_ComponentVersion);

                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to prepare remote control component");
                    return Err;
                }

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// RemoveRemoteControlComponent
        /// </summary>      
        public static Error RemoveRemoteControlComponent(ref eRemoteControlStatus a_eRemoteControlStatus)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();

            ISystemCall l_ISystemCall = null ;


            try
            {

                // Static and public, so it creates its own system call object instead of using the
                // instance field.
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                // The service is stopped before it is deleted. If either step fails, the method
                // returns early, leaves the folder in place and does not change
                // a_eRemoteControlStatus.
                if (l_ISystemCall.IsWindowsServiceinstalled(REMOTECONTROL_SERVICE_NAME))
                {

                    Err = l_ISystemCall.StopWindowsService(REMOTECONTROL_SERVICE_NAME, true);
                    if (!Err.Success)
                    {

                        Log4cplus.ERROR_LogMessage(String.Format("Failed to stop windows service: {0}", REMOTECONTROL_SERVICE_NAME));
                        return Err;
                    }

                    Err = l_ISystemCall.DeleteWindowsService(REMOTECONTROL_SERVICE_NAME);
                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to delete windows service: {0}", REMOTECONTROL_SERVICE_NAME));
                        return Err;
                    }
                }

                // Folder deletion errors are logged and swallowed inside
                // DeleteRemoteControlFromFileSystem, so the status below becomes eNotFound even if
                // files remain.
                DeleteRemoteControlFromFileSystem();              

                a_eRemoteControlStatus = eRemoteControlStatus.eNotFound;

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        #region Prepare Remote control component

        /// <summary>
        /// Install remote control
        /// </summary>      
        private Error PrepareRemoteControlComponent(String a_ComponentVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();

            String remoteControlPath = null;


            try
            {
                // A null or empty version means the caller does not have one yet, so one server
                // query fills it in.
                if (String.IsNullOrEmpty(a_ComponentVersion))
                {
                    

                   Err = GetRemoteControlComponentVersionFromServer(ref a_ComponentVersion);

                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to get the remote control component version from the server");

                        return Err;
                    }
                }

                Log4cplus.INFO_LogMessage(String.Format("The Component Version {0}",a_ComponentVersion));

                remoteControlPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), MODULARCOMPONENTS_PATH_NAME + "\\" + REMOTECONTROL_FOLDER_NAME);                
               
                // Download, protocol check and service creation run in this order, each relying on
                // the files the previous step produced. The first failure ends the chain.
                Err = DownloadAndExtractdRemoteControlComponent(remoteControlPath, a_ComponentVersion);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to download and extractd remote control component");

                    return Err;
                }
                
                // The protocol is checked before the service is created, so an incompatible
                // package is never registered as a service.
                Err = ValidateProtocol(remoteControlPath);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to validate protocol, remove the current version");                    

                    return Err;
                }

                Err = InstallRemoteControlWindowsService(remoteControlPath);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to craete remote control windows service");                  

                    return Err;
                }

                // Written directly to the field, outside the property's lock.
                this.m_eRemoteControlStatus = eRemoteControlStatus.eReady;
                Log4cplus.Persistent_LogMessage("The remote control is ready to use");

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }
            finally
            {
                // On any failure, the finally removes the service and the folder and writes
                // eNotFound into m_eRemoteControlStatus by ref, so a half-installed component is
                // not left in place. The next tick, or the upgrade's restore, then starts from an
                // empty folder.
                if (!Err.Success)
                {

                    RemoveRemoteControlComponent(ref m_eRemoteControlStatus);

                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// Download and extract remote control component
        /// </summary>      
        private Error DownloadAndExtractdRemoteControlComponent(String a_RemoteControlComponentPath, String a_ComponentVersion)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();

            String RemoteControlComponentZipFilePath = null;


            try
            {

                Log4cplus.INFO_LogMessage(String.Format("Start to download component to {0}", a_RemoteControlComponentPath));
                // The download writes install.zip into the component folder itself and returns its
                // path.
                Err = DownloadRemoteControlComponent(a_RemoteControlComponentPath,a_ComponentVersion,ref RemoteControlComponentZipFilePath);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to download component");
                    return Err;
                }

                Log4cplus.INFO_LogMessage(String.Format("Start to unzip component to {0}", RemoteControlComponentZipFilePath));                
               
                Err = ExtractRemoteControlComponentZipFile(RemoteControlComponentZipFilePath);

                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to Extract component from the file: {0}", RemoteControlComponentZipFilePath));
                    return Err;
                }

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }
            finally
            {
                // The zip is deleted on every exit once its path is set, failures included. When
                // the package has no RemoteControl subfolder, extraction copies the scratch
                // folder's install.zip into the component folder as well, and this same delete
                // removes that copy.
                if (!String.IsNullOrEmpty(RemoteControlComponentZipFilePath) && m_ISystemCall.FileExists(RemoteControlComponentZipFilePath))
                {
                    m_ISystemCall.FileDelete(RemoteControlComponentZipFilePath);
                }

            }



            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// Extract Remote Control Component ZipFile
        /// </summary>      
        private Error ExtractRemoteControlComponentZipFile(String a_RemoteControlComponentZipFilePath)
        {
            Error Err = new Error();
            Log4cplus.DEBUG_LogMessage("Enter");

            ISystemCall l_ISystemCall = null ;
            bool ExtractSucceeded = true;
            String RemoteControlComponentPath = null;
            String TempRemoteControlComponentPath = null;
            String ModularComponentTempPath = null;
            String TempFolder = null;

            try
            {


                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                // Scratch folder under the system temp folder.
                TempFolder = Path.Combine(l_ISystemCall.GetTempFolder(), TEMP_FOLDER_NAME);
                l_ISystemCall.CreateDirectory(TempFolder);
                
                // The zip is copied into the scratch folder under the fixed name, overwriting any
                // copy left from an earlier run. The unzip delegate works on that copy.
                l_ISystemCall.CopyFile(a_RemoteControlComponentZipFilePath, Path.Combine(TempFolder, RC_INSTALL_FILE) ,true ) ;
             

                Err = m_UnZipDlegate(Path.Combine(TempFolder, RC_INSTALL_FILE));

                // An unzip failure is kept in Err and only skips the copy step. The scratch folder
                // is still removed in the finally.
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("failed to unzip file {0}", TempFolder));
                    ExtractSucceeded = false;

                }

                if (ExtractSucceeded)
                {
                    
                    // A package with a RemoteControl subfolder carries builds of the interface DLL
                    // in separate x64 and x86 folders.
                    TempRemoteControlComponentPath = Path.Combine(TempFolder, REMOTECONTROL_FOLDER_NAME);

                    if (l_ISystemCall.DirectoryExists(TempRemoteControlComponentPath))
                    {

                        

                        // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so the DLL
                        // chosen here matches the running process. The download itself picks its
                        // package by operating system bitness, so a 32-bit process on 64-bit
                        // Windows gets the win64 package and the x86 DLL.
                        if (IntPtr.Size == 8)
                        {
                             RemoteControlComponentPath = Path.Combine(TempRemoteControlComponentPath, "x64");

                        }
                        else{
                            RemoteControlComponentPath = Path.Combine(TempRemoteControlComponentPath, "x86");
                    }
                        
                        RemoteControlComponentPath = Path.Combine(RemoteControlComponentPath, INTERFACE_DLL_FILE_NAME);
                        // The chosen DLL is moved up into the RemoteControl folder, where
                        // ValidateProtocol and the version check look for it. Both platform
                        // folders are then removed so they are not copied into place.
                        l_ISystemCall.CopyFile(RemoteControlComponentPath, Path.Combine(TempRemoteControlComponentPath, INTERFACE_DLL_FILE_NAME), true);
                        l_ISystemCall.DirectoryDelete(Path.Combine(TempRemoteControlComponentPath, "x64"), true);
                        l_ISystemCall.DirectoryDelete(Path.Combine(TempRemoteControlComponentPath, "x86"), true);


           

                    }
                    else
                    {
                        // Without that subfolder, the whole scratch folder becomes the source,
                        // including the install.zip copy.
                        TempRemoteControlComponentPath = TempFolder;
                    }

                    ModularComponentTempPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), MODULARCOMPONENTS_PATH_NAME + "\\" + REMOTECONTROL_FOLDER_NAME);
                    // Copies the prepared tree into the component folder.
                    l_ISystemCall.CopyDirectory(TempRemoteControlComponentPath, ModularComponentTempPath, true);

                 }
               

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }
            finally
            {

                // The scratch folder is removed on every exit.
                l_ISystemCall.DirectoryDelete(TempFolder, true);

            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// Download remote control component
        /// </summary>      
        private Error DownloadRemoteControlComponent(String l_RemoteControlComponentPath, String a_ComponentVersion, ref String a_RemoteControlComponentZipFilePath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();

            AgentConfig AgentConfigInstance  = null;
            TransactionFileCommand TransactionFileCommand;


            try
            {
                // Creates the component folder if needed, because the zip is downloaded into it.
                if (!m_ISystemCall.DirectoryExists(l_RemoteControlComponentPath))
                {
                     m_ISystemCall.CreateDirectory(l_RemoteControlComponentPath);
                }

                a_RemoteControlComponentZipFilePath = Path.Combine(l_RemoteControlComponentPath, RC_INSTALL_FILE);

                ITransactionFileInterface l_TransactionFileInterface = CSingleton<TransactionFileFactory>.CreateInstance().CreateInstance();

                AgentConfigInstance = CSingleton<AgentConfig>.CreateInstance();

                TransactionFileCommand = new TransactionFileCommand();
                // Builds an embedded-services download request for the component name and server
                // version. Retries, timeout, account and network parameters come from the agent
                // HTTP configuration.
                TransactionFileCommand.ActionType = TransactionFileCommand.eActionType.eDownloadEmbeddedServices;
                TransactionFileCommand.DownloadFileRetries = AgentConfigInstance.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileRetries;
                TransactionFileCommand.DownloadFileTimeOut = AgentConfigInstance.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileTimeOut;
                TransactionFileCommand.m_AccountId = AgentConfigInstance.m_AgentCommunication.m_oAgentHttpConfig.Account;
                TransactionFileCommand.FenbeRexRdsNetworkParameters = AgentConfigInstance.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;
                TransactionFileCommand.FenbeRexServerNetworkParameters = AgentConfigInstance.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters;
                TransactionFileCommand.UseFlippingMechanism = true;            
                TransactionFileCommand.m_EmbeddedServiceData = new EmbeddedServiceInformation();
                TransactionFileCommand.m_EmbeddedServiceData.Name = REMOTE_CONTORL_COMPONENT;
                TransactionFileCommand.m_EmbeddedServiceData.EmbeddedServiceVersion = a_ComponentVersion;            
                TransactionFileCommand.TargetPath = a_RemoteControlComponentZipFilePath;               


                // The platform follows the operating system's bitness, win64 or win32, not the
                // bitness of the process.
                if (Wow64Utilities.IsRuningIn64OS())
                {
                    TransactionFileCommand.EmbeddedServicePlatformType = TransactionFileCommand.eEmbeddedServicePlatformType.win64;
                }else
                {
                    TransactionFileCommand.EmbeddedServicePlatformType = TransactionFileCommand.eEmbeddedServicePlatformType.win32;
                }

                // The stop event is passed to the transfer together with the command.
                Err = l_TransactionFileInterface.TransactionFileManager(m_stopEvent, TransactionFileCommand);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to download remote control component"));
                    return Err;
                }

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// InstallRemoteControlWindowsService
        /// </summary>      
        public Error InstallRemoteControlWindowsService(String a_RemoteControlComponentPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();

            String AppDirectory= null;
            String AppFilePath= null;
            bool result = false;

            try
            {

                // The executable path and working directory are wrapped in double quotes so that
                // paths with spaces arrive as one value. For example, C:\App
                // Dir\ModularComponents\RemoteControl becomes "C:\App
                // Dir\ModularComponents\RemoteControl\FenberexRcc.exe" with the quotes.
                AppFilePath = String.Format("\"{0}\"", Path.Combine(a_RemoteControlComponentPath, "FenberexRcc.exe"));
                AppDirectory = String.Format("\"{0}\"", a_RemoteControlComponentPath);

                // Success is judged only by the returned Error; the result flag filled by ref is
                // not examined.
                Err = m_ISystemCall.CreatesWindowsService(REMOTECONTROL_SERVICE_NAME, REMOTECONTROL_SERVICE_DISPLAY_NAME, AppFilePath, AppDirectory, REMOTECONTROL_CMD_PARAM, ref result);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to install remote control windows service");
                    
                    return Err;
                }

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// ValidateProtocol
        /// </summary>      
        private Error ValidateProtocol(String a_RemoteControlComponentPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();

          AppDomain domain = null;
          String assemblyPath = null;
          AppDomainSetup setup = null;
          Evidence evidence = null;
          PermissionSet permissions = null;

            try
            {

                // The new domain's ApplicationBase is the agent's own folder, so this assembly,
                // which holds the callback, resolves there.
                assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                setup = new AppDomainSetup();
                setup.ApplicationBase = assemblyPath;
                evidence = new Evidence();

                // The domain gets an unrestricted permission set and empty evidence.
                permissions = new PermissionSet(PermissionState.Unrestricted);
                permissions.AddPermission(new SecurityPermission(SecurityPermissionFlag.AllFlags));

                // An assembly stays loaded until its AppDomain is unloaded. Loading the interface
                // DLL in this separate domain, which is unloaded afterwards, keeps it out of the
                // agent's own domain.
                domain = AppDomain.CreateDomain("Validate Protoco", evidence, setup, permissions);

                // Domain data is the only channel between the domains. The path goes in under
                // Path, InvokeValidateProtocol runs inside the new domain, and its Error comes
                // back under Result, so Error must be able to cross the domain boundary.
                domain.SetData("Path", a_RemoteControlComponentPath);
                domain.DoCallBack(InvokeValidateProtocol);   
                Err = (Error)domain.GetData("Result");


            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }
            finally
            {
                if (domain != null)
                {
                    // Unloading in the finally releases the interface assembly on every path.
                    AppDomain.Unload(domain);
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// Runs inside the validation domain, so it must be static and reads its input from that
        /// domain's data. It reports back only by storing its Error under Result.
        /// </summary>
        private static void InvokeValidateProtocol()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();

            String lInterfaceDLLPath = null;
            AppDomain currentDomain = null;
            System.Reflection.Assembly assembly = null;
            Type obj = null;
            MethodInfo GetProtocolVersion = null;
            Object RemoteControlInterface = null;

            int ProtocolVersion = 0;

            try
            {

                 currentDomain = AppDomain.CurrentDomain;
                lInterfaceDLLPath = Path.Combine(currentDomain.GetData("Path").ToString(), INTERFACE_DLL_FILE_NAME);             
                // Loads the interface DLL from the folder given under Path.
                assembly = System.Reflection.Assembly.LoadFrom(lInterfaceDLLPath);

                if (assembly == null)
                {
                    Err.SetError(0, String.Format("Failed to load library {0}", lInterfaceDLLPath));
                    Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
                    return;
                }

                 obj = assembly.GetType(LAUNCH_REMOTECONTROL_OBJ_TYPE);

                if (obj==null)
                {
                    Err.SetError(0, String.Format("Failed to get object type {0}", LAUNCH_REMOTECONTROL_OBJ_TYPE));
                    Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
                    return;
                }

                // GetMethod with only a name finds a public method. That method is then invoked
                // with no arguments on an instance created through the type's parameterless
                // constructor.
                GetProtocolVersion = obj.GetMethod(GET_PROTOCOL_VERSION_FUNC);

                if (GetProtocolVersion == null)
                {
                    Err.SetError(0, String.Format("Failed to get Method Info {0}", GET_PROTOCOL_VERSION_FUNC));
                    Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
                    return;
                }



                RemoteControlInterface = assembly.CreateInstance(LAUNCH_REMOTECONTROL_OBJ_TYPE);

                if (RemoteControlInterface == null)
                {
                    Err.SetError(0, String.Format("Failed to create instance for name space {0}", LAUNCH_REMOTECONTROL_OBJ_TYPE));
                    Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
                    return;
                }

                
                // Convert.ToInt32 accepts any convertible return value, and any result other than
                // exactly 1 is an error.
                ProtocolVersion = Convert.ToInt32(GetProtocolVersion.Invoke(RemoteControlInterface, null));

                if (ProtocolVersion != REMOTECONTROL_PROTOCOLVERSION)
                {
                    Err.SetError(0, String.Format("The The remote control protocol not compatible, The Component protocol version are: {0}, the required protocol version {1}", ProtocolVersion, REMOTECONTROL_PROTOCOLVERSION));
                    Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
                    return;
                }

                Log4cplus.Persistent_LogMessage(String.Format("The remote control protocol compatible {0}", ProtocolVersion));

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }
            finally
            {
                // Result is stored on every path, including the early returns, so the caller reads
                // this Error whether the check passed or failed.
                currentDomain.SetData("Result", Err);
            }

            Log4cplus.DEBUG_LogMessage("Leave");


        }


        /// <summary>
        /// DeleteRemoteControlFromFileSystem
        /// </summary> 
        private static void DeleteRemoteControlFromFileSystem()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            ISystemCall l_ISystemCall = null;
            Error Err = new Error();
            String srcDirName =  null;

            try
            {
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                // Deletes the component folder recursively if it exists. Errors are logged and go
                // no further, since the method returns nothing.
                srcDirName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), MODULARCOMPONENTS_PATH_NAME + "\\" + REMOTECONTROL_FOLDER_NAME);
                if (l_ISystemCall.DirectoryExists(srcDirName))
                {
                    l_ISystemCall.DirectoryDelete(srcDirName, true);
                    Log4cplus.INFO_LogMessage(String.Format("The Folder {0} been delete ", srcDirName));

                }
                else
                {
                    Log4cplus.INFO_LogMessage(String.Format("The Folder {0} not found", srcDirName));
                }


            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }
             Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion

        #region Upgrade remote control component
        /// <summary>
        /// Install remote control
        /// </summary>      
        private Error InstallRemoteControl()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();

            String ComponentVersion = null;
            String UnzippedComponentLocation = null;
            bool Sucseed = true; 

            try
            {
                Log4cplus.INFO_LogMessage("Start to Install Remote Control");


                // Asks the server for the current version first. The Sucseed flag then skips each
                // later step once one has failed, and the Err from the failing step is returned.
                Err = GetRemoteControlComponentVersionFromServer(ref ComponentVersion);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("failed to get remote control component version from server");
                    Sucseed = false ;
                }

                if (Sucseed)
                {
                    // Prepare downloads, validates, creates the service and sets eReady. On
                    // failure it removes everything and leaves eNotFound.
                    Err = PrepareRemoteControlComponent(ComponentVersion);
                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("failed to prepare remote control component version {0}", ComponentVersion));
                        Sucseed = false;
                    }
                }

                if (Sucseed)
                {
                    UnzippedComponentLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                                                                        MODULARCOMPONENTS_PATH_NAME + "\\" + REMOTECONTROL_FOLDER_NAME);


                    Err = ValidateProtocol(UnzippedComponentLocation);
                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("failed to validate protocol in path {0}", UnzippedComponentLocation));
                        Sucseed = false;
                    }

                    if (Sucseed)
                    {
                        Err = InstallRemoteControlWindowsService(UnzippedComponentLocation);
                        if (!Err.Success)
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("failed to install remote control windows service {0}", UnzippedComponentLocation));
                            Sucseed = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// UpgradeRemoteControl
        /// </summary>      
        private Error UpgradeRemoteControlComponent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();
            String ModularComponentLocation = null;
            bool IsNeedtoUpgrade = false;

            String LocalComponentVersion = null;
            String ServerComponentVersion = null;
            bool Sucseed = true;
            String BackupComponentLocation = null;
            ISystemCall l_ISystemCall = null;

            try
            {

                 // Path of the interface DLL itself, whose file version is the local version.
                 ModularComponentLocation = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                                                                                                            MODULARCOMPONENTS_PATH_NAME + "\\" + REMOTECONTROL_FOLDER_NAME), 
                                                                                                             INTERFACE_DLL_FILE_NAME);

                //Check if upgrade is need it
                Err = IsNeedtoUpgradeRemoteControlComponent(ModularComponentLocation, ref IsNeedtoUpgrade, ref LocalComponentVersion, ref ServerComponentVersion);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("failed to verify if remote Control component needs to upgrade");
                    
                    Sucseed = false;
                }

               // When no upgrade is needed, nothing else happens and Err stays successful, so Run
               // stops polling.
               if (Sucseed)
                {
                    // An upgrade first backs up the current folder to temp, which also removes the
                    // service, and only then replaces the component. The Err of the failing step
                    // is kept for the finally.
                    if (IsNeedtoUpgrade)
                    {
                                                                        

                        //Backup prev version of remote control
                        Err = BackupeRemoteControlComponent(ref BackupComponentLocation);
                        if (!Err.Success)
                        {
                            Log4cplus.ERROR_LogMessage("failed to backupe remote control component");
                           
                            Sucseed = false;
                        }

                        if (Sucseed)
                        {
                            //Update component
                            Err = UpgradetRemoteControlComponent(ServerComponentVersion);
                            if (!Err.Success)
                            {
                                Log4cplus.ERROR_LogMessage("failed to upgradet remote control component");

                                Sucseed = false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());

            }
            finally
            {

                // Restore runs only when a backup was made, meaning the failure came from the
                // replacement. The restore's own result is not used, so Err still reports the
                // failure and Run keeps polling. For example, if a newer package fails validation,
                // Prepare removes it, the backup is copied back and its service recreated, and the
                // tick still ends with an error, so the version check repeats on the next tick.
                if (!Err.Success && !String.IsNullOrEmpty(BackupComponentLocation))
                {
                    RestoreBackup(BackupComponentLocation);
                }

                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                // The backup folder is deleted on every exit, whether or not it was restored.
                if (l_ISystemCall.DirectoryExists(BackupComponentLocation))
                {
                    l_ISystemCall.DirectoryDelete(BackupComponentLocation,true);
                
                }



            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        /// <summary>
        /// Backup rc component to temp folder
        /// </summary>      
        private Error BackupeRemoteControlComponent(ref String a_backupFileRemoteControlComponentPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");


            Error Err = new Error();
            String ModularComponentLocation = null;
            bool Sucseed = true;
            ISystemCall l_ISystemCall = null;
            String TempLocation = null;

            try
            {


                ModularComponentLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), MODULARCOMPONENTS_PATH_NAME + "\\" + REMOTECONTROL_FOLDER_NAME);
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();

                // The service is stopped and deleted first. If stopping fails, nothing is copied
                // and the out path stays unset, so no restore follows.
                if (l_ISystemCall.IsWindowsServiceinstalled(REMOTECONTROL_SERVICE_NAME))
                {

                    Err = l_ISystemCall.StopWindowsService(REMOTECONTROL_SERVICE_NAME, true);

                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to stop windows service: {0}", REMOTECONTROL_SERVICE_NAME));
                        Sucseed = false ;
                    }

                    if (Sucseed)
                    {
                        Err = l_ISystemCall.DeleteWindowsService(REMOTECONTROL_SERVICE_NAME);
                        if (!Err.Success)
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Failed to delete windows service: {0}", REMOTECONTROL_SERVICE_NAME));
                            return Err; 
                        }
                    }
                }

                if (Sucseed)
                {
                    // The backup goes to a fixed temp subfolder, so one backup exists at a time.
                    // The out parameter is set only after the copy.
                    TempLocation = Path.Combine(l_ISystemCall.GetTempFolder(), "BackupFileRemoteControlComponen");
                    l_ISystemCall.CreateDirectory(TempLocation);
                    l_ISystemCall.CopyDirectory(ModularComponentLocation, TempLocation, true);
                    a_backupFileRemoteControlComponentPath = TempLocation;
                }
            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }
        
        /// <summary>
        /// Restore backup of rc component from temp folder
        /// </summary>      
        private Error RestoreBackup(String a_backupFileRemoteControlComponentPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error Err = new Error();
            String ModularComponentLocation = null;
            // The removal call below overwrites this with eNotFound when it succeeds.
            eRemoteControlStatus remoteControlStatus =  eRemoteControlStatus.eReady;
            ISystemCall l_ISystemCall = null;
            bool Sucseed = true;

            try
            {
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                ModularComponentLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), MODULARCOMPONENTS_PATH_NAME + "\\" + REMOTECONTROL_FOLDER_NAME);


                // Clears whatever the failed upgrade left behind, then copies the backup back,
                // validates it and recreates the service. The removal's own Error is not checked.
                RemoveRemoteControlComponent(ref remoteControlStatus);

                this.m_eRemoteControlStatus = remoteControlStatus ;

                if (!Directory.Exists(ModularComponentLocation))
                {
                    l_ISystemCall.CreateDirectory(ModularComponentLocation);                  
                   
                }

                l_ISystemCall.CopyDirectory(a_backupFileRemoteControlComponentPath, ModularComponentLocation,true);

                Err = ValidateProtocol(ModularComponentLocation);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("failed to Validate Protocol in path {0}", ModularComponentLocation));
                    Sucseed = false;
                }

                if (Sucseed)
                {
                    Err = InstallRemoteControlWindowsService(ModularComponentLocation);
                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to install remote control windows service");
                        Sucseed = true;
                    }
                }

            }
            catch (Exception e)
            {
                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }
            finally
            {
                // Success marks the component ready again. Any failure removes everything and
                // leaves eNotFound, so the next tick performs a fresh install.
                if (Err.Success)
                {

                    m_eRemoteControlStatus = eRemoteControlStatus.eReady;
                }
                 else
                {

                        RemoveRemoteControlComponent(ref remoteControlStatus);
                        m_eRemoteControlStatus = remoteControlStatus;
                    }
                
            }


            
            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;

        }

        #endregion

       #endregion
    }
}
