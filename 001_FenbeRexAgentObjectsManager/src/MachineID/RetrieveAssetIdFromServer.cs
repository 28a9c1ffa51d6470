using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

using FenbeRex.BelveRex;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;

namespace FenbeRex.AgentObjectsManager.MachineID
{
    /// <summary>
    /// The asset id the agent is known by. Init asks the server once, synchronously (the post
    /// queue is not started yet): it posts the getGenerateAssetId document describing this machine
    /// and the reply text is the id. When the server gives none, the locally generated id of
    /// MachineIDEngine is used. The id is kept for the life of the process and saved as the value
    /// of the configured MachineID method, where MachineIDEngine and the uninstaller read it.
    /// </summary>
    public class RetrieveAssetIdFromServer : IMachineID
    {
        private const string GENERATE_ASSET_ID_SERVLET_NAME = "getGenerateAssetId";
        private string m_szMachineID = string.Empty;

        public eSAEnumerationsError Init(IPostToServerMsgQ a_PostToServerMsgQ)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eResult = eSAEnumerationsError.SAHW_NO_ERR;
            try
            {
                if (string.IsNullOrEmpty(m_szMachineID))
                {
                    string szAssetId = RequestAssetIdFromServer(a_PostToServerMsgQ);
                    if (string.IsNullOrEmpty(szAssetId))
                    {
                        Log4cplus.WARN_LogMessage("Warning: No asset id from the server, the local machine id is used");
                        MachineIDEngine oMachineIDEngine = CSingleton<MachineIDEngine>.CreateInstance();
                        oMachineIDEngine.Init();
                        szAssetId = oMachineIDEngine.MachineID;
                    }
                    if (string.IsNullOrEmpty(szAssetId))
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to get an asset id");
                        eResult = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                    }
                    else
                    {
                        m_szMachineID = szAssetId;
                        AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                        MachineIdConfig oMachineIdConfig = oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig;
                        MachineIdMethod oMethod = oMachineIdConfig.m_oHandlerPropertyList.Find(m => string.Equals(m.name, oMachineIdConfig.type, StringComparison.OrdinalIgnoreCase));
                        if (oMethod != null && oMethod.value != szAssetId)
                        {
                            oMethod.value = szAssetId;
                            if (!oAgentConfig.FlushConfig().Success)
                            {
                                Log4cplus.ERROR_LogMessage("Error: Failed to save the asset id in the configuration");
                            }
                        }
                        Log4cplus.INFO_LogMessage(string.Format("Info: Asset id {0}", m_szMachineID));
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                eResult = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return eResult;
        }

        public string MachineID
        {
            get { return m_szMachineID; }
        }

        /// <summary>
        /// POST {server}/getGenerateAssetId?deflate=1&amp;accountId=.. with the zlib-compressed
        /// getGenerateAssetId XML. Returns the id, or null when the request fails or the reply is
        /// empty or longer than MAX_ASSET_ID_LENGTH.
        /// </summary>
        protected string RequestAssetIdFromServer(IPostToServerMsgQ a_PostToServerMsgQ)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szAssetId = null;
            try
            {
                AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
                string szAccount = oAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
                string szXml = null;
                FenbeRex.ZendaNex.Error.Error oError = SchemaHelper.ConvertSchemaToXmlString(BuildAssetIdRequest(oAgentConfig), ref szXml);
                if (!oError.Success)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to build the getGenerateAssetId request");
                    return null;
                }

                string szReply = null;
                bool bReplyOk = false;
                FenbeRex.ZendaNex.HwImplPostStructure oPostStructure = new FenbeRex.ZendaNex.HwImplPostStructure();
                oPostStructure.m_ActionDescription = GENERATE_ASSET_ID_SERVLET_NAME;
                oPostStructure.m_ServletName = GENERATE_ASSET_ID_SERVLET_NAME;
                oPostStructure.m_UrlTail = string.Format("?deflate=1&accountId={0}", Uri.EscapeDataString(szAccount ?? string.Empty));
                oPostStructure.m_bPost = true;
                oPostStructure.m_bUseRds = false;
                oPostStructure.m_bForceSendRequestInDisableAgentState = true;
                oPostStructure.m_HandlerData = Deflate(Encoding.UTF8.GetBytes(szXml.TrimStart('\uFEFF')));
                oPostStructure.PostFinalizeOperationDelegate = delegate (object a_Reply, bool a_bOk, object a_Sender)
                {
                    szReply = a_Reply as string;
                    bReplyOk = a_bOk;
                    return true;
                };

                if (!a_PostToServerMsgQ.PostToServer(oPostStructure) || !bReplyOk)
                {
                    Log4cplus.ERROR_LogMessage("Error: Failed to get the asset id from the server");
                }
                else
                {
                    szReply = (szReply ?? string.Empty).Trim();
                    if (szReply.Length < 1 || szReply.Length > ApplicationDefinitions.MAX_ASSET_ID_LENGTH)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: The server asset id is not valid: \"{0}\"", szReply));
                    }
                    else
                    {
                        szAssetId = szReply;
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return szAssetId;
        }

        protected getGenerateAssetId BuildAssetIdRequest(AgentConfig a_AgentConfig)
        {
            getGenerateAssetId oRequest = new getGenerateAssetId();
            oRequest.accountId = a_AgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
            oRequest.assetCollectionType = a_AgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.m_oMachineIdConfig.type;
            oRequest.hostName = Environment.MachineName;

            List<string> oMacAddresses = new List<string>();
            foreach (NetworkInterface oInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] arrAddress = oInterface.GetPhysicalAddress().GetAddressBytes();
                if (oInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback || arrAddress.Length == 0)
                {
                    continue;
                }
                oMacAddresses.Add(BitConverter.ToString(arrAddress));
                if (oRequest.ipAddress == null && oInterface.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation oAddress in oInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (oAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            oRequest.ipAddress = oAddress.Address.ToString();
                            break;
                        }
                    }
                }
            }
            oRequest.macAddresses = oMacAddresses.ToArray();

            try
            {
                using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher("SELECT Manufacturer, SerialNumber FROM Win32_BIOS"))
                {
                    foreach (ManagementBaseObject oBios in oSearcher.Get())
                    {
                        oRequest.biosManufacturer = Convert.ToString(oBios["Manufacturer"]);
                        oRequest.biosSerial = Convert.ToString(oBios["SerialNumber"]);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to read the BIOS manufacturer and serial, System Description {0}", ex.Message));
            }
            return oRequest;
        }

        /// <summary>zlib stream (RFC 1950), level 9, as the deflate=1 servlets expect.</summary>
        protected static byte[] Deflate(byte[] a_arrData)
        {
            using (MemoryStream oOut = new MemoryStream())
            {
                using (DeflaterOutputStream oDeflater = new DeflaterOutputStream(oOut, new Deflater(Deflater.BEST_COMPRESSION)))
                {
                    oDeflater.Write(a_arrData, 0, a_arrData.Length);
                }
                return oOut.ToArray();
            }
        }
    }
}
