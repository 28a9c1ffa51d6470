/*
 * Installs, removes, upgrades and probes an embedded JDK kept in the directory returned by
 * AbstractJavaBasedAtomicAgent.GetAtomicJdkPath. Install copies the JDK subfolder of the setup
 * folder there, uninstall deletes it, and upgrade runs uninstall and then install. The installed
 * version comes from running java -version from that directory: a callback collects its output
 * lines into a shared buffer, and the first line is then parsed. IsNeedtoUpgrade compares that
 * version, part by part as numbers, with the version in the service data. Most methods catch and
 * log exceptions, returning an Error object or a fallback value instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.SystemCallFactory;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines
{
    internal class JdkEmbeddedServicesEngine : AbstractServiceEngines
    {
        /// <summary>
        /// Holds the output of java -version; GetCurrrentVersion replaces it with a new builder
        /// before each run and OnOutputDataReceived appends to it, so it holds only the output of
        /// the latest query.
        /// </summary>
        protected StringBuilder m_VersionOutout;

        /// <summary>
        /// Counts the JDK as installed when the directory from GetAtomicJdkPath exists; its
        /// contents are not checked.
        /// </summary>
        public override bool IsEmbeddedServiceInstalled(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string l_JdkPath = AbstractJavaBasedAtomicAgent.GetAtomicJdkPath();
            bool l_Installed = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance().DirectoryExists(l_JdkPath);
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Installed;
        }

        /// <summary>
        /// Returns true for any input without looking at the service data.
        /// </summary>
        public override bool IsEmbeddedServiceInstalledByFenbeRex(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }

        /// <summary>
        /// Copies the JDK folder under the setup folder to the atomic JDK path; any exception is
        /// stored in the returned Error rather than thrown.
        /// </summary>
        public override Error InstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath)
        {
            Error l_Error = new Error();
            Log4cplus.DEBUG_LogMessage("Enter");
            string l_JavaPath = null;
            string l_JavaSrcPath = null;
            ISystemCall l_ISystemCall = null;
            try
            {
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                // The source must be a subfolder named JDK directly inside the setup folder.
                l_JavaSrcPath = Path.Combine(a_SeupFolderPath, "JDK");
                l_JavaPath = AbstractJavaBasedAtomicAgent.GetAtomicJdkPath();
                l_ISystemCall.CopyDirectory(l_JavaSrcPath, l_JavaPath, true);                
            }
            catch (Exception e)
            {
                l_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            finally
            {
                // Runs whether or not the copy succeeded, so the JDK source is removed from the
                // setup folder after a failed install as well, and a retry needs it to be supplied
                // again.
                l_ISystemCall.DirectoryDelete(l_JavaSrcPath, true);
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// Deletes the atomic JDK directory recursively; a missing directory is skipped without
        /// setting an error, so a second uninstall reports the same result as the first.
        /// </summary>
        public override Error UnInstallEmbeddedService(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Error l_Error = new Error();
            Log4cplus.DEBUG_LogMessage("Enter");
            string l_AtomicJdkPath = null;
            ISystemCall l_ISystemCall = null;
            try
            {
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                l_AtomicJdkPath = AbstractJavaBasedAtomicAgent.GetAtomicJdkPath();

                if(l_ISystemCall.DirectoryExists(l_AtomicJdkPath))
                {
                    l_ISystemCall.DirectoryDelete(l_AtomicJdkPath, true);
                }
            }
            catch (Exception e)
            {
                l_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        public override Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
            return new Error();
        }

        /// <summary>
        /// Runs bin\java.exe from the atomic JDK path with -version, waits for it to exit and
        /// parses the collected output; returns an empty string if the process cannot be started or
        /// an exception occurs, and otherwise whatever GetJavaVersionFromOutput returns.
        /// </summary>
        public override string GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            string l_JavaPath = null;
            ProcessStartInfo l_PSI = null;
            Process l_Process = null;
            ISystemCall l_ISystemCall = null;
            string l_JavaVersion = string.Empty;


            try
            {
                l_ISystemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                l_JavaPath = Path.Combine(AbstractJavaBasedAtomicAgent.GetAtomicJdkPath(), "bin\\java.exe");

                l_PSI = new ProcessStartInfo(l_JavaPath);
                l_PSI.Arguments = string.Format("-version");
                l_PSI.CreateNoWindow = true;
                l_PSI.LoadUserProfile = true;

                // java -version prints its banner to standard error, which is why that stream is
                // redirected; redirection also requires UseShellExecute to be false.
                l_PSI.RedirectStandardError = true;
                l_PSI.UseShellExecute = false;

                l_Process = new Process();
                l_Process.StartInfo = l_PSI;
                // Reset before the process starts so that lines from an earlier query do not end
                // up in this parse.
                m_VersionOutout = new StringBuilder();

                if (!l_ISystemCall.StartProcess(l_Process, null, OnOutputDataReceived))
                {
                    // Records the Win32 last-error code together with the command line for the
                    // log.
                    l_Error.SetError(Marshal.GetLastWin32Error(), string.Format("Failed to run process {0} with arguments {1}", l_JavaPath, l_PSI.Arguments));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
                else
                {
                    l_ISystemCall.ProcessBeginOutputReadLine(l_Process);
                    // Waiting for exit before reading the buffer gives the process time to finish
                    // writing its output.
                    l_ISystemCall.ProcessWaitForExit(l_Process);
                    l_JavaVersion = GetJavaVersionFromOutput(m_VersionOutout.ToString());
                }

            }
            catch (Exception e)
            {
                l_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_JavaVersion;
        }

        /// <summary>
        /// Takes the first line of the output, strips the "java version" label, the quotes and the
        /// surrounding whitespace, and turns underscores into dots; for example java version
        /// "1.8.0_201" becomes 1.8.0.201. For empty input ReadLine yields null, the IndexOf call
        /// throws, and the caught exception leaves null as the result.
        /// </summary>
        protected string GetJavaVersionFromOutput(string a_JavaOutput)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            string l_JavaVersion = null;
            StringReader l_StringReader = null;
            int l_Index = 0;

            try
            {
                using (l_StringReader = new StringReader(a_JavaOutput))
                {
                    l_JavaVersion = l_StringReader.ReadLine();
                }

                l_Index = l_JavaVersion.IndexOf("java version");

                if(l_Index != -1)
                {
                    // Only the first occurrence of the label is removed; first lines in other
                    // formats keep their leading text.
                    l_JavaVersion = l_JavaVersion.Remove(l_Index, "java version".Length).Trim();
                }

                l_JavaVersion = l_JavaVersion.Replace("\"", "").Trim();
                // Converting underscores makes the update number a fourth dot-separated part that
                // IsNeedtoUpgrade can compare as a number.
                l_JavaVersion = l_JavaVersion.Replace("_", ".");
            }
            catch (Exception e)
            {
                l_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_JavaVersion;
        }

        /// <summary>
        /// Receives output lines from the started process; the check skips the null that marks end
        /// of stream as well as blank lines.
        /// </summary>
        protected void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e != null && !string.IsNullOrEmpty(e.Data))
            {
                m_VersionOutout.AppendLine(e.Data);
            }
        }

        /// <summary>
        /// Compares the required version from the service data with the installed one, part by part
        /// as integers from left to right, and stops at the first difference; an upgrade is needed
        /// only when a required part is greater.
        /// </summary>
        public override bool IsNeedtoUpgrade(EmbeddedServiceData a_EmbeddedServiceData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_Upgrade = false;
            Error l_Error = new Error();
            string l_CurrentVersion = null;
            string[] l_NewEmbeddedServiceVersion = null;
            string[] l_CurrentEmbeddedServiceVersion = null;

            try
            {
                l_CurrentVersion = GetCurrrentVersion(a_EmbeddedServiceData);
                l_NewEmbeddedServiceVersion = a_EmbeddedServiceData.EmbeddedServiceVersion.Replace("_",".").Split('.');
                l_CurrentEmbeddedServiceVersion = l_CurrentVersion.Split('.');

                for (int l_Index = 0; l_Index < l_NewEmbeddedServiceVersion.Length; l_Index++)
                {
                    if(l_Index < l_CurrentEmbeddedServiceVersion.Length)
                    {
                        int l_NewVersionNumber = int.Parse(l_NewEmbeddedServiceVersion[l_Index]);
                        int l_CurrentVersionNumber = int.Parse(l_CurrentEmbeddedServiceVersion[l_Index]);

                        if (l_NewVersionNumber > l_CurrentVersionNumber)
                        {
                            l_Upgrade = true;
                            break;
                        }

                        if (l_NewVersionNumber < l_CurrentVersionNumber)
                        {
                            break;
                        }
                    }                   
                }
            }
            catch (Exception e)
            {
                l_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                // A non-numeric part, a null installed version or any other failure caught here
                // makes the answer false, so an error here never triggers an upgrade.
                l_Upgrade = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Upgrade;
        }

        /// <summary>
        /// Uninstalls and then installs from the setup folder; the install is skipped when
        /// uninstall reports failure, and the Error of the last step that ran is returned.
        /// </summary>
        public override Error Upgrade(EmbeddedServiceData a_EmbeddedServiceData, string a_SeupFolderPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            try
            {
                l_Error = UnInstallEmbeddedService(a_EmbeddedServiceData);
                if(!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to uninstall embedded service");
                }
                else
                {
                    l_Error = InstallEmbeddedService(a_EmbeddedServiceData, a_SeupFolderPath);
                    if (!l_Error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to install embedded service");
                    }
                }

            }
            catch (Exception e)
            {
                l_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        /// <summary>
        /// This engine holds no resources, so disposal only logs.
        /// </summary>
        public override void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Returns false for any input and leaves the result unchanged.
        /// </summary>
        public override bool PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            return false;
        }                
    }
}
