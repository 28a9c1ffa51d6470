/*
 * Passes this element straight to the visitor without parsing the payload, so the visitor has to
 * interpret AgentData itself. The visitor's result, or false on an exception, is returned.
 */
using Newtonsoft.Json;
using FenbeRex.AgentObjectsManager.Configuration.XSD.TeamViewer;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;

namespace FenbeRex.AgentWorker.VisitorsRequests
{
	public class DynamicConfigurationVisitor : Visitors.AgentElementFunctinality, Visitors.AgentElement
	{
		public DynamicConfigurationVisitor()
		{
			DeviceName = "DynamicConfiguration";
		}
		public bool accept(Visitors.AgentVisitor visitor)
		{
			bool bRes = true;
			try
			{
                Log4cplus.DEBUG_LogMessage("Enter");
				// Overload resolution uses this class's static type, so the visitor's
				// dynamic-configuration handler runs.
				bRes = visitor.Visit(this);
                if (!bRes)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to activate Visit");
                }
                // This log sits inside the try block, so it is skipped when Visit throws.
                Log4cplus.DEBUG_LogMessage("Leave");
            }
			catch (Exception ex)
			{
				Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}",
					System.Runtime.InteropServices.Marshal.GetLastWin32Error(), ex.Message));
				bRes = false;
			}

			return bRes;
		}

	}
}
