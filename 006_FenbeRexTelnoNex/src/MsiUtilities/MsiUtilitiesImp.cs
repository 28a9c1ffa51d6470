/*
 * Lets an installer detect an existing agent, import its settings, merge a new config file and
 * uninstall it, mostly by delegating to a MainUpgradeEngine created per instance. Detection state
 * is shared: DetectionAgentExists caches its result in m_IsAgentExists and m_bIsAgentDetect, and
 * ImportAagentConfig and MergeConfigFile run detection themselves only when it has not yet
 * completed. UninstallAgent first backs up the agent's scripts, then loads
 * UnInstallAgentUtilities.exe from this assembly's folder and calls its uninstall method by
 * reflection. Public methods return 1 on success and 0 on failure, and give details through the
 * ref ErrorMsg.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;


using FenbeRex.ZendaNex.UnmanagedInterface;


namespace FenbeRex.TelnoNex.MsiUtilities
{
    /// <summary>
    /// Keeps the interface's 1/0 return codes; every public method funnels its exits through an SGD
    /// label so the "Leave" log line is always written.
    /// </summary>
    public class MsiUtilitiesImp : IMsiUtilities
    {

        /// <summary>
        /// Created in the constructor; does the actual detection, import and merge work and
        /// supplies CurrentAgentPath for backup and uninstall.
        /// </summary>
        protected MainUpgradeEngine m_pMainUpgradeEngine;
        /// <summary>
        /// Becomes true only after DetectAgentType returns without throwing; if detection throws,
        /// the flag stays false so the next caller retries.
        /// </summary>
        protected bool m_bIsAgentDetect;
        /// <summary>
        /// Cached detection result, 1 when an agent was found and 0 otherwise; read by import and
        /// merge instead of their local copies.
        /// </summary>
        protected int m_IsAgentExists;
        /// <summary>
        /// Set only after a successful import, to the shortcut value with ".lnk" appended, e.g.
        /// "Submit SR" becomes "Submit SR.lnk".
        /// </summary>
        protected string m_SubmitShortcutValue;

        protected Dictionary<string, object> m_pDelphiRegistryValues;
        protected Dictionary<string, object> m_AgentServiceValues;

        /// <summary>
        /// Sets up logging, the engine and the two dictionaries; no detection runs here, so the
        /// cached state starts at false and 0.
        /// </summary>
        public MsiUtilitiesImp()
        {

            Log4cplus.DEBUG_LogMessage(string.Format("Enter"));
            Log4cplus.InitLogger();
            m_pMainUpgradeEngine = new MainUpgradeEngine();
            m_pDelphiRegistryValues = new Dictionary<string, object>();
            m_AgentServiceValues = new Dictionary<string, object>();

            Log4cplus.DEBUG_LogMessage(string.Format("Leave"));
        }

        ///<summary>
        /// function: DetectionAgentExists
        /// Detects whether there is any remnants or the agent (on the machine)
        /// Gets the old agent's parameters and instance id and sets it to the
        /// newly installed agent
        ///
        /// parameters:
        ///  out IsAgentExists: returns whether agent is installed or not
        ///  out ErrorMsg: the error msg that hold the error description like filenotfoundexception
        /// returns: 0 in case of failure, 1 in case of success
        ///</summary>
        public int DetectionAgentExists(ref int a_IsAgentExists, ref string ErrorMsg)
        {
            // Only an exception drops the result to 0; an engine answer of "no agent" is still a
            // success with a_IsAgentExists set to 0.
            int nRes = 1;

            Log4cplus.DEBUG_LogMessage(string.Format("Enter"));

            try
            {

                //checks if agent service exist
                if (!m_pMainUpgradeEngine.DetectAgentType())
                {
                    m_IsAgentExists = 0;
                }
                else
                {
                    m_IsAgentExists = 1;

                }

                // Later calls to ImportAagentConfig and MergeConfigFile see this flag and reuse
                // m_IsAgentExists instead of detecting again.
                m_bIsAgentDetect = true; //do not check for the agent once again.
                // On an exception this line is skipped, so the caller's a_IsAgentExists keeps
                // whatever value it had.
                a_IsAgentExists = m_IsAgentExists;

            }
            catch (Exception err)
            {
                // The last Win32 error code is logged alongside the exception text.
                ErrorMsg = string.Format("Exception occurred System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), err.Message);
                Log4cplus.ERROR_LogMessage(ErrorMsg);
                nRes = 0;
            }

            Log4cplus.DEBUG_LogMessage(string.Format("Leave"));

            return nRes;
        }

        ///<summary>
        /// function: ImportAagentConfig
        /// imports the agent parameters from the Properties XML
        ///
        ///parameters:
        ///in a_ConfigAcount: Care the account name that got from SASI.ini
        ///in a_ConfigSerial: Care the serial number that got from SASI.ini
        ///in a_szPropertyFile: Care path to Properties						
        /// out ErrorMsg: the error msg that hold the error description like filenotfoundexception
        /// returns: 0 in case of failure, 1 in case of success
        ///</summary>
        public int ImportAagentConfig(ref string a_ConfigAcount,
								ref string a_ConfigSerial,
								ref string a_ConfigServerURL,
								ref string a_ConfigProxyServer,
								ref int a_iProxyPort,							
								ref int a_ConfigHotKey,
								ref int a_ConfigInterval,
								ref int a_ConfigLogLevel,								
								ref string a_ConfigSubmitSrshortcut,
								ref bool a_ConfigAllowRemoteControl,
								ref bool a_ConfigAllowSubmitSR,
								ref bool a_ConfigConfirmRC,
								ref bool a_ConfigEnableFenbeRexPS,
								ref bool a_ConfigFirstTime,
								ref bool a_ConfigRandomMachineID,
								ref string a_RelayCacheFolder,
								ref string a_szCustomIconePath,								
								ref string ErrorMsg)
        {
            int nRes = 1;
            // Cleared so a successful call hands back null; the "no agent" path also leaves it
            // null because that message is only logged.
            ErrorMsg = null;
            int nAgentExistResalt = 0;

            Log4cplus.DEBUG_LogMessage(string.Format("Enter"));

            if (!m_bIsAgentDetect)
            {
                nRes = DetectionAgentExists(ref nAgentExistResalt, ref ErrorMsg);
            }

            // Reads the cached field rather than the local, because when detection already ran
            // earlier the local was never filled and would still be 0.
            nAgentExistResalt = m_IsAgentExists;

            // nRes can only be 0 here if detection threw, in which case ErrorMsg already holds the
            // exception text.
            if (nRes == 0)
            {
                Log4cplus.ERROR_LogMessage(ErrorMsg);
                goto SGD;
            }

            if (nAgentExistResalt == 0)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: no agent found on the machine"));
                nRes = 0;
                goto SGD;
            }

            //try to import the agent config 
            if (!m_pMainUpgradeEngine.ImportAgentSetting(ref a_ConfigAcount,
														 ref a_ConfigSerial, 
														ref  a_ConfigServerURL,
														ref  a_ConfigProxyServer,
														ref  a_iProxyPort, 
														ref  a_ConfigHotKey,
														ref  a_ConfigInterval,
														ref  a_ConfigLogLevel, 
														ref  a_ConfigSubmitSrshortcut,
														ref  a_ConfigAllowRemoteControl,
														ref  a_ConfigAllowSubmitSR,
														ref a_ConfigConfirmRC, 
														ref  a_ConfigEnableFenbeRexPS,
														ref  a_ConfigFirstTime,
														ref  a_RelayCacheFolder,
														ref a_szCustomIconePath,														
														ref a_ConfigRandomMachineID))
            {
                 ErrorMsg = string.Format("Error: Failed to import agent setting");
                 Log4cplus.ERROR_LogMessage(ErrorMsg);
                 nRes = 0;
                goto SGD;
            }
            else
            {
                m_SubmitShortcutValue = a_ConfigSubmitSrshortcut;
                m_SubmitShortcutValue += ".lnk";
            }

            // Overrides whatever first-time value the engine returned, but only on the success
            // path; failure exits leave it as the engine or caller set it.
            a_ConfigFirstTime = true; //in msi always the first time

            SGD: 
            Log4cplus.DEBUG_LogMessage(string.Format("Leave"));
            return nRes;
        }

        ///<summary>
        /// function: UninstallAgent
        ///uninstall the agent from msi uninstallation phase and migration phase
        ///
        ///parameters:
        ///in a_szRunningPath: the path to Scripts folder
        /// out ErrorMsg: the error msg that hold the error description like filenotfoundexception
        /// returns: 0 in case of failure, 1 in case of success
        ///</summary>
        public int UninstallAgent(string a_szRunningPath, ref string ErrorMsg)
        {
            // Does not run detection itself; it relies on the engine's CurrentAgentPath for both
            // the script backup and the uninstall call.
            Log4cplus.DEBUG_LogMessage(string.Format("Enter"));
            int nRes = 1;
            object oObjRef = null;
            string szAssemb = null;

            try
            {
                //Get arguments

                szAssemb = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "UnInstallAgentUtilities.exe");
                
                // The uninstaller executable must sit in the same folder as this assembly.
                if (!File.Exists(szAssemb))
                {
                    ErrorMsg = string.Format("Error: can not found the file {0}", szAssemb);
                    Log4cplus.ERROR_LogMessage(ErrorMsg);
                    nRes = 0;
                    goto SGD;
                }

                //Back up custome scripts
                if (!BackupCostumScripts(a_szRunningPath, ref ErrorMsg))
                {
                    ErrorMsg = string.Format("Error: Failed to copy costume scripts");
                    Log4cplus.ERROR_LogMessage(ErrorMsg);
                }

                Assembly assm = Assembly.LoadFrom(szAssemb);
                // Creates the type by its full name; if it is not found the result is null and the
                // following GetType throws, which the catch turns into a 0 result.
                oObjRef = assm.CreateInstance("UnInstallAgentUtilities.UninstallAgentEngine");

                Type pTypeObjRef = oObjRef.GetType();

                MethodInfo pMethodInfo = pTypeObjRef.GetMethod("UninstallFromMsi");


                // Reflection writes ref or out arguments back into this array, which is why
                // args[1] is read back after Invoke as the uninstaller's error text.
                object[] args = new object[2];
                args[0] = m_pMainUpgradeEngine.CurrentAgentPath;
                args[1] = ErrorMsg;
               

                // The uninstaller's boolean return decides success; false gives 0 with its message
                // copied into ErrorMsg.
                if (!(bool)pMethodInfo.Invoke(oObjRef, args))
                {
                    ErrorMsg = (string)args[1];
                    Log4cplus.ERROR_LogMessage(ErrorMsg);
                    nRes = 0;
                    goto SGD;
                }

            }
            catch (Exception err)
            {
                // Unlike the other methods, an exception here is only logged and ErrorMsg is left
                // unchanged.
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), err.Message));
                nRes = 0;
            }

            SGD: 
            Log4cplus.DEBUG_LogMessage(string.Format("Leave"));
            return nRes;
        }


        /// <summary>
        /// Merges the new config Properties file.
        /// </summary>
        /// <param name="a_szNewConfigFilePath">A_sz new config file path.</param>
        /// <param name="ErrorMsg">The error MSG.</param>
        /// <returns></returns>
        public int MergeConfigFile(string a_szNewConfigFilePath, ref string ErrorMsg)
        {

            int nRes = 1;
            int nAgentExistResalt = 0;
            Log4cplus.DEBUG_LogMessage(string.Format("Enter"));

            
            try
            {
                // Same detection gating as ImportAagentConfig, but inside the try, and ErrorMsg is
                // not cleared first, so a success keeps the caller's value.
                if (!m_bIsAgentDetect)
                {
                    nRes = DetectionAgentExists(ref nAgentExistResalt, ref ErrorMsg);
                }

                nAgentExistResalt = m_IsAgentExists;

                if (nRes == 0)
                {
                    Log4cplus.ERROR_LogMessage(ErrorMsg);
                    goto SGD;
                }
                else if (nAgentExistResalt == 0)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: no agent found on the machine"));
                    nRes = 0;
                    goto SGD;
                }

                // The engine fills ErrorMsg itself on failure, so it is logged as is.
                if (!m_pMainUpgradeEngine.MergeConfigFile(a_szNewConfigFilePath, ref ErrorMsg))
                {
                    Log4cplus.ERROR_LogMessage(ErrorMsg);
                    nRes = 0;
                }

            }
            catch (Exception err)
            {
                ErrorMsg = string.Format("Exception occurred System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), err.Message);
                Log4cplus.ERROR_LogMessage(ErrorMsg);
                nRes = 0;
            }


            SGD:
            Log4cplus.DEBUG_LogMessage(string.Format("Leave"));
            return nRes;
        }

        /// <summary>
        /// Backups the costum scripts.
        /// </summary>
        /// <param name="a_szRunningPath">A_sz running path.</param>
        /// <param name="ErrorMsg">The error MSG.</param>
        /// <returns></returns>
        protected bool BackupCostumScripts(string a_szRunningPath, ref string ErrorMsg)
        {
            // Rebuilds <running path>\Scripts as a copy of the agent's Scripts folder without .dat
            // files; returns false only when an exception is thrown.
            bool bRes = true;

            Log4cplus.DEBUG_LogMessage(string.Format("Enter"));

            string szTempScriptPath = null;
            string szAgentScriptPath = null;
            string[] files = null;          

        
            try
            {

                szTempScriptPath = Path.Combine(a_szRunningPath, "Scripts");

                if (!Directory.Exists(szTempScriptPath))
                {
                    Directory.CreateDirectory(szTempScriptPath);

                }
                else
                {
                    // GetFiles is not recursive, so only top-level files are removed below;
                    // subfolders of an existing Scripts folder stay.
                    files = Directory.GetFiles(szTempScriptPath);

                }

                if (files != null && files.Length != 0)
                {
                    foreach (string szFilename in files)
                    {
                        File.Delete(szFilename);
                    }

                }
                // Reset so an agent without a Scripts folder leaves files null rather than the
                // list just deleted.
                files = null;

                szAgentScriptPath = Path.Combine(m_pMainUpgradeEngine.CurrentAgentPath, @"Scripts");

                if (Directory.Exists(szAgentScriptPath))
                {
                    files = Directory.GetFiles(szAgentScriptPath, "*.*");

                }

                // A missing or empty agent Scripts folder counts as success, leaving an empty
                // backup folder.
                if (files == null || files.Length == 0)
                {
                    goto SGD;
                }

                foreach (string szFilename in files)
                {
                    // Comparison is lowercased, so a.vbs is copied while both b.dat and c.DAT are
                    // skipped.
                    if (Path.GetExtension(szFilename).ToLower() == ".dat")
                    {
                        continue;
                    }

                    string szTempPath = Path.Combine(szTempScriptPath, Path.GetFileName(szFilename));
                    // Copies without overwrite; the target folder was emptied above, so name
                    // clashes are not expected, and an exception midway leaves a partial backup.
                    File.Copy(szFilename, szTempPath);
                }

            }
            catch (Exception err)
            {
                ErrorMsg = string.Format("Exception occurred System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), err.Message);
                Log4cplus.ERROR_LogMessage(ErrorMsg);
                
                bRes = false;
               
            }

            SGD:
            Log4cplus.DEBUG_LogMessage(string.Format("Leave"));
            return bRes;
        }

      

    }
}
