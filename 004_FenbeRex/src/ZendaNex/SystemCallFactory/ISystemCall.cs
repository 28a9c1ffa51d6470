using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Text;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex.SystemCallFactory
{
    /// <summary>
    /// Wraps file, directory, service, registry, process and event-log calls behind one interface
    /// so callers can substitute another implementation.
    /// </summary>
    public interface ISystemCall
    {
        /// <summary>
        /// Copies the directory.
        /// </summary>
        /// <param name="a_SourceDirectoryName">Name of the source directory.</param>
        /// <param name="a_DestinationDirectoryName">Name of the destination directory.</param>
        /// <param name="a_Overwrite">if set to <c>true</c> [overwrite].</param>
        void CopyDirectory(string a_SourceDirectoryName, string a_DestinationDirectoryName, bool a_Overwrite);

        /// <summary>
        /// Directoryes the exists.
        /// </summary>
        /// <param name="a_Path">The file path.</param>
        /// <returns></returns>
        bool DirectoryExists(string a_Path);

        /// <summary>
        /// Create a directory (recursivly) if it does not exit
        /// </summary>
        /// <param name="a_Path">The path.</param>
        void CreateDirectory(string a_Path);

        /// <summary>
        /// Directoryes the delete.
        /// </summary>
        /// <param name="a_Path">The a_ path.</param>
        /// <param name="a_Recursive">if set to <c>true</c> [recursive].</param>
        void DirectoryDelete(string a_Path, bool a_Recursive);

        /// <summary>
        /// Return the version number of the file.
        /// </summary>
        /// <param name="a_Path"></param>
        /// <returns></returns>
        FileVersion GetVersionInfo(string a_Path);

        /// <summary>
        /// Determines whether [is windows service installed] [the specified name].
        /// </summary>
        /// <param name="a_ServiceName">Name of the service.</param>
        /// <returns>
        /// 	<c>true</c> if [is windows service installed] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        bool IsWindowsServiceinstalled(string a_ServiceName);

        /// <summary>
        /// Creates the windows service.
        /// </summary>
        /// <param name="ServiceName">Name of the service.</param>
        /// <param name="DisplayName">The display name.</param>
        /// <param name="FileName">The service file name.</param>
        /// <param name="CurrentPath">The current path.</param>
        /// <param name="sz_ServiceParams"></param>
        /// <param name="bInstallatonNeeded">if set to <c>true</c> [b installaton needed].</param>
        /// <returns></returns>
        Error.Error CreatesWindowsService(string ServiceName, string DisplayName,  string FileName, string CurrentPath, 
                                     string sz_ServiceParams, ref bool bInstallatonNeeded);

        /// <summary>
        /// Deletes the windows service.
        /// </summary>
        /// <param name="a_ServiceName">Name of the service.</param>
        /// <returns></returns>
        Error.Error DeleteWindowsService(String a_ServiceName);

        /// <summary>
        /// Starts the windows service.
        /// </summary>
        /// <param name="a_ServiceName">Name of the service.</param>
        /// <returns></returns>
        Error.Error StartWindowsService(string a_ServiceName);

        /// <summary>
        /// Stops the windows service.
        /// </summary>
        /// <param name="Name">Name of the service.</param>
        /// <param name="a_bSynchronizeStop">if set to <c>true</c> [a_b synchronize stop].</param>
        /// <returns></returns>
        Error.Error StopWindowsService(string Name, bool a_bSynchronizeStop);

        /// <summary>
        /// Sets the service start type.
        /// </summary>
        /// <param name="a_ServiceName">Name of the service.</param>
        /// <param name="a_ServiceStartType">Start type of the service.</param>
        /// <returns></returns>
        Error.Error SetServiceStartType(string a_ServiceName, ExternalCallServiceControlInterface.eServiceStartType a_ServiceStartType);

        /// <summary>
        /// Gets the service description.
        /// </summary>
        /// <param name="a_ServiceName">Name of the service.</param>
        /// <param name="a_Description">The description.</param>
        /// <returns></returns>
        Error.Error GetServiceDescription(string a_ServiceName, ref string a_Description);

        /// <summary>
        /// Set the service description.
        /// </summary>
        /// <param name="a_ServiceName">Name of the service.</param>
        /// <param name="a_Description">The service description.</param>
        /// <returns></returns>
        Error.Error SetServiceDescription(string a_ServiceName, string a_Description);
        /// <summary>
        /// Overload taking a separate key name alongside the description.
        /// </summary>
        Error.Error SetServiceDescription(string a_ServiceName, string a_ServiceBinPathKeyname, string a_ServiceDescription);

        /// <summary>
        /// Gets the service bin path.
        /// </summary>
        /// <param name="Name">Name of the service.</param>
        /// <param name="a_szServiceBinPath">The service bin path.</param>
        /// <returns></returns>
        Error.Error GetServiceBinPath(string Name, ref string a_szServiceBinPath);

        /// <summary>
        /// Writes the private profile string to filee.
        /// </summary>
        /// <param name="a_Section">The a_section.</param>
        /// <param name="a_Key">The a_key.</param>
        /// <param name="a_Val">The a_val.</param>
        /// <param name="a_FilePath">The a_file path.</param>
        /// <returns></returns>
        int WritePrivateProfileString(string a_Section, string a_Key, string a_Val, string a_FilePath);

        /// <summary>
        /// Starts the process.
        /// </summary>
        /// <param name="a_ProcessStartInfo">The process start info.</param>
        /// <returns></returns>
        Process StartProcess(ProcessStartInfo a_ProcessStartInfo);

        /// <summary>
        /// Starts the process.
        /// </summary>
        /// <param name="a_Process">The process.</param>
        /// <param name="a_DataReceivedEventHandler">The data received event handler.</param>
        /// <param name="a_ErrorReceivedEventHandler">The error received event handler.</param>
        /// <returns></returns>
        bool StartProcess(Process a_Process, DataReceivedEventHandler a_DataReceivedEventHandler, DataReceivedEventHandler a_ErrorReceivedEventHandler);

        /// <summary>
        /// Processes the begin output read line.
        /// </summary>
        /// <param name="a_Process">The process.</param>
        void ProcessBeginOutputReadLine(Process a_Process);

        /// <summary>
        /// Processes the wait for exit.
        /// </summary>
        /// <param name="a_Process">The a_process.</param>
        void ProcessWaitForExit(Process a_Process);

        /// <summary>
        /// Determines whether [is file exists] [the specified a_ path].
        /// </summary>
        /// <param name="a_Path">The file path.</param>
        /// <returns></returns>
        bool FileExists(string a_Path);

        /// <summary>
        /// Writes all text to a file.
        /// </summary>
        /// <param name="a_Path">The file path.</param>
        /// <param name="a_Contents">The contents.</param>
        /// <param name="a_Encoding">The encoding.</param>
        void FileWriteAllText(string a_Path, string a_Contents, Encoding a_Encoding);

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <param name="a_Path">The file path.</param>
        void FileDelete(string a_Path);

        /// <summary>
        /// Reads all text of a file.
        /// </summary>
        /// <param name="a_Path">The file path.</param>
        /// <returns>The text of the file</returns>
        string ReadAllText(string a_Path);

        /// <summary>
        /// Opens the registry wow.
        /// </summary>
        /// <param name="pCreateSubKey">The sub key path.</param>
        /// <param name="a_pRegistryKey">The opened registry key.</param>
        /// <returns></returns>
        Error.Error OpenRegistryWow(string pCreateSubKey, ref RegistryKey a_pRegistryKey);

        /// <summary>
        /// Openes the sub key for a local machine registery
        /// </summary>
        /// <param name="name"></param>
        /// <param name="writable"></param>
        /// <returns>RegistryKey</returns> 
        RegistryKey LocalMachineOpenSubKey(string name, bool writable);

        /// <summary>
        /// Registries the set value.
        /// </summary>
        /// <param name="a_RegistryKey">The registry key.</param>
        /// <param name="a_Name">The a_ name.</param>
        /// <param name="a_Value">The a_ value.</param>
        /// <param name="a_ValueKind">Kind of the registry value.</param>
        void RegistrySetValue(RegistryKey a_RegistryKey, string a_Name, object a_Value, RegistryValueKind a_ValueKind);

        /// <summary>
        /// Registries the get value.
        /// </summary>
        /// <param name="a_RegistryKey">The registry key.</param>
        /// <param name="a_Name">Name of the value.</param>
        /// <param name="a_Value">The default value.</param>
        /// <returns></returns>
        object RegistryGetValue(RegistryKey a_RegistryKey, string a_Name, object a_Value);

        /// <summary>
        /// Registeries the close.
        /// </summary>
        /// <param name="a_RegistryKey">The registry key.</param>
        void RegisteryClose(RegistryKey a_RegistryKey);

        /// <summary>
        /// Registries the local machine create sub key.
        /// </summary>
        /// <param name="a_SubKey">The a_ sub key.</param>
        /// <returns>The created registry key.</returns>
        RegistryKey RegistryLocalMachineCreateSubKey(string a_SubKey);

        /// <summary>
        /// Gets the process by id.
        /// </summary>
        /// <param name="a_PID">The a_ PID.</param>
        /// <returns></returns>
        Process GetProcessById(int a_PID);

        /// <summary>
        /// Gets the process exit call.
        /// </summary>
        /// <param name="a_Process">The a_ process.</param>
        /// <returns></returns>
        int GetProcessExitCall(Process a_Process);

        /// <summary>
        /// Exports the log and messages.
        /// </summary>
        /// <param name="a_EventLogType">Type of the a_ event log.</param>
        /// <param name="a_Query">The query.</param>
        /// <param name="a_FileName">Name of the a_ file.</param>
        void ExportLogAndMessages(string a_EventLogType, string a_Query, string a_FileName);

        /// <summary>
        /// Finds the files in folder.
        /// </summary>
        /// <param name="a_Path">The a_ path.</param>
        /// <param name="a_SearchPattern">The search pattern.</param>
        /// <param name="a_SearchOption">The search option.</param>
        /// <returns></returns>
        string[] FindFilesInFolder(String a_Path, String a_SearchPattern, SearchOption a_SearchOption);

        /// <summary>
        /// Copies the file.
        /// </summary>
        /// <param name="a_SourcePath">The a_ source path.</param>
        /// <param name="a_DestinationPath">The a_ destination path.</param>
        /// <param name="a_Overwrite">if set to <c>true</c> [a_ overwrite].</param>
        void CopyFile(String a_SourcePath, String a_DestinationPath, bool a_Overwrite);

        /// <summary>
        /// Gets the temp folder.
        /// </summary>
        /// <returns></returns>
        string GetTempFolder();
    }
}
