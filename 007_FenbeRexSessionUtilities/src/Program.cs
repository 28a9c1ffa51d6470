/*
 * Starts the session utility. It loads the agent configuration, sets up logging at the configured
 * level, logs build information and each command-line argument, and sets the security protocol. It
 * then hands the arguments to CommandLineParse and returns the result as the process exit code.
 */
using System;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;

using FenbeRex.BelveRex;

namespace FenbeRex.SessionUtilities
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] Args)
        {

            // Stays 0 if an exception is thrown before parsing finishes, so an exception alone
            // does not give a non-zero exit code.
            int l_eReturnCode = 0;

            String l_szBuildInformationforLog = null;

            try
            {
                AgentConfig l_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                // Loaded before the logger because the log level comes from this configuration; if
                // loading throws, the catch logs through a logger that was never initialised.
                l_oAgentConfig.LoadConf();

                ////init print target
                Log4cplus.InitLogger();

                ////set level to normal
                Log4cplus.SetLogLevel(l_oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.LogLevel);

                Log4cplus.DEBUG_LogMessage("Enter");

                new ManagedToolLib().BuildLogInInformationforLog(ref l_szBuildInformationforLog);
                // Example: arguments "x" and "y" add "Input arguments List: 2", then "argument
                // index 0 : x" and "argument index 1 : y", each on its own line.
                l_szBuildInformationforLog += string.Format("\nInput arguments List: {0}\n", Args.Length);

                for(int index = 0; index < Args.Length; index ++)
                {
                    string l_szInputParameter = Args[index];
                    l_szBuildInformationforLog += string.Format("argument index {0} : {1}\n", index, l_szInputParameter);
                }
                
                Log4cplus.INFO_LogMessage(l_szBuildInformationforLog);

                ManagedToolLib.SetSecurityProtocol();

                CommandLineParse l_oCommandLineParse = new CommandLineParse(Args);
                // The enum value from ParseCommandLine is cast to int and becomes the process exit
                // code.
                l_eReturnCode = (int) l_oCommandLineParse.ParseCommandLine();
            }
            catch (Exception l_oException)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1},\r\n {2})", Marshal.GetLastWin32Error(), l_oException.Message, l_oException.StackTrace));
            }

            Log4cplus.DEBUG_LogMessage("Exit");

            return l_eReturnCode;
        }
    }
}
