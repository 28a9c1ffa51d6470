/*
 * Holds the video-ticket settings for one handler section of the agent configuration, starting
 * from built-in defaults. ReadVideoRecordingSettingsFromConfigFile reads the enabled flag first.
 * Only when the ticket is enabled does it go on to read bitrate, maximum length, encoder download
 * interval and encoder name, falling back to a default for any value it cannot read. Read-only
 * properties expose the results.
 */
using System;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;

namespace FenbeRex.AgentObjectsManager.Handlers.F11.VideoRecording
{
    internal class VideoRecordingSettings
    {
        #region Constants

        /// <summary>
        /// Property names looked up in the handler's configuration section, each paired with the
        /// default used when the lookup fails.
        /// </summary>
        protected const string VIDEO_RECORDING_HANDLER_ENABLED_PROPERTY = "EnabledVideoTickete";
        protected const string VIDEO_RECORDING_HANDLER_BITRATE_PROPERTY = "Bitrate";
        protected const string VIDEO_RECORDING_HANDLER_BITRATE_DEFAULT_VALUE = "512k";
        protected const string VIDEO_RECORDING_HANDLER_MAX_LENGTH_PROPERTY = "MaxLength";
        protected const int VIDEO_RECORDING_HANDLER_MAX_LENGTH_DEFAULT_VALUE = 60;
        protected const string VIDEO_RECORDING_HANDLER_VIDEO_ENCODER_DOWNLOAD_INTERVAL_PROPERTY = "VideoEncoderDownloadInterval";
        /// <summary>
        /// Counted in hours; converted to a TimeSpan after reading.
        /// </summary>
        protected const int VIDEO_RECORDING_HANDLER_VIDEO_ENCODER_DOWNLOAD_INTERVAL_DEFAULT_VALUE = 6;
        protected const string VIDEO_RECORDING_HANDLER_ENCODED_PROPERTY = "Encoded";
        protected const string VIDEO_RECORDING_HANDLER_ENCODED_DEFAULT_VALUE = "libx264";

        #endregion

        #region Data Members

        protected bool m_EnabledVideoTicket;
        protected string m_EncodedName;
        protected string m_BitRate;
        protected int m_MaxLength;
        protected TimeSpan m_VideoEncoderDownloadInterval;

        #endregion

        #region Constructor (s)

        /// <summary>
        /// These literals equal the default constants. A disabled ticket therefore keeps them:
        /// disabled, libx264, 512k, 60 and six hours.
        /// </summary>
        public VideoRecordingSettings()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            
            m_EnabledVideoTicket = false;
            m_EncodedName = "libx264";
            m_BitRate = "512k";
            m_MaxLength = 60;
            m_VideoEncoderDownloadInterval = TimeSpan.FromHours(6);

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion

