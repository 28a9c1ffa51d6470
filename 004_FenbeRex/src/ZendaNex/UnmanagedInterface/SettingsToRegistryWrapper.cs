/*
 * Converts agent settings between a configuration file and the registry by calling two exports of
 * the native AgentConfigFileConvetor.dll, loaded from the executing assembly's folder. Init loads
 * the library once and binds AgentConfigFileToRegistry and RegistryToAgentConfigFile to managed
 * delegates. The two conversion methods refuse to run until Init has succeeded. Each conversion
 * copies the path into unmanaged UTF-16 memory, passes the pointer to the native routine, treats a
 * return of 1 as success and frees the memory afterwards. Dispose, which the finalizer also runs,
 * unloads the library and clears the initialized flag, so Init must succeed again before further
 * conversions.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

using FenbeRex.ZendaNex.Error;
namespace FenbeRex.ZendaNex.UnmanagedInterface
{

    public class SettingsToRegistryWrapper : IDisposable
    {
        public SettingsToRegistryWrapper()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// The finalizer runs the same Dispose, so an instance that was never disposed still
        /// unloads the library when collected.
        /// </summary>
        ~SettingsToRegistryWrapper()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Dispose();

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// After a successful call, later calls only log and return a fresh success Error.
        /// m_bIsBeenInitialize is set only when the library loaded and both exports were bound;
        /// until then the conversion methods return an error.
        /// </summary>
        public Error.Error Init()
        {
            Error.Error l_Err = new Error.Error();

            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                if (false != m_bIsBeenInitialize)
                {
                    Log4cplus.DEBUG_LogMessage("The object already initialize");
                }
                else
                {
                    l_Err = InitUnmangedUtilities();
                    if (false == l_Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to prepare settings to registry unmanaged component");
                    }
                    else
                    {
                        m_bIsBeenInitialize = true;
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
        /// Loads the library only when no handle is held yet, and a load failure records the Win32
        /// code from GetLastError. If an export is missing, GetProcAddress returns IntPtr.Zero and
        /// GetDelegateForFunctionPointer throws; the catch turns that into the returned error.
        /// </summary>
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
                    l_szUnmangedLibraryPath = GetConvertorPath();
                    m_pUnmangedUtilitiesInstance = ExternCalls.LoadLibrary(l_szUnmangedLibraryPath);
                    if (IntPtr.Zero == m_pUnmangedUtilitiesInstance)
                    {
                        l_Err.SetError((int)ExternCalls.GetLastError(), String.Format("Failed to load {0} library", l_szUnmangedLibraryPath));
                        Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
                    }
                    else
                    {
                        //AgentConfigFileToRegistry
                        l_pProcAddress = ExternCalls.GetProcAddress(m_pUnmangedUtilitiesInstance, "AgentConfigFileToRegistry");
                        m_AgentConfigFileToRegistryProc = (AgentConfigFileToRegistryDelegate)Marshal.GetDelegateForFunctionPointer(l_pProcAddress, typeof(AgentConfigFileToRegistryDelegate));

                        //RegistryToAgentConfigFile
                        l_pProcAddress = ExternCalls.GetProcAddress(m_pUnmangedUtilitiesInstance, "RegistryToAgentConfigFile");
                        // Both exports share one delegate type, so each must take a single
                        // wide-string pointer and return an int. With no UnmanagedFunctionPointer
                        // attribute on the delegate, the default Winapi calling convention is
                        // assumed.
                        m_RegistryToConfigFileProc = (AgentConfigFileToRegistryDelegate)Marshal.GetDelegateForFunctionPointer(l_pProcAddress, typeof(AgentConfigFileToRegistryDelegate));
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
        /// Pushes the settings from the file at a_AgentConfigFilePath into the registry through the
        /// native AgentConfigFileToRegistry export. Returns an error with code 0 when Init has not
        /// succeeded or when the native call returns anything other than 1.
        /// </summary>
        public Error.Error AgentSettingFronConfigToRegistry(String a_AgentConfigFilePath)
        {
            Error.Error l_Err = new Error.Error();

            Log4cplus.DEBUG_LogMessage("Enter");

            IntPtr l_pAgentConfigFilePath = IntPtr.Zero;

            try
            {
                // An uninitialized object logs and returns an error.
                if (false == m_bIsBeenInitialize)
                {
                    l_Err.SetError(0, "The object not initialize");
                    Log4cplus.ERROR_LogMessage("The object not initialize");
                }
                else
                {
                    // StringToCoTaskMemUni allocates a null-terminated UTF-16 copy. The finally
                    // block frees it on every path, so the native routine must not keep the
                    // pointer after it returns.
                    l_pAgentConfigFilePath = Marshal.StringToCoTaskMemUni(a_AgentConfigFilePath);

                    if (1 != m_AgentConfigFileToRegistryProc(l_pAgentConfigFilePath))
                    {
                        l_Err.SetError(0, "Failed to set agent setting form config file to registry");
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
                if (l_pAgentConfigFilePath != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(l_pAgentConfigFilePath);
                }
            }


            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Err;
        }

        /// <summary>
        /// Reverse direction: the native RegistryToAgentConfigFile export writes the registry
        /// settings out to the given file path. It uses the same initialization check, marshaling
        /// and success value of 1.
        /// </summary>
        public Error.Error RegistryToAgentConfigFile(String a_AgentConfigFilePath)
        {
            Error.Error l_Err = new Error.Error();

            Log4cplus.DEBUG_LogMessage("Enter");

            IntPtr l_pAgentConfigFilePath = IntPtr.Zero;

            try
            {
                if (false == m_bIsBeenInitialize)
                {
                    l_Err.SetError(0, "The object not initialize");
                    Log4cplus.ERROR_LogMessage("The object not initialize");
                }
                else
                {
                    l_pAgentConfigFilePath = Marshal.StringToCoTaskMemUni(a_AgentConfigFilePath);

                    if (1 != m_RegistryToConfigFileProc(l_pAgentConfigFilePath))
                    {
                        l_Err.SetError(0, "Failed to set agent setting form config file to registry");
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
                if (l_pAgentConfigFilePath != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(l_pAgentConfigFilePath);
                }
            }


            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Err;
        }

        /// <summary>
        /// Once the handle is IntPtr.Zero, repeated calls do nothing. After FreeLibrary the bound
        /// delegates point into unloaded code, and clearing m_bIsBeenInitialize keeps the
        /// conversion methods from calling them.
        /// </summary>
        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error l_Err = new Error.Error();


            try
            {
                if (IntPtr.Zero != m_pUnmangedUtilitiesInstance)
                {
                    ExternCalls.FreeLibrary(m_pUnmangedUtilitiesInstance);
                    m_pUnmangedUtilitiesInstance = IntPtr.Zero;
                    m_bIsBeenInitialize = false;

                }
            }
            catch (System.Exception e)
            {
                l_Err.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// The file name is fixed and is resolved against the executing assembly's folder, not the
        /// current directory.
        /// </summary>
        protected string GetConvertorPath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AgentConfigFileConvetor.dll");
        }

        //Delegate Types
        protected delegate int AgentConfigFileToRegistryDelegate(IntPtr a_AgentConfigFilePath);


        //members
        protected AgentConfigFileToRegistryDelegate m_AgentConfigFileToRegistryProc;
        /// <summary>
        /// Both delegates are usable only while m_pUnmangedUtilitiesInstance is non-zero.
        /// </summary>
        protected AgentConfigFileToRegistryDelegate m_RegistryToConfigFileProc;
        /// <summary>
        /// Module handle from LoadLibrary; IntPtr.Zero means not loaded, and a non-zero value stops
        /// a second load.
        /// </summary>
        protected IntPtr m_pUnmangedUtilitiesInstance = IntPtr.Zero;
        /// <summary>
        /// Gates the conversion methods; true only between a successful Init and Dispose.
        /// </summary>
        protected bool m_bIsBeenInitialize = false;


    };
}
