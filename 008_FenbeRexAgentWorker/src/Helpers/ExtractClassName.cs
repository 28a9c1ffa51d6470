/*
 * Writes into a ref string the name of the type that reflects the method calling GetClassName,
 * found one frame up the call stack, and returns false if reading the stack throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentWorker.Helpers
{
    /// <summary>
    /// 
    /// </summary>
    public class ExtractClassName
    {
        /// <summary>
        /// Gets the name of the class.
        /// </summary>
        /// <param name="a_szClassName">Name of the a_sz class.</param>
        /// <returns></returns>
        public static bool GetClassName(ref string a_szClassName)
        {
            bool l_bRes = true;

            try
            {
                Log4cplus.DEBUG_LogMessage("Enter");

                // The string is cleared first, so a failure leaves it empty rather than holding
                // the caller's old value.
                a_szClassName = string.Empty;

                StackTrace stackTrace = new StackTrace();           // get call stack
                StackFrame[] stackFrames = stackTrace.GetFrames();  // get method calls (frames)

                string l_szMethodName = stackFrames[1].GetMethod().Name;
                // Frame 0 is GetClassName itself, so frame 1 is its direct caller; ReflectedType
                // gives the type that the method was obtained through.
                string l_szclassName = stackFrames[1].GetMethod().ReflectedType.Name;


                a_szClassName = l_szclassName;
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1})", Marshal.GetLastWin32Error(), ex.Message));

                l_bRes = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_bRes;

        }


    }
}
