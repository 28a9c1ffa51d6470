/*
 * Obtains a server log ID through one blocking request-and-wait. Init stores the target handler,
 * an action name and the caller's stop event. GetServerLogID then puts the account and machine ID
 * into a URL tail and hands a post request to the handler through Notify, with ServerLogIDResponse
 * as the completion callback. It waits up to 30 seconds for that callback to signal. The callback
 * stores the server's string and sets the response event, and ServerLogID turns that string into
 * an int. Dispose clears the stored references and the initialised flag, so Init can run again.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Helpers
{
    /// <summary>
    /// The Helper object for retrieving server log id
    /// </summary>
    class ServerLogHelper : IDisposable
    {
        //fields
        protected string m_szServerLogID;
        /// <summary>
        /// Handler that performs the post. Init supplies it, and it is used only through Notify.
        /// </summary>
        protected Handler m_pTagetHandle;
        protected string m_szHandleName;
        protected AutoResetEvent m_pStopEvent;
        protected AutoResetEvent m_ServerLogIDEvent; //will be set after the m_szServerLogID will have valid value
        /// <summary>
        /// A second Init is ignored while this is true, and only Dispose clears it.
        /// </summary>
        protected bool m_bIsInitialized;

        public ServerLogHelper()
        {
            // Created once here rather than in Init, so it survives Dispose and is reused if the
            // object is initialised again.
            this.m_ServerLogIDEvent = new AutoResetEvent(false);
        }

        public Error Init(Handler a_pTagetHandle, string a_szHandleName, AutoResetEvent a_pStopEvent)
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            Error error = new Error();
            // Initialising again keeps the first handler, name and stop event, and still returns
            // success.
            if (this.m_bIsInitialized)
            {
                Log4cplus.DEBUG_LogMessage("The object already initialized");
            }
            else
            {
                this.m_bIsInitialized = true;
                this.m_szHandleName = a_szHandleName;
                this.m_pTagetHandle = a_pTagetHandle;
                this.m_pStopEvent = a_pStopEvent;
                this.m_szServerLogID = null; // make sure
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return error;
        }

        /// <summary>
        /// Retrieve the server log id from  server
        /// </summary>
        /// <param name="a_szServletName">A servlet name</param>
        /// <returns></returns>
        public Error GetServerLogID(string a_szServletName)
        {

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            Error error = new Error();

            Object oData = null;

            string szUrlTail = null;
            AgentConfig oAgentConfig = null;
            IMachineID pIMachineID = null;

            try
            {

                // Without Init, the error is returned and no request is sent.
                if (!this.m_bIsInitialized)
                {
                    error.SetError(0, " Object was not Initialized");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                }
                else
                {
                    // Example: account A7 and machine ID 42 give the tail
                    // ?accountID=A7&computerID=42.
                    oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                    pIMachineID = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();

                    //build the UrlTail "?accountID="+szAccount+"&computerID="+szComputerId;
                    szUrlTail = String.Format("?accountID={0}&computerID={1}", oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account, pIMachineID.MachineID);

                    //HandlerPackData post information class
                    ObjectManagerHelper.HandlerPostInformationData oHandlerPostInformationData = new ObjectManagerHelper.HandlerPostInformationData();
                    oHandlerPostInformationData.ActionDescription = this.m_szHandleName;
                    oHandlerPostInformationData.HandlerData = null;
                    oHandlerPostInformationData.ServletName = a_szServletName;
                    oHandlerPostInformationData.GetServerResp = true;
                    // ServerLogIDResponse is attached as the completion callback. It is the only
                    // code that sets the response event.
                    oHandlerPostInformationData.PostFinalizeOperationDelegate += new FenbeRex.ZendaNex.PostFinalizeOperationDelegate(this.ServerLogIDResponse);
                    oHandlerPostInformationData.UrlTail = szUrlTail;
                    oHandlerPostInformationData.ForceSendRequestInDisableAgentState = false;

                    oData = oHandlerPostInformationData;
                    // post data to server through the targer handler
                    this.m_pTagetHandle.Notify(FenbeRex.BelveRex.eSAHWEventID.SAHW_GET_SERVER_LOG_ID, ref oData);

                    // The caller blocks here. A response signalled before this wait starts is not
                    // lost, since the auto-reset event stays set until a waiter takes it.
                    error = WaitForLogID();
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to wait For LogID response");
                    }
                }
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return error;
        }
        /// <summary>
        /// Wait For LogID response
        /// </summary>
        /// <returns></returns>
        protected Error WaitForLogID()
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            Error error = new Error();
            int iEventDescriptor = 0;

            try
            {
                //must pass WaitHandle array - hence the new WaitHandle[]
                //30 sec timeout
                iEventDescriptor = WaitHandle.WaitAny(new WaitHandle[] { this.m_pStopEvent, this.m_ServerLogIDEvent }, 30000);
                switch (iEventDescriptor)
                {
                    case 0: //stop event
                        error.SetError(0, "Stop event received");
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        break;
                    case 1://message event
                        Log4cplus.INFO_LogMessage(String.Format("Server Log ID :{0}", this.m_szServerLogID));
                        break;

                    default: //timeout
                        error.SetError(0, "Timeout when Received server log id");
                        Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                        break;
                }

                //m_szServerLogID can be null, when  reach timeout
                if (String.IsNullOrEmpty(this.m_szServerLogID))
                {
                    // This check runs after every case, so a stop or a timeout also fails it. A
                    // response that carried an empty string fails here too.
                    error.SetError(0, "Failed to  received server log id");
                    Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
                }

            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return error;
        }

        /// <summary>
        /// A call back pass to the PackDataSender for sending data to server
        /// The internal interface is HandlerPostInformationData 
        /// </summary>
        /// <param name="a_obj">The server response</param>
        /// <param name="a_bWasPostSuccess">Indicating whether post succeeded</param>
        /// <param name="a_Sender">A sender</param>
        /// <returns></returns>
        protected bool ServerLogIDResponse(Object a_obj, bool a_bWasPostSuccess, Object a_Sender)
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            bool bRetCode = true;

            // A failed post, or a response that is not a string (the cast throws), returns false
            // without setting the event. WaitForLogID then waits out its 30 seconds unless stop
            // arrives.
            try
            {
                //Check server response
                if (!a_bWasPostSuccess)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to  received server log id"));
                    bRetCode = false;
                }
                else
                {
                    //The string should not be destroyed outside
                    m_szServerLogID = (String)a_obj;
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                bRetCode = false;
            }

            //set event;
            if (bRetCode)
            {
                // Set only after the ID is stored, so the waiter reads the new value.
                this.m_ServerLogIDEvent.Set();
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return bRetCode; //The return code should determine whether eSA_POST_COMPLEATE_EVENT event should be invoked
        }

        //properties
        public int ServerLogID
        {
            get
            {
                int iServerLogID = 0;

                // Example: "1234" gives 1234, while null, "" or "12a" give 0, so 0 also means no
                // valid ID.
                if (!int.TryParse(this.m_szServerLogID, out iServerLogID))
                {
                    iServerLogID = 0;
                }

                return iServerLogID;
            }
        }

        /// <summary>
        /// Clears references and resets the flag so Init can run again. It does not dispose
        /// m_ServerLogIDEvent or the caller's stop event.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            this.m_szHandleName = null;
            this.m_pTagetHandle = null;
            this.m_pStopEvent = null;
            this.m_szServerLogID = null;
            this.m_bIsInitialized = false;

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
        }
    }
}
