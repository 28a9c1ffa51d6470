/*
 * Stores a disable-agent value in the shared agent configuration and passes it on to listeners.
 * Init must succeed first: it finds the "DisableAgentHandler" entry in the configuration and sets
 * the installed flag only when that entry exists and is enabled. InvokeAction and IsInstalled both
 * read that flag. InvokeAction accepts only SAHW_DISABLE_AGENT: it writes the payload string into
 * the config, flushes it, then calls Notify with the same payload. Start and Stop only log, and
 * Dispose calls Stop.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.Win32;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.DisableAgent
{
    class DisableAgentHandler : Handler , IDisposable
    {

        /// <summary>
        /// Indicates whether the handler is installed.
        /// </summary>
        protected bool m_bIsInstall;



        /// <summary>
        /// This function will apply the config values.
        ///     in case of inner exception will Log Error   
        /// </summary>
        protected void ApplyDisableAgent(Object a_value)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                // A non-string payload makes this cast throw; the catch below logs it and the
                // config stays unchanged. A null payload passes the cast and is stored as null.
                String szValue = (string)a_value;
                
                oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent = szValue;
                // The assignment comes before FlushConfig so that the flush includes the new
                // DisableAgent value.
                oAgentConfig.FlushConfig();

                Log4cplus.INFO_LogMessage(String.Format("Apply disable agent value in the config :{0}", szValue));
            }
            catch (Exception ex)
            {
                // GetLastWin32Error returns the last error recorded by a platform call that set
                // it, so this number need not relate to the caught exception.
                Log4cplus.ERROR_LogMessage(String.Format("Exception happened in apply disable agent,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");

        }

        #region Handler fact funcitons

        public override eSAEnumerationsError  Init()
        {
            
                Log4cplus.DEBUG_LogMessage("Enter");

                //Init all local\Handled objects
                eSAEnumerationsError iRes = eSAEnumerationsError.SAHW_NO_ERR;
                AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();

                HandlerConfig oHandlerConfig = null;

                // Once Init has succeeded, any later call returns SAHW_ERR_ALREADY_INITIALIZED
                // without reading the configuration again.
                if (m_bIsInstall == true)
                {
                    // handler already install
                    iRes = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                }
                else
                {

                    oHandlerConfig = ConfigurationHelper.FindHandler("DisableAgentHandler", oAgentConfig);
                    // A missing entry and an entry with Enable equal to 0 both leave the flag
                    // false, so a later Init call repeats the lookup.
                    if (oHandlerConfig == null)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Missing Handler from config file :{0}", "DisableAgentHandler"));
                        iRes = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
                    }
                    else if (oHandlerConfig.Enable == 0)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Handler is not  enable :{0}", "DisableAgentHandler"));
                        iRes = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_ENABLED;
                    }
                    else
                    {
                        // This is the only place the installed flag becomes true, and nothing in
                        // this class resets it.
                        m_bIsInstall = true;
                    }
                }

                return iRes;
                
        }

        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override eSAEnumerationsError IsInstalled()
        {
                Log4cplus.DEBUG_LogMessage("Enter");

                eSAEnumerationsError iRes = eSAEnumerationsError.SAHW_NO_ERR;
                // The result depends only on whether Init has succeeded, not on Start having run.
                if (m_bIsInstall== false)
                {
                    iRes = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                }

                Log4cplus.DEBUG_LogMessage("Leave");

                return iRes;

        }

        public override bool Start()
        {

            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");

            return true;
        }

        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode,
                                                          object pData,
                                                          ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eSAEnumerationsError oRes = eSAEnumerationsError.SAHW_NO_ERR;

            // Before a successful Init, every opcode gets this warning and neither the config nor
            // listeners are touched.
            if (m_bIsInstall == false)
            {
                oRes = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(String.Format("Error The handler {0} not install", "DisableAgentHandler"));
            }
            else
            {
                if (iOpcode == eSAHWEventID.SAHW_DISABLE_AGENT)
                {
                    // ApplyDisableAgent catches its own exceptions, so Notify below runs even when
                    // the config write failed.
                    ApplyDisableAgent(pData);
                    Notify(eSAHWEventID.SAHW_DISABLE_AGENT,ref pData);
                }
                else
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Unknown Type of  iOpcode: {0} in  Credential Providers",
                                               Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                    // Every opcode other than SAHW_DISABLE_AGENT ends here, with no config change
                    // and no notification.
                    oRes = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oRes;
        }

        #endregion Handler fact funcitons

        #region IDisposable Members

        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // Stop only logs, so Dispose leaves the installed flag set and the configuration
            // unchanged.
            Stop();

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion
    }
}
