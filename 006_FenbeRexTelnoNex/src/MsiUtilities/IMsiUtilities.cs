using System.Linq;


namespace FenbeRex.TelnoNex.MsiUtilities
{
    /// <summary>
    /// The installer-facing contract. Each method returns 1 on success and 0 on failure, with the
    /// reason in ErrorMsg. A method that needs an existing agent runs detection itself if no
    /// detection has succeeded yet.
    /// </summary>
    public interface IMsiUtilities
    {
        /// <summary>
        /// Detections the type of the agent.
        /// </summary>
        /// <param name="a_IsAgentExists">Out a_ is agent exists.</param>
        /// <param name="ErrorMsg">The error MSG.</param>
        /// <returns>0 in case of failure, 1 in case of success</returns>
        int DetectionAgentExists(ref int a_IsAgentExists, ref string ErrorMsg);

        /// <summary>
        /// Imports the agent config to the Properties file from delphi seting.
        /// </summary>
        /// <param name="a_ConfigAcount">A_ config acount.</param>
        /// <param name="a_ConfigSerial">A_ config serial.</param>
        /// <param name="a_ConfigServerURL">The A_ config server URL.</param>
        /// <param name="a_ConfigProxyServer">The A_ config proxy server.</param>
        /// <param name="a_iProxyPort">A_i proxy port.</param>
        /// <param name="a_ConfigHotKey">The A_ config hot key.</param>
        /// <param name="a_ConfigInterval">The A_ config interval.</param>
        /// <param name="a_ConfigLogLevel">The A_ config log level.</param>
        /// <param name="a_ConfigSubmitSrshortcut">The A_ config submit srshortcut.</param>
        /// <param name="a_ConfigAllowRemoteControl">The A_ config allow remote control.</param>
        /// <param name="a_ConfigAllowSubmitSR">The A_ config allow submit SR.</param>
        /// <param name="a_ConfigConfirmRC">The A_ config confirm RC.</param>
        /// <param name="a_ConfigEnableFenbeRexPS">The A_ config enable fenberex PS.</param>
        /// <param name="a_ConfigFirstTime">The A_ config first time.</param>
        /// <param name="a_ConfigRandomMachineID">The A_ config random machine ID.</param>
        /// <param name="a_szCustomIconePath">The A_sz custom icone path.</param>
        /// <param name="a_RelayCacheFolder">The A_sz relay cache folder.</param>
        /// <param name="ErrorMsg">The error MSG.</param>
        /// <returns> 0 in case of failure, 1 in case of success</returns>
        ///<remarks>
        ///an out param a_ConfigFirstTime because we support import from WW as well
        ///</remarks>
        int ImportAagentConfig(ref string a_ConfigAcount, 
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
							ref string ErrorMsg);



        /// <summary>
        /// Uninstalls the agent from msi.
        /// </summary>
        /// <param name="a_szRunningPath">A_sz running path.</param>
        /// <param name="ErrorMsg">The error MSG.</param>
        /// <returns>0 in case of failure, 1 in case of success</returns>
        int UninstallAgent(string a_szRunningPath,  ref string ErrorMsg);

        /// <summary>
        /// Merges the config file.
        /// </summary>
        /// <param name="a_szNewConfigFilePath">A_sz new config file path.</param>
        /// <param name="ErrorMsg">The error MSG.</param>
        /// <returns>0 in case of failure, 1 in case of success</returns>
        int MergeConfigFile(string a_szNewConfigFilePath, ref string ErrorMsg);
    }
}
