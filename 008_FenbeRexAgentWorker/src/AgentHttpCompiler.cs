/*
 * Turns request strings from the server into command dictionaries and hands them to the
 * message-queue manager. The constructor builds an empty map from request name to visitor factory
 * and an array of every eServerRequests name. Init must then be called once to fill the map,
 * because a second call hits a duplicate key. HandleMessage reads the payload string from the
 * KeyValueConnSource and has HttpServerMessagePaser parse it into a fresh DictionaryGuard, using
 * the known names. It then passes that dictionary and the SSL flag to
 * HandleHttpCompilerCommandMsgQ on HandleAgentMsgQMgr. Errors are logged and returned as false,
 * except in the constructor and OnClose, which throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using FenbeRex.AgentWorker.Common;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
using FenbeRex.AgentWorker.Network;
using FenbeRex.AgentWorker.Visitors;
using FenbeRex.AgentWorker.VisitorsRequests;

namespace FenbeRex.AgentWorker
{
    public class AgentHttpCompiler : AgentCompilerBase
    {
        #region CTor / DTor

        public AgentHttpCompiler(ref AgentConnectionMgr ConneMgr) : base(ref ConneMgr)
        {
            m_ServerReq2VisitorFactotyInst = new Dictionary<string, object>();
            // GetValues returns one entry per declared member, so the array gets one slot for each
            // member.
            int LenOfServerRequests = Enum.GetValues(typeof(eServerRequests)).Length;
            m_ServerRequestsArr = new string[LenOfServerRequests];

            // Each index is cast back to the enum and named, which gives member names only when
            // members are numbered 0, 1, 2 and so on with no gaps. For members A=0, B=1 and C=5
            // the array would hold "A", "B" and "2", because ToString on an undefined value gives
            // its number.
            for (int iIndex = 0; iIndex < (int)LenOfServerRequests; ++iIndex)
            {
                eServerRequests l_eServerReqItem = (eServerRequests)iIndex;
                m_ServerRequestsArr[iIndex] = l_eServerReqItem.ToString();
            }

            eServerRequests l_eServerRequestItem = eServerRequests.broadcast;
            Enum.GetName(typeof(eServerRequests), l_eServerRequestItem);
        }//end method
        #endregion

        #region Visitors for server requests

        /// <summary>
        /// Each key is the enum member's name, the same strings as in m_ServerRequestsArr. Each
        /// value is a new FactoryNoSingleton for one visitor type, stored as object, so a reader
        /// has to cast it back to the right generic type.
        /// </summary>
        public bool PopulateServerReqVistorFactory()
        {
            try
            {
                // Adding through ICollection of KeyValuePair takes whole pairs. The Dictionary
                // still throws ArgumentException when a key is already present, and the catch
                // turns that into false while the pairs added before it stay in the map.
                ICollection<KeyValuePair<string, object>> serverReq2VisitorFactoty = this.ServerReq2VisitorFactotyInst;

                KeyValuePair<string, object> keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.Inventory.ToString(), new FactoryNoSingleton<InventoryRequestVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.RemoteAccess.ToString(), new FactoryNoSingleton<RemoteControlVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.monitoring.ToString(), new FactoryNoSingleton<MonitoringRequestVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.Chat.ToString(), new FactoryNoSingleton<ChatRequestVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.broadcast.ToString(), new FactoryNoSingleton<BroadcastRequestVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.Upgrade.ToString(), new FactoryNoSingleton<UpgradeRequestVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.reportSessions.ToString(), new FactoryNoSingleton<ReportSessionRequestVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.getRedirect.ToString(), new FactoryNoSingleton<FenbeRex.AgentWorker.Visitors.ServerRedirectVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                // DisableAsset and EnableAsset both map to DisableEnableAsset, each through its
                // own factory instance, so both requests produce the same visitor type.
                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.DisableAsset.ToString(), new FactoryNoSingleton<DisableEnableAsset>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.EnableAsset.ToString(), new FactoryNoSingleton<DisableEnableAsset>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                // PatchPolicySettings, ScheduledRefreshPatchesList and removePolicySettings
                // likewise share PatchManagementVisitor, while relayPatchManagementSettings gets
                // PatchManagementRelayServer.
                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.PatchPolicySettings.ToString(), new FactoryNoSingleton<PatchManagementVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.relayPatchManagementSettings.ToString(), new FactoryNoSingleton<PatchManagementRelayServer>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.ScheduledRefreshPatchesList.ToString(), new FactoryNoSingleton<PatchManagementVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.removePolicySettings.ToString(), new FactoryNoSingleton<PatchManagementVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.rdsRedirect.ToString(), new FactoryNoSingleton<RDSRedirectVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.forceFlip.ToString(), new FactoryNoSingleton<ForceFlipToFenbeRexServer>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.getAgentLogs.ToString(), new FactoryNoSingleton<SendLogsToServerVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.changeAgentSettings.ToString(), new FactoryNoSingleton<DynamicConfigurationVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.runCommand.ToString(), new FactoryNoSingleton<RunExecutableCommandVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.EmbeddedServiceStatus.ToString(), new FactoryNoSingleton<EmbeddedServicesVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.StartTeamViewerEmbeddedService.ToString(), new FactoryNoSingleton<TeamViewerVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.startAttendedTeamViewerSession.ToString(), new FactoryNoSingleton<AttendedTeamViewerVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.getAgentWindowsLogs.ToString(), new FactoryNoSingleton<AiVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);

                // This is the last of 24 entries; an enum member without an entry here has no
                // factory in the map.
                keyValServerName2VisitorFacProducer
                    = new KeyValuePair<string, object>(eServerRequests.updateAccountId.ToString(), new FactoryNoSingleton<UpdateAccountIdVisitor>());
                serverReq2VisitorFactoty.Add(keyValServerName2VisitorFacProducer);
            }
            catch (Exception e)
            {
                // Any failure, such as a duplicate key from a second Init or a null map, ends
                // population at that point and returns false.
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}",
                                             System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                                             e.Message));
                return false;
            }

            return true;
        }
        #endregion

        #region Message Handling

        public override bool HandleMessage(ref KeyValueConnSource pKeyValueConnSource)
        {
            bool bWasRequestSuccess = true;
            Log4cplus.DEBUG_LogMessage(String.Format("Enter"));

            try
            {              
                IncomingMessageMethod eMethod = pKeyValueConnSource.KeyNameValue.Key;
                // The cast throws InvalidCastException for a payload that is not a string, and the
                // catch reports it as false. A null payload passes the cast and is rejected below
                // as empty.
                string DevicesOperationStr = (string)pKeyValueConnSource.KeyNameValue.Value;
                // An empty or null payload logs an error and returns false without parsing or
                // dispatching anything.
                if (true != bWasRequestSuccess || string.IsNullOrEmpty(DevicesOperationStr))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: pKeyValConnSource failed"));
                    bWasRequestSuccess = false;
                }
                else
                {
                    // The incoming method is logged as its numeric value.
                    Log4cplus.DEBUG_LogMessage(String.Format("Message recieved from {0} Required device operation {1}/n", (int)eMethod, DevicesOperationStr));

                    // The SSL flag from the connection source is passed unchanged to the queue
                    // manager.
                    bWasRequestSuccess = PrepareDeviceOperationCommands(ref DevicesOperationStr, pKeyValueConnSource.GetMessagesUsingSSL);
                }
            }
            catch (Exception e)
            {

                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}",
                                             System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                                             e.Message));
                bWasRequestSuccess = false;
            }

            Log4cplus.DEBUG_LogMessage(String.Format("Leave"));
            return bWasRequestSuccess;
        }

        /// <summary>
        /// Returns true once the dispatch call returns, because the queue manager's result is not
        /// passed on. HandleMessage therefore returns false only for empty payloads and exceptions.
        /// The ref string is not reassigned.
        /// </summary>
        private bool PrepareDeviceOperationCommands(ref string DevicesOperationStr, bool a_bMessagesReachedFromSSL)
        {
            HttpServerMessagePaser pServerMessagePaser = new HttpServerMessagePaser();

            // A new DictionaryGuard is made for each message, so commands from one request do not
            // mix with an earlier one.
            pServerMessagePaser.DictionaryGuard = new DictionaryGuard<string, string>();
            // m_ServerRequestsArr supplies the request names given to the parser, which is why the
            // constructor builds it before any message can arrive.
            pServerMessagePaser.ParseServerClAddToDicGuard(DevicesOperationStr, m_ServerRequestsArr);

            // The method group converts to the private delegate type because its signature
            // matches: it takes a ref DictionaryGuard and a bool and returns bool.
            ActivCompilerCommandDelegate activeCompilerCommandFunc = CSingleton<HandleAgentMsgQMgr>.CreateInstance().HandleHttpCompilerCommandMsgQ;
            InvokeDelegateFunction(new ActivCompilerCommandDelegate(activeCompilerCommandFunc), ref pServerMessagePaser, a_bMessagesReachedFromSSL);

            return true;
        }

        private bool InvokeDelegateFunction(ActivCompilerCommandDelegate pDelgateFunc, ref HttpServerMessagePaser pServerMessagePaser, bool a_bMessagesReachedFromSSL)
        {
            // The dictionary is copied into a local because C# cannot pass a property by ref. If
            // the callee reassigns the reference, the parser's own DictionaryGuard property keeps
            // the old one.
            DictionaryGuard<string, string> pDictionaryGuard = pServerMessagePaser.DictionaryGuard;
            return pDelgateFunc.Invoke(ref pDictionaryGuard, a_bMessagesReachedFromSSL);
        }
        #endregion

        #region indirect Callers interfaces

        #region ActivCompilerCommandFunc

        /// <summary>
        /// Any queue-manager entry point must match this signature to be dispatched here; because
        /// it is private, it cannot be named outside this class.
        /// </summary>
        private delegate bool ActivCompilerCommandDelegate(ref DictionaryGuard<string, string> CommandLineDictionary, bool a_bMessagesReachedFromSSL);
        #endregion
        #endregion


        #region AgentCompilerBase Interface Implementation

        /// <summary>
        /// Closing through this compiler throws instead of returning false.
        /// </summary>
        public override bool OnClose(ref KeyValueConnSource pKeyValConnSource)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool Init()
        {
            bool bWasRequestSuccess = true;

            try
            {
                Log4cplus.DEBUG_LogMessage(String.Format("Enter"));

                // If population fails, the map is left partly filled and the failure is reported
                // as false, not thrown.
                bWasRequestSuccess = PopulateServerReqVistorFactory();
                if (!bWasRequestSuccess)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed in PopulateServerReqVistorFactory"));
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1})",
                                             System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                                             e.Message));
                bWasRequestSuccess = false;
            }
            Log4cplus.DEBUG_LogMessage(String.Format("Leave"));
            return bWasRequestSuccess;
        }


        #endregion

        /// <summary>
        /// The public setter can replace the map. Setting it to null before Init makes the first
        /// Add throw NullReferenceException, which PopulateServerReqVistorFactory reports as false.
        /// </summary>
        public Dictionary<string, object> ServerReq2VisitorFactotyInst
        {
            get { return m_ServerReq2VisitorFactotyInst; }
            set { m_ServerReq2VisitorFactotyInst = value; }
        }


        /// <summary>
        /// Request names indexed by enum value, built once in the constructor and read for every
        /// parsed message.
        /// </summary>
        private string[] m_ServerRequestsArr;
        private Dictionary<string, object> m_ServerReq2VisitorFactotyInst;
    }
}
