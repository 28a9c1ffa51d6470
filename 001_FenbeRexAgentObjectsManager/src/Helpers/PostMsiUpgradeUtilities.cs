/*
 * Runs the post-MSI upgrade only when a folder named msiupgrade beside the executing assembly
 * holds a copy of AgentConfigurationFile.xml. The work is done in a throwaway application domain
 * whose data slots carry the two paths to MsiPostUpgradManager.InvokeUpgrad, and that domain is
 * unloaded afterwards. The configuration copy is deleted whether or not the upgrade succeeded, so
 * a later call finds nothing to do.
 */
using System;
using System.Reflection;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.IO;

namespace FenbeRex.AgentObjectsManager.Helpers
{
    public class PostMsiUpgradeUtilities
    {
        public static void InvokePostUpgrad()
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();

            string szCurrentPath  = null;
            string szMsiUpgradePath = null;
            string pAgentConf = null;
            try
            {
                szCurrentPath = Assembly.GetExecutingAssembly().Location;
                szCurrentPath = Path.GetDirectoryName(szCurrentPath);
                szMsiUpgradePath = Path.Combine(szCurrentPath, "msiupgrade");
                if (!Directory.Exists(szMsiUpgradePath))
                {
                    Log4cplus.INFO_LogMessage(String.Format("The folder {0} not exists, no upgrad needed", szMsiUpgradePath));
                }
                else
                {
                    // Path.GetFileName keeps only AgentConfigurationFile.xml, so the file is
                    // looked for directly inside msiupgrade, not in a Configuration subfolder.
                    pAgentConf = Path.Combine(szMsiUpgradePath, Path.GetFileName(@"Configuration\AgentConfigurationFile.xml"));
                    if (!File.Exists(pAgentConf))
                    {
                        Log4cplus.INFO_LogMessage(String.Format("The previous agent config file {0} not exists, no upgrad needed", szMsiUpgradePath));
                    }
                    else
                    {
                        error = RunAppDomainForUpgrad(szCurrentPath, szMsiUpgradePath);
                        if (!error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to run post upgrade");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                // If the folder is missing, pAgentConf is still null and File.Exists returns
                // false, so nothing is deleted.
                if (File.Exists(pAgentConf))
                {
                    File.Delete(pAgentConf);
                }
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
        }


        protected static FenbeRex.ZendaNex.Error.Error RunAppDomainForUpgrad(string a_CurrentPath, string a_MsiUpgradePath)
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();
            AppDomain oTempAppDomain = null;

            try
            {
                // The new domain uses the install folder as its application base with an empty
                // relative search path, and the final true turns on shadow copying.
                oTempAppDomain = AppDomain.CreateDomain("Msi post upgrade app domain", new System.Security.Policy.Evidence(), a_CurrentPath,  "", true);
                oTempAppDomain.SetData("CurrentPath", a_CurrentPath);
                oTempAppDomain.SetData("MsiUpgradePath", a_MsiUpgradePath);
                // DoCallBack runs the static InvokeUpgrad inside the new domain. InvokeUpgrad
                // catches its own exceptions, so an error returned here comes from creating or
                // entering the domain, not from the upgrade itself.
                oTempAppDomain.DoCallBack(new CrossAppDomainDelegate(MsiPostUpgradManager.InvokeUpgrad));
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                if (oTempAppDomain != null)
                {
                    // Unloading in finally releases the domain and the assemblies loaded into it,
                    // even after a failure.
                    AppDomain.Unload(oTempAppDomain);
                }
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return error;
        }


    }
}
