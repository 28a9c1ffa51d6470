using System;
using System.Linq;
using System.Diagnostics;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;





namespace FenbeRex.ServiceControlUtilities
{
    /// <summary>
    /// Writes to one file chosen by Init. No method here lets an exception escape, and a failed
    /// write is dropped silently.
    /// </summary>
    internal class SimpleLogger
    {
        protected string m_szLogFilePath;
        protected LogLevel m_eLogLevel;

        /// <summary>
        /// The value 2 has no name. Cast from an int in InitLogger, it passes the eWarn check but
        /// not the eInfo check, so it logs the same as eWarn.
        /// </summary>
        internal enum LogLevel
        {
            eError = 0,
            eWarn = 1,
            eInfo = 3,
            eDebug = 4
        }

        /// <summary>
        /// CTOR
        /// </summary>
        public SimpleLogger()
        {
            try
            {
                m_szLogFilePath = string.Empty;
                m_eLogLevel = LogLevel.eError;
            }
            catch (System.Exception /*_ex*/)
            {
                
            }
        }

        /// <summary>
        /// Init the simple logger. The obj will try to create the file folder if not exist
        /// </summary>
        /// <param name="a_szLogFilePath">the log file path</param>
        /// <param name="a_eLogLevel">the logged log level</param>
        /// <returns></returns>
        public bool Init(string a_szLogFilePath, LogLevel a_eLogLevel)
        {
            bool pbRetVal = true;
            string szDir = string.Empty;
            try
            {
                // A bare file name such as "a.log" gives an empty directory, and a root or null
                // path gives null. CreateDirectory then throws, the catch clears the settings, and
                // the result is false.
                szDir = System.IO.Path.GetDirectoryName(a_szLogFilePath);
                pbRetVal = System.IO.Directory.Exists(szDir);
                // If the directory is missing and creating it throws, control goes to the catch
                // below, which leaves the logger disabled.
                if (pbRetVal == false && System.IO.Directory.CreateDirectory(szDir) == null)
                {
                    pbRetVal = false;
                }
                else
                {
                    pbRetVal = true;
                    m_szLogFilePath = a_szLogFilePath;
                    m_eLogLevel = a_eLogLevel;
                }

                // make sure no MB log params..
                if (pbRetVal == false)
                {
                    // An empty path turns every log method into a no-op, so a failed Init leaves
                    // logging off rather than half set.
                    m_szLogFilePath = string.Empty;
                    m_eLogLevel = LogLevel.eError;
                }
            }
            // ok there is nohp we can lo from this point so we wil not do an thing
            catch (System.Exception /*_ex*/)
            {
                pbRetVal = false;
                // mmake sure no MB log params..
                m_szLogFilePath = string.Empty;
                m_eLogLevel = LogLevel.eError;
            }

            return pbRetVal;
        }
        public void DEBUG_LogMessage(string a_szMessage)
        {
            bool pbIsLoggerNotInited = true;

            try
            {
                // 1. if there is log file spsecified and loggin level at least Debug
                // 1.a. append current class method name into the log text
                // 3.b. log the message to the log file.
                pbIsLoggerNotInited = string.IsNullOrEmpty(m_szLogFilePath);
                // Logging stays off until Init has stored a path. The level must be at least
                // eDebug (4).
                if ((m_eLogLevel >= LogLevel.eDebug) && (pbIsLoggerNotInited == false))
                {
                    AppendMethodName(ref a_szMessage);
                    WriteLogStringToFile(a_szMessage);
                }
            }
            catch (System.Exception /*_ex*/)
            {
            }
        }

        public void INFO_LogMessage(string a_szMessage)
        {
            bool pbIsLoggerNotInited = true;

            try
            {
                // 1. if there is log file spsecified and loggin level at least Info
                // 2.a. append current class method name into the log text
                // 2.b. log the message to the log file
                pbIsLoggerNotInited = string.IsNullOrEmpty(m_szLogFilePath);
                if ((m_eLogLevel >= LogLevel.eInfo) && (pbIsLoggerNotInited == false))
                {
                    AppendMethodName(ref a_szMessage);
                    WriteLogStringToFile(a_szMessage);
                }
            }
            catch (System.Exception /*_ex*/)
            {
            }
        }

