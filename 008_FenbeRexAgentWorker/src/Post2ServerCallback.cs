/*
 * Holds callbacks that a periodic sender invokes after each post to the server. Each takes the
 * payload, a success flag and the sender, and returns whether its own handling worked. Init names
 * the callback after its ePeriodicSendStatusNames value and records the timer interval, which is
 * used only to print when the next attempt is due. In the first two callbacks a failed post
 * increments m_RetriesCounter and logs that due time. On success, the relay callback enqueues the
 * returned XML into HttpGetReqHandler and then disables its timer through SendPeriodingStatus.
 * ReportSettingsIDCallBack disables its own timer the same way. Exceptions are logged and become
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FenbeRex.AgentWorker;
using FenbeRex.AgentWorker.Common;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;

namespace FenbeRex.AgentWorker
{
    /// <summary>
    /// 
    /// The delegate Function that will  be invoked from the connection
    /// once it had a response from the server
    /// 
    /// </summary> 
    public class Post2ServerCallback
    {
        #region empty constructor - destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public Post2ServerCallback()
        {
        }
        #endregion	

        /// <summary>
        /// Initilaize the object
        /// </summary>        
        public bool Init(SendPeriodingStatus a_oSendPeriodingStatusObj,ePeriodicSendStatusNames a_oSendStatusValues,int NumberOfRetries, int iPeriodicTimerinterval)
        {
            // The callback name is the enum member's name, for example
            // SEND_STATUS_REPORT_SETTINGS_ID, and it appears in the log lines of the first two
            // callbacks.
            m_CallbackName = a_oSendStatusValues.ToString();            
            
            m_SendStatusValues = a_oSendStatusValues;
            m_NumberOfRetries = NumberOfRetries; 
            
            m_SendPeriodingStatusObj = a_oSendPeriodingStatusObj;
            // Replaces the one-hour default. An instance whose Init is never called logs an empty
            // name and uses 3,600,000 ms for the retry estimate.
            m_iPeriodicTimerinterval = iPeriodicTimerinterval;
            
            // Nothing is validated, so Init returns true for any input.
            return true;
        }

        /// <summary>
        /// 
        /// The delegate function that will be called once the status
        /// has been posted to the server
        /// 
        /// </summary>          
        public bool FirstTimeSendStatusCallBack(object  a_obj, bool a_bWasPostSuccess,object a_Sender)
        {
            Log4cplus.DEBUG_LogMessage(String.Format("Enter"));
            
            bool bWasRequestSuccess = true;
            string sValue = string.Empty;
            string sPatchDetails = string.Empty;

            try
            {                
                DateTime dtNow = DateTime.Now;                
                if (false == a_bWasPostSuccess)
                {                                        
                    // A failed post sends nothing from here. It only increments the shared counter
                    // and logs now plus the interval; with the default 3,600,000 ms, the logged
                    // time is one hour after now.
                    m_RetriesCounter++;
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Callback from {0} send status was not successfully sent, Number of failures = {1} Retry sending status status is scheduled to {2}", m_CallbackName, m_RetriesCounter, dtNow + TimeSpan.FromMilliseconds(m_iPeriodicTimerinterval)));

                }
                else
                {
                    // The result stays true here, and also after a failed post, so this callback
                    // returns false only on an exception.
                    Log4cplus.INFO_LogMessage(String.Format("Info: Callback from {0} send status was successfully sent and stopped sending", m_CallbackName));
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
        /// For Proxy Patch Management timer 
        /// Checks the value received from the relay server
        /// and sends it to the server via the queue.
        /// </summary>          
        public bool PatchManagementRelayServerCallBack(object a_AgentParameter, bool a_bWasPostSuccess, object a_Sender)
        {
            Log4cplus.DEBUG_LogMessage(String.Format("Enter"));

            bool bWasRequestSuccess = true;
            string sValue = string.Empty;
            string sPatchDetails = string.Empty;

            try
            {
                DateTime dtNow = DateTime.Now;
                if (false == a_bWasPostSuccess)
                {
                    m_RetriesCounter++;
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Callback from {0} send status was not successfully sent, Number of failures = {1}, Retry sending status status is scheduled to {2}",
                                                                m_CallbackName, m_RetriesCounter, dtNow + TimeSpan.FromMilliseconds(m_iPeriodicTimerinterval)));
                }
                else
                {
                    string XmlData = string.Empty;
                    // The payload must be a string holding the relay's XML. Any other type,
                    // including null (null is string evaluates false), increments the counter and
                    // returns false.
                    if (!(a_AgentParameter is string))
                    {
                        m_RetriesCounter++;
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Callback from {0} : Parameter is not XML string",
                                                                    m_CallbackName, IncomingMessageMethod.relayPatchManagementSettings.ToString()));
                        bWasRequestSuccess = false;
                    }
                    else
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Info: Callback from {0} has been recieved", m_CallbackName));

                        HttpGetReqHandler HttpReqHandlerObj = CSingleton<HttpGetReqHandler>.CreateInstance();

                        // An empty string is handled like a missing payload: the counter is
                        // incremented, false is returned, and the timer is left unchanged.
                        if (string.IsNullOrEmpty((string)a_AgentParameter))
                        {
                            m_RetriesCounter++;
                            Log4cplus.ERROR_LogMessage(String.Format("Error: Proxy patch Management: Received empty XML"));
                            bWasRequestSuccess = false;
                        }
                        else
                        {
                            // The XML is wrapped under relayPatchManagementSettings with the
                            // two-argument constructor, so the queued message is marked as not
                            // received over SSL.
                            KeyValueConnSource keyNameValue = new KeyValueConnSource(IncomingMessageMethod.relayPatchManagementSettings, ref a_AgentParameter);
                            Log4cplus.INFO_LogMessage(String.Format("Info: Building the command for Queue, KeyValueConnSource 1. {0} 2. {1}", IncomingMessageMethod.relayPatchManagementSettings.ToString(), a_AgentParameter));
                            // Enqueueing comes first, so if the later timer change fails the
                            // settings are still queued, and only the return value reports that
                            // failure.
                            HttpReqHandlerObj.Enqueue(ref keyNameValue);

                            //Once the patch management status has been collected and enqueued - change timer to disabled
                            bWasRequestSuccess = FenbeRex.BelveRex.CSingleton<SendPeriodingStatus>.CreateInstance().ChangePeriodWrapper(ePeriodicSendStatusNames.SEND_STATUS_QUERY_PATCH_MANAGEMENT_RELAY_SETTING, -1, -1);

                            // ChangePeriodWrapper's result becomes the callback's result, so true
                            // means the enqueue ran and the timer change was accepted.
                            if (!bWasRequestSuccess)
                            {
                                Log4cplus.ERROR_LogMessage(String.Format("Error: failed in ChangePeriod function"));
                            }
                            else
                            {
                                Log4cplus.ERROR_LogMessage(String.Format("Info: Callback from {0} rcieved successfully and stopped sending", m_CallbackName));
                            }
                        }
                    }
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
        /// The delegate function that will send the report setting id to its server
        /// </summary>          
        public bool ReportSettingsIDCallBack(object a_AgentParameter, bool a_bWasPostSuccess, object a_Sender)
        {
            Log4cplus.DEBUG_LogMessage(String.Format("Enter"));
            bool bWasRequestSuccess = true;
            try
            {
                // Unlike the other two callbacks, a failed post here returns false and leaves the
                // counter untouched; the timer keeps its current period.
                if (false == a_bWasPostSuccess)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to send setting id, agent will retry again in few minutes"));
                    bWasRequestSuccess = false;
                }
                else
                {
                    //stop the SEND_REPORT_SETTING_ID timer
                    bWasRequestSuccess = FenbeRex.BelveRex.CSingleton<SendPeriodingStatus>.CreateInstance().ChangePeriodWrapper(ePeriodicSendStatusNames.SEND_STATUS_REPORT_SETTINGS_ID, -1, -1);
                    // Only a successful post reaches the SEND_STATUS_REPORT_SETTINGS_ID change
                    // with -1, -1, the same pair the relay callback uses; that call's result is
                    // returned.
                    if (false == bWasRequestSuccess)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to disable timer of send setting id"));
                        bWasRequestSuccess = false;
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: The setting id was sent successfully, and the timer has stopped"));
                    }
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
        /// Variable Area
        /// </summary>
        private string m_CallbackName = string.Empty;
        /// <summary>
        /// Milliseconds, replaced by Init; the callbacks use it only to compute the due time
        /// printed in failure logs.
        /// </summary>
        private int m_iPeriodicTimerinterval = 3600000; //1 hour 
        /// <summary>
        /// Set by Init; public, so other code can reach the sender this callback was registered
        /// with.
        /// </summary>
        public  SendPeriodingStatus m_SendPeriodingStatusObj;

        
        private ePeriodicSendStatusNames m_SendStatusValues;
        private int m_NumberOfRetries = -1;
        /// <summary>
        /// Counts failures across all calls on this instance and is never reset by a success. After
        /// three failed posts and then a success, the next failure logs 4.
        /// </summary>
        private int m_RetriesCounter = 0;
    }
}
