/*
 * Queues outbound server requests and sends them from one worker thread, falling back from an RDS
 * address to the main server. Callers Enqueue HwImplPostStructure objects, and each Enqueue
 * signals an event that wakes Run, which drains the queue through HandleMessage and passes each
 * item to PostToServer or, for file uploads, to UploadeFile. PostToServer builds the URL with
 * BuildURL, sends it with SendRequestToServer, and then invokes the item's finalize callback. Main
 * server settings come from Init, while RDS settings arrive through
 * FlipServerCommunicationSettings and are applied on the worker thread by
 * CheckAndCopyNewHttpServerUrl before each send. Call Init and Start before posting, and Stop to
 * end the thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FenbeRex.ZendaNex.Error;
using System.Threading;
using System.IO;
using System.Net.NetworkInformation;
using FenbeRex.ZendaNex;
using FenbeRex.BelveRex;
using FenbeRex.BelveRex.Communication;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.TransactionFileHelper;
using System.Collections.Concurrent;
using FenbeRex.ZendaNex.UnmanagedInterface;


namespace FenbeRex.ZendaNex.Communication
{
    public class PostToServerMsgQ : IPostToServerMsgQ
    {
        #region Members
        /// <summary>
        /// Created in the constructor but only started by Start; it runs Run for the lifetime of
        /// the queue.
        /// </summary>
        protected Thread m_MainThread = null;
        /// <summary>
        /// Holds arbitrary objects, but HandleMessage only processes HwImplPostStructure items;
        /// access goes through m_Guard.
        /// </summary>
        protected Queue<object> m_MainMsgQueue = null;
        /// <summary>
        /// Auto-reset, so several Enqueue calls before the worker wakes collapse into one signal;
        /// this is why HandleMessage drains the whole queue per wake-up.
        /// </summary>
        AutoResetEvent m_MsgEnqueueSignal = new AutoResetEvent(false);
        /// <summary>
        /// Both flags force CheckAndCopyNewHttpServerUrl to copy the pending RDS settings even when
        /// m_UseRds has not changed: once on the first message, and again after a failed
        /// RDS-and-main-server send.
        /// </summary>
        Boolean m_bFirstTime = true;
        bool m_ForceCheckRDS = true;
        /// <summary>
        /// Index 0 in Run's wait array; it is also handed to the file transfer manager during
        /// uploads.
        /// </summary>
        AutoResetEvent m_MainThreadStopSignal = new AutoResetEvent(false);
        Boolean m_bMainThreadContinue = true;
        /// <summary>
        /// Pending RDS settings written by FlipServerCommunicationSettings from any thread; they
        /// become current only when the worker calls CheckAndCopyNewHttpServerUrl.
        /// </summary>
        CurrentServerRDSConf m_pCurrentServerRDSConfTemp = new CurrentServerRDSConf();
        CurrentServerRDSConf m_pCurrentServerRDSConf = new CurrentServerRDSConf();
        /// <summary>
        /// Main server settings, filled only by a successful Init; BuildURL uses them whenever RDS
        /// is not considered.
        /// </summary>
        CurrentServerRDSConf m_pFenbeRexServerConf = new CurrentServerRDSConf();

        /// <summary>
        /// Both locks are static, so every instance of this class shares them.
        /// </summary>
        static object m_Guard = new object();
        static object m_GuardServerUrl = new object();
        #endregion

        #region Ctor
        public PostToServerMsgQ()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_MainMsgQueue = new Queue<object>();
            // Run is not executing yet; items enqueued before Start stay queued, and the event
            // stays set until the worker first waits.
            m_MainThread = new Thread(new ThreadStart(Run));
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Return true in case of success,
        /// else return false
        /// </summary>
        public Boolean Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                ServerRDSUrlConfig recServerRDSConfiguration = new ServerRDSUrlConfig();
                bool bNoSuchReg = false;
                // If the read fails, m_pFenbeRexServerConf keeps the empty default object, and
                // BuildURL then has no main server URL.
                bRetStatus = recServerRDSConfiguration.ReadFenbeRexServerConfiguration(ref bNoSuchReg);
                if (bRetStatus == false)
                {
                    bRetStatus = false;
                }
                else
                {
                    m_pFenbeRexServerConf = recServerRDSConfiguration.m_CurrentServerRDSConf;
                }

                Log4cplus.DEBUG_LogMessage("Leave");
                return bRetStatus;
            }
            catch (Exception ex)
            {
                int errCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", errCode, ex.Message));
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }//Init

        public Boolean Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // A thread can be started only once, so calling Start a second time throws, and the
            // catch-less method lets that exception reach the caller.
            m_MainThread.Start();
            Log4cplus.DEBUG_LogMessage("Leave");
            return true;
        }//Start

        public Boolean Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            try
            {
                // The flag and the signal are both set; Run leaves its loop on the signal, and the
                // flag keeps the loop from repeating.
                m_bMainThreadContinue = false;
                m_MainThreadStopSignal.Set();
                const int TIMEOUT = 5 * 1000; // 5 sec;
                // Join waits up to 5000 ms; Run sees the stop signal only between HandleMessage
                // passes, so a long drain can exceed this and lead to the abort path, which
                // returns false.
                bRetStatus = m_MainThread.Join(TIMEOUT);
                if (bRetStatus == false)
                {
                    m_MainThread.Abort();
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Stop Thread timeout = {0} abort thread ", TIMEOUT));
                    bRetStatus = false;
                }
            }
            catch (Exception ex)
            {
                int errCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", errCode, ex.Message));
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }//Stop


        /// <summary>
        /// Only stores the new settings as pending; the send path does not see them until the
        /// worker's next CheckAndCopyNewHttpServerUrl call.
        /// </summary>
        public bool FlipServerCommunicationSettings(ref CurrentServerRDSConf pReadHttpConf)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetStatus = true;
            lock (m_GuardServerUrl)
            {
                m_pCurrentServerRDSConfTemp = pReadHttpConf;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        public bool PostToServer(HwImplPostStructure a_DequeuedObj)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            NetworkParameters l_pCurrentNetworkParameters = null;
            string pResponse = string.Empty;
            string currentUrl = null;
            bool bRetStatus = true;


            bool ConsiderRDS = false;

            try
            {
                // RDS is tried only when the current settings enable it and the message itself
                // asks for it; either flag being false sends straight to the main server.
                ConsiderRDS = m_pCurrentServerRDSConf.m_UseRds && a_DequeuedObj.m_bUseRds;

                currentUrl = BuildURL(a_DequeuedObj, ConsiderRDS, ref l_pCurrentNetworkParameters);

                bRetStatus = SendRequestToServer(currentUrl, a_DequeuedObj, l_pCurrentNetworkParameters, ref pResponse);

                if (bRetStatus == true)
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: The request have been send successfully to: {0}, Response, {1}", l_pCurrentNetworkParameters.URL, pResponse));
                }
                else if (ConsiderRDS == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to send request to : {0}", l_pCurrentNetworkParameters.URL));
                    bRetStatus = false;
                }
                //try flipping to fenberex server
                else
                {
                    Log4cplus.Persistent_LogMessage("Info: Trying to flip from RDS to Fenberex Server");
                    ConsiderRDS = false;
                    currentUrl = BuildURL(a_DequeuedObj, ConsiderRDS, ref l_pCurrentNetworkParameters);
                    pResponse = null;
                    bRetStatus = SendRequestToServer(currentUrl, a_DequeuedObj, l_pCurrentNetworkParameters, ref pResponse);
                    if (bRetStatus == true)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: The request have been send successfully to: {0}, Response, {1}", l_pCurrentNetworkParameters.URL, pResponse));
                    }
                    else
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to send request to : {0}", l_pCurrentNetworkParameters.URL));
                        // Both targets failed: RDS is switched off for later messages, and the
                        // force flag makes the next CheckAndCopyNewHttpServerUrl re-copy the
                        // pending settings, which can turn RDS back on.
                        m_pCurrentServerRDSConf.m_UseRds = false;
                        m_ForceCheckRDS = true;
                    }
                }

                //sent success or flip
                ActivateCallBackIfExistes(a_DequeuedObj, ref pResponse, bRetStatus);
            }
            catch (Exception ex)
            {
                int errCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", errCode, ex.Message));
                bRetStatus = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }//PostToServer


        public Boolean Enqueue(Object pBuffer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Boolean bRetStatus = true;
            try
            {
                lock (m_Guard)
                {
                    // The test is greater than 100, so the queue can reach 101 items (count 100
                    // passes and becomes 101); further items are dropped with only an error log.
                    // The signal is set either way.
                    if (m_MainMsgQueue.Count > 100)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error:Number of elements in m_MainMsgQueue has been exceeded:{0}", 100));
                    }
                    else
                    {
                        m_MainMsgQueue.Enqueue(pBuffer);
                    }
                    m_MsgEnqueueSignal.Set();
                }
            }
            catch (Exception ex)
            {
                bRetStatus = false;
                int errCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", errCode, ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }//Enqueue

        public Boolean CheckAndCopyNewHttpServerUrl()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Boolean bRetStatus = true;
            lock (m_GuardServerUrl)
            {
                if ((m_pCurrentServerRDSConf.m_UseRds != m_pCurrentServerRDSConfTemp.m_UseRds) ||
                    (m_bFirstTime == true) || (m_ForceCheckRDS == true))
                {
                    m_bFirstTime = false;
                    m_ForceCheckRDS = false;
                    m_pCurrentServerRDSConf = m_pCurrentServerRDSConfTemp;
                    Log4cplus.INFO_LogMessage(String.Format("INFO: RDS/Server link has been changed: "));
                    m_pCurrentServerRDSConf.Print();
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }//CheckAndCopyNewHttpServerUrl

        protected Boolean HandleMessage(ref String sReadMessage)
        {
            Boolean bRetStatus = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            Object DequeuedObj = null;
            HwImplPostStructure DequeuedObjHwImplStruct = null;
            HwImplPostStructureUploadFile HwImplPostStructureUploadFileObj = null;
            try
            {
                do
                {
                    // Dequeue takes the same m_Guard lock again, which is allowed because the lock
                    // is re-entrant on the same thread.
                    lock (m_Guard)
                    {
                        bRetStatus = this.Dequeue(ref DequeuedObj);
                        if (bRetStatus == false)
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Error: Dequeue function failed"));
                            bRetStatus = false;
                        }
                        // A non-HwImplPostStructure item makes this cast throw; the catch then
                        // ends the whole drain, and the items left wait for the next signal.
                        DequeuedObjHwImplStruct = (HwImplPostStructure)DequeuedObj;
                    }

                    if (DequeuedObjHwImplStruct != null)
                    {
                        // The disable setting is read for each dequeued item and compared after
                        // ToUpper, so "y", "yes" and "1" all count as disabled.
                        string checkAgentDisable = FenbeRex.BelveRex.CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent.ToUpper();
                        bool bDisableAgent = (checkAgentDisable == "Y" || checkAgentDisable == "1" || checkAgentDisable == "YES");
                        // While the agent is disabled, only items marked to force sending go out;
                        // the rest are dropped with an info log and their callbacks are never
                        // called.
                        if (bDisableAgent == true && DequeuedObjHwImplStruct.m_bForceSendRequestInDisableAgentState == false)
                        {
                            Log4cplus.INFO_LogMessage(String.Format("Info: Agent is disabled the message will not be posted:\nDecription:{0}\nurlTail:{1}\nServletName:{2}",
                                DequeuedObjHwImplStruct.m_ActionDescription, DequeuedObjHwImplStruct.m_UrlTail, DequeuedObjHwImplStruct.m_ServletName));
                        }
                        else
                        {
                            if (bDisableAgent == true && DequeuedObjHwImplStruct.m_bForceSendRequestInDisableAgentState == true)
                            {
                                Log4cplus.INFO_LogMessage(String.Format("Info: Agent is in disabled  mode but the message is labled as must sent therefore message will be delivered :\nDecription:{0}\nurlTail:{1}\nServletName:{2}",
                                 DequeuedObjHwImplStruct.m_ActionDescription, DequeuedObjHwImplStruct.m_UrlTail, DequeuedObjHwImplStruct.m_ServletName));
                            }


                            //check and copy new url
                            this.CheckAndCopyNewHttpServerUrl();

                            // Upload items go through the transaction file manager instead of
                            // PostToServer, so BuildURL and the RDS fallback there are not used
                            // for them.
                            if (DequeuedObjHwImplStruct is HwImplPostStructureUploadFile)
                            {
                                HwImplPostStructureUploadFileObj = (HwImplPostStructureUploadFile)DequeuedObjHwImplStruct;
                                this.UploadeFile(HwImplPostStructureUploadFileObj);
                            }
                            else
                            {
                                this.PostToServer(DequeuedObjHwImplStruct);
                            }
                        }
                    }
                }
                while (DequeuedObjHwImplStruct != null);
            }
            catch (Exception ex)
            {
                bRetStatus = false;
                int errCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", errCode, ex.Message));

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }//HandleMessage




        /// <summary>
        /// Builds a transfer command from the agent's HTTP configuration and the item's path, then
        /// passes it to the transaction file manager together with the stop event.
        /// </summary>
        private void UploadeFile(HwImplPostStructureUploadFile a_HwImplPostStructureUploadFile)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Error = new Error.Error();
            TransactionFileCommand l_TransactionFileCommand;
            AgentConfig l_AgentConfig = null;
            try
            {
                l_AgentConfig = FenbeRex.BelveRex.CSingleton<AgentConfig>.CreateInstance();

                TransactionFileFactory l_TransactionFileFactory = FenbeRex.BelveRex.CSingleton<TransactionFileFactory>.CreateInstance();
                ITransactionFileInterface TransactionFile = l_TransactionFileFactory.CreateInstance();

                l_TransactionFileCommand = new TransactionFileCommand();
                l_TransactionFileCommand.FenbeRexServerNetworkParameters = l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters;
                l_TransactionFileCommand.FenbeRexRdsNetworkParameters = l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;
                // Only the file name goes into FileName; the full path goes into TargetPath, and
                // the upload URL parameters are the servlet name followed directly by the URL
                // tail.
                l_TransactionFileCommand.FileName = Path.GetFileName(a_HwImplPostStructureUploadFile.UploadFilePath);
                l_TransactionFileCommand.DownloadFileRetries = l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileRetries;
                l_TransactionFileCommand.DownloadFileTimeOut = l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileTimeOut;
                l_TransactionFileCommand.UseFlippingMechanism = true;
                l_TransactionFileCommand.TargetPath = a_HwImplPostStructureUploadFile.UploadFilePath;
                l_TransactionFileCommand.ActionType = TransactionFileCommand.eActionType.UploadFile;
                l_TransactionFileCommand.UploadUrlParameters = a_HwImplPostStructureUploadFile.m_ServletName + a_HwImplPostStructureUploadFile.m_UrlTail;

                l_Error = TransactionFile.TransactionFileManager(m_MainThreadStopSignal, l_TransactionFileCommand);
                if (l_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to upload file {0}", l_TransactionFileCommand.FileName));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
            }
            catch (Exception ex)
            {
                l_Error.SetError(ex);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            finally
            {
                // The finally block means the callback runs on success, failure and exception,
                // receiving DtoFromServer rather than a response string, along with the error's
                // success flag.
                if (a_HwImplPostStructureUploadFile.PostFinalizeOperationDelegate != null)
                {
                    a_HwImplPostStructureUploadFile.PostFinalizeOperationDelegate(a_HwImplPostStructureUploadFile.DtoFromServer, l_Error.Success, a_HwImplPostStructureUploadFile);
                }
            }
        }



        /// <summary>
        /// Returns true with a null buffer when the queue is empty; false is returned only when an
        /// exception is caught.
        /// </summary>
        protected Boolean Dequeue(ref Object pBuffer)
        {
            Boolean bRetStatus = true;
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                lock (m_Guard)
                {
                    if ((m_MainMsgQueue.Count) > 0)
                    {
                        pBuffer = m_MainMsgQueue.Dequeue();
                    }
                    else
                    {
                        pBuffer = null;
                    }
                }
            }
            catch (Exception ex)
            {
                bRetStatus = false;
                int errCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", errCode, ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }//Dequeue


        #endregion

        #region PrivateMethods
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // WaitAny reports the lowest signalled index, so a stop request takes priority over a
            // pending message when both are set.
            WaitHandle[] arrTriggers = new WaitHandle[2];
            arrTriggers[0] = m_MainThreadStopSignal;
            arrTriggers[1] = m_MsgEnqueueSignal;

            const int WAIT_TIMEOUT = 5000;

            do
            {
                int result = WaitHandle.WaitAny(arrTriggers, WAIT_TIMEOUT);
                switch (result)
                {
                    case 0:
                        {
                            // Ends the loop; items still queued are not sent.
                            m_bMainThreadContinue = false;
                            break;
                        }
                    case 1:
                        {
                            string sReadMessage = null;
                            this.HandleMessage(ref sReadMessage);
                            break;
                        }
                    // A timeout does no work and the loop simply waits again.
                    case WaitHandle.WaitTimeout:
                        {
                            m_bMainThreadContinue = true;
                            break;
                        }
                }
            } while (m_bMainThreadContinue);

            Log4cplus.DEBUG_LogMessage("Leave");
        }//Run



        /// <summary>
        /// add the RDS name to the URL query string parameters via - "RdsName=" 
        /// </summary>
        protected Boolean AddRdsNameParameterToUrlTail(String szCurrentUrl, String szRDSName, ref String szCurrentUrlOut)
        {
            Boolean bRetStatus = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");
                szCurrentUrlOut = string.Empty;
                String rdsName = szRDSName;
                // An empty name is still appended, giving RdsName= with no value. A null name
                // makes EscapeDataString throw, and the method returns false.
                if (String.IsNullOrEmpty(rdsName))
                {
                    Log4cplus.WARN_LogMessage(String.Format("Warn: RDS Name was Encoded as null"));
                }
                //EncodeRDSName
                String rdsNameEncoded = Uri.EscapeDataString(rdsName);

                // The URL must be absolute; for a relative or malformed URL the Uri constructor
                // throws, the method returns false, and szCurrentUrlOut stays empty.
                Uri URI = new Uri(szCurrentUrl);
                // check if exists query string in url
                if (!String.IsNullOrEmpty(URI.Query))
                {
                    szCurrentUrlOut = szCurrentUrl + "&" + "RdsName" + "=" + rdsNameEncoded;
                }
                else
                {
                    szCurrentUrlOut = szCurrentUrl + "?" + "RdsName" + "=" + rdsNameEncoded;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), ex.Message));
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return bRetStatus;
        }//AddRdsNameParameterToUrlTail

        /// <summary>
        /// Exceptions thrown by the callback are caught here so that they do not end the queue
        /// drain in HandleMessage.
        /// </summary>
        protected Boolean ActivateCallBackIfExistes(HwImplPostStructure pDequeuedObj, ref String pResponse, Boolean bSuccess)
        {
            Boolean bRetStatus = true;
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                if (pDequeuedObj.PostFinalizeOperationDelegate != null)
                {
                    pDequeuedObj.PostFinalizeOperationDelegate(pResponse, bSuccess, pDequeuedObj);
                }

            }
            catch (Exception ex)
            {
                int errCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", errCode, ex.Message));
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }

        /// <summary>
        /// Returns the full request URL and sets a_pCurrentNetworkParameters to the settings of the
        /// chosen target, which SendRequestToServer then uses for the connection and proxy. Returns
        /// null if an exception occurs.
        /// </summary>
        protected String BuildURL(HwImplPostStructure a_DequeuedObj, Boolean a_ConsiderRDS, ref NetworkParameters a_pCurrentNetworkParameters)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            String currentUrl = null;
            String currentUrlWithName = String.Empty;

            try
            {
                if (a_ConsiderRDS == true)
                {
                    currentUrl = String.Format("{0}/rds{1}{2}", m_pCurrentServerRDSConf.CurrentParameters.URL, a_DequeuedObj.m_ServletName, a_DequeuedObj.m_UrlTail);
                    a_pCurrentNetworkParameters = m_pCurrentServerRDSConf.CurrentParameters;
                }
                else
                {
                    currentUrl = String.Format("{0}/{1}{2}", m_pFenbeRexServerConf.CurrentParameters.URL, a_DequeuedObj.m_ServletName, a_DequeuedObj.m_UrlTail);
                    a_pCurrentNetworkParameters = m_pFenbeRexServerConf.CurrentParameters;
                }

                if (a_DequeuedObj.m_AddRdsNameToUrlTail == true)
                {
                    // The RDS name always comes from the current RDS settings, even when the
                    // request goes to the main server; if adding it fails, the URL is used without
                    // it.
                    if (this.AddRdsNameParameterToUrlTail(currentUrl, m_pCurrentServerRDSConf.m_CurrentRdsName, ref currentUrlWithName) == false)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to adding rdsname parameter \"{0}\"= {1}", "RdsName", m_pCurrentServerRDSConf.m_CurrentRdsName));
                    }
                    else
                    {
                        currentUrl = currentUrlWithName;
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), ex.Message));
                currentUrl = null;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return currentUrl;
        }//BuildURL


        /// <summary>
        /// Logs the target, the proxy settings and the RDS and method flags before each send; any
        /// exception, such as null parameters, is swallowed so that logging cannot block the
        /// request.
        /// </summary>
        protected void PrintRequestSettingToLog(String a_URL, HwImplPostStructure a_DequeuedObj, NetworkParameters a_pCurrentNetworkParameters)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                Log4cplus.INFO_LogMessage(String.Format("Info: Connection to {0}\n" +
                                                        "Current server proxy address = {1}\n" +
                                                        "Current server proxy port = {2}\n" +
                                                        "Current Server Proxy User Name= {3}\n" +
                                                        "UseRdsConf = {4}\nUseRdsMessage = {5}\n" +
                                                        "Post Method = {6}\nGet Method = {7}",
                                                        a_URL,
                                                        a_pCurrentNetworkParameters.ProxyAddress,
                                                        a_pCurrentNetworkParameters.ProxyPort,
                                                        a_pCurrentNetworkParameters.ProxyUserName,
                                                        m_pCurrentServerRDSConf.m_UseRds,
                                                        a_DequeuedObj.m_bUseRds,
                                                        a_DequeuedObj.m_bPost,
                                                        !a_DequeuedObj.m_bPost));

            }
            catch (Exception)
            {
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }//PrintRequestSettingToLog


        protected Boolean SendRequestToServer(String a_URL, HwImplPostStructure a_DequeuedObj, NetworkParameters a_pCurrentNetworkParameters, ref string a_Response)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            HttpGetAndPostMethods pHttpMethods = null;
            Error.Error l_Error = new Error.Error();
            Boolean bRetStatus = true;

            // The response is cleared first, so a failed or thrown request leaves an empty string
            // rather than the previous reply.
            a_Response = String.Empty;

            try
            {
                this.PrintRequestSettingToLog(a_URL, a_DequeuedObj, a_pCurrentNetworkParameters);

                pHttpMethods = new FenbeRex.BelveRex.Communication.HttpGetAndPostMethods();

                // m_bPost selects a POST carrying the content type and handler bytes; otherwise a
                // GET is sent and the body data is ignored.
                if (a_DequeuedObj.m_bPost == true)
                {

                    l_Error = pHttpMethods.PostToServer(a_URL, a_pCurrentNetworkParameters, a_DequeuedObj.m_ContentType, a_DequeuedObj.m_HandlerData, ref a_Response);
                }
                else
                {
                    l_Error = pHttpMethods.GetRequest(a_URL, a_pCurrentNetworkParameters, ref a_Response);
                }

                // Success depends only on the returned error object; a response body is still
                // passed back through a_Response on failure.
                if (l_Error.Success == false)
                {
                    bRetStatus = false;
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception occurred when try to send  request to server, System Description {0} Sytem Error Code {1}", ex.Message, System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
                bRetStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetStatus;
        }//SendRequestToServer
        #endregion
    }
}
