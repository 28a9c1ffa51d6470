/*
 * Carries a communication settings change through three steps that share the protected fields.
 * InitSettings unpacks a positional argument array into server and RDS network parameters,
 * account, serial, RDS name and polling time. VerifySettings rejects the change when the address
 * check fails or finds a shared IP address, when account or serial is empty, when the connection
 * test fails, or when the RDS name or polling value is inconsistent. ApplySettings writes the
 * values into the agent configuration and notifies the calling handler. InitSettings has to run
 * first, and IsAddressesIdentical, called from VerifySettings, can empty the RDS URL and RDS name
 * before ApplySettings copies them.
 */
using System;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration.AgentSettingTasks
{
    internal class CommunicationSettingsTask : BaseSettingTask
    {
        //********************************************************************
        public const int COMMUNICATION_SETTINGS_VALUE_COUNT = 14;
        /// <summary>
        /// Positions of each value in the Args array read by InitSettings; the count of 14 matches
        /// indices 0 to 13.
        /// </summary>
        public const int SERVER_URL_VALUE_INDEX = 0;
        public const int SERVER_USE_PROXY_VALUE_INDEX = 1;
        public const int SERVER_USE_SYSTEM_PROXY_VALUE_INDEX = 2;
        public const int SERVER_ACCOUNT_VALUE_INDEX = 3;
        public const int SERVER_SERIAL_VALUE_INDEX = 4;
        public const int SERVER_POLLING_TIME_VALUE_INDEX = 5;
        public const int SERVER_RDS_NAME = 6;
        public const int RDS_URL_VALUE_INDEX = 7;
        public const int RDS_USE_PROXY_VALUE_INDEX = 8;
        public const int RDS_USE_SYSTEM_PROXY_VALUE_INDEX = 9;
        /// <summary>
        /// The four proxy positions are passed to InitNetworkParameters for both the server and the
        /// RDS parameters, so both read the same proxy address, port, user name and password.
        /// </summary>
        public const int PROXY_ADDRESS_VALUE_INDEX = 10;
        public const int PROXY_PORT_VALUE_INDEX = 11;
        public const int PROXY_USER_NAME_VALUE_INDEX = 12;
        public const int PROXY_PASSWORD_VALUE_INDEX = 13;

        //********************************************************************        
        protected const int MAX_RETRY_TIMES = 3;
        //********************************************************************
        protected NetworkParameters m_pServerNetworkParameters = null;
        /// <summary>
        /// Built by InitNetworkParameters; VerifySettings may empty its URL through
        /// IsAddressesIdentical when the server host changes, and ApplySettings stores this same
        /// instance in the configuration.
        /// </summary>
        protected NetworkParameters m_pRdsNetworkParameters = null;
        /// <summary>
        /// May be empty: it is read as given in InitSettings and set to String.Empty by
        /// IsAddressesIdentical when the server host changes.
        /// </summary>
        protected string m_szRdsName = null;
        protected string m_szAccount = null;
        protected string m_szSerial = null;
        /// <summary>
        /// Holds the polling value after InitSettings multiplies it by 1000; this scaled value is
        /// what IsNeedApplySettings compares and ApplySettings stores.
        /// </summary>
        protected int m_iPollingTime = 0;
        //********************************************************************

        //********************************************************************
        public override bool InitSettings(object[] Args)
        {
            // Reads the server and RDS network parameters first, then account, serial, RDS name
            // and polling time, stopping at the first value that cannot be read. Each goto finish
            // leaves the try block, so the finally block still runs and records the
            // COMMUNICATION_INIT code with the message built just before the jump. Fields read
            // before the failure keep their new values.
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetVal = true;
            string szError = String.Empty;
            string szString = String.Empty;
            string szValue = String.Empty;

            try 
            {
                //Get settings
                //Server network parameters
                bRetVal = InitNetworkParameters(SERVER_URL_VALUE_INDEX, SERVER_USE_PROXY_VALUE_INDEX, SERVER_USE_SYSTEM_PROXY_VALUE_INDEX, PROXY_ADDRESS_VALUE_INDEX, PROXY_PORT_VALUE_INDEX, PROXY_USER_NAME_VALUE_INDEX, PROXY_PASSWORD_VALUE_INDEX, Args, ref m_pServerNetworkParameters);
                if (!bRetVal)
                {
                    szError = String.Format("Error: Failed to initialize server network parameters");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }
                bRetVal = InitNetworkParameters(RDS_URL_VALUE_INDEX, RDS_USE_PROXY_VALUE_INDEX, RDS_USE_SYSTEM_PROXY_VALUE_INDEX, PROXY_ADDRESS_VALUE_INDEX, PROXY_PORT_VALUE_INDEX, PROXY_USER_NAME_VALUE_INDEX, PROXY_PASSWORD_VALUE_INDEX, Args, ref m_pRdsNetworkParameters);
                if (!bRetVal)
                {
                    szError = String.Format("Error: Failed to initialize RDS network parameters");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }
                //Get account
                bRetVal = ReadValueFromInputArg<string>(Args, SERVER_ACCOUNT_VALUE_INDEX, ref m_szAccount);
                if (!bRetVal)
                {
                    szError = String.Format("Error: Failed to read the value of Communication Account field");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }
                //Get Serial
                bRetVal = ReadValueFromInputArg<string>(Args, SERVER_SERIAL_VALUE_INDEX, ref m_szSerial);
                if (!bRetVal)
                {
                    szError = String.Format("Error: Failed to read the value of Communication Serial field");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }
                //Get RDS Name, it can be an empty string if we set back a server address from RDS to FenbeRex server
                bRetVal = ReadValueFromInputArg<string>(Args, SERVER_RDS_NAME, ref m_szRdsName);
                if (!bRetVal)
                {
                    szError = String.Format("Error: Failed to read the value of Communication RDS name field");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }
                //Get polling time
                bRetVal = ReadValueFromInputArg<int>(Args, SERVER_POLLING_TIME_VALUE_INDEX, ref m_iPollingTime);
                if (!bRetVal)
                {
                    szError = String.Format("Error: Failed to read the value of Communication polling field");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }
                // Scales the raw value, e.g. 30 read from Args becomes 30000. A zero or negative
                // input stays non-positive and is rejected later by VerifySettings; in an
                // unchecked context, inputs above 2147483 wrap around.
                m_iPollingTime = m_iPollingTime * 1000;                                                                
            }
            catch (Exception Ex)
            {
                // Marshal.GetLastWin32Error reports whatever Win32 error code this thread last
                // recorded from a platform call, which need not relate to this exception.
                szError = String.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message);
                Log4cplus.ERROR_LogMessage(szError);
                bRetVal = false;
            }
            finally
            {
                if (!bRetVal)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_COMMUNICATION_INIT;
                    m_szErrorDescription = szError;                    
                }
            }

        finish:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        //********************************************************************
        public override bool VerifySettings()
        {
            // Needs InitSettings to have filled m_pServerNetworkParameters and
            // m_pRdsNetworkParameters, since their URLs are read here. Checks run in a fixed order
            // and the first failure wins: address check, account and serial present, connection
            // test with MAX_RETRY_TIMES (3), RDS name present when an RDS URL remains, and a
            // positive polling time. On failure the finally block records the VERIFY code with
            // pError's description.
            Log4cplus.DEBUG_LogMessage("Enter");

            Error pError = null;
            AgentConfig pAgentConfig = null;
            bool bIsAddressesIdentical = false;

            try
            {
                pError = new Error();
                // The current server URL used for the comparison is taken from the AgentConfig
                // singleton.
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

                // A failure inside IsAddressesIdentical sets its own ADDRESSES_IDENTICAL error
                // code, but this method's finally block then overwrites it with the VERIFY code.
                if (!IsAddressesIdentical(pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters.URL, m_pServerNetworkParameters.URL, ref bIsAddressesIdentical))
                {
                    pError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, "Failed to check is addresses are identical");
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                }
                else if (bIsAddressesIdentical)
                {
                    pError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, "The new server addresses  are the same as the current addresses");
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());                
                }
                else if (String.IsNullOrEmpty(m_szAccount) || String.IsNullOrEmpty(m_szSerial))
                {
                    pError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, "Failed The server account parameter has not been provided");
                    Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                }
                else
                {
                    // Replaces pError with the connection test result, so a successful test leaves
                    // a success value that the two following checks may still turn into a failure.
                    pError = TestConnectHelper.TestConnectToNewServer(m_pServerNetworkParameters, m_pRdsNetworkParameters, m_szAccount, m_szSerial, MAX_RETRY_TIMES);
                    if (!pError.Success)
                    {
                        Log4cplus.ERROR_LogMessage("The new server account parameters are invalid");
                    }
                    else if (!String.IsNullOrEmpty(m_pRdsNetworkParameters.URL) && String.IsNullOrEmpty(m_szRdsName))
                    {
                        // The RDS URL tested here may already have been emptied by
                        // IsAddressesIdentical earlier in this method.
                        pError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, "RDS parameters was provided but RDS name has not been provided");
                        Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());                        
                    }
                    else if (m_iPollingTime <= 0)
                    {
                        // m_iPollingTime is already scaled, so the message shows the multiplied
                        // value, e.g. an input of -5 reports -5000.
                        pError.SetError((int)Error.ErrorCodes.SA_ERROR_FAILURE, String.Format("The polling time has  the invalid value of {0}", m_iPollingTime));
                        Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
                    }
                }                          
            }
            catch (Exception Ex)
            {
                // Any exception thrown by the checks is stored in pError and logged, and the
                // finally block then records the VERIFY code if pError reports failure.
                pError.SetError(Ex);
                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            finally
            {
                if (!pError.Success)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_COMMUNICATION_VERIFY;
                    m_szErrorDescription = pError.FenbeRexErrorDescription;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return pError.Success;
        }

        //********************************************************************
        public override bool ApplySettings(FenbeRex.ZendaNex.AgentConfiguration.AgentConfig a_pAgentConfig, IHandler a_pCallingHandler)
        {
            // Writes the new values only when IsNeedApplySettings reports a difference from
            // a_pAgentConfig. After updating the HTTP configuration it first notifies the calling
            // handler to resend the communication parameters, then enables three status codes, one
            // notification each.
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetVal = true;
            string szError = String.Empty;
            string szString = String.Empty;
            string szValue = String.Empty;
            // Must start false because IsNeedApplySettings only ever sets it to true.
            bool bIsNeedApplySettings = false;
            // Passed by ref to each Notify; it is null for the first notification and reassigned
            // before each later one, so anything a handler writes back is not reused.
            object pValue = null;

            try
            {
                if (!IsNeedApplySettings(a_pAgentConfig, ref bIsNeedApplySettings))
                {
                    szError = String.Format("Error: Failed to verify that communication settings have changed");
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }
                else if (!bIsNeedApplySettings)
                {
                    // Leaves with bRetVal still true, so an unchanged configuration counts as
                    // success: nothing is written, no handler is notified and no error is
                    // recorded.
                    Log4cplus.INFO_LogMessage(String.Format("Info: No data has changed not need to apply settings"));
                    goto finish;
                }
                //Apply new Account
                a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account = m_szAccount;
                //Apply new serial 
                a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Serial = m_szSerial;
                //Apply new rds name
                a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName = m_szRdsName;
                //Apply new server address
                a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters = m_pServerNetworkParameters;
                //Apply new RDS address
                a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters = m_pRdsNetworkParameters;
                //Apply new polling time
                a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.PollingTime = m_iPollingTime;
                //Since we need to send agent settings we need to update the FirstTime flag
                a_pAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.FirstTime = "Y";
                //Tell the communication handler to restart (so it will reload the configuration)
                a_pCallingHandler.Notify(eSAHWEventID.eHWResendAgentCommParam, ref pValue);
                //Sent SAF 
                pValue = ePeriodicSendStatusNames.SEND_STATUS_REQUEST_INVENTORY;
                a_pCallingHandler.Notify(eSAHWEventID.SAHW_ENABLE_STATUS_CODE, ref pValue);

                pValue = ePeriodicSendStatusNames.SEND_STATUS_REQUEST_REPORT_SESSIONS;
                a_pCallingHandler.Notify(eSAHWEventID.SAHW_ENABLE_STATUS_CODE, ref pValue);
                //Send SR to notify the server that the agent has changed account and serial 
                pValue = ePeriodicSendStatusNames.SEND_STATUS_REPORT_SETTINGS_ID;
                a_pCallingHandler.Notify(eSAHWEventID.SAHW_ENABLE_STATUS_CODE, ref pValue);

                Log4cplus.INFO_LogMessage(String.Format("Info: The new communication setting as been apply"));
               
            }
            catch (Exception Ex)
            {
                szError = String.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message);
                Log4cplus.ERROR_LogMessage(szError);
                bRetVal = false;
            }
            finally
            {
                if (!bRetVal)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_COMMUNICATION_APPLY;
                    m_szErrorDescription = szError;
                }
            }

        finish:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        //********************************************************************
        protected bool InitNetworkParameters(int a_iURLIndex, int a_iUseProxyIndex, int a_iUseSystemProxyIndex, int a_iProxyAddressIndex, int a_iProxyPortIndex, int a_iProxyUserNameIndex, int a_iProxyPasswordIndex, object[] a_Args, ref NetworkParameters a_pNetworkParameters)
        {
            // Starts by replacing a_pNetworkParameters with a fresh NetworkParameters, so on
            // failure the caller's field holds a partly filled object. It reads the URL, then the
            // system-proxy flag, then the use-proxy flag. It sets no last-error code itself; the
            // caller records its own.
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetVal = true;
            string szError = String.Empty;
            string szString = String.Empty;
            string szValue = String.Empty;
            bool bUseProxy = false;
            bool bUseSystemSetting = false;
            string szStringValue = String.Empty;
            int iIntValue = 0;

            try
            {
                //Get arg net parameters
                a_pNetworkParameters = new NetworkParameters();
                //Get URL
                bRetVal = ReadValueFromInputArg<string>(a_Args, a_iURLIndex, ref szStringValue);
                if (!bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read  URL value"));
                    bRetVal = false;
                    goto finish;
                }
                else
                {
                    a_pNetworkParameters.URL = szStringValue;
                }
                //Get use system proxy
                bRetVal = ReadValueFromInputArg<bool>(a_Args, a_iUseSystemProxyIndex, ref bUseSystemSetting);
                if (!bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read use system proxy value"));
                    bRetVal = false;
                    goto finish;
                }
                else
                {
                    // UseSystemProxySetting is an integer flag: true maps to 1 and false to 0. It
                    // is stored whether or not a proxy is used.
                    if (bUseSystemSetting)
                    {
                        a_pNetworkParameters.UseSystemProxySetting = 1;
                    }
                    else
                    {
                        a_pNetworkParameters.UseSystemProxySetting = 0;
                    }
                }
                //Get use proxy
                bRetVal = ReadValueFromInputArg<bool>(a_Args, a_iUseProxyIndex, ref bUseProxy);
                if (!bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read use proxy value"));
                    bRetVal = false;
                    goto finish;
                }    
                //If we are not using proxy just return
                if (!bUseProxy)
                {
                    // Exits with bRetVal still true from the successful read, so the proxy
                    // address, port, user name and password stay at their defaults and a
                    // configuration without a proxy counts as success.
                    goto finish;
                }
                //Get proxy address
                bRetVal = ReadValueFromInputArg<string>(a_Args, a_iProxyAddressIndex, ref szStringValue);
                if (!bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read proxy address value"));
                    bRetVal = false;
                    goto finish;
                }
                else
                {
                    a_pNetworkParameters.ProxyAddress = szStringValue;
                }
                //Get proxy port
                bRetVal = ReadValueFromInputArg<int>(a_Args, a_iProxyPortIndex, ref iIntValue);
                if (!bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read proxy port value"));
                    bRetVal = false;
                    goto finish;
                }
                else
                {
                    a_pNetworkParameters.ProxyPort = iIntValue;
                }
                //Get proxy user name
                bRetVal = ReadValueFromInputArg<string>(a_Args, a_iProxyUserNameIndex, ref szStringValue);
                if (!bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read proxy user name value"));
                    bRetVal = false;
                    goto finish;
                }
                else
                {
                    a_pNetworkParameters.ProxyUserName = szStringValue;
                }
                //Get proxy password
                bRetVal = ReadValueFromInputArg<string>(a_Args, a_iProxyPasswordIndex, ref szStringValue);
                if (!bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to read proxy user password value"));
                    bRetVal = false;
                    goto finish;
                }
                else
                {
                    a_pNetworkParameters.ProxyPassword = szStringValue;
                }                
                
            }
            catch (Exception Ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message));
                bRetVal = false;
            }

        finish:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        //********************************************************************
        protected bool IsNeedApplySettings(AgentConfig a_pAgentConfig, ref bool a_bNeedApplySettings)
        {
            // Compares account, serial, RDS name and the scaled polling time against
            // a_pAgentConfig in that order and stops at the first difference. Only when all four
            // match does it compare hashes of the current and new server NetworkParameters. String
            // comparison is by value, and a null field counts as different from an empty one. It
            // returns false only when an exception is thrown.
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetVal = true;
            string szError = String.Empty;
            string szString = String.Empty;
            string szValue = String.Empty;
            string szCurrentServerNetworkParametersHash = null;
            string szTargetServerNetworkParametersHash = null;
                        
            try
            {
                //Check account
                if (m_szAccount != a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account)
                {
                    string.Format("Info: The account is different need to apply settings");
                    a_bNeedApplySettings = true;
                }
                //Check serial
                else if (m_szSerial != a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Serial)
                {
                    string.Format("Info: The serial is different need to apply settings");
                    a_bNeedApplySettings = true;
                }
                //Check rds name
                else if (m_szRdsName != a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsName)
                {
                    string.Format("Info: The RDS Name is different need to apply settings");
                    a_bNeedApplySettings = true;
                }
                //Check polling time
                else if (m_iPollingTime != a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.PollingTime)
                {
                    string.Format("Info: The polling time is different need to apply settings");
                    a_bNeedApplySettings = true;
                }
                else
                {
                    AgentHashPersistent pAgentHashPersistent = CSingleton<AgentHashPersistent>.CreateInstance();

                    // Equal hashes from AgentHashPersistent are treated as no change in the server
                    // network parameters, leaving the flag untouched.
                    szCurrentServerNetworkParametersHash = pAgentHashPersistent.GetHashFromObject(a_pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters);
                    szTargetServerNetworkParametersHash  = pAgentHashPersistent.GetHashFromObject(m_pServerNetworkParameters);

                    if (szCurrentServerNetworkParametersHash != szTargetServerNetworkParametersHash)
                    {
                        string.Format("Info: The server network parameters is different need to apply settings");
                        a_bNeedApplySettings = true;
                    }
                }  
              
            }
            catch (Exception Ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message));
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        //********************************************************************
        protected bool IsAddressesIdentical(string a_szCurrentAddress, string a_szTargetAddress, ref bool a_bIsIsAddressesIdentical)
        {
            // Reports through a_bIsIsAddressesIdentical whether the two server URLs resolve to at
            // least one common IP address; the return value only says whether the check ran
            // without error. Both strings must parse as absolute URIs, otherwise the Uri
            // constructor throws and the method fails with the ADDRESSES_IDENTICAL error code.
            Log4cplus.DEBUG_LogMessage("Enter");

            bool bRetVal = true;
            string szError = String.Empty;
            string szString = String.Empty;
            string szValue = String.Empty;
            Uri pUri = null;
            Uri pUri2 = null;
            IPAddress[] pIpAddress = null;
            IPAddress[] pIpAddress2 = null;

            try
            {
                // Reset first so every early exit, including an exception, leaves the flag false.
                a_bIsIsAddressesIdentical = false;

                pUri = new Uri(a_szCurrentAddress);
                pUri2 = new Uri(a_szTargetAddress);

                if (pUri.Host.ToLower() == pUri2.Host.ToLower())
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: The current address and the target address are the same, Meaning that the server address is not going to be change"));
                    bRetVal = true;
                    goto finish;
                }

                Log4cplus.Persistent_LogMessage("Info: The current address and the target address are not the same, Therefore the agent is going to reset the RDS values");
               
                //Reset rds parameters
                if (m_pRdsNetworkParameters != null)
                { 
                    // The RDS reset happens before any DNS lookup, so even when resolution fails
                    // below, the RDS URL and m_szRdsName stay emptied for the rest of
                    // VerifySettings and for ApplySettings.
                    m_pRdsNetworkParameters.URL = String.Empty;
                }
                
                m_szRdsName = String.Empty;                

                // Dns.GetHostAddresses throws a SocketException when a host cannot be resolved,
                // which lands in the catch block; a host given as an IP literal resolves to that
                // address.
                pIpAddress = System.Net.Dns.GetHostAddresses(pUri.Host);
                if (pIpAddress == null || pIpAddress.Length == 0)
                {
                    szError = String.Format("Error: Failed to get IP address of the host {0}", pUri.Host);
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }
                pIpAddress2 = System.Net.Dns.GetHostAddresses(pUri2.Host);
                if (pIpAddress2 == null || pIpAddress2.Length == 0)
                {
                    szError = String.Format("Error: Failed to get IP address of the host {0}", pUri2.Host);
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                    goto finish;
                }

                //We are going to check all the ip address and not only the first
                foreach (IPAddress pOneIpAddress in pIpAddress)
                {
                    // Every pair of addresses is compared by string form; e.g. if the current host
                    // resolves to {A1, A2} and the target to {A3, A2}, the pair (A2, A2) sets the
                    // flag and both loops stop.
                    foreach (IPAddress pOneIpAddress2 in pIpAddress2)
                    {
                        if (pOneIpAddress.ToString() == pOneIpAddress2.ToString())
                        {
                            szError = String.Format("Error: The two host {0}, {1}, have the same IP Address: {2}", pUri.Host, pUri2.Host, pOneIpAddress.ToString());
                            Log4cplus.ERROR_LogMessage(szError);
                            a_bIsIsAddressesIdentical = true;
                            break;
                        }
                    }
                    //The inner loop was breaked with result so break once again
                    if (a_bIsIsAddressesIdentical)
                    {
                        break;
                    }

                }
                              
            }
            catch (Exception Ex)
            {
                szError = String.Format("Exception occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), Ex.Message);
                Log4cplus.ERROR_LogMessage(szError);
                bRetVal = false;
            }
            finally
            {
                if (!bRetVal)
                {
                    m_LastError = eSAEnumerationsError.SAHW_ERR_DYMANIC_CONFIGURATION_COMMUNICATION_ADDRESSES_IDENTICAL;
                    m_szErrorDescription = szError;
                }
            }

        finish:
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

    }
}
