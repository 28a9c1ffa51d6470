/*
 * Element named "DisableAgent" that parses nothing: accept hands it straight to the visitor and
 * returns the visitor's result, or false if an exception is thrown.
 */
using System;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentWorker.Visitors
{
        public class DisableEnableAsset : AgentElementFunctinality, AgentElement
        {
                public DisableEnableAsset()
                {
                        // The name is set through the base DeviceName property.
                        base.DeviceName = "DisableAgent";
                }

                public bool accept(AgentVisitor visitor)
                {
                        bool bRes = true;

                        try
                        {
                                Log4cplus.DEBUG_LogMessage("Enter");
                                bRes = visitor.Visit(this);
                                if (!bRes)
                                {
                                        Log4cplus.ERROR_LogMessage("Error: Failed to activate Visit");
                                }
                                // The Leave message is inside the try, so it is logged only when
                                // no exception occurred.
                                Log4cplus.DEBUG_LogMessage("Leave");
                        }
                        catch (Exception exp)
                        {
                                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                                bRes = false;
                        }
                        return bRes;
                }
        }
}
