/*
 * Runs patch scans on a dedicated worker thread. Callers queue scan commands, and the worker
 * drains them, makes sure the patch agent is installed, then runs each scan on a further
 * short-lived thread while it waits for completion, a stop, or the end of the command's time
 * frame. The scan thread calls the external scanner through a helper, converts its XML output into
 * patchScanResults and, unless a full list is requested, compares it with the previous scan saved
 * as XML beside the assembly, so that only added and removed patches are reported. Finished
 * results are serialized and handed to the owning Handler through Notify, or handed back to the
 * caller when the command carries its own completion event. Proxy failures are requeued on a retry
 * queue that a one-shot timer fires later, and they fall back to a direct scan when retries run
 * out. One lock object guards both queues; Init must run before Start, and Start before Stop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;
using System.Reflection;
using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementInstallation;
using System.Threading;
using FenbeRex.AgentObjectsManager.NamePipeCommunication;
using System.Diagnostics;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.AgentObjectsManager;
using FenbeRex.AgentObjectsManager.Helpers;
using Microsoft.Win32;
using System.Management;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.UnmanagedInterface;


using FenbeRex.ZendaNex.Error;
using System.Xml;
using System.Xml.Serialization;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement
{

   

    /// <summary>
    /// Owns the worker thread, the two scan queues and the baseline file path. Every queue access
    /// from another thread goes through m_pSynchronizationObject.
    /// </summary>
    class PatchScanEngine
    {
        #region Protected Constants

        /// <summary>
        /// Absolute XPath queries into the scanner's result document. The first two select product
        /// elements whose child elements are individual hotfixes; the last two select the error and
        /// category entries that DetectIsScanFailed inspects.
        /// </summary>
        protected const string HOT_FIXES_XPATH = "/Data/Scan/hosts/host/hotfixes/product";
        protected const string MISSING_HOTFIXES_XPATH = "/Data/Scan/hosts/host/alerts/missing_hotfixes/product";
        protected const string SCAN_ERROR_XPATH = "/Data/Scan/hosts/host/Errors/Error";
        protected const string CATEGORY_OF_RESULTS_XPATH = "/Data/Scan/hosts/host/CategoriesOfResults/CategoryOfResults";

       
        #endregion Constants

        #region Protected Members

        /// <summary>
        /// Also supplies PatchManagementInterface.StopScan and the proxy settings; Stop and
        /// HandleStopEvent dispose it.
        /// </summary>
        protected PatchManagementInstallationEngine m_pPatchManagementInstallationEngine; // Points to engine object use to controll and execute patches scan and installation
        /// <summary>
        /// Built in Init as PatchManagementUtility\LastFenbeRexSchemaScanResult.xml under the
        /// executing assembly's directory. ReplaceScanSchema overwrites it after each analysed
        /// scan, and LoadFenbeRexLastScanSchema reads it back as the baseline for the next
        /// differential report.
        /// </summary>
        protected string m_szLastFenbeRexScanSchemaResultPath;  // store the last fenberex scan schama that return from landetro scan result
        /// <summary>
        /// Both dictionaries are keyed by patchId. BuildPatchListFromPreviousScan fills them from
        /// the baseline, and ScanForNewHotFix deletes every id seen in the new scan, so whatever is
        /// left is what BuildRemovedHotFixLists reports as removed.
        /// </summary>
        protected Dictionary<string, hotfixAttributes> m_pRemoveOldInstalledHotFixList; // Temporary Hold the list on removed installed patch between scans;
        protected Dictionary<string, hotfixAttributes> m_pRemoveOldMissingHotFixList; // Temporary Hold the list on removed missing patch patch between scans

        protected Thread m_WorkingThread; // holds a pointer to working thread
        protected bool m_bIsThreadOnLine; // flag control on thread life time 
        /// <summary>
        /// All four events are auto-reset: a Set releases one wait and then clears itself, so
        /// several Sets made before anyone waits collapse into a single wake-up.
        /// </summary>
        protected AutoResetEvent m_StopEvent;  // stop event
        protected AutoResetEvent m_NewScanEvent; // new scan event
        protected AutoResetEvent m_pScanCompletedEvent; // scan completed event 
        protected AutoResetEvent m_RetryScanEvent; // retry scan event
        /// <summary>
        /// One-shot timer (AutoReset false) armed by RetryScanCommand. Its Elapsed handler runs on
        /// a pool thread and only sets m_RetryScanEvent.
        /// </summary>
        protected System.Timers.Timer m_pRetryTimer; // timer for retry scan operation
        /// <summary>
        /// InsertQNewScanMessage adds to this queue from any thread and the worker drains it.
        /// DisableScan and CleanScanCommandsFromQueue also empty it.
        /// </summary>
        protected Queue<PatchManagementScanObjectCommand> m_pScanQueue; // holds a list of scan jobs
        protected Queue<PatchManagementScanObjectCommand> m_pRetryScanQueue; // holds a list of retry jobs jobs
        /// <summary>
        /// Guards both queues. The events are set outside this lock.
        /// </summary>
        protected Object m_pSynchronizationObject; // object used in synchronization Other Threads
        protected Handler m_pSourceHandle; // Points to the owner of the scan patch engine
        protected string m_szHandlerName; // The name of the handler that own the scan patch engine

        /// <summary>
        /// Shared scratch buffer. WriteReportToLog and DetectIsScanFailed each replace it with a
        /// new builder before writing to it.
        /// </summary>
        protected StringBuilder m_pAnalysisReportToLog; //  used to wright analysis report in run time
        /// <summary>
        /// Passed to the scan helper in InvokPachesScan and stopped in Stop.
        /// </summary>
        protected NamePipeCommunicationThreadList m_pNamePipeCommunicationThreadList; // call to connect legacy behave with new patch management solution

        #endregion Members

        #region Public Methods

        /// <summary>
        /// All real setup happens in Init. Until Init runs, the queues, events and lock object are
        /// null, so Init must come before Start or InsertQNewScanMessage.
        /// </summary>
        public PatchScanEngine()
        {
            
            Log4cplus.DEBUG_LogMessage("Enter");


            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// Stores the collaborators and builds the baseline path. Then creates the worker thread
        /// (not yet started), the three main events, both queues, the lock object, the retry event
        /// and the retry timer. Any exception is caught and returned in the Error, not thrown.
        /// </summary>
        public Error Init(PatchManagementInstallationEngine a_pPatchManagementInstallationEngine, Handler a_pSourceHandle, string a_szHandlerName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error Err = new Error();
            try
            {
                m_pPatchManagementInstallationEngine = a_pPatchManagementInstallationEngine;
                m_szHandlerName = a_szHandlerName;
                m_pSourceHandle = a_pSourceHandle;

                m_szLastFenbeRexScanSchemaResultPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"PatchManagementUtility\LastFenbeRexSchemaScanResult.xml");

                // The thread is only created here; Start is what runs it.
                m_WorkingThread = new Thread(Run);


                m_StopEvent = new AutoResetEvent(false);
                m_NewScanEvent = new AutoResetEvent(false);
                m_pScanCompletedEvent = new AutoResetEvent(false);

                m_pScanQueue = new Queue<PatchManagementScanObjectCommand>();
                m_pSynchronizationObject = new Object();

                


                m_pRetryScanQueue = new Queue<PatchManagementScanObjectCommand>();
                m_RetryScanEvent = new AutoResetEvent(false);
                // The timer stays disabled until RetryScanCommand sets an interval and enables it.
                m_pRetryTimer = new System.Timers.Timer();
                m_pRetryTimer.Elapsed += RetryTimerCallBack; // attach a retry scan timer event
                m_pRetryTimer.AutoReset = false;
                m_pRetryTimer.Enabled = false;

                m_pNamePipeCommunicationThreadList = new NamePipeCommunicationThreadList();
            }
            catch (System.Exception e) {

                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
                
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;
        }

        /// <summary>
        /// Callable from any thread. The command is queued under the lock before the event is set,
        /// so the worker never wakes to find the queue empty. Several calls made before the worker
        /// wakes produce one wake-up, and HandleNewScanEvent then drains every queued command in
        /// that single pass.
        /// </summary>
        public Error InsertQNewScanMessage(PatchManagementScanObjectCommand a_pPatchManagementScanObjectCommand) {

            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = new Error();

           

            try
            {
                lock (this.m_pSynchronizationObject) {

                    m_pScanQueue.Enqueue(a_pPatchManagementScanObjectCommand);   
                }

                m_NewScanEvent.Set();
                               
                

                
                
            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Starts the worker thread if it is not already marked online. m_bIsThreadOnLine serves
        /// both as the started flag and as the loop condition in Run.
        /// </summary>
        public Error Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error Err = new Error();
            
            try
            {

                if (m_bIsThreadOnLine == true)
                {
                    Log4cplus.DEBUG_LogMessage("Thread already running");
                }
                else
                {
                    m_bIsThreadOnLine = true;

                    m_WorkingThread.Start();
                }
            }
            catch (System.Exception e) {

                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;
        }

        /// <summary>
        /// Shutdown order: clear the online flag and set the stop event so the worker loops end,
        /// dispose the installation engine, stop the pipe threads, then give the worker 2000 ms to
        /// exit before aborting it.
        /// </summary>
        public Error Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error Err = new Error();
            int SPIN_TIME = 2000;
            try
            {
                m_bIsThreadOnLine = false;
                m_StopEvent.Set();

                if (m_pPatchManagementInstallationEngine != null) {

                    m_pPatchManagementInstallationEngine.Dispose();
                }

                // This assignment replaces Err, so unless a later exception occurs, the method
                // returns the pipe threads' stop result.
                Err = m_pNamePipeCommunicationThreadList.Stop();

                if (!Err.Success) {

                    Log4cplus.ERROR_LogMessage("Failed to stop name pipe communication thread");
                }

                // Join returns false when the thread has not ended within SPIN_TIME milliseconds.
                if (!m_WorkingThread.Join(SPIN_TIME)) {

                    Log4cplus.ERROR_LogMessage("Thread not responds to stop event, call abort");
                    m_WorkingThread.Abort();

                }

                

             
            }
            catch (System.Exception e)
            {

                Err.SetError(e);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return Err;
        }


        #endregion Methods

        #region Protected Methods

        /// <summary>
        /// Body of the worker thread. It waits on the stop, new-scan and retry events in that array
        /// order; WaitAny returns the lowest index among the signalled handles, so a pending stop
        /// wins over pending scans. Each wake handles one kind of event, times it with a Stopwatch
        /// and logs the outcome. The loop ends once m_bIsThreadOnLine is false, which Stop, the
        /// stop case here or HandleStopEvent can set.
        /// </summary>
        protected void  Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();

            WaitHandle[] pWaitHandledArray = new WaitHandle[]{
                this.m_StopEvent,
                this.m_NewScanEvent,
                this.m_RetryScanEvent
            };

            int nWaitResult = 0;
            TimeSpan ts = TimeSpan.MinValue;

            // Carried across iterations and set through ref by the two handlers. When a handler
            // returns a failed Error, this value is forced to eScanFailed before logging.
            eScanResult eTheScanResult = eScanResult.eScanFailed;


            do
            {
                try
                {
                    // int.MaxValue milliseconds is about 24.8 days. The default branch therefore
                    // runs only when no event arrives in that span, in which case WaitAny returns
                    // WaitHandle.WaitTimeout.
                    nWaitResult =  WaitHandle.WaitAny(pWaitHandledArray, int.MaxValue);

                    switch (nWaitResult) { 
                        case 0: //Stop event
                            Log4cplus.INFO_LogMessage("Stop event occurred");
                            m_bIsThreadOnLine = false;
                            break;
                        case 1: // New scan Event
                            Log4cplus.INFO_LogMessage("Starting new Patch scan");
                            var stopWatch1 = new Stopwatch();
                            stopWatch1.Start();
                            err = HandleNewScanEvent(ref eTheScanResult);
                            if (!err.Success) {
                                Log4cplus.ERROR_LogMessage("Failed to handle new scan event");
                                eTheScanResult = eScanResult.eScanFailed;
                            }
                            stopWatch1.Stop();
                            ts = stopWatch1.Elapsed;
                            switch (eTheScanResult) { 
                                case  eScanResult.eScanFailed:
                                    // Elapsed time is printed as hh:mm:ss plus hundredths; for
                                    // example, 1234 ms prints as 00:00:01.23.
                                    Log4cplus.ERROR_LogMessage(String.Format("Patch Scan has been completed with failure, Elapsed time {0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));
                                    break;
                                case eScanResult.eScanCompletedSuccessfully:
                                    Log4cplus.Persistent_LogMessage(String.Format("Patch Scan has been completed successfully, Elapsed time {0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));
                                    break;
                                case eScanResult.eScanNeedRetry:
                                    Log4cplus.ERROR_LogMessage(String.Format("Patch reschedule for retry, Elapsed time {0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));
                                    break;
                                default:
                                    Log4cplus.ERROR_LogMessage(String.Format("Unknown type of scans result received {0}", eTheScanResult.ToString()));
                                    break;

                            }                            
                            break;
                        case 2: // retry scan event
                            Log4cplus.Persistent_LogMessage("Starting retry scan");
                            var stopWatch2 = new Stopwatch();
                            stopWatch2.Start();
                            // A retry wake handles exactly one job from the retry queue, because
                            // RetryScanCommand arms the timer once for each requeued job.
                            err = HandleRescanEvent(ref eTheScanResult);
                            if (!err.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to handle rescan event");
                                eTheScanResult = eScanResult.eScanFailed;
                            }
                            stopWatch2.Stop();
                            ts = stopWatch2.Elapsed;
                            switch (eTheScanResult)
                            {
                                case eScanResult.eScanFailed: 
                                    Log4cplus.ERROR_LogMessage(String.Format("Patch rescan has been completed with failure, Elapsed time {0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));
                                    break;
                                case eScanResult.eScanCompletedSuccessfully:
                                    Log4cplus.INFO_LogMessage(String.Format("Patch rescan has been completed successfully, Elapsed time {0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));
                                    break;
                                case  eScanResult.eScanNeedRetry:
                                    Log4cplus.INFO_LogMessage(String.Format("Patch reschedule for retry, Elapsed time {0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10));
                                    break;
                                default:
                                    Log4cplus.ERROR_LogMessage(String.Format("Unknown type of scans result received {0}", eTheScanResult.ToString()));
                                    break;
                            }
                            break;
                        default:
                            Log4cplus.WARN_LogMessage("Wait timeout occurred");
                            break;
                    
                    
                    }

                    
                }
                catch (System.Exception e) {
                    // The exception is logged and the loop carries on, so one failing scan does
                    // not end the worker.
                    err.SetError(e);
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                }

            } while(m_bIsThreadOnLine);

            Log4cplus.DEBUG_LogMessage("Leave");
            
        }

        /// <summary>
        /// Dequeues commands one at a time under the lock and processes each outside it, so callers
        /// can keep queueing during a scan. For each command it first asks the installation engine
        /// to install the patch agent, then runs the scan. The loop ends when the queue is empty or
        /// the worker is stopping. If installation fails, the command's waiter, if any, is released
        /// with that error and the loop stops; later commands stay queued until the next new-scan
        /// signal.
        /// </summary>
        protected Error HandleNewScanEvent(ref eScanResult a_ScanResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            PatchManagementScanObjectCommand pScanJob = null;
            bool bQueueIsEmpty = false;
            // Always false here; it is passed as the third EnqueueCommand argument.
            bool bForceScan = false;
            
            try
            {
                do
                {

                    pScanJob = null;
                    lock (m_pSynchronizationObject) 
                    {
                        if (m_pScanQueue.Count > 0)
                        {
                            pScanJob = m_pScanQueue.Dequeue();
                            bQueueIsEmpty = false;

                            
                        }
                    }

                    if (pScanJob == null)
                    {
                        bQueueIsEmpty = true;
                    }
                    else
                    {    
                        
                        // Runs before every scan so the scanner is present. A failure ends this
                        // drain loop at once.
                        err = m_pPatchManagementInstallationEngine.EnqueueCommand(PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement, true, bForceScan);
                        if (!err.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to install patch management agent");
                            if (pScanJob.CustomCompletedWaitEvent != null)
                            {
                                pScanJob.CustomScanResult = err;
                                pScanJob.CustomCompletedWaitEvent.Set();
                            }
                            break;
                        }

                        // a_ScanResult is overwritten by each scan, so after the queue is drained
                        // it reflects the last command processed.
                        err = PatchScanManagement(pScanJob, ref a_ScanResult);
                        if (!err.Success) {

                            Log4cplus.ERROR_LogMessage("Failed to run patch scan job");
                        }
                    }

                } while (m_bIsThreadOnLine && !bQueueIsEmpty);


            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Processes at most one command from the retry queue, using the same install-then-scan
        /// steps as HandleNewScanEvent. An empty queue is only logged and returns success; this can
        /// happen when CleanScanCommandsFromQueue emptied the retry queue after the timer had been
        /// armed.
        /// </summary>
        protected Error HandleRescanEvent(ref eScanResult a_ScanResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            PatchManagementScanObjectCommand pScanJob = null;
            
            bool bForceScan = false;

            try
            {
                
                pScanJob = null;
                lock (m_pSynchronizationObject)
                {
                    if (m_pRetryScanQueue.Count > 0)
                    {
                        pScanJob = m_pRetryScanQueue.Dequeue();

                    }
                }

                if (pScanJob == null)
                {
                    Log4cplus.INFO_LogMessage("No Rescan job found in the queue");                 

                }
                else
                {
                     err = m_pPatchManagementInstallationEngine.EnqueueCommand(PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement, true, bForceScan);
                    if (!err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to install patch management agent");
                        if (pScanJob.CustomCompletedWaitEvent != null)
                        {
                            pScanJob.CustomScanResult = err;
                            pScanJob.CustomCompletedWaitEvent.Set();
                        }
                        // Skips the scan. The label sits after the catch block, so err keeps the
                        // install failure.
                        goto L0;
                    }


                    err = PatchScanManagement(pScanJob, ref a_ScanResult);
                    if (!err.Success)
                    {

                        Log4cplus.ERROR_LogMessage("Failed to run patch scan job");
                    }
                }
                
               

            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Runs one command on a separate scan thread and blocks until that thread reports
        /// completion or the worker is told to stop. It first checks the command's time frame;
        /// StartScanOperation is stamped only on the first attempt, so retries count against the
        /// same budget. The three-slot object array is the only channel to the scan thread: slot 0
        /// holds the eScanResult, slot 1 the command and slot 2 the patchScanResults. The thread
        /// writes slots 0 and 2 before it sets m_pScanCompletedEvent.
        /// </summary>
        protected Error PatchScanManagement(PatchManagementScanObjectCommand a_pPatchManagementScanObjectCommand, ref eScanResult a_ScanResult) {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            Thread pScanThread = null;
            object[] pThreadParameterArray = null;
            DateTime CurrentTime;
            WaitHandle[] pScanWaitArray = null;
            int nWaitResult = 0;
            bool bIsThreadOnline = true;
            // A span of Timeout.Infinite (-1) milliseconds marks a command with no time limit;
            // RetryScanCommand uses the same marker.
            TimeSpan ScanJobRepeat = new TimeSpan(0, 0, 0, 0, (int)Timeout.Infinite);
            TimeSpan timeSpanScanDuration = TimeSpan.MinValue;
            TimeSpan timeSpanLeft = TimeSpan.MinValue;
            patchScanResults pPreviousFenbeRexScanResults = null;

            try
            {
                CurrentTime = DateTime.Now;

                if (a_pPatchManagementScanObjectCommand.StartScanOperation == DateTime.MinValue) {

                    a_pPatchManagementScanObjectCommand.StartScanOperation = CurrentTime;
                }



                pThreadParameterArray = new object[3];
                pThreadParameterArray[0] = eScanResult.eScanCompletedSuccessfully;
                pThreadParameterArray[1] = a_pPatchManagementScanObjectCommand;
                pThreadParameterArray[2] = null;

                if (a_pPatchManagementScanObjectCommand.tsScanDuration != ScanJobRepeat)
                {
                    // Example: with tsScanDuration of 60 minutes and a first attempt 45 minutes
                    // ago, 15 minutes remain, and that becomes the wait limit below. At 60 minutes
                    // or later, the command is cancelled without scanning.
                    timeSpanScanDuration = (CurrentTime - a_pPatchManagementScanObjectCommand.StartScanOperation);
                    timeSpanLeft = (a_pPatchManagementScanObjectCommand.tsScanDuration - timeSpanScanDuration);
                    if (timeSpanLeft.TotalMinutes <= 0) {
                        Log4cplus.ERROR_LogMessage(String.Format("Canceling scan command, Work time frame is over, Total Work Time {0} Minutes, Time frame {1} Minutes",timeSpanScanDuration.TotalMinutes, a_pPatchManagementScanObjectCommand.tsScanDuration.TotalMinutes));
                        // A cancelled command still produces a result: an empty patchScanResults
                        // carrying error text and account fields, which HandleScanCompleted sends
                        // as a failed scan.
                        pPreviousFenbeRexScanResults = new patchScanResults();
                        pPreviousFenbeRexScanResults.commandErrorDescription = "Scan Time farm is over cancel the scan";
                        ApplyAccountOnScanResultsSchema(a_pPatchManagementScanObjectCommand, pPreviousFenbeRexScanResults);
                        
                        
                        pThreadParameterArray[0] = eScanResult.eScanFailed;
                        pThreadParameterArray[1] = a_pPatchManagementScanObjectCommand;
                        pThreadParameterArray[2] = pPreviousFenbeRexScanResults;

                        err = HandleScanCompleted(pThreadParameterArray, ref a_ScanResult);
                        if (!err.Success)
                        {
                            Log4cplus.ERROR_LogMessage("ailed to handle scan completed");
                            goto L0;
                        }

                        bIsThreadOnline = false;
                        
                        goto L0;

                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: Patch Management,  The Scan Job have left {0} minutes to complete", timeSpanLeft.TotalMinutes));
                    }
                }
                else
                {
                    // Passing this -1 ms span to WaitAny means waiting with no timeout.
                    timeSpanLeft = a_pPatchManagementScanObjectCommand.tsScanDuration;
                    Log4cplus.INFO_LogMessage("The Scan Job have infinity working time frame");

                }

                // Stop is listed first so that, if both events are signalled, the stop is handled
                // rather than the result.
                pScanWaitArray = new WaitHandle[]{
                    this.m_StopEvent,
                    this.m_pScanCompletedEvent
                };

                
                
                // start the thread that will run the patch scan
                
                pScanThread = new Thread(RunPachesScanThread);                
                // The scan thread owns pThreadParameterArray until it sets m_pScanCompletedEvent.
                // Slots 0 and 2 are read only after that event, which keeps this handoff
                // consistent.
                pScanThread.Start(pThreadParameterArray);

                do
                {
                    // Every pass waits the full timeSpanLeft again; the limit is not shortened by
                    // time already spent waiting.
                    nWaitResult = WaitHandle.WaitAny(pScanWaitArray, timeSpanLeft);

                    switch (nWaitResult)
                    {
                        case 0: //Stopevent
                            Log4cplus.INFO_LogMessage("Stop Event occurred");
                            // Because HandleStopEvent clears m_bIsThreadOnLine, the worker also
                            // leaves Run after this. The stop event is auto-reset, and this wait
                            // has already consumed it.
                            err = HandleStopEvent(pScanThread);
                            bIsThreadOnline = false;
                            break;
                        case 1: //Scan completed event
                            Log4cplus.INFO_LogMessage("Scan completed event occurred, The sub thread has completed the scan task");
                            err = HandleScanCompleted(pThreadParameterArray, ref a_ScanResult);
                            bIsThreadOnline = false;                           
                            break;
                        default:
                            Log4cplus.WARN_LogMessage("Scan working time frame is over, Using LANDETRO COM API to cancel the scan job");
                            // On timeout the scanner is asked to cancel, but the loop keeps
                            // waiting; the result still arrives through m_pScanCompletedEvent once
                            // the scan thread returns. A failed StopScan is only logged and reset,
                            // so it does not mark this wait as failed.
                            err = m_pPatchManagementInstallationEngine.PatchManagementInterface.StopScan();
                            if (!err.Success) {
                                Log4cplus.WARN_LogMessage("\"Stop Scan\" has failed");
                                err.Reset();                                
                            }
                            bIsThreadOnline = true;
                            break;


                    }

                    if (!err.Success) {
                        Log4cplus.ERROR_LogMessage("Failed to Handle one of the wait events");
                    }


                } while (bIsThreadOnline);

            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Marks the worker as stopping and gives the scan thread one second to finish. If the
        /// thread is still running, the installation engine is disposed and the thread is aborted.
        /// In both cases PatchScanManagement then stops waiting.
        /// </summary>
        protected Error HandleStopEvent(Thread a_ScanThread) {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();

            try
            {
                


                // the stop event command was detected on main loop.
                m_bIsThreadOnLine = false;



                if (!a_ScanThread.Join(1000))
                {

                    Log4cplus.ERROR_LogMessage("Thread not responds to stop event, call abort");                    
                    m_pPatchManagementInstallationEngine.Dispose();
                    a_ScanThread.Abort();

                
                }

            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Reads the array the scan thread filled, copies slot 0 into a_eScanResult and branches on
        /// it. A success is sent and then both queues are cleared, since the fresh result answers
        /// every pending request. A failure is sent without touching the queues. A retry is
        /// requeued by RetryScanCommand. Any other value matches no case and nothing is done.
        /// </summary>
        protected Error HandleScanCompleted(object[] l_pInputArgument, ref eScanResult a_eScanResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            eScanResult eScanResult = eScanResult.eScanCompletedSuccessfully;
            PatchManagementScanObjectCommand pScanCommand = null;
            patchScanResults pScanResults = null;

            try
            {

                eScanResult = (eScanResult) l_pInputArgument[0];
                a_eScanResult = eScanResult; 
                pScanCommand = (PatchManagementScanObjectCommand)l_pInputArgument[1];
                pScanResults = (patchScanResults)l_pInputArgument[2];
                switch (eScanResult) { 
                    case eScanResult.eScanCompletedSuccessfully: // scan completed  successfully need to handle 
                        Log4cplus.INFO_LogMessage("The Task scan was successfully completed, sending result to FenbeRex Server");
                        err = SendScanResultToFenbeRexServer(pScanCommand, pScanResults);
                        if (!err.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to send scan result to fenberex server");
                        }
                        else
                        {
                            // Runs only after a successful send. Each queued command's waiter is
                            // released and the command is dropped.
                            err = CleanScanCommandsFromQueue();
                            if (!err.Success)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to clean scan commands from queue");
                            }
                        }
                        break;
                    case eScanResult.eScanFailed:
                        Log4cplus.INFO_LogMessage("The Task scan was Ended in failure, sending result to FenbeRex Server");
                        err = SendScanResultToFenbeRexServer(pScanCommand, pScanResults);
                        if (!err.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to send scan result to fenberex server");
                        }
                        break;
                        
                        
                    case eScanResult.eScanNeedRetry:
                        Log4cplus.INFO_LogMessage("he Task scan was Ended in failure, The task will be retry");
                        err = RetryScanCommand(pScanCommand, pScanResults);
                        if (!err.Success) {
                            Log4cplus.ERROR_LogMessage("Failed to retry scan command");

                        }
                        break;
                }

            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Body of the per-scan thread, started by PatchScanManagement with the shared array. It
        /// reads the proxy settings, scans once and grades the outcome. The finally block writes
        /// the grade and results back and sets m_pScanCompletedEvent even after an exception, so
        /// the waiting thread is always released.
        /// </summary>
        protected void RunPachesScanThread(object a_pArgument)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = new Error();
            object[] pThreadParameterArray = (object[])a_pArgument;
            PatchManagementScanObjectCommand pScanCommand = null;
            patchScanResults pDifScanResults = null;
            bool bSuseecd = false;
            eScanResult eResult = eScanResult.eScanCompletedSuccessfully;
            Error ScanOpError = null;
            bool bIsLandetroAgentSetToProxy = false;
            string szLandetroProxyAddress = null;
            int nLandetroProxyPort = 0;
            bool bDownloadPatchFromInternet = false;

            try
            {


                eResult = (eScanResult)pThreadParameterArray[0];
                pScanCommand = (PatchManagementScanObjectCommand)pThreadParameterArray[1];
                pDifScanResults = (patchScanResults)pThreadParameterArray[2];
                err = m_pPatchManagementInstallationEngine.GetLandetroProxyAddress(ref szLandetroProxyAddress, ref nLandetroProxyPort, ref bDownloadPatchFromInternet);

                if (!err.Success) {

                    Log4cplus.ERROR_LogMessage("Failed to get landetro proxy address and port");
                    eResult = eScanResult.eScanFailed;
                }
                else
                {
                    // ScanOpError receives the scan's own error, kept separate from err, and
                    // bIsLandetroAgentSetToProxy reports whether the scanner went through a proxy.
                    // The grading below uses all three values.
                    err = RunPachesScan(pScanCommand, szLandetroProxyAddress, nLandetroProxyPort, bDownloadPatchFromInternet, ref pDifScanResults, ref ScanOpError, ref bIsLandetroAgentSetToProxy);
                    if (!err.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Failed to scan for missing patches, Error description: {0}", pDifScanResults.commandErrorDescription));
                        eResult = eScanResult.eScanFailed;
                    }

                    if (err.Success == false || ScanOpError.Success == false)
                    {
                        bSuseecd = false;
                    }
                    else
                    {
                        bSuseecd = true;
                    }

                    // Grading order: success when both errors are clear; a failure without a proxy
                    // is final; a proxy failure with retries left becomes eScanNeedRetry; with no
                    // retries and no internet permission the failure is final; otherwise the scan
                    // is repeated directly. Example: RetryLeftCount 2 allows two retries, with
                    // RetryScanCommand decrementing it to 1 and then 0; the third proxy failure
                    // then falls back to the direct scan.
                    if (bSuseecd)
                    {
                        Log4cplus.INFO_LogMessage("Scan was Succeeded, Submit result to the server");
                        eResult = eScanResult.eScanCompletedSuccessfully;
                    }
                    else if (bSuseecd == false && bIsLandetroAgentSetToProxy == false)
                    {
                        Log4cplus.INFO_LogMessage("Scan was failed using  LANDETRO Cloud Server, Submit result to the server");
                        eResult = eScanResult.eScanFailed;
                    }
                    else if (pScanCommand.RetryLeftCount > 0)
                    {
                        // err is set here only to produce the log report; it is never returned.
                        // The retry is carried by eResult.
                        err.SetError(0, String.Format("Scan was failed using  LANDETRO proxy server, Need To Retry. {0} tries left", pScanCommand.RetryLeftCount));
                        Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                        eResult = eScanResult.eScanNeedRetry;
                    }
                    else if (bDownloadPatchFromInternet == false)
                    {
                        err.SetError(0, String.Format("Failed to scan for missing patches using Patch Management relay server.\nBut since the agent not authorized to access internet resources, The agent can not failure over to LANDETRO cloud server.\nSubmit result to the server"));
                        Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                        eResult = eScanResult.eScanFailed;
                    }
                    else
                    {

                        Log4cplus.INFO_LogMessage("Scan was failed using  LANDETRO proxy server, No more  retry left, Try to rescan using  landetro cloud server");
                        // A null address and port 0 make the second run scan without the proxy.
                        // The earlier results are discarded.
                        szLandetroProxyAddress = null;
                        nLandetroProxyPort = 0;
                        pDifScanResults = null;
                        err = RunPachesScan(pScanCommand, szLandetroProxyAddress, nLandetroProxyPort, bDownloadPatchFromInternet, ref pDifScanResults, ref ScanOpError, ref bIsLandetroAgentSetToProxy);
                        if (!err.Success)
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Failed to scan for missing patches, Error description: {0}", pDifScanResults.commandErrorDescription));
                            eResult = eScanResult.eScanFailed;
                        }
                        // The direct run's own error decides the final grade.
                        if (ScanOpError.Success)
                        {
                            Log4cplus.INFO_LogMessage("Scan was Succeeded using landetro cloud server, Submit result to the server");
                            eResult = eScanResult.eScanCompletedSuccessfully;
                        }
                        else
                        {
                            Log4cplus.ERROR_LogMessage("Failed to scan for missing patches using landetro cloud server, Submit result to the server");
                            eResult = eScanResult.eScanFailed;
                        }

                    }


                }
            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            finally {

                // These writes happen before the Set below, which is the order HandleScanCompleted
                // relies on.
                pThreadParameterArray[0] = eResult;
                pThreadParameterArray[2] = pDifScanResults;
               
                m_pScanCompletedEvent.Set();
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Performs one scanner run and turns its output into results. In order, it resets the temp
        /// file and runs the scanner, then stops early if a stop has arrived. Otherwise it either
        /// discards the file (for a command with a waiter) or analyses it, archives the XML, stamps
        /// account data and records the scan time in configuration. The return value covers this
        /// method's own steps, while a_ScanError carries the scan outcome that RunPachesScanThread
        /// checks. The finally block always deletes the temp file and may uninstall the agent.
        /// </summary>
        protected Error RunPachesScan(PatchManagementScanObjectCommand a_pPatchManagementScanObjectCommand, string a_szLandetroProxyAddress, int s_iLandetroProxyPort, bool a_bDownloadPatchesFromInternet, ref patchScanResults a_DifScanResults, ref Error a_ScanError, ref bool a_bIsLandetroAgentSetToProxy)
        {
            Log4cplus.DEBUG_LogMessage("Enter");          
            Error err = new Error();
            string szScanResultFile = null;
            DateTime CurrentTime;
            FenbeRex.ZendaNex.AgentConfiguration.AgentConfig pConfig = null;
            bool bScanFileExpit = false;

            




            try
            {
              // Reset first so every exit path, including the early gotos, reads a non-null error.
              a_ScanError = new FenbeRex.ZendaNex.Error.Error();
                CurrentTime = DateTime.Now;
                pConfig = CSingleton<AgentConfig>.CreateInstance();
                // Allocated before any step can fail, so every error path has somewhere to write
                // commandErrorDescription.
                a_DifScanResults = new patchScanResults();

                err = PrepareTempScanFileName(ref szScanResultFile);
                if (!err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed prepare temp scan file name");
                    a_DifScanResults.commandErrorDescription = err.BuildErrorReport();
                    a_ScanError = err;
                    goto L0;

                }

                err = InvokPachesScan(szScanResultFile, a_szLandetroProxyAddress, s_iLandetroProxyPort, a_bDownloadPatchesFromInternet, ref a_bIsLandetroAgentSetToProxy);
                if (!err.Success)
                {

                    Log4cplus.ERROR_LogMessage("Failed to scan for missing patches");
                    a_DifScanResults.commandErrorDescription = err.BuildErrorReport();
                    a_ScanError = err;                  
                    goto L0;

                }

                // check if stop event was occurred here
                if (!m_bIsThreadOnLine)
                {
                    // The scanner call can return early on a stop, so the output file is not
                    // examined; a_ScanError keeps the value it was reset to above.
                    err.SetError(0, "Stop event  occurred, abort scan");
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                    goto L0;
                }

                // check if scan file was created
                bScanFileExpit = File.Exists(szScanResultFile);
                // A command with its own completion event only needs the scan to run. Its output
                // file is deleted without analysis and no report is built.
                if (a_pPatchManagementScanObjectCommand.CustomCompletedWaitEvent != null)
                {
                    if (bScanFileExpit)
                    {
                        File.Delete(szScanResultFile);
                    }
                }
                else
                {
                    if (bScanFileExpit == false)
                    {

                        err.SetError(0, String.Format("LANDETRO agent did not create scan result file in path {0}", szScanResultFile));
                        Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                        a_DifScanResults.commandErrorDescription = err.FenbeRexErrorDescription;
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage("Patch management, Scan completed");
                        bool bAnalysisScanResult = false;// hold return result

                        // handle scan result                    
                        err = AnalysisScan(szScanResultFile, a_pPatchManagementScanObjectCommand.FullScan, ref a_DifScanResults, ref bAnalysisScanResult);
                        // A false bAnalysisScanResult counts as failure here even when err reports
                        // success.
                        if (!err.Success || !bAnalysisScanResult)
                        {

                            Log4cplus.ERROR_LogMessage("The Scan analyze did not completed successfully");
                            if (String.IsNullOrEmpty(a_DifScanResults.commandErrorDescription))
                            {
                                a_DifScanResults.commandErrorDescription = err.BuildErrorReport();
                            }

                            // The raw scanner XML is always copied when analysis fails.
                            // SaveLANDETROXmlToLogFolder applies the log-level rule only to successful
                            // scans.
                            SaveLANDETROXmlToLogFolder(szScanResultFile, true);
                            a_ScanError = err;
                        }
                        else
                        {

                            // Passing false means the copy happens only when the configured log
                            // level is 3 or higher.
                            SaveLANDETROXmlToLogFolder(szScanResultFile, false);
                            // add account to the scan result schema
                            err = ApplyAccountOnScanResultsSchema(a_pPatchManagementScanObjectCommand, a_DifScanResults);
                            if (!err.Success)
                            {

                                Log4cplus.ERROR_LogMessage("Failed to apply account on scan results schema");
                            }
                            else
                            {

                                a_ScanError = err;

                                // Stored as the short date followed by the long time, both in the
                                // current culture's formats.
                                err = ConfigurationHelper.SetPropertiesValues(pConfig, "PatchManagementHandler", "LastPatchScanTime", String.Format("{0} {1}", CurrentTime.ToShortDateString(), CurrentTime.ToLongTimeString()));
                                if (!err.Success)
                                {
                                    Log4cplus.ERROR_LogMessage("Failed to set last scan date in config file");
                                }
                            }
                        }
                    }
                }       
            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                a_DifScanResults.commandErrorDescription = err.FenbeRexErrorDescription;
                // Leaving the catch by goto still runs the finally block first.
                goto L0;
            }
            finally
            {
                try
                {

                    // Runs after SaveLANDETROXmlToLogFolder, so the XML has already been archived
                    // by the time this deletes it.
                    PostScanAction(szScanResultFile, a_pPatchManagementScanObjectCommand);
                    if (!a_ScanError.Success)
                    {

                        
                        Log4cplus.ERROR_LogMessage(String.Format("{0}_Scan:\rThe scan operation have been failed:\r{1}", "Support_PatchManagement", a_ScanError.BuildErrorReport()));
                    }
                    else
                    {
                        Log4cplus.Persistent_LogMessage(String.Format("{0}_Scan:\rThe scan operation have been completed Successfully", "Support_PatchManagement"));
                    }
                }
                catch (System.Exception e)
                {

                    Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
                }


            }

        L0:
            if (a_pPatchManagementScanObjectCommand.CustomCompletedWaitEvent != null)
            {
                Log4cplus.INFO_LogMessage("This is scan as result from remediate action");
                // The waiting remediation caller reads this error after its event is set in
                // SendScanResultToFenbeRexServer.
                a_pPatchManagementScanObjectCommand.CustomScanResult = a_ScanError;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

      
       

        /// <summary>
        /// Builds the scan output path under PatchManagementUtility beside the assembly and deletes
        /// any file already there. The resulting path is the same on every call, so deleting the
        /// old file keeps a stale result from being read when the scanner writes nothing.
        /// </summary>
        protected Error PrepareTempScanFileName(ref string a_szScanResultFile)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            string szWorkingDir = null;
            string szRelativePath = null;
            int nRandomValue = 0;

            try
            {

                nRandomValue = (new Random()).Next();
                szWorkingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                szRelativePath = String.Format(@"PatchManagementUtility\ScanResult.xml", nRandomValue);
                a_szScanResultFile = Path.Combine(szWorkingDir, szRelativePath);

                if (File.Exists(a_szScanResultFile))
                {
                    File.Delete(a_szScanResultFile);
                }



            }
            catch(System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        protected Error InvokPachesScan(string a_szScanResultFile, string a_szLandetroProxyAddress, int a_iLandetroProxyPort, bool a_bDownloadPatchesFromInternet, ref bool a_bIsLandetroAgentSetToProxy)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();

            
            
            try
            {
                // Resolves a PatchManagementHelper from the IoC container singleton and runs the
                // scan through it. m_StopEvent is passed so a stop can interrupt the scan; since
                // it is auto-reset, whichever wait sees it first consumes it, which is why the
                // loops also test m_bIsThreadOnLine.
                err = CSingleton<IocContainer>.CreateInstance().CreateInstance<PatchManagementHelper>(typeof(PatchManagementHelper)).RunPatchManagementOperationsInProcess(true, true, a_szScanResultFile, a_szLandetroProxyAddress, a_iLandetroProxyPort, a_bDownloadPatchesFromInternet, true, m_StopEvent, m_pNamePipeCommunicationThreadList, ref a_bIsLandetroAgentSetToProxy);

                if (!err.Success) {

                    Log4cplus.ERROR_LogMessage(String.Format("Failed to run patch management operations in process {0}", "FenbeRexSessionUtilities.exe"));
                }

           }
            catch (System.Exception e)
            {     
                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }        


            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Cleanup run from RunPachesScan's finally block. It removes the scan output and, when the
        /// command asks for it, queues an uninstall of the patch agent. A missing file is not
        /// treated as an error.
        /// </summary>
        protected Error PostScanAction(string a_szScanResultFile, PatchManagementScanObjectCommand a_pPatchManagementScanObjectCommand)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            bool bCommandIsUninstall = false;

           

            try
            {
                // remove scan file
                if (File.Exists(a_szScanResultFile))
                {
                    File.Delete(a_szScanResultFile);
                }

                // UnInitializedPatchManagement asks for the agent to be removed after this scan.
                // The uninstall is queued through the same engine that installed the agent before
                // the scan.
                if (a_pPatchManagementScanObjectCommand.UnInitializedPatchManagement) {

                    err = m_pPatchManagementInstallationEngine.EnqueueCommand(PatchManagementInstallationInfo.eCommandType.eUnInstallPatchManagement, true,  bCommandIsUninstall);

                    if (!err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to uninstalled  patch management agent");
                        goto L0;
                    }
                    Log4cplus.Persistent_LogMessage("LANDETRO agent uninstalled Successfully");
                                        
                }

            }
            catch (System.Exception e)
            {
                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                
               
            }

        L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Serializes the results to XML in memory and hands the bytes to the owning handler as a
        /// patch scan report event. The computer id is set again just before serialization. A null
        /// result is reported as an error and nothing is sent.
        /// </summary>
        protected Error SendScanResultToSever(patchScanResults a_DifScanResults)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();           
            MemoryStream pSerializer = null;
            byte[] pSchemaBufferArray = null;
            object pHandlerInformation = null;
            IMachineID pMachineIdentification = null;
            

            try
            {
                if (a_DifScanResults == null)
                {
                    err.SetError(0, "Failed to scan for missing patched no schema is nul");
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                }
                else
                {
                   
                    
                    pMachineIdentification = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();
                    a_DifScanResults.computerId = pMachineIdentification.MachineID;
                    // The stream is disposed when the using block ends, so the bytes are copied
                    // out with ToArray inside the block.
                    using (pSerializer = new MemoryStream())
                    {
 
                        err = SerializerScanSchema(pSerializer, a_DifScanResults);
                        if (!err.Success)
                        {

                            Log4cplus.ERROR_LogMessage("Failed to serialize scan schema");
                            goto L0;
                        }
                        pSchemaBufferArray = pSerializer.ToArray();
                    }
                    // GetServerResp false and a null PostFinalizeOperationDelegate mean nothing is
                    // called back after the post.
                    pHandlerInformation = new HandlerPostInformationData()
                    {
                        GetServerResp = false,
                        ActionDescription = m_szHandlerName,
                        HandlerData = pSchemaBufferArray,
                        PostFinalizeOperationDelegate = null,
                        ForceSendRequestInDisableAgentState = false
                    };

                    m_pSourceHandle.Notify(eSAHWEventID.SAHW_PATCH_MANAGEMENT_SCAN_REPORT, ref pHandlerInformation);
                }
            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Stamps the computer id, the command's user name and its policy onto the results.
        /// </summary>
        protected Error ApplyAccountOnScanResultsSchema(PatchManagementScanObjectCommand a_pPatchManagementScanObjectCommand, patchScanResults a_pPatchScanResults)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            
            IMachineID pMachineIdentification = null;
            try
            {             
                                               
                pMachineIdentification = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();
                a_pPatchScanResults.computerId = pMachineIdentification.MachineID;
                a_pPatchScanResults.userName = a_pPatchManagementScanObjectCommand.UserName;
                // PolicyId -1 marks a scan without a policy. With policyIdSpecified false, the
                // XmlSerializer leaves policyId out of the output.
                if (a_pPatchManagementScanObjectCommand.PolicyId == -1)
                {
                    a_pPatchScanResults.policyIdSpecified = false;
                    a_pPatchScanResults.policyId = -1;
                }
                else
                {
                    a_pPatchScanResults.policyIdSpecified = true;
                    a_pPatchScanResults.policyId = a_pPatchManagementScanObjectCommand.PolicyId;
                }                

                
            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }
        /// <summary>
        /// Public entry that halts the current scanner run and empties the new-scan queue. Waiters
        /// on queued commands are released with a failed-scan error instead of being left blocked.
        /// When PatchManagementInterface is null there is no scanner to stop, and the queue is left
        /// as it is. The retry queue is not touched here.
        /// </summary>
        public Error DisableScan()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();

            try
            {
                lock (this.m_pSynchronizationObject) 
                {
                    if (m_pPatchManagementInstallationEngine.PatchManagementInterface == null)
                    {
                        Log4cplus.INFO_LogMessage("The patch management interface is not initialized, no need to disable scan");
                    }
                    else
                    {
                        // StopScan is called while the queue lock is held, so
                        // InsertQNewScanMessage blocks until it returns.
                        err = m_pPatchManagementInstallationEngine.PatchManagementInterface.StopScan();
                        if (!err.Success)
                        {
                            Log4cplus.WARN_LogMessage("Stop Scan has failed");
                            err.Reset();
                        }

                        // remove all other scan queue commands; their waiters get a failed scan
                        Error pDisabledScanError = new Error();
                        pDisabledScanError.SetError(0, "Scan has been disabled");
                        foreach (PatchManagementScanObjectCommand pathcScanCommandObj in m_pScanQueue)
                        {
                            if (pathcScanCommandObj.CustomCompletedWaitEvent != null)
                            {
                                pathcScanCommandObj.CustomScanResult = pDisabledScanError;
                                pathcScanCommandObj.CustomCompletedWaitEvent.Set();
                            }
                        }
                        m_pScanQueue.Clear();
                        Log4cplus.ERROR_LogMessage("Scan queue has been removed");
                    }
                }

                
            
            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Runs on a thread pool thread when the retry interval elapses. It only signals the
        /// worker, which then processes one retry command in HandleRescanEvent.
        /// </summary>
        protected void RetryTimerCallBack(object sender, System.Timers.ElapsedEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
           
            try {
                Log4cplus.INFO_LogMessage("Patch Management, Retry Timer  event occurred");
                m_pRetryTimer.Enabled = false;
                // set retry event
                m_RetryScanEvent.Set();
            
                
            }
            catch (System.Exception exc)
            {

                err.SetError(exc);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Routes a finished result. A command with its own completion event is a remediation scan
        /// whose caller is waiting: that event is set and nothing goes to the server. Otherwise the
        /// schedule time and manual event id are copied from the command onto the results, and
        /// SendScanResultToSever posts them.
        /// </summary>
        protected Error SendScanResultToFenbeRexServer(PatchManagementScanObjectCommand a_pPatchManagementScanObjectCommand, patchScanResults a_pPatchScanResults)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            
            try
            {

                if (a_pPatchManagementScanObjectCommand.CustomCompletedWaitEvent != null)
                {
                    a_pPatchManagementScanObjectCommand.CustomCompletedWaitEvent.Set();
                    // Clears only the local parameter; the caller's object is unaffected.
                    a_pPatchScanResults = null;
                }
                else
                {
                    a_pPatchScanResults.startScheduleDateTime = a_pPatchManagementScanObjectCommand.StartScheduleDateTime;
                    a_pPatchScanResults.policyManualEventId = a_pPatchManagementScanObjectCommand.PolicyManualEventId;
                    Log4cplus.INFO_LogMessage(String.Format("Start Schedule Date Time value: {0}, Policy manual event id {1}", a_pPatchScanResults.startScheduleDateTime, a_pPatchScanResults.policyManualEventId));
                    err = SendScanResultToSever(a_pPatchScanResults);
                    if (!err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed send scan result to sever");
                    }
                }
                
            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Releases every waiter in both queues and empties them, all under one lock so no command
        /// can be added halfway through. CustomScanResult is left unchanged, so a released waiter
        /// reads whatever its command already holds.
        /// </summary>
        protected Error CleanScanCommandsFromQueue()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();

            try
            {
                lock (this.m_pSynchronizationObject)
                {
                    Log4cplus.INFO_LogMessage("Clean All scan Jobs from the scan queue");
                    foreach (PatchManagementScanObjectCommand pathcScanCommandObj in m_pScanQueue) {

                        if (pathcScanCommandObj.CustomCompletedWaitEvent != null) {

                            pathcScanCommandObj.CustomCompletedWaitEvent.Set();
                        }
                    }
                    m_pScanQueue.Clear();

                    Log4cplus.INFO_LogMessage("Clean All scan Jobs from the retry queue");
                    foreach (PatchManagementScanObjectCommand pathcRetryScanCommandObj in m_pRetryScanQueue)
                    {

                        if (pathcRetryScanCommandObj.CustomCompletedWaitEvent != null)
                        {

                            pathcRetryScanCommandObj.CustomCompletedWaitEvent.Set();
                        }
                    }
                    m_pRetryScanQueue.Clear();
                }
            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }
        
        /// <summary>
        /// Gives up on a command whose time frame is spent and sends its failed result. Otherwise
        /// it decrements RetryLeftCount, puts the command on the retry queue and arms the one-shot
        /// timer for a random delay.
        /// </summary>
        protected Error RetryScanCommand(PatchManagementScanObjectCommand a_pPatchManagementScanObjectCommand, patchScanResults a_pPatchScanResults)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            int nWaitTime = 0;// minutes
            DateTime CureentTime = DateTime.MinValue;
            TimeSpan tsDiffrenceTime = TimeSpan.MinValue;
            TimeSpan ScanJobRepeat = new TimeSpan(0, 0, 0, 0, (int)Timeout.Infinite);
            

            try
            {
                // Random.Next excludes its upper bound, so the delay is 5 to 14 minutes. Example:
                // a value of 7 gives an Interval of 60 * 1000 * 7 = 420000 ms.
                nWaitTime = new Random().Next(5,15);
                CureentTime = DateTime.Now;
                // Measured from the first attempt's StartScanOperation, so the time frame covers
                // all attempts together.
                tsDiffrenceTime = (CureentTime - a_pPatchManagementScanObjectCommand.StartScanOperation);
               
                Log4cplus.INFO_LogMessage(String.Format("Scan Total scan work time time is {0:00}:{1:00}:{2:00}.{3:000}", tsDiffrenceTime.Hours, tsDiffrenceTime.Minutes, tsDiffrenceTime.Seconds, tsDiffrenceTime.Milliseconds));
                // with an infinite scan duration there is no time frame to check
                if ((a_pPatchManagementScanObjectCommand.tsScanDuration != ScanJobRepeat) && (tsDiffrenceTime >= a_pPatchManagementScanObjectCommand.tsScanDuration))
                {

                    Log4cplus.ERROR_LogMessage(String.Format("Can not retry scan job because time frame is over, Total Scan Time {0} in minutes, Scan Time Frame {1} in minutes",tsDiffrenceTime.TotalMinutes, a_pPatchManagementScanObjectCommand.tsScanDuration.TotalMinutes));
                    err = SendScanResultToFenbeRexServer(a_pPatchManagementScanObjectCommand, a_pPatchScanResults);
                    if (!err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to send scan result to fenberex server");
                    }
                }
                else {
                    // decrees 1 from retry left count and set on schedule to retry the scan operation in the queue
                    a_pPatchManagementScanObjectCommand.RetryLeftCount--;
                    // put the object back in queue
                    lock (m_pSynchronizationObject)
                    {
                        m_pRetryScanQueue.Enqueue(a_pPatchManagementScanObjectCommand);
                    }

                    Log4cplus.INFO_LogMessage(String.Format("Rescan timer will Activated at {0}",CureentTime.AddMinutes(nWaitTime)));
                    // Setting Interval on a timer that is already running restarts its countdown,
                    // so requeuing another command while one waits moves the firing time to the
                    // new interval.
                    m_pRetryTimer.Interval = 60 * 1000 * nWaitTime;
                    m_pRetryTimer.Enabled = true;

                }
                              
                
            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Converts the scanner XML to patchScanResults and chooses between a full and a
        /// differential report. A full report is produced when FullScan is set, or when the
        /// baseline cannot be loaded, is absent or cannot be indexed; in each such case the new
        /// scan also becomes the baseline. Otherwise it reports installed and missing patches not
        /// in the baseline, plus baseline ids absent from both new lists, then overwrites the
        /// baseline. There is no catch here, so exceptions such as an unreadable XML file reach
        /// RunPachesScan.
        /// </summary>
        protected Error AnalysisScan(string a_szNewScanFilePath, bool a_bIsFullScan, ref patchScanResults a_DiffScanResults, ref bool a_bAnalysisScanResult) {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            patchScanResults pNewScanResults = null;
            patchScanResults pLastScanResults = null;
            List<hotfixAttributes> InstalledHotfixList = null;
            List<hotfixAttributes> ListMissingHotFixList = null;

            string[] szRemovedHotFixArray = null;
            
            a_bAnalysisScanResult = false;  // make sure the default in  false


            err = ConvertLANDETROScanIntoFenbeRexSchema(a_szNewScanFilePath, ref pNewScanResults);
            if (!err.Success)
            {

                // On a failed conversion the caller receives the partial results, including any
                // error text set during conversion.
                a_DiffScanResults = pNewScanResults;
                a_bAnalysisScanResult = false;
                Log4cplus.ERROR_LogMessage("Failed to convert scan result xml into fenberex schema");
                goto L0;
            }

            if (a_bIsFullScan) {

                Log4cplus.INFO_LogMessage("The scan mode is full no need calculate diff");
                err = RefreshScanResult(pNewScanResults, ref a_DiffScanResults);
                if (!err.Success) {

                    Log4cplus.ERROR_LogMessage("Failed to refresh scan result");
                    goto L0;
                }

                a_bAnalysisScanResult = true; // analysis ended successfully
                goto L0;

            }

            // A missing baseline file is not an error: this returns success with null, which the
            // check below handles.
            err = LoadFenbeRexLastScanSchema(ref pLastScanResults);
            if (!err.Success) {

                Log4cplus.ERROR_LogMessage("Failed to load last scan result file, send the new scan as full scan");
                // The new scan is sent in full and becomes the baseline, so the next scan can
                // produce a differential report again.
                err = RefreshScanResult(pNewScanResults, ref a_DiffScanResults);
                if (!err.Success)
                {

                    Log4cplus.ERROR_LogMessage("Failed to refresh scan result");
                    goto L0;
                }
                a_bAnalysisScanResult = true;// analysis ended successfully
                goto L0;
            }

            if (pLastScanResults == null) {

                Log4cplus.WARN_LogMessage("Failed to load last scan result file, send the new scan as full scan");
                err = RefreshScanResult(pNewScanResults, ref a_DiffScanResults);
                if (!err.Success)
                {

                    Log4cplus.ERROR_LogMessage("Failed to refresh scan result");
                    goto L0;
                }
                a_bAnalysisScanResult = true; // analysis ended successfully
                goto L0;
            }

            // read last scan and build data
            err = BuildPatchListFromPreviousScan(pLastScanResults);
            // If indexing fails partway, the dictionaries may be partly filled; RefreshScanResult
            // ignores them and sends the full list.
            if (!err.Success)
            {

                Log4cplus.ERROR_LogMessage("Failed to build patch list from last scan");
                // if the scan can not convert properly, create new scan result as full but override all other attribute as full
                err = RefreshScanResult(pNewScanResults, ref a_DiffScanResults);
                if (!err.Success)
                {

                    Log4cplus.ERROR_LogMessage("Failed to refresh scan result");
                    goto L0;
                }
                a_bAnalysisScanResult = true;// analysis ended successfully
                goto L0;
            }

            InstalledHotfixList = new List<hotfixAttributes>();
            ListMissingHotFixList = new List<hotfixAttributes>();



            bool bHotFixType = true;
            // Example: the baseline has installed {A, B} and missing {C}; the new scan has
            // installed {A, C} and missing {D}. The installed pass adds C, since it is not in the
            // baseline installed set, and deletes A and C from the dictionaries. The missing pass
            // adds D. B is left over, so the report lists installed [C], missing [D] and removed
            // [B]. C moving from missing to installed is reported as newly installed, not as
            // removed.
            err = ScanForNewHotFix(bHotFixType, pNewScanResults.installedHotfixs, InstalledHotfixList);
            if (!err.Success)
            {

                Log4cplus.ERROR_LogMessage("Failed look for new installed patch");
            }

            bHotFixType = false;
            err = ScanForNewHotFix(bHotFixType, pNewScanResults.missingHotfixs, ListMissingHotFixList);
            if (!err.Success)
            {

                Log4cplus.ERROR_LogMessage("Failed look for missing installed patch");
            }


            a_DiffScanResults.installedHotfixs = InstalledHotfixList.ToArray();
            a_DiffScanResults.missingHotfixs = ListMissingHotFixList.ToArray();

            // isFullList false tells the receiver that these lists are changes, not totals.
            a_DiffScanResults.isFullList = false;

            // handle removed patch lists
            err = BuildRemovedHotFixLists(ref szRemovedHotFixArray);
            if (!err.Success) {

                Log4cplus.ERROR_LogMessage("Failed build removed patch list");
            }
            a_DiffScanResults.removedHotfixs = szRemovedHotFixArray;

            // The baseline is replaced only after the diff is computed; replacing it first would
            // compare the scan with itself.
            ReplaceScanSchema(pNewScanResults);

            WriteReportToLog(a_DiffScanResults);
            a_bAnalysisScanResult = true;// analysis ended successfully

        L0:            

            Log4cplus.DEBUG_LogMessage("Leave");

            return err;
        }

        /// <summary>
        /// Indexes the baseline's installed and missing lists by patchId into the two member
        /// dictionaries, replacing whatever an earlier analysis left there. A duplicate id keeps
        /// its first entry, and a null list yields an empty dictionary.
        /// </summary>
        protected Error BuildPatchListFromPreviousScan(patchScanResults a_pLastFenbeRexScanSchema) {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            string szHotFixId = null;

            try {
                // create dictionary of last scan installed patch
                m_pRemoveOldInstalledHotFixList = new Dictionary<string, hotfixAttributes>();
              
                if (a_pLastFenbeRexScanSchema.installedHotfixs != null)
                {
                    foreach (var keyValue in a_pLastFenbeRexScanSchema.installedHotfixs as hotfixAttributes[])
                    {

                        szHotFixId = keyValue.patchId;

                        if (!m_pRemoveOldInstalledHotFixList.ContainsKey(szHotFixId))
                        {
                            m_pRemoveOldInstalledHotFixList.Add(szHotFixId, keyValue);
                        }
                        else {

                            Log4cplus.DEBUG_LogMessage("Duplicate patch key found in installed list");
                        }
                    }
                }
                else {

                    Log4cplus.DEBUG_LogMessage("Last scan was not include any installed patches");
                }

                // create dictionary of last scan missing patch
                m_pRemoveOldMissingHotFixList = new Dictionary<string, hotfixAttributes>();

                if (a_pLastFenbeRexScanSchema.missingHotfixs != null)
                {
                    foreach (var keyValue in a_pLastFenbeRexScanSchema.missingHotfixs as hotfixAttributes[])
                    {
                        szHotFixId = keyValue.patchId;

                       
                        if (!m_pRemoveOldMissingHotFixList.ContainsKey(szHotFixId))
                        {
                            m_pRemoveOldMissingHotFixList.Add(szHotFixId, keyValue);
                        }
                        else
                        {

                            Log4cplus.DEBUG_LogMessage("Duplicate patch key found in missing list");
                        }
                    }
                }
                else
                {

                    Log4cplus.DEBUG_LogMessage("Last scan was not include any missing patches");
                }

            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return err;
        }

        /// <summary>
        /// Makes the new scan the baseline and returns it as a full list with no removed entries.
        /// If saving the baseline fails, the output is left unchanged and the error is returned.
        /// </summary>
        protected Error RefreshScanResult(patchScanResults a_pPatchScanResultsInput, ref patchScanResults a_szScanSchemaOutput) {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();

            err = ReplaceScanSchema(a_pPatchScanResultsInput);
            if (!err.Success)
            {

                Log4cplus.ERROR_LogMessage("Failed to save scan");
                goto L0;
            }

            // The output is the same object that was just saved, so the isFullList and
            // removedHotfixs changes below do not reach the saved file.
            a_szScanSchemaOutput = a_pPatchScanResultsInput;
            a_szScanSchemaOutput.isFullList = true;
            a_szScanSchemaOutput.removedHotfixs = null;
         
            WriteReportToLog(a_pPatchScanResultsInput);
            L0:


            Log4cplus.DEBUG_LogMessage("Leave");



            return err;
        }

        /// <summary>
        /// A true a_pHotFixType compares against the baseline installed dictionary; false compares
        /// against the missing one. Each new entry whose id is not in that dictionary is appended
        /// to the output list. Each id seen is removed from both dictionaries, so it is not
        /// reported as removed later.
        /// </summary>
        protected Error ScanForNewHotFix(bool a_pHotFixType, hotfixAttributes[] a_pNewScanHotFix, List<hotfixAttributes> a_pDiffScanResults) {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            Dictionary<string, hotfixAttributes> pOldScanHotFixList = null;
            string szHotFixId = null;

            try
            {
                if (a_pHotFixType)
                {
                    pOldScanHotFixList = m_pRemoveOldInstalledHotFixList;
                }
                else { 
                    pOldScanHotFixList = m_pRemoveOldMissingHotFixList;
                }

                foreach (var CurrentNewScanHotFix in a_pNewScanHotFix)
                {

                    szHotFixId = CurrentNewScanHotFix.patchId;
                    ///when not  found it's mean that the current new installed patch is diff add the to installed list
                    if (!pOldScanHotFixList.ContainsKey(szHotFixId))
                    {
                        a_pDiffScanResults.Add(CurrentNewScanHotFix);
                    }

                    // remove this key from the dictionary
                    if (m_pRemoveOldInstalledHotFixList.ContainsKey(szHotFixId)) {

                        m_pRemoveOldInstalledHotFixList.Remove(szHotFixId);
                    }

                    if (m_pRemoveOldMissingHotFixList.ContainsKey(szHotFixId)) {

                        m_pRemoveOldMissingHotFixList.Remove(szHotFixId);
                    }

                }

              
            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");

            return err;
        }

        /// <summary>
        /// Concatenates the ids left in the two dictionaries, installed ids first. Example: 2
        /// installed and 1 missing leftover give a 3-element array with the missing id at index 2.
        /// With none left it returns an empty array rather than null, which WriteReportToLog needs
        /// when it reads Length.
        /// </summary>
        protected Error BuildRemovedHotFixLists(ref string[] a_pRemovedHotFixLists) {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            int nTotalCounter = 0;

            try
            {
                nTotalCounter += m_pRemoveOldInstalledHotFixList.Count;
                nTotalCounter += m_pRemoveOldMissingHotFixList.Count;

                if (nTotalCounter == 0)
                {
                    a_pRemovedHotFixLists = new string[0];
                    goto L0;
                }

                a_pRemovedHotFixLists = new string[nTotalCounter];

                m_pRemoveOldInstalledHotFixList.Keys.CopyTo(a_pRemovedHotFixLists, 0);
                m_pRemoveOldMissingHotFixList.Keys.CopyTo(a_pRemovedHotFixLists, m_pRemoveOldInstalledHotFixList.Keys.Count);
            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        
        }

        /// <summary>
        /// Derives the patchId used to match patches across scans: the SHA-1 of the UTF-8 text
        /// name_title, encoded in Base64. Two entries with the same name and title get the same id,
        /// so the dictionaries treat them as one patch. The 20-byte hash always gives a
        /// 28-character string.
        /// </summary>
        protected Error BuildKey(hotfixAttributes a_pHotFix, ref string a_pHotFixKey)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();

            string szConcatenateString = null;
            byte[] pHotFixNameBytes = null;
            byte[] pGuidBytes = null;
            System.Security.Cryptography.SHA1 pSha1Alorithm = null;

            try
            {

                using (pSha1Alorithm = System.Security.Cryptography.SHA1.Create())
                {
                    szConcatenateString = String.Format("{0}_{1}", a_pHotFix.name, a_pHotFix.title);
                    pHotFixNameBytes = Encoding.UTF8.GetBytes(szConcatenateString);

                    pGuidBytes = pSha1Alorithm.TransformFinalBlock(pHotFixNameBytes, 0, pHotFixNameBytes.Length);
                    // After TransformFinalBlock, the algorithm's Hash property holds the finished
                    // digest; the return value of TransformFinalBlock is only a copy of the input.
                    pGuidBytes = pSha1Alorithm.Hash;

                    a_pHotFixKey = Convert.ToBase64String(pGuidBytes);
                }

            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        
        
        
        }

        /// <summary>
        /// Logs patch counts: totals for a full list, or added and removed counts for a
        /// differential one. The differential branch reads removedHotfixs.Length, so that array
        /// must be non-null there.
        /// </summary>
        protected bool WriteReportToLog(patchScanResults a_pPatchScanResults)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRet = true;
            m_pAnalysisReportToLog = new StringBuilder();
            m_pAnalysisReportToLog.AppendLine(String.Format("Patch scan report"));
            if (a_pPatchScanResults.isFullList)
            {
                m_pAnalysisReportToLog.AppendLine(String.Format("This full scan report: Installed Patch: {0},Missing Patch: {1}", a_pPatchScanResults.installedHotfixs.Length, a_pPatchScanResults.missingHotfixs.Length));

            }
            else
            {
                m_pAnalysisReportToLog.AppendLine(String.Format("This differential scan : Installed Patch added : {0}, Missing Patch added: {1}, Removed Patch {2}", a_pPatchScanResults.installedHotfixs.Length, a_pPatchScanResults.missingHotfixs.Length, a_pPatchScanResults.removedHotfixs.Length));


            }
            Log4cplus.INFO_LogMessage(String.Format("Info: {0}", m_pAnalysisReportToLog.ToString())); 
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRet;
        }

        /// <summary>
        /// Reads the baseline file. No file means success with a null result. A file that fails to
        /// deserialize, such as one left half-written, returns an error, which AnalysisScan also
        /// turns into a full report.
        /// </summary>
        protected Error LoadFenbeRexLastScanSchema(ref patchScanResults a_pLastScanSchema) {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            FileStream pDeserializeFile = null;

            try
            {

                if (!File.Exists(m_szLastFenbeRexScanSchemaResultPath))
                {
                    Log4cplus.WARN_LogMessage(String.Format("Can not found last scan schema file {0}", m_szLastFenbeRexScanSchemaResultPath));
                    a_pLastScanSchema = null; // to mark file not exits
                    goto L0;
                }
                // FileShare.Read lets other readers open the file but blocks writers until it is
                // closed.
                using (pDeserializeFile = new FileStream(m_szLastFenbeRexScanSchemaResultPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    err = DeserializeScanSchema(pDeserializeFile, ref a_pLastScanSchema);
                    if (!err.Success)
                    {

                        Log4cplus.ERROR_LogMessage(String.Format("Failed to deserialize  file to FenbeRex schema {0}", m_szLastFenbeRexScanSchemaResultPath));
                        goto L0;
                    }
                }

                


            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// FileMode.Create truncates any existing baseline, and FileShare.None keeps others out
        /// while it is written.
        /// </summary>
        protected Error ReplaceScanSchema(patchScanResults a_pScanSchema) {

            Log4cplus.DEBUG_LogMessage("Enter");

            Error err = new Error();
            FileStream pSerializerFile = null;
            try
            {
                using (pSerializerFile = new FileStream(m_szLastFenbeRexScanSchemaResultPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    err = SerializerScanSchema(pSerializerFile, a_pScanSchema);
                    if (!err.Success)
                    {

                        Log4cplus.ERROR_LogMessage(String.Format("Failed to serializer  FenbeRex schema to file  {0}", m_szLastFenbeRexScanSchemaResultPath));

                    }
                }
                
            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return err;

        }

        /// <summary>
        /// Serializes with an XmlSerializer built for the object's runtime type. The caller owns
        /// and disposes the stream.
        /// </summary>
        protected Error SerializerScanSchema(Stream a_pStream, patchScanResults a_pPatchScanResults) {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            try
            {
                XmlSerializer ScanSchemeSerializer = new XmlSerializer(a_pPatchScanResults.GetType());
                ScanSchemeSerializer.Serialize(a_pStream, a_pPatchScanResults);
            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Reads a patchScanResults from the stream. On any exception the ref value is left
        /// unchanged and the error is returned.
        /// </summary>
        protected Error DeserializeScanSchema(Stream a_pStream, ref patchScanResults a_pPatchScanResults) {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            XmlSerializer DeserializeScanSchemeSerializer = null;
            try
            {
                 DeserializeScanSchemeSerializer = new XmlSerializer(typeof(patchScanResults));
                 a_pPatchScanResults = (patchScanResults)DeserializeScanSchemeSerializer.Deserialize(a_pStream);
                
            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        
        }
        #endregion Protected members

        /// <summary>
        /// Copies the raw scanner XML into the logs folder beside the assembly, under a timestamped
        /// name of the form LANDETRO_Scan_Result_DD-MM-YYYY_hh-mm-ss-fff.xml. File.Copy does not
        /// overwrite, so a name clash throws; that and any other exception is logged and swallowed,
        /// so archiving never fails the scan.
        /// </summary>
        protected void SaveLANDETROXmlToLogFolder(string a_XmlFilePath, bool a_isError) {

            Log4cplus.DEBUG_LogMessage("Enter");
            string szFullPathFileName = null;
            string szWorkingDir = null;
            DateTime dtDate = DateTime.Now;
            try
            {

                if (File.Exists(a_XmlFilePath) && (CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.LogLevel >= 3 || a_isError)) {

                    szWorkingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    szFullPathFileName = String.Format(@"{0}\logs\LANDETRO_Scan_Result_{1:00}-{2:00}-{3:0000}_{4:00}-{5:00}-{6:00}-{7:000}.xml", szWorkingDir, dtDate.Day, dtDate.Month, dtDate.Year, dtDate.Hour, dtDate.Minute, dtDate.Second, dtDate.Millisecond);
                    File.Copy(a_XmlFilePath, szFullPathFileName);
                }
                

            }
            catch (System.Exception e) {
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Description {0}", e.Message)); 
            
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Loads the scanner XML, asks DetectIsScanFailed whether the missing-patch collection
        /// succeeded, then fills installedHotfixs and missingHotfixs from the two product XPath
        /// queries. An absent list becomes an empty array, not null. Load sits outside any try, so
        /// a missing or malformed file throws to the caller.
        /// </summary>
        protected Error ConvertLANDETROScanIntoFenbeRexSchema(string a_szScanFilePath, ref patchScanResults a_pPatchScanResults)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            XmlDocument pScanResultDocument = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched.
            pScanResultDocument.XmlResolver = null;
            XmlNodeList pHotFixsNodeList = null;
            XmlNodeList pMissingHotFixsNodeList = null;
            bool bIsScanFailed = false;
            string szErrorDescription = null;
            List<hotfixAttributes> pProductHotFixInformation = new List<hotfixAttributes>();

            a_pPatchScanResults = new patchScanResults();

            pScanResultDocument.Load(a_szScanFilePath);
            // check if the scanned failed
            err = DetectIsScanFailed(pScanResultDocument, ref bIsScanFailed, ref szErrorDescription);
            if (!err.Success)
            {

                // When detection reports an error, parsing still continues, but err stays failed
                // and is returned. AnalysisScan therefore still treats the conversion as failed
                // and uses the partial results.
                Log4cplus.ERROR_LogMessage("Failed to detect if missing patches scan succeeded, set to default scan succeeded");
                bIsScanFailed = false;
                szErrorDescription = err.BuildErrorReport();
            }

            // if scan failed no need to continue 
            if (bIsScanFailed)
            {
                Log4cplus.ERROR_LogMessage(String.Format("The missing patches scan failed send LANDETRO error description to FenbeRex Server: {0}", szErrorDescription));
                a_pPatchScanResults.commandErrorDescription = szErrorDescription;
                goto L0;
            }

            // get the list of products hot fixs
            pHotFixsNodeList = pScanResultDocument.SelectNodes(HOT_FIXES_XPATH);


            // next lets enum the hotfixs
            if (pHotFixsNodeList != null && pHotFixsNodeList.Count > 0)
            {

                EnumProductHotFixs(pHotFixsNodeList, ref pProductHotFixInformation);

                 a_pPatchScanResults.installedHotfixs = pProductHotFixInformation.ToArray();

            }
            else {

                a_pPatchScanResults.installedHotfixs = new hotfixAttributes[0];
                
            }

            if (pProductHotFixInformation.Count <= 0) {
                Log4cplus.WARN_LogMessage("This scan haven't find any installed patches on the machine");
            }

            // EnumProductHotFixs replaced the list through ref, and ToArray already copied its
            // contents, so clearing it here does not affect installedHotfixs.
            pProductHotFixInformation.Clear();

            pMissingHotFixsNodeList = pScanResultDocument.SelectNodes(MISSING_HOTFIXES_XPATH);

            // next lets enum the hotfixs
            if (pMissingHotFixsNodeList != null && pMissingHotFixsNodeList.Count > 0)
            {

                EnumProductHotFixs(pMissingHotFixsNodeList, ref pProductHotFixInformation);

                 a_pPatchScanResults.missingHotfixs = pProductHotFixInformation.ToArray();
                
            }
            else {

                a_pPatchScanResults.missingHotfixs = new hotfixAttributes[0];
                
            }
            if (pProductHotFixInformation.Count <= 0)
            {
                Log4cplus.WARN_LogMessage("This scan haven't find any missing patches on the machine");
            }

        L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;

        }

        protected Error DetectIsScanFailed(XmlDocument a_ScanResultDocument, ref bool a_IsScanFailed, ref string a_szErrorDescription)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            XmlNodeList pCategoryOfResultsNodeList = null;
            XmlNodeList pScanErrorNodeList = null;
            XmlAttribute pWasCollectedXmlAttribute = null;
            XmlAttribute pResultsCategoryNameXmlAttribute = null;
            XmlNode pPatchXmlNode = null;

              
           


            try
            {

                pCategoryOfResultsNodeList = a_ScanResultDocument.SelectNodes(CATEGORY_OF_RESULTS_XPATH);
                if (pCategoryOfResultsNodeList == null || pCategoryOfResultsNodeList.Count == 0) {

                    err.SetError(0, String.Format("Can not found the XML element  {0} in the scan result", CATEGORY_OF_RESULTS_XPATH));
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                    a_IsScanFailed = true;
                    a_szErrorDescription = String.Format("Missing Scan result element in the LANDETRO scan result XML");
                    goto L0;
                    
                }

                // Only the first matching entry is used.
                foreach (XmlNode CurrentCategoryOfResultsXmlNode in pCategoryOfResultsNodeList) {

                    pResultsCategoryNameXmlAttribute = CurrentCategoryOfResultsXmlNode.Attributes["ResultsCategoryName"];
                    if (pResultsCategoryNameXmlAttribute != null && !String.IsNullOrEmpty(pResultsCategoryNameXmlAttribute.Value) && pResultsCategoryNameXmlAttribute.Value == "MissingPatches") {

                        pPatchXmlNode = CurrentCategoryOfResultsXmlNode;
                        break;
                    }

                }

                if (pPatchXmlNode == null)
                {
                    a_szErrorDescription = String.Format("Can not found the matching xml element to \"MissingPatches\" in the category results element");
                    err.SetError(0, a_szErrorDescription);
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                    a_IsScanFailed = true;
                    goto L0;
                }

                pWasCollectedXmlAttribute = pPatchXmlNode.Attributes["WasCollected"];
                if (pWasCollectedXmlAttribute == null)
                {
                    a_szErrorDescription = String.Format("Can not found the \"WasCollected\" Attribute xml element \"MissingPatches\" in the category results element");
                    err.SetError(0, a_szErrorDescription);
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                    a_IsScanFailed = true;
                    goto L0;
                }

                if (pWasCollectedXmlAttribute.Value.Trim() == "1")
                {

                    a_IsScanFailed = false;

                }
                else {

                    a_IsScanFailed = true;
                }

                pScanErrorNodeList = a_ScanResultDocument.SelectNodes(SCAN_ERROR_XPATH);
                if (pScanErrorNodeList != null && pScanErrorNodeList.Count > 0) {


                    m_pAnalysisReportToLog = new StringBuilder();
                    foreach (XmlNode CurrentErrorNode in pScanErrorNodeList) {

                        XmlAttribute pTextAtribute = CurrentErrorNode.Attributes["Text"];
                        if (pTextAtribute != null)
                        {
                            m_pAnalysisReportToLog.AppendLine(String.Format("Description: {0}", pTextAtribute.Value));

                        }
                    }

                    // Trim removes the final line break that AppendLine added.
                    a_szErrorDescription = m_pAnalysisReportToLog.ToString().Trim();
                }

                if (!a_IsScanFailed) {

                    String szBuffer = String.Format("The Missing Patches scan completed successfully");
                    if (!String.IsNullOrEmpty(a_szErrorDescription)) {
                        szBuffer += String.Format("\r\nLANDETRO warning description: {0}", a_szErrorDescription);                        
                    }

                    Log4cplus.INFO_LogMessage(szBuffer);
                }
                else {
                    // A failed scan sets err as well. ConvertLANDETROScanIntoFenbeRexSchema then takes
                    // the error branch and uses err's report as the description, not the collected
                    // text.
                    err.SetError(0, String.Format("The patch scan have been Failed, LANDETRO description: {0}", a_szErrorDescription));
                    Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                }
            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
        L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Creates a fresh list and, for each product element with a non-empty name attribute,
        /// appends that product's hotfixes. Products without a name are skipped. A product that
        /// fails conversion is logged and its error reset, so one bad product does not stop the
        /// rest.
        /// </summary>
        protected Error EnumProductHotFixs(XmlNodeList a_pProductsList, ref List<hotfixAttributes> a_pHotfixsInformation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            XmlAttribute pProductNameAttribute = null;
            string szProductName = null;
            a_pHotfixsInformation = new List<hotfixAttributes>();


            foreach(XmlNode CurrentProductNode in a_pProductsList ) {

                pProductNameAttribute = CurrentProductNode.Attributes["name"];
                if (pProductNameAttribute == null) {

                    Log4cplus.ERROR_LogMessage("Corrupted xml : Can not found the attributes \"name\" in the Product element");
                    continue;
                }

                if (String.IsNullOrEmpty(pProductNameAttribute.Value)) {

                    Log4cplus.ERROR_LogMessage(String.Format("Error: Corrupted xml : The attributes \"name\" not have value"));
                    continue;
                }
                szProductName = pProductNameAttribute.Value;

                err = ConvetHotFixInformation(CurrentProductNode, szProductName, ref a_pHotfixsInformation);
                if (!err.Success) {

                    Log4cplus.ERROR_LogMessage(String.Format("Failed to convent scan xml into scan schema, Product: {0}", szProductName));
                    err.Reset();
                }
             


                
             
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return err;

        }

        /// <summary>
        /// Treats every child element of the product as one hotfix and maps that element's own
        /// children to hotfixAttributes fields. An entry without filedigest is skipped, and an
        /// entry is added only once BuildKey has given it a patchId. Date and language problems
        /// only leave those fields empty.
        /// </summary>
        protected Error ConvetHotFixInformation(XmlNode a_pProductHotFixs, string a_szProductName, ref List<hotfixAttributes> a_pHotfixsInformation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            string szBuffer = null;
            int nIntBuff = 0;
            hotfixAttributes pHotFixAttributesInstance = null;
            string szHotFixKey = null;
            string szDate = null;
            ulong n64bits = 0;
            string szLanguageBuffer = null;



            foreach (XmlNode CurrentHotFixXmlNode in a_pProductHotFixs.ChildNodes)
            {

                pHotFixAttributesInstance = new hotfixAttributes();


                pHotFixAttributesInstance.productName = a_szProductName;


                // filedigest

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "filedigest");
                if (String.IsNullOrEmpty(szBuffer))
                {

                    Log4cplus.ERROR_LogMessage(String.Format(" The element \"filedigest\" not have value, Product {0}", a_szProductName));
                    continue;
                }

                pHotFixAttributesInstance.fileDigest = szBuffer;

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "bulletinid");
                pHotFixAttributesInstance.bulletinId = szBuffer;

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "date");
                err = ConvetDateStringToFenbeRexFormat(szBuffer, ref szDate);
                if (!err.Success)
                {

                    Log4cplus.ERROR_LogMessage(String.Format("Error: Can not convert Date {0} into Fenberex fromat", szBuffer));
                    err.Reset();

                }
                else
                {

                    pHotFixAttributesInstance.date = szDate;

                }

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "name");
                pHotFixAttributesInstance.name = szBuffer;
                // A purely numeric name is copied to kbArticleId; anything else, such as a name
                // containing letters, gives an empty kbArticleId.
                if (UInt64.TryParse(szBuffer, out  n64bits))
                {

                    pHotFixAttributesInstance.kbArticleId = ((UInt64)n64bits).ToString();
                }
                else
                {

                    pHotFixAttributesInstance.kbArticleId = String.Empty;
                }

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "url");
                pHotFixAttributesInstance.url = szBuffer;

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "title");
                pHotFixAttributesInstance.title = szBuffer;

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "severity");
                if (String.IsNullOrEmpty(szBuffer))
                {

                    pHotFixAttributesInstance.severity = "none";
                }
                else
                {
                    pHotFixAttributesInstance.severity = szBuffer.ToLower();
                }

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "vendor");
                pHotFixAttributesInstance.vendor = szBuffer;

                // check is update type is microsoft

                var vendor = pHotFixAttributesInstance.vendor;
                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "updatetype");
                // Int32.TryParse sets nIntBuff to 0 when it fails, so an absent or non-numeric
                // value becomes 0.
                if (!Int32.TryParse(szBuffer, out nIntBuff))
                {
                    Log4cplus.INFO_LogMessage(String.Format("The element \"updatetype\", value is not a number {0}", szBuffer));
                }
                // Case-insensitive vendor check. Only Microsoft entries keep their update type and
                // severity; all others get update type 0 and severity none, overriding the
                // severity set above.
                if (vendor.ToLower() == "Microsoft".ToLower())
                {
                    pHotFixAttributesInstance.updateType = nIntBuff;

                }
                else
                { // every think that not microsoft is none

                    pHotFixAttributesInstance.updateType = 0;
                    pHotFixAttributesInstance.severity = "none";
                }

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "IsSecurityUpdate");
                if (!Int32.TryParse(szBuffer, out nIntBuff))
                {
                    Log4cplus.INFO_LogMessage(String.Format("The element \"IsSecurityUpdate\", value is not a number {0}", szBuffer));
                }
                pHotFixAttributesInstance.IsSecurityUpdate = nIntBuff;

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "IsUninstallable");
                if (!Int32.TryParse(szBuffer, out nIntBuff))
                {
                    Log4cplus.INFO_LogMessage(String.Format("The element \"IsUninstallable\", value is not a number {0}", szBuffer));
                }
                pHotFixAttributesInstance.IsUninstallable = nIntBuff;

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "switches");
                pHotFixAttributesInstance.switches = szBuffer;

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "filesize");
                // A size may hold several values separated by semicolons; they are summed into one
                // number.
                nIntBuff = SumMaxDownloadSizeValue(szBuffer);
                pHotFixAttributesInstance.maxDownloadSize = nIntBuff;


                // A language failure is downgraded to a warning, and the hotfix is still added
                // with an empty language.
                err = BuildLanguagesHotFixString(CurrentHotFixXmlNode, ref szLanguageBuffer);
                if (!err.Success)
                {

                    Log4cplus.WARN_LogMessage("ailed to build languages hot fix string");
                    err.Reset();
                    szLanguageBuffer = String.Empty;

                }

                pHotFixAttributesInstance.language = szLanguageBuffer;

                szBuffer = ReadNodeValue(CurrentHotFixXmlNode, "fileurl");
                pHotFixAttributesInstance.fileUrl = szBuffer;




                // The key depends only on name and title, so it is built after both have been
                // read.
                err = BuildKey(pHotFixAttributesInstance, ref szHotFixKey);
                if (!err.Success)
                {
                    Log4cplus.INFO_LogMessage(String.Format("Failed to build Hot fix key: form  Name: {0}, Title: {1}",
                        pHotFixAttributesInstance.name, pHotFixAttributesInstance.title));
                    err.Reset();
                }
                else
                {
                    pHotFixAttributesInstance.patchId = szHotFixKey;
                    a_pHotfixsInformation.Add(pHotFixAttributesInstance);
                }



            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Returns the text of the first child element with the given name, or an empty string when
        /// the node or that child is absent, so callers never get null.
        /// </summary>
        protected String ReadNodeValue(XmlNode a_pXmlNode, string a_szName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szReturnBufferStrimg = string.Empty;
            XmlNode pNode = null;
            if (a_pXmlNode != null)
            {

                pNode = a_pXmlNode[a_szName];

                if (pNode != null)
                {

                    szReturnBufferStrimg = pNode.InnerText;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return szReturnBufferStrimg;
        }


        /// <summary>
        /// Parses the scanner's date with DateTime.Parse, which uses the current culture, and
        /// rewrites it as day:month:year with a zero time. Example: day 7 of month 3 gives
        /// 07:03:YYYY:00:00:00 with the four-digit year. An unparsable string returns an error and
        /// leaves the output unchanged.
        /// </summary>
        protected Error ConvetDateStringToFenbeRexFormat(string a_szLandetroDateBuffer, ref string a_szFenbeRexDateString)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            DateTime dtDate;

            try
            {
                dtDate = DateTime.Parse(a_szLandetroDateBuffer);
                a_szFenbeRexDateString = String.Format("{0:00}:{1:00}:{2:0000}:00:00:00", dtDate.Day, dtDate.Month, dtDate.Year);


            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }

        /// <summary>
        /// Adds up the semicolon-separated integer parts of a size string. Example: '100; 250;x'
        /// gives 100 + 250 + 0 = 350, with 'x' logged. A null input throws inside the try and
        /// yields 0.
        /// </summary>
        protected int SumMaxDownloadSizeValue(string a_szLandetroMaxDownloadSizeValue)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();
            string[] szSplitSumString = null;
            int nReturnIntvalue = 0;
            int nCurentValue = 0;

            try
            {
                szSplitSumString = a_szLandetroMaxDownloadSizeValue.Split(';');

                if (szSplitSumString == null || szSplitSumString.Length == 0)
                {
                    nReturnIntvalue = 0;
                    goto L0;
                }

                foreach (var ItemString in szSplitSumString) {

                    nCurentValue = 0; 
                    if (!Int32.TryParse(ItemString.Trim(), out nCurentValue))
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("The size value is to large {0}", ItemString.Trim()));
                        nCurentValue = 0; 

                    }

                    nReturnIntvalue += nCurentValue;
                
                
                }

            }
            catch (System.Exception e) {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
                nReturnIntvalue = 0;
            }

        L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return nReturnIntvalue;

        }

        /// <summary>
        /// Joins the non-empty Language texts found under PatchLocalization/PatchesLocalizedData,
        /// relative to the hotfix node, with commas. Example: 'en', '', 'fr' gives 'en,fr'. No
        /// Language elements gives an empty string.
        /// </summary>
        protected Error BuildLanguagesHotFixString(XmlNode a_pHotFixNode, ref string a_szLanguagesHotFixString)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error err = new Error();

            XmlNodeList pLanguagesNodeList = null;         
           
            StringBuilder pLanguagesHotFix = null;

            try
            {
                pLanguagesNodeList = a_pHotFixNode.SelectNodes("PatchLocalization/PatchesLocalizedData/Language");
                if (pLanguagesNodeList == null || pLanguagesNodeList.Count == 0)
                {
                    a_szLanguagesHotFixString = String.Empty; ;
                    goto L0;
                }

                pLanguagesHotFix = new StringBuilder();
                for (long i = 0; i < pLanguagesNodeList.Count; i++)
                {
                    if (!String.IsNullOrEmpty(pLanguagesNodeList[(int)i].InnerText))
                    {

                        pLanguagesHotFix.Append(pLanguagesNodeList[(int)i].InnerText);
                        if (i < (pLanguagesNodeList.Count - 1))
                        {
                            pLanguagesHotFix.Append(",");
                        }

                    }
                }
                a_szLanguagesHotFixString = pLanguagesHotFix.ToString();
 



            }
            catch (System.Exception e)
            {

                err.SetError(e);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
            L0:
            Log4cplus.DEBUG_LogMessage("Leave");
            return err;
        }
    }


}
