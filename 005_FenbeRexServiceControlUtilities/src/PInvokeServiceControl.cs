/*
 * Installs, uninstalls, starts, stops, queries and describes Windows services through the Service
 * Control Manager in advapi32. Most public operations follow the same path: they open the local
 * SCM with full access, open the named service, make one native call, and then release both
 * handles in a finally block through CloseServiceAndScmGracefully. Stopping is done through
 * System.ServiceProcess.ServiceController instead of raw handles, and Uninstall calls StopService
 * before DeleteService. Results come back as a bool plus a ref error string, and Install and
 * Uninstall also return a ref result enum. Every method logs through m_pSimpleLogger without a
 * null check, so a logger must exist before any call.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace FenbeRex.ServiceControlUtilities
{
    internal class PInvokeServiceControl
    {
        #region enums

        /// <summary>
        /// Control codes in the numbering of the Win32 ControlService dwControl argument, and the
        /// type of that argument in the ControlService import below.
        /// </summary>
        public enum ControlServiceInterface:int
        {
            Stop = 1,
            Pause = 2,
            Continue = 3,
            Interrogate = 4,
            Shutdown = 5,
            ParamChange = 6,
            NetBindAdd = 7,
            NetBindRemove = 8,
            NetBindEnable = 9,
            NetBindDisable = 10

        }

        /// <summary>
        /// Start types passed as dwStartType to CreateService. InstallServiceIfNotInstalled always
        /// uses AutoStart (2), so the SCM starts the service at boot.
        /// </summary>
        public enum ServiceBootFlag : int
        {
            Start = 0x00000000,
            SystemStart = 0x00000001,
            AutoStart = 0x00000002,
            DemandStart = 0x00000003,
            Disabled = 0x00000004
        }

        /// <summary>
        /// Error-control levels for CreateService, which set how the system reacts if the service
        /// fails to start at boot. Install passes Normal.
        /// </summary>
        public enum ServiceError : int
        {
            Ignore = 0x00000000,
            Normal = 0x00000001,
            Severe = 0x00000002,
            Critical = 0x00000003
        }

        /// <summary>
        /// Outcome reported through the ref argument of InstallServiceIfNotInstalled. The method
        /// sets it to eServiceInstallationFailed first and overwrites it only on the
        /// already-installed or created paths.
        /// </summary>
        public enum eInstallServiceResult : int
        {
            eServiceInstalled = 0x000,
            eServiceInstallationFailed = 0x001,
            eServiceAlreadyInstalled = 0x002,
        }

        /// <summary>
        /// Outcome reported through the ref argument of Uninstall. It separates a service that was
        /// removed now (eServiceUninstall) from one the SCM could not find
        /// (eServiceAlreadyUninstall).
        /// </summary>
        public enum eUninstallServiceResult : int
        {
            eServiceUninstall = 0x000,
            eServiceUninstallFailed = 0x001,
            eServiceAlreadyUninstall = 0x002,
        }
        /// <summary>
        /// Access mask for OpenSCManager. AllAccess ORs the standard rights 0xF0000 with the six
        /// specific bits 0x01 through 0x20, giving 0xF003F, and every method here asks for it.
        /// </summary>
        [Flags]
        public enum ServiceManagerRights : int
        {
            Connect = 0x0001,
            CreateService = 0x0002,
            EnumerateService = 0x0004,
            Lock = 0x0008,
            QueryLockStatus = 0x0010,
            ModifyBootConfig = 0x0020,

            StandardRightsRequired = 0xF0000,
            AllAccess = (StandardRightsRequired | Connect | CreateService | EnumerateService | Lock | QueryLockStatus | ModifyBootConfig)
        }

        /// <summary>
        /// Access mask for OpenService and CreateService. AllAccess is 0xF0000 | 0x1FF = 0xF01FF.
        /// Because 0xF0000 already contains the Delete bit 0x10000, a handle opened with AllAccess
        /// can be passed to DeleteService in Uninstall.
        /// </summary>
        [Flags]
        public enum ServiceRights : int
        {
            QueryConfig = 0x0001,
            ChangeConfig = 0x0002,
            QueryStatus = 0x0004,
            EnumerateDependants = 0x0008,
            Start = 0x0010,
            Stop = 0x0020,
            PauseContinue = 0x0040,
            Interrogate = 0x0080,
            UserDefinedControl = 0x0100,

            Delete = 0x00010000,
            StandardRightsRequired = 0xF0000,
            AllAccess = (StandardRightsRequired | QueryConfig | ChangeConfig | QueryStatus | EnumerateDependants | Start | Stop | PauseContinue | Interrogate | UserDefinedControl)
        }

        /// <summary>
        /// Native layout for ChangeServiceConfig2 at the description info level. lpDescription must
        /// point to an unmanaged UTF-16 string, which SetServiceDescription allocates and frees
        /// itself.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SERVICE_DESCRIPTION
        {
            public IntPtr lpDescription;
        }

        // Status (returned by QueryServiceStatus)
        public enum ServiceState : int
        {
            /// <summary>
            /// Unknown is not a native state. GetServiceStatus writes it when the service cannot be
            /// opened or queried, so callers can tell a failed lookup from a real state.
            /// </summary>
            Unknown = -1, // The state cannot be (has not been) retrieved.
            SERVICE_CONTINUE_PENDING = 0x00000005,
            SERVICE_PAUSE_PENDING = 0x00000006,
            SERVICE_PAUSED = 0x00000007,
            SERVICE_RUNNING = 0x00000004,
            SERVICE_START_PENDING = 0x00000002,
            SERVICE_STOP_PENDING = 0x00000003,
            SERVICE_STOPPED = 0x00000001,
        }

        /// <summary>
        /// Receives the native SERVICE_STATUS filled by QueryServiceStatus and ControlService.
        /// Being a reference type, it is passed as a pointer to the structure, so the field order
        /// and 32-bit sizes must match the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class SERVICE_STATUS
        {
            public int dwServiceType;
            public ServiceState dwCurrentState;
            public int dwControlsAccepted;
            public int dwWin32ExitCode;
            public int dwServiceSpecificExitCode;
            public int dwCheckPoint;
            public int dwWaitHint;
        }

        /// <summary>
        /// Managed form of the native QUERY_SERVICE_CONFIG. The fields keep the native order, and
        /// each string member is marshalled as a pointer to a UTF-16 string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class QUERY_SERVICE_CONFIG
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwServiceType;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwStartType;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwErrorControl;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpBinaryPathName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpLoadOrderGroup;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwTagID;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDependencies;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpServiceStartName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDisplayName;
        }

        #endregion

        #region Internal members

        /// <summary>
        /// Same value as the StandardRightsRequired members of both rights enums.
        /// </summary>
        private const int STANDARD_RIGHTS_REQUIRED = 0xF0000;
        /// <summary>
        /// Service type passed to CreateService: the service runs alone in its own process.
        /// </summary>
        private const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
        /// <summary>
        /// Uninstall treats this error code, like SERVICE_DOES_NOT_EXIST, as proof that the service
        /// is already gone.
        /// </summary>
        private const int ERROR_NOT_FOUND = 0x2;

        /// <summary>
        /// Win32 error 1060, returned by OpenService when no service has the given name.
        /// </summary>
        private const int SERVICE_DOES_NOT_EXIST = 1060;

        //used to set service descirption
        private const uint SERVICE_CONFIG_DESCRIPTION = 0x00000001;

        /// <summary>
        /// Maximum number of StartService attempts made by StartService(string, ref string).
        /// </summary>
        private const int START_SERVICE_RETRY_COUNT = 20;

        /// <summary>
        /// Pause in milliseconds after each failed start attempt. With 20 attempts that fail, the
        /// method sleeps 20 × 10 s = 200 s before it gives up.
        /// </summary>
        private const int START_SERVICE_SLEEP_TIME = (10000);

        #endregion

        /// <summary>
        /// Passing null for both machine and database opens the SCM of the local machine. This
        /// import has no SetLastError, so callers read failures with the kernel32 GetLastError
        /// import.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManager", CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, ServiceManagerRights dwDesiredAccess);

        /// <summary>
        /// SetLastError is declared here, so Uninstall can read the failure code with
        /// Marshal.GetLastWin32Error and tell "not found" apart from other errors.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenService", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, ServiceRights dwDesiredAccess);

        /// <summary>
        /// The parameter named lp is the account name. Install passes null for it and for the
        /// password, and CreateService then runs the service as LocalSystem. The returned handle
        /// must be closed with CloseServiceHandle.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CreateService", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateService(
        IntPtr hSCManager, string lpServiceName, string lpDisplayName,
        ServiceRights dwDesiredAccess, int dwServiceType,
        ServiceBootFlag dwStartType, ServiceError dwErrorControl,
        string lpBinaryPathName, string lpLoadOrderGroup,
        IntPtr lpdwTagId, string lpDependencies,
        string lp, string lpPassword);

        /// <summary>
        /// Returns zero on failure. It is used only through CloseServiceAndScmGracefully, which
        /// closes the service handle before the SCM handle.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle", CharSet = CharSet.Unicode)]
        private static extern int CloseServiceHandle(IntPtr hSCObject);

        /// <summary>
        /// Returns zero on failure. On success it writes the current state into
        /// lpServiceStatus.dwCurrentState.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "QueryServiceStatus", CharSet = CharSet.Unicode)]
        private static extern int QueryServiceStatus(IntPtr hService, SERVICE_STATUS lpServiceStatus);

        /// <summary>
        /// DeleteService only marks the service for deletion. The SCM removes it once every open
        /// handle is closed, which Uninstall does in its finally block.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "DeleteService", CharSet = CharSet.Unicode, SetLastError = true)]

        private static extern int DeleteService(IntPtr hService);

        /// <summary>
        /// Sends one of the ControlServiceInterface codes and returns the latest status in
        /// lpServiceStatus.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "ControlService", CharSet = CharSet.Unicode, SetLastError = true)]

        private static extern int ControlService(IntPtr hService, ControlServiceInterface dwControl, SERVICE_STATUS lpServiceStatus);

        /// <summary>
        /// Shares its name with the public StartService(string, ref string) and is chosen by its
        /// argument types. Passing 0 for both argument fields starts the service with no arguments.
        /// It returns nonzero on success.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "StartService", CharSet = CharSet.Unicode)]

        private static extern int StartService(IntPtr hService, int dwNumServiceArgs, int lpServiceArgVectors);
        /// <summary>
        /// With dwInfoLevel set to SERVICE_CONFIG_DESCRIPTION (1), lpInfo is read as a
        /// SERVICE_DESCRIPTION.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "ChangeServiceConfig2", CharSet = CharSet.Unicode)]
        private static extern int ChangeServiceConfig2(IntPtr hService, uint dwInfoLevel, SERVICE_DESCRIPTION lpInfo);

        /// <summary>
        /// The caller supplies a buffer of cbBufSize bytes. If the buffer is too small, the call
        /// fails and pcbBytesNeeded reports the size it requires.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "QueryServiceConfig", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int QueryServiceConfig(IntPtr hService, IntPtr intPtrQueryConfig, UInt32 cbBufSize, out UInt32 pcbBytesNeeded);

        [DllImport("Kernel32.dll", EntryPoint = "WaitForSingleObject", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern UInt32 WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        /// <summary>
        /// Direct import of the thread's last Win32 error. It is read right after the failing
        /// native call, before anything else can overwrite it.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetLastError", SetLastError = true)]
        private static extern uint GetLastError();

        /// <summary>
        /// Logger used by every method, both on entry and exit and on failure. It is null if the
        /// constructor could not create it and no instance was set through Logger.
        /// </summary>
        SimpleLogger m_pSimpleLogger;

        /// <summary>
        /// Creates the default logger and swallows any exception. If that happens, the field stays
        /// null until the Logger setter supplies a logger.
        /// </summary>
        public PInvokeServiceControl()
        {
            try
            {
                m_pSimpleLogger = new SimpleLogger();
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Stops the service within a_iStopServiceTimeout milliseconds and then deletes it. Returns
        /// true when the service was deleted or did not exist, with the detail in
        /// a_eUninstallServiceResult. On failure, a_szErrorDescription holds the reason. The
        /// service handle opened here stays open while StopService works on its own
        /// ServiceController.
        /// </summary>
        public bool Uninstall(string ServiceName, uint a_iStopServiceTimeout, ref eUninstallServiceResult a_eUninstallServiceResult, ref string a_szErrorDescription)
        {
            bool bRetVal = true;
            string sz_LogMsg = string.Empty;

            IntPtr ptrScmHandle = IntPtr.Zero;
            IntPtr ptrUninstallHandle = IntPtr.Zero;

            uint err = 0;

            m_pSimpleLogger.DEBUG_LogMessage("Enter");

            try
            {
                // Preset to failed so that the exception path, which does not set the enum, still
                // reports failure.
                a_eUninstallServiceResult = eUninstallServiceResult.eServiceUninstallFailed;

                // open the SCM
                ptrScmHandle = OpenSCManager(null, null, ServiceManagerRights.AllAccess);
                if (ptrScmHandle == IntPtr.Zero)
                {
                    err = GetLastError();
                    a_szErrorDescription = string.Format("Error can not open sc manager system error code {0}", err);
                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                    bRetVal = false;
                }
                else
                {
                    // open the service

                    ptrUninstallHandle = OpenService(ptrScmHandle, ServiceName, ServiceRights.AllAccess);

                    if (ptrUninstallHandle == IntPtr.Zero)
                    {
                        // Marshal.GetLastWin32Error is valid here because the OpenService import
                        // sets SetLastError.
                        err = (uint)Marshal.GetLastWin32Error();

                        // A missing service counts as success, so calling Uninstall twice is not
                        // an error: the second call reports eServiceAlreadyUninstall.
                        if (err == ERROR_NOT_FOUND || err == SERVICE_DOES_NOT_EXIST)
                        {
                            sz_LogMsg = string.Format("Info: The windows service {0} already uninstalled", ServiceName);
                            m_pSimpleLogger.INFO_LogMessage(sz_LogMsg);
                            a_eUninstallServiceResult = eUninstallServiceResult.eServiceAlreadyUninstall;
                            bRetVal = true;
                        }
                        else
                        {
                            a_szErrorDescription = String.Format("Error: Failed to open windows service {0}, System error {1}", ServiceName, err);

                            m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                            a_eUninstallServiceResult = eUninstallServiceResult.eServiceUninstallFailed;
                            bRetVal = false;
                        }
                    }
                    // if it is running, stop it 
                    else if (true == StopService(ServiceName, a_iStopServiceTimeout, ref a_szErrorDescription))    //StopService logs the error internally
                    {
                        // remove service from the system
                        if (DeleteService(ptrUninstallHandle) == 0)
                        {
                            // delete service failed
                            err = GetLastError();
                            a_szErrorDescription = String.Format("Error: can not delete windows service {0},system error {1}", ServiceName, err);
                            m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                            a_eUninstallServiceResult = eUninstallServiceResult.eServiceUninstallFailed;
                            bRetVal = false;
                        }
                        else
                        {
                            // delete successful
                            a_eUninstallServiceResult = eUninstallServiceResult.eServiceUninstall;
                            sz_LogMsg = string.Format("Info: The windows service {0} successfully uninstall", ServiceName);
                            m_pSimpleLogger.INFO_LogMessage(sz_LogMsg);
                            bRetVal = true;
                        }
                    }
                    else
                    {
                        // Reached when StopService returned false. StopService has already written
                        // its own reason into a_szErrorDescription, and that text is wrapped here
                        // rather than replaced.
                        a_szErrorDescription = String.Format("Error: Failed to delete windows service {0}, Error description {1}", ServiceName, a_szErrorDescription);
                        m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                        a_eUninstallServiceResult = eUninstallServiceResult.eServiceUninstallFailed;
                        bRetVal = false;
                    }
                }
            }
            catch (Exception ex)
            {

                // Catches failures from the native calls or the logger. The enum keeps whatever
                // value it had before the exception.
                a_szErrorDescription = String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                bRetVal = false;
            }
            finally
            {
                try
                {
                    // Both handles are released whatever path was taken. A close failure replaces
                    // the error text but does not change bRetVal; only an exception thrown here
                    // sets it to false.
                    if (false == CloseServiceAndScmGracefully(ref ptrScmHandle, ref ptrUninstallHandle))
                    {
                        a_szErrorDescription = String.Format("Error: In CloseServiceAndScmGracefully");
                        m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                    }
                }
                catch (Exception ex)
                {
                    a_szErrorDescription = String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                    bRetVal = false;
                }
            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Creates the service as an auto-start, own-process service unless OpenService can already
        /// open one with this name. CurrentPath is not read in this method. The result is reported
        /// through a_eInstallServiceResult.
        /// </summary>
        public bool InstallServiceIfNotInstalled(string ServiceName, string DisplayName, string FileName, string CurrentPath, string sz_ServiceParams, ref eInstallServiceResult a_eInstallServiceResult, ref string a_szErrorDescription)
        {
            m_pSimpleLogger.DEBUG_LogMessage("Enter");
            IntPtr ptrScmHandle = IntPtr.Zero;
            IntPtr ptrInstallHandle = IntPtr.Zero;

            bool bRetVal = true;

            int errCode = 0;

            // Preset to failed, so only the already-installed path and the created path overwrite
            // it.
            a_eInstallServiceResult = eInstallServiceResult.eServiceInstallationFailed;
            string sz_LogMsg = string.Empty;

            try
            {
                ptrScmHandle = OpenSCManager(null, null, ServiceManagerRights.AllAccess);
                if (ptrScmHandle == IntPtr.Zero)
                {
                    errCode = (int)GetLastError();

                    a_szErrorDescription = String.Format("Error can not open sc manager system error code {0}", errCode);

                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                    bRetVal = false;
                }
                else
                {
                    // Any successful open counts as "already installed". If OpenService fails for
                    // any reason, the method goes on to try CreateService.
                    ptrInstallHandle = OpenService(ptrScmHandle, ServiceName, ServiceRights.AllAccess);
                    if (ptrInstallHandle != IntPtr.Zero) {
                        sz_LogMsg = string.Format("Info: The windows service {0} has been already Installed", ServiceName);
                        m_pSimpleLogger.INFO_LogMessage(sz_LogMsg);
                        a_eInstallServiceResult = eInstallServiceResult.eServiceAlreadyInstalled;
                        bRetVal = true;
                    }
                    else
                    {
                        // The service binary path is the quoted file name plus a space plus the
                        // parameters. For example, "svc.exe" and "-run" become "\"svc.exe\" -run".
                        // File names that are already quoted are passed as given.
                        string szFileName = (FileName.StartsWith("\"") ? FileName : "\"" + FileName + "\"") + " " + sz_ServiceParams;

                        // On success the returned handle is stored in ptrInstallHandle, so the
                        // finally block closes it with the SCM handle.
                        ptrInstallHandle = CreateService(
                            ptrScmHandle, ServiceName, DisplayName,
                            ServiceRights.AllAccess, SERVICE_WIN32_OWN_PROCESS,
                            ServiceBootFlag.AutoStart, ServiceError.Normal,
                            szFileName, null, IntPtr.Zero, null,
                            null, null);

                        // On this path bRetVal keeps its initial true, and only the enum and the
                        // error text record the failure.
                        if (IntPtr.Zero == ptrInstallHandle)
                        {
                            errCode = (int)GetLastError();
                            a_szErrorDescription = String.Format("Error can not create service system  error code {0}", errCode);
                              
                            m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                            a_eInstallServiceResult = eInstallServiceResult.eServiceInstallationFailed;
                        }
                        else
                        {
                            a_eInstallServiceResult = eInstallServiceResult.eServiceInstalled;
                            sz_LogMsg = string.Format("Info: The windows service has been created successfully");
                            m_pSimpleLogger.INFO_LogMessage(sz_LogMsg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                a_szErrorDescription = String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);

                m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                a_eInstallServiceResult = eInstallServiceResult.eServiceInstallationFailed;
                bRetVal = false;

            }
            finally
            {
                // Runs on every path, including when the service already existed, so the handle
                // from OpenService is closed too.
                if (false == CloseServiceAndScmGracefully(ref ptrScmHandle, ref ptrInstallHandle))
                {
                    a_szErrorDescription = String.Format("Error: In CloseServiceAndScmGracefully");
                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                }
            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Starts the named service unless it is already running or start-pending, retrying up to
        /// START_SERVICE_RETRY_COUNT times. Returns true once a start call succeeds or the service
        /// was already up.
        /// </summary>
        public bool StartService(string Name, ref string a_szErrorDescription)
        {
            m_pSimpleLogger.DEBUG_LogMessage("Enter");

            IntPtr ptrScmHandle = IntPtr.Zero;
            IntPtr ptrServiceHandle = IntPtr.Zero;

            bool bRetVal = true;

            int errCode = 0;

            int err = 0;

            string sz_LogMsg = String.Empty;

            SERVICE_STATUS sStatus = null;

            try
            {
                ptrScmHandle = OpenSCManager(null, null, ServiceManagerRights.AllAccess);
                if (ptrScmHandle == IntPtr.Zero)
                {
                    err = (int)GetLastError();

                    a_szErrorDescription = String.Format("Error can not open sc manager system error code {0}", err);

                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                    bRetVal = false;
                }
                else
                {
                    ptrServiceHandle = OpenService(ptrScmHandle, Name, ServiceRights.AllAccess);
                    if (IntPtr.Zero == ptrServiceHandle)
                    {
                        a_szErrorDescription = String.Format("Error: The windows service {0} not found", Name);
                        m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);

                        bRetVal = false;
                    }
                    else
                    {
                        // A fresh status object for QueryServiceStatus to fill in.
                        sStatus = new SERVICE_STATUS();

                        errCode = QueryServiceStatus(ptrServiceHandle, sStatus);

                        if (errCode == 0)
                        {
                            err = (int)GetLastError();
                            a_szErrorDescription = string.Format("Error: Failed to query service status {0}, System error code {1}" ,Name,err);
                            m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                            bRetVal = false;
                        }
                        // Service started 
                        else if (sStatus.dwCurrentState == ServiceState.SERVICE_RUNNING || sStatus.dwCurrentState == ServiceState.SERVICE_START_PENDING)
                        {
                            sz_LogMsg = string.Format("Info: The windows service already running");
                            m_pSimpleLogger.INFO_LogMessage(sz_LogMsg);
                            bRetVal = true;
                        }
                        else
                        {
                            // The loop leaves early on the first nonzero return. For example, if
                            // the third attempt succeeds, two 10-second sleeps have passed, and
                            // errCode is nonzero when the loop ends.
                            for (int i = 0; i < START_SERVICE_RETRY_COUNT; ++i)
                            {
                                m_pSimpleLogger.ERROR_LogMessage(String.Format("Info: Starting the  Service {0} attempts: {1}", Name, (i + 1)));

                                errCode = StartService(ptrServiceHandle, 0, 0);

                                // Nonzero means the SCM accepted the start request. No wait for
                                // the running state follows.
                                if (errCode!=0)
                                    break;

                                err=(int) GetLastError();
                                a_szErrorDescription = string.Format("Error can not start service {0}, System error code {1}, Attempts {2}",Name,err,i+1);
                                m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                                System.Threading.Thread.Sleep(START_SERVICE_SLEEP_TIME);

                            }
                            // errCode still being zero after the loop means all 20 attempts
                            // failed.
                            if (errCode == 0)
                            {
                                m_pSimpleLogger.ERROR_LogMessage(String.Format("Error: The Service {0} was not start after {1} attempts", Name, START_SERVICE_RETRY_COUNT));
                                bRetVal = false;
                            }
                            else
                            {
                                sz_LogMsg = string.Format("Info: The windows service {0} as been start Successfully" ,Name);
                                m_pSimpleLogger.INFO_LogMessage(sz_LogMsg);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                
                // This handler sets the error text and the return value but does not log.
                a_szErrorDescription = String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);

                bRetVal = false;
            }
            finally
            {
                if (false == CloseServiceAndScmGracefully(ref ptrScmHandle, ref ptrServiceHandle))
                {
                    a_szErrorDescription = String.Format("Error: In CloseServiceAndScmGracefully");
                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                }
            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Stops the service through ServiceController and waits up to a_iStopServiceTimeout
        /// milliseconds for the Stopped state. Returns true if the service was already stopped or
        /// reached Stopped within the timeout. Uninstall relies on this before it deletes the
        /// service.
        /// </summary>
        public bool StopService(string Name, uint a_iStopServiceTimeout, ref string a_szErrorDescription)
        {
            m_pSimpleLogger.DEBUG_LogMessage("Enter");

            IntPtr ptrScmHandle = IntPtr.Zero;
            IntPtr ptrServiceHandle = IntPtr.Zero;

            string sz_LogMsg = string.Empty;

            bool bRetVal = true;

            ServiceController serviceCtrl=null;
            TimeSpan StopTimeout = TimeSpan.MinValue;

            try
            {
                try
                {
                    // If the controller cannot be created, serviceCtrl stays null and the rest of
                    // the method only logs and returns false.
                    serviceCtrl = new ServiceController(Name);
                }
                catch (Exception ex)
                {
                   a_szErrorDescription = String.Format("Error: The windows servers {0} not found, System Description {1} " ,Name,ex.Message);
                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);

                    bRetVal = false;
                    serviceCtrl = null;
                }

                if (serviceCtrl != null)
                {
                    if (serviceCtrl.Status == ServiceControllerStatus.Stopped)
                    {
                        sz_LogMsg = string.Format("Info: The windows service already stop");
                        m_pSimpleLogger.INFO_LogMessage(sz_LogMsg);
                        bRetVal = true;
                    }
                    else
                    {

                        // Only a running service gets a Stop command. In any other state, such as
                        // StopPending or Paused, the method just waits for Stopped.
                        if (serviceCtrl.Status == ServiceControllerStatus.Running)
                        {
                            sz_LogMsg = string.Format("Info: The windows service running sending stop command");
                            m_pSimpleLogger.INFO_LogMessage(sz_LogMsg);

                            serviceCtrl.Stop();
                        }

                        // The timeout is in milliseconds. For example, 30000 gives a 30-second
                        // wait.
                        StopTimeout = TimeSpan.FromMilliseconds(a_iStopServiceTimeout);

                        try
                        {
                            // WaitForStatus throws System.ServiceProcess.TimeoutException if
                            // Stopped is not reached in time. That exception is caught before the
                            // general handler below.
                            serviceCtrl.WaitForStatus(ServiceControllerStatus.Stopped, StopTimeout);
                        }
                        catch (System.ServiceProcess.TimeoutException ex)
                        {
                            a_szErrorDescription = String.Format("Error: The windows service {0} not respond to the stop command at time, System Description {1}",Name, ex.Message);
                            m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                            bRetVal = false;

                        }
                        catch (Exception ex)
                        {
                            a_szErrorDescription = String.Format("Error: Failed to wait for the windows service {0} to soped, System Description {1}",Name,ex.Message);
                            m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                            bRetVal = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Also catches exceptions from reading Status, for example when the SCM cannot
                // reach the service.
                a_szErrorDescription = String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                bRetVal = false;
            }
            finally
            {
                try
                {

                    // Releases the controller's handle on every path where one was created.
                    if (serviceCtrl != null)
                    {
                        serviceCtrl.Close();
                    }
                }
                catch (Exception ex)
                {
                    a_szErrorDescription = String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                    bRetVal = false;
                }

            }


            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Reads the current state of the service into CurServiceStat. Returns false and sets the
        /// state to Unknown when the service cannot be opened or queried. If the SCM itself cannot
        /// be opened, CurServiceStat keeps the value the caller passed.
        /// </summary>
        public bool GetServiceStatus(string serviceName, ref ServiceState CurServiceStat, ref string a_szErrorDescription)
        {
            m_pSimpleLogger.DEBUG_LogMessage("Enter");

            bool bRetVal = true;

            IntPtr ptrScmHandle = IntPtr.Zero;
            IntPtr ptrSvcHandle = IntPtr.Zero;

            int err = 0;

            // There is no catch at this level, so an exception outside the inner try reaches the
            // caller after the finally block has closed the handles.
            try
            {
                ptrScmHandle = OpenSCManager(null, null, ServiceManagerRights.AllAccess);
                if (ptrScmHandle == IntPtr.Zero)
                {
                    err = (int)GetLastError();

                    a_szErrorDescription = String.Format("Error can not open sc manager system error code {0}", err);

                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                    bRetVal = false;
                }
                else
                {
                    ptrSvcHandle = OpenService(ptrScmHandle, serviceName, ServiceRights.AllAccess);
                    if (ptrSvcHandle == IntPtr.Zero)
                    {
                        err = (int)GetLastError();

                        a_szErrorDescription = String.Format("Error can not open service system error code {0}", err);
                        CurServiceStat = ServiceState.Unknown;

                        m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                        bRetVal = false;
                    }
                    else
                    {
                        try
                        {

                            SERVICE_STATUS status = new SERVICE_STATUS();
                            if (QueryServiceStatus(ptrSvcHandle, status) == 0)
                            {
                               err = (int)GetLastError();

                               a_szErrorDescription = String.Format("Error can not query service system error code {0}",err);
                               m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                               CurServiceStat = ServiceState.Unknown;
                               bRetVal = false;
                            }
                            else
                            {
                                // Copies the native state unchanged, for example SERVICE_RUNNING
                                // (4) or SERVICE_STOPPED (1).
                                CurServiceStat = status.dwCurrentState;
                            }
                        }
                        catch (Exception ex)
                        {
                            a_szErrorDescription = String.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message);
                            m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                            bRetVal = false;
                        }
                    }
                }
            }
            finally
            {
                if (false == CloseServiceAndScmGracefully(ref ptrScmHandle, ref ptrSvcHandle))
                {
                    a_szErrorDescription = String.Format("Error: In CloseServiceAndScmGracefully");
                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                }
            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Closes the service handle first and then the SCM handle, skipping any that are
        /// IntPtr.Zero. Both closes are tried even if the first one fails. Returns false if either
        /// close failed or an exception occurred. The ref arguments are left unchanged.
        /// </summary>
        public bool CloseServiceAndScmGracefully(ref IntPtr scman, ref IntPtr service)
        {
            m_pSimpleLogger.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            string sz_LogMsg = string.Empty;

            try
            {
                if (service != IntPtr.Zero)
                {
                    if (CloseServiceHandle(service) == 0)
                    {
                        sz_LogMsg = String.Format("Error: In close handle: Occurred error Code {0}", Marshal.GetLastWin32Error());
                        m_pSimpleLogger.ERROR_LogMessage(sz_LogMsg);
                        bRetVal = false;
                    }
                }

                if (scman != IntPtr.Zero)
                {
                    if (CloseServiceHandle(scman) == 0)
                    {
                        sz_LogMsg = String.Format("Error: In close handle: Occurred error Code {0}", Marshal.GetLastWin32Error());
                        m_pSimpleLogger.ERROR_LogMessage(sz_LogMsg);
                        bRetVal = false;
                    }
                }
            }
            catch (Exception ex)
            {

                sz_LogMsg = String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);

                m_pSimpleLogger.ERROR_LogMessage(sz_LogMsg);
                bRetVal = false;
            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Sets the description text of an existing service through ChangeServiceConfig2. Returns
        /// false when the SCM or the service cannot be opened or the call fails.
        /// </summary>
        public bool SetServiceDescription(string a_szServiceName, string a_szServiceDescription, ref string a_szErrorDescription)
        {
            m_pSimpleLogger.DEBUG_LogMessage("Enter");
            bool bRetVal = true;

            string sz_LogMsg = string.Empty;

            IntPtr ptrScmHandle = IntPtr.Zero;
            IntPtr ptrServcieHandle = IntPtr.Zero;
            IntPtr ptrNewServiceDescription = IntPtr.Zero;

            int err = 0;

            SERVICE_DESCRIPTION serviceDescription = null;

            try
            {
                // open the SCM
                ptrScmHandle = OpenSCManager(null, null, ServiceManagerRights.AllAccess);
                if (ptrScmHandle == IntPtr.Zero)
                {
                    err = (int)GetLastError();

                    a_szErrorDescription = String.Format("Error can not open sc manager system error code {0}", err);

                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                    bRetVal = false;
                }
                else
                {
                    // open the service
                    ptrServcieHandle = OpenService(ptrScmHandle, a_szServiceName, ServiceRights.AllAccess);

                    if (ptrServcieHandle == IntPtr.Zero)
                    {
                        a_szErrorDescription = String.Format("Error: The windows service {0} not found", a_szServiceName);
                        m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);

                        bRetVal = false;
                    }
                    else
                    {
                        // The text is copied into unmanaged UTF-16 memory, which the native call
                        // reads through lpDescription. A null description gives IntPtr.Zero, and
                        // the free in the finally block is then skipped.
                        ptrNewServiceDescription = Marshal.StringToCoTaskMemUni(a_szServiceDescription);

                        serviceDescription = new SERVICE_DESCRIPTION();
                        serviceDescription.lpDescription = ptrNewServiceDescription;

                        // ChangeServiceConfig2 returns zero on failure. The error text here does
                        // not include a system error code.
                        if (ChangeServiceConfig2(ptrServcieHandle, SERVICE_CONFIG_DESCRIPTION, serviceDescription) == 0)
                        {
                            a_szErrorDescription = String.Format("Error: Failed to set description to service {0}", a_szServiceName);
                            m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                            bRetVal = false;
                        }
                        else
                        {
                            sz_LogMsg = string.Format("Info: The Service description as been set Successfully");
                            m_pSimpleLogger.INFO_LogMessage(sz_LogMsg);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                a_szErrorDescription = String.Format("Exception Occurred System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                bRetVal = false;
            }
            finally
            {
                try
                {
                    if (false == CloseServiceAndScmGracefully(ref ptrScmHandle, ref ptrServcieHandle))
                    {
                        a_szErrorDescription = String.Format("Error: In CloseServiceAndScmGracefully");
                        m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                    }

                    // The unmanaged copy of the text is freed only after the native call and the
                    // handle cleanup, whether the call succeeded or not.
                    if (ptrNewServiceDescription != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(ptrNewServiceDescription);
                    }
                }
                catch (Exception ex)
                {
                    a_szErrorDescription = String.Format("Exception Occurred System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message);
                    m_pSimpleLogger.ERROR_LogMessage(a_szErrorDescription);
                }

            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Write-only property that replaces the logger used by every method. It is the only way to
        /// supply a logger if the constructor failed to create one.
        /// </summary>
        public SimpleLogger Logger {
            set { m_pSimpleLogger = value; }
        }
    }
}
