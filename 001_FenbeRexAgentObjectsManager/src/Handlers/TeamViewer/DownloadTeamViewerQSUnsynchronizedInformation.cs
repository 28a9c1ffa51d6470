using System;
using System.IO;
using System.Threading;
using FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer;
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.AgentObjectsManager.Handlers.TeamViewer
{
    /// <summary>
    /// Holds the state of one QS download shared between threads: input data, completion signal,
    /// downloaded file path and error. The downloaded file is deleted when the object is finalised.
    /// </summary>
    class DownloadTeamViewerQSUnsynchronizedInformation
    {
        protected TeamViewerStartAttendedSessionDTO m_TeamViewerStartAttendedSessionDTO;
        protected AutoResetEvent m_CompletedEvent;
        protected string m_TeamViewerQSPath;
        protected Error m_DownloadTeamViewerQSError;

        /// <summary>
        /// Runs on the finalizer thread at an unpredictable time. The file is deleted only if a
        /// path has been set and the file still exists. A failed delete, for example because the
        /// file is locked, is ignored and the file is left in place.
        /// </summary>
        ~DownloadTeamViewerQSUnsynchronizedInformation()
        {
            if (!String.IsNullOrEmpty(m_TeamViewerQSPath) && File.Exists(m_TeamViewerQSPath))
            {
                try
                {
                    File.Delete(m_TeamViewerQSPath);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public DownloadTeamViewerQSUnsynchronizedInformation(TeamViewerStartAttendedSessionDTO a_TeamViewerStartAttendedSessionDTO)
        {
            // Starts unsignalled, so waiters block until the download side sets it. As an
            // AutoResetEvent, one Set releases only one waiter.
            m_CompletedEvent = new AutoResetEvent(false);
            m_TeamViewerStartAttendedSessionDTO = a_TeamViewerStartAttendedSessionDTO;
            m_TeamViewerQSPath = null;
        }

        #region properties
        public TeamViewerStartAttendedSessionDTO TeamViewerAttendedSessionData
        {
            get { return m_TeamViewerStartAttendedSessionDTO; }
        }

        public AutoResetEvent CompletedEvent
        {
            get { return m_CompletedEvent; }
        }

        public String TeamViewerQSPath
        {
            get { return m_TeamViewerQSPath; }
            set { m_TeamViewerQSPath = value; }
        }

        public Error DownloadTeamViewerQSUnsynchronizedError
        {
            get { return m_DownloadTeamViewerQSError; }
            set { m_DownloadTeamViewerQSError = value; }
        }
        #endregion properties
    }
}
