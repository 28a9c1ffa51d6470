/*
 * Dispatches internal requests to visitor elements through a table that maps a request name to a
 * factory. Init must run first, because it fills the table. HandleMessage reads the action
 * description from the incoming post structure and looks it up in the table. On a match it creates
 * an element from that factory, hands it the structure and lets it accept a
 * VisitInternalRequestImpl visitor. Unknown names and exceptions are logged and returned as false
 * rather than thrown, while OnClose always throws.
 */
using System;

namespace FenbeRex.AgentWorker.Compilers
{
    using System.Collections.Generic;
    using Common;
    using InternalVisitorRequest;
    using FenbeRex.BelveRex;
    using FenbeRex.ZendaNex;
    using FenbeRex.ZendaNex.UnmanagedInterface;
    using VisitorInternalRequest;

    public class InternalMessagesCompiler : AgentCompilerBase
    {
        /// <summary>
        /// Keys are request names as produced by eInternalRequests ToString; values are factories
        /// stored as object and cast to IFactory only at dispatch time.
        /// </summary>
        private Dictionary<string, object> m_InternalReq2VisitorFactoty;

        public InternalMessagesCompiler(ref AgentConnectionMgr ConneMgr) : base(ref ConneMgr)
        {
            m_InternalReq2VisitorFactoty = new Dictionary<string, object>();
        }

        public override bool HandleMessage(ref KeyValueConnSource pKeyValConnSource)
        {
            bool bOpertionResult = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                VisitInternalRequestImpl pVisitInternalRequestImpl = new VisitInternalRequestImpl();
                Log4cplus.DEBUG_LogMessage("Enter");
                // The cast throws if the value is not a HwImplPostStructure, and the catch below
                // turns that into a false result.
                HwImplPostStructure PostStructObj = (HwImplPostStructure)pKeyValConnSource.KeyNameValue.Value;
                string InternalRequestDesc = PostStructObj.m_ActionDescription;
                bOpertionResult = InternalReq2VisitorFactoty.ContainsKey(InternalRequestDesc);
                if (!bOpertionResult)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Message recieved from server is not supported {0}",
                                                               InternalRequestDesc));
                }
                else
                {
                    // Create is called once per message, and the result must implement both
                    // InternalRequestElementAccept and InternalRequestElementFunctinality or one
                    // of these casts throws.
                    InternalRequestElementAccept pElementAccept = (InternalRequestElementAccept)((IFactory)InternalReq2VisitorFactoty[InternalRequestDesc]).Create();
                    ((InternalRequestElementFunctinality)pElementAccept).HwImplPostStructure = PostStructObj;
                    bOpertionResult = pElementAccept.accept(pVisitInternalRequestImpl);
                }
            }
            catch (Exception errEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                             System.Runtime.InteropServices.Marshal.GetLastWin32Error(), errEx.Message));
                bOpertionResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bOpertionResult;
        }

        public override bool OnClose(ref KeyValueConnSource pKeyValConnSource)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool Init()
        {
            bool bOpertionResult = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                bOpertionResult = PopulateServerReqVistorFactory();
                if (!bOpertionResult)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in PopulateServerReqVistorFactory"));
                }
            }
            catch (Exception errEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                             System.Runtime.InteropServices.Marshal.GetLastWin32Error(), errEx.Message));
                bOpertionResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bOpertionResult;
        }

        public bool PopulateServerReqVistorFactory()
        {
            KeyValuePair<string, object> pKeyValRemoteControlGetFactoy = new KeyValuePair<string, object>(
                eInternalRequests.RemoteControlGet.ToString(),
                new FactoryNoSingleton<InternalGetRemoteControl>());

            // Dictionary.Add throws on a duplicate key, so a second Init call throws here and Init
            // reports false through its catch.
            m_InternalReq2VisitorFactoty.Add(pKeyValRemoteControlGetFactoy.Key, pKeyValRemoteControlGetFactoy.Value);

            return true;
        }
        /// <summary>
        /// The setter replaces the whole table, so a replacement must already hold every factory
        /// HandleMessage is expected to find.
        /// </summary>
        public Dictionary<string, object> InternalReq2VisitorFactoty
        {
            get { return m_InternalReq2VisitorFactoty; }
            set { m_InternalReq2VisitorFactoty = value; }
        }
    }
}
