/*
 * Static helpers that act on agent devices kept by the shared DeviceManager and on their entries
 * in the shared AgentConfig. Device operations look a device up by name and then act on it. They
 * forward an action event as an active-status change, re-initialize a device by stop, init with
 * its config entry and start, create it from config, or only check that it exists. Config
 * operations read or change a device's enable value through ConfigurationHelper, and activity-log
 * messages go to a handler's Notify. Each method logs on entry and exit, catches its own
 * exceptions and reports failure through its return value.
 */
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using System.Management;

using FenbeRex.AgentObjectsManager;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.MachineID;
using Newtonsoft.Json;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers
{
    /// <summary>
    /// Holds no state; every member is static and gets the singletons it needs on each call.
    /// </summary>
    class AgentActionsHelper
    {
        /// <summary>
        /// Routes an action to a named device by calling its StatusChanged with the active status
        /// and the given event ID. The action data is passed by ref, so whatever the device puts
        /// there reaches the caller. A lookup error keeps its own code in the returned Error.
        /// </summary>
        public static Error InvokeActionOnDevice(string a_szDeviceName, eSAHWEventID a_eActionEventID, ref object a_pActionData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            DeviceInfoClass pDeviceInfo = null;
            Error err = new Error();
            eSAEnumerationsError sErr = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                sErr = CSingleton<DeviceManager>.CreateInstance().FindDeviceInfo(a_szDeviceName, out pDeviceInfo);
                if (sErr != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    err.SetError(sErr, string.Format("Failed to find Device {0}, Errro string {1}", a_szDeviceName, Enum.GetName(typeof(eSAEnumerationsError), sErr)));
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                }
                else if ((null == pDeviceInfo) || (null == pDeviceInfo.m_pDevice))
                {
                    // FindDeviceInfo reported success but gave no usable device, so the failure is
                    // marked with code 0 and a message.
                    err.SetError(0, string.Format("Failed to find device {0},", a_szDeviceName));
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                }
                else
                {
                    pDeviceInfo.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, a_eActionEventID, ref a_pActionData);
                }                
            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return err;
        }

        /// <summary>
        /// Reloads a device from configuration: the config list is built with the init option, the
        /// device is found or created, then stopped, initialized with its config entry and started.
        /// If the name is not a key in that list, no device is touched. An Init failure means Start
        /// is never called, so the device stays stopped.
        /// </summary>
        public static Error ReInitializeDevice(AgentConfig a_pAgentConfig, string a_szDeviceName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = new Error();
            eSAEnumerationsError sErr = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceManager oDeviceManager = null;
            DeviceInfoClass pDeviceInfo = null;
            Dictionary<string, DeviceConfig> DevicesConfig = null;
            DeviceConfig pDeviceConfig = null;
            int iWasCreated = 0;
            // Stays true when the device was found directly or was created; it is set false on
            // each path that leaves no device to restart.
            bool bDeviceReady = true;

            try
            {
                // Uses the AgentConfig passed in, not the shared singleton that the other methods
                // read.
                ConfigurationHelper.GetDevicesConfig(ConfigurationHelper.eBuildDevicesListOptions.BUILD_DEVICES_LIST_OPTION_INIT, a_pAgentConfig, out DevicesConfig);
                if (!DevicesConfig.ContainsKey(a_szDeviceName))
                {
                    err.SetError(0, string.Format("The device {0} not found in the config file", a_szDeviceName));
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                }
                else
                {
                    pDeviceConfig = DevicesConfig[a_szDeviceName];

                    oDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                    sErr = oDeviceManager.FindDeviceInfo(a_szDeviceName, out pDeviceInfo);
                    // Only the can't-find code leads to creation; any other error skips the
                    // restart below.
                    if (eSAEnumerationsError.SAHW_ERR_CANT_FIND_DEVICE == sErr)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("The Device {0} not found need to be created", a_szDeviceName));

                        // Success is judged by the bool return alone; iWasCreated is not read.
                        if(false==oDeviceManager.CreateDevice(pDeviceConfig, out iWasCreated))
                        {
                            err.SetError(0, string.Format(" Failed to create device {0}", a_szDeviceName));
                            Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                            bDeviceReady = false;
                        }
                        else
                        {
                            //after created need to re-find the device info
                            oDeviceManager.FindDeviceInfo(a_szDeviceName, out pDeviceInfo);
                            Log4cplus.INFO_LogMessage(string.Format("The device as Created: {0}",a_szDeviceName));
                        }
                    }
                    else if (eSAEnumerationsError.SAHW_NO_ERR != sErr)
                    {
                        err.SetError(sErr, string.Format("Failed to find device: {0}", a_szDeviceName));
                        Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                        bDeviceReady = false;
                    }

                    if (bDeviceReady)
                    {
                        // Stopping first means Init applies the config to a stopped device, and
                        // Start then brings it back up.
                        pDeviceInfo.m_pDevice.Stop();
                        Log4cplus.INFO_LogMessage(string.Format("The device as stopped: {0}", a_szDeviceName));

                        sErr = pDeviceInfo.m_pDevice.Init(pDeviceConfig);
                        if (sErr != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            err.SetError(sErr, string.Format("Error: Failed to init device {0}", a_szDeviceName));
                            Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                        }
                        else if (!pDeviceInfo.m_pDevice.Start())
                        {
                            // Start reports only a bool, so this failure carries code 0.
                            err.SetError(0, string.Format("Failed to start device {0}", a_szDeviceName));
                            Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return err;
        }

        #region Activity Log
        /// <summary>
        /// Builds an activity log entry and hands it to the handler's Notify with the
        /// send-to-activity-log event. The asset ID comes from the RetrieveAssetIdFromServer
        /// singleton, the account from the agent's HTTP communication settings, and the protocol
        /// version is fixed at 1. Returns false only when building or notifying throws, so true
        /// does not mean the entry was delivered.
        /// </summary>
        public static bool SendActivityLog(Handler a_BaseHandler, string a_MessageType, string a_MessageBody, PostFinalizeOperationDelegate callback)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            bool returnValue = true;
            object objActivityLog = null;
            activityLogEntry activityLogEntry = null;
            IMachineID macId = null;
            AgentConfig pAgentConfig = null;

            try
            {
                macId = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

                activityLogEntry = new activityLogEntry();
                activityLogEntry.AssetId = macId.MachineID;
                activityLogEntry.AccountId = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                activityLogEntry.Description = a_MessageBody;
                activityLogEntry.ProtocolVersion = 1;
                
                activityLogEntry.Type = a_MessageType;

                // Notify takes a single ref object, so the entry and the completion callback
                // travel as a two-element array with the entry first, and the receiver has to
                // unpack them in that order.
                objActivityLog = new object[] { activityLogEntry, callback };
                a_BaseHandler.Notify(eSAHWEventID.SAHW_SEND_TO_ACTIVITY_LOG, ref objActivityLog); 
           }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                returnValue = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return returnValue;
        }
      
        #endregion

        /// <summary>
        /// Looks up the device's config entry in the shared AgentConfig and passes it, with the new
        /// enable value, to ConfigurationHelper.SetEnabledStatusOnDevice. This method itself stops
        /// or starts no device. The Error from the lookup or from the setter is returned as is.
        /// </summary>
        public static Error SetEnableStatusOnDeviceAndHandlers(string a_DeviceName, int a_EnableStatus)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = new Error();
            DeviceConfig pDeviceConfig = null;
            AgentConfig pAgentConfig = null;

            try
            {
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

                err = ConfigurationHelper.GetDevicConfig(pAgentConfig, a_DeviceName, out pDeviceConfig);
                if (!err.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to find device {0} in the agent config file", a_DeviceName));
                }
                else
                {
                    err = ConfigurationHelper.SetEnabledStatusOnDevice(pAgentConfig, pDeviceConfig, a_EnableStatus);
                    if (!err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed set enable Stats on device");
                    }
                }

            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return err;
        }

        /// <summary>
        /// The device config is looked up by a_DeviceName, which also appears in the log messages.
        /// </summary>
        public static Error CreateDevice(string a_DeviceName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = new Error();
            DeviceConfig pDeviceConfig = null;
            int iWasLoaded = 0; 
            AgentConfig pAgentConfig = null;

            try
            {
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();

                // A lookup failure returns GetDevicConfig's Error unchanged; only a false from
                // CreateDevice produces a new code-0 error, and the iWasLoaded flag it fills is
                // not read.
                err = ConfigurationHelper.GetDevicConfig(pAgentConfig, a_DeviceName, out pDeviceConfig);
                if (!err.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to find device {0} in the agent config file", a_DeviceName));
                }
                else if (false == CSingleton<DeviceManager>.CreateInstance().CreateDevice(pDeviceConfig, out iWasLoaded))
                {
                    err.SetError(0, string.Format("Failed to create device: {0}", a_DeviceName));
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                }

            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return err;
        }

        /// <summary>
        /// Existence depends only on whether FindDeviceInfo filled pDeviceInfo, and its returned
        /// code is ignored. Any exception gives false, and the finally block logs Leave on every
        /// return path.
        /// </summary>
        public static bool DoesDeviceExist(string a_DeviceName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = new Error();
            DeviceInfoClass pDeviceInfo = null;

            try
            {
                CSingleton<DeviceManager>.CreateInstance().FindDeviceInfo(a_DeviceName, out pDeviceInfo);
                if (null != pDeviceInfo)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                return false;
            }
            finally 
            {
                Log4cplus.DEBUG_LogMessage("Leave");
            }
        }

        /// <summary>
        /// Decides whether new enable settings must be applied. If the device's config Enable
        /// differs from the value to check, the flag is set true and handlers are not consulted;
        /// otherwise GetHandlersEnableStatus sets it from the handlers. Example: checking 1 against
        /// a device with Enable 0 gives true at once, while checking 0 against Enable 0 leaves the
        /// answer to the handlers. If the device is missing from the config, the flag keeps the
        /// caller's value.
        /// </summary>
        public static Error CheckForEnabledStatusChanges(string a_DeviceName, int a_EnableStatusToCheck, ref bool a_bNeedApplySettings)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = new Error();
            DeviceConfig pDeviceConfig = null;
            AgentConfig pAgentConfig = null;

            try
            {
                //get device info
                pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                err = ConfigurationHelper.GetDevicConfig(pAgentConfig, a_DeviceName, out pDeviceConfig);
                if (!err.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to find device {0} in the agent config file", a_DeviceName));
                }
                // check if we need to update the device -1, 0, 1 options
                else if (a_EnableStatusToCheck != pDeviceConfig.Enable)
                {
                    a_bNeedApplySettings = true;
                }
                else
                {
                    //check if we need to update the handler -1, 0 ,1 options
                    err = ConfigurationHelper.GetHandlersEnableStatus(pAgentConfig, pDeviceConfig, a_EnableStatusToCheck, out a_bNeedApplySettings);
                    // The handler check writes the flag as an out argument, replacing the value
                    // the caller passed in.
                    if (!err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed get enable stats on handlers");
                    }
                }

            }
            catch (Exception ex)
            {
                err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return err;
        }
    }
}
