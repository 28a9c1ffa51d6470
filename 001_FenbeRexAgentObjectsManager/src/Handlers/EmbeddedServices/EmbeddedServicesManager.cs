/*
 * Runs embedded-service tasks on one background worker thread and reports each service's outcome
 * to the server through a callback handler. Callers pass task lists to Enqueue, which puts them on
 * a locked queue and signals an event. Run waits on that event or on the stop event and drains the
 * queue through HandleNewEmbeddedServiceEvent. Each service in a list gets an engine from
 * EmbeddedServicesFactory and is processed by a ProcessEmbeddedServicesManager, and its result is
 * stored under a random key and passed to Notify. When the server replies, PostCallback finds the
 * entry by that key, lets the engine act on the reply, and for Deploy may send the result again.
 */
namespace FenbeRex.AgentObjectsManager.Handlers.EmbeddedServices
{
    using Newtonsoft.Json;
    using FenbeRex.AgentObjectsManager.MachineID;
    using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
    using FenbeRex.BelveRex;
    using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices;
    using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines;
    using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices;
    using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
    using EmbeddedServicesDTO = FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;
    using FenbeRex.ZendaNex;
    using FenbeRex.ZendaNex.Error;
    using FenbeRex.ZendaNex.UnmanagedInterface;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    
    /// <summary>
    /// Owns the worker thread, the task queue and the table of results waiting for a server reply.
    /// Start must run before any queued task is handled, because only the worker thread dequeues.
    /// </summary>
    internal class EmbeddedServicesManager
    {
        /// <summary>
        /// Handle the request
        /// </summary>
        protected Thread m_WorkerThread;

        /// <summary>
        /// The status. true - online, false - offline
        /// </summary>
        protected bool m_IsOnline;

        /// <summary>
        /// Event for stop the thraed
        /// </summary>
        protected AutoResetEvent m_StopEvent;

        /// <summary>
        /// Event for thread to help for new task
        /// </summary>
        protected AutoResetEvent m_NewTaskEvent;

        /// <summary>
        /// The queue of all process tasks
        /// </summary>
        protected Queue<EmbeddedServicesDTO.EmbeddedServicesList> m_EmbeddedServiceTaskQueue;

        /// <summary>
        /// The callback handler of server
        /// </summary>
        protected IHandler m_ServerCallback;

        /// <summary>
        /// Results handed to the server, keyed by the random key sent with them; PostCallback finds
        /// an entry again by casting the reply's SessionID back to int. Entries are added in
        /// SendEmbeddedServicesTaskResult, and nothing in this class removes them.
        /// </summary>
        protected Dictionary<int, EmbeddedServicesDTO.EmbeddedServicesResultWithCallback> m_EmbeddedServicesCallback;

        /// <summary>
        /// Caps the sends per Deploy result. PostCallback sends again only when the engine's
        /// GetNumberOfPostToServer is not -1 and is below this value: a count of 1 triggers another
        /// send, and a count of 2 does not.
        /// </summary>
        private const int MAXIMUN_NUMBER_OF_SEND = 2;

        /// <summary>
        /// Shared generator for the result keys
        /// </summary>
        private static readonly Random m_KeyRandom = new Random();

