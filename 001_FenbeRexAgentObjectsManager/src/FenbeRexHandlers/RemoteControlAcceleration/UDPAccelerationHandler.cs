/*
 * Listens on a UDP port taken from this handler's config entry and answers two plain-text
 * commands. Init reads the "updport" property, Start binds a UdpClient and posts an asynchronous
 * receive, and each completed receive goes to HandlerMessage before the next receive is posted.
 * "wakeupflag" is forwarded through Notify as SAHW_REMOTE_CONTROL, and "version" sends the agent
 * version back to the sender. If a callback arrives for a receive that has not completed, a helper
 * thread running Run waits on either that receive or m_oStopEvent. Stop closes the client, signals
 * and joins the helper thread, and Dispose calls Stop; the expected call order is Init, Start,
 * Stop.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.RemoteControlAcceleration
{
    class UDPAccelerationHandler : Handler, IDisposable
    {
        /// <summary>
        /// Compared with the property name after ToLower, so a configured name such as "UpdPort"
        /// also matches.
        /// </summary>
        protected const string UPD_PORT_PROPERTY_NAME = "updport";
        protected bool m_bIsInstall;
        /// <summary>
        /// -1 means not yet read. ReadUPDValues reports the port as missing if the value is still
        /// -1 after the scan, and that includes a configured value of "-1".
        /// </summary>
        protected int m_iUpdPort = -1;
        protected UdpClient m_oUdpServer;
        /// <summary>
        /// The same delegate is passed to every BeginReceive, so each completion lands in
        /// UdpAcceptCallBack whether it was posted from there, from Run, or from StartUdpServer.
        /// </summary>
        protected AsyncCallback m_oAsyncCallBack;
        protected Thread m_UDPAccelerationThread;
        /// <summary>
        /// Created unsignaled in the constructor. Because it is an AutoResetEvent, one Set releases
        /// one waiter and then resets itself.
        /// </summary>
        protected AutoResetEvent m_oStopEvent;
        /// <summary>
        /// Loop condition for Run. Run clears it after handling one receive or seeing the stop
        /// event, and Stop clears it before signalling.
        /// </summary>
        protected bool m_IsThreadWork;

        public  UDPAccelerationHandler()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_oStopEvent = new AutoResetEvent(false);
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Scans every property. A later valid "updport" overwrites an earlier one, while an empty
        /// or non-numeric one stops the scan with its own error code. An empty list leaves the port
        /// at -1, which gives the not-exists code.
        /// </summary>
        protected eSAEnumerationsError ReadUPDValues(HandlerConfig a_pHandlerConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;
            foreach (HandlerProperty oElement in a_pHandlerConfig.HandlerPropertyList)
            {

                if (oElement.Name.ToLower() == UPD_PORT_PROPERTY_NAME)
                {

                    if (oElement.value == null || oElement.value.Length == 0)
                    {
                        eErr = eSAEnumerationsError.SAHW_UPD_PORT_VALUE_NOT_EXISTS;
                        Log4cplus.ERROR_LogMessage("Error the upd port  value not exists");
                        break;
                    }


                    // TryParse writes 0 on failure. For example, "80a" leaves m_iUpdPort at 0, so
                    // the -1 check below keeps the not-a-number code. No range is checked here; a
                    // value outside 0 to 65535 makes the UdpClient constructor in StartUdpServer
                    // throw, and that method then returns false.
                    if (!int.TryParse(oElement.value, out m_iUpdPort))
                    {
                        eErr = eSAEnumerationsError.SAHW_UPD_PORT_VALUE_NOT_NUMBER;
                        Log4cplus.ERROR_LogMessage("Error the upd port  value not a number");
                        break;
                    }

                }

            }

            if (m_iUpdPort == -1)
            {
                eErr = eSAEnumerationsError.SAHW_UPD_PORT_VALUE_NOT_EXISTS;
                Log4cplus.ERROR_LogMessage("Error the upd port  value not exists");
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
        }

        protected bool StartUdpServer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRet = true;
            try
            {
                // Binding happens in the constructor, so a port already in use or out of range
                // fails here and lands in the catch. Port 0 lets the system pick a free port.
                m_oUdpServer = new UdpClient(m_iUpdPort);
                m_oAsyncCallBack = new AsyncCallback(UdpAcceptCallBack);
                // The state argument is null, so the callback reaches the client through the
                // m_oUdpServer field.
                m_oUdpServer.BeginReceive(m_oAsyncCallBack, null);
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception happened when try to Start the udp server,System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                bRet = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }

        /// <summary>
        /// Completion of one receive: handles the datagram, then posts the next receive. The next
        /// receive is posted only after HandlerMessage returns, so datagrams are handled one at a
        /// time. If EndReceive or HandlerMessage throws, the catch posts the next receive while the
        /// client still exists. Closing the client in Stop nulls m_oUdpServer,
        /// which makes the final callback a no-op.
        /// </summary>
        protected void UdpAcceptCallBack(IAsyncResult a_pResult)
        {
            
            Log4cplus.DEBUG_LogMessage("Enter");
            byte[] buffer = null;
            IPEndPoint remoteEndpoint = null;
            bool bNeedReceive = false;
            try
            {
                if (m_oUdpServer != null)
                {
                    if (a_pResult.IsCompleted)
                    {
                        // Set before EndReceive, so an exception from EndReceive or HandlerMessage
                        // lets the catch repost the receive. It is cleared only after the next
                        // BeginReceive has been posted.
                        bNeedReceive = true;
                        buffer = m_oUdpServer.EndReceive(a_pResult, ref remoteEndpoint);
                        HandlerMessage(buffer,remoteEndpoint);
                        m_oUdpServer.BeginReceive(m_oAsyncCallBack, null);
                        bNeedReceive = false;

                    }
                    else
                    {
                        Log4cplus.DEBUG_LogMessage("if we got here: Dana assumption that UDP message is never blocked is wrong!!!!!");
                        // Hands the still-pending result to Run on a new thread instead of
                        // blocking the callback. Run either finishes this receive and reposts, or
                        // exits on the stop event.
                        m_UDPAccelerationThread = new Thread(new ParameterizedThreadStart(Run));
                        m_IsThreadWork = true;
                        m_UDPAccelerationThread.Start(a_pResult);
                    }

                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                // Copied to a local so the null check and the BeginReceive call use the same
                // reference even if Stop nulls the field meanwhile.
                UdpClient oServer = m_oUdpServer;
                if (bNeedReceive && oServer != null)
                {
                    try
                    {
                        oServer.BeginReceive(m_oAsyncCallBack, null);
                    }
                    catch (Exception ex)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                    }
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");            
        }

        /// <summary>
        /// WaitAny returns 0 when the receive completes and 1 when the stop event is set. The
        /// timeout of int.MaxValue milliseconds (about 24.8 days) returns WaitHandle.WaitTimeout,
        /// which matches neither case, so the loop waits again while m_IsThreadWork is still true.
        /// </summary>
        protected void Run(object obj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            IAsyncResult pAsync = (IAsyncResult)obj;
            byte[] buffer = null;
            IPEndPoint remoteEndpoint = null;
            WaitHandle[] waitHandles = new WaitHandle[2];
            waitHandles[0] = pAsync.AsyncWaitHandle;
            waitHandles[1] = m_oStopEvent;
            int rc = 0;
            do
            {
                try
                {
                    rc = WaitHandle.WaitAny(waitHandles, int.MaxValue);
                    switch (rc)
                    {
                        case 0:
                            buffer = m_oUdpServer.EndReceive(pAsync, ref remoteEndpoint);
                            HandlerMessage(buffer, remoteEndpoint);
                            // Reposting here keeps the receive chain going from the helper thread,
                            // in the same way the callback does.
                            m_oUdpServer.BeginReceive(m_oAsyncCallBack, null);
                            m_IsThreadWork = false;
                            break;
                        case 1:
                            m_IsThreadWork = false;
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred System Error{0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                }
               
            }
            while (m_IsThreadWork);
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// The whole datagram is decoded as ASCII and compared in lower case, so "WAKEUPFLAG"
        /// matches, but trailing spaces or a newline do not. Unmatched text is logged and ignored,
        /// and exceptions are caught here so the caller goes on to post the next receive.
        /// </summary>
        protected void HandlerMessage(byte[] a_pBuffer, IPEndPoint a_pAddressesSource)
        {
            string strMessage = null;
            string strValue = null;
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                strMessage = Encoding.ASCII.GetString(a_pBuffer);
                Log4cplus.INFO_LogMessage(string.Format("Udp Message: {0}", strMessage));
                switch (strMessage.ToLower())
                {
                    case "wakeupflag":
                        {
                            // Notify gets the text as received, before lowering.
                            object oParm = (object)strMessage;
                            Log4cplus.INFO_LogMessage("Notification about this event has been passed to worker");
                            Notify(eSAHWEventID.SAHW_REMOTE_CONTROL, ref oParm);
                        }
                        break;
                    case "version":
                        {
                            strValue = CSingleton<FenbeRex.ZendaNex.AgentConfiguration.AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;
                            Log4cplus.INFO_LogMessage(string.Format("The Agent version: {0}", strValue));
                            a_pBuffer = Encoding.ASCII.GetBytes(strValue);
                            // The reply goes through m_oUdpServer to the endpoint filled in by
                            // EndReceive. If Stop has already nulled the field, the call throws
                            // and is caught below.
                            m_oUdpServer.Send(a_pBuffer, a_pBuffer.Length, a_pAddressesSource);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred in Processing udp message System Error{0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }


        #region Handler Member

        /// <summary>
        /// Looks up the entry by the class name. Enable == 0 gives the not-enabled warning, and
        /// m_bIsInstall is set only after the port is read, so a failed Init can be retried.
        /// </summary>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig config = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig pHandlerConfig;

            if (m_bIsInstall == true)
            {
                eErr = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
            }
            else
            {
                pHandlerConfig = ConfigurationHelper.FindHandler(nameof(UDPAccelerationHandler), config);
                if (pHandlerConfig == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Missing Handler from config file :{0}", nameof(UDPAccelerationHandler)));
                    eErr = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
                }
                else
                {

                    if (pHandlerConfig.Enable == 0)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Handler is not  enable :{0}", nameof(UDPAccelerationHandler)));
                        eErr = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_ENABLED;
                    }
                    else
                    {

                        eErr = this.ReadUPDValues(pHandlerConfig);

                        if (eErr != eSAEnumerationsError.SAHW_NO_ERR)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Error in read UPD Values,Error {0}", Enum.GetName(typeof(eSAEnumerationsError),eErr)));
                        }
                        else
                        {
                            m_bIsInstall = true;
                        }
                    }

                }
            }
         
            return eErr;
        }

        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;
            if (m_bIsInstall == false)
            {
                eErr = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
        }

        /// <summary>
        /// Calling Start again while a client exists returns true without binding a second socket.
        /// After Stop nulls the client, Start binds again because m_bIsInstall stays set.
        /// </summary>
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool isOk = true;
            if (!m_bIsInstall)
            {
                Log4cplus.ERROR_LogMessage("Error Handler is not install");
                isOk = false;
            }
            else if (m_oUdpServer != null)
            {
                Log4cplus.WARN_LogMessage("Warning: Udp Server is already started");
                isOk = true;
            }
            else if (!StartUdpServer())
            {
                Log4cplus.ERROR_LogMessage("Error Build The Udp Server");
                isOk = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return isOk;
        }

        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                if (m_oUdpServer != null)
                {
                    // The client is closed and nulled before the helper thread is signalled, so a
                    // callback that runs after this finds m_oUdpServer null.
                    m_oUdpServer.Close();
                    m_oUdpServer = null;
                }

                if (m_UDPAccelerationThread != null)
                {

                    m_IsThreadWork = false;
                    m_oStopEvent.Set();

                    // Waits up to 1000 ms for Run to leave its loop after the stop event, then
                    // falls back to Abort.
                    if (!m_UDPAccelerationThread.Join(1000))
                    {
                        Log4cplus.ERROR_LogMessage("Error The Thread UDP Acceleration Thread not Respond to stop Event");
                        m_UDPAccelerationThread.Abort();
                    }
                    m_UDPAccelerationThread = null;
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception happened when try to stop udp server,System Error{0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// No opcode is handled. Once installed, every call returns the unknown-type code and
        /// leaves pResultData untouched.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eErr = eSAEnumerationsError.SAHW_NO_ERR;


            if (m_bIsInstall == false)
            {
                eErr = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(string.Format("Error The handler {0} not install", nameof(UDPAccelerationHandler)));
            }
            else
            {
                Log4cplus.ERROR_LogMessage(string.Format("Unknown Type of  iOpcode: {0} in  Credential Providers", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                eErr = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return eErr;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Stop skips members that are already null, so Dispose after Stop does little beyond
        /// logging.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Stop();
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion
    }
}
