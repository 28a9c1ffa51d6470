using System;

using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.SessionUtilities
{
    /// <summary>
    /// Routes the session utility's command line: argv[0] is the verb (matched without regard to
    /// case), the rest are the verb's arguments, argv[1] the pipe name for the verbs that answer on
    /// a pipe. The verb's exit code is the process exit code.
    /// </summary>
    class CommandLineParse
    {
        protected string[] m_Args;

        public CommandLineParse(string[] a_Args)
        {
            m_Args = a_Args;
        }

        public eExitCodes ParseCommandLine()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eExitCodes l_eRetCode = eExitCodes.eNoError;

            if (m_Args == null || m_Args.Length == 0 || string.IsNullOrEmpty(m_Args[0]))
            {
                Log4cplus.ERROR_LogMessage("Error: no command in the command line arguments");
                l_eRetCode = eExitCodes.eCommandNotSupplied;
                goto Label_LeaveParseCommandLine;
            }

            switch (m_Args[0].ToLower())
            {
                case "getazureuserinfo":
                    l_eRetCode = AzureUserInfo.InvokeGetAzureUserInfo(m_Args);
                    break;

                case "lockworkstation":
                    l_eRetCode = LockWorkstation.InvokeLockWorkstation(m_Args);
                    break;

                case "runprocess":
                    l_eRetCode = RunProcess.InvokeRunProcess(m_Args);
                    break;

                case "shortcut":
                    l_eRetCode = ShortcutCreation.InvokeCreateShortcut(m_Args);
                    break;

                case "shortcutinstartmenu":
                    l_eRetCode = ShortcutCreation.InvokeShortcutInStartMenu(m_Args);
                    break;

                case "hotkeyevent":
                    l_eRetCode = HotKeyEvent.InvokeHotKeyEvent(m_Args);
                    break;

                case "notification":
                    l_eRetCode = (eExitCodes)new NotificationEngine().Run(m_Args.Length > 1 ? m_Args[1] : null);
                    break;

                case "patchmanagementoperation":
                    if (m_Args.Length < 2)
                    {
                        Log4cplus.ERROR_LogMessage("Error missing Name Pipe in the command line  arguments.");
                        l_eRetCode = eExitCodes.eNamePipeNotSupplied;
                        break;
                    }
                    Log4cplus.ERROR_LogMessage(string.Format("Error: The command {0} is not built in this session utility", m_Args[0]));
                    l_eRetCode = eExitCodes.eUnknownCommand;
                    break;

                default:
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Unknown command {0}", m_Args[0]));
                    l_eRetCode = eExitCodes.eUnknownCommand;
                    break;
            }

            Label_LeaveParseCommandLine:
            Log4cplus.INFO_LogMessage(string.Format("Info: Exit code {0} ({1})", (int)l_eRetCode, l_eRetCode));
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_eRetCode;
        }
    }
}
