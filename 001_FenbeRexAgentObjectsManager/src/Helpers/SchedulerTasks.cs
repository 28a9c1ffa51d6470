/*
 * Runs queued tasks of type T one after another on a single background thread. Init stores the
 * processing callback and creates the thread, queue and two auto-reset events, and Start launches
 * the thread. Enqueue adds a task under the queue lock and signals the worker. Stop clears the
 * online flag, signals stop and waits for the thread. The worker sleeps until either event fires,
 * then drains the queue through the callback, passing the stop event into each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;


namespace FenbeRex.AgentObjectsManager.Helpers
{
    class SchedulerTasks<T>
    {
        /// <summary>
        /// Returns an Error whose Success decides whether the task is logged as succeeded or
        /// failed. The stop event passed in is the same one Stop signals.
        /// </summary>
        public delegate FenbeRex.ZendaNex.Error.Error SchedulerProcessingCallback(T a_TaskData, AutoResetEvent a_StopEvent);

        //fields
        protected Thread m_SchedulerThread;
        /// <summary>
        /// Auto-reset, so several Enqueue calls before the worker wakes collapse into one signal.
        /// HandleNewTaskEvent drains the whole queue to cover that.
        /// </summary>
        protected AutoResetEvent m_NewTaskEvent;
        protected AutoResetEvent m_StopEvent;
        protected bool m_IsOnLine;
        protected Queue<T> m_TaskQueue;
        protected SchedulerProcessingCallback m_SchedulerProcessingProc;

        /// <summary>
        /// Start, Stop and Enqueue use the objects created here, so Init must come first.
        /// </summary>
        public FenbeRex.ZendaNex.Error.Error Init(SchedulerProcessingCallback a_SchedulerProcessingCallback)
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();

            try
            {
                this.m_SchedulerProcessingProc = a_SchedulerProcessingCallback;
                this.m_SchedulerThread = new Thread(this.Run);
                this.m_NewTaskEvent = new AutoResetEvent(false);
                this.m_StopEvent = new AutoResetEvent(false);
                this.m_IsOnLine = false;
                this.m_TaskQueue = new Queue<T>();
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return error;
        }

        public FenbeRex.ZendaNex.Error.Error Start()
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();

            try
            {
                // The flag keeps a second Start from starting the same thread twice. After Stop
                // the flag is false again, and Thread.Start on the finished thread throws; that is
                // caught and returned.
                if (!this.m_IsOnLine)
                {
                    this.m_IsOnLine = true;
                    this.m_SchedulerThread.Start();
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

        public FenbeRex.ZendaNex.Error.Error Stop()
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();

            try
            {
                //stop waiting 
                this.m_IsOnLine = false;
                // The flag is cleared before signalling, so the worker loop still ends if a
                // running task waits on and consumes the auto-reset stop signal.
                this.m_StopEvent.Set();
                // Gives the worker 5000 ms, including any task still running, before falling back
                // to Thread.Abort.
                if (!this.m_SchedulerThread.Join(5000))
                {
                    Log4cplus.ERROR_LogMessage("The Scheduler Thread was not respond to stop event, try to abort");
                    this.m_SchedulerThread.Abort();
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

        public void Enqueue(T a_TaskData)
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            lock (this.m_TaskQueue)
            {
                this.m_TaskQueue.Enqueue(a_TaskData);
            }

            //set new task event
            this.m_NewTaskEvent.Set();
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
        }

        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();
            // WaitAny returns the lowest index among signalled handles, so putting the stop event
            // first makes stop win when both are set.
            WaitHandle[] aEvents = new WaitHandle[] { m_StopEvent, m_NewTaskEvent };
            int iEventDescriptor = 0;

            try
            {
                do
                {
                    iEventDescriptor = WaitHandle.WaitAny(aEvents);

                    //stop event
                    if (iEventDescriptor == 0)
                    {
                        Log4cplus.INFO_LogMessage("Stop event occurred");
                        this.m_IsOnLine = false;
                    }
                    else if (iEventDescriptor == 1)
                    {
                        Log4cplus.INFO_LogMessage("New event occurred");
                        // Tasks run on this thread, so a stop signal is seen only after the
                        // current drain finishes, unless a callback watches the stop event itself.
                        HandleNewTaskEvent();
                    }
                } while (this.m_IsOnLine);
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
        }

        protected void HandleNewTaskEvent()
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            FenbeRex.ZendaNex.Error.Error error = new FenbeRex.ZendaNex.Error.Error();
            int iQueueCount = 0;

            try
            {
                do
                {
                    T oData;
                    // Only the dequeue and the count are locked. The callback runs outside the
                    // lock, so Enqueue is not blocked during processing.
                    lock (this.m_TaskQueue)
                    {
                        //get the data of task
                        oData = this.m_TaskQueue.Dequeue();
                        // The count left after dequeuing decides whether to loop; with three
                        // queued tasks it reads 2, 1, 0. If the queue is already empty, Dequeue
                        // throws and the pass ends, as it does when the callback throws. Remaining
                        // tasks then wait for the next signal.
                        iQueueCount = this.m_TaskQueue.Count;
                    }

                    //inovke the process delegate
                    error = this.m_SchedulerProcessingProc(oData, this.m_StopEvent);
                    if (!error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("The Task Processing failed. Description:\n{0}", error.BuildErrorReport()));
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage("The Task processing succeeded");
                    }
                } while (iQueueCount > 0);
            }
            catch (Exception ex)
            {
                error.SetError(ex);
                Log4cplus.ERROR_LogMessage(error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
        }

        //properties
        public AutoResetEvent StopEvent { get { return this.m_StopEvent; } }
        /// <summary>
        /// Reflects Start, Stop and the worker's own handling of the stop event.
        /// </summary>
        public bool IsOnLine { get { return this.m_IsOnLine; } }
    }
}
