/*
 * Transfers a single file over HTTP in either direction, with retries, random start delay and a
 * fallback route. TransactionFileManager repeats FlippingFileTransaction until one attempt
 * succeeds. That method picks RDS or the main server, builds the URL with BuildURL and runs
 * InvokeFileTransaction, which hands the work to DowadLoadFile or UploadFile. If the RDS attempt
 * fails, it retries once against the server. The caller's stop event is passed down every step of
 * the chain. Each level catches its own exceptions and passes failures up as an Error.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;

namespace FenbeRex.ZendaNex.TransactionFileHelper
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// Has no fields, so calls share no state; every method builds its own request, buffers and
    /// Random.
    /// </summary>
    public  class TransactionFileHelper : ITransactionFileInterface
    {
       

        /// <summary>
        /// Returns the Error from the last attempt: a success ends the loop at once, otherwise the
        /// final failure is returned.
        /// </summary>
        public Error TransactionFileManager(AutoResetEvent a_StopEvent, TransactionFileCommand a_TransactionFileCommand)
        {
           
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_nError = new Error();
            int l_NumberOfRetries = 1;
            
            
            try
            {
                // A failure to log the parameters is not fatal; the error is reset so it cannot be
                // mistaken for a transfer failure.
                l_nError = a_TransactionFileCommand.PrintDownloadParametersLogInformation();
                if (!l_nError.Success)
                {
                    Log4cplus.WARN_LogMessage("Failed to print download parameters information in the log");
                    l_nError.Reset();
                }

                l_NumberOfRetries = a_TransactionFileCommand.DownloadFileRetries;
                // Zero or negative retry counts fall back to 1, so at least one attempt is always
                // made.
                if (l_NumberOfRetries <= 0)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Download file retries value is not valid {0} use default {1}", l_NumberOfRetries, 1));
                    l_NumberOfRetries = 1;
                }

                for (int l_Index = 0; l_Index < l_NumberOfRetries; l_Index++)
                {
                
                    // Clears any result left by the previous attempt, so each attempt starts fresh
                    // and only the current outcome is checked.
                    l_nError.Reset();
                  
                    Log4cplus.INFO_LogMessage(string.Format("Info: Starting to {0} file {1} retry {2} of {3}", a_TransactionFileCommand.ActionType.ToString(), a_TransactionFileCommand.FileName, l_Index + 1, l_NumberOfRetries));

                    
                    // Example: with 3 retries where the first two attempts fail and the third
                    // succeeds, the loop breaks at index 2 and the method returns that success.
                    l_nError = FlippingFileTransaction(a_StopEvent, a_TransactionFileCommand);
                    if (!l_nError.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to {0} file {1} retry {2} of {3}", a_TransactionFileCommand.ActionType.ToString(), a_TransactionFileCommand.FileName, l_Index + 1, l_NumberOfRetries ));
                         
                    }
                    else
                    {
                        //Download succeeded
                        Log4cplus.INFO_LogMessage(string.Format("The file {0} was successfully {1} after {2} retry", a_TransactionFileCommand.FileName, a_TransactionFileCommand.ActionType.ToString(), l_Index + 1));
                        break;
                    }
                    
                }

       
                

            }
            catch (Exception l_Exception)
            {
                l_nError.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_nError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_nError;
        }

        /// <summary>
        /// Makes one transfer attempt with at most one fallback. RDS is used only when flipping is
        /// enabled and an RDS URL is set; if that attempt fails, the same command is retried
        /// against the server parameters.
        /// </summary>
        protected Error FlippingFileTransaction(  AutoResetEvent a_StopEvent, TransactionFileCommand a_TransactionFileCommand)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_nError = new Error();

            bool l_bUseRDS = false;
            string l_szURL = null;
            Random l_Random   = new Random();
            TimeSpan l_DownloadSuspensionTime;
            int l_DownloadSuspensionSeconds = 0;

            NetworkParameters l_pCommunicationParameters = null;
           
           
            try
            {

                if (a_TransactionFileCommand.ActionType == TransactionFileCommand.eActionType.DownloadFile)
                {
                   
                    // Downloads wait a random 0 to 59 seconds (Next's upper bound is exclusive),
                    // so agents that receive the same command at once do not all start at the same
                    // moment.
                    l_DownloadSuspensionSeconds = l_Random.Next(60);
                    l_DownloadSuspensionTime = TimeSpan.FromSeconds(l_DownloadSuspensionSeconds);

                    Log4cplus.INFO_LogMessage(string.Format("Agent wait for {0} seconds before start to download file", l_DownloadSuspensionTime));
                    // WaitOne doubles as the delay and as a cancel check. If the stop event fires
                    // during the wait, the fresh Error is returned without any transfer. Because
                    // the event is an AutoResetEvent, that successful wait also resets it.
                    if (a_StopEvent.WaitOne(l_DownloadSuspensionTime))
                    {
                        Log4cplus.INFO_LogMessage("Download File, Info: Stop event occurred");
                        Log4cplus.DEBUG_LogMessage("Leave");
                        return l_nError;

                    }
                   
                }
                // Because && short-circuits, the RDS URL is read only when flipping is enabled.
                if (a_TransactionFileCommand.UseFlippingMechanism && !string.IsNullOrEmpty(a_TransactionFileCommand.FenbeRexRdsNetworkParameters.URL))
                {
                    l_pCommunicationParameters = a_TransactionFileCommand.FenbeRexRdsNetworkParameters;
                    l_bUseRDS = true;
                }
                else
                {
                    l_pCommunicationParameters = a_TransactionFileCommand.FenbeRexServerNetworkParameters;
                    l_bUseRDS = false;
                }

                l_szURL = BuildURL(a_TransactionFileCommand, l_pCommunicationParameters, l_bUseRDS);
                l_nError = InvokeFileTransaction(a_TransactionFileCommand, l_szURL, l_pCommunicationParameters, a_StopEvent);
                // A failed server attempt has no fallback and is only logged. The else branch
                // below handles a failed RDS attempt.
                if (!l_nError.Success && !l_bUseRDS)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("{0} File failed: {1} from {2},", a_TransactionFileCommand.ActionType.ToString(), a_TransactionFileCommand.FileName, l_szURL));

                }
                else if (!l_nError.Success)
                {
                    if (!a_TransactionFileCommand.UseFlippingMechanism)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to {0} file {1} from {2}, Can't use flipping mechanism for downloading from FenbeRex server", a_TransactionFileCommand.ActionType.ToString(), a_TransactionFileCommand.FileName, l_szURL));
                    }
                    else
                    {

                        Log4cplus.Persistent_LogMessage(string.Format("{0} file from RDS failed, flipping to fenberex server", a_TransactionFileCommand.ActionType.ToString()));

                        // Fallback: switches to the server parameters and rebuilds the URL,
                        // because the path format can differ between RDS and server (see
                        // BuildURL). Its result replaces the RDS error.
                        l_pCommunicationParameters = a_TransactionFileCommand.FenbeRexServerNetworkParameters;
                        l_bUseRDS = false;
                        l_szURL = BuildURL(a_TransactionFileCommand, l_pCommunicationParameters, l_bUseRDS);
                        l_nError = InvokeFileTransaction(a_TransactionFileCommand, l_szURL, l_pCommunicationParameters, a_StopEvent);
                        if (!l_nError.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("{0} File failed: {1} from {2},", a_TransactionFileCommand.ActionType.ToString(), a_TransactionFileCommand.FileName, l_szURL));

                        }

                    }


                }


            }
            catch (Exception l_Exception)
            {
                l_nError.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_nError.BuildErrorReport());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_nError;


        }

        /// <summary>
        /// Dispatches on ActionType. Embedded-service installations are downloaded exactly like
        /// plain files; any other type does nothing and returns the fresh Error. Elapsed time is
        /// measured around the call.
        /// </summary>
        protected Error InvokeFileTransaction(  TransactionFileCommand a_TransactionFileCommand, string a_szURL, NetworkParameters a_pCommunicationParameters, AutoResetEvent a_StopEvent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_nError = new Error();
            
            DateTime l_StartTime = DateTime.MinValue;
            DateTime l_EndTime = DateTime.MinValue;
            TimeSpan l_DownloadTime = TimeSpan.MinValue;
            
            try
            {
            
                l_StartTime = DateTime.Now;
                
                switch (a_TransactionFileCommand.ActionType)
                {
                    case TransactionFileCommand.eActionType.DownloadFile:
                        l_nError = DowadLoadFile(a_TransactionFileCommand, a_szURL, a_pCommunicationParameters);
                        break;
                    case TransactionFileCommand.eActionType.UploadFile:
                        l_nError = UploadFile(a_TransactionFileCommand, a_szURL, a_pCommunicationParameters,a_StopEvent);
                        break;
                    case TransactionFileCommand.eActionType.eDownloadEmbeddedServices:
                        l_nError = DowadLoadFile(a_TransactionFileCommand, a_szURL, a_pCommunicationParameters);
                        break;
                    default:
                        break;
                }
            
                l_EndTime = DateTime.Now;
                l_DownloadTime = l_EndTime - l_StartTime;
                
      
                // The time prints as hours:minutes:seconds:milliseconds. For example, 65.25
                // seconds prints as 00:01:05:250.
                Log4cplus.INFO_LogMessage(string.Format("The File {0} successfully {1} ,Total time {2:00}:{3:00}:{4:00}:{5:000}", 
                                                        a_TransactionFileCommand.ActionType.ToString(), a_szURL, l_DownloadTime.Hours, l_DownloadTime.Minutes, l_DownloadTime.Seconds, l_DownloadTime.Milliseconds));
             
            }
            catch (Exception l_Exception)
            {

                l_nError.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_nError.BuildErrorReport());

            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_nError;

        }

        /// <summary>
        /// Streams the GET response into TargetPath and accepts the result only if the written
        /// file's length equals the Content-Length header. On a mismatch the file is deleted and an
        /// error is returned.
        /// </summary>
        protected Error DowadLoadFile( TransactionFileCommand a_TransactionFileCommand, string a_szDownLoadURL, NetworkParameters a_pCommunicationParameters)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_nError = new Error();
            
            HttpWebRequest l_pHttpWebRequest = null;
            HttpWebResponse l_pHttpWebResponse = null;
            IWebProxy l_pWebProxyObject = null;
            ExamineProxyAvailabilityHelper l_pProxyObjectHelper = null;
         
            Stream l_pDataStream = null;
            FileStream l_pLocalFileStream = null;
            string l_szContentLength = null;
            long l_ContentLengthBytes = 0;
            FileInfo l_LocalFile = null;
            
            int l_nDownloadFileTimeOut = 0;
            byte[] l_aBuffer = null;
            int l_nBytesRead = 0;
            int l_BytesTotalRead = 0;
        
            try
            {

                l_nDownloadFileTimeOut = a_TransactionFileCommand.DownloadFileTimeOut;
                l_pHttpWebRequest = (HttpWebRequest)WebRequest.Create(a_szDownLoadURL);
                l_pProxyObjectHelper = new ExamineProxyAvailabilityHelper();
                
                // The proxy comes from the network parameters of the chosen route (RDS or server).
                // If it cannot be built, the request is never sent.
                l_nError = l_pProxyObjectHelper.BuildProxyObjectHelper(a_pCommunicationParameters, ref l_pWebProxyObject);
                if (!l_nError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build proxy object");
                    Log4cplus.DEBUG_LogMessage("Leave");
                    return l_nError;
                }
                l_pHttpWebRequest.Proxy = l_pWebProxyObject;
                l_pHttpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                // Disables keep-alive, so each transfer uses its own connection.
                l_pHttpWebRequest.KeepAlive = false;
                l_pHttpWebRequest.Method = "GET";
                Log4cplus.INFO_LogMessage(string.Format("Download EmbeddedServices,  URL: {0}, Download time out: {1}", a_szDownLoadURL, l_nDownloadFileTimeOut));

                // The buffer is 512 KiB (524288 bytes), shared by the read and write loop below.
                l_aBuffer = new byte[524288];

                // Removes a previous copy at the target path before the new file is created there.
                if (File.Exists(a_TransactionFileCommand.TargetPath))
                {
                    File.Delete(a_TransactionFileCommand.TargetPath);
                }
                
                using (l_pLocalFileStream = new FileStream(a_TransactionFileCommand.TargetPath, FileMode.Create, FileAccess.Write))
                {
                    using (l_pHttpWebResponse = (HttpWebResponse)l_pHttpWebRequest.GetResponse())
                    {
                      
                        using (l_pDataStream = l_pHttpWebResponse.GetResponseStream())
                        {
                                l_szContentLength = l_pHttpWebResponse.GetResponseHeader("Content-Length");
                                // A missing or non-numeric Content-Length ends the download with
                                // an error before any body is read, because the size check at the
                                // end needs that number.
                                if (!long.TryParse(l_szContentLength, out l_ContentLengthBytes))
                                {
                                    l_nError.SetError(0, string.Format("Failed to convert Content-Length buffer into int type: {0}", l_szContentLength));
                                    Log4cplus.ERROR_LogMessage(l_nError.BuildErrorReport());
                                    Log4cplus.DEBUG_LogMessage("Leave");
                                    return l_nError;
                                }
                                do
                                {
                                    // Reads until Read returns 0, the end of the response body.
                                    // Each chunk is written and flushed as soon as it arrives.
                                    l_nBytesRead = l_pDataStream.Read(l_aBuffer, 0, l_aBuffer.Length);
                                    if (l_nBytesRead > 0)
                                    {
                                        l_pLocalFileStream.Write(l_aBuffer, 0, l_nBytesRead);
                                        l_pLocalFileStream.Flush();
                                        l_BytesTotalRead += l_nBytesRead;

                                    }
                                    
                                } while (l_nBytesRead > 0);

                                l_pDataStream.Close();

                           
                        }
                    }
                }

               // This check runs only after all streams are disposed, so the file holds every
               // written byte. Example: header 1048576 and file length 1048000 gives an error and
               // the file is deleted.
               l_LocalFile = new FileInfo(a_TransactionFileCommand.TargetPath);

               if (l_LocalFile.Length != l_ContentLengthBytes)
               {
                   l_nError.SetError(0, string.Format("Failed to Download file {0}, files size are not match : Will not save corrupted files, Expected size {1}, Existing download file size {2}",
                                                        a_szDownLoadURL, l_ContentLengthBytes, l_LocalFile.Length));

                   Log4cplus.ERROR_LogMessage(l_nError.BuildErrorReport());

                   File.Delete(a_TransactionFileCommand.TargetPath);
                   
               }

            }
            catch (Exception l_Exception)
            {

                l_nError.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_nError.BuildErrorReport());

            }
           
            
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_nError;
            
        }

        /// <summary>
        /// Divides by 1024 twice in float arithmetic. For example, 5242880 bytes gives 5.0 MB,
        /// returned through the ref parameter.
        /// </summary>
        protected bool ConvertBytesToMegabytes(long a_Btes, ref double a_MB)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            string l_szErrMsg = null;
            bool l_bRetVal = true;

            try
            {
                a_MB = (a_Btes / 1024f) / 1024f;
            }
            catch (Exception l_Exception)
            {
                l_szErrMsg = string.Format("Download File , Exception: Occurred errCode {0},System Description {1}", Marshal.GetLastWin32Error(), l_Exception.Message);
                Log4cplus.ERROR_LogMessage(l_szErrMsg);
                l_bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;

        }

        /// <summary>
        /// Has the shape of a RemoteCertificateValidationCallback and accepts a certificate only
        /// when the SSL policy reports no errors.
        /// </summary>
        protected bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
        {

            return policyErrors == SslPolicyErrors.None;
            
        }

        /// <summary>
        /// Fetches the server's MD5 signature for a file by downloading "&lt;FileName&gt;.MD5" next
        /// to the target. It returns the trimmed text through the ref parameter and deletes the
        /// local copy.
        /// </summary>
        protected bool DownloadFileSignatureMD5(  AutoResetEvent a_StopEvent, TransactionFileCommand a_pDowLoadFileCommand, ref string a_MD5eSignature)
        {

            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_nError = new Error();
            bool l_bRetVal = true;
            
            try
            {


                TransactionFileCommand l_MD5TransactionFileCommand;
                
                string l_MD5FilePath;
                // Example: FileName "agent.zip" with TargetPath "C:\tmp\agent.zip" downloads
                // "agent.zip.MD5" to "C:\tmp\agent.zip.MD5".
                string l_MD5ServerFileName = a_pDowLoadFileCommand.FileName; 
                l_MD5ServerFileName += ".MD5";
                
                
                
                l_MD5FilePath = Path.Combine(Path.GetDirectoryName(a_pDowLoadFileCommand.TargetPath), l_MD5ServerFileName);
                
                // Builds a second command by hand. It copies the timeout, both network parameter
                // sets and the flipping flag, so the signature takes the same route as the file.
                // The embedded-service and upload fields are cleared.
                l_MD5TransactionFileCommand.FileName = l_MD5ServerFileName;
                l_MD5TransactionFileCommand.TargetPath = l_MD5FilePath;
                l_MD5TransactionFileCommand.DownloadFileRetries = 1;
                l_MD5TransactionFileCommand.DownloadFileTimeOut = a_pDowLoadFileCommand.DownloadFileTimeOut;
                l_MD5TransactionFileCommand.FenbeRexRdsNetworkParameters = a_pDowLoadFileCommand.FenbeRexRdsNetworkParameters;
                l_MD5TransactionFileCommand.FenbeRexServerNetworkParameters = a_pDowLoadFileCommand.FenbeRexServerNetworkParameters;
                l_MD5TransactionFileCommand.UseFlippingMechanism = a_pDowLoadFileCommand.UseFlippingMechanism;
                // Because the action is DownloadFile, the signature download also goes through the
                // random start delay.
                l_MD5TransactionFileCommand.ActionType = TransactionFileCommand.eActionType.DownloadFile;
                l_MD5TransactionFileCommand.ProgressChangedEvent = null;
                l_MD5TransactionFileCommand.UploadUrlParameters = null;
                l_MD5TransactionFileCommand.m_AccountId = null;
                l_MD5TransactionFileCommand.m_EmbeddedServiceData = null;
                l_MD5TransactionFileCommand.EmbeddedServicePlatformType = TransactionFileCommand.eEmbeddedServicePlatformType.win32; 

                Log4cplus.INFO_LogMessage(string.Format("Download File, Info: Starting to download file {0}",   l_MD5TransactionFileCommand.FileName));
                // Calls FlippingFileTransaction directly rather than TransactionFileManager, so
                // there is no retry loop; the retries value of 1 is not used on this path.
                l_nError = FlippingFileTransaction(a_StopEvent, l_MD5TransactionFileCommand);
                if (!l_nError.Success)
                {
                    l_bRetVal = false;
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to download file {0}",   l_MD5TransactionFileCommand.FileName));
                }
                else
                {
                    //Download succeeded
                    Log4cplus.INFO_LogMessage(string.Format("Download File, Info: The file {0} was successfully",   l_MD5TransactionFileCommand.FileName)); 
                    a_MD5eSignature = File.ReadAllText(l_MD5TransactionFileCommand.TargetPath);
                    // Trimming removes surrounding whitespace or newlines from the file, so only
                    // the signature text remains.
                    a_MD5eSignature = a_MD5eSignature.Trim();
                    File.Delete(l_MD5TransactionFileCommand.TargetPath);
                    
                    Log4cplus.INFO_LogMessage(string.Format("File {0} MD5 Signature From Server is {1}", a_pDowLoadFileCommand.FileName, a_MD5eSignature));
                   
                }
                
   
              
            }
            catch (Exception l_Exception)
            {

                string l_szErrMsg = string.Format("Download File, Exception: Occurred errCode {0},System Description {1}", Marshal.GetLastWin32Error(), l_Exception.Message);
                Log4cplus.ERROR_LogMessage(l_szErrMsg);
                l_bRetVal = false;

            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;

        }

        /// <summary>
        /// Hashes the whole file. The digest comes back as 32 lowercase hex characters through the
        /// ref parameter, and false is returned if the file cannot be opened or read.
        /// </summary>
        protected bool GenerateFileSignatureMD5(string a_FilePath, ref string a_MD5eSignatur)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            
            bool l_bRetVal = true;

            MD5 l_pMD5Provider = null;
            FileStream l_pFileStream = null;
            Byte[] l_MD5Array = null;

            try
            {

                using (l_pMD5Provider = MD5.Create())
                using (l_pFileStream = new FileStream(a_FilePath, FileMode.Open, FileAccess.Read))
                {

                l_MD5Array = l_pMD5Provider.ComputeHash(l_pFileStream);
                }
                // BitConverter gives uppercase pairs joined by dashes. For example, bytes 0x0A
                // 0xFF become "0A-FF", and the next line turns that into "0aff".
                a_MD5eSignatur = BitConverter.ToString(l_MD5Array);
                a_MD5eSignatur = a_MD5eSignatur.Replace("-", "").ToLower();


            }
            catch (Exception l_Exception)
            {

                string l_szErrMsg = string.Format("Download File, Exception: Occurred errCode {0},System Description {1}", Marshal.GetLastWin32Error(), l_Exception.Message);
                Log4cplus.ERROR_LogMessage(l_szErrMsg);
                l_bRetVal = false;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;

        }

        /// <summary>
        /// Maps the action type to a URL under the chosen base URL. Types not listed in the switch
        /// leave the result null.
        /// </summary>
        protected string BuildURL(  TransactionFileCommand a_TransactionFileCommand, NetworkParameters a_pCommunicationParameters, bool a_UseRDS)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            
            string l_szEscapedFileName = null;
            string l_szURL = null;

            switch (a_TransactionFileCommand.ActionType)
            {
                case TransactionFileCommand.eActionType.DownloadFile:
                    // The file name is escaped as one data segment. For example, base B and name
                    // "my file.zip" give "B/download/my%20file.zip".
                    l_szEscapedFileName = Uri.EscapeDataString(a_TransactionFileCommand.FileName);
                    l_szURL = string.Format("{0}/download/{1}", a_pCommunicationParameters.URL, l_szEscapedFileName);
                    break;
                case TransactionFileCommand.eActionType.UploadFile:
                    // The upload parameters are appended unescaped, so the caller must supply them
                    // already encoded.
                    l_szURL = string.Format("{0}/{1}", a_pCommunicationParameters.URL, a_TransactionFileCommand.UploadUrlParameters);
                    break;
                case TransactionFileCommand.eActionType.eDownloadEmbeddedServices:
                    // RDS and server differ only in the endpoint name. Every query value (account,
                    // service name, version, platform) is escaped, and the platform is the enum
                    // member's name, for example win32.
                    if (a_UseRDS)
                    {
                        l_szEscapedFileName = string.Format("rdsgetEmbeddedServicesInstallation?accountId={0}&embeddedServiceType={1}&embeddedServiceVersion={2}&embeddedServiceOs={3}",
                            Uri.EscapeDataString(a_TransactionFileCommand.m_AccountId),Uri.EscapeDataString(a_TransactionFileCommand.m_EmbeddedServiceData.Name),Uri.EscapeDataString(a_TransactionFileCommand.m_EmbeddedServiceData.EmbeddedServiceVersion),
                            Uri.EscapeDataString(a_TransactionFileCommand.EmbeddedServicePlatformType.ToString()));
                    }
                    else {
                        l_szEscapedFileName = string.Format("getEmbeddedServicesInstallation?accountId={0}&embeddedServiceType={1}&embeddedServiceVersion={2}&embeddedServiceOs={3}",
                            Uri.EscapeDataString(a_TransactionFileCommand.m_AccountId), Uri.EscapeDataString(a_TransactionFileCommand.m_EmbeddedServiceData.Name), Uri.EscapeDataString(a_TransactionFileCommand.m_EmbeddedServiceData.EmbeddedServiceVersion),
                            Uri.EscapeDataString(a_TransactionFileCommand.EmbeddedServicePlatformType.ToString()));
                    }
                    l_szURL = string.Format("{0}/{1}", a_pCommunicationParameters.URL, l_szEscapedFileName);
                    break;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_szURL;


        }

        /// <summary>
        /// POSTs the file at TargetPath to the URL as the raw request body, reporting progress as
        /// it goes, and then logs the server's response text.
        /// </summary>
        protected Error UploadFile(  TransactionFileCommand a_TransactionFileCommand, string a_szUploadURL, NetworkParameters a_pCommunicationParameters, AutoResetEvent a_StopEvent)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_nError = new Error();
            
            HttpWebRequest l_pHttpWebRequest = null;
            HttpWebResponse l_pHttpWebResponse = null;
            IWebProxy l_pWebProxyObject = null;
            ExamineProxyAvailabilityHelper l_pProxyObjectHelper = null;
          
            Stream l_pDataStream = null;
            FileStream l_pLocalFileStream = null;
            StreamReader l_pStreamReader = null;

            int l_nUploadFileTimeOut = 0;
            byte[] l_aBuffer = null;
            int l_nBytesRead = 0;
            int l_BytesTotalRead = 0;
            
            double l_Percentage = 0;


            try
            {

                l_nUploadFileTimeOut = a_TransactionFileCommand.DownloadFileTimeOut;
                l_pHttpWebRequest = (HttpWebRequest)WebRequest.Create(a_szUploadURL);
                l_pProxyObjectHelper = new ExamineProxyAvailabilityHelper();

              

                l_nError = l_pProxyObjectHelper.BuildProxyObjectHelper(a_pCommunicationParameters, ref l_pWebProxyObject);
                if (!l_nError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to build proxy object");
                    Log4cplus.DEBUG_LogMessage("Leave");
                    return l_nError;
                }
                l_pHttpWebRequest.Proxy = l_pWebProxyObject;
                l_pHttpWebRequest.Credentials = CredentialCache.DefaultCredentials;
                l_pHttpWebRequest.KeepAlive = false;
                // The length is set from the file size before the request stream is opened,
                // because HttpWebRequest expects exactly that many bytes on the stream.
                l_pHttpWebRequest.ContentLength = new FileInfo(a_TransactionFileCommand.TargetPath).Length;
                l_pHttpWebRequest.Method = "POST";
                Log4cplus.Persistent_LogMessage(string.Format("Upload file, URL: {0}, File Path: {1} file size {2} ,Time out: {3}", a_szUploadURL, a_TransactionFileCommand.TargetPath, l_pHttpWebRequest.ContentLength, l_nUploadFileTimeOut));

                l_aBuffer = new byte[524288];

               
                using (l_pLocalFileStream = new FileStream(a_TransactionFileCommand.TargetPath, FileMode.Open, FileAccess.Read))
                {

                    using (l_pDataStream = l_pHttpWebRequest.GetRequestStream())
                    {
                        do
                        {
                            l_nBytesRead = l_pLocalFileStream.Read(l_aBuffer, 0, l_aBuffer.Length);
                            if (l_nBytesRead > 0)
                            {
                                l_pDataStream.Write(l_aBuffer, 0, l_nBytesRead);
                                l_pDataStream.Flush();
                                l_BytesTotalRead += l_nBytesRead;
                                l_Percentage = 0;
                                
                                // The percentage is computed as a double. Example: a 1048576-byte
                                // file sent in 524288-byte chunks reports 50 and then 100. An
                                // empty file never enters this branch, so there is no division by
                                // zero.
                                l_Percentage = (double)l_BytesTotalRead / (double)l_pHttpWebRequest.ContentLength;
                            
                                l_Percentage = l_Percentage * 100;

                                Log4cplus.INFO_LogMessage(string.Format("Upload {0} out of {1} {2}%", l_BytesTotalRead, l_pHttpWebRequest.ContentLength, l_Percentage));
                               
                                if (a_TransactionFileCommand.ProgressChangedEvent != null)
                                {
                                    // The callback is optional and runs on the uploading thread
                                    // after each chunk.
                                    a_TransactionFileCommand.ProgressChangedEvent(l_Percentage);
                                }

                            }

                            
                        } while (l_nBytesRead > 0);

                        l_pDataStream.Close();

                    }

              

                }



                // The response is requested only after the request stream is closed, which
                // completes the body. An HTTP error status raises an exception that is caught
                // below.
                using (l_pHttpWebResponse = (HttpWebResponse)l_pHttpWebRequest.GetResponse())
                {
                    using (l_pDataStream = l_pHttpWebResponse.GetResponseStream())
                    {
                        using (l_pStreamReader = new StreamReader(l_pDataStream))
                        {
                            Log4cplus.Persistent_LogMessage(string.Format("Upload completed,Server response: {0}", l_pStreamReader.ReadToEnd()));
                        }
                    }
                }

            }
            catch (Exception l_Exception)
            {

                l_nError.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_nError.BuildErrorReport());

            }
            
           




            
            
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_nError;

        }

        /// <summary>
        /// Completion handler for an asynchronous WebClient upload. It expects UserState to be an
        /// object array with an AutoResetEvent at [0] and a slot for the Error at [1].
        /// </summary>
        void l_pWebClient_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_nError = new Error();
            AutoResetEvent l_pAutoResetEvent = null;
            object[] l_aUserState = null;

            try
            {

                l_aUserState = (object[])e.UserState;

                if (e.Error != null)
                {
                    l_nError.SetError(e.Error);
                    Log4cplus.ERROR_LogMessage(l_nError.BuildErrorReport());

                }

                // The result is stored before the event is set, so a thread woken by Set already
                // sees it. If no error was reported, the stored Error is the fresh one.
                l_aUserState[1] = l_nError;
                l_pAutoResetEvent = (AutoResetEvent)l_aUserState[0];
                // If UserState does not have the expected shape, a cast above throws first and the
                // event is never set.
                l_pAutoResetEvent.Set();


            }
            catch (Exception l_Exception)
            {

                l_nError.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_nError.BuildErrorReport());

            }

            Log4cplus.DEBUG_LogMessage("Leave");

        }

    }



}
