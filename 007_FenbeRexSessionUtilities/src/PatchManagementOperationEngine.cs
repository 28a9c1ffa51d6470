/*
 * Wraps the shared PatchManagementInterface singleton to run patch-management operations and to
 * stop them when the agent asks. init prepares the unmanaged component, creates the instance from
 * the configuration string that step returns, then applies the relay-server settings; the update
 * and scan operations depend on the interface init assigns. StopCommandReceived, reached through
 * INamePipeCommunicationControlInterface from the pipe worker thread, sets a stop flag under a
 * lock and asks the interface to stop scanning. Both operations check that flag under the same
 * lock before starting. Dispose releases the interface, and the finalizer calls Dispose.
 */
using System;

using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

using FenbeRex.BelveRex;
using FenbeRex.BelveRex.UnmanagedInterface;

using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.SessionUtilities
{
    class PatchManagementOperationEngine : INamePipeCommunicationControlInterface, System.IDisposable
    {
        protected PatchManagementInterface          m_pPatchManagementInterface;

        protected bool m_bIsBeenInitialize;
        /// <summary>
        /// Written by StopCommandReceived on the pipe thread and read by the operations on the
        /// caller's thread, each time inside a lock on m_pSynchronizationObject.
        /// </summary>
        protected bool m_IsStopEventOccurred;

        /// <summary>
        /// Lock target used in this class only to guard m_IsStopEventOccurred.
        /// </summary>
        protected object m_pSynchronizationObject;

        public PatchManagementOperationEngine()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                m_pPatchManagementInterface = null;
                m_bIsBeenInitialize = false;
                m_IsStopEventOccurred = false;
                m_pSynchronizationObject = new object();
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Patch Management, Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Runs on the finalizer thread; because Dispose nulls the interface after releasing it, a
        /// finalizer run after an explicit Dispose finds nothing left to release.
        /// </summary>
        ~PatchManagementOperationEngine()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                Dispose();
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Patch Management, Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// No-op once initialised, although m_bIsBeenInitialize is never set to true here. On
        /// failure the Error from the failing step is returned and later steps are skipped.
        /// a_bIsLandetroAgentSetToProxy is set by the relay server call.
        /// </summary>
        public Error init(string a_szRelayServerAddress, int a_iRelayServerPort, bool a_bDownloadPatchesFromInternet, ref bool a_bIsLandetroAgentSetToProxy)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();
            string l_szConfigurationInformation = null;

            // Fixed at true and passed as the second argument to CreatePatchManagementInstance.
            bool l_bForceLANDETROAgentUpdateFullDefinition = true;

            try
            {
                if (m_bIsBeenInitialize == true)
                {
                    Log4cplus.DEBUG_LogMessage("The Interface already initialize");
                    goto Label_LeaveInitFunction;
                }

                m_pPatchManagementInterface = CSingleton<PatchManagementInterface>.CreateInstance();
                
                // Returns by reference the configuration text that CreatePatchManagementInstance
                // needs next; if this fails, no instance is created.
                l_oError = m_pPatchManagementInterface.PreparePatchManagementUnmanagedComponent(ref l_szConfigurationInformation);
                
                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to prepare patch management unmanaged component");
                    goto Label_LeaveInitFunction;
                }

                l_oError = m_pPatchManagementInterface.CreatePatchManagementInstance(l_szConfigurationInformation, l_bForceLANDETROAgentUpdateFullDefinition);

                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed create patch management instance");
                    goto Label_LeaveInitFunction;
                }

                // a_bIsLandetroAgentSetToProxy is passed straight through by reference, so the
                // caller sees whatever SetRelayServerValues writes.
                l_oError = SetPatchManagementRelayServer(a_szRelayServerAddress, a_iRelayServerPort, a_bDownloadPatchesFromInternet, ref a_bIsLandetroAgentSetToProxy);

                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to set patch management relay server"));
                    goto Label_LeaveInitFunction;
                }
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            Label_LeaveInitFunction:
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_oError;
        }

        /// <summary>
        /// Adds logging of the address and port on failure; it calls into
        /// m_pPatchManagementInterface, so init must have assigned it first.
        /// </summary>
        protected Error SetPatchManagementRelayServer(string a_szRelayServerAddress, int a_iRelayServerPort, bool a_bDownloadPatchesFromInternet, ref bool a_bIsLandetroAgentSetToProxy)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();

            try
            {
                l_oError = m_pPatchManagementInterface.SetRelayServerValues(a_szRelayServerAddress, a_iRelayServerPort, a_bDownloadPatchesFromInternet, ref a_bIsLandetroAgentSetToProxy);

                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to set relay server values:\nRelay server address: {0}\nRelay server port: {1}", a_szRelayServerAddress, a_iRelayServerPort));
                    goto Label_LeaveSetPatchManagementRelayServer;
                }
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            Label_LeaveSetPatchManagementRelayServer:
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_oError;
        }

        public Error InvokePatchManagementUpdateDefinitions()
        {

            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();

            try
            {
                // Only the flag check is locked; the definition update runs outside the lock, so
                // StopCommandReceived is not blocked while it runs.
                lock (m_pSynchronizationObject)
                {
                    if (m_IsStopEventOccurred == true)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Stop Event occurred, aboard update definitions operation"));
                        // Leaving here returns the new Error unchanged, so an update skipped
                        // because of a stop reports success.
                        goto Label_LeaveUpdateDef;
                    }
                }

                Log4cplus.INFO_LogMessage("Start to update patch management definitions");
                l_oError = m_pPatchManagementInterface.LANDETROUpdateAgentDefinition();

                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to update patch management definitions");
                    goto Label_LeaveUpdateDef;
                }

                Log4cplus.INFO_LogMessage("Patch management definitions updated Successfully");
            }
            catch (Exception l_oException)
            {

                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            Label_LeaveUpdateDef:
            Log4cplus.DEBUG_LogMessage("Leave");
            
            return l_oError;
        }

        public Error InvokeScanMissingPatches(string a_szTargetSacnResultPath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();

            string l_szOperationStatus = null;

            try
            {

                lock (m_pSynchronizationObject)
                {
                    if (m_IsStopEventOccurred == true)
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Stop Event occurred, aboard scan missing patches operation"));
                        goto Label_LeaveMissingPatches;
                    }
                }

                Log4cplus.INFO_LogMessage(string.Format("Start to scan for missing patches, Target result file path {0}", a_szTargetSacnResultPath));
                // The scan writes its result to the given path; l_szOperationStatus returns extra
                // text, which is logged persistently only when it is non-empty.
                l_oError = m_pPatchManagementInterface.ScanForPatch(a_szTargetSacnResultPath, ref l_szOperationStatus);

                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to scan for missing patches, Target result file path {0}", a_szTargetSacnResultPath));
                    goto Label_LeaveMissingPatches;
                }

                Log4cplus.INFO_LogMessage(string.Format("The Scan for missing patches operation completed, Target result file path {0}", a_szTargetSacnResultPath));

                if (string.IsNullOrEmpty(l_szOperationStatus) == false)
                {
                    Log4cplus.Persistent_LogMessage(string.Format("Info: Additional scan information: {0}", l_szOperationStatus));
                }
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            Label_LeaveMissingPatches:
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_oError;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                // Nulling after Dispose makes repeated calls, including the finalizer's, skip this
                // block.
                if (m_pPatchManagementInterface != null)
                {
                    m_pPatchManagementInterface.Dispose();
                    m_pPatchManagementInterface = null;
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Patch Management, Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
            }

            Log4cplus.DEBUG_LogMessage("Exit");
        }

        #endregion IDisposable Members

        #region INamePipeCommunicationControlInterface Members

        public Error StopCommandReceived()
        {

            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();

            try
            {
                
                // Before init has created the interface there is nothing to stop, so the flag
                // stays unset and later operations are not blocked.
                if (m_pPatchManagementInterface == null)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Patch Management, The Patch Management Interface object was not Initialized"));
                    goto Label_LeaveStopCommandReceived;
                }

                lock (m_pSynchronizationObject)
                {
                    // Set first so an operation that has not started yet sees the stop and skips;
                    // StopScan is then aimed at a scan already running.
                    m_IsStopEventOccurred = true;
                }
                m_pPatchManagementInterface.StopScan();
                Log4cplus.INFO_LogMessage(string.Format("Patch Management, Send stop scan command to the LANDETRO agent"));
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            Label_LeaveStopCommandReceived:
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_oError;
        }

        #endregion INamePipeCommunicationControlInterface Members
    }
}
