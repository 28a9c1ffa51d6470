/*
 * Implements the visitor interface for internal requests. Its one overload handles
 * InternalGetRemoteControl by decoding the element's handler data as ASCII and reading the server
 * configuration again. The bool it returns is whether that configuration read succeeded; any
 * exception is logged and turns the result into false.
 */
using FenbeRex.AgentWorker.Common;
using FenbeRex.AgentWorker.InternalVisitorRequest;
using System;
using System.Runtime.InteropServices;
using System.Text;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex;

namespace FenbeRex.AgentWorker.VisitorInternalRequest
{
    /// <summary>
    /// 
    /// </summary>
    public class VisitInternalRequestImpl : InternalRequestVisitorInfc
    {
        /// <summary>
        /// Visits the specified Internal Get RemoteControl
        /// </summary>
        /// <param name="InternalGetRC">The Remote Control Internal Request</param>
        /// <returns>true if success, false otherwise</returns>
        public bool Visit(InternalGetRemoteControl InternalGetRC)
        {
            bool bRes = true;
            // A default configuration, replaced only when the read below succeeds.
            CurrentServerRDSConf pFenbeRexServerConf = new CurrentServerRDSConf();
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                // If the element has no HwImplPostStructure, or its handler data is null, the next
                // lines throw and the catch returns false.
                HwImplPostStructure pHwImplPostStructure = InternalGetRC.HwImplPostStructure;
                // ASCII decoding turns any byte above 127 into '?'.
                string serializationResult = Encoding.ASCII.GetString(pHwImplPostStructure.m_HandlerData);
                string szFormatStr = string.Empty;

                ServerRDSUrlConfig FenbeRexServer = new ServerRDSUrlConfig();

                bool bIsAlreadyExist = false;
                // Visit's return value follows this call: false when the server configuration
                // cannot be read.
                bRes = FenbeRexServer.ReadFenbeRexServerConfiguration(ref bIsAlreadyExist);
                if (!bRes)
                {
                    bRes = false;
                }
                else
                {
                    pFenbeRexServerConf = FenbeRexServer.m_CurrentServerRDSConf;
                    if (!bRes)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in GetMsgRemoteAccess"));
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisitInternalRequestImpl"/> class.
        /// </summary>
        public VisitInternalRequestImpl()
        {


        }
    }
}
