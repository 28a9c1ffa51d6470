/*
 * Builds status and account messages for the server and queues them for posting instead of sending
 * them directly. GenerateAgentStatusToServer wraps a status code and text, together with login
 * information, into an XML message. It compresses that message through BuildPostStatusCompressXml
 * and enqueues an ImplPostStructureEx on the shared PostToServerMsgQ singleton.
 * SendServletWithAccountIdToServer queues a body-less, non-POST request whose URL tail carries the
 * configured account. SaveBufferToLogsFolder writes a buffer to a timestamped file beside the
 * executing assembly when the configured log level is at least 2. Errors are logged and reported
 * as false, or in the void method just logged, rather than thrown.
 */
using System;
using System.Text;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.AgentWorker;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Communication;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Xml;

namespace FenbeRex.AgentWorker.Helpers
{
    public class GenerateSendStatusToServer
    {
        public GenerateSendStatusToServer()
        {
        }

        /// <summary>
        /// Nothing inside the try sets bOpertionResult to false, so Init returns true unless
        /// logging itself throws.
        /// </summary>
        public bool Init()
        {
            bool bOpertionResult = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");


                if(!bOpertionResult) // Operation failed
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in Init"));
            }

            catch(Exception errEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                                            errEx.Message));
                bOpertionResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return bOpertionResult;
        }



        /// <summary>
        /// Returns true once the structure is enqueued, not when the server answers. The delegate
        /// and the response flag travel inside the queued structure.
        /// a_bForceSendRequestInDisableAgentState defaults to false and a_SessionID to 0.
        /// </summary>
        public bool GenerateAgentStatusToServer(eServerStatusCode a_eStatus,
                                                string TaskDesc,
                                                string pServeletName,
                                                bool bShouldUseRDS,
                                                string a_szCallerName,
                                                string a_szLogInUserName,
                                                bool a_bGetServerResp,
                                                PostFinalizeOperationDelegate a_pDelegate,
                                                bool a_bForceSendRequestInDisableAgentState = false,
                                                uint a_SessionID = 0)
        {
            bool bOpertionResult = true;
            int iRequestGetResponse = 0;

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                // Turns the bool into the 0 or 1 placed in the URL tail, so a_bGetServerResp true
                // yields GetServerResp=1.
                if(a_bGetServerResp) // Need response
                    iRequestGetResponse = 1;
                else
                    iRequestGetResponse = 0;


                byte[] pCompressedBuffer = null;
                // CompressedBuffer starts null and is filled by reference; if building fails
                // nothing is queued and false is returned.
                bOpertionResult = BuildPostStatusCompressXml(a_eStatus,
                                                             TaskDesc,
                                                             a_szLogInUserName,
                                                             ref pCompressedBuffer);
                    


                if(!bOpertionResult) // Operation failed
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in BuildPostStatusCompressXml"));
                }
                else
                {
                    ImplPostStructureEx pPostStruct = new ImplPostStructureEx();

                    pPostStruct.m_HandlerData = pCompressedBuffer;
                    // Only GetServerResp varies in this tail; with no response wanted it reads
                    // ?deflate=1&charset=utf-8&GetServerResp=0, while the body is UTF-8 XML passed
                    // through ZipBuffer.
                    pPostStruct.m_UrlTail = string.Format("?deflate=1&charset=utf-8&GetServerResp={0}", 
                                                            iRequestGetResponse.ToString());
                    pPostStruct.m_ServletName = pServeletName;
                    pPostStruct.m_bUseRds = bShouldUseRDS;
                    pPostStruct.m_ActionDescription = a_szCallerName;
                    pPostStruct.PostFinalizeOperationDelegate = a_pDelegate;
                    pPostStruct.m_bForceSendRequestInDisableAgentState = a_bForceSendRequestInDisableAgentState;

                    pPostStruct.SessionID = a_SessionID;

                    // CreateInstance yields the shared queue; the structure carries everything the
                    // later post needs, including the caller's delegate.
                    CSingleton<PostToServerMsgQ>.CreateInstance().Enqueue(pPostStruct);
                }
            
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            catch(Exception errEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}",
                                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                                            errEx.Message));
                bOpertionResult = false;
            }

            return bOpertionResult;
        }

        /// <summary>
        /// Queues a request with no body, since m_HandlerData is null and m_bPost is false. Its URL
        /// tail is ?accountID= followed by the configured account, m_AddRdsNameToUrlTail is set,
        /// and the disabled-agent override is always off. No session ID is set here.
        /// </summary>
        public bool SendServletWithAccountIdToServer(string pServeletName,
                                                bool bShouldUseRDS,
                                                string a_szCallerName,
                                                PostFinalizeOperationDelegate a_pDelegate)
        {
            bool bOpertionResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                HwImplPostStructure pPostStruct = new HwImplPostStructure();

                byte[] buffer = null;
                pPostStruct.m_HandlerData = buffer;
                AgentConfig config = CSingleton<AgentConfig>.CreateInstance();
                // The account is read from the AgentConfig singleton on each call, so a changed
                // configuration value shows up on the next request; String.Format inserts it as
                // is, without URL escaping.
                pPostStruct.m_UrlTail = String.Format(
                                    "?accountID={0}",
                                    config.m_AgentCommunication.m_oAgentHttpConfig.Account);
                pPostStruct.m_ServletName = pServeletName;
                pPostStruct.m_bUseRds = bShouldUseRDS;
                pPostStruct.m_ActionDescription = a_szCallerName;
                pPostStruct.m_bPost = false;
                pPostStruct.PostFinalizeOperationDelegate = a_pDelegate;
                pPostStruct.m_AddRdsNameToUrlTail = true;
                pPostStruct.m_bForceSendRequestInDisableAgentState = false;

                CSingleton<PostToServerMsgQ>.CreateInstance().Enqueue(pPostStruct);
            
                Log4cplus.DEBUG_LogMessage("Leave");
            }
            catch(Exception errEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}",
                                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                                            errEx.Message));
                bOpertionResult = false;
            }

            return bOpertionResult;
        }

        /// <summary>
        /// Serializes a messageType holding login information and a statusType body into indented
        /// UTF-8 XML, then zips it into CompressedBuffer. Returns false if any step throws, in
        /// which case CompressedBuffer may still be null.
        /// </summary>
        public bool BuildPostStatusCompressXml(eServerStatusCode a_eStataus, string TaskDesc, 
                                                string a_szLogInUserName, ref byte[] CompressedBuffer)
        {
            bool bOpertionResult = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            Byte[] Xmlfile = null;
            bool isNewMacAddressCompIdFormat = false;
            try
            {
                statusType pStatusTypeObj = new statusType();

                XmlSerializer serializer = new XmlSerializer(typeof(messageType));
                MemoryStream mStream = null;
                XmlWriterSettings xmlSettings = null;
                messageType pMessageTypeObj = new messageType();
                GeneralZipXml _GeneralZipXml = new GeneralZipXml();

                // A non-empty a_szLogInUserName replaces the user name built by
                // GenerateLoginInformation; null or empty keeps the built one.
                loginInformationType pLoginInformationTypeObj = GenerateLoginInformation.BuildLoginInformation();

                if (!String.IsNullOrEmpty(a_szLogInUserName))
                    pLoginInformationTypeObj.userName = a_szLogInUserName;

                pMessageTypeObj.loginInformation = pLoginInformationTypeObj;

                // The enum's integer value is what gets serialized, so the code sent depends on
                // eServerStatusCode's numbering.
                pStatusTypeObj.statusCode = (int)a_eStataus;
                pStatusTypeObj.statusMessage = TaskDesc;
                
                RetrieveAssetIdFromServer _RetrieveAssetIdFromServer = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();

                // newMacAddressCompIdFormat is always sent as false.
                isNewMacAddressCompIdFormat = false;
                pStatusTypeObj.newMacAddressCompIdFormat = isNewMacAddressCompIdFormat;
                
                pMessageTypeObj.body = new bodyType();
                pMessageTypeObj.body.Item = pStatusTypeObj;
                

                using (mStream = new MemoryStream())
                {
                    xmlSettings = new XmlWriterSettings();
                    xmlSettings.Encoding = System.Text.Encoding.UTF8;

                    // Entitize writes line breaks inside text as character entities, so newlines
                    // in TaskDesc are kept rather than normalized when the XML is parsed.
                    xmlSettings.NewLineHandling = NewLineHandling.Entitize;
                    xmlSettings.Indent = true;

                    serializer.Serialize(XmlWriter.Create(mStream, xmlSettings), pMessageTypeObj);

                    Xmlfile = mStream.ToArray();
                }

                // Only an exception from ZipBuffer turns the result false; its own return value is
                // not used.
                _GeneralZipXml.ZipBuffer(Xmlfile, ref CompressedBuffer);
            }
            catch(Exception errEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                                            errEx.Message));
                
                bOpertionResult = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bOpertionResult;
        }


        //---------------------------------------------------------------------------
        /// <summary>
        /// This func get a buffer and save it to log folder
        /// </summary>
        /// <param name="a_szFileName"></param> 
        /// <param name="a_pBuffer"></param>
        //---------------------------------------------------------------------------
        public void SaveBufferToLogsFolder(string a_szFileName, byte[] a_pBuffer)
        {
            // Errors here are only logged, and the caller gets no indication that the file was not
            // written.
            Log4cplus.DEBUG_LogMessage("Enter");
            string ConfigPathLogs = null, FileNameExt = null;
            AgentConfig config = CSingleton<AgentConfig>.CreateInstance();
            DateTime currentTime = DateTime.Now;

            try
            {
                // Nothing is written below LogLevel 2, so at levels 0 or 1 the method only logs
                // Enter and Leave.
                if(config.m_AgentCommunication.m_oAgentSettingsConfig.LogLevel >= 2)
                {
                    // The logs folder sits next to the executing assembly and is created on first
                    // use.
                    ConfigPathLogs = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "logs");
                    if(!Directory.Exists(ConfigPathLogs))
                        Directory.CreateDirectory(ConfigPathLogs);
                    
                    FileNameExt = Path.GetFileNameWithoutExtension(a_szFileName);
                    // Appends day, month, year, hour, minute and second without zero padding
                    // before the original extension; report.xml saved on day 5 of month 3 at
                    // 9:07:03 becomes report_5_3_<year>_9_7_3.xml.
                    FileNameExt = FileNameExt + string.Format("_{0}_{1}_{2}_{3}_{4}_{5}{6}",
                                                    currentTime.Day, currentTime.Month, currentTime.Year,
                                                    currentTime.Hour, currentTime.Minute, currentTime.Second,
                                                    Path.GetExtension(a_szFileName));

                    ConfigPathLogs = Path.Combine(ConfigPathLogs, FileNameExt);

                    // Two saves of the same name within one second build the same path, and
                    // WriteAllBytes overwrites the earlier file.
                    File.WriteAllBytes(ConfigPathLogs, a_pBuffer);
                }
            }
            catch(Exception errEx)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred System Error{0}, System Description {1}",
                                                         System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                                                         errEx.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
