/*
 * Creates, for every session that has an explorer process, a desktop shortcut that starts
 * FenbeRexSessionUtilities.exe, asks the same tool to add a Start menu entry, and deletes both on
 * request. Init reads the ShortcutHandler settings into the fields and hands
 * RegistrationTaskProcessing to a SchedulerTasks object. InvokeAction then either enqueues an
 * eShortcutType into that object or deletes the shortcuts at once. RegistrationTaskProcessing
 * waits until explorer is running, and PerformGenerateShortcut routes each type to code that
 * launches the tool inside each explorer session through CreateProcessInSessionUtility. Init must
 * succeed before Start and InvokeAction, and Stop clears the installed flag so Init can run again.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Xml.Serialization;
using System.IO;
using System.Threading;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.AgentObjectsManager.Helpers;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.ShortcutHandler
{
    internal class CreateShortcutHandler : Handler, IDisposable
    {
        /// <summary>
        /// Registry key whose "Common Desktop" value gives the folder that the desktop .lnk is
        /// written to and deleted from.
        /// </summary>
        protected const string SHORTCUT_COMMON_DESKTOP_REGISTRY_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";

        protected const string ICON_CACHE_VISTA_PATH = @"AppData\Local\IconCache.db";

        protected const string ICON_CACHE_XP_PATH = @"Local Settings\Application Data\IconCache.db";

        protected const string EXPLORER_CACHE_SUB_PATH = @"AppData\Local\Microsoft\Windows\Explorer";

        protected const string EXPLORER_ICON_CACHE_FILE_SEARCH = @"IconCache*.*";

        /// <summary>
        /// Set only at the end of a fully successful Init and cleared by Stop; Init refuses to run
        /// while it is set, and InvokeAction rejects every opcode while it is clear.
        /// </summary>
        protected bool m_bIsInstall;

        /// <summary>
        /// Holds the result of the last Init call, whichever path Init left by.
        /// </summary>
        protected eSAEnumerationsError m_eInitLastError;

        /// <summary>
        /// Hot key value parsed from the shortcutkeyvalue property and passed to the session tool
        /// as text; it becomes 0 when the value does not parse, since int.TryParse zeroes its out
        /// argument.
        /// </summary>
        protected int m_szShortcutKeyValue;

        /// <summary>
        /// Icon file name from the config, resolved against the assembly folder; a null or empty
        /// name reaches the tool as "None".
        /// </summary>
        protected string m_szIconFileName;

        /// <summary>
        /// Base name of the .lnk file, used both when the desktop shortcut is built and when it and
        /// the Start menu entry are deleted.
        /// </summary>
        protected string m_szShortcutFileName;
        /// <summary>
        /// Mirrors the refreshicons property; after a desktop pass it is turned off both here and
        /// in the stored config.
        /// </summary>
        protected bool m_bRefreshIcons;

        /// <summary>
        /// Created in Init with RegistrationTaskProcessing as its callback, and filled with
        /// shortcut types by InvokeAction.
        /// </summary>
        protected SchedulerTasks<eShortcutType> m_RegistrationShortcutSchedulerTasks;
        /// <summary>
        /// Polls for explorer processes every 30 seconds until at least one exists or a_StopEvent
        /// is signalled, then makes exactly one attempt for the requested type.
        /// </summary>
        protected Error RegistrationTaskProcessing(eShortcutType a_eShortcutType, AutoResetEvent a_StopEvent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = new Error();
            Process[] AllExplorerRuningProcess = null;
            bool bSucceedGenerateRegistration = false;
            try
            {
                do
                {
                    AllExplorerRuningProcess = System.Diagnostics.Process.GetProcessesByName("explorer");
                    // GetProcessesByName returns an empty array when no explorer runs, which here
                    // means no user is logged on yet.
                    if (null == AllExplorerRuningProcess || AllExplorerRuningProcess.Length == 0)
                    {
                        Log4cplus.DEBUG_LogMessage("No User have been login Try agent again later");
                        // WaitOne returns true only when the stop event fires, so a stop ends the
                        // wait early and the method returns the fresh, untouched Error.
                        if (a_StopEvent.WaitOne(30 * 1000))
                        {
                            Log4cplus.INFO_LogMessage("Stop event occurred");
                            break;
                        }
                        // In a do-while, continue jumps to the condition, which is still false, so
                        // the search for explorer repeats.
                        continue;
                    }
                    // Set before the attempt, so even a failed attempt ends the loop and the
                    // request is not retried.
                    bSucceedGenerateRegistration = true;
                    // The process array is a snapshot; sessions whose explorer starts after this
                    // point are not covered by this request.
                    oError = PerformGenerateShortcut(a_eShortcutType, AllExplorerRuningProcess);
                    if (!oError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to registration shortcut");
                    }
                } while (!bSucceedGenerateRegistration);
            }
            catch (Exception ex)
            {

                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }
        /// <summary>
        /// Dispatches on the shortcut type; an unknown type does nothing and returns the fresh
        /// Error.
        /// </summary>
        protected Error PerformGenerateShortcut(eShortcutType a_eShortcutType, Process[] a_AllExplorerRuningProcess)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            try
            {
                oError = new Error();
                switch (a_eShortcutType)
                {
                    case eShortcutType.eDesktopShortcut:
                        oError = RegistrationDesktopShortcut(a_AllExplorerRuningProcess);
                        break;
                    case eShortcutType.eStartMenuShortcut:
                        oError = GenerateShortcutInStartMenu(a_AllExplorerRuningProcess);

                        break;
                    default:
                        break;
                }
                // A failure is logged as a warning and Reset is called on the error before it goes
                // back to RegistrationTaskProcessing.
                if (!oError.Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Failed to Generate Shortcut: {0}", a_eShortcutType.ToString()));
                    oError.Reset();
                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            return oError;
        }
        /// <summary>
        /// Runs the desktop build once per explorer process, logging and resetting each session's
        /// failure so one bad session does not stop the others.
        /// </summary>
        protected Error RegistrationDesktopShortcut(Process[] a_AllExplorerRuningProcess)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = new Error();

            try
            {
                // The count is the number of explorer processes, so a session that runs two
                // explorer processes is counted and processed twice.
                Log4cplus.INFO_LogMessage(string.Format("Found {0} Connected session on the machine",

                    a_AllExplorerRuningProcess.Length));
                foreach (Process oExplorerProcess in a_AllExplorerRuningProcess)
                {
                    oError = BuildHotKeyShortcutFromUserSession(oExplorerProcess.SessionId);
                    if (!oError.Success)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Failed to registration the hot key in Session {0}",

                            oExplorerProcess.SessionId));
                        oError.Reset();
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Shortcut was created successfully on session {0}",

                            oExplorerProcess.SessionId));
                    }
                }
                // Runs after the loop, so every session in this pass receives the refresh value 1
                // before the flag is turned off for later passes.
                if (m_bRefreshIcons)
                {
                    oError = ResetRefreshIconsState();
                    if (!oError.Success)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Failed to Reset Refresh Icons State"));
                        oError.Reset();
                    }
                }
            }
            catch (Exception ex)
            {

                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// Builds the command line for the session tool and launches it in session a_iSessionId;
        /// the tool receives the shortcut path, icon, target, working folder, description, hot key
        /// and refresh flag as positional arguments.
        /// </summary>
        protected Error BuildHotKeyShortcutFromUserSession(int a_iSessionId)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = new Error();
            string szShortcutPath = null;
            string szIconPath = null;
            string szTargetPath = null;
            string szWorkingDirectory = null;
            string szShortcutDescription = null;
            string szCommonDesktopPath = null;
            int iHoteKeyValue = 0;
            int iHotKeyAndRefreshIcon = 0;
            CreateProcessInSessionUtility oCreateProcessInSessionUtility = null;
            string szCommandLine = null;
            int iSessionId = a_iSessionId;

            try
            {

                iHoteKeyValue = m_szShortcutKeyValue;

                szIconPath = m_szIconFileName;
                // An empty configured icon name is treated the same as a missing one.
                if (szIconPath == string.Empty)
                {
                    szIconPath = null;
                }
                // The tool, the shortcut target and a relative icon name are all resolved against
                // the folder that holds the running assembly.
                szWorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                szTargetPath = string.Format("\"{0}\"", System.IO.Path.Combine(szWorkingDirectory, "FenbeRexSessionUtilities.exe"));
                szShortcutDescription = "hotkeyevent";

                if (szIconPath != null)
                {
                    // Path.Combine returns szIconPath unchanged when it is already rooted, so an
                    // absolute icon path in the config is also accepted.
                    szIconPath = System.IO.Path.Combine(szWorkingDirectory, szIconPath);
                }
                // The shared utility must initialise before any process is launched; on failure
                // the goto skips the rest and returns its error.
                oCreateProcessInSessionUtility = CSingleton<CreateProcessInSessionUtility>.CreateInstance();
                oError = oCreateProcessInSessionUtility.Init();
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init create process session utility");
                    goto Leave;
                }
                // A missing registry value or a folder that cannot be created stops the build
                // before any process is launched.
                oError = GetCommonDesktopPathFromRegistry(ref szCommonDesktopPath);
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to get common desktop path from registry");
                    goto Leave;
                }
                // With a Common Desktop of C:\Users\Public\Desktop and a shortcut name of
                // FenbeRex, this gives C:\Users\Public\Desktop\FenbeRex.lnk.
                szShortcutPath = System.IO.Path.Combine(szCommonDesktopPath, string.Format("{0}.lnk",m_szShortcutFileName));
                if (string.IsNullOrEmpty(szIconPath))
                {
                    // The tool receives the literal None in place of an icon path.
                    szIconPath = "None";
                }

                if (m_bRefreshIcons)
                {
                    iHotKeyAndRefreshIcon = 1; 
                }

               
                // With the tool in C:\Agent, icon agent.ico, hot key 1234 and refreshicons on, the
                // line is "C:\Agent\FenbeRexSessionUtilities.exe" "shortcut"
                // "C:\Users\Public\Desktop\FenbeRex.lnk" "C:\Agent\agent.ico"
                // "C:\Agent\FenbeRexSessionUtilities.exe" "C:\Agent" "hotkeyevent" "1234" "1"; {5}
                // is left unquoted in the format because szTargetPath already carries its own
                // quotes.
                szCommandLine = string.Format("\"{0}\\{1}\" \"{2}\" \"{3}\" \"{4}\" {5} \"{0}\" \"{6}\" \"{7}\" \"{8}\"",
                szWorkingDirectory, "FenbeRexSessionUtilities.exe", "shortcut", szShortcutPath, szIconPath, szTargetPath, szShortcutDescription,


                    iHoteKeyValue.ToString(), iHotKeyAndRefreshIcon.ToString());
                // UInt32.MaxValue is the only return value treated as failure here; the third
                // argument is 0 for this launch and 1 for the Start menu launch.
                if (oCreateProcessInSessionUtility.CreateProcessInSession((uint)iSessionId, szCommandLine, 0) == UInt32.MaxValue)
                {
                    oError.SetError(0, string.Format("Failed to crate process in session  {0}, command line: {1}",

                        iSessionId, szCommandLine));
                    Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());

                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
        Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }
        /// <summary>
        /// Reports success without doing anything when action center notification is disabled in
        /// the agent config; otherwise it launches the tool with the single argument
        /// ShortcutInStartMenu in each explorer session.
        /// </summary>
        protected Error GenerateShortcutInStartMenu(Process[] a_AllExplorerRuningProcess)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = new Error();
            string szWorkingDirectory = null;
            CreateProcessInSessionUtility oCreateProcessInSessionUtility = null;
            string szCommandLine = null;
            try
            {
                if (!ConfigurationHelper.IsEnableActionCenterNotification(CSingleton<AgentConfig>.CreateInstance()))
                {
                    Log4cplus.INFO_LogMessage("The action center notification feature is disable");
                    return oError;
                }
                oCreateProcessInSessionUtility = CSingleton<CreateProcessInSessionUtility>.CreateInstance();
                oError = oCreateProcessInSessionUtility.Init();
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init create process session utility");
                    return oError;
                }
                szWorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string szTargetPath = string.Format("\"{0}\"", System.IO.Path.Combine(szWorkingDirectory, "FenbeRexSessionUtilities.exe"));
                szCommandLine = string.Format("\"{0}\\{1}\" \"{2}\" ",
                szWorkingDirectory, "FenbeRexSessionUtilities.exe", "ShortcutInStartMenu");
                // The first session whose launch fails ends the loop and returns that error, and
                // later sessions are not attempted.
                foreach (Process oExplorerProcess in a_AllExplorerRuningProcess)
                {
                    if (oCreateProcessInSessionUtility.CreateProcessInSession((uint)oExplorerProcess.SessionId, szCommandLine,1) == UInt32.MaxValue)
                    {
                        oError.SetError(0, string.Format("Failed to crate process in session  {0}, command line: {1}",

                            oExplorerProcess.SessionId, szCommandLine));
                        Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());

                        return oError;
                    }
                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            finally
            {
                // The finally block disposes the utility on every exit from the try, including the
                // early returns, which skip the Leave log line.
                if (null != oCreateProcessInSessionUtility)
                {
                    oCreateProcessInSessionUtility.Dispose();
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }
        /// <summary>
        /// Matches property names without regard to case; unknown names are ignored, and a repeated
        /// name overwrites the earlier value.
        /// </summary>
        protected eSAEnumerationsError ReadConfigHandler(HandlerConfig a_HandlerConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eReturn = eSAEnumerationsError.SAHW_NO_ERR;

            string szKey = string.Empty;

            string szLowerKey = null;

            int iResult = 0;
            foreach (HandlerProperty oProperty in a_HandlerConfig.HandlerPropertyList)
            {
                szLowerKey = oProperty.Name.ToLower();
                switch (szLowerKey)
                {
                    case "shortcutkeyvalue":
                        if (oProperty.value == null || oProperty.value.Length == 0)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error: missing shortcut hot key value"));
                            // A bad value marks the result as SAHW_ERR_BAD_PARAMS, but the loop
                            // moves on to the next property, so every faulty property is logged in
                            // one pass.
                            eReturn = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                            continue;
                        }
                        if (!int.TryParse(oProperty.value, out m_szShortcutKeyValue))
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error:  shortcut hot key value not a number"));
                            eReturn = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                            continue;
                        }
                        break;
                    case "iconfilename":
                        m_szIconFileName = oProperty.value;
                        break;
                    case "submitsrshortcut":
                        m_szShortcutFileName = oProperty.value;
                        // A missing or empty name falls back to "FenbeRex", giving "FenbeRex.lnk".
                        if (string.IsNullOrEmpty(m_szShortcutFileName))
                        {
                            m_szShortcutFileName = "FenbeRex";
                        }
                        break;

                    case "refreshicons":
                        // Only 1 turns refreshing on, and 0, 2 or -1 turn it off; a null or
                        // non-numeric value leaves the flag as it was and fails the read.
                        if (!int.TryParse(oProperty.value, out iResult))
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error: Refresh icons value not a number"));
                            eReturn = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                            continue;
                        }
                        if (iResult == 1)
                        {
                            m_bRefreshIcons = true;
                        }
                        else
                        {
                            m_bRefreshIcons = false;
                        }
                        break;
                    default:
                        break;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return eReturn;
        }

        /// <summary>
        /// Fills a_szCommonDesktopPath from the registry and creates the folder if it is missing;
        /// the error is set when the value is absent or empty, or when the folder cannot be
        /// created.
        /// </summary>
        protected Error GetCommonDesktopPathFromRegistry(ref string a_szCommonDesktopPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = new Error();
            try
            {
                // Registry.GetValue returns null when the key itself is missing, and the supplied
                // empty string when only the value is missing; both cases fail the check below.
                a_szCommonDesktopPath = (string)Registry.GetValue(SHORTCUT_COMMON_DESKTOP_REGISTRY_KEY, "Common Desktop", string.Empty);
                if (string.IsNullOrEmpty(a_szCommonDesktopPath))
                {
                    oError.SetError(0,
                        string.Format("The value of Common Desktop not found in the registry {0}", SHORTCUT_COMMON_DESKTOP_REGISTRY_KEY));

                    Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                }
                else
                {
                    if (!Directory.Exists(a_szCommonDesktopPath))
                    {
                        Log4cplus.WARN_LogMessage(string.Format("The common desktop path not exists,{0}, try to crete it", a_szCommonDesktopPath));
                        try
                        {
                            // A failure to create the folder is caught here, so its exception is
                            // carried inside the error instead of reaching the outer catch.
                            Directory.CreateDirectory(a_szCommonDesktopPath);
                        }
                        catch (Exception exCreateDirectory)
                        {
                            oError.SetError(0,
                                "Failed to create common desktop directory", exCreateDirectory);
                            Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }
        /// <summary>
        /// Writes 0 to the stored refreshicons property so that a later Init reads it as off; the
        /// in-memory flag is cleared only when that write succeeds, and a failed write is logged
        /// and Reset.
        /// </summary>
        public Error ResetRefreshIconsState()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = new Error();
            try
            {
                oError = ConfigurationHelper.SetPropertiesValues(CSingleton<AgentConfig>.CreateInstance(),
                    "ShortcutHandler", "refreshicons", "0");
                if (!oError.Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Failed to set properties values: {0}", "refreshicons"));
                    oError.Reset();
                }
                else
                {
                    m_bRefreshIcons = false;
                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }
        /// <summary>
        /// Runs synchronously from InvokeAction: it removes the desktop .lnk when present, then
        /// asks FeatureDevicePackManagerEngine to remove the Start menu entry with the same name.
        /// </summary>
        protected Error DeleteShortcutFile()
        {
            Log4cplus.DEBUG_LogMessage("Enter");


            Error oError = new Error();
            string szShortcutPath = null;
            string szCommonDesktopPath = null;
            try
            {
                oError = GetCommonDesktopPathFromRegistry(ref szCommonDesktopPath);
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get common desktop path from registry"));
                    goto Leave;
                }

                szShortcutPath = System.IO.Path.Combine(szCommonDesktopPath, string.Format("{0}.lnk",m_szShortcutFileName));
                // A missing desktop file is not an error, so a repeated delete does not fail at
                // this step.
                if (System.IO.File.Exists(szShortcutPath))
                {
                    System.IO.File.Delete(szShortcutPath);
                    
                }

                // Runs even when no desktop file existed; a false result is this step's only
                // failure.
                if (!new FeatureDevicePackManagerEngine().DeleteStartMenuShortcut(m_szShortcutFileName))
                {
                    oError.SetError(0,
                        "Failed to delete start menu shortcut");
                    Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
                }
            }
            catch (Exception ex)
            {
                oError.SetError(ex);
                Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
        Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        #region HandlerBase Implementation
        /// <summary>
        /// The settings are read before the scheduler is created, so the fields are in place before
        /// any queued request can reach RegistrationTaskProcessing.
        /// </summary>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eReturn = eSAEnumerationsError.SAHW_NO_ERR;

            Error oError = new Error();

            AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();

            HandlerConfig oHandlerConfig = null;

            // A second Init without a Stop in between is refused.
            if (m_bIsInstall)
            {
                eReturn = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED; goto Leave;
            }

            oHandlerConfig = ConfigurationHelper.FindHandler("ShortcutHandler", oAgentConfig);
            if (oHandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Missing Handler from config file :{0}", "ShortcutHandler"));
                eReturn = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS; goto Leave;
            }


            eReturn = ReadConfigHandler(oHandlerConfig);

            if (eReturn != eSAEnumerationsError.SAHW_NO_ERR)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error in read the handler config :{0}", Enum.GetName(typeof(eSAEnumerationsError), eReturn)));
                goto Leave;
            }

            m_RegistrationShortcutSchedulerTasks = new SchedulerTasks<eShortcutType>();


            oError = m_RegistrationShortcutSchedulerTasks.Init(RegistrationTaskProcessing);
            if (!oError.Success)
            {

                Log4cplus.ERROR_LogMessage("Failed to init scheduler tasks");

                goto Leave;
            }

            // Reached only when every step above succeeded; any goto leaves m_bIsInstall false, so
            // InvokeAction keeps rejecting requests.
            m_bIsInstall = true;

        Leave:
            m_eInitLastError = eReturn;
            Log4cplus.DEBUG_LogMessage("Leave");
            return eReturn;
        }



        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reports SAHW_WARNING_HANDLER_NOT_INSTALL until Init succeeds, and again after Stop.
        /// </summary>
        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError eReturn = eSAEnumerationsError.SAHW_NO_ERR;
            if (!m_bIsInstall)
                eReturn = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;


            Log4cplus.DEBUG_LogMessage("Leave");
            return eReturn;
        }

        /// <summary>
        /// Relies on Init having created the scheduler; if it is called before that, the field is
        /// null.
        /// </summary>
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_RegistrationShortcutSchedulerTasks.Start();

            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }
        /// <summary>
        /// Clearing the flag lets Init run again and makes InvokeAction reject requests until it
        /// does.
        /// </summary>
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_RegistrationShortcutSchedulerTasks.Stop();
            m_bIsInstall = false;

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// The two build opcodes only enqueue and return at once, so their outcome is not reported
        /// here; the delete opcode runs inline and maps its failure to SAHW_ERR_IN_CREATE_SHORTCUT.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = new Error();

            eSAEnumerationsError eReturn = eSAEnumerationsError.SAHW_NO_ERR;
            if (!m_bIsInstall)
            {
                eReturn = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(string.Format("Error The handler {0} not install", "ShortcutHandler"));
                goto Leave;
            }

            switch (iOpcode)
            {
                case eSAHWEventID.SAHW_BUILD_HOT_KEY_SHORTCUT:
                    m_RegistrationShortcutSchedulerTasks.Enqueue(eShortcutType.eDesktopShortcut);
                    break;
                case eSAHWEventID.SAHW_GENERATE_SHORTCUT_IN_START_MENU:
                    m_RegistrationShortcutSchedulerTasks.Enqueue(eShortcutType.eStartMenuShortcut);
                    break;
                case eSAHWEventID.SAHW_DELETE_HOT_KEY_SHORTCUT:
                    if (!DeleteShortcutFile().Success)
                    {
                        eReturn = eSAEnumerationsError.SAHW_ERR_IN_CREATE_SHORTCUT;
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to Delete Shortcut File"));
                    }
                    break;
                // Any other opcode is logged by name and answered with SAHW_ERR_BAD_PARAMS.
                default:
                    Log4cplus.ERROR_LogMessage(string.Format("Unknown Type of  iOpcode: {0} in  HotKeyHandler",

                        Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                    eReturn = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
                    break;

            }
        Leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return eReturn;
        }
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion

    }
}
