using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    /// <summary>
    /// Windows service control. Lookups, status, start, stop and the registry reads hand on to
    /// ServiceControlNetInterface; installing, deleting and changing the service configuration go
    /// through the service control manager (advapi32).
    /// </summary>
    public static class ExternalCallServiceControlInterface
    {
        public enum ServiceState
        {
            /// <summary>
            /// Not read, or a state other than the three below (pending stop, paused...).
            /// </summary>
            Undefined,
            Running,
            StartPending,
            Stopped,
        }

        /// <summary>
        /// 003 casts the constant 3 to this enum to mean "disabled", so SERVICE_DISABLED is 3.
        /// </summary>
        public enum eServiceStartType
        {
            manual = 2,
            SERVICE_DISABLED = 3,
        }

        private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        private const uint SERVICE_ALL_ACCESS = 0xF01FF;
        private const uint SERVICE_WIN32_OWN_PROCESS = 0x00000010;
        private const uint SERVICE_AUTO_START = 0x00000002;
        private const uint SERVICE_DEMAND_START = 0x00000003;
        private const uint SERVICE_DISABLED = 0x00000004;
        private const uint SERVICE_ERROR_NORMAL = 0x00000001;
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        private const uint SERVICE_CONFIG_DESCRIPTION = 1;
        private const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVICE_DESCRIPTION
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpDescription;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateService(IntPtr hSCManager, string lpServiceName, string lpDisplayName,
            uint dwDesiredAccess, uint dwServiceType, uint dwStartType, uint dwErrorControl, string lpBinaryPathName,
            string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeleteService(IntPtr hService);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ChangeServiceConfig(IntPtr hService, uint dwServiceType, uint dwStartType, uint dwErrorControl,
            string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName,
            string lpPassword, string lpDisplayName);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ChangeServiceConfig2(IntPtr hService, uint dwInfoLevel, ref SERVICE_DESCRIPTION lpInfo);

        public static bool ServiceIsInstalled(string a_szServiceName)
        {
            ServiceController l_ServiceController = ServiceControlNetInterface.FindServiceController(a_szServiceName);
            if (l_ServiceController == null)
            {
                return false;
            }

            l_ServiceController.Dispose();
            return true;
        }

        /// <summary>
        /// Creates an own-process, auto-start service whose command line is the binary followed by
        /// a_szServiceParams. An existing service is left as it is and a_bInstallationNeeded is
        /// false; after a creation it is true. Returns false with the reason in a_szErrorDescription.
        /// </summary>
        public static bool InstallServiceIfNotInstalled(string a_szServiceName, string a_szDisplayName, string a_szFileName,
            string a_szCurrentPath, string a_szServiceParams, ref bool a_bInstallationNeeded, ref string a_szErrorDescription)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            IntPtr l_hScm = IntPtr.Zero;
            IntPtr l_hService = IntPtr.Zero;

            try
            {
                a_bInstallationNeeded = false;
                l_hScm = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
                if (l_hScm == IntPtr.Zero)
                {
                    a_szErrorDescription = string.Format("Error can not open sc manager system error code {0}", Marshal.GetLastWin32Error());
                    l_bRetVal = false;
                }
                else
                {
                    l_hService = OpenService(l_hScm, a_szServiceName, SERVICE_ALL_ACCESS);
                    if (l_hService != IntPtr.Zero)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("The windows service {0} is already installed", a_szServiceName));
                    }
                    else
                    {
                        l_hService = CreateService(l_hScm, a_szServiceName, a_szDisplayName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
                                                   SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, a_szFileName + " " + a_szServiceParams,
                                                   null, IntPtr.Zero, null, null, null);
                        if (l_hService == IntPtr.Zero)
                        {
                            a_szErrorDescription = string.Format("Error can not create service {0} system error code {1}", a_szServiceName, Marshal.GetLastWin32Error());
                            l_bRetVal = false;
                        }
                        else
                        {
                            a_bInstallationNeeded = true;
                            Log4cplus.INFO_LogMessage(string.Format("The windows service {0} has been created", a_szServiceName));
                        }
                    }
                }
            }
            catch (Exception l_Exception)
            {
                a_szErrorDescription = string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), l_Exception.Message);
                l_bRetVal = false;
            }
            finally
            {
                CloseHandles(ref l_hScm, ref l_hService);
            }

            if (!l_bRetVal)
            {
                Log4cplus.ERROR_LogMessage(a_szErrorDescription);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Stops the service (waiting for it) and deletes it. A service that does not exist counts
        /// as already uninstalled.
        /// </summary>
        public static Error.Error Uninstall(string a_szServiceName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Error = new Error.Error();
            IntPtr l_hScm = IntPtr.Zero;
            IntPtr l_hService = IntPtr.Zero;

            try
            {
                if (OpenServiceHandle(a_szServiceName, ref l_hScm, ref l_hService, l_Error))
                {
                    if (l_hService == IntPtr.Zero)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("The windows service {0} is already uninstalled", a_szServiceName));
                    }
                    else
                    {
                        l_Error = ServiceControlNetInterface.StopService(a_szServiceName, true, null);
                        if (!l_Error.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to stop the windows service {0} before deleting it", a_szServiceName));
                        }
                        else if (!DeleteService(l_hService))
                        {
                            l_Error.SetError(Marshal.GetLastWin32Error(), string.Format("Can not delete windows service {0}", a_szServiceName));
                            Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                        }
                        else
                        {
                            Log4cplus.INFO_LogMessage(string.Format("The windows service {0} successfully uninstalled", a_szServiceName));
                        }
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            finally
            {
                CloseHandles(ref l_hScm, ref l_hService);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Starts the service if it is not running; does not wait for it.
        /// </summary>
        public static Error.Error StartService(string a_szServiceName)
        {
            Error.Error l_Error = new Error.Error();

            if (!ServiceControlNetInterface.StartService(a_szServiceName))
            {
                l_Error.SetError(Marshal.GetLastWin32Error(), string.Format("Failed to start the windows service {0}", a_szServiceName));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        public static Error.Error GetServiceStatus(string a_szServiceName, ref ServiceState a_eServiceState)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Error = new Error.Error();
            ServiceController l_ServiceController = null;

            a_eServiceState = ServiceState.Undefined;
            try
            {
                l_ServiceController = ServiceControlNetInterface.FindServiceController(a_szServiceName);
                if (l_ServiceController == null)
                {
                    l_Error.SetError(ERROR_SERVICE_DOES_NOT_EXIST, string.Format("The windows service {0} not found", a_szServiceName));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
                else
                {
                    switch (l_ServiceController.Status)
                    {
                        case ServiceControllerStatus.Running:
                            a_eServiceState = ServiceState.Running;
                            break;
                        case ServiceControllerStatus.StartPending:
                            a_eServiceState = ServiceState.StartPending;
                            break;
                        case ServiceControllerStatus.Stopped:
                            a_eServiceState = ServiceState.Stopped;
                            break;
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            finally
            {
                if (l_ServiceController != null)
                {
                    l_ServiceController.Dispose();
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        public static Error.Error SetServiceStartType(string a_szServiceName, eServiceStartType a_eServiceStartType)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Error = new Error.Error();
            IntPtr l_hScm = IntPtr.Zero;
            IntPtr l_hService = IntPtr.Zero;
            uint l_uStartType = (a_eServiceStartType == eServiceStartType.SERVICE_DISABLED) ? SERVICE_DISABLED : SERVICE_DEMAND_START;

            try
            {
                if (OpenServiceHandle(a_szServiceName, ref l_hScm, ref l_hService, l_Error))
                {
                    if (l_hService == IntPtr.Zero)
                    {
                        l_Error.SetError(ERROR_SERVICE_DOES_NOT_EXIST, string.Format("The windows service {0} not found", a_szServiceName));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }
                    else if (!ChangeServiceConfig(l_hService, SERVICE_NO_CHANGE, l_uStartType, SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, null, null, null))
                    {
                        l_Error.SetError(Marshal.GetLastWin32Error(), string.Format("Failed to set the start type of the windows service {0} to {1}", a_szServiceName, a_eServiceStartType));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            finally
            {
                CloseHandles(ref l_hScm, ref l_hService);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        public static Error.Error SetServiceDescription(string a_szServiceName, string a_szDescription)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Error = new Error.Error();
            IntPtr l_hScm = IntPtr.Zero;
            IntPtr l_hService = IntPtr.Zero;
            SERVICE_DESCRIPTION l_Description = new SERVICE_DESCRIPTION();

            try
            {
                l_Description.lpDescription = a_szDescription;
                if (OpenServiceHandle(a_szServiceName, ref l_hScm, ref l_hService, l_Error))
                {
                    if (l_hService == IntPtr.Zero)
                    {
                        l_Error.SetError(ERROR_SERVICE_DOES_NOT_EXIST, string.Format("The windows service {0} not found", a_szServiceName));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }
                    else if (!ChangeServiceConfig2(l_hService, SERVICE_CONFIG_DESCRIPTION, ref l_Description))
                    {
                        l_Error.SetError(Marshal.GetLastWin32Error(), string.Format("Failed to set the description of the windows service {0}", a_szServiceName));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            finally
            {
                CloseHandles(ref l_hScm, ref l_hService);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Reads the Description value of the service key.
        /// </summary>
        public static Error.Error GetServiceDescription(string a_szServiceName, ref string a_szDescription)
        {
            return ReadServiceValue(a_szServiceName, "Description", ref a_szDescription);
        }

        /// <summary>
        /// Reads the ImagePath value of the service key, quotes turned into spaces and trimmed.
        /// </summary>
        public static Error.Error GetServiceBinPath(string a_szServiceName, ref string a_szServiceBinPath)
        {
            return ReadServiceValue(a_szServiceName, "ImagePath", ref a_szServiceBinPath);
        }

        private static Error.Error ReadServiceValue(string a_szServiceName, string a_szValueName, ref string a_szValue)
        {
            Error.Error l_Error = new Error.Error();

            if (!ServiceControlNetInterface.GetServiceBinPath(a_szServiceName, a_szValueName, ref a_szValue))
            {
                l_Error.SetError(Marshal.GetLastWin32Error(), string.Format("Failed to read {0} of the windows service {1}", a_szValueName, a_szServiceName));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        /// <summary>
        /// Opens the service control manager and the service. Returns false (error set) when the
        /// manager or the service cannot be opened; a service that does not exist returns true
        /// with a_hService left zero.
        /// </summary>
        private static bool OpenServiceHandle(string a_szServiceName, ref IntPtr a_hScm, ref IntPtr a_hService, Error.Error a_Error)
        {
            a_hScm = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (a_hScm == IntPtr.Zero)
            {
                a_Error.SetError(Marshal.GetLastWin32Error(), "Can not open the service control manager");
                Log4cplus.ERROR_LogMessage(a_Error.BuildErrorReport());
                return false;
            }

            a_hService = OpenService(a_hScm, a_szServiceName, SERVICE_ALL_ACCESS);
            if (a_hService == IntPtr.Zero)
            {
                int l_iLastError = Marshal.GetLastWin32Error();
                if (l_iLastError != ERROR_SERVICE_DOES_NOT_EXIST)
                {
                    a_Error.SetError(l_iLastError, string.Format("Can not open the windows service {0}", a_szServiceName));
                    Log4cplus.ERROR_LogMessage(a_Error.BuildErrorReport());
                    return false;
                }
            }

            return true;
        }

        private static void CloseHandles(ref IntPtr a_hScm, ref IntPtr a_hService)
        {
            try
            {
                if (a_hService != IntPtr.Zero)
                {
                    CloseServiceHandle(a_hService);
                    a_hService = IntPtr.Zero;
                }
                if (a_hScm != IntPtr.Zero)
                {
                    CloseServiceHandle(a_hScm);
                    a_hScm = IntPtr.Zero;
                }
            }
            catch (Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: failed to close service handles, System Description {0}", l_Exception.Message));
            }
        }
    }
}
