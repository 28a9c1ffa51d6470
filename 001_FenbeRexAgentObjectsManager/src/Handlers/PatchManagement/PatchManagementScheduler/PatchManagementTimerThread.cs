/*
 * Runs a background worker that takes patch-management timer requests from a queue and hands each
 * one to the scan, remediate, reboot or reboot-notification callback given to Init. Callers push
 * requests with Enqueue, which sets an auto-reset event. The worker thread in Run waits on that
 * event and on a stop event, and HandleMessage then drains the queue through Dequeue and routes
 * each item through LaunchAppropriateDelgateFunc. Scan and remediate requests first get a wait
 * time from the PatchMgmtTimerManger singleton, which must lie between zero and 24 hours before
 * the callback is invoked. Init stores the callbacks and starts the thread, and Stop ends it; most
 * public methods report failure through a returned Error rather than by throwing.
 */
using System;
using System.Threading;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using FenbeRex.BelveRex;


namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler
{
    public class PatchManagementTimerThread
    {
        /// <summary>
        /// Static, so this one lock is shared by every instance of the class; Enqueue and Dequeue
        /// both take it around each queue access.
        /// </summary>
        private static Object m_Guard = new Object();
        /// <summary>
        /// Set by Stop; it is index 0 in Run's wait list, so WaitAny reports it first when both
        /// events are signaled.
        /// </summary>
        private AutoResetEvent m_MainThreadStopSignal = new AutoResetEvent(false);
        /// <summary>
        /// Auto-reset: several Enqueue calls made before the worker wakes leave a single signal, so
        /// HandleMessage must empty the whole queue each time it runs.
        /// </summary>
        private AutoResetEvent m_MsgEnqueueSignal = new AutoResetEvent(false);
        /// <summary>
        /// Not thread-safe by itself; it is read and written only while m_Guard is held.
        /// </summary>
        private Queue<PatcMgmtTimerSpecificInfo> m_MainMsgQueue;
        /// <summary>
        /// Loop condition for Run; it is cleared either by Stop directly or by Run when the stop
        /// event fires.
        /// </summary>
        private Boolean m_bMainThreadContinue = true;
        private Thread m_MainThread;
        /// <summary>
        /// Callbacks stored by Init and invoked on the worker thread by
        /// LaunchAppropriateDelgateFunc, so they must be assigned before the thread starts
        /// dispatching.
        /// </summary>
        private PatcMgmtTimerScheduleDelegate m_PatchManagementScanScheduleDelegate;
        private PatcMgmtTimerRemediateDelegate m_PatchManagementRemediateScheduleDelegate;
        private PatcMgmtTimerRebootDelegate m_PatchManagementRebootScheduleDelegate;
        /// <summary>
        /// Shares the reboot delegate type; both reboot cases pass the whole request object to
        /// their callback.
        /// </summary>
        private PatcMgmtTimerRebootDelegate m_PatchManagementRebootNotificationScheduleDelegate;


        /// <summary>
        /// Creates the queue and an unstarted thread; Init later replaces this thread with a fresh
        /// one before starting it, so the constructor alone leaves nothing running.
        /// </summary>
        public PatchManagementTimerThread()
        {
            //create empty task queue
            m_MainMsgQueue = new Queue<PatcMgmtTimerSpecificInfo>();
            m_MainThread = new Thread(Run);
        }


        /// <summary>
        /// Worker loop that waits up to one second at a time on the stop and enqueue events. A
        /// timeout only loops again, which re-checks m_bMainThreadContinue, so a flag cleared by
        /// Stop is noticed within about a second.
        /// </summary>
        private void Run()
        {
            #region Logger
            Log4cplus.DEBUG_LogMessage("Enter");
            #endregion

            // The try wraps the whole loop, so any exception that escapes HandleMessage ends the
            // worker thread after it is logged.
            try
            {
                // Create the wait objects array
                WaitHandle[] MainThreadWaitObjList = new WaitHandle[2];
                MainThreadWaitObjList[0] = m_MainThreadStopSignal;
                MainThreadWaitObjList[1] = m_MsgEnqueueSignal;

                do
                {
                    // Returns 0 for stop, 1 for a queued message, or WaitTimeout after 1000 ms
                    // with neither event set.
                    switch (WaitHandle.WaitAny(MainThreadWaitObjList, 1000))
                    {
                        case 0:
                            m_bMainThreadContinue = false;
                            break;
                        case 1:
                            // HandleMessage gets a null object here; the requests come from the
                            // queue, not from this argument.
                            Object BackendMessageObj = null;
                            HandleMessage(ref BackendMessageObj);
                            break;
                        case WaitHandle.WaitTimeout:
                            break;
                    }

                } while (m_bMainThreadContinue == true);
            }
            catch (Exception e)
            {
                #region Logger
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                #endregion
            }

            #region Logger
            Log4cplus.DEBUG_LogMessage("Leave");
            #endregion
        }


        /// <summary>
        /// Starts the thread held in m_MainThread. A Thread can be started only once; a second
        /// Start on the same object throws ThreadStateException, which is not caught here, so the
        /// caller must handle it, as Init does.
        /// </summary>
        public void Start()
        {
            #region Logger
            Log4cplus.DEBUG_LogMessage("Enter");
            #endregion


                m_MainThread.Start();
                #region Logger
                Log4cplus.DEBUG_LogMessage("thread has been started");
                #endregion


            #region Logger
            Log4cplus.DEBUG_LogMessage("Leave");
            #endregion
        }


        /// <summary>
        /// Stores the four callbacks, then creates and starts a new worker thread. The order
        /// matters because the thread reads the delegate fields when it dispatches. Any failure,
        /// including an error while starting the thread, is returned in the Error instead of being
        /// thrown.
        /// </summary>
        public Error Init(PatcMgmtTimerScheduleDelegate a_pScanDelegate, PatcMgmtTimerRemediateDelegate a_pRemediateDelegate, PatcMgmtTimerRebootDelegate a_pRebootDelegate, PatcMgmtTimerRebootDelegate a_pRebootNotificationDelegate)
        {
            #region Logger
            Log4cplus.DEBUG_LogMessage("Enter");
            #endregion

            Error lcErr = new Error();

            try
            {
                m_PatchManagementScanScheduleDelegate = a_pScanDelegate;
                m_PatchManagementRemediateScheduleDelegate = a_pRemediateDelegate;
                m_PatchManagementRebootScheduleDelegate = a_pRebootDelegate;
                m_PatchManagementRebootNotificationScheduleDelegate = a_pRebootNotificationDelegate;
                // Replaces the thread built in the constructor with a fresh, unstarted one, which
                // Start then launches.
                m_MainThread = new Thread(Run);
                Start();
            }
            catch (Exception e)
            {
                lcErr.SetError(e);
                #region Logger
                Log4cplus.ERROR_LogMessage(lcErr.BuildErrorReport());
                #endregion
            }

            #region Logger
            Log4cplus.DEBUG_LogMessage("Leave");
            #endregion
            return lcErr;
        }


        /// <summary>
        /// Producer side, callable from any thread. Items queued before Init starts the worker stay
        /// in the queue, and the event stays set until the worker's first wait consumes it, so
        /// those items are then drained.
        /// </summary>
        public Error Enqueue(PatcMgmtTimerSpecificInfo Elemenet)
        {
            #region Logger
            Log4cplus.DEBUG_LogMessage("Enter");
            #endregion

            Error lcErr = new Error();

            try
            {
                lock (PatchManagementTimerThread.m_Guard)
                {
                    // The push and the signal both happen under the lock that Dequeue takes, so a
                    // worker woken by the signal blocks until this item is fully queued.
                    m_MainMsgQueue.Enqueue(Elemenet);
                    // Raise the Network Messages enqueue signal
                    m_MsgEnqueueSignal.Set();
                }
            }
            catch (Exception e)
            {
                lcErr.SetError(e);
                #region Logger
                Log4cplus.ERROR_LogMessage(lcErr.BuildErrorReport());
                #endregion
            }

            #region Logger
            Log4cplus.DEBUG_LogMessage("Leave");
            #endregion
            return lcErr;
        }


        /// <summary>
        /// Removes the oldest request, or sets the ref to null when the queue is empty. An empty
        /// queue is not an error: the returned Error stays successful, so callers must test the ref
        /// for null to find the end of the queue.
        /// </summary>
        public Error Dequeue(ref PatcMgmtTimerSpecificInfo pPatcMgmtTimerSpecificInfo)
        {
            #region Logger
            Log4cplus.DEBUG_LogMessage("Enter");
            #endregion

            Error lcErr = new Error();

            try
            {
                lock (PatchManagementTimerThread.m_Guard)
                {
                    //check if q is not empty
                    if (m_MainMsgQueue.Count > 0)
                    {
                        pPatcMgmtTimerSpecificInfo = (PatcMgmtTimerSpecificInfo)m_MainMsgQueue.Dequeue();
                    }
                    else
                    {
                        pPatcMgmtTimerSpecificInfo = null;
                    }
                }
            }
            catch (Exception e)
            {
                lcErr.SetError(e);
                #region Logger
                Log4cplus.ERROR_LogMessage(lcErr.BuildErrorReport());
                #endregion
            }

            #region Logger
            Log4cplus.DEBUG_LogMessage("Leave");
            #endregion
            return lcErr;
        }// Dequeue


        /// <summary>
        /// Dispatches requests in FIFO order until Dequeue yields null. Items enqueued while this
        /// loop runs can be handled here and still leave the event set; the next wake then finds an
        /// empty queue and returns after one Dequeue.
        /// </summary>
        public Error HandleMessage(ref Object sReadMessageObj)
        {
            #region Logger
            Log4cplus.DEBUG_LogMessage("Enter");
            #endregion

            Error lcErr = new Error();
            Boolean bHasNetworkMessages = true;
            String sTaskXcmFilePath = (String)sReadMessageObj;
            PatcMgmtTimerSpecificInfo lcPatcMgmtTimerSpecificInfo = null;

            try
            {
                #region Get all messages in the queue
                do//do-while to cover as many messges as possible in one cycle of the task manager
                {
                    //get a message from the queue
                    lcErr = Dequeue(ref lcPatcMgmtTimerSpecificInfo);
                    // A Dequeue failure is logged and cleared with Reset, and the loop carries on
                    // because bHasNetworkMessages is still true.
                    if (!lcErr.Success)
                    {
                        #region Logger
                        Log4cplus.ERROR_LogMessage("Failed to Dequeue task");
                        #endregion
                        lcErr.Reset();
                    }

                    //is m_TaskQueue empty?
                    else if (lcPatcMgmtTimerSpecificInfo == null)
                    {
                        #region Logger
                        Log4cplus.INFO_LogMessage("Agent network messages queue is null");
                        #endregion
                        bHasNetworkMessages = false;
                    }

                    else
                    {
                        // A failed dispatch is only logged, and the loop moves on to the next
                        // request.
                        lcErr = LaunchAppropriateDelgateFunc(lcPatcMgmtTimerSpecificInfo);
                        if (!lcErr.Success)
                        {
                            #region Logger
                            Log4cplus.ERROR_LogMessage("Failed to launch appropriate delgate");
                            #endregion
                        }
                    }

                } while (bHasNetworkMessages == true);
                #endregion Get all messages in the queue
            }
            catch (Exception e)
            {
                lcErr.SetError(e);
                #region Logger
                Log4cplus.ERROR_LogMessage(lcErr.BuildErrorReport());
                #endregion
            }

            #region Logger
            Log4cplus.DEBUG_LogMessage("Leave");
            #endregion

            // After a normal drain, lcErr holds the last successful Dequeue that found the queue
            // empty, so failures of single items show only in the log.
            return lcErr;
        }


        /// <summary>
        /// Routes one request by its PackTimerPackType. Scan and remediate get a wait time at
        /// half-hour granularity and call their callback only if it is in range. Reboot and reboot
        /// notification pass the request straight to their callbacks, and any other type returns an
        /// error with code 0.
        /// </summary>
        public Error LaunchAppropriateDelgateFunc(PatcMgmtTimerSpecificInfo pPatcMgmtTimerSpecificInfo)
        {
            #region Logger
            Log4cplus.DEBUG_LogMessage("Enter");
            #endregion

            Error lcErr = new Error();

            // Starts at one day so that if CalculateFenbeRexTime fails without writing the ref,
            // the value still lies inside the accepted 0 to 24 hour range.
            TimeSpan CalculatedTimeToFenbeRex = new TimeSpan(1, 0, 0, 0);  // 1 Day default.

            try
            {
                switch (pPatcMgmtTimerSpecificInfo.PackTimerPackType)
                {
                    case ePatchMgmtOperationType.PATCH_MGMT_SCAN_OPERATION:
                        #region delgate = scan
                        {
                            patchCommandSchedule lcPatchCommandSchedule = pPatcMgmtTimerSpecificInfo.PatchCommandScheduleObj;
                            var lPatchManagementScanObjectCommand = new PatchManagementScanObjectCommand();

                            // A failed calculation is logged but does not stop the flow: the range
                            // check still runs on whatever value CalculatedTimeToFenbeRex holds,
                            // and lcErr is then overwritten by the callback result or the range
                            // error.
                            lcErr = CSingleton<PatchMgmtTimerManger>.CreateInstance().CalculateFenbeRexTime(lcPatchCommandSchedule, ref CalculatedTimeToFenbeRex, PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY);
                            if (!lcErr.Success)
                            {
                                #region Logger
                                Log4cplus.ERROR_LogMessage("Failed to calculate fenberex time");
                                #endregion
                            }

                            // Assigned before the range check, so the command carries the value
                            // even when the check below rejects it.
                            lPatchManagementScanObjectCommand.tsScanDuration = CalculatedTimeToFenbeRex;

                            // The bounds are inclusive: exactly 24 hours, such as the one-day
                            // default, passes, while 24 hours and one second, or any negative
                            // span, is rejected and no callback runs.
                            if ( (CalculatedTimeToFenbeRex > TimeSpan.FromHours(24) ||
                                 CalculatedTimeToFenbeRex < TimeSpan.FromHours(0)))
                            {
                                // According to current design : max duration time between two consequence cycles it's 24
                                // Any non reasonable value outfrom this boundary, considered as runtime logic error
                                // In such case abort re-schedule of current thread
                                lcErr.SetError(0,
                                               string.Format("Non reasonable time duration has been accepted fro timer {0} , duration {1} aborting {0} timer ",
                                               pPatcMgmtTimerSpecificInfo.PackTimerPackType, CalculatedTimeToFenbeRex));
                                #region Logger
                                Log4cplus.ERROR_LogMessage(lcErr.BuildErrorReport());
                                #endregion
                            }
                            else
                            {
                                #region Logger
                                Log4cplus.INFO_LogMessage(
                                                         string.Format("Duration time interval for timer {0} is {1} ", 
                                                         pPatcMgmtTimerSpecificInfo.PackTimerPackType, CalculatedTimeToFenbeRex)
                                                         );
                                #endregion
                                lPatchManagementScanObjectCommand.RetryLeftCount = 1; // Number of retries

                                // The callback gets the command with its duration and the
                                // request's PreviousPolicyTime, and its Error becomes this
                                // method's result.
                                lcErr = m_PatchManagementScanScheduleDelegate(lPatchManagementScanObjectCommand, pPatcMgmtTimerSpecificInfo.PreviousPolicyTime);
                                if (!lcErr.Success)
                                {
                                    #region Logger
                                    Log4cplus.ERROR_LogMessage("Failed to set patch management scan schedule");
                                    #endregion
                                }
                            }
                        }
                        #endregion delgate = scan
                        break;

                        case ePatchMgmtOperationType.PATCH_MGMT_REMEDIATE_OPERATION:
                        #region delgate = remediate
                        {
                            patchCommandSchedule lcPatchCommandSchedule = pPatcMgmtTimerSpecificInfo.PatchCommandScheduleObj;

                            lcErr = CSingleton<PatchMgmtTimerManger>.CreateInstance().CalculateFenbeRexTime(lcPatchCommandSchedule, ref CalculatedTimeToFenbeRex, PatchManagementDefinitions.PATCH_MANAGEMENT_GRANULARITY_HALF_HOUR_TIME, PatchManagementDefinitions.PATCH_MANAGEMENT_HALF_HOUR_TIMES_PER_DAY);
                            if (!lcErr.Success)
                            {
                                #region Logger
                                Log4cplus.ERROR_LogMessage("Failed to calculate fenberex time");
                                #endregion
                            }

                            if ((CalculatedTimeToFenbeRex > TimeSpan.FromHours(24) ||
                                 CalculatedTimeToFenbeRex < TimeSpan.FromHours(0)))
                            {
                                // According to current design : max duration time between two consequence cycles it's 24
                                // Any non reasonable value outfrom this boundary, considered as runtime logic error
                                // In such case abort re-schedule of current thread
                                lcErr.SetError(0,
                                               string.Format("Non reasonable time duration has been accepted fro timer {0} , duration {1} aborting {0} timer ",
                                               pPatcMgmtTimerSpecificInfo.PackTimerPackType, CalculatedTimeToFenbeRex));
                                #region Logger
                                Log4cplus.ERROR_LogMessage(lcErr.BuildErrorReport());
                                #endregion
                            }
                            else
                            {
                                // Unlike scan, remediate passes the checked TimeSpan itself rather
                                // than a command object.
                                lcErr = m_PatchManagementRemediateScheduleDelegate(CalculatedTimeToFenbeRex, pPatcMgmtTimerSpecificInfo.PreviousPolicyTime);
                                if (!lcErr.Success)
                                {
                                    #region Logger
                                    Log4cplus.ERROR_LogMessage(" Failed to set patch management remediate schedule");
                                    #endregion
                                }
                            }
                        }
                        #endregion delgate = remediate
                        break;

                    // No time calculation or range check here; the whole request goes to the
                    // reboot callback.
                    case ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION:
                        #region delgate = Reboot
                        {
                            // Current design reboot occur after remediate of patches 
                            lcErr = m_PatchManagementRebootScheduleDelegate(pPatcMgmtTimerSpecificInfo);
                            if (!lcErr.Success)
                            {
                                #region Logger
                                Log4cplus.ERROR_LogMessage("Failed to set patch management remediate reboot");
                                #endregion
                            }
                        }
                        #endregion delgate = Reboot
                        break;

                    // Same shape as the reboot case but routed to the notification callback.
                    case ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION:
                        #region delgate = rebootNotify
                        {
                            // Current design reboot occur after remediate of patches 
                            lcErr = m_PatchManagementRebootNotificationScheduleDelegate(pPatcMgmtTimerSpecificInfo);
                            if (!lcErr.Success)
                            {
                                #region Logger
                                Log4cplus.ERROR_LogMessage("Failed to set patch management remediate reboot notification");
                                #endregion
                            }
                        }
                        #endregion delgate = rebootNotify
                        break;

                    default:
                        #region delgate = default
                        {
                            // Reached for any other value of PackTimerPackType; no callback runs
                            // and the error code is 0.
                            lcErr.SetError(0,
                                           "Failed to set patch management reboot default operation accepted");
                            #region Logger
                            Log4cplus.ERROR_LogMessage(lcErr.BuildErrorReport());
                            #endregion
                        }
                        #endregion delgate = default
                        break;
                }
            }
            catch (Exception e)
            {
                // This also catches a null request or an unset callback field, for example when
                // Init has not stored that delegate, since invoking a null delegate throws
                // NullReferenceException.
                lcErr.SetError(e);
                #region Logger
                Log4cplus.ERROR_LogMessage(lcErr.BuildErrorReport());
                #endregion
            }

            #region Logger
            Log4cplus.DEBUG_LogMessage("Leave");
            #endregion
            return lcErr;
        }


        /// <summary>
        /// Clears the loop flag and signals the stop event, then waits up to 1000 ms for Run to
        /// return. If the thread is still alive after that, it is aborted, and any exception from
        /// Join or Abort comes back in the returned Error.
        /// </summary>
        public Error Stop()
        {
            #region Logger
            Log4cplus.DEBUG_LogMessage("Enter");
            #endregion

            Error LcErr = new Error();

            try
            {
                //stop main thread
                m_bMainThreadContinue = false;
                // The signal wakes WaitAny at once; without it, Run would only see the cleared
                // flag at its next one-second timeout.
                m_MainThreadStopSignal.Set();

                if (!m_MainThread.Join(1000))
                {
                    #region Logger
                    Log4cplus.ERROR_LogMessage(String.Format("Stop Thread timeout = {0} abort thread ", 1000));
                    m_MainThread.Abort();
                    #endregion
                }
            }
            catch (Exception e)
            {
                LcErr.SetError(e);
                #region Logger
                Log4cplus.ERROR_LogMessage(LcErr.BuildErrorReport());
                #endregion
            }

            #region Logger
            Log4cplus.DEBUG_LogMessage("Leave");
            #endregion

            return LcErr;
        }
    }
}
