/*
 * Public-field record of one handler's status-sending settings: on/off, period, start time, name
 * and status code.
 */
namespace FenbeRex.AgentObjectsManager.ObjectManagerHelper
{
	using System;

	public class SendStatusStucture
	{
		public bool m_bTurnOn;

		public int m_PeriodicMs;

		public int m_StartTimeMs;

		public String m_HandlerName;

		public FenbeRex.BelveRex.eServerStatusCode eStatusCode;
	}
}
