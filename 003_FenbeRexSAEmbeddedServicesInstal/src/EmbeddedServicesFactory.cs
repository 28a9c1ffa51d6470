/*
 * Turns service and agent type names into engine objects. Each lookup matches the string against
 * an enum's member names, then maps the enum value to a new engine instance. Unknown names and any
 * exception are logged and yield null, so callers must test the result. The Automic service engine
 * is built only when the configuration flag EnableAutomic in section EmbeddedServicesHandler
 * equals 1.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.AtomicAgents;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServiceEngines.AtomicAgents;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices
{
    public class EmbeddedServicesFactory
    {
        #region Enums

        /// <summary>
        /// Values start at 1, but lookups use the member names, not these numbers.
        /// </summary>
        public enum eAutomicAgentTypes
        {
            AutomicWindowsAgent = 1,
            AutomicWebServiceRest = 2,
            AutomicWebServiceSoap = 3,
            AutomicDB_MSSQL = 4,
            AutomicDB_Oracle = 5,
            AutomicDB_DB2 = 6,
            AutomicDB_MYSQL = 7,
            AutomicDB_HANA = 8,
            AutomicDB_POSTGRESQL = 9,
            AutomicDB_EXASOL = 10,
            AutomicDB_GENERICJDBC = 11,
            ABotRunner = 12
        }

        /// <summary>
        /// GetNames returns these names ordered by value, so TeamViewerEmbedded comes before
        /// AutomicEmbedded.
        /// </summary>
        public enum eEmbeddedServiceNames
        {
            TeamViewerEmbedded = 0,
            AutomicEmbedded = 1
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns exactly the strings that GenerateEmbeddedServiceEngine accepts. It returns null
        /// only if GetNames throws, after logging the error.
        /// </summary>
        public static string[] GetEmbeddedServiceEnginesList()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();
            string[] names = null;

            try
            {
                names = Enum.GetNames(typeof(eEmbeddedServiceNames));
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return names;
        }

        /// <summary>
        /// Builds a new engine on each call. It returns null for an unknown or null name, or when
        /// Automic is disabled, because every exception is caught below.
        /// </summary>
        public static IEmbeddedServicesEngine GenerateEmbeddedServiceEngine(string a_Name)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();
            IEmbeddedServicesEngine engine = null;

            try
            {
                // With a string argument IsDefined compares member names case-sensitively.
                // "TeamViewerEmbedded" passes, but "teamviewerembedded" and a numeric string such
                // as "0" are rejected. A null name throws here and ends up in the catch block.
                if (!Enum.IsDefined(typeof(eEmbeddedServiceNames), a_Name))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("The Embedded Service {0} is not supported", a_Name));
                    engine = null;
                }
                else
                {
                    // Parse runs only after the name check has passed, so it receives a valid
                    // member name.
                    switch ((eEmbeddedServiceNames)Enum.Parse(typeof(eEmbeddedServiceNames), a_Name))
                    {
                        case eEmbeddedServiceNames.TeamViewerEmbedded:
                            engine = new TeamViewerEmbeddedServicesEngineV13();
                            break;
                        case eEmbeddedServiceNames.AutomicEmbedded:
                            // Reads the number with a default of 0 when the property is missing.
                            // Only exactly 1 enables Automic, so a value of 0, 2 or no entry at
                            // all takes the throw branch.
                            if (ConfigurationHelper.GetPropertiesValueAsNumber(CSingleton<AgentConfig>.CreateInstance(), "EmbeddedServicesHandler", "EnableAutomic", 0) != 1)
                            {
                                // Caught by the handler below, which logs the report and returns
                                // engine still null.
                                throw new Exception("The embedded service atomi is disable, enable feature flag \"EnableAutomic\"");
                            }
                            engine = new AutomicServicesManagerEngines();
                            break;
                        default:
                            Log4cplus.ERROR_LogMessage(string.Format("The Embedded Service {0} is not supported", a_Name));
                            engine = null;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return engine;
        }

        /// <summary>
        /// Maps an agent type name to a new agent object and uses the same name check and
        /// null-on-failure pattern as GenerateEmbeddedServiceEngine. For example, "AutomicDB_HANA"
        /// yields an AutomicGenericDataBaseEngines instance.
        /// </summary>
        public static AbstractAtomicAgent GenerateAutomicAgentEngine(string a_Name)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();
            AbstractAtomicAgent agent = null;

            try
            {
                if (!Enum.IsDefined(typeof(eAutomicAgentTypes), a_Name))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("The atomic agent type {0} is not supported", a_Name));
                    agent = null;
                }
                else
                {
                    switch ((eAutomicAgentTypes)Enum.Parse(typeof(eAutomicAgentTypes), a_Name))
                    {
                        case eAutomicAgentTypes.AutomicWindowsAgent:
                            agent = new AutomicWindowsEngines();
                            break;
                        // REST and SOAP share one engine class, so nothing in the returned object
                        // records which protocol was named.
                        case eAutomicAgentTypes.AutomicWebServiceRest:
                        case eAutomicAgentTypes.AutomicWebServiceSoap:
                            agent = new AutomicGenericWebServiceEngine();
                            break;
                        case eAutomicAgentTypes.AutomicDB_MSSQL:
                            agent = new AutomicMsSqlEngines();
                            break;
                        case eAutomicAgentTypes.AutomicDB_Oracle:
                            agent = new AutomicOracleEngines();
                            break;
                        // Six database kinds share the generic database engine, while MSSQL and
                        // Oracle each get a dedicated class above.
                        case eAutomicAgentTypes.AutomicDB_DB2:
                        case eAutomicAgentTypes.AutomicDB_MYSQL:
                        case eAutomicAgentTypes.AutomicDB_HANA:
                        case eAutomicAgentTypes.AutomicDB_POSTGRESQL:
                        case eAutomicAgentTypes.AutomicDB_EXASOL:
                        case eAutomicAgentTypes.AutomicDB_GENERICJDBC:
                            agent = new AutomicGenericDataBaseEngines();
                            break;
                        case eAutomicAgentTypes.ABotRunner:
                            agent = new AutomicABotRunnerEngines();
                            break;
                        default:
                            Log4cplus.ERROR_LogMessage(string.Format("The atomic agent type {0} is not supported", a_Name));
                            agent = null;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches exceptions thrown by the engine constructors, so a failing
                // constructor yields a logged error and a null agent.
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return agent;
        }

        #endregion
    }
}
