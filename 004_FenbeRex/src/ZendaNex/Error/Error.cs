using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel; 

namespace FenbeRex.ZendaNex.Error
{
    using FenbeRex.BelveRex;

    /// <summary>
    /// Error.
    /// </summary>
    [Serializable]
    public class Error
    {
        /// <summary>
        /// Operating system error code.
        /// </summary>
        private int m_SystemErrorCode;

        /// <summary>
        /// FenbeRex error description.
        /// </summary>
        private string m_FenbeRexErrorDescription = string.Empty;

        /// <summary>
        /// FenbeRex error enumeration.
        /// </summary>
        private eSAEnumerationsError m_FenbeRexError;

        /// <summary>
        /// Exception data.
        /// </summary>
        private Exception m_ExceptionData;

        /// <summary>
        /// Errror state.
        /// </summary>
        private bool m_bHasError;

        /// <summary>
        /// Stack trace captured when the error was set.
        /// </summary>
        private string[] m_StackTrace;

        /// <summary>
        /// Represents the successful status for returned value from native function
        /// </summary>
        public const int NO_ERROR = 0;

        /// <summary>
        /// Generic codes set as the system error code.
        /// </summary>
        public enum ErrorCodes
        {
            SA_ERROR_FAILURE = 1,
        }

        /// <summary>
        /// Gets the Operating system error code.
        /// </summary>
        public int SystemErrorCode
        {
            // Zero (NO_ERROR) means no operating system code was recorded.
            get { return m_SystemErrorCode; }
        }

        /// <summary>
        /// FenbeRex Error Description
        /// </summary>
        public string FenbeRexErrorDescription
        {
            get 
            {
                string szRet = string.Empty;

                if (!String.IsNullOrEmpty(m_FenbeRexErrorDescription))
                {
                    szRet = m_FenbeRexErrorDescription;
                }

                // The exception message is appended to the description. For example, "Load failed"
                // plus "File not found" gives "Load failed File not found", and Trim removes the
                // leading space when there is no description.
                if (null != m_ExceptionData)
                {
                    szRet = szRet + " " + m_ExceptionData.Message;
                }

                return szRet.Trim();
            }
        }

        /// <summary>
        /// Gets the FenbeRex error enumeration.
        /// </summary>
        public eSAEnumerationsError FenbeRexError
        {
            get
            {
                /// <summary>
                /// If the object contains an error but no FenbeRex error enumaration is defined.
                /// define the error as internal error.
                /// </summary>
                if (m_bHasError && m_FenbeRexError == eSAEnumerationsError.SAHW_NO_ERR)
                {
                    // This getter has a side effect: the first read of a failed object without an
                    // enum value stores SAHW_ERR_INTERNAL permanently until Reset.
                    m_FenbeRexError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                }
                return m_FenbeRexError;
            }
        }

        /// <summary>
        /// Set the object error.
        /// </summary>
        /// <param name="a_SystemError">
        /// [In] Operating system error code.
        /// </param>
        /// <param name="a_FenbeRexErrorDescription">
        /// [In] FenbeRex error description.
        /// </param>
        public void SetError(int a_SystemError, string a_FenbeRexErrorDescription)
        {
            // The first error wins; later SetError calls are ignored until Reset. This keeps the
            // root cause when several layers report the same failure.
            if (m_bHasError)
            {
                return;
            }
            else
            {
                m_bHasError = true;
            }
            m_SystemErrorCode = a_SystemError;
            m_FenbeRexErrorDescription = a_FenbeRexErrorDescription;

            /// <summary>
            /// Build stack trace.
            /// </summary>
            this.BuildStackTrace();
        }

