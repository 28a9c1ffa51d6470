/*
 * Deserializes the payload into an embedded-services list and then lets the visitor act on it
 * through EmbeddedServicesTask. Exceptions are logged with a built error report and return false.
 */
using Newtonsoft.Json;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO;

namespace FenbeRex.AgentWorker.VisitorsRequests
{
	public class EmbeddedServicesVisitor : Visitors.AgentElementFunctinality, Visitors.AgentElement
	{
		protected EmbeddedServicesList m_CommandObject;

		/// <summary>
		/// ctor
		/// </summary>
		public EmbeddedServicesVisitor()
		{
			DeviceName = "EmbeddedServices";
		}

		public bool accept(Visitors.AgentVisitor visitor)
		{
			bool bRes = true;
            Log4cplus.DEBUG_LogMessage("Enter");
			try
			{
				// A payload that does not match the list's shape throws here, and the visitor is
				// never called.
				m_CommandObject = JsonConvert.DeserializeObject<EmbeddedServicesList>(m_pAgentData);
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

		/// <summary>
		/// This is read-only and stays null if accept failed before or during deserialization.
		/// </summary>
		public EmbeddedServicesList EmbeddedServicesTask
		{
			get { return this.m_CommandObject; }
		}
	}
}