        /// <summary>
        /// Construct of EmbeddedServicesManager instance 
        /// </summary>
        /// <param name="a_ServerCallback">A callback handler of server</param>
        public EmbeddedServicesManager(IHandler a_ServerCallback)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // The thread is only created here; Start launches it with Run as its entry point.
            m_WorkerThread = new Thread(Run);
            m_IsOnline = false;
            // Both events are auto-reset, so each Set releases one wait and then clears. Several
            // Enqueue calls made before the worker wakes merge into one signal, which is why
            // HandleNewEmbeddedServiceEvent drains the whole queue rather than taking one task.
            m_NewTaskEvent = new AutoResetEvent(false);
            m_StopEvent = new AutoResetEvent(false);
            m_EmbeddedServiceTaskQueue = new Queue<EmbeddedServicesDTO.EmbeddedServicesList>();
            m_ServerCallback = a_ServerCallback;
            // Filled by SendEmbeddedServicesTaskResult and read by PostCallback, which may run
            // when the server reply arrives.
            m_EmbeddedServicesCallback = new Dictionary<int, EmbeddedServicesDTO.EmbeddedServicesResultWithCallback>();

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Destructor of EmbeddedServicesManager instance 
        /// </summary>
        ~EmbeddedServicesManager()
        {
            // The finalizer only logs; it does not close the events or stop the thread.
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Start to run for EmbeddedServicesManager
        /// </summary>
        public void Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                // A second Start while running only logs and returns.
                if (m_IsOnline)
                {
                    Log4cplus.DEBUG_LogMessage("The Embedded Services Manager already running");
                    return;
                }

                // The flag is set before the thread starts, so the first check of Run's loop
                // condition already finds it true.
                m_IsOnline = true;
                m_WorkerThread.Start();
            }
            catch (Exception e)
            {
                // Generate error
                Error l_Error = new Error();

                // A failure to start is logged and not rethrown; the caller gets no signal of it.
                l_Error.SetError(e);

                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Stop the worker thread and all the worker process
        /// </summary>
        public void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            try
            {
                // Calling Stop on a manager that is not running returns at once.
                if (!m_IsOnline)
                {
                    Log4cplus.DEBUG_LogMessage("The Embedded Services Manager already stooped");
                    return;
                }

                // The flag is cleared before the event is set so that the inner loops, which test
                // m_IsOnline between tasks and between services, stop even while the worker is
                // busy and not waiting on the event.
                m_IsOnline = false;

                // This event is also passed to ProcessEmbeddedServicesManager.Init. Because it is
                // auto-reset, a wait there may consume the signal; Run still exits afterwards
                // because its loop tests m_IsOnline.
                m_StopEvent.Set();

                // Waits up to 5000 ms for Run to return before falling back to Thread.Abort.
                if (!m_WorkerThread.Join(5000))
                {
                    Log4cplus.ERROR_LogMessage("The Embedded Services Manager have not respond for stop, try to abort thread");

                    m_WorkerThread.Abort();
                }
            }
            catch (Exception e)
            {
                l_Error.SetError(e);

                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Add a new task to the queue and fire the new task event
        /// </summary>
        /// <param name="a_NewTask">A new task</param>
        public void Enqueue(EmbeddedServicesDTO.EmbeddedServicesList a_NewTask)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            StringBuilder l_StringBuilder = null;
            try
            {
                // Print the tasks if any
                if (a_NewTask != null && a_NewTask.EmbeddedServices != null)
                {
                    l_StringBuilder = new StringBuilder();
                    l_StringBuilder.AppendLine(string.Format(
                        string.Format("New embedded service task receiveds count: {0}",
                         a_NewTask.EmbeddedServices.Length)));
                    foreach (EmbeddedServicesDTO.EmbeddedServiceData l_EmbeddedServiceData in a_NewTask.EmbeddedServices)
                    {
                        // Null entries are skipped in the log only; ProcessEmbeddedServicesTask
                        // still iterates over them.
                        if (l_EmbeddedServiceData == null)
                        {
                            continue;
                        }

                        l_StringBuilder.AppendLine(
                            string.Format("\tEmbedded Name: {0}, Action: {1}",
                            l_EmbeddedServiceData.Name, Enum.GetName(typeof(EmbeddedServicesDTO.eEmbeddedServiceAction),
                            l_EmbeddedServiceData.Action)));
                    }
                    Log4cplus.Persistent_LogMessage(l_StringBuilder.ToString());

                }

                // The same lock guards the Dequeue in HandleNewEmbeddedServiceEvent, so the queue
                // is never touched by two threads at once.
                lock (m_EmbeddedServiceTaskQueue)
                {
                    Log4cplus.INFO_LogMessage("New embedded service task received");

                    m_EmbeddedServiceTaskQueue.Enqueue(a_NewTask);

                    // The event is set after the task is queued, so the worker always finds at
                    // least this task when it wakes.
                    m_NewTaskEvent.Set();
                }
            }
            catch (Exception e)
            {
                l_Error.SetError(e);

                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Run the process of EmbeddedServicesManager instance
        /// </summary>
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            WaitHandle[] l_WaitHandle = null;
            int l_WaitHandleResult = 0;

            try
            {
                // The order matters: WaitAny returns the lowest index when several handles are
                // signalled, so a pending stop wins over a pending new task.
                l_WaitHandle = new WaitHandle[2];
                l_WaitHandle[0] = m_StopEvent;
                l_WaitHandle[1] = m_NewTaskEvent;

                // Loop
                do
                {
                    // Wait for signal
                    l_WaitHandleResult = WaitHandle.WaitAny(l_WaitHandle);

                    switch (l_WaitHandleResult)
                    {
                        case 0:// Stop
                            // Run ends after this pass, and any tasks still queued stay
                            // unprocessed.
                            m_IsOnline = false;
                            break;

                        case 1:// There is new task
                            // Returns only when the queue is empty or the manager has gone
                            // offline.
                            HandleNewEmbeddedServiceEvent();
                            break;
                    }
                }
                while (m_IsOnline);
            }
            catch (Exception e)
            {
                l_Error.SetError(e);

                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Handle the new embedded service event
        /// </summary>
        protected void HandleNewEmbeddedServiceEvent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            EmbeddedServicesDTO.EmbeddedServicesList l_EmbeddedServiceTask = null;

            try
            {
                do
                {
                    // The variable is cleared each pass so that an empty queue leaves it null and
                    // ends the loop.
                    l_EmbeddedServiceTask = null;

                    lock (m_EmbeddedServiceTaskQueue)
                    {
                        // The lock is held only for the Dequeue, so Enqueue can add tasks while a
                        // task is being processed.
                        if (m_EmbeddedServiceTaskQueue.Count > 0)
                        {
                            // Get the oldest task
                            l_EmbeddedServiceTask = m_EmbeddedServiceTaskQueue.Dequeue();
                        }
                    }

                    // Check if there is embedded service task in the queue
                    if (l_EmbeddedServiceTask == null)
                    {
                        // The queue is empty; Run waits for the next signal.
                        break;
                    }

                    // Process embedded service task
                    l_Error = ProcessEmbeddedServicesTask(l_EmbeddedServiceTask);
                    // A failed list is logged and the next list is still taken; one failure does
                    // not stop the queue.
                    if (!l_Error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to process embedded services task");

                        l_Error.Reset();
                    }
                }
                while (l_EmbeddedServiceTask != null && m_IsOnline);
            }
            catch (Exception e)
            {
                l_Error.SetError(e);

                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Process the embedded services task
        /// </summary>
        /// <param name="a_EmbeddedServicesTask">The embedded services task</param>
        /// <returns>Return an Error instance, If an error happened the Error instance will be set</returns>
        protected Error ProcessEmbeddedServicesTask(EmbeddedServicesDTO.EmbeddedServicesList a_EmbeddedServicesTask)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();

            try
            {
                // A list whose EmbeddedServices is null throws here; the outer catch turns that
                // into the returned error.
                foreach (EmbeddedServicesDTO.EmbeddedServiceData l_EmbeddedServiceData in a_EmbeddedServicesTask.EmbeddedServices)
                {
                    IEmbeddedServicesEngine l_IEmbeddedServicesEngine = null;
                    EmbeddedServicesDTO.EmbeddedServicesResult l_EmbeddedServicesResult = null;

                    try
                    {
                        // Checked before each service, so Stop leaves the rest of the list
                        // unprocessed.
                        if (!m_IsOnline)
                        {
                            break;
                        }

                        // Cleared for each service, so the returned Error reflects only the last
                        // service handled, not the whole list.
                        l_Error.Reset();

                        l_IEmbeddedServicesEngine = EmbeddedServicesFactory.GenerateEmbeddedServiceEngine(l_EmbeddedServiceData.Name);
                        // When the factory has no engine for the name, the service is reported to
                        // the server as InstalledFailed with the error text and skipped.
                        if (l_IEmbeddedServicesEngine == null)
                        {
                            l_Error.SetError(
                             0,
                             string.Format("Can not generate embedded service that compatible to {0}",
                             l_EmbeddedServiceData.Name));
                            Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());

                            // Prepared the result to server
                            l_EmbeddedServicesResult = new EmbeddedServicesDTO.EmbeddedServicesResult();

                            l_EmbeddedServicesResult.State = EmbeddedServicesDTO.EmbeddedServicesState.InstalledFailed;
                            l_EmbeddedServicesResult.ErrorDescription = l_Error.FenbeRexErrorDescription;

                            // Send to server
                            SendEmbeddedServicesTaskResult(l_IEmbeddedServicesEngine, l_EmbeddedServiceData, l_EmbeddedServicesResult);

                            continue;
                        }

                        // Process
                        l_Error = ProcessEmbeddedServicesTask(l_IEmbeddedServicesEngine, l_EmbeddedServiceData, a_EmbeddedServicesTask.LogId, l_EmbeddedServicesResult);
                        if (!l_Error.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to process embedded services task");
                        }
                    }
                    catch (Exception e)
                    {
                        l_Error.SetError(e);

                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }
                    finally
                    {
                        // Logs completion only for services that got an engine; services skipped
                        // with no engine were already reported above.
                        if (l_IEmbeddedServicesEngine != null)
                        {
                            Log4cplus.Persistent_LogMessage(string.Format("Finish to process embedded services task, Name: {0}, Action {1}",
                                l_EmbeddedServiceData.Name, Enum.GetName(typeof(EmbeddedServicesDTO.eEmbeddedServiceAction), l_EmbeddedServiceData.Action)));
                            l_IEmbeddedServicesEngine.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                l_Error.SetError(e);

                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Error;
        }

        /// <summary>
        /// Process embedded service blow by blow
        /// </summary>
        /// <param name="a_IEmbeddedServicesEngine">An implemnawir of IEmbeddedService</param>
        /// <param name="a_EmbeddedServiceData">The embedded service data</param>
        /// <param name="a_LogId">The parent log id of the embedded service task</param>
        /// <param name="a_EmbeddedServicesResult">Out. The result</param>
        /// <returns>Return an Error instance, If an error happened the Error instance will be set</returns>
        protected Error ProcessEmbeddedServicesTask(IEmbeddedServicesEngine a_IEmbeddedServicesEngine,
            EmbeddedServicesDTO.EmbeddedServiceData a_EmbeddedServiceData, int a_LogId, EmbeddedServicesDTO.EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            ProcessEmbeddedServicesManager l_ProcessManager = null;
            RetrieveAssetIdFromServer l_AssetIdInstance = null;
            UnZipDlegate l_UnZip = null;

            try
            {
                // A fresh ProcessEmbeddedServicesManager is created for every service; no process
                // state carries over between services.
                l_ProcessManager = new ProcessEmbeddedServicesManager();

                // The machine ID comes from the shared RetrieveAssetIdFromServer singleton and is
                // passed along with the task's LogId.
                l_AssetIdInstance = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();

                l_UnZip = this.GetZipDlegate();
                
                // Init must precede processing: it supplies the unzip routine and the stop event,
                // which lets Stop reach work in progress.
                l_ProcessManager.Init(l_UnZip, m_StopEvent);

                // The result is passed by ref so the process manager can fill it in for the send
                // that follows.
                l_Error = l_ProcessManager.ProcessEmbeddedServicesTask(a_IEmbeddedServicesEngine, 
                    a_EmbeddedServiceData, a_LogId, l_AssetIdInstance.MachineID, ref a_EmbeddedServicesResult);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to process embedded services task");
                }
            }
            catch (Exception e)
            {
                l_Error.SetError(e);

                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            finally
            {
                /**
                 * Send the result to the server
                 */
                SendEmbeddedServicesTaskResult(a_IEmbeddedServicesEngine, a_EmbeddedServiceData, a_EmbeddedServicesResult);


                a_IEmbeddedServicesEngine.Dispose();
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Error;
        }

        /// <summary>
        /// Provide UnZip dlegate to the engine
        /// </summary>
        protected virtual UnZipDlegate GetZipDlegate()
        {
            // Virtual, so a derived class can supply another unzip routine; the default wraps
            // ZipHelper.UnzipFile.
            Log4cplus.DEBUG_LogMessage("Enter");
            UnZipDlegate l_Result;

            l_Result = new UnZipDlegate(ZipHelper.UnzipFile);

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Result;
        }

        /// <summary>
        /// Send the task result to the server
        /// </summary>
        /// <param name="a_IEmbeddedServicesEngine">The engine</param>
        /// <param name="a_EmbeddedServiceData">The task</param>
        /// <param name="a_EmbeddedServicesResult">The task result</param>
        /// <returns>Return an Error instance, If an error happened the Error instance will be set</returns>
        protected Error SendEmbeddedServicesTaskResult(IEmbeddedServicesEngine a_IEmbeddedServicesEngine,
            EmbeddedServicesDTO.EmbeddedServiceData a_EmbeddedServiceData, EmbeddedServicesDTO.EmbeddedServicesResult a_EmbeddedServicesResult)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            object l_SendObject = null;
            int l_RandomKey = 0;
            EmbeddedServicesDTO.EmbeddedServicesResultWithCallback l_EmbeddedServicesResultWithCallback = null;

            try
            {
                do
                {
                    // The generator is static and shared by all instances, and Random is not
                    // thread-safe, so draws are serialized under a lock on it.
                    lock (m_KeyRandom)
                    {
                        // Next returns a non-negative int, so the later cast to uint keeps the
                        // value. For example, 12345 is stored as key 12345, sent as 12345u, and
                        // PostCallback's (int)SessionID recovers 12345.
                        l_RandomKey = m_KeyRandom.Next();
                    }
                }
                while (m_EmbeddedServicesCallback.ContainsKey(l_RandomKey));

                // Bundles the engine, the service data, the result, the key and the reply
                // callback, so the server reply can be tied back to the engine that produced the
                // result.
                l_EmbeddedServicesResultWithCallback = new EmbeddedServicesDTO.EmbeddedServicesResultWithCallback();
                l_EmbeddedServicesResultWithCallback.m_IEmbeddedServicesEngine = a_IEmbeddedServicesEngine;
                l_EmbeddedServicesResultWithCallback.m_EmbeddedServiceData = a_EmbeddedServiceData;
                l_EmbeddedServicesResultWithCallback.m_EmbeddedServicesResult = a_EmbeddedServicesResult;
                l_EmbeddedServicesResultWithCallback.m_Key = (uint)l_RandomKey;
                // The transport calls PostCallback when the post completes, passing the server
                // reply and the posted structure.
                l_EmbeddedServicesResultWithCallback.m_PostFinalizeOperationDelegate = new PostFinalizeOperationDelegate(PostCallback);

                // The key is drawn until it is not in use, so Add does not throw and every result
                // is sent.
                m_EmbeddedServicesCallback.Add(l_RandomKey, l_EmbeddedServicesResultWithCallback);
                
                l_SendObject = l_EmbeddedServicesResultWithCallback;
                
                // The object is passed by ref as the event's payload; the key goes with it so the
                // reply can be matched.
                m_ServerCallback.Notify(eSAHWEventID.SAHW_EMBEDDED_SERVICES_TASK_RESULT, ref l_SendObject);
            }
            catch (Exception e)
            {
                l_Error.SetError(e);

                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Error;
        }

        /// <summary>
        /// Function that call from Transport to Handlers
        /// </summary>
        /// <param name="a_DataFromServer">DataFromServer is a string</param>
        /// <param name="a_Result">Status of the reported info.</param>
        /// <param name="l_DataFromAgent">DataFromAgent is a ImplPostStructureEx</param>
        /// <returns>bool</returns>
        protected bool PostCallback(object a_DataFromServer, bool a_Result, object l_DataFromAgent)
        {
            EmbeddedServicesDTO.EmbeddedServicesReturnRegistration l_EmbeddedServicesReturnRegistration = null;
            ImplPostStructureEx l_ImplPostStructureEx = null;
            Error l_Error = new Error();
            EmbeddedServicesDTO.EmbeddedServicesResultWithCallback l_EmbeddedServicesResultWithCallback = null;
            int l_NumberOfPostToServer = -1;

            try
            {
                // A failed post is logged and the method still returns true.
                if (a_Result)
                {
                    Log4cplus.INFO_LogMessage("The Post is sucesses");

                    // An empty reply returns true without looking up the entry or calling the
                    // engine.
                    if (string.IsNullOrEmpty((string)a_DataFromServer))
                    {
                        Log4cplus.WARN_LogMessage("The server JSON reply is empty");
                        return true;
                    }

                    l_ImplPostStructureEx = (ImplPostStructureEx)l_DataFromAgent;

                    // A reply that deserializes to null makes the method return false.
                    l_EmbeddedServicesReturnRegistration = JsonConvert.DeserializeObject<EmbeddedServicesDTO.EmbeddedServicesReturnRegistration>(
                        a_DataFromServer.ToString());
                    if (l_EmbeddedServicesReturnRegistration == null)
                    {
                        Log4cplus.ERROR_LogMessage("Failed deserialize object from server");
                        return false;
                    }

                    // The lookup uses the session ID as the key. A missing key throws
                    // KeyNotFoundException, which the catch logs before returning true.
                    l_EmbeddedServicesResultWithCallback = m_EmbeddedServicesCallback[(int)l_ImplPostStructureEx.SessionID];
                    
                    // The engine can update the stored result through ref. If it returns false,
                    // the method returns false and no resend happens.
                    if (!l_EmbeddedServicesResultWithCallback.m_IEmbeddedServicesEngine.PostActionAfterRegistration(l_EmbeddedServicesReturnRegistration,
                        l_EmbeddedServicesResultWithCallback.m_EmbeddedServiceData, ref l_EmbeddedServicesResultWithCallback.m_EmbeddedServicesResult))
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed Post Action After Registration"));
                        return false;
                    }

                    // Only Deploy actions can lead to a resend; other actions finish after the
                    // engine's post-registration step.
                    if (l_EmbeddedServicesResultWithCallback.m_EmbeddedServiceData.Action == EmbeddedServicesDTO.eEmbeddedServiceAction.Deploy)
                    {
                        // Check if need to send the object
                        l_NumberOfPostToServer = l_EmbeddedServicesResultWithCallback.m_IEmbeddedServicesEngine.GetNumberOfPostToServer();

                        if (l_NumberOfPostToServer != -1 && l_NumberOfPostToServer < MAXIMUN_NUMBER_OF_SEND)
                        {
                            // Send to server
                            l_Error = SendEmbeddedServicesTaskResult(l_EmbeddedServicesResultWithCallback.m_IEmbeddedServicesEngine,
                                l_EmbeddedServicesResultWithCallback.m_EmbeddedServiceData, l_EmbeddedServicesResultWithCallback.m_EmbeddedServicesResult);
                            if (!l_Error.Success)
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    Log4cplus.ERROR_LogMessage("The Post failed");
                }
            }
            catch (Exception e)
            {
                l_Error.SetError(e);

                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            // Reached on success, after a failed post and after a caught exception; false is
            // returned only on the three explicit failures above.
            return true;
        }
    }
}
