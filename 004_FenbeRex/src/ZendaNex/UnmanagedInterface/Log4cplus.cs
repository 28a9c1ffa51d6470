using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    /// <summary>
    /// The agent's logger, in managed code: appends to a file in the agent's logs folder beside the
    /// running program (or to the folder or file given to InitLogger). Levels: 0 fatal, 1 error,
    /// 2 warning and info, 3 debug. Persistent messages are written whatever the level.
    /// The state is static, so each AppDomain has its own logger. It never throws.
    /// </summary>
    public class Log4cplus
    {
        public const string LOGS_FOLDER_NAME = FenbeRex.BelveRex.ApplicationDefinitions.AGENT_LOG_FOLDER_NAME;

        private static readonly object m_Sync = new object();
        private static string m_szLogFilePath;
        private static int m_iLogLevel = 3;

        public static void InitLogger()
        {
            InitLogger(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>a_szPath is a folder (the log goes to its logs folder) or a log file.</summary>
        public static void InitLogger(string a_szPath)
        {
            try
            {
                string szFile = a_szPath;
                if (string.IsNullOrEmpty(Path.GetExtension(a_szPath)) || Directory.Exists(a_szPath))
                {
                    System.Reflection.Assembly oEntry = System.Reflection.Assembly.GetEntryAssembly();
                    string szName = oEntry != null ? oEntry.GetName().Name : "FenbeRexAgent";
                    szFile = Path.Combine(a_szPath, LOGS_FOLDER_NAME, szName + ".log");
                }
                Directory.CreateDirectory(Path.GetDirectoryName(szFile));
                lock (m_Sync)
                {
                    m_szLogFilePath = szFile;
                }
            }
            catch (Exception)
            {
            }
        }

        public static void SetLogLevel(int a_iLogLevel)
        {
            m_iLogLevel = a_iLogLevel;
        }

        public static void Close()
        {
            lock (m_Sync)
            {
                m_szLogFilePath = null;
            }
        }

        public static void ERROR_LogMessage(string a_szMessage) { Write(1, "ERROR", a_szMessage); }
        public static void WARN_LogMessage(string a_szMessage) { Write(2, "WARN", a_szMessage); }
        public static void INFO_LogMessage(string a_szMessage) { Write(2, "INFO", a_szMessage); }
        public static void DEBUG_LogMessage(string a_szMessage) { Write(3, "DEBUG", a_szMessage); }
        public static void Persistent_LogMessage(string a_szMessage) { Write(0, "PERSISTENT", a_szMessage); }

        private static void Write(int a_iLevel, string a_szLevelName, string a_szMessage)
        {
            if (a_iLevel > m_iLogLevel)
            {
                return;
            }
            try
            {
                StackFrame oFrame = new StackFrame(2, false);
                System.Reflection.MethodBase oMethod = oFrame.GetMethod();
                string szWhere = oMethod == null ? string.Empty : oMethod.DeclaringType?.Name + "." + oMethod.Name;
                string szLine = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2,-10} {3} - {4}{5}",
                    DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, a_szLevelName, szWhere, a_szMessage, Environment.NewLine);
                lock (m_Sync)
                {
                    if (m_szLogFilePath == null)
                    {
                        InitLogger();
                    }
                    File.AppendAllText(m_szLogFilePath, szLine, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
