/*
 * Builds a compressed report of computer session data and queues it for posting to the server. It
 * skips the post when the data's hash is unchanged and the first-run flag is already cleared.
 * ReportSessionsToServer casts the incoming object to messageType and keeps it in a field. It then
 * checks the message's hash through HashPersistant, serializes it to XML bytes, writes a copy to
 * the logs folder, zips the bytes and enqueues a post structure that names
 * SendSessionsDataCallBack as its finalizer. When the post reports success, the callback saves the
 * hash of the stored message into the AgentHashPersistent singleton and clears the shared
 * first-run flag on SendSessionStatusRequestVisitor.
 */
using EvvoZo.HardwareInterface;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using UnmanagedInterface = FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentWorker.Helpers;
using FenbeRex.AgentWorker.Visitors;
using FenbeRex.AgentObjectsManager.Configuration;

using System;
using System.Linq;
using System.Runtime.InteropServices;
using FenbeRex.AgentWorker.Common;


//******************** SA14097 ******************
namespace FenbeRex.AgentWorker
{
    /// <summary>
    /// Because the queued post holds a delegate bound to this instance, the send call and its later
    /// callback share the fields below.
    /// </summary>
    public class HWImpReportSessions
    {
        /// <summary>
        /// Fixed label used only in the callback's log lines; string.Format with no placeholders
        /// returns the text unchanged.
        /// </summary>
        private string m_CallbackName = string.Format("ReportSessionsDataToServer");
        private GeneralZipXml m_oGeneralZipXml;
        /// <summary>
        /// Set by ReportSessionsToServer and read later by SaveHashMessage when the post callback
        /// runs, so another report call before the callback replaces the message whose hash gets
        /// saved.
        /// </summary>
        private messageType m_oMessageType;

        // Hold the hashcode for calc
        private string m_CalculatedHashCodeStr = string.Empty;

        //------------------------------------------------------------------------
        //------------------------------------------------------------------------
        public HWImpReportSessions()
        {
            // One serializer and zipper is reused for every report sent from this instance.
            m_oGeneralZipXml = new GeneralZipXml();
        }


        //------------------------------------------------------------------------
        //------------------------------------------------------------------------
        public bool ReportSessionsToServer(IPostToServerMsgQ p_oPostToServerMsgQ, object pData)
        {
            HwImplPostStructure eventMessage = null;
            bool bRet = true;

            try
            {
                // Get the message type 
                byte[] SerializeDataInByteBuffer = null;
                byte[] zippedBuffer = null;
                
                // A pData that is not a messageType throws InvalidCastException here, which the
                // catch below logs, and the method then returns true because bRet has not changed
                // yet.
                m_oMessageType = (messageType)pData;

                //-----------------------------------------
                // Prepare server request URL 
                //------------------------------------------
                loginInformationType logininfo = CSingleton<MessageFunctions>.CreateInstance().LoginInformationType;

                // Format the SenderId. 
                string szSenderIdEncoded = String.Empty;
                // Escaping lets the sender ID go into the query string as compID, for example a
                // space becomes %20; a null SenderID throws and ends in the catch below.
                szSenderIdEncoded = System.Uri.EscapeDataString(logininfo.SenderID);
                // Test the results
                if (String.IsNullOrEmpty(szSenderIdEncoded) != false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Error: szSenderIdEncoded SenderID was encoded to null"));
                    return bRet;
                }
                
                // Prepare the test status
                bool SessionStatusChanged = true;
                HashPersistant oHashPersistent = new HashPersistant();

                // Compares the message's hash with the stored one; SessionStatusChanged starts
                // true and is passed by ref so the check can set it, and the computed hash is
                // written into m_CalculatedHashCodeStr.
                bRet = oHashPersistent.CheckIfHashChanged(m_oMessageType, ref SessionStatusChanged, ref m_CalculatedHashCodeStr);
                if (bRet == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in CheckIfHashChanged"));
                    // Returning false tells the caller the hash check failed and nothing was
                    // queued.
                    return bRet;
                }

                // The force sesions change will be opers only inside and once in the service operation !!!!!!!
                if ((SessionStatusChanged == false) && (SendSessionStatusRequestVisitor.m_bFirstRunSessionData == false))
                {
                    // An unchanged hash is a normal outcome once the callback has cleared the
                    // first-run flag, so this path returns true without posting.
                    UnmanagedInterface.Log4cplus.INFO_LogMessage(string.Format("Info: Computer session were not changed and not first time = 1"));
                    return bRet;
                }

                // Prepare the server request parameters
                string UrlTail = string.Format("?deflate=1&action={0}&accountID={1}&compID={2}",
                                                "reportsessions", logininfo.account, szSenderIdEncoded);

                // Serialize data to output ByteBuffer
                bRet = m_oGeneralZipXml.SerializeXmlToByteArray(ref m_oMessageType, ref SerializeDataInByteBuffer);
                // If serialization fails, nothing is written to the logs folder or queued.
                if (bRet == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in SerializeXmlToByteArray"));
                    return bRet;
                }
                else
                {
                    // A readable copy of the uncompressed XML is kept, while the zipped bytes are
                    // what get posted, matching deflate=1 in the URL tail.
                    m_oGeneralZipXml.SaveBufferToLogsFolder("ReportSessions.xml", SerializeDataInByteBuffer);
                }

                // Zip the result
                m_oGeneralZipXml.ZipBuffer(SerializeDataInByteBuffer, ref zippedBuffer);

                // Prepare the event to post 
                eventMessage = new HwImplPostStructure
                {
                    m_UrlTail = UrlTail,
                    m_ServletName = "reportsessions",
                    m_bUseRds = false,
                    m_ActionDescription = "ReportSessions",                   // Action description
                    PostFinalizeOperationDelegate = SendSessionsDataCallBack,       // Reference to the callback finalizer function
                    m_HandlerData = zippedBuffer,
                    m_bForceSendRequestInDisableAgentState = false
                };

                // Add to the message to the post agent                    
                p_oPostToServerMsgQ.Enqueue(eventMessage);

            }
            catch (Exception ex)
            {
                // Marshal.GetLastWin32Error returns the last error recorded by a platform call
                // marked SetLastError, which need not relate to the managed exception in ex.
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("exception in {0}, Error Code {1}, System Description {2}",
                                                                            eSAHWEventID.SAHW_REPORT_SESSIONS,
                                                                            Marshal.GetLastWin32Error(), ex.Message));
            }

