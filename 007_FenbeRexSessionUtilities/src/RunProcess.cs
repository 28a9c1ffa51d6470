using System;
using System.Diagnostics;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.SessionUtilities
{
    /// <summary>
    /// "runprocess &lt;url&gt;": opens the URL (the submit-request page of 001
    /// SubmitScreenshotManager) with the user's default browser, in the user's session.
    /// </summary>
    class RunProcess
    {
        /// <summary>
        /// a_Args[1] is the URL; a missing or empty one gives eErrorinRunProcess. Returns right
        /// after the launch without waiting for the browser.
        /// </summary>
        public static eExitCodes InvokeRunProcess(string[] a_Args)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();
            eExitCodes l_eRetCode = eExitCodes.eNoError;

            try
            {
                if (a_Args.Length < 2 || string.IsNullOrEmpty(a_Args[1]))
                {
                    Log4cplus.ERROR_LogMessage("Error missing the process to run in the command line arguments.");
                    l_eRetCode = eExitCodes.eErrorinRunProcess;
                }
                else
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Open {0}", a_Args[1]));
                    // UseShellExecute is set explicitly so the URL opens with its associated
                    // program whatever the runtime's default.
                    Process.Start(new ProcessStartInfo(a_Args[1]) { UseShellExecute = true });
                }
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
                l_eRetCode = eExitCodes.eErrorinRunProcess;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_eRetCode;
        }
    }
}
