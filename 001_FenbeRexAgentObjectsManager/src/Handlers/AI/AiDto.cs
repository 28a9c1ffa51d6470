/*
 * Carries the parameters of one AI request: a relative time span, an SR ID, an account ID, event
 * log type and level selections, a zip file path and a public completion delegate m_callback.
 * AiHandler casts its incoming pData to this type and queues it on AiManager.
 */
using System;

namespace FenbeRex.AgentObjectsManager.Handlers.AI
{
    public class AiDto
    {
        public FenbeRex.ZendaNex.PostFinalizeOperationDelegate m_callback;
        int relativeTimeSpan;
        int srID;
        string accountID;
        eEventLogType eventLogType;
        eEventLevel eventLevel;
        string zipFile;

        public int RelativeTimeSpan
        {
            get { return relativeTimeSpan; }
            set { relativeTimeSpan = value; }
        }

        public int SrID
        {
            get { return srID; }
            set { srID = value; }
        }

        public string AccountID
        {
            get { return accountID; }
            set { accountID = value; }
        }

        public eEventLogType EventLogType
        {
            get { return eventLogType; }
            set { eventLogType = value; }
        }

        public eEventLevel EventLevel
        {
            get { return eventLevel; }
            set { eventLevel = value; }
        }

        public string ZipFile
        {
            get { return zipFile; }
            set { zipFile = value; }
        }

        [FlagsAttribute]
        public enum eEventLogType
        {
            Application = 0x1,
            Security = 0x2,
            System = 0x4
        }

        [FlagsAttribute]
        public enum eEventLevel
        {
            Critcal = 0x1,
            Error = 0x2,
            Warning = 0x4,
            Information = 0x8,
            Verbose = 0x10
        }
    }
}
