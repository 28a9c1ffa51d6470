/*
 * Provides the ISystemCall implementation as a thin layer over file, directory, process, registry,
 * Windows service and event log operations. Most methods forward to a .NET API or to
 * ExternalCallServiceControlInterface, ServiceControlNetInterface, ExternalCallRegistry or
 * ExternCalls, and return the result unchanged. CreatesWindowsService and the three-argument
 * SetServiceDescription turn a false result into an Error that carries the last Win32 error and is
 * logged. The process helpers are meant to be called in sequence: StartProcess with handlers, then
 * ProcessBeginOutputReadLine, then ProcessWaitForExit.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using FenbeRex.ZendaNex.UnmanagedInterface;
using Microsoft.Win32;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;


namespace FenbeRex.ZendaNex.SystemCallFactory
{
    /// <summary>
    /// The constructor is private, so other code obtains the instance through SystemCallFactory,
    /// which calls CSingleton&lt;SystemCall&gt;.CreateInstance.
    /// </summary>
    class SystemCall : ISystemCall
    {
        private SystemCall()
        {
        }

        public void CopyDirectory(string a_SourceDirectoryName, string a_DestinationDirectoryName, bool a_Overwrite)
        {
            // The Visual Basic FileSystem helper copies the whole directory tree; with a_Overwrite
            // false it throws when a destination file already exists.
            FileSystem.CopyDirectory(a_SourceDirectoryName, a_DestinationDirectoryName, a_Overwrite);
        }


        public bool DirectoryExists(string a_Path)
        {
            return Directory.Exists(a_Path);
        }
        public void CreateDirectory(string a_Path)
        {
            // Creates any missing parent directories and does nothing if the path already exists.
            Directory.CreateDirectory(a_Path);
        }
        public void DirectoryDelete(string a_Path, bool a_Recursive)
        {
            // With a_Recursive false, a directory that is not empty causes an IOException.
            Directory.Delete(a_Path, a_Recursive);
        }

        /// <summary>
        /// Copies the numeric file version parts and the product version string out of
        /// FileVersionInfo into the project's FileVersion type.
        /// </summary>
        public FileVersion GetVersionInfo(string a_Path)
        {
            FileVersion l_FileVersion = new FileVersion();
            FileVersionInfo l_FileVersionInfo = FileVersionInfo.GetVersionInfo(a_Path);

            l_FileVersion.FileBuildPart = l_FileVersionInfo.FileBuildPart;
            l_FileVersion.FileMajorPart = l_FileVersionInfo.FileMajorPart;
            l_FileVersion.FileMinorPart = l_FileVersionInfo.FileMinorPart;
            l_FileVersion.FilePrivatePart = l_FileVersionInfo.FilePrivatePart;
            l_FileVersion.ProductVersion = l_FileVersionInfo.ProductVersion;

            return l_FileVersion;
        }

        public Boolean IsWindowsServiceinstalled(String a_ServiceName)
        {
            return ExternalCallServiceControlInterface.ServiceIsInstalled(a_ServiceName);
        }

        public Error.Error StartWindowsService(String a_ServiceName)
        {
            return ExternalCallServiceControlInterface.StartService(a_ServiceName);
        }

        public int WritePrivateProfileString(String a_Section, String a_Key, String a_Val, String a_FilePath)
        {
            return ExternCalls.WritePrivateProfileString(a_Section, a_Key, a_Val, a_FilePath);
        }

        public Process StartProcess(ProcessStartInfo a_ProcessStartInfo)
        {
            return Process.Start(a_ProcessStartInfo);
        }


        /// <summary>
        /// Handlers are attached before Start, but they only receive lines after
        /// ProcessBeginOutputReadLine starts the asynchronous reads; a null handler leaves that
        /// stream unsubscribed.
        /// </summary>
        public Boolean StartProcess(Process a_Process, DataReceivedEventHandler a_DataReceivedEventHandler, DataReceivedEventHandler a_ErrorReceivedEventHandler)
        {
            if (a_DataReceivedEventHandler != null)
            {
                a_Process.OutputDataReceived += a_DataReceivedEventHandler;
                a_Process.EnableRaisingEvents = true;
            }

            if (a_ErrorReceivedEventHandler != null)
            {
                a_Process.ErrorDataReceived += a_ErrorReceivedEventHandler;
                a_Process.EnableRaisingEvents = true;
            }

            // Process.Start returns false when no new process resource was started, for example
            // when an existing process is reused.
            return a_Process.Start();
        }

        /// <summary>
        /// Each asynchronous read starts only if its stream was redirected, because
        /// BeginOutputReadLine and BeginErrorReadLine throw InvalidOperationException otherwise.
        /// </summary>
        public void ProcessBeginOutputReadLine(Process a_Process)
        {
            if (a_Process.StartInfo.RedirectStandardOutput)
            {
                a_Process.BeginOutputReadLine();
            }

            if (a_Process.StartInfo.RedirectStandardError)
            {
                a_Process.BeginErrorReadLine();
            }
        }


        public void ProcessWaitForExit(Process a_Process)
        {
            // Waits without a timeout; when asynchronous reads are active, this overload also
            // waits until the redirected output has been fully handled.
            a_Process.WaitForExit();
        }

        public Boolean FileExists(String a_Path)
        {
            return File.Exists(a_Path);
        }
        public void FileWriteAllText(String a_Path, String a_Contents, Encoding a_Encoding)
        {
            File.WriteAllText(a_Path, a_Contents, a_Encoding);
        }

        public void FileDelete(String a_Path)
        {
            File.Delete(a_Path);
        }

        public string ReadAllText(String a_Path)
        {
           return File.ReadAllText(a_Path);
        }

        /// <summary>
        /// On success the returned Error is left as constructed; on failure it holds the last Win32
        /// error and the service account name reported by the native call. bInstallatonNeeded is
        /// set by the native helper.
        /// </summary>
        public Error.Error CreatesWindowsService(string ServiceName, string DisplayName, string FileName, string CurrentPath, string sz_ServiceParams, ref Boolean bInstallatonNeeded)
        {


            String l_pszServiceAccountName = null;
            Error.Error l_Error = new Error.Error();

            if (!ExternalCallServiceControlInterface.InstallServiceIfNotInstalled(ServiceName, DisplayName, FileName, CurrentPath, sz_ServiceParams, ref bInstallatonNeeded, ref l_pszServiceAccountName))
            {
                l_Error.SetError(Marshal.GetLastWin32Error(), l_pszServiceAccountName);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        public Error.Error DeleteWindowsService(string a_ServiceName)
        {
            return ExternalCallServiceControlInterface.Uninstall(a_ServiceName);
        }

        public Error.Error StopWindowsService(string Name, Boolean a_bSynchronizeStop)
        {
            // Passes null as the third argument to ServiceControlNetInterface.StopService.
            return ServiceControlNetInterface.StopService(Name, a_bSynchronizeStop, null);
        }

        /// <summary>
        /// This overload goes through ServiceControlNetInterface with a bin-path key name and
        /// builds its own Error from a bool result, while the two-argument overload below returns
        /// the native helper's Error directly.
        /// </summary>
        public Error.Error SetServiceDescription(String a_ServiceName, String a_ServiceBinPathKeyname, String a_ServiceDescription)
        {
            Error.Error l_Error = new Error.Error();

            if (!ServiceControlNetInterface.BuildServiceDescription(a_ServiceName, a_ServiceBinPathKeyname, a_ServiceDescription))
            {
                l_Error.SetError(Marshal.GetLastWin32Error(), "Failed to set service description");
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            return l_Error;
        }

        public Error.Error SetServiceDescription(String a_ServiceName, String a_Description)
        {
            return ExternalCallServiceControlInterface.SetServiceDescription(a_ServiceName, a_Description);
        }

        public Error.Error SetServiceStartType(String a_ServiceName, ExternalCallServiceControlInterface.eServiceStartType a_ServiceStartType)
        {
            return ExternalCallServiceControlInterface.SetServiceStartType(a_ServiceName, a_ServiceStartType);
        }

        public Error.Error GetServiceDescription(String a_ServiceName, ref String a_Description)
        {
            return  ExternalCallServiceControlInterface.GetServiceDescription(a_ServiceName, ref a_Description);
        }

        public Error.Error GetServiceBinPath(string Name, ref string a_szServiceBinPath)
        {
            return ExternalCallServiceControlInterface.GetServiceBinPath(Name, ref a_szServiceBinPath);
        }


        public Error.Error OpenRegistryWow(string pCreateSubKey, ref RegistryKey a_pRegistryKey)
        {
            return ExternalCallRegistry.OpenRegistryWow(pCreateSubKey, ref a_pRegistryKey);
        }

        /// <summary>
        /// OpenSubKey returns null when the key does not exist; the caller owns the returned key
        /// and releases it with RegisteryClose.
        /// </summary>
        public RegistryKey LocalMachineOpenSubKey(string name, bool writable)
        {
            return Registry.LocalMachine.OpenSubKey(name, writable);
        }

        public void RegistrySetValue(RegistryKey a_RegistryKey, string a_Name, object a_Value, RegistryValueKind a_ValueKind)
        {
            a_RegistryKey.SetValue(a_Name, a_Value, a_ValueKind);
        }

        public object RegistryGetValue(RegistryKey a_RegistryKey, string a_Name, object a_DefaultValue)
        {
            // Returns a_DefaultValue when the named value is absent from the key.
            return a_RegistryKey.GetValue(a_Name, a_DefaultValue);
        }

        public void RegisteryClose(RegistryKey a_RegistryKey)
        {
            a_RegistryKey.Close();
        }

        public RegistryKey RegistryLocalMachineCreateSubKey(String a_SubKey)
        {
            // Opens the key if it exists or creates it otherwise, for writing under
            // HKEY_LOCAL_MACHINE.
            return Registry.LocalMachine.CreateSubKey(a_SubKey);
        }

        public Process GetProcessById(int a_PID)
        {
            // Throws ArgumentException if no process with that ID is running.
            return Process.GetProcessById(a_PID);
        }

        public int GetProcessExitCall(Process a_Process)
        {
            // Reading ExitCode throws InvalidOperationException while the process is still
            // running.
            return a_Process.ExitCode;
        }

        /// <summary>
        /// PathType.LogName makes a_EventLogType a log name. Only events matching a_Query are
        /// exported to a_FileName, together with their display messages.
        /// </summary>
        public void ExportLogAndMessages(string a_EventLogType, string a_Query, string a_FileName)
        {
            EventLogSession l_SystemLog = null;
            using (l_SystemLog = new EventLogSession())
            {
                l_SystemLog.ExportLogAndMessages(a_EventLogType, PathType.LogName, a_Query, a_FileName);
                l_SystemLog.Dispose();
            }
        }


        public String[] FindFilesInFolder(String a_Path, String a_SearchPattern, System.IO.SearchOption a_SearchOption)
        {
            // Returns full paths; a missing a_Path throws DirectoryNotFoundException.
            return Directory.GetFiles(a_Path, a_SearchPattern, a_SearchOption);
        }


        public void CopyFile(String a_SourcePath, String a_DestinationPath, Boolean a_Overwrite)
        {
            // With a_Overwrite false, an existing destination file causes an IOException.
            File.Copy(a_SourcePath, a_DestinationPath, a_Overwrite);
        }

        public String GetTempFolder()
        {
            // The returned temp path ends with a directory separator.
            return Path.GetTempPath();
        }
    }
}
