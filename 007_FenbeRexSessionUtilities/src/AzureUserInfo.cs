/*
 * Sends the signed-in Azure user's details to one client over a named pipe. It checks for the pipe
 * name argument, initialises the shared unmanaged pipe utility, creates an unmanaged pipe object
 * and a server pipe, and waits for a client. It then builds the XML through AzureUserInfoWrapper
 * and writes it as UTF-16 bytes. Each failing step logs, sets the exit code and jumps to one
 * cleanup label, which the exception path also reaches.
 */
using System;
using System.Text;

using FenbeRex.BelveRex.UnmanagedInterface;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject;

using FenbeRex.BelveRex;

namespace FenbeRex.SessionUtilities
{
    class AzureUserInfo
    {

        /// <summary>
        /// Entry for the Azure user info command. Expects the pipe name in a_Args[1]; returns
        /// eNoError only when every step succeeds; an exception is logged and reported as
        /// eErrorinGetAzureUserInfo.
        /// </summary>
        public static eExitCodes InvokeGetAzureUserInfo(string[] a_Args)
        {
            // Created up front so the catch block has an Error to fill even when an exception
            // fires before any call has returned one.
            Error l_oError = new Error();
            string l_szAzureUserInfoAsXml = null;
            // Starts as success and is overwritten only by a failure branch or the catch, so
            // reaching the label with this value means every step succeeded.
            eExitCodes l_eRetCode = eExitCodes.eNoError;
            UnmanagedNamePipeUtility l_pUnmanagedNamePipeUtility = null;
            AzureUserInfoWrapper l_pAzureUserInfo = null;
            string l_szPipeName = null;
            // IntPtr.Zero means no unmanaged pipe object exists yet; the cleanup block tests for
            // it to decide whether ReleaseResources is needed.
            IntPtr l_pUnmanagedStorage = IntPtr.Zero;
            
            try
            {
                // Index 0 is not read here; with fewer than two arguments the method returns
                // eNamePipeNotSupplied before touching any unmanaged resource.
                if (a_Args.Length < 2)
                {
                    Log4cplus.ERROR_LogMessage("Error missing Name Pipe in the command line  arguments.");
                    l_eRetCode = eExitCodes.eNamePipeNotSupplied;
                    goto Label_EndInvokeGetAzureUserInfo;
                }

                l_szPipeName = a_Args[1];

                l_pUnmanagedNamePipeUtility = CSingleton<UnmanagedNamePipeUtility>.CreateInstance();
                l_oError = l_pUnmanagedNamePipeUtility.Init();
                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to initialization unmanaged name pipe utility"));
                    l_eRetCode = eExitCodes.eErrorinGetAzureUserInfo;
                    goto Label_EndInvokeGetAzureUserInfo;
                }

                // Fills l_pUnmanagedStorage by reference; from here on the cleanup block releases
                // it, even if CreatePipe or a later step fails.
                l_oError = l_pUnmanagedNamePipeUtility.CreateNamePipeUnmanagedObject(ref l_pUnmanagedStorage);
                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to create Unmanaged name pipe object"));
                    l_eRetCode = eExitCodes.eErrorinGetAzureUserInfo;
                    goto Label_EndInvokeGetAzureUserInfo;
                }

                l_oError = l_pUnmanagedNamePipeUtility.CreatePipe(l_pUnmanagedStorage, l_szPipeName, false);
                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to create create pipe: {0}", l_szPipeName));
                    l_eRetCode = eExitCodes.eErrorinGetAzureUserInfo;
                    goto Label_EndInvokeGetAzureUserInfo;
                }

                l_oError = l_pUnmanagedNamePipeUtility.WaitForConnection(l_pUnmanagedStorage);
                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to wait for connection on pipe : {0}", l_szPipeName));
                    l_eRetCode = eExitCodes.eErrorinGetAzureUserInfo;
                    goto Label_EndInvokeGetAzureUserInfo;
                }

                // The using block disposes the wrapper when it is left, including through the
                // goto; the cleanup block below calls Dispose on the same reference again.
                using (l_pAzureUserInfo = new AzureUserInfoWrapper())
                {
                    l_oError = l_pAzureUserInfo.Init();
                    if (l_oError.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to init azure user info wrapper"));
                        l_eRetCode = eExitCodes.eErrorinGetAzureUserInfo;
                        goto Label_EndInvokeGetAzureUserInfo;
                    }

                    l_szAzureUserInfoAsXml = l_pAzureUserInfo.GetLoginAzureUserInfoAsXml();
                }

                // Encoding.Unicode produces UTF-16 little-endian, two bytes per character here, so
                // "<a/>" becomes 8 bytes; the client must decode with the same encoding.
                l_oError = l_pUnmanagedNamePipeUtility.WriteMessageToPipe(l_pUnmanagedStorage, Encoding.Unicode.GetBytes(l_szAzureUserInfoAsXml));
                if (l_oError.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to write message to pipe : {0}", l_szPipeName));
                    l_eRetCode = eExitCodes.eErrorinGetAzureUserInfo;
                    goto Label_EndInvokeGetAzureUserInfo;
                }
            }
            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
                l_eRetCode = eExitCodes.eErrorinGetAzureUserInfo;
            }

            // Reached by every goto and after the try or catch ends; releasing runs in its own
            // try, so an exception here is only logged and leaves the chosen exit code unchanged.
            Label_EndInvokeGetAzureUserInfo:
            try
            {
                // The pointer is non-zero only after CreateNamePipeUnmanagedObject filled it, and
                // by then l_pUnmanagedNamePipeUtility has already been assigned.
                if (l_pUnmanagedStorage != IntPtr.Zero)
                {
                    l_pUnmanagedNamePipeUtility.ReleaseResources(l_pUnmanagedStorage);
                    l_pUnmanagedStorage = IntPtr.Zero;
                }
                if (l_pAzureUserInfo != null)
                {
                    l_pAzureUserInfo.Dispose();
                }
            }

            catch (Exception l_oException)
            {
                l_oError.SetError(l_oException);
                Log4cplus.ERROR_LogMessage(l_oError.BuildErrorReport());
            }

            return l_eRetCode;
        }
    }
}