        public void WARN_LogMessage(string a_szMessage)
        {
            bool pbIsLoggerNotInited = true;

            try
            {
                // 1. if there is log file spsecified and loggin level at least Warn
                // 2.a. append current class method name into the log text
                // 2.b. log the message to the log file.
                pbIsLoggerNotInited = string.IsNullOrEmpty(m_szLogFilePath);
                if ((m_eLogLevel >= LogLevel.eWarn) && (pbIsLoggerNotInited == false))
                {
                    AppendMethodName(ref a_szMessage);
                    WriteLogStringToFile(a_szMessage);
                }
            }
            catch (System.Exception /*_ex*/)
            {
            }
        }

        public void ERROR_LogMessage(string a_szMessage)
        {
            bool pbIsLoggerNotInited = true;

            try
            {
                // 1. if there is log file spsecified and loggin level at least Error
                // 2.a. append current class method name into the log text
                // 2.b. log the message to the log file.
                pbIsLoggerNotInited = string.IsNullOrEmpty(m_szLogFilePath);
                // eError is 0, so any level set through Init passes this check. Only the path
                // decides whether the entry is written.
                if ((m_eLogLevel >= LogLevel.eError) && (pbIsLoggerNotInited == false))
                {
                    AppendMethodName(ref a_szMessage);
                    WriteLogStringToFile(a_szMessage);
                }
            }
            catch (System.Exception /*_ex*/)
            {
            }

        }

        protected void AppendMethodName(ref string a_szMessage)
        {
            string pszMethodName = string.Empty;
            string pszCurrentClassName = string.Empty;
            string pszProcessName = string.Empty;
            string pszTimeStamp = string.Empty;
            System.DateTime poTime = DateTime.MinValue;

            try
            {
                poTime = System.DateTime.Now;
                // Day comes before month, and milliseconds are joined by a colon. For example,
                // 4:07:09.5 PM is written as "16:07:09:500" after the date.
                pszTimeStamp = string.Format("{0:00}/{1:00}/{2:0000} {3:00}:{4:00}:{5:00}:{6:000}",
                    poTime.Day, poTime.Month, poTime.Year, poTime.Hour, poTime.Minute, poTime.Second, poTime.Millisecond);

                // 'check' classes stack & get previous calling method name
                var st = new StackTrace();
                var frames = st.GetFrames();

                // set method name
                pszMethodName = frames[2].GetMethod().Name;

                // copy the name of the 'calling class'
                pszCurrentClassName = frames[2].GetMethod().ReflectedType.Name;

                // set process name 
                pszProcessName = Process.GetCurrentProcess().ProcessName;

                // copy the info into the log text
                a_szMessage = string.Format("{0} {1}::{2}::{3} {4}\r\n", pszTimeStamp, pszProcessName, pszCurrentClassName,
                    pszMethodName, a_szMessage);
            }
            catch (System.Exception /*_ex*/)
            {
            }
        }

        protected void WriteLogStringToFile(string a_szMessage)
        {
            try
            {
                // Opens, appends and closes the file on every call, and creates the file if it is
                // missing. Any failure is swallowed and the entry is lost.
                System.IO.File.AppendAllText(m_szLogFilePath, a_szMessage);
            }
            catch (System.Exception /*_ex*/)
            {
            }
        }



    }

    /// <summary>
    /// Wraps PInvokeServiceControl for the deployment tool. Every method catches all exceptions and
    /// returns 1 on success or 0 on failure, with details passed back through ref strings.
    /// </summary>
    public class ServiceControlImplementation : IServiceControlInterface
    {
        private SimpleLogger m_pSimpleLogger;
        PInvokeServiceControl m_pPInvokeServiceControl;

        public ServiceControlImplementation()
        {
            try
            {
                m_pPInvokeServiceControl = new PInvokeServiceControl();
                m_pSimpleLogger = new SimpleLogger();
            }
            catch (System.Exception )
            {

            }
        }

