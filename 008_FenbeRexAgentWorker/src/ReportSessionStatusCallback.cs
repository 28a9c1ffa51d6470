/*
 * Callback for the report-session status post. A failed post is logged and returns false. A
 * successful one reconfigures the ScheduleGetTimer of the HttpGetReqHandler singleton through
 * TimerChangeSetting with -1 and 3000. The constructor takes the callback name, and Init records a
 * message type and a report-sessions hash. Exceptions anywhere are logged and become false.
 */
using System;
using System.Linq;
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
    public class ReportSessionStatusCallback
    {
        private messageType m_oMessageType;
        /// <summary>
        /// Empty until Init replaces it; a null passed to Init is stored as it is.
        /// </summary>
        private string m_szReportSessionsHash = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportSessionStatusCallback(string CallbackName)
        {
            m_CallbackName = CallbackName;
        }

        /// <summary>
        /// 
        /// The delegate function that will be called once the report
        /// session status message has been posted to the server
        /// 
        /// </summary>          
        public bool SessionStatusCallBack(object  a_obj,bool a_bWasPostSuccess,object a_Sender)
        {
            Log4cplus.DEBUG_LogMessage(String.Format("Enter"));
            bool bWasRequestSuccess = true;
            string sValue = string.Empty;

            try
            {
                // A failed post leaves the timer as it is and only reports false.
                if (false == a_bWasPostSuccess)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Report Session status message was not successfully sent"));
                    bWasRequestSuccess = false;

                }
                else
                {
                    Log4cplus.INFO_LogMessage("Info: report session status message was sent successfully");

                    HttpGetReqHandler HttpGetReqObj = FenbeRex.BelveRex.CSingleton<HttpGetReqHandler>.CreateInstance();

                    int newIintervalSubSeqFailure = 3000;
                    // These values are applied on every successful post, so two successes in a row
                    // pass -1 and 3000 twice. TimerChangeSetting's return value does not affect
                    // this callback's result; only an exception makes it false.
                    HttpGetReqObj.TimerChangeSetting(HttpGetReqObj.ScheduleGetTimer, -1, newIintervalSubSeqFailure);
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
        /// Initilaize the object
        /// </summary>
        public bool Init(messageType l_oMessageType, string szReportSessionsHash)
        {
            bool bWasRequestSuccess = true;
            try
            {
                Log4cplus.DEBUG_LogMessage(String.Format("Enter"));

                // Only field assignments run inside the try, so Init returns true for any
                // arguments, including a null hash.
                m_oMessageType = l_oMessageType;
                m_szReportSessionsHash = szReportSessionsHash;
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


        /// <summary>
        /// Variable Area
        /// </summary>
        private string m_CallbackName = string.Empty;
    }//end class
}//end namespace
