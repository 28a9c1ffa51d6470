/*
 * Shared base for agent setting tasks, which are driven through InitSettings, VerifySettings and
 * ApplySettings. It gives subclasses two helpers: one reads a typed value out of a positional
 * argument array, and one tells whether a stored handler property differs from a new value. It
 * also holds the last error code and description, which subclasses fill on failure and
 * GetErrorDetails hands back. Each helper reports failure through its bool result and a log line
 * rather than by throwing.
 */
using System;
using UnmanagedInterface = FenbeRex.ZendaNex.UnmanagedInterface;
using AgentConfiguration = FenbeRex.ZendaNex.AgentConfiguration;
using Error = FenbeRex.ZendaNex.Error;

namespace FenbeRex.AgentObjectsManager.Handlers.DynamicConfiguration.AgentSettingTasks
{
    internal abstract class BaseSettingTask : IAgentSettingTask
    {
        /// <summary>
        /// Subclasses write these only when a step fails, so they keep describing the most recent
        /// failure even after later successful calls.
        /// </summary>
        protected FenbeRex.BelveRex.eSAEnumerationsError m_LastError;
        protected string m_szErrorDescription;

        public abstract bool InitSettings(object[] Args);

        public abstract bool VerifySettings();

        public abstract bool ApplySettings(AgentConfiguration.AgentConfig a_pAgentConfig, IHandler a_pCallingHandler);

        /// <summary>
        /// Reads the current value through ConfigurationHelper.GetPropertiesValue and compares it
        /// with the new value as an ordinal, case-sensitive string. The return value says whether
        /// the check ran; a_bHasPropertyChange says whether the values differ. Example: stored "1"
        /// and new "0" returns true with a change flagged, while stored null and new null counts as
        /// unchanged.
        /// </summary>
        protected bool IsPropertiesValueAsChange(AgentConfiguration.AgentConfig a_pAgentConfig,
            string a_szHandlerName,
            string a_szPropertyName,
            string a_szNewPropertyValue,
            ref bool a_bHasPropertyChange)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error oError = new Error.Error();
            bool bRetValue = true;
            string oldPropertyValue = null;

            try
            {
                // Cleared first, so a failed read or an exception leaves it false instead of
                // carrying over the caller's value.
                a_bHasPropertyChange = false;


                if (!AgentConfiguration.ConfigurationHelper.GetPropertiesValue(a_pAgentConfig,
                                                                     a_szHandlerName,
                                                                     a_szPropertyName,
                                                                     ref oldPropertyValue).Success)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to get properties values, Handler {0}, Property {1}",
                                 a_szHandlerName, a_szPropertyName));
                    bRetValue = false;
                    goto Cleaup;
                }

                if (oldPropertyValue != a_szNewPropertyValue)
                {
                    string szInfo = string.Format("Info: the property value is different  {0} != {1} need to apply settings ",
                                        oldPropertyValue, a_szNewPropertyValue);


                    a_bHasPropertyChange = true;
                    goto Cleaup;
                }
            }
            catch (Exception exp)
            {
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Error {0}, System Description {1}",
                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                bRetValue = false;
                goto Cleaup;
            }

        Cleaup:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return bRetValue;
        }

        /// <summary>
        /// Copies a_Args[a_Index] into a_Value when the element is of type T. A null element is
        /// accepted and yields default(T), such as false for bool or null for string. An element of
        /// another type returns false, and a null array or an index outside it throws inside the
        /// try and also returns false.
        /// </summary>
        protected bool ReadValueFromInputArg<T>(object[] a_Args, int a_Index, ref T a_Value)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetValue = true;
            string szMessage = string.Empty;
            string EventMessage = string.Empty;
            string szOldValue = string.Empty;

            try
            {
                a_Value = default(T);

                if (a_Args[a_Index] == null)
                {
                    a_Value = default(T);
                    goto Cleaup;
                }

                // Uses the is operator with no conversion, so a boxed bool matches T = bool but a
                // boxed int 1 does not.
                bRetValue = a_Args[a_Index] is T;

                if (bRetValue == false)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Error: The  proxy prot is not in current type: {0}",
                                        a_Args[a_Index].GetType()));
                    bRetValue = false;
                    goto Cleaup;
                }

                a_Value = (T)a_Args[a_Index];
            }
            catch (Exception exp)
            {
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Error {0}, System Description {1}",
                            System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));
                bRetValue = false;
                goto Cleaup;
            }

        Cleaup:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return bRetValue;
        }

        /// <summary>
        /// Copies out the stored code and description. The result is true unless the copy itself
        /// throws.
        /// </summary>
        public bool GetErrorDetails(ref FenbeRex.BelveRex.eSAEnumerationsError a_ELastError, ref string a_szErrorDnformation)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetValue = true;
            string szMessage = string.Empty;

            try
            {
                a_ELastError = m_LastError;
                a_szErrorDnformation = m_szErrorDescription;
            }
            catch (Exception exp)
            {
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Error {0}, System Description {1}",
                    System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message));

                bRetValue = false;
                goto Cleaup;
            }

        Cleaup:
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return bRetValue;
        }
    }
}