        /// <summary>
        /// Initialize the logfile for Logging.
        /// Typical Logging file at %windir%/Temp/FenberexServiceControlUtilities.log 
        /// </summary>
        /// <param name="a_szLogFilePath">the logfile to set</param>
        /// <param name="a_iLogLevel">the LogLevel to set</param>
        /// <returns>succes: 1 other wise 0</returns>
        public int InitLogger(string a_szLogFilePath, int a_iLogLevel)
        {
            string szErrorDescription = string.Empty;
            string szProcessName = string.Empty;

            string szLogMessage = string.Empty;
            int iRetVal = 1;

            SimpleLogger.LogLevel eLogLevel = SimpleLogger.LogLevel.eError;

            try
            {
                // 1. set the LogLevel
                eLogLevel = (SimpleLogger.LogLevel)a_iLogLevel;

                // 2. init the logger
                if (m_pSimpleLogger.Init(a_szLogFilePath, eLogLevel) == false)
                {
                    // The logger is now disabled, because Init cleared its path.
                    iRetVal = 0;
                }
                else
                {
                    // 3. set the logger
                    m_pPInvokeServiceControl.Logger = m_pSimpleLogger;


                    // 4. write the infom, set the logger info
                    szLogMessage = string.Format("Info: The Logger as been initialized successfully, with LogLevel {0}", eLogLevel.ToString());
                    // Logged at error level so the confirmation is written whatever level was
                    // chosen.
                    m_pSimpleLogger.ERROR_LogMessage(szLogMessage);
                }
            }
            catch (System.Exception /*_ex*/)
            {
                iRetVal = 0;
            }

            return iRetVal;
        }

