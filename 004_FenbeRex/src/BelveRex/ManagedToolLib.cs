using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.BelveRex
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// Small shared tools: TLS setting, agent state from the configuration, XML (de)serialization
    /// of pipe and notification objects (UTF-16), and string checks.
    /// </summary>
    public class ManagedToolLib
    {
        public static void SetSecurityProtocol()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
            }
            catch (Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Failed to set security protocol, System Description {0}", l_Exception.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// DisableAgent "Y", "1" or "YES" (any case) means disabled.
        /// </summary>
        public static bool IsAgentDisabled()
        {
            string l_szDisableAgent = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent;
            l_szDisableAgent = (l_szDisableAgent ?? string.Empty).ToUpper();
            return (l_szDisableAgent == "Y" || l_szDisableAgent == "1" || l_szDisableAgent == "YES");
        }

        public static string GetAgentVersion()
        {
            return CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;
        }

        public bool BuildLogInInformationforLog(ref string a_szInformation)
        {
            bool l_bRetVal = true;
            try
            {
                Process l_pProcess = Process.GetCurrentProcess();
                Assembly l_pAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                a_szInformation = string.Format("Process: {0} (id {1})\nVersion: {2}\nMachine: {3}\nUser: {4}\nOS: {5}\nCLR: {6}\n",
                    l_pProcess.ProcessName, l_pProcess.Id, l_pAssembly.GetName().Version, Environment.MachineName,
                    Environment.UserName, Environment.OSVersion, Environment.Version);
            }
            catch (Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Failed to build log in information, System Description {0}", l_Exception.Message));
                l_bRetVal = false;
            }
            return l_bRetVal;
        }

        /// <summary>
        /// Serializes a_Object as a_Type into UTF-16 XML bytes (with the FF FE mark).
        /// </summary>
        public static Error SerializeObjectToByteArray<T>(ref byte[] a_pData, T a_Object, Type a_Type)
        {
            Error l_Error = new Error();
            try
            {
                using (MemoryStream l_pStream = new MemoryStream())
                {
                    using (XmlWriter l_pWriter = XmlWriter.Create(l_pStream, new XmlWriterSettings { Encoding = Encoding.Unicode }))
                    {
                        new XmlSerializer(a_Type).Serialize(l_pWriter, a_Object);
                    }
                    a_pData = l_pStream.ToArray();
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            return l_Error;
        }

        public static Error DeSerializeByteArrayToObject<T>(byte[] a_pData, Type a_Type, ref T a_Object)
        {
            Error l_Error = new Error();
            try
            {
                using (XmlReader l_pReader = XmlReader.Create(new MemoryStream(a_pData), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    a_Object = (T)new XmlSerializer(a_Type).Deserialize(l_pReader);
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            return l_Error;
        }

        /// <summary>
        /// Throws when the string is not XML of type T.
        /// </summary>
        public static T DeSerializeStringToObject<T>(string a_szXml)
        {
            using (XmlReader l_pReader = XmlReader.Create(new StringReader(a_szXml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(l_pReader);
            }
        }

        /// <summary>
        /// Turns every line break in the text (CR LF, LF, or an escaped "\n") into Environment.NewLine.
        /// </summary>
        public static bool BreakLinesInString(string a_szText, ref string a_szResult)
        {
            if (a_szText == null)
            {
                a_szResult = null;
                return true;
            }
            a_szResult = a_szText.Replace("\r\n", "\n").Replace("\\n", "\n").Replace("\n", Environment.NewLine);
            return true;
        }

        /// <summary>
        /// a_bIsMacAddress tells whether the string is six hex pairs joined by a_szSeparator.
        /// Returns false only if the check itself fails.
        /// </summary>
        public bool VerifyStringAsMacAddress(string a_szString, string a_szSeparator, ref bool a_bIsMacAddress)
        {
            bool l_bRetVal = true;
            try
            {
                string l_szSeparator = Regex.Escape(a_szSeparator ?? string.Empty);
                a_bIsMacAddress = !string.IsNullOrEmpty(a_szString) &&
                    Regex.IsMatch(a_szString, string.Format("^[0-9A-Fa-f]{{2}}({0}[0-9A-Fa-f]{{2}}){{5}}$", l_szSeparator));
            }
            catch (Exception l_Exception)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Failed to verify mac address, System Description {0}", l_Exception.Message));
                l_bRetVal = false;
            }
            return l_bRetVal;
        }
    }
}
