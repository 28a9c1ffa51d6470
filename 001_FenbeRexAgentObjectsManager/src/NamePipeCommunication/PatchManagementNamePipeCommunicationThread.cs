/*
 * Specializes the base pipe thread for a patch-management run. Init initializes the base object,
 * builds a command line that runs FenbeRexSessionUtilities.exe from the executing assembly's
 * directory with an operation name and the pipe name, and stores it with the session id. When the
 * base worker calls LaunchThread, it first starts an exit signal on SessionsManager. It then
 * launches the process and blocks in HandleCommunication until a stop or an exit reply ends the
 * loop.
 */
using System;
using System.Reflection;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject;
using FenbeRex.ZendaNex.Error;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.AgentObjectsManager.UserInterfaceManager;
using FenbeRex.BelveRex;
using System.IO;

namespace FenbeRex.AgentObjectsManager.NamePipeCommunication
{
    internal class PatchManagementNamePipeCommunicationThread : BaseNamePipeCommunicationThread
    {
        public PatchManagementNamePipeCommunicationThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        ~PatchManagementNamePipeCommunicationThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Overloads the base Init rather than overriding it; calling only the two-argument base
        /// Init skips the command line and leaves m_szCommandLine null. Each step runs only after
        /// the previous one succeeded, and the Error from the first failing step is returned.
        /// </summary>
        public Error Init(uint a_iSessionID, BaseNamePipeDataObject a_pBaseNamePipeDataObject, string a_szPipeName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            string szCommandLine = null;
            // Matches the default of the base field m_iRunAsSystemUser.
            const int iRunAsSystemUser = 2;
            try
            {
                pError = base.Init(a_pBaseNamePipeDataObject, a_szPipeName);
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(
                        "Failed to init base name pipe communication thread");
                }
                else
                {
                    pError = BuildCommandLine(a_szPipeName, ref szCommandLine);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(
                            "Failed to build command line");
                    }
                    else
                    {
                        pError = SetProcessInitializationValues(szCommandLine, a_iSessionID,iRunAsSystemUser);
                        if (!pError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(
                                "Failed Set communication values");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
        /// <summary>
        /// Combines the executable path, the fixed operation name and the pipe name into one
        /// string. The path comes from the running assembly's location, so the executable must sit
        /// in the same directory.
        /// </summary>
        protected Error BuildCommandLine(string a_szPipeName, ref string a_szCommandLine)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            string szCurrentModulePath = null;
            try
            {
                szCurrentModulePath = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "FenbeRexSessionUtilities.exe");

                // Each argument is quoted so paths with spaces survive. Example: "C:\x
                // y\FenbeRexSessionUtilities.exe" "PatchManagementOperation" "pipe1".
                a_szCommandLine = string.Format("\"{0}\" \"{1}\" \"{2}\"",
                    szCurrentModulePath, 
                    "PatchManagementOperation", 
                    a_szPipeName);
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Runs on the worker thread, called from Run. HandleCommunication starts only after
        /// LaunchProcess succeeded and does not return until its loop ends. The Error returned is
        /// that of LaunchProcess on failure, otherwise that of HandleCommunication.
        /// </summary>
        protected override Error LaunchThread()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();

            try
            {
                // The session utilities signal their exit through PopUpManager's event, which
                // SessionsManager watches.
                CSingleton<SessionsManager>.CreateInstance().StartExitSignal();
                // The SessionsManager exit signal is started before the process exists, so it is
                // already running when the process starts.
                pError = LaunchProcess();
                if (!pError.Success)
                {
                    Log4cplus.ERROR_LogMessage(
                        string.Format("Failed to launch process"));
                }
                else
                {
                    pError = HandleCommunication();
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(
                            string.Format("Failed to handle communication"));
                    }
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

    }
}
