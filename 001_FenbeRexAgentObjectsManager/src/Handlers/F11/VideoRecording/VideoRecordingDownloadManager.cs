/*
 * Fetches a VideoEncoder.zip package from the server on a background thread, unpacks it and checks
 * that VideoEncoder.exe now sits beside the running assembly, retrying at a fixed interval until
 * the executable is present or a stop is requested. AsynchronousDownloadVideoEncoder stops any
 * earlier worker and then starts Run, which loops over DownloadVideoEncoderUtilities. That method
 * builds a download command, reports deployment failures to the server's activity log and removes
 * the zip on every path. Stop, the worker and the transfer call share m_StopFlag and m_StopEvent,
 * so Stop can both end the loop and cut a retry wait short. IsNeedToDownloadVideoEncoder is the
 * only place that sets the ready flag.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using FenbeRex.BelveRex;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.TransactionFileHelper;

namespace FenbeRex.AgentObjectsManager.Handlers.F11.VideoRecording
{
    internal class VideoRecordingDownloadManager
    {
        #region Constants

        /// <summary>
        /// Prefix of each deployment activity-log message built below, giving for example "Enable
        /// Video Ticket failed - &lt;description&gt;".
        /// </summary>
        protected const string VIDEO_TICKET__ACTIVITY_LOG_DEPLOYMENT_MSG = "Enable Video Ticket";

        #endregion

        #region Dtat Members

        /// <summary>
        /// Handler passed along with each activity-log report sent to the server.
        /// </summary>
        protected Handler m_Handler;
        /// <summary>
        /// Set true only by IsNeedToDownloadVideoEncoder once VideoEncoder.exe is found, and
        /// nothing here sets it back to false. After that, any later worker leaves its loop after a
        /// single pass.
        /// </summary>
        protected bool m_IsVideoEncoderReadyToUse;
        protected Thread m_DownloadThread;
        /// <summary>
        /// Created fresh for each worker. Stop signals it to end the retry wait early, and it is
        /// also handed to the transfer call.
        /// </summary>
        protected AutoResetEvent m_StopEvent;
        protected TimeSpan m_DownloadInterval;
        /// <summary>
        /// Checked by Run both before it waits and in its loop condition. Stop sets it before
        /// signalling, so a worker it wakes sees the flag.
        /// </summary>
        protected bool m_StopFlag;

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the handler; no thread exists until AsynchronousDownloadVideoEncoder is
        /// called.
        /// </summary>
        public VideoRecordingDownloadManager(Handler a_Handler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_Handler = a_Handler;

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion

        #region Public Methodes


        public Error AsynchronousDownloadVideoEncoder(TimeSpan a_DownloadInterval)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();

            try
            {
                // Stop joins any earlier worker before the thread and event fields are replaced.
                // It also sets m_StopFlag, which is why the flag is cleared right after.
                Stop();

                m_StopFlag = false;
                // The event starts non-signalled, so the first retry wait lasts the whole
                // interval.
                m_StopEvent = new AutoResetEvent(false);
                m_DownloadThread = new Thread(Run);
                // Assigned before Start so that Run reads the new interval.
                m_DownloadInterval = a_DownloadInterval;
                m_DownloadThread.Start();
            }
            catch (Exception l_Exception)
            {
                // A failure to create or start the thread is returned as the Error rather than
                // thrown.
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
        
        public bool IsNeedToDownloadVideoEncoder()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            bool l_IsNeedToDownloadVideoEncoder = true;
            
            try
            {
                // Looks in the running assembly's folder, the same folder the zip is downloaded
                // into and then removed from.
                if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VideoEncoder.exe")))
                {
                    m_IsVideoEncoderReadyToUse = true;
                    l_IsNeedToDownloadVideoEncoder = false;
                    Log4cplus.Persistent_LogMessage("The video encoder file exists and ready to use");
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                // Any exception, such as a bad path, counts as "needs download", so the caller
                // keeps trying rather than assuming the encoder exists.
                l_IsNeedToDownloadVideoEncoder = true;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_IsNeedToDownloadVideoEncoder;
        }

        #endregion

        #region Private Methodes

        /// <summary>
        /// Worker body. Each pass makes one download attempt; on failure it waits
        /// m_DownloadInterval on m_StopEvent. For a 6-hour interval, WaitOne gets 21,600,000 ms and
        /// returns early when Stop signals.
        /// </summary>
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            DateTime l_DateTime = DateTime.MinValue;
            
            try
            {
                do
                {
                    l_Error = DownloadVideoEncoderUtilities();
                    if (!l_Error.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to download video encoder utilities");
                        // The wait is skipped once a stop is requested, so Stop's Join is not held
                        // up by it.
                        if (!m_StopFlag)
                        {
                            l_DateTime = DateTime.Now;
                            l_DateTime += m_DownloadInterval;
                            Log4cplus.ERROR_LogMessage(string.Format("Try to download the video encoder utilities in {0} Hours Date: {1} {2}", m_DownloadInterval.Hours, l_DateTime.ToShortDateString(), l_DateTime.ToLongTimeString()));
                            // Convert.ToInt32 throws OverflowException for intervals longer than
                            // int.MaxValue ms (about 24.8 days). The catch below then logs it and
                            // the worker ends.
                            m_StopEvent.WaitOne(Convert.ToInt32(m_DownloadInterval.TotalMilliseconds));
                        }
                    }

                } while (!m_StopFlag && !m_IsVideoEncoderReadyToUse);
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// One download attempt: it builds the command, calls the transfer manager with the stop
        /// event and unzips on success. It then checks for the executable through
        /// IsNeedToDownloadVideoEncoder, which also sets the ready flag. The returned Error is the
        /// last one produced along that path.
        /// </summary>
        protected Error DownloadVideoEncoderUtilities()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            string l_VideoEncoderZipFilePath = null;
            TransactionFileCommand l_TransactionFileCommand;
            AgentConfig l_AgentConfig = null;
            string l_ActivityLogMessage = null;
            
            try
            {
                Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VideoEncoder.exe");
                l_VideoEncoderZipFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VideoEncoder.zip");
                ITransactionFileInterface l_ITransactionFileInterface = CSingleton<TransactionFileFactory>.CreateInstance().CreateInstance();
                l_AgentConfig = CSingleton<AgentConfig>.CreateInstance();
                l_TransactionFileCommand.FileName = "VideoEncoder.zip";
                l_TransactionFileCommand.TargetPath = l_VideoEncoderZipFilePath;
                l_TransactionFileCommand.UseFlippingMechanism = true;
                // Retry count, timeout and both network parameter sets all come from the HTTP
                // section of the AgentConfig singleton.
                l_TransactionFileCommand.DownloadFileRetries = l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileRetries;
                l_TransactionFileCommand.DownloadFileTimeOut = l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.DownloadFileTimeOut;
                l_TransactionFileCommand.FenbeRexServerNetworkParameters = l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexServerNetworkParameters;
                l_TransactionFileCommand.FenbeRexRdsNetworkParameters = l_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.FenbeRexRdsNetworkParameters;
                l_TransactionFileCommand.ActionType = TransactionFileCommand.eActionType.DownloadFile;
                l_TransactionFileCommand.ProgressChangedEvent = null;
                l_TransactionFileCommand.UploadUrlParameters = null;
                l_TransactionFileCommand.m_AccountId = null;
                l_TransactionFileCommand.m_EmbeddedServiceData = null;
                l_TransactionFileCommand.EmbeddedServicePlatformType = TransactionFileCommand.eEmbeddedServicePlatformType.eVIDEO_ENCODER;

                // m_StopEvent is passed so that the transfer receives the same event that Stop
                // signals.
                l_Error = l_ITransactionFileInterface.TransactionFileManager(m_StopEvent, l_TransactionFileCommand);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to Download the video encoder file");
                    // A SHA256 checksum failure gets its own activity-log wording; every other
                    // download failure reports the error description.
                    if (l_Error.FenbeRexError == eSAEnumerationsError.SAHW_ERR_SHA256)
                    {
                        l_ActivityLogMessage = string.Format("{0} failed - {1} failed SHA256 checksum test - file deleted.", VIDEO_TICKET__ACTIVITY_LOG_DEPLOYMENT_MSG, "VideoEncoder.zip");
                    }
                    else
                    {
                        l_ActivityLogMessage = string.Format("{0} failed - {1}", VIDEO_TICKET__ACTIVITY_LOG_DEPLOYMENT_MSG, l_Error.FenbeRexErrorDescription);
                    }
                }
                else
                {
                    // Unzip failures are only logged locally; no activity-log message is set for
                    // them.
                    l_Error = FenbeRexHandlers.ZipHelper.UnzipFile(l_VideoEncoderZipFilePath);
                    if (!l_Error.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to Unzip File {0}", l_VideoEncoderZipFilePath));
                    }
                    else
                    {
                        // A successful unzip is not enough: if the executable is still missing, an
                        // error text is set on the result and logged.
                        if (IsNeedToDownloadVideoEncoder())
                        {
                            l_Error.SetError(0, "Failed to download the video encoder file, the video ticket is disable");
                            Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                        }
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                // The exception report also becomes the activity-log message, so it is sent to the
                // server as well.
                l_ActivityLogMessage = l_Error.BuildErrorReport();
                Log4cplus.ERROR_LogMessage(l_ActivityLogMessage);
            }
            finally
            {
                try
                {
                    // Only download failures and exceptions set a message, so successful runs and
                    // unzip failures send nothing.
                    if (!String.IsNullOrEmpty(l_ActivityLogMessage))
                    {
                        if (!FenbeRexHandlers.AgentActionsHelper.SendActivityLog(m_Handler, "Deployment", l_ActivityLogMessage, null))
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to send Activity Log to the server the message is: {0}", l_ActivityLogMessage));
                        }
                        else
                        {
                            Log4cplus.INFO_LogMessage(string.Format("The Activity Log was sent, the message is: {0}", l_ActivityLogMessage));
                        }
                    }

                    // The zip is removed after success and after failure alike.
                    if (File.Exists(l_VideoEncoderZipFilePath))
                    {
                        File.Delete(l_VideoEncoderZipFilePath);
                    }
                }
                catch (Exception l_Exception)
                {
                    // Errors while reporting or deleting are logged and not passed on, so they
                    // never change the returned result.
                    Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred,  System Error code {0}, Sysyetm Description {1}", Marshal.GetLastWin32Error(), l_Exception.Message));
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
        #endregion

        #region Properties

        /// <summary>
        /// True once any IsNeedToDownloadVideoEncoder call has found the executable.
        /// </summary>
        public bool VideoEncoderReadyToUse
        {
            get
            {
                return m_IsVideoEncoderReadyToUse;
            }
        }

        #endregion

        #region Public Methodes

        /// <summary>
        /// Sets the flag and signals the event so Run leaves its wait. It then joins any download
        /// thread that is still alive, whether running or waiting out the interval.
        /// </summary>
        public Error Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();

            try
            {

                m_StopFlag = true;

                // Null only before the first AsynchronousDownloadVideoEncoder call.
                if (m_StopEvent != null)
                {
                    m_StopEvent.Set();
                }

                if (m_DownloadThread != null && m_DownloadThread.IsAlive)
                {
                    // Join has no timeout, so Stop blocks until the current transfer attempt
                    // returns.
                    m_DownloadThread.Join();
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        #endregion
    }
}
