/*
 * Deserializes the payload into an attended-session DTO and then passes this element to the
 * visitor, which reads the DTO through TeamViewerTask. Any exception is logged through an error
 * report and returns false.
 */
using Newtonsoft.Json;
using FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentWorker.VisitorsRequests
{
	public class AttendedTeamViewerVisitor : Visitors.AgentElementFunctinality, Visitors.AgentElement
	{
		protected TeamViewerStartAttendedSessionDTO m_CommandObject;

		/// <summary>
		/// ctor
		/// </summary>
		public AttendedTeamViewerVisitor()
		{
			DeviceName = "TeamViewer";
		}

		public bool accept(Visitors.AgentVisitor visitor)
		{
			bool bRes = true;
            Log4cplus.DEBUG_LogMessage("Enter");
			try
			{
				// This must run before Visit, because TeamViewerTask is backed only by this field
				// and has no setter.
				m_CommandObject = JsonConvert.DeserializeObject<TeamViewerStartAttendedSessionDTO>(m_pAgentData);
				bRes = visitor.Visit(this);
				if (!bRes)
				{
					Log4cplus.ERROR_LogMessage($"Failed to activate Visit {GetType().Name}");
				}
			}
			catch (System.Exception excep)
			{
				// The error object wraps the exception so the log gets its built report instead of
				// a bare message.
				Error err = new Error();
				err.SetError(excep);
				Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
				bRes = false;
			}
            Log4cplus.DEBUG_LogMessage("Leave");
			return (bRes);
		}

		public TeamViewerStartAttendedSessionDTO TeamViewerTask
		{
			get { return this.m_CommandObject; }
		}
	}
}
