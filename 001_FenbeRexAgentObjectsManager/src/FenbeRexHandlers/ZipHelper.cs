/*
 * Extracts zip archives with SharpZipLib and rejects entries whose paths resolve outside the
 * extraction folder. It also reads Remote Desktop session details through the WTS API. UnzipFile
 * writes entries next to the archive and stops at the first problem, while ExtractFile writes into
 * a given folder, skips rejected entries and reports them through its bool result.
 * QuerySessionInformation reads a session's user, domain, connect state and client name. When the
 * domain is AzureAD, it starts a helper executable in that session and reads an XML reply over a
 * named pipe to replace the user and domain.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers
{
    class ZipHelper
    {  
       

        /// <summary>
        /// Same as the password overload with no password, so encrypted entries fail and end up as
        /// the returned error.
        /// </summary>
        public static Error UnzipFile(string a_ZipFilePath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            l_Error = UnzipFile(a_ZipFilePath, null);

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
        
        public static Error UnzipFile(string a_ZipFilePath, string a_ZipPassword)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            
            ZipInputStream s = null;
            FileStream l_ReadingZipFile = null;
          
            string l_szTargrtPathToExtract = Path.GetDirectoryName(a_ZipFilePath);
            ZipEntry l_Item = null;
            string l_szFileName = null;

            try
            {
                using ( l_ReadingZipFile = new FileStream(a_ZipFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (s = new ZipInputStream(l_ReadingZipFile))
                    {
                        // A password is applied only when one is non-empty; otherwise the archive
                        // is read as unencrypted.
                        if (!string.IsNullOrEmpty(a_ZipPassword))
                        {
                            Log4cplus.INFO_LogMessage(string.Format("Opening the zip using password"));
                            s.Password = a_ZipPassword;
                        }
                        
                        do
                        {
                            l_Item = s.GetNextEntry();
                            byte[] l_uDataBuff = new byte[4096];
                            if (l_Item != null)
                            {
                                if (l_Item.IsDirectory)
                                {
                                    // Directory entry names end with a slash, so GetDirectoryName
                                    // of "bin/sub/" yields the folder path "bin/sub" itself, which
                                    // is then placed under the archive's folder.
                                    l_szFileName = Path.GetDirectoryName(l_Item.Name);
                                    l_szTargrtPathToExtract = Path.Combine(Path.GetDirectoryName(a_ZipFilePath), l_szFileName);
                                    if (!IsInsideFolder(Path.GetDirectoryName(a_ZipFilePath), l_szTargrtPathToExtract))
                                    {
                                        // An entry such as "../x/" resolves above the archive's
                                        // folder. The exception stops the whole extraction, and
                                        // the catch turns it into the returned error.
                                        throw new IOException(string.Format("The zip entry {0} points outside the extraction folder", l_Item.Name));
                                    }
                                    if (!Directory.Exists(l_szTargrtPathToExtract))
                                    {
                                        Directory.CreateDirectory(l_szTargrtPathToExtract);
                                    }

                                }
                                else if (l_Item.IsFile)
                                {
                                    // File.Create does not create folders, so the entry's folder
                                    // must already exist, usually from an earlier directory entry.
                                    // Otherwise the resulting exception ends the extraction.
                                    // Existing files are overwritten.
                                    string l_szEntryFilePath = Path.Combine(Path.GetDirectoryName(a_ZipFilePath), l_Item.Name);
                                    if (!IsInsideFolder(Path.GetDirectoryName(a_ZipFilePath), l_szEntryFilePath))
                                    {
                                        throw new IOException(string.Format("The zip entry {0} points outside the extraction folder", l_Item.Name));
                                    }
                                    using (FileStream writeiningFile = File.Create(l_szEntryFilePath))
                                    {
                                        // Copies the current entry's data, decrypted and
                                        // decompressed by the input stream, through the 4 KB
                                        // buffer into the new file.
                                        StreamUtils.Copy(s, writeiningFile, l_uDataBuff);
                                    }

                                }
                            }
                        } while (l_Item != null);
                    }        
                }


            }
            catch (Exception e)
            {
                l_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
        /// <summary>
        /// Unlike UnzipFile, this method has no catch, so a missing archive or an I/O failure
        /// propagates to the caller. An empty target path throws at the index check because index
        /// -1 is read. It returns false when at least one entry was skipped for pointing outside
        /// the target, yet still extracts the rest.
        /// </summary>
        public static bool ExtractFile(string a_ZipFilePath, string a_szTargrtPathToExtract)
        {
            bool l_bResult = true;
            using (ZipInputStream s = new ZipInputStream(new FileStream(a_ZipFilePath, FileMode.Open, FileAccess.Read)))
            {
                ZipEntry l_Item = null; ;
                string l_szFileName = null;
                // Adding the trailing backslash makes GetDirectoryName return the target folder
                // itself: "C:\out" becomes "C:\out\" and then "C:\out". Without it, the last
                // folder name would be dropped.
                if (a_szTargrtPathToExtract[a_szTargrtPathToExtract.Length - 1] != '\\')
                {
                    a_szTargrtPathToExtract = a_szTargrtPathToExtract + @"\";
                }
                string l_szTargrtPathToExtract = Path.GetDirectoryName(a_szTargrtPathToExtract);
                string l_szBaseFolder = l_szTargrtPathToExtract;

                do
                {
                    l_Item = s.GetNextEntry();
                    byte[] l_uDataBuff = new byte[4096];
                    if (l_Item != null)
                    {
                        if (l_Item.IsDirectory)
                        {
                            l_szFileName = Path.GetDirectoryName(l_Item.Name);
                            string l_szDirectoryPath = Path.Combine(l_szBaseFolder, l_szFileName);
                            if (!IsInsideFolder(l_szBaseFolder, l_szDirectoryPath))
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("The zip entry {0} points outside the extraction folder", l_Item.Name));
                                l_bResult = false;
                                // In a do-while loop, continue still evaluates the loop condition,
                                // so the rejected entry is skipped and reading goes on with the
                                // next entry.
                                continue;
                            }
                            // Each accepted directory entry becomes the current folder, and later
                            // file entries are written into it.
                            l_szTargrtPathToExtract = l_szDirectoryPath;
                            if (!Directory.Exists(l_szTargrtPathToExtract))
                            {
                                Directory.CreateDirectory(l_szTargrtPathToExtract);
                            }
                        }
                        else if (l_Item.IsFile)
                        {
                            // Only the entry's file name is kept. The file lands in the folder of
                            // the most recent directory entry, or the base folder if there was
                            // none. For example, entries "docs/" then "docs/readme.txt" give
                            // C:\out\docs\readme.txt.
                            l_szFileName = Path.GetFileName(l_Item.Name);
                            if (!IsInsideFolder(l_szBaseFolder, Path.Combine(l_szTargrtPathToExtract, l_szFileName)))
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("The zip entry {0} points outside the extraction folder", l_Item.Name));
                                l_bResult = false;
                                continue;
                            }

                            using (FileStream writeiningFile = File.Create(Path.Combine(l_szTargrtPathToExtract, l_szFileName)))
                            {
                                StreamUtils.Copy(s, writeiningFile, l_uDataBuff);
                            }

                        }
                    }
                } while (l_Item != null);
            }
            return l_bResult;
        }

        /// <summary>
        /// Both paths are made absolute and given a trailing separator before a case-insensitive
        /// prefix test. This way "C:\out\..\win" becomes "C:\win\" and is rejected for base
        /// "C:\out\", and "C:\outside\" does not match "C:\out\". The base folder itself counts as
        /// inside, and empty arguments resolve to the current directory.
        /// </summary>
        private static bool IsInsideFolder(string a_szBaseFolder, string a_szPath)
        {
            string l_szSeparator = Path.DirectorySeparatorChar.ToString();
            string l_szBase = Path.GetFullPath(string.IsNullOrEmpty(a_szBaseFolder) ? "." : a_szBaseFolder);
            if (!l_szBase.EndsWith(l_szSeparator))
            {
                l_szBase += l_szSeparator;
            }
            string l_szFull = Path.GetFullPath(string.IsNullOrEmpty(a_szPath) ? "." : a_szPath);
            if (!l_szFull.EndsWith(l_szSeparator))
            {
                l_szFull += l_szSeparator;
            }
            return l_szFull.StartsWith(l_szBase, StringComparison.OrdinalIgnoreCase);
        }
    }

    
    public class eReportSessionValues
    {
        public const int FENBEREX_NOT_POSSIBLE_SESSION_ID = -999;
    }

    /// <summary>
    /// Filled field by field by SessionInformation; m_ClientDisplay is not assigned by the code
    /// below and stays null.
    /// </summary>
    public class SAQuerySessionInf
    {
        public string m_UserName = null;
        public string m_DomainName = null;
        public string m_ConnectState = null;
        public string m_ClientName = null;
        public string m_ClientDisplay = null;
    }
    public class QuerySessionInformation
    {


        /// <summary>
        /// Queries the current server for user name, domain, connect state and client name, in that
        /// order. It stops at the first failed query and returns false. The out object is always
        /// created, so on failure it keeps the fields read before the failure.
        /// </summary>
        protected bool SessionInformation(int sessionId, out SAQuerySessionInf pSAQuerySessionInf)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            IntPtr buffer = IntPtr.Zero;
            uint buffer_size;
            uint l_sessionId = (uint)sessionId;
            bool l_Success = true;
            
            pSAQuerySessionInf = null;
            pSAQuerySessionInf = new SAQuerySessionInf();

            try
            {
                
                if (ExternCalls.WTSQuerySessionInformation(IntPtr.Zero, l_sessionId, WTS_INFO_CLASS.WTSUserName, out buffer, out buffer_size) == 0)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("WTSUserName failed to retrieve information for session {0}", l_sessionId));
                    l_Success = false;
                    goto leave;
                }
                pSAQuerySessionInf.m_UserName = Marshal.PtrToStringUni(buffer);
                // Each WTS buffer is freed and zeroed before the next query reuses the variable,
                // so the finally block frees only a buffer still held when an exception or early
                // exit happened.
                ExternCalls.WTSFreeMemory(buffer);
                buffer = IntPtr.Zero;
                if (ExternCalls.WTSQuerySessionInformation(IntPtr.Zero, l_sessionId, WTS_INFO_CLASS.WTSDomainName, out buffer, out buffer_size) == 0)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("WTSDomainName failed to retrieve information for session {0}", l_sessionId));
                    l_Success = false;
                    goto leave;
                }
                
                pSAQuerySessionInf.m_DomainName = Marshal.PtrToStringUni(buffer);
                ExternCalls.WTSFreeMemory(buffer);
                buffer = IntPtr.Zero;
                if (ExternCalls.WTSQuerySessionInformation(IntPtr.Zero, l_sessionId, WTS_INFO_CLASS.WTSConnectState, out buffer, out buffer_size) == 0)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("WTSConnectState failed to retrieve information for session {0}", l_sessionId));
                    l_Success = false;
                    goto leave;
                }
                // The connect state comes back as a raw buffer. Its first four bytes are read as
                // an Int32 and stored as the name of the matching WTS_CONNECTSTATE_CLASS value.
                byte[] lResultBytes = new byte[buffer_size];
                Marshal.Copy(buffer, lResultBytes, 0, lResultBytes.Length);
                int l_iConnectState = BitConverter.ToInt32(lResultBytes, 0);
                pSAQuerySessionInf.m_ConnectState = ((WTS_CONNECTSTATE_CLASS)l_iConnectState).ToString();
                ExternCalls.WTSFreeMemory(buffer);
                buffer = IntPtr.Zero;
                if (ExternCalls.WTSQuerySessionInformation(IntPtr.Zero, l_sessionId, WTS_INFO_CLASS.WTSClientName, out buffer, out buffer_size) == 0)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("WTSClientName failed to retrieve information for session {0}", l_sessionId));
                    l_Success = false;
                    goto leave;
                }
                pSAQuerySessionInf.m_ClientName = Marshal.PtrToStringUni(buffer);
                ExternCalls.WTSFreeMemory(buffer);
                buffer = IntPtr.Zero;
            }
            catch (Exception e)
            {

                // GetLastWin32Error reports the last Win32 error recorded on this thread, which is
                // logged with the exception message.
                Log4cplus.ERROR_LogMessage(string.Format("Exception has occured in WTSQuerySessionInformation SessionId:{0}, System Error: {1}, System Description: {2})", l_sessionId, Marshal.GetLastWin32Error(), e.Message));
                l_Success = false;

            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    ExternCalls.WTSFreeMemory(buffer);
                    buffer = IntPtr.Zero;
                }

            }
        leave:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Success;
        }

        /// <summary>
        /// Returns false only when the WTS query fails. Problems with the AzureAD lookup are
        /// logged, but the method still returns true with the WTS values unchanged.
        /// </summary>
        public  bool SAQuerySessionInformation(int sessionId, out SAQuerySessionInf pSAQuerySessionInf)
        {
            string l_AzureUserInfoAsXml = null;
            Error l_Error = null;
            AzureUserInfo l_AzureUserInfo = null;
            if (!SessionInformation(sessionId, out pSAQuerySessionInf))
            {
                return false;
            }
            
            // The domain is compared without case, so "AzureAD" and "AZUREAD" both start the
            // lookup.
            if (!string.IsNullOrEmpty(pSAQuerySessionInf.m_DomainName) && pSAQuerySessionInf.m_DomainName.ToLower()=="azuread")
            {
                l_Error = GetAzureUserInfo(sessionId, ref l_AzureUserInfoAsXml);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to Azure User Info for session {0}",sessionId));
                    return true;
                }
                // An empty reply skips parsing, and the object stays null, so the WTS values are
                // kept.
                if (!string.IsNullOrEmpty(l_AzureUserInfoAsXml) && !SchemaHelper.ConvertStringToObjectSchema<AzureUserInfo>(l_AzureUserInfoAsXml, ref l_AzureUserInfo).Success)
                {
                       Log4cplus.ERROR_LogMessage(string.Format("Failed to convert User Info XML into Object {0}", l_AzureUserInfoAsXml));
                       return true;
                }
                if (l_AzureUserInfo != null)
                {
                    // Each field is replaced only when the reply carries a non-empty value, so a
                    // partly filled reply can change just one of them.
                    if(!string.IsNullOrEmpty(l_AzureUserInfo.PrincipalName))
                        pSAQuerySessionInf.m_UserName = l_AzureUserInfo.PrincipalName;
                    if (!string.IsNullOrEmpty(l_AzureUserInfo.AzureDomain))
                        pSAQuerySessionInf.m_DomainName = l_AzureUserInfo.AzureDomain;
                }
            }
            return true;
        }
      

      
      

        /// <summary>
        /// Starts FenbeRexSessionUtilities.exe inside the session and reads a UTF-16 XML reply over
        /// the named pipe azureUserInfo_&lt;session&gt;. The pipe object, the process utility and
        /// the process handle are released in finally.
        /// </summary>
        protected Error GetAzureUserInfo(int a_SessionID, ref string l_AzureUserInfoAsXml)
        {
            Error l_Error = new Error();
            CreateProcessInSessionUtility m_CreateProcessInSessionUtility = null;
            UnmanagedNamePipeUtility m_UnmanagedNamePipeUtility = null;
            IntPtr m_NamePipeServerHandlePointer = IntPtr.Zero;
            string pipeInName = null;
            string l_szModuleFileName = null;
            string l_sCommandLine = null;

            Process process = null;

            byte[] l_szIncomingMessage = null;
            try
            {
                // The pipe utility is a shared singleton instance, but each call here creates and
                // later releases its own pipe object through it.
                m_UnmanagedNamePipeUtility = CSingleton< UnmanagedNamePipeUtility >.CreateInstance();
                l_Error = m_UnmanagedNamePipeUtility.Init();
                if (!l_Error.Success)
                {

                    Log4cplus.ERROR_LogMessage("Failed to init Unmanaged Name Pipe Utility");
                    goto leave;
                }
                l_Error = m_UnmanagedNamePipeUtility.CreateNamePipeUnmanagedObject(ref m_NamePipeServerHandlePointer);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to create unmanaged name pipe object"));
                    goto leave;
                }
                // The pipe name carries the session id, so session 3 uses
                // \\.\pipe\azureUserInfo_3. The same name is passed to the helper process and used
                // to connect.
                pipeInName = string.Format(@"\\.\pipe\azureUserInfo_{0}", a_SessionID);
                m_CreateProcessInSessionUtility = new CreateProcessInSessionUtility();
                l_Error = m_CreateProcessInSessionUtility.Init();
                if (!l_Error.Success)
                {

                    Log4cplus.ERROR_LogMessage("Failed to init create process in session utility");
                    goto leave;
                }
                l_szModuleFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "FenbeRexSessionUtilities.exe");
                // All three arguments are quoted so that spaces in the install folder do not split
                // the helper's command line. The helper is expected next to the executing
                // assembly.
                l_sCommandLine = string.Format(@"""{0}"" ""{1}"" ""{2}""", l_szModuleFileName, "GetAzureUserInfo", pipeInName);
                // The process is started in the target session, and its returned id is looked up.
                // GetProcessById throws if that process has already exited, and the catch turns
                // this into the returned error.
                process = System.Diagnostics.Process.GetProcessById((int)m_CreateProcessInSessionUtility.CreateProcessInSession((uint)a_SessionID, l_sCommandLine, 1));

                // The connection is made only after the helper has started, because the helper is
                // given the pipe name.
                l_Error = m_UnmanagedNamePipeUtility.ConnectToPipeServer(m_NamePipeServerHandlePointer, pipeInName, 10u);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to Connect To Pipe Server"));
                    goto leave;
                }
                l_Error = m_UnmanagedNamePipeUtility.ReadMessageFromPipe(m_NamePipeServerHandlePointer, ref l_szIncomingMessage);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to read message from pipe"));
                    goto leave;
                }
                // Waits without a timeout, so this call blocks until the helper process exits.
                process.WaitForExit();
               
                // The reply bytes are decoded as UTF-16; a reply in any other encoding would not
                // parse as the expected XML.
                l_AzureUserInfoAsXml = Encoding.Unicode.GetString(l_szIncomingMessage);
               
            }
            catch (Exception e)
            {
                l_Error.SetError(e);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                // Assigning l_Error from each step's result means SetError here changes the most
                // recent step's Error object, which is then returned.
                goto leave;

            }
            finally
            {
                if (m_NamePipeServerHandlePointer != IntPtr.Zero)
                {
                    m_UnmanagedNamePipeUtility.ReleaseResources(m_NamePipeServerHandlePointer);
                }
                if (m_CreateProcessInSessionUtility != null)
                {
                    m_CreateProcessInSessionUtility.Dispose();
                }
                if (process != null)
                {
                    // Dispose releases the process handle held by this object; it does not end the
                    // helper process.
                    process.Dispose();
                }
                
            }
        leave:
            return l_Error;

        }
       
    }
}
