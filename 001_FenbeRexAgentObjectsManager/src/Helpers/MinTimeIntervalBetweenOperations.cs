/*
 * Limits how often each session may act by remembering, under a lock, the last time each session
 * ID was marked. IsSessionOverloading only reads that map and reports whether the session was
 * marked less than the configured number of seconds ago. SetSessionLastAccessTime is what records
 * a new time, so callers check first and then mark. Once more than 100 sessions are held, each
 * check first prunes entries older than the interval.
 */
using System;
using System.Collections.Generic;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Helpers
{
    public class MinTimeIntervalBetweenOperations
    {
        //fields
        protected Dictionary<UInt32, DateTime> m_oSessionLastAccessTime;
        /// <summary>
        /// Minimum gap in seconds. It is both the overload threshold and the age after which
        /// CleanSessionDictionary drops an entry.
        /// </summary>
        protected int m_iSessionOverloadingIntervalValueInSeconds;

        /// <summary>
        /// Pruning starts only when the map holds more than this, i.e. at 101 entries. If every
        /// entry is still recent, nothing is removed and pruning runs again on every check.
        /// </summary>
        protected const int MAX_MAPPING_SESSIONS = 100;
        //Constructors
        public MinTimeIntervalBetweenOperations(int idefaultTimeIntertval)
        {
            this.m_iSessionOverloadingIntervalValueInSeconds = idefaultTimeIntertval;
            this.m_oSessionLastAccessTime = new Dictionary<UInt32, DateTime>();
        }

        /// <summary>
        /// Always returns true. The answer comes back through the ref flag, and a session never
        /// marked counts as not overloading.
        /// </summary>
        public bool IsSessionOverloading(UInt32 a_CurretSessionID, ref bool a_bIsSessionOverloading)
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            
            bool bRetCode = true;
            DateTime oCurrentSessionTime = DateTime.Now;
            DateTime oLastSessionAccessTime = new DateTime();
            TimeSpan oTimeSpan = TimeSpan.MinValue;
            UInt32 uiCurretSessionID = a_CurretSessionID;

            lock (this.m_oSessionLastAccessTime)
            {
                if (this.m_oSessionLastAccessTime.Count > MAX_MAPPING_SESSIONS)
                {
                    // Monitor locks are reentrant, so CleanSessionDictionary taking the same lock
                    // again here does not deadlock.
                    this.CleanSessionDictionary();
                }

                //checking whether the session already exist                
                if (!this.m_oSessionLastAccessTime.ContainsKey(uiCurretSessionID))
                {
                    a_bIsSessionOverloading = false;
                }
                else
                {
                    oLastSessionAccessTime = this.m_oSessionLastAccessTime[uiCurretSessionID];
                    oTimeSpan = oCurrentSessionTime - oLastSessionAccessTime;
                    // Example: with a 5-second interval, a mark at 10:00:00 and a check at
                    // 10:00:03 give 3 < 5, so the session is overloading. At 10:00:05 or later it
                    // is not.
                    if (oTimeSpan.TotalSeconds < this.m_iSessionOverloadingIntervalValueInSeconds)
                    {
                        a_bIsSessionOverloading = true;
                    }
                    else
                    {
                        a_bIsSessionOverloading = false;
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return bRetCode;
        }

        public void CleanSessionDictionary()
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            DateTime timeSessionLast;
            DateTime timeSessionCurrent = DateTime.Now;
            TimeSpan timeSpanDiff = TimeSpan.MinValue;

            List<UInt32> listWorkSessions = new List<UInt32>();

            lock (this.m_oSessionLastAccessTime)
            {
                // Expired keys are gathered first and removed in a second loop, because changing a
                // Dictionary while enumerating its Keys throws.
                foreach (UInt32 iWorkSessionID in m_oSessionLastAccessTime.Keys)
                {
                    timeSessionLast = m_oSessionLastAccessTime[iWorkSessionID];
                    timeSpanDiff = timeSessionCurrent - timeSessionLast;

                    // The test is strictly greater than the interval, so an entry exactly one
                    // interval old survives pruning even though it no longer counts as
                    // overloading.
                    if (timeSpanDiff.TotalSeconds > this.m_iSessionOverloadingIntervalValueInSeconds)
                    {
                        listWorkSessions.Add(iWorkSessionID);
                    }
                }
                // Delete session ID not used for a while
                foreach (uint iWorkSessionID in listWorkSessions)
                {
                    this.m_oSessionLastAccessTime.Remove(iWorkSessionID);
                }
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
        }

        public bool SetSessionLastAccessTime(UInt32 a_dwSessionID)
        {
            Log4cplus.DEBUG_LogMessage(LoggerMessages.Enter);
            bool bRetCode = true;
            DateTime currentTime = DateTime.Now;
            UInt32 dwSessionID = a_dwSessionID;

            lock (this.m_oSessionLastAccessTime)
            {

                // Adds the session the first time and overwrites it afterwards, so each session
                // keeps only its latest mark. Always returns true.
                if (!this.m_oSessionLastAccessTime.ContainsKey(dwSessionID))
                {
                    this.m_oSessionLastAccessTime.Add(dwSessionID, currentTime);
                }
                else
                {
                    this.m_oSessionLastAccessTime[dwSessionID] = currentTime;
                }
            }

            Log4cplus.DEBUG_LogMessage(LoggerMessages.Leave);
            return bRetCode;
        }

    }
}
