/*
 * Runs a background loop that answers an agent's status polls over a named pipe and shuts down on
 * request. Init stores the pipe wrapper and stop callback, creates the thread and opens a global
 * close event; Start launches Run once. Run replies "ProcessOnLine" to each "RequestStatus" poll,
 * or, once a stop is requested, sends the ClientResponse object marked "ProcessExit" and leaves
 * its loop. A "ProcessExit" message from the agent calls StopCommandReceived on the control
 * interface. Dispose calls SendCompletionEvent, which raises the stop flag, signals the global
 * event and joins the thread for up to two minutes.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject;

namespace FenbeRex.SessionUtilities
{
    class HandleNamePipeCommunicationThread<T> : System.IDisposable
    {
        /// <summary>
        /// The pipe channel that Run reads messages from and broadcasts replies on.
        /// </summary>
        protected NamePipeCommunicationWrapper m_pNamePipeCommunicationWrapper;
        /// <summary>
        /// Called from the worker thread when the agent sends "ProcessExit".
        /// </summary>
        protected INamePipeCommunicationControlInterface m_INamePipeCommunicationStopControlInterface;

        protected Thread m_pWorkingThread;
        /// <summary>
        /// True from Start until Run decides to leave its loop; Run's loop condition reads it, and
        /// SendCompletionEvent uses it to decide whether there is a thread to wait for.
        /// </summary>
        protected bool m_bIsThreadOnLine;
        protected System.Threading.AutoResetEvent m_bStopEvent;

        protected EventWaitHandle m_EventForSessionUtilitiesClose;

        /// <summary>
        /// Set by SendCompletionEvent on the calling thread and read by Run on the worker thread;
        /// it only changes the next "RequestStatus" reply, so the loop ends after the agent polls
        /// again.
        /// </summary>
        protected bool m_bIsNeedToStopThread;

        /// <summary>
        /// Sent back to the agent, with its status overwritten to "ProcessExit", for the first poll
        /// after a stop was requested.
        /// </summary>
        protected BaseNamePipeDataObject m_szClientResponse;

        protected string m_CurrentProcessSatus = "ProcessOnLine";

        public Error Init(NamePipeCommunicationWrapper a_pNamePipeCommunicationWrapper, INamePipeCommunicationControlInterface a_INamePipeCommunicationStopControlInterface)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();
            try
            {
                //restore the necessary fields
                m_pNamePipeCommunicationWrapper = a_pNamePipeCommunicationWrapper;
                m_INamePipeCommunicationStopControlInterface = a_INamePipeCommunicationStopControlInterface;

                //create thread
                m_pWorkingThread = new Thread(Run);

                //create stop event
                m_bStopEvent = new AutoResetEvent(false);

                //Open event given to us by the service
                m_EventForSessionUtilitiesClose = System.Threading.EventWaitHandle.OpenExisting("Global\\EventForSessionUtilitiesClose");
                if (m_EventForSessionUtilitiesClose == null)
                {
                    l_oError.SetError(Marshal.GetLastWin32Error(), string.Format("Failed to open Event {0}", "Global\\EventForSessionUtilitiesClose"));
                    Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
                }
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_oError;
        }

        public Error Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();

            try
            {
                // A second Start while the flag is set only logs and returns success, so
                // Thread.Start is not called again on this path.
                if (m_bIsThreadOnLine == true)
                {
                    Log4cplus.DEBUG_LogMessage("The handle name pipe communication thread is already running");
                    goto Label_LeaveStart; 
                }

                // Raised before the thread starts so Run's do-while condition already reads true
                // after the first message.
                m_bIsThreadOnLine = true;

                //Start worker thread
                m_pWorkingThread.Start();
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            Label_LeaveStart:
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_oError;
        }

        public Error SendCompletionEvent()
        {

            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();

            DateTime l_oStoppingStartTime = DateTime.MinValue, l_oStoppingCurrentTime = DateTime.MinValue;

            TimeSpan l_oStoppingThreadPacket = TimeSpan.MinValue;

            // Each Join waits at most 10 seconds so progress can be logged between waits; the
            // overall limit comes from cl_iMaxbuttonMinutes.
            int l_iMaxTimeToWaitInMillisecounds = 10000;

            // Total wait limit, compared as 2 * 60 * 1000 = 120000 milliseconds against the
            // elapsed time.
            const int cl_iMaxbuttonMinutes = 2;

            bool l_bThreadStopSignalReceived = false;
            bool l_bExitWithTimeout = false;

            try
            {
                //In case the structure is created, but the thread is not started yet
                if (m_bIsThreadOnLine == false)
                {
                    Log4cplus.WARN_LogMessage("The handle name pipe communication thread is not running");
                    goto Label_LeaveSendCompletionEvent;
                }

                Log4cplus.INFO_LogMessage(string.Format("The handle name pipe communication thread starting to shutdown\n" +
                                                        "Signal the agent that the process need to exit"));

                // Set before the event is signalled so any poll answered from now on reports
                // "ProcessExit".
                m_bIsNeedToStopThread = true;

                if (m_EventForSessionUtilitiesClose != null)
                {
                    // The worker itself leaves its loop only after the agent polls and receives
                    // "ProcessExit", sends "ProcessExit" itself, or a pipe call fails.
                    m_EventForSessionUtilitiesClose.Set();
                }

                Log4cplus.INFO_LogMessage(string.Format("Start waiting to \"name pipe\" communication thread until completed, Max waiting time is {0} minutes", cl_iMaxbuttonMinutes));
                l_oStoppingStartTime = DateTime.Now;

                do
                {
                    // Returns true as soon as the thread has ended, or false after 10 seconds; if
                    // the thread has already ended it returns true at once.
                    l_bThreadStopSignalReceived = m_pWorkingThread.Join(l_iMaxTimeToWaitInMillisecounds);

                    if (l_bThreadStopSignalReceived == true)
                    {
                        l_oStoppingCurrentTime = DateTime.Now;
                        l_oStoppingThreadPacket = l_oStoppingCurrentTime - l_oStoppingStartTime;

                        // The format prints hours, minutes, seconds and milliseconds, so 1.5
                        // seconds appears as 00:00:01:500.
                        Log4cplus.INFO_LogMessage(string.Format("The handle name pipe communication thread responds to stop event successfully, After {0:00}:{1:00}:{2:00}:{3:000}", l_oStoppingThreadPacket.Hours, l_oStoppingThreadPacket.Minutes, l_oStoppingThreadPacket.Seconds, l_oStoppingThreadPacket.Milliseconds));
                    }
                    else
                    {
                        l_oStoppingCurrentTime = DateTime.Now;
                        l_oStoppingThreadPacket = l_oStoppingCurrentTime - l_oStoppingStartTime;

                        // Example: after about twelve 10-second Joins the elapsed time reaches
                        // 120000 ms and the loop stops. The timeout is only logged and is not
                        // recorded in l_oError, so the method still returns success.
                        if (l_oStoppingThreadPacket.TotalMilliseconds >= (cl_iMaxbuttonMinutes * 60 * 1000))
                        {
                            l_bExitWithTimeout = true;

                            Log4cplus.ERROR_LogMessage(string.Format("The handle name pipe communication thread not responds to stop event at time, Timeout After {0:00}:{1:00}:{2:00}:{3:000}", l_oStoppingThreadPacket.Hours, l_oStoppingThreadPacket.Minutes, l_oStoppingThreadPacket.Seconds, l_oStoppingThreadPacket.Milliseconds));
                        }
                        else
                        {
                            Log4cplus.INFO_LogMessage(string.Format("The handle name pipe communication thread Still in Stopping process, Current time past: {0:00}:{1:00}:{2:00}:{3:000}", l_oStoppingThreadPacket.Hours, l_oStoppingThreadPacket.Minutes, l_oStoppingThreadPacket.Seconds, l_oStoppingThreadPacket.Milliseconds));
                        }
                    }
                } while ((l_bThreadStopSignalReceived == false) && (l_bExitWithTimeout == false));

            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            Label_LeaveSendCompletionEvent:
            Log4cplus.DEBUG_LogMessage("Leave");

            return l_oError;
        }

        //Thread Run Method
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();

            BaseNamePipeDataObject l_szRawMessageObject = null;

            try
            {
                do
                {
                    // Blocks until a message arrives; a failure ends the thread through the
                    // cleanup label.
                    l_oError = m_pNamePipeCommunicationWrapper.ReceiveMessage(ref l_szRawMessageObject);

                    if (l_oError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to Receive Message from the agent worker"));
                        m_bIsThreadOnLine = false;
                        goto Label_ReadLoop;
                    }

                    // Messages whose status is neither "RequestStatus" nor "ProcessExit" get no
                    // reply, and the loop reads again.
                    Log4cplus.INFO_LogMessage(string.Format("Receive Message from the agent worker: {0}", l_szRawMessageObject.CurrentStatus));

                    // Both sides are lower-cased, so the comparison ignores case; "requeststatus"
                    // also matches.
                    if (l_szRawMessageObject.CurrentStatus.ToLower() == "RequestStatus".ToLower())
                    {
                        if (m_bIsNeedToStopThread == true)
                        {
                            // The reply uses the preset client response instead of the received
                            // object, and clearing the online flag makes this the last reply
                            // before the loop exits.
                            l_szRawMessageObject = m_szClientResponse;
                            l_szRawMessageObject.CurrentStatus = "ProcessExit";
                            m_bIsThreadOnLine = false;
                        }
                        else
                        {
                            // The received object is echoed back with only its status changed.
                            l_szRawMessageObject.CurrentStatus = "ProcessOnLine";
                        }

                        l_oError = m_pNamePipeCommunicationWrapper.BroadcastMessage(l_szRawMessageObject);

                        if (l_oError.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to broadcast message to the agent worker"));
                            m_bIsThreadOnLine = false;
                            goto Label_ReadLoop;
                        }
                    }
                    else if (l_szRawMessageObject.CurrentStatus.ToLower() == "ProcessExit".ToLower())
                    {
                        Log4cplus.INFO_LogMessage(string.Format("Get exit command from the agent"));

                        // Cleared before the callback so the loop ends after this message whatever
                        // the callback returns; a failed callback breaks out at once with the same
                        // result.
                        m_bIsThreadOnLine = false;
                        l_oError = m_INamePipeCommunicationStopControlInterface.StopCommandReceived();

                        if (l_oError.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to stop the operation"));
                            break;
                        }

                        Log4cplus.INFO_LogMessage(string.Format("The thread responds to stop command successfully"));
                    }

                } while (m_bIsThreadOnLine == true);
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            // Reached on normal loop exit, on goto and after an exception, so the worker closes
            // the global event handle on every path out of the loop.
            Label_ReadLoop:
            try
            {
                if (m_EventForSessionUtilitiesClose != null)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Free event resources for session utilities close"));
                    m_EventForSessionUtilitiesClose.Close();
                    // Nulling the field lets Dispose, which checks the same field, skip a second
                    // Close.
                    m_EventForSessionUtilitiesClose = null;
                }
            }
            catch (Exception l_oException)
            {
                Error l_oError_2 = new Error();
                l_oError_2.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError_2.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Write-only; Run reads the value only when it answers a poll after a stop was requested.
        /// </summary>
        public BaseNamePipeDataObject ClientResponse
        {
            set { m_szClientResponse = value; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_oError = new Error();

            try
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: Sending completion event to worker, Expecting to receive gracefully closure from worker"));
                // SendCompletionEvent returns at once if the thread never started or has already
                // left its loop, so Dispose also completes after a failed Init or Start.
                if (SendCompletionEvent().Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to send completion event"));
                }

                // Closes the event only if the worker's own cleanup has not already done so.
                if (m_EventForSessionUtilitiesClose != null)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Free event resources for session utilities close"));
                    m_EventForSessionUtilitiesClose.Close();
                    m_EventForSessionUtilitiesClose = null;
                }
            }
            catch (Exception e)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception happened in  launch popup utility, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion IDisposable Members
    }
}
