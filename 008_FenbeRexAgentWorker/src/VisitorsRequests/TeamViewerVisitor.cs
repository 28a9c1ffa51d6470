/*
 * Deserializes the payload into a session DTO and passes this element to the visitor, which reads
 * it through TeamViewerTask. The device name is the same as the attended variant; the two differ
 * only by DTO type.
 */
using Newtonsoft.Json;
using FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentWorker.Network;
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.AgentWorker.VisitorsRequests
{
	public class TeamViewerVisitor : Visitors.AgentElementFunctinality, Visitors.AgentElement
	{
		protected TeamViewerSessionDTO m_CommandObject;

		/// <summary>
		/// ctor
		/// </summary>
		public TeamViewerVisitor()
		{
			DeviceName = "TeamViewer";
		}

		public bool accept(Visitors.AgentVisitor visitor)
		{
			bool bRes = true;
			Log4cplus.DEBUG_LogMessage("Enter");
			try
			{
				// This field is the only source for TeamViewerTask, so parsing must finish before
				// Visit.
				m_CommandObject = JsonConvert.DeserializeObject<TeamViewerSessionDTO>(m_pAgentData);
				bRes = visitor.Visit(this);
				if (!bRes)
				{
					Log4cplus.ERROR_LogMessage($"Failed to activate Visit {GetType().Name}");
				}
			}
			catch (System.Exception excep)
			{
				Error err = new Error();
				err.SetError(excep);
				Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
				bRes = false;
			}
			Log4cplus.DEBUG_LogMessage("Leave");
			return (bRes);
		}

		public TeamViewerSessionDTO TeamViewerTask
		{
			get { return this.m_CommandObject; }
		}
	}
}