        /// <summary>
        /// Set the object error.
        /// </summary>
        /// <param name="a_SystemError">
        /// [In] Operating system error code.
        /// </param>
        /// <param name="a_FenbeRexErrorDescription">
        /// [In] FenbeRex error description.
        /// </param>
        /// <param name="a_ExceptionData">
        /// [In] Exception data.
        /// </param>
        public void SetError(int a_SystemError, string a_FenbeRexErrorDescription, Exception a_ExceptionData)
        {
            if (m_bHasError)
            {
                return;
            }
            else
            {
                m_bHasError = true;
            }
            m_SystemErrorCode = a_SystemError;
            m_FenbeRexErrorDescription = a_FenbeRexErrorDescription;
            m_ExceptionData = a_ExceptionData;
       
            /// <summary>
            /// Build stack trace.
            /// </summary>
            this.BuildStackTrace();
        }

        /// <summary>
        /// Set the object error.
        /// </summary>
        /// <param name="a_FenbeRexError">
        /// [In] FenbeRex error code.
        /// </param>
        /// <param name="a_FenbeRexErrorDescription">
        /// [In] FenbeRex error description.
        /// </param>
        public void SetError(eSAEnumerationsError a_FenbeRexError, string a_FenbeRexErrorDescription)
        {
            if (m_bHasError)
            {
                return;
            }
            else
            {
                m_bHasError = true;
            }
            m_FenbeRexError = a_FenbeRexError;
            m_FenbeRexErrorDescription = a_FenbeRexErrorDescription;

            /// <summary>
            /// Build stack trace.
            /// </summary>
            this.BuildStackTrace();
        }

        /// <summary>
        /// Set the object error.
        /// </summary>
        /// <param name="a_FenbeRexError">
        /// [In] FenbeRex error code.
        /// </param>
        /// <param name="a_FenbeRexErrorDescription">
        /// [In] FenbeRex error description.
        /// </param>
        /// <param name="a_ExceptionData">
        /// [In] Exception data.
        /// </param>
        public void SetError(eSAEnumerationsError a_FenbeRexError, string a_FenbeRexErrorDescription, Exception a_ExceptionData)
        {
            if (m_bHasError)
            {
                return;
            }
            else
            {
                m_bHasError = true;
            }
            m_FenbeRexError = a_FenbeRexError;
            m_FenbeRexErrorDescription = a_FenbeRexErrorDescription;
            m_ExceptionData = a_ExceptionData;

            /// <summary>
            /// Build stack trace.
            /// </summary>
            this.BuildStackTrace();
        }

        /// <summary>
        /// Set the object error.
        /// </summary>
        /// <param name="a_ExceptionData">
        /// [In] Exception data.
        /// </param>
        public void SetError(Exception a_ExceptionData)
        {
            if (m_bHasError)
            {
                return;
            }
            else
            {
                m_bHasError = true;
            }
            m_ExceptionData = a_ExceptionData;

            /// <summary>
            /// Build stack trace.
            /// </summary>
            this.BuildStackTrace();
        }

        /// <summary>
        /// Reset object state to no error.
        /// </summary>
        public void Reset()
        {
            /// <summary>
            /// Reset object state.
            /// </summary>
            m_bHasError = false;
            // All fields return to the defaults of a new object, so a reset instance can record a
            // fresh first error.
            m_SystemErrorCode = NO_ERROR;
            m_FenbeRexErrorDescription = string.Empty;
            m_ExceptionData = null;
            m_StackTrace = null;
            m_FenbeRexError = eSAEnumerationsError.SAHW_NO_ERR; 
        }

        /// <summary>
        /// Return the object indicating the function's success or failure.
        /// </summary>
        /// <returns>
        /// True indicate success, False for failure.
        /// </returns>
        public bool Success
        {
            get { return !m_bHasError; }
        }

