/*
 * Manages Windows services for the rest of the program. It reads and writes values under
 * HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\<name>, finds a ServiceController by name,
 * starts, stops and waits on services, and kills running processes by name. Each method wraps its
 * work in a try/catch and reports failure through a bool, a null controller or an Error.Error
 * object, logging the cause. StartService and StopService both locate their controller through
 * FindServiceController, and StopService calls KillProcessList after a synchronous stop. Among the
 * registry methods, only GetServiceBinPath returns false when the service key is missing.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;

using FenbeRex.ZendaNex.Error;
using Microsoft.Win32;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    public class ServiceControlNetInterface
    {
        #region Service Control API's

        /// <summary>
        /// Reads a value from the service's key, turns every double quote into a space and trims
        /// only the ends. For example, "C:\Program Files\svc.exe" -run becomes C:\Program
        /// Files\svc.exe  -run, with two spaces left inside where the closing quote was. When the
        /// key does not exist, the output is set to null and the method returns false.
        /// </summary>
        public static bool GetServiceBinPath(String a_szServiceName, String szServiceBinPathKeyname, ref String a_szServiceBinPath)
        {

            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetCode = true; //Assume success

            RegistryKey subKey = null;
            // The service name is inserted as-is, so it must be the service's key name, not its
            // display name. The key is opened read-only here.
            string registryPath = string.Format(@"SYSTEM\CurrentControlSet\services\{0}", a_szServiceName);

            try
            {
                using (subKey = Registry.LocalMachine.OpenSubKey(registryPath))
                {

                    if (subKey == null)
                    {
                        a_szServiceBinPath = null;
                        Log4cplus.INFO_LogMessage(String.Format("The Services {0} not found in the system", a_szServiceName));
                        l_bRetCode = false;
                    }
                    else
                    {
                        //Read the requested service value
                        a_szServiceBinPath = (String)subKey.GetValue(szServiceBinPathKeyname);
                        //Remove ""
                        a_szServiceBinPath = a_szServiceBinPath.Replace('\"', ' ');
                        a_szServiceBinPath = a_szServiceBinPath.Trim();
                    }
                }
            }
            catch (System.Exception e)
            {
                // The logged code is whatever Marshal.GetLastWin32Error holds from the most recent
                // P/Invoke call that saved one; the exception message carries the cause of this
                // failure.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                l_bRetCode = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetCode;
        }


        /// <summary>
        /// Writes pServiceDescription into the named value only when that value is missing or
        /// empty, so an existing text is never overwritten. The key is opened writable, which needs
        /// rights to modify HKEY_LOCAL_MACHINE. A missing service key is logged and still returns
        /// true. Any exception returns false, including a non-string existing value that fails the
        /// cast.
        /// </summary>
        public static bool BuildServiceDescription(String a_szServiceName, String szServiceBinPathKeyname, String pServiceDescription)
        {

            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetCode = true; //Assume success

            RegistryKey subKey = null;
            string registryPath = string.Format(@"SYSTEM\CurrentControlSet\services\{0}", a_szServiceName);

            try
            {
                using (subKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
                {

                    if (subKey == null)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("The Services {0} not found in the system", a_szServiceName));
                    }
                    else
                    {
                        //Check the Description if exist
                        String l_szDescription = String.Empty;
                        // Passing string.Empty as the default sends a missing value and an empty
                        // string into the same branch below. The == between two strings compares
                        // their contents.
                        l_szDescription = (String)subKey.GetValue(szServiceBinPathKeyname, string.Empty);

                        if (string.Empty == l_szDescription)
                        {
                            //Set the new description
                            subKey.SetValue(szServiceBinPathKeyname, pServiceDescription);
                        }
                    }

                }
            }
            catch (System.Exception e)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), e.Message));
                l_bRetCode = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bRetCode;
        }

        /// <summary>
        /// Reads the WOW64 DWORD of the service key into bWow64, giving 0 when the value is absent.
        /// When the service key is missing, bWow64 keeps the caller's value and the method still
        /// returns true. A value that is not a DWORD makes the int cast throw, so the method
        /// returns false.
        /// </summary>
        public static bool IsWow64Service(String a_szServiceName, ref int bWow64)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetCode = true; //Assume success

            RegistryKey subKey = null;
            string registryPath = string.Format(@"SYSTEM\CurrentControlSet\services\{0}", a_szServiceName);

            try
            {
                using (subKey = Registry.LocalMachine.OpenSubKey(registryPath, true))
                {

                    if (subKey == null)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("The Services {0} not found in the system", a_szServiceName));
                    }
                    else
                    {
                        bWow64 = (int)subKey.GetValue("WOW64", 0);
                        Log4cplus.INFO_LogMessage(String.Format("Info:Service: {0} is a Wow64={1}", a_szServiceName, bWow64));
                    }
                }
            }
            catch (System.Exception e)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), e.Message));
                l_bRetCode = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bRetCode;
        }


        /// <summary>
        /// Scans the services returned by ServiceController.GetServices, which excludes device
        /// drivers, and returns the first one whose service name matches ignoring case, so
        /// myservice matches MyService. Display names are not compared. Returns null when nothing
        /// matches or the enumeration throws, so callers must check for null.
        /// </summary>
        public static ServiceController FindServiceController(String a_szServiceName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            ServiceController l_ServiceController = null;
            try
            {
                foreach (var l_tempServciceController in ServiceController.GetServices())
                {
                    if (l_tempServciceController.ServiceName.ToLower() == a_szServiceName.ToLower())
                    {
                        //find service
                        l_ServiceController = l_tempServciceController;
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                l_ServiceController = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_ServiceController;
        }

        /// <summary>
        /// Requests a start only when the status is not Running, and returns without waiting for
        /// the service to come up; use WaitForServiceStatus when the caller needs Running. A
        /// service that is not installed is logged and still returns true; only an exception
        /// returns false.
        /// </summary>
        public static bool StartService(String a_szServiceName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetCode = true; //Assume success

            ServiceController l_ServiceController = null;

            try
            {

                l_ServiceController = FindServiceController(a_szServiceName);
                if (null == l_ServiceController)
                {

                    Log4cplus.INFO_LogMessage(String.Format("The Service not install {0}", a_szServiceName));
                }
                else if (l_ServiceController.Status != ServiceControllerStatus.Running)
                {
                    l_ServiceController.Start();
                }
                
            }
            catch (System.Exception e)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                l_bRetCode = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetCode;

        }

        /// <summary>
        /// Sends a stop only from the running, pending or paused states listed below. With
        /// a_SynchronizeStop it also waits up to 15 seconds for Stopped and then kills the
        /// processes named in a_processToKillList.
        /// </summary>
        public static Error.Error StopService(String a_szServiceName, bool a_SynchronizeStop, String[] a_processToKillList = null)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Err = null;

            System.ServiceProcess.ServiceController l_service = null;

            TimeSpan l_ServiceTimeout = TimeSpan.FromMilliseconds(15000);

            try
            {
                l_Err = new Error.Error();

                l_service = FindServiceController(a_szServiceName);
                if (null == l_service)
                {

                    Log4cplus.INFO_LogMessage(String.Format("The Service not install {0}", a_szServiceName));
                }
                else
                {
                    // StopPending and Stopped are left out, so a service that is already stopping
                    // gets no second stop request.
                    if (l_service.Status == ServiceControllerStatus.StartPending ||
                        l_service.Status == ServiceControllerStatus.Running ||
                        l_service.Status == ServiceControllerStatus.ContinuePending ||
                        l_service.Status == ServiceControllerStatus.PausePending ||
                        l_service.Status == ServiceControllerStatus.Paused)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Stop Service:{0} The service status was {1}", a_szServiceName, l_service.Status));
                        l_service.Stop();
                    }


                    if (a_SynchronizeStop)
                    {
                        // If Stopped is not reached within the timeout, WaitForStatus throws
                        // System.ServiceProcess.TimeoutException, which lands in the catch below.
                        l_service.WaitForStatus(ServiceControllerStatus.Stopped, l_ServiceTimeout);

                    }
                }
            }
            catch (System.Exception e)
            {
                l_Err.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }
            finally
            {

                // The controller is closed and disposed on every path, including after an
                // exception.
                if (null != l_service)
                {
                    //Relwese
                    l_service.Close();
                    l_service.Dispose();
                }

                // The kill runs in finally, so it happens even when the service was not found, the
                // stop threw or the wait timed out. Its result replaces l_Err, so with
                // a_SynchronizeStop true the returned Error reflects only the process kill, and a
                // stop or wait error appears only in the log.
                if (a_SynchronizeStop)
                {
                    l_Err = KillProcessList(a_processToKillList);
                    if (!l_Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to kill process"));
                    }
                }

            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Err;


        }

        //WaitForServiceStatus -
        //  a_szServiceName  :  Name of the service
        //  DesiredStatus : Status to wait for - Running, Stopped Etc.
        //  RequiredTimeout : Timeout in ms
        public static Error.Error WaitForServiceStatus(String a_szServiceName, ServiceControllerStatus DesiredStatus, UInt32 RequiredTimeout)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Err = null;

            // RequiredTimeout is in milliseconds; for example, 30000 gives a 30-second wait.
            // WaitForStatus polls the service until it reports DesiredStatus or the time runs out.
            TimeSpan l_ServiceTimeout = TimeSpan.FromMilliseconds(RequiredTimeout);
            ServiceController l_service = null;

            try
            {
                l_Err = new Error.Error();

                // This builds the controller directly from the name instead of enumerating
                // services as FindServiceController does. Any failure to reach the service shows
                // up as an exception from the wait and is returned in the Error.
                l_service = new ServiceController(a_szServiceName);
                if (null == l_service)
                {

                    Log4cplus.INFO_LogMessage(String.Format("The Service not install {0}", a_szServiceName));
                    return l_Err;
                }

                l_service.WaitForStatus(DesiredStatus, l_ServiceTimeout);

            }
            catch (System.ServiceProcess.TimeoutException te)
            {
                l_Err.SetError(te);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }
            catch (System.Exception e)
            {
                l_Err.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Err;
        }

        //KillProcessList: Kill process if the process run - 
        // l_processToKillList: list of process to kill
        public static Error.Error KillProcessList(string[] l_processToKillList)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            string l_szName = null;
            Error.Error l_Err = null;

            try
            {
                l_Err = new Error.Error();

                // A null or empty list is not an error: it is logged and a success Error is
                // returned.
                if (null == l_processToKillList || l_processToKillList.Length <= 0)
                {
                    Log4cplus.INFO_LogMessage(String.Format("No Process list to kill supplied"));
                }
                else
                {
                    // Every running process is compared with every list entry, so a name listed
                    // twice gets Kill called once per entry on the same process.
                    foreach (Process l_process in Process.GetProcesses())
                    {

                        // ProcessName already has no .exe extension, and
                        // GetFileNameWithoutExtension also cuts text after a final dot, so a
                        // process named my.tool becomes my. List entries are only lowercased, so
                        // they must be bare names: Agent matches the process of agent.exe, but an
                        // entry agent.exe never matches.
                        l_szName = Path.GetFileNameWithoutExtension(l_process.ProcessName).ToLower();

                        foreach (string l_toKill in l_processToKillList)
                        {

                            if (l_szName != l_toKill.ToLower())
                            {                            
                                continue;
                            }

                            // A failing Kill, such as on a process that already exited or that the
                            // caller lacks rights to end, is recorded in l_Err. The scan then
                            // continues with the next entry and process.
                            try
                            {
                                Log4cplus.INFO_LogMessage(string.Format("Kill Process {0} ID {1}", l_process.ProcessName, l_process.Id));
                                l_process.Kill();
                            }
                            catch (System.Exception e)
                            {
                                l_Err.SetError(e);
                                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
                            }
                        }

                    }
                }
            }
            catch (System.Exception e)
            {
                // An exception outside the inner try, such as reading the name of a process that
                // exited during the scan, ends the whole scan.
                l_Err.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Err;
        }

        #endregion
    };

}
