/*
 * Connects internal agent messages to the shared message-queue manager that CSingleton returns.
 * Enqueue and Dequeue pass the caller's KeyValueConnSource to that manager by ref and return true
 * without checking its result. Init reads the server configuration, initializes MessageFunctions,
 * registers one InternalMessagesCompiler under INTERNAL_MESSAGES, and keeps a copy of the login
 * information. A failure at any of these steps makes Init return false and skips the steps after
 * it. HandleMessage is not supported and throws on every call.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.ZendaNex;
using FenbeRex.AgentWorker.Compilers;
namespace FenbeRex.AgentWorker.Network
{
    /// <summary>
    /// Derives from HandleAgentNetworkMessages and overrides its Enqueue, Dequeue and HandleMessage
    /// members.
    /// </summary>
    public class GetInternalMessages : HandleAgentNetworkMessages
    {
        loginInformationType m_LoginInformation;
        HandleAgentMsgQMgr m_opAgentMsgHandler;
        /// <summary>
        /// Starts as an empty configuration and is replaced only when Init reads the server
        /// configuration successfully.
        /// </summary>
        CurrentServerRDSConf m_pFenbeRexServerConf = new CurrentServerRDSConf();
        AgentConnectionMgr m_opConnMgr;
        private bool m_bInit;

        /// <summary>
        /// Dequeues the specified p key value conn source.
        /// </summary>
        /// <param name="pKeyValConnSource">The p key value conn source.</param>
        /// <returns></returns>
        public override bool Dequeue(ref KeyValueConnSource pKeyValConnSource)
        {

            Log4cplus.DEBUG_LogMessage("Enter");

            // The queue manager's return value is ignored, so true is returned whether or not
            // anything was dequeued into pKeyValConnSource.
            CSingleton<HandleAgentMsgQMgr>.CreateInstance().Dequeue(ref pKeyValConnSource);

            Log4cplus.DEBUG_LogMessage("Leave");

            return true;
        }
        /// <summary>
        /// Handles the message.
        /// </summary>
        /// <param name="sReadMessage">The read message.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">The method or operation is not implemented.</exception>
        public override bool HandleMessage(ref Object sReadMessage)
        {
            // Any caller that reaches this method gets an exception, never a result.
            throw new System.Exception("The method or operation is not implemented.");

        }
        /// <summary>
        /// Enqueues the specified p key value conn source.
        /// </summary>
        /// <param name="pKeyValConnSource">The p key value conn source.</param>
        /// <returns></returns>
        public override bool Enqueue(ref  KeyValueConnSource pKeyValConnSource)
        {

            Log4cplus.DEBUG_LogMessage("Enter");

            // As with Dequeue, the outcome of the queue manager's Enqueue is not checked.
            CSingleton<HandleAgentMsgQMgr>.CreateInstance().Enqueue(ref pKeyValConnSource);

            Log4cplus.DEBUG_LogMessage("Leave");

            return true;

        }
        /// <summary>
        /// Inits the specified connection manager.
        /// </summary>
        /// <param name="pConnMgr">The connection manager.</param>
        /// <returns></returns>
        public bool Init(AgentConnectionMgr pConnMgr)
        {

            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRes = true;
            InternalMessagesCompiler l_oInternalMessagesCompiler = null;
            
            try
            {

                if (m_bInit)
                {
                    Log4cplus.INFO_LogMessage("Info: GetInternalMessages.Init already init");
                    goto L0;
                }

                m_opConnMgr = pConnMgr;

                ServerRDSUrlConfig FenbeRexServer = new ServerRDSUrlConfig();
                bool bIsAlreadyExist = false;
                // If the server configuration cannot be read, Init returns false without logging
                // an error.
                bRes = FenbeRexServer.ReadFenbeRexServerConfiguration(ref bIsAlreadyExist);
                if (!bRes)
                {
                    bRes = false;
                    goto L0;
                }
                m_pFenbeRexServerConf = FenbeRexServer.m_CurrentServerRDSConf;
                MessageFunctions pMessageFunctions = CSingleton<MessageFunctions>.CreateInstance();
                // bRes holds the false from MessageFunctions.Init, so this exit reports failure.
                bRes = pMessageFunctions.Init();
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed in  pMessageFunctions.Init"));
                    goto L0;
                }

                m_opAgentMsgHandler = CSingleton<HandleAgentMsgQMgr>.CreateInstance();

                // Registration happens only when no compiler is stored under INTERNAL_MESSAGES;
                // the new compiler is built from the connection manager passed in by ref.
                if (!m_opAgentMsgHandler.AgentCompiler.ContainsKey(IncomingMessageMethod.INTERNAL_MESSAGES))
                {

                    l_oInternalMessagesCompiler = new InternalMessagesCompiler(ref pConnMgr);

                    if (!l_oInternalMessagesCompiler.Init())
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed l_oInternalMessagesCompiler.Init");
                        // A failed compiler Init is reported to the caller as failure.
                        bRes = false;
                        goto L0;

                    }
                    m_opAgentMsgHandler.AgentCompiler.Add(IncomingMessageMethod.INTERNAL_MESSAGES, l_oInternalMessagesCompiler);

                }
                else
                {
                    // A compiler that is already registered is logged as an error, but Init still
                    // returns true and still stores the login information.
                    Log4cplus.ERROR_LogMessage(String.Format("Error: trying to add compiler that already exists: {0} ", IncomingMessageMethod.INTERNAL_MESSAGES.ToString()));
                }

                m_LoginInformation = pMessageFunctions.LoginInformationType;

                // The label sits inside the try block, so normal runs return from here; the Leave
                // log and return after the catch are reached only after an exception.
                L0:
                {
                    Log4cplus.DEBUG_LogMessage("Leave");
                    return bRes;

                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;

        }

    }
}
