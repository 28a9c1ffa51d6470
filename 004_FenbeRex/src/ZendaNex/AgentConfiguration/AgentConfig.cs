using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex.AgentConfiguration
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// The agent configuration (Configuration\AgentConfigurationFile.xml beside the executable).
    /// Every process reads and writes the file only while it holds the machine-wide mutex
    /// ApplicationDefinitions.GLOBAL_MUTEX_NAME.
    /// </summary>
    [XmlRoot("AgentConfig")]
    public class AgentConfig
    {
        [XmlElement("AgentCommunicationConfig")]
        public AgentCommunicationConfig m_AgentCommunication = new AgentCommunicationConfig();

        [XmlArray("Devices"), XmlArrayItem("Device")]
        public List<DeviceConfig> Devices = new List<DeviceConfig>();

        [XmlArray("Handlers"), XmlArrayItem("Handler")]
        public List<HandlerConfig> Handlers = new List<HandlerConfig>();

        private static readonly XmlSerializer m_Serializer = new XmlSerializer(typeof(AgentConfig));

        /// <summary>
        /// The file this object was last loaded from; FlushConfig() writes back there.
        /// </summary>
        private string m_szFilePath;

        public AgentConfig()
        {
        }

        /// <summary>
        /// Full path of the configuration file beside the running executable.
        /// </summary>
        public static string GetFilePath()
        {
            string szFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            return Path.Combine(szFolder, ApplicationDefinitions.FENBEREX_CONFIGURATION_FILE_PATH.Replace('\\', Path.DirectorySeparatorChar));
        }

        public Error LoadConf()
        {
            return LoadConf(GetFilePath());
        }

        /// <summary>
        /// Replaces the settings of this object with those of the given file.
        /// </summary>
        public Error LoadConf(string a_szFilePath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = new Error();

            try
            {
                AgentConfig oLoaded = null;

                oError = RunUnderFileMutex(delegate ()
                {
                    using (FileStream oStream = new FileStream(a_szFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        oLoaded = (AgentConfig)m_Serializer.Deserialize(oStream);
                    }
                });

                if (oError.Success)
                {
                    m_AgentCommunication = oLoaded.m_AgentCommunication;
                    Devices = oLoaded.Devices;
                    Handlers = oLoaded.Handlers;
                    m_szFilePath = a_szFilePath;
                }
            }
            catch (Exception oEx)
            {
                oError.SetError(oEx);
            }

            if (!oError.Success)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to load the agent configuration {0}: {1}", a_szFilePath, oError.BuildErrorReport()));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// Writes to the file last loaded, or to GetFilePath() when nothing was loaded.
        /// </summary>
        public Error FlushConfig()
        {
            return FlushConfig(m_szFilePath ?? GetFilePath());
        }

        /// <summary>
        /// Writes this object to the given file, replacing its content.
        /// </summary>
        public Error FlushConfig(string a_szFilePath)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error oError = new Error();

            try
            {
                // Serialised first, so a failure never leaves a half-written file.
                MemoryStream oBuffer = new MemoryStream();
                m_Serializer.Serialize(oBuffer, this);

                oError = RunUnderFileMutex(delegate ()
                {
                    File.WriteAllBytes(a_szFilePath, oBuffer.ToArray());
                });
            }
            catch (Exception oEx)
            {
                oError.SetError(oEx);
            }

            if (!oError.Success)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to write the agent configuration {0}: {1}", a_szFilePath, oError.BuildErrorReport()));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return oError;
        }

        /// <summary>
        /// Runs the file access while holding the configuration mutex, waiting at most
        /// AGENT_CONFIG_FILE_MUTEX_WAIT_TIME_OUT for it.
        /// </summary>
        private static Error RunUnderFileMutex(Action a_FileAccess)
        {
            Error oError = new Error();

            using (Mutex oMutex = new Mutex(false, ApplicationDefinitions.GLOBAL_MUTEX_NAME))
            {
                bool bOwned = false;

                try
                {
                    try
                    {
                        bOwned = oMutex.WaitOne(ApplicationDefinitions.AGENT_CONFIG_FILE_MUTEX_WAIT_TIME_OUT);
                    }
                    catch (AbandonedMutexException)
                    {
                        // The previous owner died without releasing it; the mutex is now ours.
                        bOwned = true;
                    }

                    if (!bOwned)
                    {
                        oError.SetError(0, string.Format("Timed out waiting for mutex {0}", ApplicationDefinitions.GLOBAL_MUTEX_NAME));
                    }
                    else
                    {
                        a_FileAccess();
                    }
                }
                catch (Exception oEx)
                {
                    oError.SetError(oEx);
                }
                finally
                {
                    if (bOwned)
                    {
                        oMutex.ReleaseMutex();
                    }
                }
            }

            return oError;
        }
    }
}
