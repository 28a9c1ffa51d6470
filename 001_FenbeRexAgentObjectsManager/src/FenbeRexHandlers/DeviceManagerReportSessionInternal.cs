/*
 * Plain data holder with a session ID, domain name and user name as public fields that callers can
 * change.
 */
using System;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers
{
    public class DeviceManagerReportSessionInternal
    {
        /// <summary>
        /// Starts at a constant from eReportSessionValues rather than zero until a caller assigns
        /// it.
        /// </summary>
        public int m_SessionID = eReportSessionValues.FENBEREX_NOT_POSSIBLE_SESSION_ID;
        public string m_DomainName = String.Empty;
        public string m_UserName = String.Empty;
    }
}
