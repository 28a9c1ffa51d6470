using System;
using System.Collections.Generic;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager
{
    /// <summary>
    /// Base of the devices: owns the device's handlers, passes requests down to them and their
    /// events up to the global listener.
    /// </summary>
    public abstract class DeviceBase : IDevice, IObserver
    {
        /// <summary>
        /// The device's handlers by handler name (AgentHandlerName), in any case.
        /// </summary>
        protected Dictionary<string, IHandler> m_HandlerListInstalled = new Dictionary<string, IHandler>(StringComparer.OrdinalIgnoreCase);
        protected IGlobalListener m_pGlobalListener;
        protected AgentDeviceDefinitions m_eDeviceStatus = AgentDeviceDefinitions.DEVICE_STATUS_NOT_INSTALLED;

        public AgentDeviceDefinitions DeviceStatus
        {
            get { return m_eDeviceStatus; }
        }

        /// <summary>
        /// Creates and inits the device's handlers (those its config section names, else those of
        /// DeviceManager's table) that the configuration enables, and registers the device as their
        /// observer. A handler whose Init fails stays in the list: the devices retry its Init when
        /// a request comes.
        /// </summary>
        public virtual eSAEnumerationsError Init(DeviceConfig a_DeviceConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            m_HandlerListInstalled = new Dictionary<string, IHandler>(StringComparer.OrdinalIgnoreCase);

            IEnumerable<string> szHandlerNames = a_DeviceConfig.HandlerNames != null && a_DeviceConfig.HandlerNames.Count > 0 ? a_DeviceConfig.HandlerNames : (IEnumerable<string>)DeviceManager.GetHandlerNames(a_DeviceConfig.Name);
            foreach (string szHandlerName in szHandlerNames)
            {
                try
                {
                    HandlerConfig pHandlerConfig = ConfigurationHelper.FindHandler(szHandlerName, pAgentConfig);
                    if (pHandlerConfig == null || pHandlerConfig.Enable == 0)
                    {
                        Log4cplus.DEBUG_LogMessage(string.Format("Handler {0} of device {1} is not enabled in the config", szHandlerName, a_DeviceConfig.Name));
                        continue;
                    }

                    IHandler pHandler = DeviceManager.CreateHandler(szHandlerName);
                    if (pHandler == null)
                    {
                        continue;
                    }

                    eSAEnumerationsError eErr = pHandler.Init();
                    if (eErr != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Failed to init handler {0}: {1}", szHandlerName, eErr));
                    }
                    pHandler.Register(this, eSAHWEventID.SAHW_HW_CHANGE);
                    m_HandlerListInstalled.Add(szHandlerName, pHandler);
                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception: handler {0} of device {1}, System Description {2}", szHandlerName, a_DeviceConfig.Name, ex.Message));
                }
            }

            m_eDeviceStatus = AgentDeviceDefinitions.DEVICE_STATUS_INSTALLED;
            Log4cplus.DEBUG_LogMessage("Leave");
            return eSAEnumerationsError.SAHW_NO_ERR;
        }

        /// <summary>
        /// Starts the handlers whose Init succeeded; false when one of them fails to start.
        /// </summary>
        public virtual bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;

            foreach (KeyValuePair<string, IHandler> oHandler in m_HandlerListInstalled)
            {
                try
                {
                    if (oHandler.Value.IsInstalled() != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Handler {0} is not installed, not started", oHandler.Key));
                    }
                    else if (!oHandler.Value.Start())
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to start handler {0}", oHandler.Key));
                        bRetVal = false;
                    }
                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception: start of handler {0}, System Description {1}", oHandler.Key, ex.Message));
                    bRetVal = false;
                }
            }

            m_eDeviceStatus = AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE;
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        public virtual void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            foreach (KeyValuePair<string, IHandler> oHandler in m_HandlerListInstalled)
            {
                try
                {
                    oHandler.Value.Stop();
                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception: stop of handler {0}, System Description {1}", oHandler.Key, ex.Message));
                }
            }

            m_eDeviceStatus = AgentDeviceDefinitions.DEVICE_STATUS_NOT_ACTIVE;
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public virtual bool RegisterDeviceListener(IGlobalListener GlobalListener)
        {
            m_pGlobalListener = GlobalListener;
            return true;
        }

        public virtual bool UnRegisterDeviceListener(IGlobalListener GlobalListener)
        {
            if (m_pGlobalListener == GlobalListener)
            {
                m_pGlobalListener = null;
            }
            return true;
        }

        public virtual eSAEnumerationsError IsInstalled()
        {
            if (m_eDeviceStatus == AgentDeviceDefinitions.DEVICE_STATUS_NOT_INSTALLED)
            {
                return eSAEnumerationsError.SAHW_WARNING_DEVICE_NOT_INSTALL;
            }
            return eSAEnumerationsError.SAHW_NO_ERR;
        }

        /// <summary>
        /// Passes the request to each of the device's handlers, initing a handler that is not
        /// installed first. The handlers' result data is not returned.
        /// </summary>
        public virtual void StatusChanged(AgentDeviceDefinitions iStatus, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            foreach (KeyValuePair<string, IHandler> oHandler in m_HandlerListInstalled)
            {
                eSAEnumerationsError eErr = oHandler.Value.IsInstalled();
                if (eErr != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    eErr = oHandler.Value.Init();
                }

                if (eErr != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error In Init {0} Error: {1}", oHandler.Key, eErr));
                    continue;
                }

                object pResultData = null;
                eErr = oHandler.Value.InvokeAction(iOpcode, pData, ref pResultData);
                if (eErr != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error In InvokeAction of {0} Error: {1}", oHandler.Key, eErr));
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// An event of one of the device's handlers: passed on to the global listener, which may
        /// replace pData.
        /// </summary>
        public void Notify(long DeviceId, eSAHWEventID iOpcode, ref object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            IGlobalListener pGlobalListener = m_pGlobalListener;
            if (pGlobalListener == null)
            {
                Log4cplus.WARN_LogMessage(string.Format("No listener is registered, event {0} is dropped", iOpcode));
            }
            else
            {
                object[] Args = new object[] { DeviceId, iOpcode, pData };
                pGlobalListener.Invoke(Args);
                pData = Args[2];
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
