using System;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.UnmanagedInterface.ToastNotificationsEngineUtilities;

namespace FenbeRex.SessionUtilities
{
    /// <summary>
    /// "shortcut &lt;lnk path&gt; &lt;icon path or None&gt; &lt;target&gt; &lt;working folder&gt;
    /// &lt;arguments&gt; &lt;hot key&gt; &lt;refresh icons 0/1&gt;" (001 CreateShortcutHandler) writes
    /// the .lnk in the user's session; "ShortcutInStartMenu" writes the start-menu shortcut that the
    /// action-center notifications need. Both go through the native toast notifications utility.
    /// </summary>
    class ShortcutCreation
    {
        /// <summary>
        /// a_Args[0] is the command word and a_Args[1] to a_Args[7] are the seven shortcut
        /// parameters, so index 7 is the highest one read.
        /// </summary>
        protected const int SHORTCUT_ARGUMENTS_COUNT = 8;
        protected const string SHORTCUT_APP_ID = "com.fenberex.agent";

        /// <summary>
        /// Always returns eNoError or eErrorinCreateShortcut. Anything thrown inside the try,
        /// including a bad hot key, is logged and reported as eErrorinCreateShortcut.
        /// </summary>
        public static eExitCodes InvokeCreateShortcut(string[] a_Args)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eExitCodes l_eRetCode = eExitCodes.eNoError;
            string l_szIconPath = null;

            try
            {
                // Extra arguments beyond the eighth are ignored. Fewer than eight fail here,
                // before any index is read.
                if (a_Args.Length < SHORTCUT_ARGUMENTS_COUNT)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: The shortcut command needs {0} arguments, got {1}", SHORTCUT_ARGUMENTS_COUNT, a_Args.Length));
                    l_eRetCode = eExitCodes.eErrorinCreateShortcut;
                    goto Label_LeaveInvokeCreateShortcut;
                }

                // The launcher sends "None" when the shortcut has no icon.
                l_szIconPath = (a_Args[2] == "None") ? null : a_Args[2];

                using (ToastNotificationsEngineUtilities l_oToastNotificationsEngineUtilities = new ToastNotificationsEngineUtilities())
                {
                    if (l_oToastNotificationsEngineUtilities.Init() == false)
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to init the toast notifications engine utilities");
                        l_eRetCode = eExitCodes.eErrorinCreateShortcut;
                        // Leaving the using block by goto still disposes the utility object.
                        goto Label_LeaveInvokeCreateShortcut;
                    }

                    Log4cplus.INFO_LogMessage(string.Format("Info: Create shortcut {0} to {1} {2}, hot key {3}", a_Args[1], a_Args[3], a_Args[5], a_Args[6]));
                    // The hot key must be a decimal integer, or Convert.ToInt32 throws and the
                    // catch reports the failure. Only the exact string "1" requests an icon
                    // refresh; "true" or "01" do not.
                    if (l_oToastNotificationsEngineUtilities.InstallShortcutInStartMenu(a_Args[1], l_szIconPath, a_Args[3], a_Args[4], a_Args[5],
                                                                                         Convert.ToInt32(a_Args[6]), a_Args[7] == "1", SHORTCUT_APP_ID) == false)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to create shortcut {0}", a_Args[1]));
                        l_eRetCode = eExitCodes.eErrorinCreateShortcut;
                    }
                }
            }
            catch (Exception l_oException)
            {
                Error l_oError = new Error();
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
                l_eRetCode = eExitCodes.eErrorinCreateShortcut;
            }

            Label_LeaveInvokeCreateShortcut:
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_eRetCode;
        }

        /// <summary>
        /// a_Args is not read. This path uses the parameterless overload, which returns an error
        /// object instead of a bool.
        /// </summary>
        public static eExitCodes InvokeShortcutInStartMenu(string[] a_Args)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eExitCodes l_eRetCode = eExitCodes.eNoError;

            try
            {
                using (ToastNotificationsEngineUtilities l_oToastNotificationsEngineUtilities = new ToastNotificationsEngineUtilities())
                {
                    if (l_oToastNotificationsEngineUtilities.Init() == false)
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to init the toast notifications engine utilities");
                        l_eRetCode = eExitCodes.eErrorinCreateShortcut;
                    }
                    else if (l_oToastNotificationsEngineUtilities.InstallShortcutInStartMenu().Success == false)
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to install the shortcut in the start menu");
                        l_eRetCode = eExitCodes.eErrorinCreateShortcut;
                    }
                }
            }
            catch (Exception l_oException)
            {
                Error l_oError = new Error();
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
                l_eRetCode = eExitCodes.eErrorinCreateShortcut;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_eRetCode;
        }
    }
}
