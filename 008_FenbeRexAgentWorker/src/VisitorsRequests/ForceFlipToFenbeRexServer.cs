/*
 * Strips an optional leading force-flip marker from the payload and then dispatches this element
 * to the visitor. ParseServerParameters reports false only when it throws, and in that case Visit
 * is skipped.
 */
using FenbeRex.AgentWorker.Network;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;

namespace FenbeRex.AgentWorker.VisitorsRequests
{
    public class ForceFlipToFenbeRexServer : Visitors.AgentElementFunctinality, Visitors.AgentElement
    {
        /// <summary>
        /// Interpolating an enum yields its member name, so this is a comma followed by the
        /// forceFlip member name, for example ",forceFlip", which is 10 characters long.
        /// </summary>
        private string m_ForceFlipToServerDelimiter = $",{Common.eServerRequests.forceFlip}";

        public ForceFlipToFenbeRexServer()
        {
            DeviceName = "ServerRedirecting";
        }


        public bool accept(Visitors.AgentVisitor visitor)
        {
            bool bRes = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                
                // Parsing comes first so that the visitor sees AgentData with the marker already
                // removed.
                bRes = ParseServerParameters();
                if (!bRes)
                {
                    Log4cplus.INFO_LogMessage(String.Format("Error: ParseServerParameters"));
                }
                else
                {
                    bRes = visitor.Visit(this);
                    if (!bRes)
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to activate Visit");
                    }
                }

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
        /// <summary>
        /// Returns true for null or empty data, for data without a leading marker and for a marker
        /// with nothing after it. In all three cases AgentData is left unchanged.
        /// </summary>
        protected bool ParseServerParameters()
        {
            bool bRes = true;
            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                string data = m_pAgentData;
                
                // With no payload there is nothing to strip, and the visit still proceeds.
                if (String.IsNullOrEmpty(data))
                {
                    Log4cplus.INFO_LogMessage(String.Format("Info: Inventory was accepted with out parameters"));
                }
                else
                {
                    HttpServerMessagePaser serverXMLParams = new HttpServerMessagePaser();

                    int delmterLength = m_ForceFlipToServerDelimiter.Length;
                    // The search is limited to the first delimiter-length characters, so only a
                    // marker at the very start matches; shorter data is searched whole.
                    int requireIdicate = data.IndexOf(m_ForceFlipToServerDelimiter, 0, Math.Min(delmterLength, data.Length));

                    // When the data does not start with the marker, it is passed to the visitor as
                    // is.
                    if (-1 == requireIdicate)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: Registry field were not specified", m_ForceFlipToServerDelimiter));
                        bRes = true;
                    }
                    else
                    {
                        //
                        // Extract the XML section 
                        //
                        data = data.Substring(delmterLength, data.Length - delmterLength);
                        // Data that is exactly the marker leaves an empty remainder, and AgentData
                        // keeps the marker.
                        if (data.Length < 1)
                        {
                            Log4cplus.INFO_LogMessage(String.Format("Error: No XML redirect was found"));
                            bRes = true;
                        }
                        else
                        {
                            // For example, ",forceFlip<x/>" has the 10-character marker skipped,
                            // so AgentData becomes "<x/>".
                            AgentData = data;
                        }
                    }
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

    }
}
