/*
 * Drives a native wrapper object through FenbeRexUnmangedUtilities.dll. Init loads the library
 * from the executing assembly's folder, binds four exports to delegates and creates the wrapper
 * handle from a token. GetTeamViewerClientID and SetTeamViewerPassword pass that handle to their
 * matching exports and treat a return of 1 as success. The password arrives encrypted and is
 * decrypted with EncryptionUtilities before it crosses into native code. Strings go to native code
 * as UTF-16 CoTaskMem copies that are freed right after each call.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

using FenbeRex.ZendaNex.Error;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    /// <summary>
    /// Loads FenbeRexUnmangedUtilities.dll and holds one native wrapper handle created from a
    /// token. Dispose must release the handle before freeing the library, because the free routine
    /// lives inside it.
    /// </summary>
    public class TeamViewerComWrapper : IDisposable
    {
        public TeamViewerComWrapper()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// The finalizer runs the same Dispose, so the handle and library are released even without
        /// an explicit Dispose call.
        /// </summary>
        ~TeamViewerComWrapper()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Dispose();

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Runs two steps in order: load the library, then create the wrapper handle;
        /// m_IsInitialized is set only when both succeed. If the library loaded but creating the
        /// handle failed, a later call skips the load because the library handle is already set,
        /// and retries only the creation. After a successful Init, further calls only log.
        /// </summary>
        public Error.Error Init(string a_Token)
        {
            Error.Error l_Err = new Error.Error();

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                if (false != m_IsInitialized)
                {
                    Log4cplus.DEBUG_LogMessage("The object already initialize");
                }
                else
                {
                    l_Err = InitUnmangedUtilities();
                    if (false == l_Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to prepare team viewer unmanaged component");
                    }
                    else
                    {
                        l_Err = CreateTeamViewerComInstance(a_Token);
                        if (false == l_Err.Success)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to create team viewer com instance");
                        }
                        else
                        {
                            m_IsInitialized = true;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                l_Err.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Err;
        }

        protected Error.Error InitUnmangedUtilities()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Err = new Error.Error();
            String l_szUnmangedLibraryPath = null;
            IntPtr l_pProcAddress = IntPtr.Zero;

            try
            {
                if (IntPtr.Zero != m_pUnmangedUtilitiesInstance)
                {//already initialize
                    Log4cplus.DEBUG_LogMessage("Unmanaged utilities library was already initialized");
                }
                else
                {
                    // Resolved against the executing assembly's folder, not the current directory.
                    l_szUnmangedLibraryPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FenbeRexUnmangedUtilities.dll");
                    m_pUnmangedUtilitiesInstance = ExternCalls.LoadLibrary(l_szUnmangedLibraryPath);
                    if (IntPtr.Zero == m_pUnmangedUtilitiesInstance)
                    {
                        l_Err.SetError((int)ExternCalls.GetLastError(), String.Format("Failed to load {0} library", l_szUnmangedLibraryPath));
                        Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
                    }
                    else
                    {
                        //CreateTeamViewerComWrapperInterface
                        l_pProcAddress = ExternCalls.GetProcAddress(m_pUnmangedUtilitiesInstance, "CreateTeamViewerComWrapperInterface");
                        // A missing export makes GetProcAddress return IntPtr.Zero and
                        // GetDelegateForFunctionPointer throw. The catch returns that as the error
                        // while the library stays loaded.
                        m_CreateTeamViewerComWrapperInterfaceProc = (CreateTeamViewerComWrapperInterfaceDelegate)Marshal.GetDelegateForFunctionPointer(l_pProcAddress, typeof(CreateTeamViewerComWrapperInterfaceDelegate));

                        //FreeInstanceTeamViewer
                        l_pProcAddress = ExternCalls.GetProcAddress(m_pUnmangedUtilitiesInstance, "FreeInstanceTeamViewer");
                        m_FreeTeamViewerComWrapperInterfacProc = (FreeTeamViewerComWrapperInterfacDelegate)Marshal.GetDelegateForFunctionPointer(l_pProcAddress, typeof(FreeTeamViewerComWrapperInterfacDelegate));

                        //GetTeamViewerClientID
                        l_pProcAddress = ExternCalls.GetProcAddress(m_pUnmangedUtilitiesInstance, "GetTeamViewerClientID");
                        m_GetTeamViewerClientIdProc = (GetTeamViewerClientIdDelegate)Marshal.GetDelegateForFunctionPointer(l_pProcAddress, typeof(GetTeamViewerClientIdDelegate));

                        //SetTeamViewerPassword
                        l_pProcAddress = ExternCalls.GetProcAddress(m_pUnmangedUtilitiesInstance, "SetTeamViewerPassword");
                        m_SetTeamViewerPasswordProc = (SetTeamViewerPasswordDelegate)Marshal.GetDelegateForFunctionPointer(l_pProcAddress, typeof(SetTeamViewerPasswordDelegate));
                    }
                }
            }
            catch (System.Exception e)
            {
                l_Err.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Err;
        }

        /// <summary>
        /// Creates the wrapper from the token only when no handle is held; if one is present it
        /// only warns and returns success. An IntPtr.Zero result from the native export signals
        /// failure.
        /// </summary>
        protected Error.Error CreateTeamViewerComInstance(string a_Token)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Err = new Error.Error();
            IntPtr l_pToken = IntPtr.Zero;

            try
            {
                if (IntPtr.Zero != m_TeamViewerComWrapper)
                {//is already initialize
                    Log4cplus.WARN_LogMessage("The team viewer com object already initialized");
                }
                else
                {
                    // The token copy is freed in finally as soon as the native call returns, so
                    // the native side must copy anything it needs to keep.
                    l_pToken = Marshal.StringToCoTaskMemUni(a_Token);
                    m_TeamViewerComWrapper = m_CreateTeamViewerComWrapperInterfaceProc(l_pToken);
                    if (IntPtr.Zero == m_TeamViewerComWrapper)
                    {
                        l_Err.SetError(0, "Failed to generate team viewer com interface");
                        Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
                    }
                }
            }
            catch (System.Exception e)
            {
                l_Err.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }
            finally
            {
                if (l_pToken != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(l_pToken);
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Err;
        }

        /// <summary>
        /// Checks the wrapper handle, not m_IsInitialized. The native export writes the ID through
        /// a_TeamViewerClientID, and any return other than 1 is reported as failure.
        /// </summary>
        public Error.Error GetTeamViewerClientID(ref int a_TeamViewerClientID)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error l_Err = new Error.Error();

            try
            {
                if (IntPtr.Zero == m_TeamViewerComWrapper)
                {//is not initialize
                    l_Err.SetError(0, "The team viewer com object is not initialized");
                    Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
                }
                else if (1 != m_GetTeamViewerClientIdProc(m_TeamViewerComWrapper, ref a_TeamViewerClientID))
                {
                    l_Err.SetError(0, "Failed to get team viewer client id");
                    Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
                }

            }
            catch (System.Exception e)
            {
                l_Err.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Err;
        }

        /// <summary>
        /// a_Password must be an encrypted string that EncryptionUtilities.DecryptString can turn
        /// into UTF-8 text. A decryption failure returns that Error without calling native code.
        /// </summary>
        public Error.Error SetTeamViewerPassword(string a_Password)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error l_Err = new Error.Error();
            // Success code expected from the native export, the same literal 1 that
            // GetTeamViewerClientID checks.
            int l_TV_SuccessValue = 1;

            IntPtr l_pPassword = IntPtr.Zero;
            string l_decryptedPassword = null;
            try
            {
                if (IntPtr.Zero == m_TeamViewerComWrapper)
                {//is not initialize
                    l_Err.SetError(0, "The team viewer com object is not initialized");
                    Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
                }
                else
                {
                    EncryptionUtilities l_Encryptor = new EncryptionUtilities();
                    l_Err = l_Encryptor.DecryptString(a_Password, ref l_decryptedPassword, System.Text.Encoding.UTF8);
                    if (false == l_Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to decrypt the team viewer password");
                    }
                    else
                    {
                        // Only the decrypted text is copied to unmanaged memory, and the finally
                        // block frees that copy whether or not the native call succeeds.
                        l_pPassword = Marshal.StringToCoTaskMemUni(l_decryptedPassword);

                        if (l_TV_SuccessValue != m_SetTeamViewerPasswordProc(m_TeamViewerComWrapper, l_pPassword))
                        {
                            l_Err.SetError(0, "Failed to set team viewer password");
                            Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                l_Err.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }
            finally
            {

                if (l_pPassword != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(l_pPassword);
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Err;
        }

        /// <summary>
        /// Each step checks for IntPtr.Zero and resets its field afterwards, so a second call does
        /// not free anything twice.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error l_Err = new Error.Error();

            try
            {
                if (IntPtr.Zero != m_TeamViewerComWrapper)
                {
                    m_FreeTeamViewerComWrapperInterfacProc(m_TeamViewerComWrapper);
                    m_TeamViewerComWrapper = IntPtr.Zero;
                }

                if (IntPtr.Zero != m_pUnmangedUtilitiesInstance)
                {
                    ExternCalls.FreeLibrary(m_pUnmangedUtilitiesInstance);
                    m_pUnmangedUtilitiesInstance = IntPtr.Zero;

                }
            }
            catch (System.Exception e)
            {
                l_Err.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }


        //Delegate Types
        protected delegate IntPtr CreateTeamViewerComWrapperInterfaceDelegate(IntPtr a_a_TeamVieweToken);
        /// <summary>
        /// The create export returns the wrapper handle or IntPtr.Zero; the get and set exports
        /// take that handle first and return 1 on success. No UnmanagedFunctionPointer attribute is
        /// given, so the default Winapi calling convention is assumed.
        /// </summary>
        protected delegate void FreeTeamViewerComWrapperInterfacDelegate(IntPtr a_TeamViewerComWrapperInterface);
        protected delegate int GetTeamViewerClientIdDelegate(IntPtr a_TeamViewerComWrapperInterface, ref int a_TeamViewerClientID);
        protected delegate int SetTeamViewerPasswordDelegate(IntPtr a_TeamViewerComWrapperInterface, IntPtr a_Password);


        //members
        protected CreateTeamViewerComWrapperInterfaceDelegate m_CreateTeamViewerComWrapperInterfaceProc;
        protected FreeTeamViewerComWrapperInterfacDelegate m_FreeTeamViewerComWrapperInterfacProc;
        protected GetTeamViewerClientIdDelegate m_GetTeamViewerClientIdProc;
        protected SetTeamViewerPasswordDelegate m_SetTeamViewerPasswordProc;

        /// <summary>
        /// Module handle from LoadLibrary; IntPtr.Zero means not loaded, and a non-zero value stops
        /// a second load.
        /// </summary>
        protected IntPtr m_pUnmangedUtilitiesInstance = IntPtr.Zero;
        /// <summary>
        /// Native wrapper handle owned by this object. It is released only through the
        /// FreeInstanceTeamViewer export and is checked by GetTeamViewerClientID and
        /// SetTeamViewerPassword before use.
        /// </summary>
        protected IntPtr m_TeamViewerComWrapper = IntPtr.Zero;
        /// <summary>
        /// Read only by Init, to skip a repeat initialization.
        /// </summary>
        protected bool m_IsInitialized = false;
    };
}