        /// <summary>
        /// Build error report.
        /// </summary>
        /// <returns>
        /// Error report.
        /// </returns>
        public string BuildErrorReport()
        {
            StringBuilder errorReport = new StringBuilder();
            Win32Exception systemExceptionData = null;

            if (!m_bHasError)
            {
                errorReport.Append("The operation completed successfully");
            }
            else
            {
                errorReport.AppendLine(string.Format("Error Description"));
                
                /// <summary>
                /// Add description message.
                /// </summary>
                if (!string.IsNullOrEmpty(m_FenbeRexErrorDescription))
                {
                    // A custom description takes precedence. The exception type line appears only
                    // when no description was given, while the exception message is still added
                    // further down.
                    errorReport.AppendLine(string.Format("\t{0}", m_FenbeRexErrorDescription));
                }
                else if (null != m_ExceptionData)
                {
                    if (m_ExceptionData is NullReferenceException)
                    {
                        errorReport.AppendLine("\tEnternal error occurred");
                    }
                    else
                    {
                        errorReport.AppendLine(string.Format("\tUnexpected exception occurred, Type: {0}", m_ExceptionData.GetType().FullName));
                    }
                }

                /// <summary>
                /// Add system error to the report.
                /// </summary>
                if (m_SystemErrorCode != Error.NO_ERROR)
                {
                    // Win32Exception only turns the code into the system message text; it is never
                    // thrown.
                    systemExceptionData = new Win32Exception(m_SystemErrorCode);
                    errorReport.AppendLine(
                        string.Format(
                        "\tOperating system error code: {0}, Description {1}", 
                        m_SystemErrorCode,
                        systemExceptionData.Message));
                }

                /// <summary>
                /// Add FenbeRex error status.
                /// </summary>
                if (m_FenbeRexError != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    errorReport.AppendLine(string.Format("\tFenbeRex Error: {0}", Enum.GetName(typeof(eSAEnumerationsError), m_FenbeRexError)));
                }

                if (null != m_ExceptionData)
                {
                    errorReport.AppendLine(string.Format("\tException description: {0}", m_ExceptionData.Message));

                    if (m_ExceptionData.InnerException != null)
                    {
                        errorReport.AppendLine(string.Format("\tInner Exception description: {0}", m_ExceptionData.InnerException.Message));
                    }

                    // StackTrace is null for an exception that was never thrown; AppendLine then
                    // writes an empty line.
                    errorReport.AppendLine(m_ExceptionData.StackTrace);
                }

                /// <summary>
                /// Build stack trace.
                /// </summary>
                if (m_StackTrace != null)
                {
                    errorReport.AppendLine(string.Format("\tStack Trace"));
                    string stackElement;
                    foreach (string tempStackElement in m_StackTrace)
                    {
                        stackElement = tempStackElement;
                        // Slots 0 to 3 are never filled by BuildStackTrace, so they stay null and
                        // are skipped here.
                        if (!string.IsNullOrEmpty(stackElement))
                        {
                            errorReport.AppendLine(string.Format("\t\t{0}", stackElement));
                        }
                    }
                }
            }

            return errorReport.ToString();
        }

        /// <summary>
        /// Build the stack trace and init class field 'StackTrace'.
        /// </summary>
        protected void BuildStackTrace()
        {
            try
            {
                /// <summary>
                /// Get stack frame.
                /// </summary>
                System.Diagnostics.StackFrame[] stackFrames = new System.Diagnostics.StackTrace().GetFrames();

                /// <summary>
                /// Create a new stack trace array with the stack frame size.
                /// </summary>
                m_StackTrace = new string[stackFrames.Length];

                /// <summary>
                /// Build stack trace.
                /// </summary>
                /// <remarks>
                /// Only cover frames from 4 to the end.
                /// </remarks>
                for (int index = m_StackTrace.Length - 1; index > 3; index--)
                {
                    /// <summary>
                    /// Get method name. 
                    /// </summary>
                    string method = stackFrames[index].GetMethod().Name;
                    /// <summary>
                    /// Get class name.
                    /// </summary>
                    string classObjet = stackFrames[index].GetMethod().ReflectedType.Name;
                    /// <summary>
                    /// Trace format is Class::Method.
                    /// </summary>
                    m_StackTrace[index] = string.Format("{0}::{1}", classObjet, method);
                }
            }
            catch (Exception)
            {
                // If reflection on a frame fails, for example when ReflectedType is null, the
                // whole trace is dropped instead of being left partly filled.
                m_StackTrace = null;
            }
        }
    }
}