        /// <summary>
        /// Returns success even when single values fall back to defaults, because each fallback
        /// calls Reset on the Error; only an exception yields a failed result. When the ticket is
        /// disabled, the other fields are left untouched, so they keep their constructor defaults
        /// or values from an earlier call.
        /// </summary>
        public Error ReadVideoRecordingSettingsFromConfigFile(string a_HandlerName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            AgentConfig l_AgentConfig = null;
            int l_Hours = 0;
            
            try
            {
                l_AgentConfig = CSingleton<AgentConfig>.CreateInstance();
                l_Error = ReadEnabledProperty(l_AgentConfig, a_HandlerName);
                if (!l_Error.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to read enabled property");
                }
                else
                {
                    if (!m_EnabledVideoTicket)
                    {
                        Log4cplus.Persistent_LogMessage("The video ticket is disable");
                    }
                    else
                    {
                        Log4cplus.Persistent_LogMessage("The video ticket is enabled");
                        // m_BitRate is passed by ref, so the helper writes straight into the
                        // field; on failure it is set back to the default.
                        l_Error = ConfigurationHelper.GetPropertiesValue(l_AgentConfig, a_HandlerName, VIDEO_RECORDING_HANDLER_BITRATE_PROPERTY, ref m_BitRate);
                        if (!l_Error.Success)
                        {
                            Log4cplus.WARN_LogMessage(string.Format("Failed to read properties value {0}, from Handler {1} Use Default value {2}", VIDEO_RECORDING_HANDLER_BITRATE_PROPERTY, a_HandlerName, VIDEO_RECORDING_HANDLER_BITRATE_DEFAULT_VALUE));
                            l_Error.Reset();
                            m_BitRate = VIDEO_RECORDING_HANDLER_BITRATE_DEFAULT_VALUE;
                        }

                        // The default constant is passed as the fallback argument of
                        // GetPropertiesValueAsNumber.
                        m_MaxLength = ConfigurationHelper.GetPropertiesValueAsNumber(l_AgentConfig, a_HandlerName, VIDEO_RECORDING_HANDLER_MAX_LENGTH_PROPERTY, VIDEO_RECORDING_HANDLER_MAX_LENGTH_DEFAULT_VALUE);
                        l_Hours = ConfigurationHelper.GetPropertiesValueAsNumber(l_AgentConfig, a_HandlerName, VIDEO_RECORDING_HANDLER_VIDEO_ENCODER_DOWNLOAD_INTERVAL_PROPERTY, VIDEO_RECORDING_HANDLER_VIDEO_ENCODER_DOWNLOAD_INTERVAL_DEFAULT_VALUE);
                        // For example, a configured 12 gives a 12-hour interval, and 0 gives
                        // TimeSpan.Zero.
                        m_VideoEncoderDownloadInterval = TimeSpan.FromHours(l_Hours);

                        l_Error = ConfigurationHelper.GetPropertiesValue(l_AgentConfig, a_HandlerName, VIDEO_RECORDING_HANDLER_ENCODED_PROPERTY, ref m_EncodedName);
                        if (!l_Error.Success)
                        {
                            Log4cplus.WARN_LogMessage(string.Format("Failed to read properties value {0}, from Handler {1} Use Default value {2}", VIDEO_RECORDING_HANDLER_ENCODED_PROPERTY, a_HandlerName, VIDEO_RECORDING_HANDLER_ENCODED_DEFAULT_VALUE));
                            l_Error.Reset();
                            m_EncodedName = VIDEO_RECORDING_HANDLER_ENCODED_DEFAULT_VALUE;
                        }

                        // Covers a read that succeeded but returned an empty value, which the
                        // failure branch above does not catch.
                        if (string.IsNullOrEmpty(m_EncodedName))
                        {
                            Log4cplus.WARN_LogMessage(string.Format("The properties {0} have no value, Use Default value {1}", VIDEO_RECORDING_HANDLER_ENCODED_PROPERTY, VIDEO_RECORDING_HANDLER_ENCODED_DEFAULT_VALUE));
                            m_EncodedName = VIDEO_RECORDING_HANDLER_ENCODED_DEFAULT_VALUE;
                        }
                    }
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

        /// <summary>
        /// Only the exact string "1" enables the ticket; "true", "yes" or " 1" all leave it
        /// disabled. A failed read is reset to success with the ticket disabled, so this returns an
        /// error only after an exception.
        /// </summary>
        protected Error ReadEnabledProperty(AgentConfig a_AgentConfig, string a_HandlerName)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = new Error();
            string l_PropertiesValue = null;

            try
            {
                l_Error = ConfigurationHelper.GetPropertiesValue(a_AgentConfig, a_HandlerName, VIDEO_RECORDING_HANDLER_ENABLED_PROPERTY, ref l_PropertiesValue);
                if (!l_Error.Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Failed to read properties value {0}, from Handler {1} Use Default value {2}", VIDEO_RECORDING_HANDLER_ENABLED_PROPERTY, a_HandlerName, bool.FalseString));
                    l_Error.Reset();
                    m_EnabledVideoTicket = false;
                }
                else if (string.IsNullOrEmpty(l_PropertiesValue))
                {
                    Log4cplus.WARN_LogMessage(string.Format("The properties {0} have no value, Use Default value {1}", VIDEO_RECORDING_HANDLER_ENABLED_PROPERTY, bool.FalseString));
                    m_EnabledVideoTicket = false;
                }
                else
                {
                    if (l_PropertiesValue == "1")
                    {
                        m_EnabledVideoTicket = true;
                    }
                    else
                    {
                        m_EnabledVideoTicket = false;
                    }
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                m_EnabledVideoTicket = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }

        #region Properties

        public bool EnabledVideoTicket
        {
            get
            {
                return m_EnabledVideoTicket;
            }
        }

        public string EncodedName
        {
            get
            {
                return m_EncodedName;
            }
        }

        public string BitRate
        {
            get
            {
                return m_BitRate;
            }
        }

        public int MaxLength
        {
            get
            {
                return m_MaxLength;
            }
        }

        /// <summary>
        /// Updated only when the ticket is enabled; otherwise it keeps its earlier value, six hours
        /// unless a previous call changed it.
        /// </summary>
        public TimeSpan VideoEncoderDownloadInterval
        {
            get 
            {
                return m_VideoEncoderDownloadInterval;
            }
        }

        #endregion

    }
}
