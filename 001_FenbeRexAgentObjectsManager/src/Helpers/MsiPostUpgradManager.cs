/*
 * Runs inside the temporary application domain created by PostMsiUpgradeUtilities and reads the
 * two paths that domain was given. It loads TelnoNex.dll from the upgrade folder, creates its
 * MainUpgradeEngine, and calls PostMisUpgrade with both paths and a reflected
 * ZipHelper.ExtractFile. Failures are logged, not rethrown, and the logger is closed at the end.
 */
using System;
using System.Reflection;
using System.IO;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Helpers
{
    class MsiPostUpgradManager
    {
        public static void InvokeUpgrad()
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();

            try
            {
                string szCurrentPath = AppDomain.CurrentDomain.GetData("CurrentPath").ToString();
                string szMsiUpgradePath = AppDomain.CurrentDomain.GetData("MsiUpgradePath").ToString();
                // The new domain has its own static state, so logging is initialised here before
                // the later log calls in this domain.
                Log4cplus.InitLogger(szCurrentPath);

                Assembly oAssembly = Assembly.LoadFrom(Path.Combine(szMsiUpgradePath, "TelnoNex.dll"));

                MethodInfo dynMethod = oAssembly.GetType("FenbeRex.TelnoNex.MainUpgradeEngine").GetMethod("PostMisUpgrade");

                object oObjProc = oAssembly.CreateInstance("FenbeRex.TelnoNex.MainUpgradeEngine");

                // The extractor is handed to the engine as a MethodInfo, found in the currently
                // executing assembly.
                MethodInfo pfunExtractFile = Assembly.GetExecutingAssembly().GetType("FenbeRex.AgentObjectsManager.FenbeRexHandlers.ZipHelper").GetMethod("ExtractFile");
                dynMethod.Invoke(oObjProc, new object[] { szCurrentPath, szMsiUpgradePath, pfunExtractFile });
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }
            finally
            {
                Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
                // Closing in finally releases the logger even when loading or invoking fails,
                // before the creating code unloads the domain.
                Log4cplus.Close();
            }
        }
    }
}
