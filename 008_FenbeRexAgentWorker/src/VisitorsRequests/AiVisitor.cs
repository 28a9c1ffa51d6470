/*
 * Turns the JSON payload into an AiDto and then hands this element to the visitor, which can read
 * the result through the AiDto property. Deserialization errors and visitor exceptions are logged
 * and reported as false.
 */
using Newtonsoft.Json;
using FenbeRex.AgentObjectsManager.Handlers.AI;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentWorker.Common;
using System;

namespace FenbeRex.AgentWorker.VisitorsRequests
{
    public class AiVisitor : Visitors.AgentElementFunctinality, Visitors.AgentElement
	{
		protected AiDto m_CommandObject;

		/// <summary>
		/// ctor
		/// </summary>
		public AiVisitor()
        {
            DeviceName = "AI";
        }

		public bool accept(Visitors.AgentVisitor visitor)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

			bool bRes = true;
            try
            {
				// Deserialization happens before Visit so the visitor sees the parsed object. A
				// null payload makes Newtonsoft throw, and the catch below turns that into false.
				m_CommandObject = JsonConvert.DeserializeObject<AiDto>(m_pAgentData);
				bRes = visitor.Visit(this);
				if (!bRes)
				{
					Log4cplus.ERROR_LogMessage("Error: Failed to activate Visit");
					// This early return skips the closing "Leave" log. The exception path further
					// down still reaches it.
					return bRes;
				}
          
			}
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}",
                    System.Runtime.InteropServices.Marshal.GetLastWin32Error(), ex.Message));
                bRes = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return (bRes);
        }

        public AiDto AiDto
        {
            get { return this.m_CommandObject; }
            set { this.m_CommandObject = value; }
        }
    }
}
