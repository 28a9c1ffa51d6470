/*
 * Routes each kind of server or agent request to an agent device. Every Visit overload looks a
 * device up by name in the DeviceManager obtained through CSingleton, then passes the request's
 * payload to that device's StatusChanged with an event id that selects the action. The class keeps
 * no state of its own: each call fetches what it needs, and most overloads report the outcome as a
 * bool, logging failures and catching exceptions instead of letting them escape. A few overloads
 * do more than forward. The session-status handler pulls data from the device, skips unchanged
 * results by hash, reports them and then builds a shortcut, and the dynamic-configuration handler
 * reads a protocol id from the XML and converts it to a versioned settings object through the two
 * helpers at the end. Payloads travel as an object passed by ref, so a device can replace the
 * value held in the caller's local.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using Error = FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Communication;
using FenbeRex.AgentWorker;
using FenbeRex.AgentWorker.Common;
using FenbeRex.AgentWorker.Helpers;
using FenbeRex.AgentObjectsManager;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.AgentObjectsManager.Handlers.RunExecutableCommand;
using FenbeRex.AgentWorker.VisitorsRequests;

using Newtonsoft.Json;

namespace FenbeRex.AgentWorker.Visitors
{
    /// <summary>
    /// Each public overload handles one request type, chosen by the static type of the visitor
    /// argument, and returns a bool. The protected helpers serve the session-status and
    /// dynamic-configuration overloads.
    /// </summary>
    public class VisitDeviceManagerImpl : AgentVisitor
    {

        #region ctor

        /// <summary>
        /// Nothing is set up here because every handler fetches the device manager and any other
        /// singletons at call time instead of keeping references on the instance.
        /// </summary>
        public VisitDeviceManagerImpl()
        {
        }

        #endregion ctor

        #region Callback funtions

        /// <summary>
        /// Drives two devices from one request: the compliance device registered as "RTMonitoring"
        /// and the performance device registered as "PerformanceMonitoring". Each part has its own
        /// try block, so an exception in the compliance part still lets the performance part run.
        /// The result is true only when neither part records a failure.
        /// </summary>
        public bool Visit(MonitoringRequestVisitor MonitoringReq)
        {
            // Starts true and is only ever cleared, never set back, so one failing part is enough
            // to make the whole visit return false.
            bool bRetVal = true;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                // The manager is fetched on every visit through CSingleton rather than stored on
                // the class; the same pattern repeats in each handler below.
                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DeviceInfoClass objDeviceInfoClass = null;

                #region Compliance Management
                try
                {
                    // A failed lookup here returns from the whole visit, so the performance part
                    // below is skipped as well, unlike an exception in this block, which only
                    // skips the rest of the compliance part.
                    eErrorCode = objDeviceManager.FindDeviceInfo("RTMonitoring", out objDeviceInfoClass);
                    if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", "RTMonitoring"));
                        bRetVal = false;
                        Log4cplus.DEBUG_LogMessage("Leave");
                        return bRetVal;
                    }
                    else
                    {

                        // Both branches make sure COMP_UPDATE is present before the device is
                        // told; checking ContainsKey first keeps Dictionary.Add from throwing on a
                        // duplicate key.
                        if (MonitoringReq.ServerParameterDictionary.ContainsKey(MonitoringKeyDictionary.COMP_UPDATE))
                        {
                            string.Format("yes");
                            // Any value the server sent under this key is discarded and replaced
                            // with an empty dictionary, so the device sees an empty dictionary
                            // whenever the key was supplied.
                            MonitoringReq.ServerParameterDictionary[MonitoringKeyDictionary.COMP_UPDATE] = new Dictionary<string, object>();
                            // The whole parameter dictionary goes to the device, not just the
                            // COMP_UPDATE entry. It is held in an object local so it can be passed
                            // by ref, and the change to COMP_UPDATE stays in the dictionary that
                            // the performance part reuses below.
                            object ServerParameter = MonitoringReq.ServerParameterDictionary;
                            objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_RT_MONITORING_CHANGED_REQ_INVENTORY, ref ServerParameter);
                        }
                        else
                        {
                            // When the server omitted the key it is added with a null value, so
                            // the two branches differ only in that value: null here, an empty
                            // dictionary in the branch above.
                            MonitoringReq.ServerParameterDictionary.Add(MonitoringKeyDictionary.COMP_UPDATE, null);
                            object ServerParameter = MonitoringReq.ServerParameterDictionary;
                            objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_RT_MONITORING_CHANGED_REQ_INVENTORY, ref ServerParameter);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Marshal.GetLastWin32Error returns the last error code recorded by a platform
                    // invoke call on this thread, which need not relate to the managed exception;
                    // the description comes from the exception's Message.
                    Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                    // The failure is recorded but execution falls through to the performance part.
                    bRetVal = false;
                }
                #endregion Compliance Management


                #region performance Management
                try
                {
                    // Here a failed lookup only clears the result and skips the device call
                    // through the else branch; there is no later part left to skip.
                    eErrorCode = objDeviceManager.FindDeviceInfo("PerformanceMonitoring", out objDeviceInfoClass);
                    if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", "PerformanceMonitoring"));
                        bRetVal = false;
                    }
                    else
                    {
                        // This is the same dictionary object the compliance device received, so it
                        // carries the COMP_UPDATE entry set above and any changes that device made
                        // to its contents.
                        object ServerParameter = MonitoringReq.ServerParameterDictionary;
                        objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_MONITORING_PERFORMANCE, ref ServerParameter);
                    }
                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                    bRetVal = false;
                }
                #endregion performance Management

            }
            catch (Exception ex)
            {
                // Catches anything raised outside the two inner try blocks, for example while
                // obtaining the device manager.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Sends the request's parameter dictionary to the device named in the request with the
        /// inventory-generation event. A failed lookup clears the result flag. The device call sits
        /// in the same try block, so any exception it raises is logged and also yields false.
        /// </summary>
        public bool Visit(InventoryRequestVisitor InvRequest)
        {
            bool bRetVal = true;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            try
            {

                Log4cplus.DEBUG_LogMessage("Enter");

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DeviceInfoClass objDeviceInfoClass = null;
                // The device name comes from the request itself, so the same handler can serve any
                // registered device that understands the inventory event.
                eErrorCode = objDeviceManager.FindDeviceInfo(InvRequest.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", InvRequest.DeviceName));
                    bRetVal = false;
                }
                // Boxed into an object local because StatusChanged takes its payload by ref;
                // whatever the device writes back is not read afterwards.
                object ServerParameter = InvRequest.ServerParameterDictionary;
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_INVENTORY_GENERATION, ref ServerParameter);
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Triggers the report-sessions event on the named device. The payload is an empty string,
        /// so the only request data used is the device name.
        /// </summary>
        public bool Visit(ReportSessionRequestVisitor RepotSessionReq)
        {
            bool bRetVal = true;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                string szTemp = String.Empty;

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DeviceInfoClass objDeviceInfoClass = null;
                eErrorCode = objDeviceManager.FindDeviceInfo(RepotSessionReq.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", RepotSessionReq.DeviceName));
                    bRetVal = false;
                }
                // The empty string is held in an object so it can be passed by ref; the value is
                // not examined after the call.
                object ServerParameter = szTemp;
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_REPORT_SESSIONS, ref ServerParameter);
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Asks the named device for its current session data and compares it with the last stored
        /// hash. The data is reported to the server only when the hash changed or the static
        /// first-run flag on SendSessionStatusRequestVisitor is set. After reporting, it triggers
        /// the hot-key shortcut build through GenerateShortcutInStartupMenu. The value returned is
        /// objError.Success, so each failure path records its reason with SetError before
        /// returning.
        /// </summary>
        public bool Visit(SendSessionStatusRequestVisitor pSessionChanged)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error objError = null;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceManager objDeviceManager = null;
            DeviceInfoClass objDeviceInfoClass = null;
            object ServerParameter = null;
            // bHashChanged and strStoredHashValue are both passed by ref to CheckIfHashChanged,
            // which can update them; only bHashChanged is read afterwards.
            bool bHashChanged = true;
            string strStoredHashValue = string.Empty;
            IPostToServerMsgQ objIpostToServerMsgQ = null;

            try
            {
                // Created as the first step in the try block so that the error paths and the catch
                // below have an object to record into.
                objError = new Error.Error();
                objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                eErrorCode = objDeviceManager.FindDeviceInfo(pSessionChanged.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    objError.SetError(0, String.Format("Failed  to find device info for device name {0}", pSessionChanged.DeviceName));
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                    // Returns Success as it stands after SetError has recorded the failure; this
                    // return skips the Leave debug log.
                    return objError.Success;
                }

                //Get the session status from the device
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_QUERY_SESSION, ref ServerParameter);
                // ServerParameter starts as null and is passed by ref, so any value here must have
                // been written by the device. Null means the device supplied nothing to hash or
                // report.
                if (ServerParameter == null)
                {
                    objError.SetError(0, "Failed to received empty buffer from status changed");
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                    return objError.Success;
                }
                //Check if hash value changed, compare to the last sent to server
                if (!CSingleton<HashPersistant>.CreateInstance().CheckIfHashChanged(ServerParameter, ref bHashChanged, ref strStoredHashValue))
                {
                    objError.SetError(0, "Failed to check if hash changed");
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                    return objError.Success;
                }
                else
                {
                    // Skipping needs both conditions. Hash unchanged with the first-run flag false
                    // returns early. If either the hash changed or the flag is set, the data is
                    // reported, so an unchanged list is still sent while the flag is true.
                    if (!bHashChanged && !SendSessionStatusRequestVisitor.m_bFirstRunSessionData)
                    {
                        Log4cplus.DEBUG_LogMessage("Computer session were not changed");
                        // This early return counts as success and also bypasses the shortcut step
                        // further down.
                        return objError.Success;
                    }
                }
                HWImpReportSessions objReportSessionsHelper = new HWImpReportSessions();
                // The session helper receives the posting queue and the raw device result; only
                // its true or false outcome is used here.
                objIpostToServerMsgQ = CSingleton<PostToServerMsgQ>.CreateInstance();
                //The given session list has to be reported to the FenbeRex Server
                if (!objReportSessionsHelper.ReportSessionsToServer(objIpostToServerMsgQ, ServerParameter))
                {
                    // A failed report is logged but does not return, so the shortcut step below
                    // still runs.
                    objError.SetError(0, "Failed to send Report Sessions To Server");
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                }
                //Generate an internal request (not server request, but Agent Implementation Request)
                //We will generate shortcut in the start up menu, so the HW tray can strat on demand.
                //We do it after we have succeeded to send the session list, because this action can be bocken, and we don't want it should
                //affect the session list sending
                objError = GenerateShortcutInStartupMenu(objDeviceManager);
                // objError now holds the object returned by the helper, so the value returned
                // reflects the shortcut step; a report failure recorded above remains only in the
                // log.
                if (!objError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to generate shortcut tin startup menu");
                    return objError.Success;
                }

            }
            catch (Exception ex)
            {
                // SetError(ex) records the exception on the error object, and Success is returned
                // after the Leave log.
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return objError.Success;
        }

        /// <summary>
        /// Looks up the fixed "HotKey" device on the supplied manager and sends it the
        /// build-shortcut event with a null payload. It returns the Error object so the caller can
        /// test Success. Taking the manager as a parameter lets the caller reuse the instance it
        /// already fetched.
        /// </summary>
        protected Error.Error GenerateShortcutInStartupMenu(DeviceManager a_DeviceManager)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error objError = null;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceInfoClass objDeviceInfoClass = null;
            // The build-shortcut event carries no data from the request, so the payload stays
            // null; anything the device writes into it through the ref is not read.
            object objServerParameter = null;

            try
            {
                objError = new Error.Error();

                eErrorCode = a_DeviceManager.FindDeviceInfo("HotKey", out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    // The message is recorded with code 0, and the object is returned at once,
                    // skipping the Leave log.
                    objError.SetError(0, String.Format("Failed  to find device info for device name {0}", "HotKey"));
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                    return objError;
                }

                //Generate an internal request (not server request, but Agent Implementation Request)
                //We will generate shortcut in the start up menu, so the HW tray can strat on demand.
                //We do it after we have succeeded to send the session list, because this action can be bocken, and we don't want it should
                //affect the session list sending
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_BUILD_HOT_KEY_SHORTCUT, ref objServerParameter);

            }
            catch (Exception ex)
            {
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return objError;
        }

        /// <summary>
        /// Sends the request's parameter dictionary to the named device with the broadcast event.
        /// This follows the same lookup-then-forward pattern as the inventory handler, including
        /// the device call sitting after the flag is cleared.
        /// </summary>
        public bool Visit(BroadcastRequestVisitor BroadCastReq)
        {
            bool bRetVal = true;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");


                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DeviceInfoClass objDeviceInfoClass = null;
                eErrorCode = objDeviceManager.FindDeviceInfo(BroadCastReq.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", BroadCastReq.DeviceName));
                    bRetVal = false;
                }

                object ServerParameter = BroadCastReq.ServerParameterDictionary;
                // Any exception from the device is caught below and turns the result false.
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_BROADCAT, ref ServerParameter);

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        /// <summary>
        /// Sends the request's remote-control XML, as a string, to the named device, but only when
        /// the device entry exists, has a device object and reports itself active. On any failure,
        /// including an exception, the finally block sends the text "failed" for the remote-control
        /// event to the hardware implementation's callback, so a refused request is still signalled
        /// there.
        /// </summary>
        public bool Visit(RemoteControlVisitor RemoteControlReq)
        {
            bool bRetVal = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            // Kept outside the try block because only the finally block uses it, for the failure
            // notice.
            object ServerParameter = null;
            try
            {
                // The XML is read before the device lookup, so a missing configuration throws
                // first and ends up in the catch and the failure notice.
                string szRemoteControl = RemoteControlReq.XmlConfRemoteControl.XmlToString;
                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DeviceInfoClass objDeviceInfoClass = null;
                // The returned error code is ignored here; the null checks below decide whether a
                // usable device was found.
                objDeviceManager.FindDeviceInfo(RemoteControlReq.DeviceName, out objDeviceInfoClass);
                object serverParms = szRemoteControl;
                // Both the entry and its m_pDevice are checked, because a registered entry may
                // carry no device object.
                if (null == objDeviceInfoClass || null == objDeviceInfoClass.m_pDevice)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: The remote control device is not active, can not perform remote control operation"));
                    bRetVal = false;
                }
                else if (objDeviceInfoClass.m_pDevice.DeviceStatus != AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: The remote control device is not active, can not perform remote control operation"));
                    bRetVal = false;
                }
                else
                {
                    // Only this branch leaves bRetVal true, so it is the only path on which no
                    // failure notice is sent.
                    objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_REMOTE_CONTROL, ref serverParms);
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            finally
            {

                try
                {
                    // Reached after either failure path: a refused device above or an exception
                    // caught by the catch block.
                    if (false == bRetVal)
                    {
                        // The failure notice bypasses the device and goes straight to the hardware
                        // implementation's callback, with 0 as its first argument.
                        SAHardwareImplementations objSaHardWareImpl = CSingleton<SAHardwareImplementations>.CreateInstance();
                        // ("failed").ToString() is just the string "failed", stored in the object
                        // local so it can be passed by ref.
                        ServerParameter = ("failed").ToString();
                        objSaHardWareImpl.HWCalbackInstance(0, eSAHWEventID.SAHW_REMOTE_CONTROL, ref ServerParameter);
                    }
                }
                catch (Exception ex)
                {
                    // An exception while sending the notice is logged here so that it does not
                    // escape from the finally block.
                    Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                    bRetVal = false;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        /// <summary>
        /// Sends the chat parameter dictionary to the named device. The lookup's error code is not
        /// checked. If no device info comes back in the out value, the call on it throws and the
        /// catch block turns that into false.
        /// </summary>
        public bool Visit(ChatRequestVisitor ChatReq)
        {
            bool bRetVal = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DeviceInfoClass objDeviceInfoClass = null;
                objDeviceManager.FindDeviceInfo(ChatReq.DeviceName, out objDeviceInfoClass);
                object serverParms = ChatReq.ServerParameterDictionary;
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_CHAT, ref serverParms);

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Passes the request's AgentData to the named device with the agent-upgrade event; a
        /// failed lookup clears the flag before the device call is reached.
        /// </summary>
        public bool Visit(UpgradeRequestVisitor Upgradereq)
        {
            bool bRetVal = true;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DeviceInfoClass objDeviceInfoClass = null;
                eErrorCode = objDeviceManager.FindDeviceInfo(Upgradereq.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", Upgradereq.DeviceName));
                    bRetVal = false;
                }

                // AgentData travels unchanged; any parsing of it is left to the device.
                object szData = Upgradereq.AgentData;
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_AGENT_UPGRADE, ref szData);
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        /// <summary>
        /// Passes AgentData to the named device with the server-redirecting event; same shape as
        /// the upgrade handler.
        /// </summary>
        public bool Visit(ServerRedirectVisitor RedirectServerReq)
        {
            bool bRetVal = true;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DeviceInfoClass objDeviceInfoClass = null;
                eErrorCode = objDeviceManager.FindDeviceInfo(RedirectServerReq.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", RedirectServerReq.DeviceName));
                    bRetVal = false;
                }

                object szData = RedirectServerReq.AgentData;
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAWH_SERVER_REDIRECTING, ref szData);
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        /// <summary>
        /// Passes AgentData to the named device with the RDS-redirecting event; same shape as the
        /// upgrade handler.
        /// </summary>
        public bool Visit(RDSRedirectVisitor RedirectRDSReq)
        {
            bool bRetVal = true;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DeviceInfoClass objDeviceInfoClass = null;
                eErrorCode = objDeviceManager.FindDeviceInfo(RedirectRDSReq.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", RedirectRDSReq.DeviceName));
                    bRetVal = false;
                }

                object szData = RedirectRDSReq.AgentData;
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAWH_RDS_REDIRECTING, ref szData);

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        /// <summary>
        /// Turns the request's operation name into a one-letter flag for the device's disable-agent
        /// event: DisableAsset gives "Y" and EnableAsset gives "N". Both sides are lower-cased
        /// before comparing, so "DISABLEASSET" or "disableAsset" also match.
        /// </summary>
        public bool Visit(DisableEnableAsset DisableEnableAssetReq)
        {
            bool bRetVal = true;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                DeviceInfoClass objDeviceInfoClass = null;
                eErrorCode = objDeviceManager.FindDeviceInfo(DisableEnableAssetReq.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", DisableEnableAssetReq.DeviceName));
                    bRetVal = false;
                }

                // Starts as AgentData, which is what reaches the device when the operation matches
                // neither name; that case is logged below and the result is false.
                object szData = DisableEnableAssetReq.AgentData;
                // Calling ToLower on a null CommandLineOperation throws, and the catch block
                // reports that as false.
                if (DisableEnableAssetReq.CommandLineOperation.ToLower() == eServerRequests.DisableAsset.ToString().ToLower())
                    szData = "Y";
                else if (DisableEnableAssetReq.CommandLineOperation.ToLower() == eServerRequests.EnableAsset.ToString().ToLower())
                    szData = "N";
                else
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Unrecognized operation was sent: {0}", DisableEnableAssetReq.CommandLineOperation));
                    bRetVal = false;
                }

                // Reached on all three branches, carrying "Y", "N" or the original AgentData.
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_DISABLE_AGENT, ref szData);
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        /// <summary>
        /// Parses the operation name into eServerRequests and dispatches three patch-management
        /// commands to the named device. Policy settings and refresh lists are first validated
        /// against their schemas into typed objects, while removal sends a new bare object. Any
        /// other enum value falls to the default case, which does nothing and leaves the result
        /// true.
        /// </summary>
        public bool Visit(VisitorsRequests.PatchManagementVisitor PatchManagementReq)
        {
            bool bRetVal = true;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            string szError;
            string szOperation;
            DeviceManager objDeviceManager = null;
            DeviceInfoClass objDeviceInfoClass = null;
            patchManagementPolicySettings objPolicySettings = null;
            scheduledRefreshPatchesList objRefreshPatchesList = null;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                szError = string.Empty;
                szOperation = string.Empty;

                eErrorCode = objDeviceManager.FindDeviceInfo(PatchManagementReq.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    szError = string.Format("Error: Failed in FindDeviceInfo = {0}", PatchManagementReq.DeviceName);
                    Log4cplus.ERROR_LogMessage(szError);
                    bRetVal = false;
                }
                else
                {
                    szOperation = PatchManagementReq.CommandLineOperation;
                    // Enum.Parse matches member names case-sensitively and throws
                    // ArgumentException for an unknown or empty name, which the outer catch turns
                    // into false. A numeric string parses even when no member has that value, and
                    // then lands in the default case.
                    eServerRequests eOperationID = (eServerRequests)Enum.Parse(typeof(eServerRequests), szOperation);
                    object szData = null;
                    switch (eOperationID)
                    {
                        case eServerRequests.PatchPolicySettings:
                            // ValidateXmlOnSchema fills objPolicySettings through ref from the
                            // AgentData XML. Its bool becomes the visit result, so a validation
                            // failure returns false and the device is not called.
                            bRetVal = SchemaHelper.ValidateXmlOnSchema<patchManagementPolicySettings>(ref objPolicySettings, PatchManagementReq.AgentData);
                            if (!bRetVal)
                            {
                                szError = string.Format("Error: Failed in function ConvertXmlStrToSchemaAndSchemaToXmlStr");
                                Log4cplus.ERROR_LogMessage(szError);
                                break;
                            }

                            szData = objPolicySettings;
                            // The device receives the typed settings object, not the original XML
                            // string.
                            objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_POLICY_SETTINGS_COMMAND, ref szData);
                            break;


                        case eServerRequests.removePolicySettings:
                            // The removal command sends no data from the request, so the payload
                            // is a new object with no content.
                            szData = new object();
                            szError = string.Format("Error: ==========> Patch Management, command accepted {0}", eServerRequests.removePolicySettings.ToString());
                            Log4cplus.ERROR_LogMessage(szError);
                            objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_PATCH_MANAGEMENT_REMOVE_POLICY_SETTINGS, ref szData);
                            break;

                        case eServerRequests.ScheduledRefreshPatchesList:
                            // Same validation pattern as the policy case, filling
                            // objRefreshPatchesList; failure returns false without calling the
                            // device.
                            bRetVal = SchemaHelper.ValidateXmlOnSchema<scheduledRefreshPatchesList>(ref objRefreshPatchesList, PatchManagementReq.AgentData);
                            if (!bRetVal)
                            {
                                szError = string.Format("Error: Patch Management, Failed in function ConvertXmlStrToSchemaAndSchemaToXmlStr");
                                Log4cplus.ERROR_LogMessage(szError);
                                break;
                            }

                            szData = objRefreshPatchesList;
                            objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_PATCH_MANAGEMENT_RECEIVE_REMEDIATE_LIST, ref szData);
                            break;

                        // Unhandled operations are neither logged nor treated as failures.
                        default:
                            break;

                    }

                }



            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        /// <summary>
        /// Sets ForceFlipToFenbeRexServer to true on the HttpGetReqHandler obtained through
        /// CSingleton. No device lookup is involved, and the result is false only if an exception
        /// occurs.
        /// </summary>
        public bool Visit(VisitorsRequests.ForceFlipToFenbeRexServer ForceFlipToFenbeRexServerReq)
        {
            bool bRetVal = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                object szData = ForceFlipToFenbeRexServerReq.AgentData;


                HttpGetReqHandler m_objHttpGetReqHandler = CSingleton<HttpGetReqHandler>.CreateInstance();
                // Locking on SyncForceFlipToFenbeRexServer orders this write with any other code
                // that takes the same lock around the flag.
                lock (m_objHttpGetReqHandler.SyncForceFlipToFenbeRexServer)
                {
                    m_objHttpGetReqHandler.ForceFlipToFenbeRexServer = true;
                    Log4cplus.INFO_LogMessage(string.Format("Info: Force Flip To FenbeRex Server has been accepted from RDS and changed to true"));
                }


            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        /// <summary>
        /// Converts AgentData into a pmRelaySettings object and sends it to the named device with
        /// the relay-settings event. A conversion failure and a lookup failure each clear the flag
        /// on their own; only the lookup decides whether the device is called.
        /// </summary>
        public bool Visit(VisitorsRequests.PatchManagementRelayServer pPatchManagementRelayServer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error objError = new Error.Error();
            bool bRetVal = true;


            try
            {
                eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
                DeviceInfoClass objDeviceInfoClass = null;
                pmRelaySettings objRelaySettings = null;

                //Convert string to an object
                if (!SchemaHelper.ConvertStringToObjectSchema<pmRelaySettings>(pPatchManagementRelayServer.AgentData, ref objRelaySettings).Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in function ConvertStringToObjectSchema"));
                    bRetVal = false;
                }
                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                eErrorCode = objDeviceManager.FindDeviceInfo(pPatchManagementRelayServer.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", pPatchManagementRelayServer.DeviceName));
                    bRetVal = false;
                }
                else
                {
                    // objRelaySettings is passed exactly as the conversion step left it.
                    object szData = objRelaySettings;
                    objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_PATCH_MANAGEMENT_RELAY_UPDATE_SETTING_COMMAND, ref szData);
                    Log4cplus.INFO_LogMessage(string.Format("Info: Message from the get message pPatchManagementRelayServer"));
                }



            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        /// <summary>
        /// Runs three stages, each gating the next. First the protocol id is read from the settings
        /// XML. Then the XML is converted into the matching versioned settings object. Finally the
        /// device is looked up and given that object with the dynamic-configuration event. A stage
        /// that fails logs and sets false, and later stages do not run.
        /// </summary>
        public bool Visit(DynamicConfigurationVisitor a_pDynamicConfigurationVisitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceInfoClass objDeviceInfoClass = null;
            eAgentSettingsProtocolID eProtocolID = eAgentSettingsProtocolID.eUnsupportedAgentSettings;
            BaseAgentSettings objBaseAgentSettings = null;

            try
            {

                bRetVal = ReadAgentSettingProtocolID(a_pDynamicConfigurationVisitor.AgentData, out eProtocolID);
                if (!bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to read agent setting protocol id"));
                    bRetVal = false;
                }
                else if (eProtocolID == eAgentSettingsProtocolID.eUnsupportedAgentSettings)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: The protocol id is unsupported in this agent version"));
                    bRetVal = false;
                }
                else
                {
                    // objBaseAgentSettings is null going in and is assigned only when the
                    // conversion succeeds.
                    bRetVal = ConvertAgentSettingToDataObject(a_pDynamicConfigurationVisitor.AgentData, eProtocolID, ref objBaseAgentSettings);
                    if (!bRetVal)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to convert agent setting to data object {0}", eProtocolID.ToString()));
                        bRetVal = false;
                    }
                    else
                    {
                        DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                        eErrorCode = objDeviceManager.FindDeviceInfo(a_pDynamicConfigurationVisitor.DeviceName, out objDeviceInfoClass);
                        if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", a_pDynamicConfigurationVisitor.DeviceName));
                            bRetVal = false;
                        }
                        else
                        {
                            // The payload is typed as BaseAgentSettings, so the device receives
                            // either an AgentSettingV0 or an agentSettingsv2 instance, the only
                            // two that the conversion helper produces.
                            object szData = objBaseAgentSettings;
                            objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_DYNAMIC_CONFIGURATION_MSG_ACCEPTED, ref szData);
                            Log4cplus.INFO_LogMessage(string.Format("Info: Message from the get message a_pDSendLogsToServerVisitor"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;


        }

        /// <summary>
        /// Triggers the send-log-files event on the named device with a null payload; the only
        /// request data used is the device name.
        /// </summary>
        public bool Visit(SendLogsToServerVisitor a_pDSendLogsToServerVisitor)
        {
            bool bRetVal = true;


            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
                DeviceInfoClass objDeviceInfoClass = null;
                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                eErrorCode = objDeviceManager.FindDeviceInfo(a_pDSendLogsToServerVisitor.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", a_pDSendLogsToServerVisitor.DeviceName));
                    bRetVal = false;
                }
                else
                {
                    object szData = null;
                    objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_SEND_AGENT_LOG_FILES, ref szData);
                    Log4cplus.INFO_LogMessage(string.Format("Info: Message from the get message a_pDSendLogsToServerVisitor"));
                }



            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;


        }

        /// <summary>
        /// Sends the request's AiDto to the named device with the send-to-AI event. A failed lookup
        /// returns at once, before the device call.
        /// </summary>
        public bool Visit(AiVisitor a_AiVisitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;

            try
            {
                eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
                DeviceInfoClass objDeviceInfoClass = null;
                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                eErrorCode = objDeviceManager.FindDeviceInfo(a_AiVisitor.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed in FindDeviceInfo = {0}", a_AiVisitor.DeviceName));
                    bRetVal = false;
                    // This early return skips the Leave debug log.
                    return bRetVal;
                }

                object szData = a_AiVisitor.AiDto;
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_SEND_TO_AI, ref szData);
                Log4cplus.INFO_LogMessage(string.Format("Message from the get message a_AiVisitor"));

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Parses AgentData as a runExecutableCommand document and wraps it in
        /// RunExecutableCommandInformation together with the request's MessagesReachedFromSSL flag,
        /// so the device receives the command and that flag in one object.
        /// </summary>
        public bool Visit(RunExecutableCommandVisitor a_pRunExecutableCommandVisitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;

            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceInfoClass objDeviceInfoClass = null;
            runExecutableCommand objExeCommand = null;
            object ServerParameter = null;

            try
            {

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                eErrorCode = objDeviceManager.FindDeviceInfo(a_pRunExecutableCommandVisitor.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in FindDeviceInfo = {0}", a_pRunExecutableCommandVisitor.DeviceName));
                    bRetVal = false;
                }
                else
                {
                    // Created before the parse, so it is dropped if the document does not convert.
                    RunExecutableCommandInformation objInfo = new RunExecutableCommandInformation();
                    if (!SchemaHelper.ConvertStringToObjectSchema<runExecutableCommand>(a_pRunExecutableCommandVisitor.AgentData, ref objExeCommand).Success)
                    {
                        Log4cplus.ERROR_LogMessage("Error: The runCommand request is not a runExecutableCommand document");
                        Log4cplus.DEBUG_LogMessage("Leave");
                        // Returns false directly and logs Leave itself, because the shared Leave
                        // log at the end is skipped.
                        return false;
                    }
                    objInfo.CommandData = objExeCommand;
                    objInfo.SSLCommunication = a_pRunExecutableCommandVisitor.MessagesReachedFromSSL;
                    ServerParameter = objInfo;
                    // ServerParameter is assigned only here, so the device never sees a
                    // half-filled information object.
                    objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_RUN_EXECUTABLE_COMMAND, ref ServerParameter);

                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetVal;
        }

        /// <summary>
        /// Sends EmbeddedServicesTask to the named device with the apply-embedded-services event.
        /// The outcome is kept on an Error object: a failed lookup is recorded with the lookup's
        /// own error code, an exception with SetError(ex), and the method returns objError.Success.
        /// </summary>
        public bool Visit(EmbeddedServicesVisitor a_EmbeddedServicesVisitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error objError = new Error.Error();
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceInfoClass objDeviceInfoClass = null;
            object ServerParameter = null;

            try
            {

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                eErrorCode = objDeviceManager.FindDeviceInfo(a_EmbeddedServicesVisitor.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    // Unlike the bool-based handlers, this records eErrorCode itself, so the
                    // report names the lookup's failure code.
                    objError.SetError(eErrorCode, string.Format("Failed to find device info = {0}", a_EmbeddedServicesVisitor.DeviceName));
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                }
                else
                {
                    ServerParameter = a_EmbeddedServicesVisitor.EmbeddedServicesTask;
                    objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_APPLY_EMBEDDED_SERVICES, ref ServerParameter);
                }
            }
            catch (Exception ex)
            {
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return objError.Success;
        }

        /// <summary>
        /// Sends TeamViewerTask to the named device with the start-session event; error handling
        /// matches the embedded-services handler.
        /// </summary>
        public bool Visit(VisitorsRequests.TeamViewerVisitor a_TeamViewerVisitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error objError = new Error.Error();
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceInfoClass objDeviceInfoClass = null;
            object ServerParameter = null;

            try
            {

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                eErrorCode = objDeviceManager.FindDeviceInfo(a_TeamViewerVisitor.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    objError.SetError(eErrorCode, string.Format("Failed to find device info = {0}", a_TeamViewerVisitor.DeviceName));
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                }
                else
                {
                    ServerParameter = a_TeamViewerVisitor.TeamViewerTask;
                    objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_TEAM_VIEWER_START_SESSION, ref ServerParameter);
                }
            }
            catch (Exception ex)
            {
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return objError.Success;
        }

        /// <summary>
        /// Same as the handler above but uses the attended start-session event, passing the
        /// TeamViewerTask of the attended request.
        /// </summary>
        public bool Visit(AttendedTeamViewerVisitor a_AttendedTeamViewerVisitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error objError = new Error.Error();
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceInfoClass objDeviceInfoClass = null;
            object ServerParameter = null;

            try
            {

                DeviceManager objDeviceManager = CSingleton<DeviceManager>.CreateInstance();
                eErrorCode = objDeviceManager.FindDeviceInfo(a_AttendedTeamViewerVisitor.DeviceName, out objDeviceInfoClass);
                if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    objError.SetError(eErrorCode, string.Format("Failed to find device info = {0}", a_AttendedTeamViewerVisitor.DeviceName));
                    Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                }
                else
                {
                    ServerParameter = a_AttendedTeamViewerVisitor.TeamViewerTask;
                    objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_TEAM_VIEWER_START_ATTENDED_SESSION, ref ServerParameter);
                }
            }
            catch (Exception ex)
            {
                objError.SetError(ex);
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return objError.Success;
        }

        /// <summary>
        /// Sends AgentData to the named device with the update-account-id event. This handler has
        /// no try block, so an exception from the lookup or the device call propagates to the
        /// caller. objError is used only to build the log report, and the return value comes from
        /// bRetVal.
        /// </summary>
        public bool Visit(VisitorsRequests.UpdateAccountIdVisitor a_UpdateAccountIdVisitor)
        {
            bool bRetVal = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error objError = new Error.Error();
            eSAEnumerationsError eErrorCode = eSAEnumerationsError.SAHW_NO_ERR;
            DeviceInfoClass objDeviceInfoClass = null;
            // AgentData is boxed before the lookup but reaches the device only when the lookup
            // succeeds.
            object ServerParameter = a_UpdateAccountIdVisitor.AgentData;

            eErrorCode = CSingleton<DeviceManager>.CreateInstance().FindDeviceInfo(a_UpdateAccountIdVisitor.DeviceName, out objDeviceInfoClass);
            if (eErrorCode != eSAEnumerationsError.SAHW_NO_ERR)
            {
                objError.SetError(eErrorCode, string.Format("Failed to find device info = {0}", a_UpdateAccountIdVisitor.DeviceName));
                Log4cplus.ERROR_LogMessage(objError.BuildErrorReport());
                bRetVal = false;
            }
            else
            {
                objDeviceInfoClass.m_pDevice.StatusChanged(AgentDeviceDefinitions.DEVICE_STATUS_ACTIVE, eSAHWEventID.SAHW_UPDATE_ACCOUNT_ID, ref ServerParameter);
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        #endregion

        #region helper funtions

        /// <summary>
        /// Loads the settings XML and reads the protocolId child of the root element. A missing
        /// child means the old schema and yields eAgentSettingsV0 with true. An empty, non-numeric
        /// or undefined value yields false with eUnsupportedAgentSettings. Otherwise the number is
        /// cast to the enum. Example: text "abc" fails TryParse, so the result is false and the id
        /// stays unsupported.
        /// </summary>
        protected bool ReadAgentSettingProtocolID(string a_szAgentSettingXmlString, out eAgentSettingsProtocolID a_eProtocolID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;

            System.Xml.XmlElement objXmlElementID = null;
            int iTempValue = 0;
            // An out parameter must be assigned on every path, exceptions included, so it starts
            // at the unsupported value, and each failure path keeps or resets it there.
            a_eProtocolID = eAgentSettingsProtocolID.eUnsupportedAgentSettings;

            try
            {

                a_eProtocolID = eAgentSettingsProtocolID.eUnsupportedAgentSettings;

                System.Xml.XmlDocument objRootDoc = new System.Xml.XmlDocument();
                // LoadXml throws XmlException on malformed input or an undeclared prefix; the
                // catch logs it and returns false with the unsupported id.
                objRootDoc.LoadXml(a_szAgentSettingXmlString);
                //Get the protocol id for parsing, newer agent version will have this element
                objXmlElementID = objRootDoc.DocumentElement["agen:protocolId"];
                // The indexer returns the first immediate child whose qualified name is exactly
                // "agen:protocolId". An element nested deeper, or one using another prefix, is not
                // found, and the XML is then treated as the old schema.
                if (null == objXmlElementID)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: The xml element {0} is not fond in the agent setting command, Assume this is old agent setting schema", "agen:protocolId"));
                    // A missing element is a success case that selects V0; only a present but
                    // unusable value fails.
                    a_eProtocolID = eAgentSettingsProtocolID.eAgentSettingsV0;
                }
                else
                {
                    // bRetVal is reused here to mean "value is missing": true sends control into
                    // the error branch, which then sets it back to false.
                    bRetVal = String.IsNullOrEmpty(objXmlElementID.InnerText);
                    if (bRetVal)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: The protocol id element not have any value, The Agent setting command is not valid"));
                        a_eProtocolID = eAgentSettingsProtocolID.eUnsupportedAgentSettings;
                        bRetVal = false;
                    }
                    else
                    {
                        bRetVal = true;
                        // Int32.TryParse with default styles accepts surrounding white space and a
                        // leading sign, so " 2 " parses to 2, while "2.0" and "two" do not.
                        bRetVal = Int32.TryParse(objXmlElementID.InnerText, out iTempValue);
                        if (!bRetVal)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error: The protocol Id element not value is not number string {0}, The Agent setting command is not valid", objXmlElementID.InnerText));
                            a_eProtocolID = eAgentSettingsProtocolID.eUnsupportedAgentSettings;
                            bRetVal = false;
                        }
                        else
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Info: The protocol Id value is: {0}", iTempValue));

                            // IsDefined with an int checks that some member has exactly that
                            // value, so an unknown number is rejected here instead of being cast
                            // into an unnamed enum value.
                            bRetVal = Enum.IsDefined(typeof(eAgentSettingsProtocolID), iTempValue);
                            if (!bRetVal)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error: The protocol Id value is Unsupported {0}, The Agent setting command is not valid", iTempValue));
                                a_eProtocolID = eAgentSettingsProtocolID.eUnsupportedAgentSettings;
                                bRetVal = false;
                            }
                            else
                            {
                                // Reached only when the number names a defined member; that member
                                // can still be eUnsupportedAgentSettings, which the caller checks.
                                a_eProtocolID = (eAgentSettingsProtocolID)iTempValue;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Covers XML load failures; the out value keeps the unsupported id set at the
                // start of the try block.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        /// <summary>
        /// Builds the settings object for the given protocol id. V0 goes through
        /// AgentSettingV0.Init on the raw XML, V2 through schema deserialisation into
        /// agentSettingsv2, and every other id, including eUnsupportedAgentSettings, fails. The ref
        /// argument is assigned only on success, so after a failure the caller's reference keeps
        /// whatever it held before.
        /// </summary>
        protected bool ConvertAgentSettingToDataObject(string a_szAgentSettingXmlString, eAgentSettingsProtocolID a_eProtocolID, ref BaseAgentSettings a_pBaseAgentSettings)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error objError = new Error.Error();
            bool bRetVal = true;
            string szError = string.Empty;
            string szOperation = string.Empty;
            AgentSettingV0 objAgentSettingV0 = null;
            agentSettingsv2 objAgentSettingV2 = null;

            try
            {
                switch (a_eProtocolID)
                {
                    case eAgentSettingsProtocolID.eAgentSettingsV0:
                        {
                            objAgentSettingV0 = new AgentSettingV0();
                            // Init parses the raw XML string itself; its bool decides whether the
                            // object is handed back.
                            bRetVal = objAgentSettingV0.Init(a_szAgentSettingXmlString);
                            if (!bRetVal)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to convert old agent setting XML buffer to data object"));
                                bRetVal = false;
                                return bRetVal;
                            }
                            // The caller receives the V0 object through its BaseAgentSettings
                            // type.
                            a_pBaseAgentSettings = objAgentSettingV0;
                        }
                        break;
                    case eAgentSettingsProtocolID.eAgentSettingsV2:
                        {
                            // The deserialised object is written into objAgentSettingV2 through
                            // ref, and the returned object's Success decides the outcome.
                            if (!SchemaHelper.ConvertStringToObjectSchema<agentSettingsv2>(a_szAgentSettingXmlString, ref objAgentSettingV2).Success)
                            {
                                // Formatting typeof(agentSettingsv2) writes the type's full name
                                // into the message.
                                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to convert  agent setting {0} XML buffer to data object", typeof(agentSettingsv2)));
                                bRetVal = false;
                                return bRetVal;
                            }
                            else
                            {
                                a_pBaseAgentSettings = objAgentSettingV2;
                            }
                        }
                        break;
                    default:
                        {
                            // Every id other than V0 and V2 ends here, and the ref argument is
                            // left untouched.
                            Log4cplus.ERROR_LogMessage(string.Format("Error: The agent setting type is unsupported in this agent version {0}", a_eProtocolID.ToString()));
                            bRetVal = false;
                            return bRetVal;
                        }

                }
            }
            catch (Exception ex)
            {
                // Exceptions from Init or from the schema conversion are logged here and reported
                // as false.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }

        #endregion

    }

}
