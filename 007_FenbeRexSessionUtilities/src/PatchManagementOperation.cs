using System;
using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject;

namespace FenbeRex.SessionUtilities
{
    /// <summary>
    /// "PatchManagementOperation &lt;pipe&gt;": serves the pipe the agent connects to (001
    /// PatchManagementNamePipeCommunicationThread), receives the request
    /// (PatchManagementNamePipeDataObject), prepares the patch agent with the request's relay
    /// settings, updates its definitions and scans for missing patches as asked
    /// (PatchManagementOperationEngine), and hands the request back with its ResultData when the
    /// agent next asks for the status. A ProcessExit from the agent stops the operation.
    /// </summary>
    class PatchManagementOperation
    {
        /// <summary>
        /// a_Args[1] is the pipe name. The exit code reports only a missing pipe, a failed receive
        /// or an exception; a failed operation is sent back in ResultData.ErrorDescription with
        /// eNoError.
        /// </summary>
        public static eExitCodes InvokePatchManagementOperation(string[] a_Args)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            eExitCodes l_eRetCode = eExitCodes.eNoError;
            Error l_oError = new Error();
            NamePipeCommunicationWrapper l_pNamePipeCommunicationWrapper = null;
            HandleNamePipeCommunicationThread<PatchManagementNamePipeDataObject> l_pCommunicationThread = null;
            PatchManagementOperationEngine l_pEngine = null;
            BaseNamePipeDataObject l_pMessage = null;
            PatchManagementNamePipeDataObject l_pRequest = null;
            // Created up front so each step can record its outcome before the result is sent.
            PatchManagementNamePipeResultData l_pResultData = new PatchManagementNamePipeResultData();
            bool l_bIsLandetroAgentSetToProxy = false;

            try
            {
                if (a_Args.Length < 2)
                {
                    Log4cplus.ERROR_LogMessage("Error missing Name Pipe in the command line  arguments.");
                    l_eRetCode = eExitCodes.eNamePipeNotSupplied;
                    goto Label_LeaveInvokePatchManagementOperation;
                }

                l_pNamePipeCommunicationWrapper = new NamePipeCommunicationWrapper();
                l_oError = l_pNamePipeCommunicationWrapper.Init(a_Args[1], typeof(PatchManagementNamePipeDataObject));
                if (l_oError.Success)
                {
                    l_oError = l_pNamePipeCommunicationWrapper.CreatePipeServer();
                }
                if (l_oError.Success)
                {
                    l_oError = l_pNamePipeCommunicationWrapper.ReceiveMessage(ref l_pMessage);
                }
                // The cast gives null for any other message type, so one check covers both a
                // failed receive and a wrong type.
                l_pRequest = l_pMessage as PatchManagementNamePipeDataObject;
                if (!l_oError.Success || l_pRequest == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to receive the patch management request from pipe {0}", a_Args[1]));
                    l_eRetCode = eExitCodes.eErrorInPatchManagementOperation;
                    goto Label_LeaveInvokePatchManagementOperation;
                }

                Log4cplus.INFO_LogMessage(string.Format("Info: Patch management request: update definitions {0}, scan missing patches {1}, result file {2}, relay server {3}:{4}, download patches from internet {5}",
                    l_pRequest.RunPatchManagementUpdateDefinitions, l_pRequest.RunPatchManagementScanMissingPatches, l_pRequest.TargetScanResultPath,
                    l_pRequest.PatchManagementRelayServerAddress, l_pRequest.PatchManagementRelayServerPort, l_pRequest.DownloadPatchesFromInternet));

                // From here the agent's status requests are answered while the operation runs.
                l_pEngine = new PatchManagementOperationEngine();
                l_pCommunicationThread = new HandleNamePipeCommunicationThread<PatchManagementNamePipeDataObject>();
                // The engine is the control interface, so a ProcessExit from the agent reaches the
                // engine.
                l_oError = l_pCommunicationThread.Init(l_pNamePipeCommunicationWrapper, l_pEngine);
                if (!l_oError.Success)
                {
                    Log4cplus.WARN_LogMessage("Warning: The exit event of the session utilities is not available, the agent's status requests still end the exchange");
                }
                // Started before init so status requests and ProcessExit are served during the
                // long operation.
                l_oError = l_pCommunicationThread.Start();

                l_oError = l_pEngine.init(l_pRequest.PatchManagementRelayServerAddress, l_pRequest.PatchManagementRelayServerPort,
                                          l_pRequest.DownloadPatchesFromInternet, ref l_bIsLandetroAgentSetToProxy);
                // Recorded even when init fails.
                l_pResultData.IsLandetroAgentSetToProxy = l_bIsLandetroAgentSetToProxy;

                // Each step runs only when asked for and when everything before it succeeded; a
                // failed update skips the scan. Succeeded flags are set only for steps that ran.
                if (l_oError.Success && l_pRequest.RunPatchManagementUpdateDefinitions)
                {
                    l_oError = l_pEngine.InvokePatchManagementUpdateDefinitions();
                    l_pResultData.IsPatchManagementUpdateDefinitionsSucceeded = l_oError.Success;
                }

                if (l_oError.Success && l_pRequest.RunPatchManagementScanMissingPatches)
                {
                    l_oError = l_pEngine.InvokeScanMissingPatches(l_pRequest.TargetScanResultPath);
                    l_pResultData.IsPatchManagementScanMissingPatchesSucceeded = l_oError.Success;
                }

                // l_oError holds the failure of whichever step ran last: init, update or scan.
                if (!l_oError.Success)
                {
                    l_pResultData.ErrorDescription = l_oError.FenbeRexErrorDescription;
                    Log4cplus.ERROR_LogMessage(string.Format("Error: The patch management operation failed: {0}", l_pResultData.ErrorDescription));
                }

                l_pRequest.ResultData = l_pResultData;
                // Set on every path that got past the receive without an exception; after an
                // exception no response is set.
                l_pCommunicationThread.ClientResponse = l_pRequest;
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
                l_eRetCode = eExitCodes.eErrorInPatchManagementOperation;
            }

            Label_LeaveInvokePatchManagementOperation:
            try
            {
                if (l_pCommunicationThread != null)
                {
                    // Waits until the agent has taken the result.
                    l_pCommunicationThread.Dispose();
                }
                // Disposed after the thread, which holds it as its control interface; the wrapper,
                // used by both, goes last.
                if (l_pEngine != null)
                {
                    l_pEngine.Dispose();
                }
                if (l_pNamePipeCommunicationWrapper != null)
                {
                    l_pNamePipeCommunicationWrapper.Dispose();
                }
            }
            catch (Exception l_oException)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), l_oException.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_eRetCode;
        }
    }
}
