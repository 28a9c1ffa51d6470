/*
 * Tracks one patch management install or uninstall command and lets any number of waiters block
 * until it finishes. A waiter calls GenerateWaitEvent to get an unsignaled AutoResetEvent, which
 * is also kept in the shared list. The side running the command stores its result in CommandStatus
 * and calls SetCompletedEventToList, which signals every event in the list.
 * IgnoreProxyPatchManagementEnableState is stored alongside and is not read by this class itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementInstallation
{
    internal class PatchManagementInstallationInfo
    {
        public enum eCommandType
        {
            eInstallPatchManagement = 0,
            eUnInstallPatchManagement = 1,
        }

        protected eCommandType m_eCommandType;
        /// <summary>
        /// One event per GenerateWaitEvent call. Entries are never removed, so calling
        /// SetCompletedEventToList again signals every earlier event once more.
        /// </summary>
        protected List<AutoResetEvent> m_CommandCompletedEventList;
        protected Error m_bIsCommandErrorStatus;
        protected bool m_bIgnoreProxyPatchManagementEnableState;

        public PatchManagementInstallationInfo(eCommandType a_eCommandType)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                m_eCommandType = a_eCommandType;
                m_CommandCompletedEventList = null;
                m_CommandCompletedEventList = new List<AutoResetEvent>();
            }
            catch (Exception e)
            {
                // A failure here is only logged, and the object is still constructed.
                Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), e.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        public eCommandType CommandType
        {
            get
            {
                return m_eCommandType;
            }
            set
            {
                m_eCommandType = value;
            }
        }

        public Error GenerateWaitEvent(ref AutoResetEvent a_pAutoResetEvent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oLastError = new Error();
            try
            {
                // Created unsignaled, so a wait on it blocks until SetCompletedEventToList runs.
                // An event created after that call stays unsignaled until the next call.
                a_pAutoResetEvent = new AutoResetEvent(false);
                m_CommandCompletedEventList.Add(a_pAutoResetEvent);
            }
            catch (Exception e)
            {
                oLastError.SetError(e);
                Log4cplus.ERROR_LogMessage(oLastError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oLastError;
        }

        public Error SetCompletedEventToList()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error oLastError = new Error();
            try
            {
                foreach (AutoResetEvent pAutoResetEvent in m_CommandCompletedEventList)
                {
                    pAutoResetEvent.Set();
                }
            }
            catch (Exception e)
            {
                oLastError.SetError(e);
                Log4cplus.ERROR_LogMessage(oLastError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oLastError;
        }

        public Error CommandStatus
        {
            get
            {
                // With no status assigned, every read returns a new default Error, so changes made
                // to that returned object are not kept.
                return (m_bIsCommandErrorStatus == null) ? new Error() : m_bIsCommandErrorStatus;
            }
            set
            {
                m_bIsCommandErrorStatus = value;
            }
        }

        public bool IgnoreProxyPatchManagementEnableState
        {
            get
            {
                return m_bIgnoreProxyPatchManagementEnableState;
            }
            set
            {
                m_bIgnoreProxyPatchManagementEnableState = value;
            }
        }

    }
}
