/*
 * Holds one video-ticket request for a session: its session ID, the raw request bytes and the
 * PostFinalizeOperationDelegate to run on the response. Each property reads and writes its backing
 * field directly, with no checks on values.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex;


namespace FenbeRex.AgentObjectsManager.Handlers.F11.VideoRecording
{
    public class RequestIsVideoTicketEnabled
    {
        protected UInt32 m_SeesionID;
        protected PostFinalizeOperationDelegate m_ResponseCallback;
        protected byte[] m_RequestData;

        public UInt32 SeesionID
        {
            get { return m_SeesionID; }
            set { m_SeesionID = value; }
        }

        public PostFinalizeOperationDelegate ResponseCallback
        {
            get { return m_ResponseCallback; }
            set { m_ResponseCallback = value; }
        }

        public byte[] RequestData
        {
            get { return m_RequestData; }
            set { m_RequestData = value; }
        }

    }
}
