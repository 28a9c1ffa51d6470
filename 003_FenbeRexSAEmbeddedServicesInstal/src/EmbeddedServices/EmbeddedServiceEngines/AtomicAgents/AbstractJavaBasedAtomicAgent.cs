/*
 * Finds the version of a Java agent jar by running it with "-v" on the JDK under the configured
 * automic root folder. GetAtomicJdkPath builds the JDK path from configuration. GetVersionFromJar
 * starts java.exe with standard output redirected, and OnOutputDataReceived appends each output
 * line to m_VersionOutout, which is reset before every run. Because that builder is shared
 * instance state, two version reads on the same object must not overlap.
 */
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.SystemCallFactory;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents
{
    internal abstract class AbstractJavaBasedAtomicAgent : AbstractAtomicAgent
    {
        /// <summary>
        /// Filled only by OnOutputDataReceived while a version process runs. GetVersionFromJar
        /// replaces it with a new builder before each start, so output from an earlier run never
        /// leaks into the next result.
        /// </summary>
        protected StringBuilder m_VersionOutout;

        #region Public Method
        public static string GetAtomicJdkPath()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string automicRootFolder = null;

            // The root folder comes from the "AutomicRootFolder" property of the
            // "EmbeddedServicesHandler" section. If it is left null, Path.Combine throws
            // ArgumentNullException, and callers such as GetVersionFromJar catch it.
            ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "EmbeddedServicesHandler", "AutomicRootFolder", ref automicRootFolder);
            string atomicJdkPath = Path.Combine(automicRootFolder, "JDK");
            Log4cplus.DEBUG_LogMessage("Leave");
            return atomicJdkPath;
        }
        #endregion Public Method

        #region Protected Methods

        protected Error GetVersionFromJar(string a_JarFilePath, ref string a_version)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            string productName = null;
            string javaApp = null;
            ProcessStartInfo procesStratInfo = null;
            Process process = null;
            ISystemCall systemCall = null;

            try
            {
                systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
                productName = Path.GetFileNameWithoutExtension(a_JarFilePath);
                javaApp = Path.Combine(GetAtomicJdkPath(), "bin\\java.exe");
                procesStratInfo = new ProcessStartInfo(javaApp);
                procesStratInfo.Arguments = string.Format("-jar \"{0}\" -v", a_JarFilePath);
                procesStratInfo.CreateNoWindow = true;
                procesStratInfo.LoadUserProfile = false;
                procesStratInfo.RedirectStandardOutput = true;
                procesStratInfo.UseShellExecute = false;

                process = new Process();
                process.StartInfo = procesStratInfo;
                #region Read Output

                m_VersionOutout = new StringBuilder();

                // A failed start is reported with the last Win32 error code, and no output is
                // read.
                if (!systemCall.StartProcess(process, OnOutputDataReceived, null))
                {
                    error.SetError(Marshal.GetLastWin32Error(), string.Format("Failed to run process {0} with arguments {1}", javaApp, procesStratInfo.Arguments));
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                }
                else
                {
                    // Asynchronous reading can only begin after the process has started. Waiting
                    // for exit before reading the builder means the version text is complete when
                    // it is parsed.
                    systemCall.ProcessBeginOutputReadLine(process);
                    systemCall.ProcessWaitForExit(process);
                    a_version = m_VersionOutout.ToString();
                    a_version = a_version.Replace(string.Format("{0} version", productName),string.Empty);
                    a_version = a_version.Trim();
                    a_version = a_version.Replace("+build", string.Empty);
                }

                #endregion
            }
            catch (System.Exception exception)
            {
                error.SetError(exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }

        protected void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Lines that are null or empty are skipped. The stream sends a null Data value when it
            // ends.
            if (null != e &&
                !string.IsNullOrEmpty(e.Data))
            {
                m_VersionOutout.Append(e.Data);
            }
        }
        #endregion Protected Methods
    }
}