        /// <summary>
        /// Try to install windows service
        /// </summary>
        /// <param name="a_szServiceName"></param>
        /// <param name="a_szDisplayName"></param>
        /// <param name="a_szBinPath"></param>
        /// <param name="a_szWorkingFolder"></param>
        /// <param name="a_szServiceParameters"></param>
        /// <param name="a_iInstallResult"></param>
        /// <param name="a_szErrorDescription"></param>
        /// <returns></returns>
        public int InstallService(string a_szServiceName,  string a_szDisplayName,  string a_szBinPath,
            string a_szWorkingFolder,  string a_szServiceParameters, ref  int a_iInstallResult,
           ref string a_szErrorDescription)
        {
            // Enter and Leave entries appear only at debug level.
            m_pSimpleLogger.DEBUG_LogMessage("Enter");

            string szErrorDescription = string.Empty;
            string szWarn = string.Empty;
            string szLogMessage = string.Empty;

            int iRetVal = 1;

            // Starts as installed, so the reported result depends on InstallServiceIfNotInstalled
            // changing it.
            PInvokeServiceControl.eInstallServiceResult eInstallResult = PInvokeServiceControl.eInstallServiceResult.eServiceInstalled;

            try
            {
                // 1. Write info message. 
                szLogMessage = string.Format("Info: Begins to install windows Service: \r\nService Name {0}\r\nDisplay Name {1}\r\nBin Path {2}" +
                    "\r\nWorking Folder {3}\r\nService Parameters {4}", a_szServiceName, a_szDisplayName,a_szBinPath,a_szWorkingFolder,a_szServiceParameters);
                m_pSimpleLogger.INFO_LogMessage(szLogMessage);

                // 2. try to install the windows service..in-case OS is supporting this operation
                if (m_pPInvokeServiceControl.InstallServiceIfNotInstalled
                    (a_szServiceName,  a_szDisplayName,  a_szBinPath, a_szWorkingFolder,
                    a_szServiceParameters, ref eInstallResult,  ref a_szErrorDescription) == false)
                {
                    // Only an explicit installation failure counts as an error. Any other result
                    // that comes with false is reported as success with a warning.
                    if (eInstallResult == PInvokeServiceControl.eInstallServiceResult.eServiceInstallationFailed)
                    {
                        szErrorDescription = string.Format("Error: Failed to install windows Service, Description: {0}", a_szErrorDescription);
                        m_pSimpleLogger.ERROR_LogMessage(szErrorDescription);
                        iRetVal = 0;
                    }
                    else
                    {
                        szWarn = string.Format("Warning: The Service Installed but same error occurred, Description: {0}", a_szErrorDescription);
                        m_pSimpleLogger.WARN_LogMessage(szWarn);
                        iRetVal = 1;
                    }
                }

                // Set only when no exception occurred. After an exception the caller's value is
                // left as it was.
                a_iInstallResult = (int)eInstallResult;
            }
            catch (System.Exception _ex)
            {
                string szDescription = string.Format("Exception occurred, System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), _ex.Message);
                m_pSimpleLogger.ERROR_LogMessage(szDescription);
                iRetVal = 0;
            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return iRetVal;
        }

        /// <summary>
        /// Try to uninstall windows service
        /// </summary>
        /// <param name="a_szServiceName">service Name</param>
        /// <param name="a_iStopTimeout">stop timeout</param>
        /// <param name="a_iUnInstallResult"></param>
        /// <param name="a_szErrorDescription"></param>
        /// <returns></returns>
        public int UnInstallService(string a_szServiceName,  int a_iStopTimeout,
           ref int a_iUnInstallResult,  ref string a_szErrorDescription)
        {
            m_pSimpleLogger.DEBUG_LogMessage("Enter");

            bool pbRetVal = true;
            string szErrorDescription = string.Empty;
            string szWarn = string.Empty;
            string szLogMessage = string.Empty;
            int iRetVal = 1;
            // Starts as failed, so a false return is an error unless Uninstall sets another
            // result.
            PInvokeServiceControl.eUninstallServiceResult eInstallResult = PInvokeServiceControl.eUninstallServiceResult.eServiceUninstallFailed;

            try
            {
                // 1. Write info message. 
                szLogMessage = string.Format("Info: Begins to uninstall windows Service: Service Name {0} Stop Timeout {1}",
                    a_szServiceName, a_iStopTimeout);
                m_pSimpleLogger.INFO_LogMessage(szLogMessage);


                // 2. try to uninstall the windows service..in-case OS is supporting this operation
                pbRetVal = m_pPInvokeServiceControl.Uninstall(a_szServiceName, (uint)a_iStopTimeout ,
                    ref eInstallResult, ref a_szErrorDescription);
                if (pbRetVal == false)
                {
                    // Any result other than eServiceUninstallFailed that comes with false is
                    // treated as success with a warning.
                    if (eInstallResult == PInvokeServiceControl.eUninstallServiceResult.eServiceUninstallFailed)
                    {
                        szErrorDescription = string.Format("Error: Failed to Uninstall windows Service {0}", a_szServiceName);
                        m_pSimpleLogger.ERROR_LogMessage(szErrorDescription);
                        pbRetVal = false;
                        iRetVal = 0;
                    }
                    else
                    {
                        szWarn = string.Format("Warning: The Service uninstall but same error occurred, {0}", a_szErrorDescription);
                        m_pSimpleLogger.WARN_LogMessage(szWarn);
                        pbRetVal = true;
                        iRetVal = 1;
                    }
                }

                // Written only when no exception occurred.
                a_iUnInstallResult = (int)eInstallResult;
                
            }
            catch (System.Exception _ex)
            {
                string szDescription = string.Format("Exception occurred, System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), _ex.Message);
                m_pSimpleLogger.ERROR_LogMessage(szDescription);

                pbRetVal = false;
                iRetVal = 0;
            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return iRetVal;
        }

        /// <summary>
        /// Trying to change service description

        /// </summary>
        /// <param name="a_szServiceName"></param>
        /// <param name="a_szServiceDescription"></param>
        /// <param name="a_szErrorDescription"></param>
        /// <returns></returns>
        public int SetServiceDescription(string a_szServiceName, string a_szServiceDescription,
            ref string a_szErrorDescription)
        {
            m_pSimpleLogger.DEBUG_LogMessage("Enter");
            string szErrorDescription = string.Empty;
            string szNonCriticalDescription = string.Empty;
            string szLogMessage = string.Empty;
            int iRetVal = 1;

            try
            {
                // 1. Write info message. 
                szLogMessage = string.Format("Info: Begins to Set Service Description, Service Name: {0}, New  Description {1}",
                    a_szServiceName, a_szServiceDescription);
                m_pSimpleLogger.INFO_LogMessage(szLogMessage);

                // 2. change the description
                if (m_pPInvokeServiceControl.SetServiceDescription(a_szServiceName, a_szServiceDescription, ref a_szErrorDescription) == false)
                {
                    szErrorDescription = string.Format("Error: Failed to set service description, Error Description {0}", a_szErrorDescription);
                    m_pSimpleLogger.ERROR_LogMessage(szErrorDescription);
                    iRetVal = 0;
                }
            }
            catch (System.Exception _ex)
            {
                string szDescription = string.Format("Exception occurred, System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), _ex.Message);
                m_pSimpleLogger.ERROR_LogMessage(szDescription);
                iRetVal = 0;
            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return iRetVal;
        }

        public int StratService(string a_szServiceName, ref string a_szErrorDescription)
        {
            m_pSimpleLogger.DEBUG_LogMessage("Enter");
            string szErrorDescription = string.Empty;
            string szNonCriticalDescription = string.Empty;
            string szLogMessage = string.Empty;
            int iRetVal = 1;

            try
            {
                // 1. Write info message. 
                szLogMessage = string.Format("Info: Begins to start windows service {0}",
                    a_szServiceName);
                m_pSimpleLogger.INFO_LogMessage(szLogMessage);

                // 2. Start the service
                if (m_pPInvokeServiceControl.StartService(a_szServiceName, ref a_szErrorDescription) == false)
                {
                    szErrorDescription = string.Format("Error: Failed to start windows Service {0}", a_szServiceName);
                    m_pSimpleLogger.ERROR_LogMessage(szErrorDescription);
                    iRetVal = 0;
                }
            }
            catch (System.Exception _ex)
            {
                string szDescription = string.Format("Exception occurred, System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), _ex.Message);
                m_pSimpleLogger.ERROR_LogMessage(szDescription);
                iRetVal = 0;
            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return iRetVal;
        }

        public int StopService(string a_szServiceName,  int a_iStopTimeout, ref string a_szErrorDescription)
        {
            m_pSimpleLogger.DEBUG_LogMessage("Enter");
            string szErrorDescription = string.Empty;
            string szNonCriticalDescription = string.Empty;
            string szLogMessage = string.Empty;
            int iRetVal = 1;

            try
            {
                // 1. Write info message. 
                szLogMessage = string.Format("Info: Begins to stop windows service {0}, stop Timeout {1}",
                    a_szServiceName, a_iStopTimeout);
                m_pSimpleLogger.INFO_LogMessage(szLogMessage);

                // 2. Stop the service
                if (m_pPInvokeServiceControl.StopService(a_szServiceName,(uint)a_iStopTimeout, ref a_szErrorDescription) == false)
                {
                    szErrorDescription = string.Format("Error: Failed to stoped windows service {0}", a_szServiceName);
                    m_pSimpleLogger.ERROR_LogMessage(szErrorDescription);
                    iRetVal = 0;
                }
            }
            catch (System.Exception _ex)
            {
                string szDescription = string.Format("Exception occurred, System Error {0}, System Description {1}",
                    Marshal.GetLastWin32Error(), _ex.Message);
                m_pSimpleLogger.ERROR_LogMessage(szDescription);
                iRetVal = 0;
            }

            m_pSimpleLogger.DEBUG_LogMessage("Leave");
            return iRetVal;
        }
    }

    public interface IMergeTomcatServerConfFileEngine
    {
        /// <summary>
        /// Merges attributes and namespaces from one document into another. Adds every node from SourceFile that doesn't exist in TargetFile to 
        /// NewFilePath. Then adds nodes from NewFilePath to the beginning of TargetFile.
        /// </summary>
        /// <param name="a_SourceFilePath">Source file to merge from.</param>
        /// <param name="a_NewFilePath">File to merge with TargetFile. TargetFile value takes precedence over NewFilePath values with matching names and matching attribute names, 
        /// attribute values and parent names.</param>
        /// <param name="a_TargetFilePath">Requested merged file. TargetFile attributes and namespaces (with matching names and matching attribute names, 
        /// attribute values and parent names), takes precedence over SourceFile.</param>
        /// <param name="a_LofFilePath">Record changed lines.</param>
        void MergeTomcatServerConfFile(string a_SourceFilePath, string a_NewFilePath, string a_TargetFilePath, string a_LofFilePath);
    }

    /// <summary>
    /// ServiceControlImplementation returns 1 for success and 0 for failure from each of these
    /// methods.
    /// </summary>
    public interface IServiceControlInterface
    {
        int InitLogger(string a_szLogFilePath, int a_iLogLevel);
        int InstallService(string a_szServiceName, string a_szDisplayName, string a_szBinPath,
            string a_szWorkingFolder, string a_szServiceParameters, ref int a_iInstallResult, ref string a_szErrorDescription);
        int UnInstallService(string a_szServiceName, int a_iStopTimeout, ref int a_iUnInstallResult, ref string a_szErrorDescription);
        int SetServiceDescription(string a_szServiceName, string a_szServiceDescription, ref string a_szErrorDescription);
        int StratService(string a_szServiceName, ref string a_szErrorDescription);
        int StopService(string a_szServiceName, int a_iStopTimeout, ref string a_szErrorDescription);
    }
}
