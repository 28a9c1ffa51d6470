/*
 * Decides whether a dotted numeric version should be upgraded to a new one. It compares the
 * numeric parts from left to right and stops at the first part that differs. The decision goes out
 * through a ref flag, while the returned Error reports only unparsable input or an exception.
 */
using System;
using System.ServiceProcess;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;


namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers
{
    class VersionsHelper
    {
        /// <summary>
        /// The flag starts as false and stays false on every error path. A null version string
        /// throws at Split; the catch records this and the flag stays false.
        /// </summary>
        public static Error IfNeedToUpgrade(string a_szCurrentVersion, string l_szNewVersion, int a_iMaxVersionLength, ref bool a_bIsNeedToUpgrade)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            string[] l_szCurrentVersionArr = null;
            string[] l_szNewVersionArr = null;
            string l_szCharOfVersion = null;
            a_bIsNeedToUpgrade = false;
            int l_iNewcharOfVersionVal = 0;
            int l_iCurcharOfVersionVal = 0;
            int l_iMaxVersionLength = a_iMaxVersionLength;

            try
            {
                l_szCurrentVersionArr = a_szCurrentVersion.Split('.');
                l_szNewVersionArr = l_szNewVersion.Split('.');
                if (l_szNewVersionArr.Length < l_iMaxVersionLength)
                {
                    l_iMaxVersionLength = l_szNewVersionArr.Length;
                }
                for (int j = 0; j < l_iMaxVersionLength; j++)
                {
                    l_szCharOfVersion = l_szNewVersionArr[j];
                    // When the new version has more parts than the current one, the extra part
                    // alone means an upgrade: "1.2" to "1.2.1" gives true. This happens before the
                    // new part is parsed, so "1.2" to "1.2.x" also gives true. A longer current
                    // version that matches all compared parts gives false, as in "1.2.3" to "1.2".
                    if (j >= l_szCurrentVersionArr.Length)
                    {
                        a_bIsNeedToUpgrade = true;
                        break;
                    }

                    if (!int.TryParse(l_szCurrentVersionArr[j], out l_iCurcharOfVersionVal))
                    {
                        l_Error.SetError(0, string.Format("Current agent version is invalid {0}", a_szCurrentVersion));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                        a_bIsNeedToUpgrade = false;
                        break;
                    }
                    if (!int.TryParse(l_szCharOfVersion, out l_iNewcharOfVersionVal))
                    {
                        l_Error.SetError(0, string.Format("New agent version is invalid {0}", l_szNewVersion));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                        a_bIsNeedToUpgrade = false;
                        break;
                    }

                    // Worked example: current "1.2.9" and new "1.3.0". Position 0 is equal, and at
                    // position 1, 3 > 2 gives an upgrade. Later parts are not looked at.
                    if (l_iNewcharOfVersionVal > l_iCurcharOfVersionVal)
                    {
                        Log4cplus.Persistent_LogMessage(string.Format("The agent agent need to upgrade form {0} to {1}", a_szCurrentVersion, l_szNewVersion));
                        a_bIsNeedToUpgrade = true;
                        break;
                    }
                    else if (l_iNewcharOfVersionVal != l_iCurcharOfVersionVal)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("The agent agent not  need to upgrade form {0} to {1}", a_szCurrentVersion, l_szNewVersion));
                        a_bIsNeedToUpgrade = false;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                l_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

    }

}
