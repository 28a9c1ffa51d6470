/*
 * Keeps an in-memory list of the agents registered with the automic services manager, keyed by
 * logical name. Each entry holds a "CREATE <name>" line for uc4.smc and a "DEFINE
 * <name>;<command>;<folder>" line for UC4.smd, both files sitting next to the manager executable.
 * Calls are meant to run in order: LoadRegisterAgents reads the existing files,
 * RegisterAutomicAgentInServicesManager adds, replaces or removes entries, and FlashRegistersFiles
 * rewrites both files from the map. The two files pair up by line position: line n of one belongs
 * with line n of the other.
 */
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.SystemCallFactory;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents
{
    class AutomicAgentsRegisterManager
    {
        /// <summary>
        /// The key is the agent logical name. In each pair, Key is the uc4.smc line and Value is
        /// the matching UC4.smd line.
        /// </summary>
        private Dictionary<String, KeyValuePair<String, String>> m_RegisterDictionary;

        public AutomicAgentsRegisterManager()
        {
            m_RegisterDictionary = new Dictionary<string, KeyValuePair<string, string>>();
        }

        /// <summary>
        /// If either file is missing, the method returns success and leaves the map empty, so a
        /// later flush writes only the newly registered agents.
        /// </summary>
        public Error LoadRegisterAgents(string a_AtutomicServicesManagerExecutablePath)
        {
            Error error = new Error();
            ISystemCall systemCall = null;
            String registerAgentsFilePath = null;
            String registerDefinitionAgentsFilePath = null;
            StringReader registerAgentsFileStreamReader = null;
            StringReader registerDefinitionAgentsFileStreamReader = null;
            String currentLine = null;

            systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
            string automicRootFolderPath = Path.GetDirectoryName(a_AtutomicServicesManagerExecutablePath);
            registerAgentsFilePath = Path.Combine(automicRootFolderPath, "uc4.smc");
            registerDefinitionAgentsFilePath = Path.Combine(automicRootFolderPath, "UC4.smd");

            if (!systemCall.FileExists(registerAgentsFilePath) ||
                !systemCall.FileExists(registerDefinitionAgentsFilePath))
            {
                Log4cplus.INFO_LogMessage(string.Format("The files {0}, {1} not found probably fresh automic installation", registerAgentsFilePath, registerDefinitionAgentsFilePath));
                return error;
            }
            // Both files are read into memory whole, so the readers work on snapshots of the text.
            registerAgentsFileStreamReader = new StringReader(systemCall.ReadAllText(registerAgentsFilePath));
            registerDefinitionAgentsFileStreamReader = new StringReader(systemCall.ReadAllText(registerDefinitionAgentsFilePath));
            // Each non-empty uc4.smc line is paired with the next UC4.smd line. An empty uc4.smc
            // line is skipped without advancing the other reader. If UC4.smd runs out first, the
            // pair's Value is null, and a flush then writes an empty line in its place.
            do
            {
                KeyValuePair<String, String> registerAgentKeyPair;
                String registerKey = null;
                currentLine = registerAgentsFileStreamReader.ReadLine();

                if (!String.IsNullOrEmpty(currentLine))
                {
                    registerAgentKeyPair = new KeyValuePair<string, string>(currentLine, registerDefinitionAgentsFileStreamReader.ReadLine());

                    // A line without "CREATE" stops the load and returns the error. Entries added
                    // before that line stay in the map.
                    error = ReadKeyFromRegisterAgentsLine(currentLine, ref registerKey);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to read key from the line");
                        return error;
                    }

                    // When a logical name appears twice, the first entry is kept and later ones
                    // are ignored.
                    if (!m_RegisterDictionary.ContainsKey(registerKey))
                    {
                        m_RegisterDictionary.Add(registerKey, registerAgentKeyPair);
                        Log4cplus.INFO_LogMessage(string.Format("add the key {0}", registerKey));
                    }
                }
            }
            while (currentLine != null);
            Log4cplus.INFO_LogMessage(string.Format("Before the install total agent that found: {0}", m_RegisterDictionary.Count));
            return error;
        }

        /// <summary>
        /// If the logical name, working folder or executable command is empty, any loaded entry
        /// with that name is removed, so the next flush unregisters the agent. The method returns
        /// success in that case too.
        /// </summary>
        public Error RegisterAutomicAgentInServicesManager(EmbeddedServiceData a_AtomicAgentEmbeddedServiceData, AbstractAtomicAgent a_AbstractAtomicAgent)
        {
            Error error = new Error();
            KeyValuePair<String, String> registerAgentAsKeyValuePair;
            String registerAgentLogicalName = null;
            String registerAgentLine = null;
            String registerDefinitionAgentLine = null;

            registerAgentLogicalName = ExtractAtomicAgentLogicalName(a_AtomicAgentEmbeddedServiceData);
            Log4cplus.INFO_LogMessage(string.Format("The agent Logical Name: {0}", registerAgentLogicalName));
            if (String.IsNullOrEmpty(registerAgentLogicalName) ||
                String.IsNullOrEmpty(a_AbstractAtomicAgent.WorkingFolder) ||
                String.IsNullOrEmpty(a_AbstractAtomicAgent.ExecutableCommand))
            {
                // The null check is needed because Dictionary.ContainsKey throws on a null key. An
                // empty name still reaches the lookup and is simply not found.
                if (registerAgentLogicalName != null && m_RegisterDictionary.ContainsKey(registerAgentLogicalName))
                {
                    m_RegisterDictionary.Remove(registerAgentLogicalName);
                    Log4cplus.INFO_LogMessage(string.Format("The agent {0} key have been removed", registerAgentLogicalName));
                }
                else
                {
                    Log4cplus.WARN_LogMessage(string.Format("The agent {0} key not found", registerAgentLogicalName)); 
                }
                Log4cplus.INFO_LogMessage(string.Format("The agent type {0} will not be register to the atutomic services manager", a_AtomicAgentEmbeddedServiceData.Name));
                return error;
            }
         
            // Logical name "AG1", command "\"C:\\J\\bin\\java.exe\" -jar \"a.jar\"" and folder
            // "C:\\A\\bin" give "CREATE AG1" and "DEFINE AG1;\"C:\\J\\bin\\java.exe\" -jar
            // \"a.jar\";C:\\A\\bin". ReadKeyFromRegisterAgentsLine reads "AG1" back from the first
            // line.
            registerAgentLine = string.Format("{0} {1}", "CREATE", registerAgentLogicalName);
            registerDefinitionAgentLine = string.Format("{0} {1};{2};{3}", "DEFINE", registerAgentLogicalName, a_AbstractAtomicAgent.ExecutableCommand, a_AbstractAtomicAgent.WorkingFolder);

            registerAgentAsKeyValuePair = new KeyValuePair<string, string>(registerAgentLine, registerDefinitionAgentLine);

            // An entry that already exists is replaced, so a changed command or folder for a
            // loaded agent is written out.
            if (!m_RegisterDictionary.ContainsKey(registerAgentLogicalName))
            {
                m_RegisterDictionary.Add(registerAgentLogicalName, registerAgentAsKeyValuePair);
                Log4cplus.INFO_LogMessage(string.Format("The agent {0} key have been added", registerAgentLogicalName));
            }
            else
            {
                m_RegisterDictionary[registerAgentLogicalName] = registerAgentAsKeyValuePair;
                Log4cplus.INFO_LogMessage(string.Format("The agent {0} key have been updated", registerAgentLogicalName));
            }

            return error;
        }

        /// <summary>
        /// Overwrites both files with ASCII text built from the whole map. Both builders are filled
        /// in one pass over the values, so matching lines stay at the same position in each file.
        /// Exceptions from the writes are not caught here, and the returned Error is always
        /// successful.
        /// </summary>
        public Error FlashRegistersFiles(string a_AtutomicServicesManagerExecutablePath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error error = new Error();
            String registerAgentsFilePath = null;
            String registerDefinitionAgentsFilePath = null;
            ISystemCall systemCall = null;
            StringBuilder registerAgentsFileStreamBuilder = null;
            StringBuilder registerDefinitionAgentsFileStreamBuilder = null;

            systemCall = CSingleton<SystemCallFactory>.CreateInstance().CreateInstance();
            string automicRootFolderPath = Path.GetDirectoryName(a_AtutomicServicesManagerExecutablePath);
            registerAgentsFilePath = Path.Combine(automicRootFolderPath, "uc4.smc");
            registerDefinitionAgentsFilePath = Path.Combine(automicRootFolderPath, "UC4.smd");

            registerAgentsFileStreamBuilder = new StringBuilder();
            registerDefinitionAgentsFileStreamBuilder = new StringBuilder();

            foreach (var registerAgent in m_RegisterDictionary.Values)
            {
                registerAgentsFileStreamBuilder.AppendLine(registerAgent.Key);
                registerDefinitionAgentsFileStreamBuilder.AppendLine(registerAgent.Value);
            }
            systemCall.FileWriteAllText(registerAgentsFilePath, registerAgentsFileStreamBuilder.ToString(), Encoding.ASCII);
            systemCall.FileWriteAllText(registerDefinitionAgentsFilePath, registerDefinitionAgentsFileStreamBuilder.ToString(), Encoding.ASCII);
            Log4cplus.INFO_LogMessage(string.Format("Flash the Registers Files {0}, {1}: total agent that installed: {2}", registerAgentsFilePath, registerDefinitionAgentsFilePath, m_RegisterDictionary.Count));
            Log4cplus.DEBUG_LogMessage("Leave");
            return error;
        }
        #region Private Methods
        /// <summary>
        /// The key is everything after the first "CREATE", trimmed, so "CREATE AG1 " gives "AG1". A
        /// line without "CREATE" returns SAHW_ERR_FAILED_READ_FILE and leaves a_RegisterKey
        /// unchanged.
        /// </summary>
        private Error ReadKeyFromRegisterAgentsLine(String a_RegisterAgentsLine, ref String a_RegisterKey)
        {
            Error error = new Error();
            int registerCreatePrefixPosition = 0;
            registerCreatePrefixPosition = a_RegisterAgentsLine.IndexOf("CREATE");
            if (registerCreatePrefixPosition == -1)
            {
                error.SetError(eSAEnumerationsError.SAHW_ERR_FAILED_READ_FILE, string.Format("The file Register line {0} is not in the current format", a_RegisterAgentsLine));
                error.BuildErrorReport();
                return error;
            }
            a_RegisterKey = a_RegisterAgentsLine.Substring(registerCreatePrefixPosition + "CREATE".Length);
            a_RegisterKey = a_RegisterKey.Trim();
            return error;
        }

        /// <summary>
        /// Returns the value of the first extra-data entry whose key equals the name of
        /// eAtomicAgentSettingsKeys.automicLogicName. It returns null when ExtData is null or
        /// empty, or when no entry matches.
        /// </summary>
        private String ExtractAtomicAgentLogicalName(EmbeddedServiceData a_AtomicAgentEmbeddedServiceData)
        {
            String extractedAgentLogicalName = null;
            if (null == a_AtomicAgentEmbeddedServiceData.ExtData ||
                   a_AtomicAgentEmbeddedServiceData.ExtData.Length == 0)
            {
                return extractedAgentLogicalName;
            }
            foreach (KeyValuePair<String, String> extraData in a_AtomicAgentEmbeddedServiceData.ExtData)
            {
                if (extraData.Key == (eAtomicAgentSettingsKeys.automicLogicName.ToString()))
                {
                    extractedAgentLogicalName = extraData.Value;
                    break;
                }
            }
            return extractedAgentLogicalName;
        }
        #endregion Private Methods
    }
}