            // True here means the message was enqueued or deliberately skipped, not that the
            // server received it; delivery is reported later through the callback.
            return bRet;
        }


        //------------------------------------------------------------------------
        //------------------------------------------------------------------------
        public bool SendSessionsDataCallBack(object a_obj, bool a_bWasPostSuccess, object a_Sender)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");

            bool bRet = true;

            try
            {
                // Test that the post msg was sent successfully
                if (a_bWasPostSuccess == false)
                {
                    // A failed post keeps the old stored hash and the first-run flag, so the next
                    // report with the same data is still sent; bRet stays true in this branch.
                    UnmanagedInterface.Log4cplus.INFO_LogMessage(string.Format("Info: Callback from {0}, data was not successfully sent", m_CallbackName));
                }
                else
                {
                    // Save the hash message only...
                    bRet = SaveHashMessage();
                    if (bRet == false)
                    {
                        UnmanagedInterface.Log4cplus.INFO_LogMessage(string.Format("Info: Callback from {0} hash code was not successfully saved ", m_CallbackName));
                    }
                    else
                    {
                        // Cleared only after both the post and the hash save succeed; from then on
                        // ReportSessionsToServer skips data whose hash has not changed.
                        SendSessionStatusRequestVisitor.m_bFirstRunSessionData = false;

                        UnmanagedInterface.Log4cplus.INFO_LogMessage(string.Format("Info: Callback from {0} sent data was successfully", m_CallbackName));
                    }
                }
            }
            catch (Exception ex)
            {
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                // Any exception makes the callback report failure to the post agent.
                bRet = false;
            }

            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }


        //////////////////////////////////////////////////////////////////// 
        // Save the computer message status
        private bool SaveHashMessage()
        {
            bool bRet = true;

            try
            {
                UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");

                // The singleton's stored hash field is passed by ref so SaveHashPersistant can
                // write the new hash into it.
                AgentHashPersistent ah = CSingleton<AgentHashPersistent>.CreateInstance();

                // Hashes m_oMessageType as left by the latest ReportSessionsToServer call, not a
                // copy taken when the post was queued.
                bRet = CSingleton<HashPersistant>.CreateInstance().SaveHashPersistant(m_oMessageType, ref ah.m_szReportSessionsHash);
                if (bRet == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in SaveHashPersistant"));
                }
            }
            catch (Exception ex)
            {
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message));
                bRet = false;
            }

            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }
    }
}
//******************** SA14097 End ******************
