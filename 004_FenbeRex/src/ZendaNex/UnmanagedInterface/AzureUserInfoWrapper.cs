/*
 * Loads FenbeRexUnmangedUtilities.dll from the executing assembly's directory and binds two of its
 * exports to delegates. One fills a native buffer with user information as XML, and the other
 * frees that buffer. GetLoginAzureUserInfoAsXml copies the buffer into a managed string and hands
 * it back for freeing. Init must succeed before the getter is called. Dispose unloads the library,
 * after which the delegates must not be called.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using System.IO;
using System.Reflection;
using FenbeRex.ZendaNex.Error;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    using ErrorPacket = FenbeRex.ZendaNex.Error.Error;
    
    public class AzureUserInfoWrapper : IDisposable
    {
        protected GetAzureUserInfoDelegate m_AzureUserInfoProc;
        protected FreeAzureUserInfoDelegate m_FreeAzureUserInfoProc;

        /// <summary>
        /// Module handle from LoadLibrary. A non-zero value means Init has loaded the library and
        /// Dispose still has it to free.
        /// </summary>
        protected IntPtr m_pUnmangedUtilitiesInstance = IntPtr.Zero;

        public ErrorPacket Init()
        {
            ErrorPacket l_pErrorPacket = new ErrorPacket();
            String l_szFullQualifiedLibraryPath = null;
            IntPtr l_pFunctionModule = IntPtr.Zero;

            try
            {
                // Once the handle is set, later Init calls only log, even if binding the exports
                // failed on the earlier call.
                if (m_pUnmangedUtilitiesInstance != IntPtr.Zero)
                {
                    Log4cplus.DEBUG_LogMessage("The object already initialize");
                }
                else
                {
                    l_szFullQualifiedLibraryPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FenbeRexUnmangedUtilities.dll");
                    m_pUnmangedUtilitiesInstance = ExternCalls.LoadLibrary(l_szFullQualifiedLibraryPath);
                    if (m_pUnmangedUtilitiesInstance == IntPtr.Zero)
                    {
                        l_pErrorPacket.SetError((int)ExternCalls.GetLastError(), string.Format("Failed to load {0} library", "FenbeRexUnmangedUtilities.dll"));
                        Log4cplus.ERROR_LogMessage(l_pErrorPacket.BuildErrorReport());
                    }
                    else
                    {
                        l_pFunctionModule = ExternCalls.GetProcAddress(m_pUnmangedUtilitiesInstance, "GetAzureUserInfo");
                        // A missing export gives a zero address, which
                        // GetDelegateForFunctionPointer rejects by throwing; the catch reports it
                        // in the packet.
                        m_AzureUserInfoProc = (GetAzureUserInfoDelegate)Marshal.GetDelegateForFunctionPointer(l_pFunctionModule, typeof(GetAzureUserInfoDelegate));

                        l_pFunctionModule = ExternCalls.GetProcAddress(m_pUnmangedUtilitiesInstance, "FreeAzureUserInfo");
                        m_FreeAzureUserInfoProc = (FreeAzureUserInfoDelegate)Marshal.GetDelegateForFunctionPointer(l_pFunctionModule, typeof(FreeAzureUserInfoDelegate));
                    }
                }
            }
            catch (System.Exception l_Exception)
            {
                l_pErrorPacket.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_pErrorPacket.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_pErrorPacket;
        }

        /// <summary>
        /// Returns null when the native call gives no buffer or a zero length. The text is copied
        /// up to the first null character, so the length serves only as a non-empty check. The
        /// buffer is then handed back to the native free function.
        /// </summary>
        public String GetLoginAzureUserInfoAsXml()
        {
            IntPtr l_pAzureUserInfoAsXml = IntPtr.Zero;
            UInt32 l_AzureUserInfoAsXmlLength = 0;
            String l_szAzureUserInfoAsXml = null;

            this.m_AzureUserInfoProc(ref l_pAzureUserInfoAsXml, ref l_AzureUserInfoAsXmlLength);
            if ( (l_pAzureUserInfoAsXml != IntPtr.Zero) && (l_AzureUserInfoAsXmlLength > 0) )
            {               
                l_szAzureUserInfoAsXml = Marshal.PtrToStringUni(l_pAzureUserInfoAsXml);
                this.m_FreeAzureUserInfoProc(l_pAzureUserInfoAsXml);
            }

            return l_szAzureUserInfoAsXml;
        }

        
        /// <summary>
        /// Frees the library only once: a second Dispose finds IntPtr.Zero and does nothing.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_pUnmangedUtilitiesInstance != IntPtr.Zero)
                {
                    ExternCalls.FreeLibrary(m_pUnmangedUtilitiesInstance);
                    m_pUnmangedUtilitiesInstance = IntPtr.Zero;
                }
            }
            catch (System.Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}",
                    (uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error(), l_Exception.Message));
            }
        }

        /// <summary>
        /// Native signatures: the getter writes a buffer pointer and its size through the refs, and
        /// the free function takes that same pointer back.
        /// </summary>
        protected delegate void GetAzureUserInfoDelegate(ref IntPtr a_ppAzureUserInfoBuffer, ref UInt32 a_pAzureUserInfoBufferSize);
        protected delegate void FreeAzureUserInfoDelegate(IntPtr a_pAzureUserInfoBuffer);

    }
}
