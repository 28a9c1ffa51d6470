/*
 * Engine for a runner agent whose version comes from a JSON file rather than from running its jar.
 * It adds no extra data, disposes nothing, and reports success after registration. Its binaries
 * live under "lib".
 */
using Newtonsoft.Json;
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServicesDTO;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using System.IO;
namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents
{

    class AutomicABotRunnerEngines : AbstractJavaBasedAtomicAgent
    {

        #region Public Methods

        /// <summary>
        /// Returns a new, successful Error and leaves the result object untouched.
        /// </summary>
        public override Error AddExtraData(EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Error error = new Error();
            Log4cplus.INFO_LogMessage("Not need to add extra data for this agent");
            return error;
        }

        public override void Dispose()
        {

        }

        public override string GetCurrrentVersion(EmbeddedServiceData a_EmbeddedServiceData)
        {
            ABotRunnerVersionDTO aBotRunnerVersion = null;
            string embeddedAgentVersionFilePath = null;
            string currentVersion = "1.0.0.0";

            try
            {
                embeddedAgentVersionFilePath = Path.Combine(BuildAtomicAgentPath(a_EmbeddedServiceData.Name), "lib\\ABotRunnerVersion.json");
                if (!File.Exists(embeddedAgentVersionFilePath))
                {
                    Log4cplus.WARN_LogMessage(string.Format("The file {0} is not found, using default value {1}", embeddedAgentVersionFilePath, "1.0.0.0"));
                    return currentVersion;
                }

                aBotRunnerVersion = JsonConvert.DeserializeObject<ABotRunnerVersionDTO>(File.ReadAllText(embeddedAgentVersionFilePath));
                currentVersion = string.Format("{0}.{1}", aBotRunnerVersion.version,aBotRunnerVersion.buildNumber);
            }
            catch (Exception exception)
            {
                Error error = new Error();
                error.SetError(eSAEnumerationsError.SAHW_ERR_FAILED_READ_FILE, string.Format("Failed to read the version of {0} agent from file {1}, using default value {2} ", a_EmbeddedServiceData.Name, embeddedAgentVersionFilePath, "1.0.0.0"), exception);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                currentVersion = "1.0.0.0";
            }
            return currentVersion;
        }

        /// <summary>
        /// Returns true, while both generic Java engines return false from this method.
        /// </summary>
        public override Boolean PostActionAfterRegistration(EmbeddedServicesReturnRegistration a_EmbeddedServicesReturnRegistration, EmbeddedServiceData a_EmbeddedServiceData, ref EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            return true;
        }
        #endregion Public Methods

        /// <summary>
        /// The relative folder, under the agent folder, that holds this agent's binaries.
        /// </summary>
        public override string GetAgentBinariesSubPath()
        {
            return "lib";
        }
    }
}
