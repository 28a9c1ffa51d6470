/*
 * Holds the active pipe communication threads in a List whose Add, RemovePreviousProcess,
 * CleanCompletedProcess and Stop take one shared lock. New threads are added; the thread for a
 * given session can be stopped and removed before a replacement starts; finished entries are
 * pruned by their IsLive state; and Stop shuts every entry down. Other members inherited from
 * List<T> take no lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.AgentObjectsManager.NamePipeCommunication
{
    public class NamePipeCommunicationThreadList : List<BaseNamePipeCommunicationThread>
    {
        /// <summary>
        /// Guards the list inside the four methods below; other code touching the list takes no
        /// lock unless it locks this object too.
        /// </summary>
        private object m_pSynchronizationObject;

        public NamePipeCommunicationThreadList()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                m_pSynchronizationObject = new object();
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                    Marshal.GetLastWin32Error(),
                    ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        ~NamePipeCommunicationThreadList()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Hides List&lt;T&gt;.Add with a locked version; a caller holding the object as a
        /// List&lt;T&gt; reaches the base Add, which takes no lock.
        /// </summary>
        public Error Add(BaseNamePipeCommunicationThread a_pBaseNamePipeCommunicationThread)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                lock (m_pSynchronizationObject)
                {
                    base.Add(a_pBaseNamePipeCommunicationThread);
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Stops and removes the first thread whose SessionID equals the argument. It returns true
        /// whether or not a match exists and false only when an exception was caught. The match's
        /// Stop can block for up to one second while the lock is held.
        /// </summary>
        public bool RemovePreviousProcess(uint a_SessioIiD)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            var bStatus = true;
            BaseNamePipeCommunicationThread pBaseNamePipeCommunicationThread = null;
            try
            {
                lock (m_pSynchronizationObject)
                {
                    if (Count == 0)
                    {
                        Log4cplus.INFO_LogMessage(
                            string.Format("Info: No running process found in the list"));
                    }
                    else
                    {
                        foreach (var pThread in this)
                        {
                            if (pThread.SessionID == a_SessioIiD)
                            {
                                pBaseNamePipeCommunicationThread = pThread;
                                break;
                            }
                        }

                        if (null != pBaseNamePipeCommunicationThread)
                        {
                            pBaseNamePipeCommunicationThread.Stop();
                            Remove(pBaseNamePipeCommunicationThread);
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                    Marshal.GetLastWin32Error(),
                    ex.Message));
                bStatus = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bStatus;
        }

        public Error CleanCompletedProcess()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();  
            try
            {
                lock (m_pSynchronizationObject)
                {
                    // Iterates a snapshot because removing from a List<T> inside its own foreach
                    // throws InvalidOperationException.
                    BaseNamePipeCommunicationThread[] pCommunicationThreads = ToArray();
                    foreach (var pThread in pCommunicationThreads)
                    {
                        // A thread that was never started is also not live, so it is removed here
                        // too.
                        if (!pThread.IsLive)
                        {
                            Remove(pThread);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }

        /// <summary>
        /// Stops and disposes every thread but leaves them all in the list. Each Stop may wait up
        /// to one second, so three threads can hold the lock for about three seconds.
        /// </summary>
        public Error Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error pError = new Error();
            try
            {
                lock (m_pSynchronizationObject)
                {               
                    foreach (var pThread in this)
                    {
                        pThread.Stop();
                        pThread.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                pError.SetError(ex);

                Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return pError;
        }
    }
}
