/*
 * Fills the RemoteControlSchema section of a new XmlDocument, built from VisitorsDevicesSchema,
 * for the device named "RcLauncher". CreateXMLDoc passes the input through
 * ParseServerClAddToDicGuard with the major and inner delimiters, then builds m_XmlDoc and marks
 * the RemoteControl attribute. It then writes each eRemoteControlKeys child element's text from
 * the returned piece whose index equals that enum member's numeric value. Per-element errors are
 * logged and make the result false while the remaining elements are still written.
 * ExportXmlToString in this class returns true.
 */
using FenbeRex.BelveRex;
using FenbeRex.AgentWorker.Network;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System;
using System.Xml;

namespace FenbeRex.AgentWorker.Visitors
{
    public  class XmlConfRemoteControl : XmlConfBase
    {
        public XmlConfRemoteControl()
        {
            DeviceName = "RcLauncher";
        }
        /// <summary>
        /// Create a Xml From the input to later be exported
        /// </summary>
        /// <param name="pData"></param>
        public bool CreateXMLDoc(string pData)
        {
            bool bRes = true;

            Log4cplus.DEBUG_LogMessage("Enter");

            //we don't have any input
            if (pData == null)
            {
                // Null input returns true before m_XmlDoc is rebuilt, so a document from any
                // earlier call stays as it was.
                return bRes;
            }


            HttpServerMessagePaser ServerMsgManger = new HttpServerMessagePaser();
            string[] ServerInputStrings = null;
            string[] Delimters = { ServerMsgManger.MajorDelimiter[0], ServerMsgManger.InnerDelimiter[0] };
            // The call's return value is not checked; whatever array it leaves in
            // ServerInputStrings is read below.
            ServerMsgManger.ParseServerClAddToDicGuard(ref pData, Delimters, ref ServerInputStrings, StringSplitOptions.None);
            VisitorsDevicesSchema VisitorsDeviceSchemaObj = new VisitorsDevicesSchema();
            // Each non-null call replaces m_XmlDoc with a fresh document from the schema object.
            m_XmlDoc = VisitorsDeviceSchemaObj.ToXml();
            
            bool bContinue = true;
            // The body runs once, because bContinue is cleared at its end; it can only leave
            // earlier through the return false when the schema section is missing.
            do
            {
                //handle RemoteControlSchema first
                XmlNode RCNode = m_XmlDoc.DocumentElement.SelectSingleNode(string.Format("/VisitorsDevicesSchema/RemoteControlSchema"));
                if (null == RCNode)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Key wasn't found RemoteControlSchema"));
                    return false;
                }
                string DeviceName = "RemoteControl";
                // Sets the "RemoteControl" attribute to that same text. This line is outside the
                // per-element try, so an exception here propagates to the caller.
                RCNode.Attributes[DeviceName].Value = DeviceName;
                Array ar_RemoteControlKeys = Enum.GetValues(typeof(eRemoteControlKeys));
                
                //according to the enum file
                foreach (int EnumVal in Enum.GetValues(typeof(eRemoteControlKeys)))
                {
                    try
                    {
                        // Element names come from the enum member names, so each member needs a
                        // same-named child under RemoteControlSchema. A missing child leaves
                        // RCNode null, the assignment throws, and the inner catch records false.
                        string XmlTagName = Enum.GetName(typeof(eRemoteControlKeys), EnumVal);
                        string XmlPath = string.Format("/VisitorsDevicesSchema/RemoteControlSchema/{0}", XmlTagName);
                        
                        RCNode = m_XmlDoc.SelectSingleNode(XmlPath);
                        // The enum's numeric value is used as the index. Example: a member with
                        // value 3 reads ServerInputStrings[3]; with only three pieces, its element
                        // is cleared instead.
                        if (EnumVal >= ServerInputStrings.Length )
                        {
                            RCNode.InnerText = string.Empty;
                          continue;  
                        }
                            // Null and empty pieces both clear the element text, so elements from
                            // the schema never keep default content.
                            if ( null == ServerInputStrings[EnumVal] || "" == ServerInputStrings[EnumVal])
                        {
                            RCNode.InnerText = string.Empty;
                        }
                        else
                        {
                            RCNode.InnerText =  ServerInputStrings[EnumVal];
                        }

                    }
                    catch (Exception exp)
                    {
                        DeviceName = string.Format("Exception: Occurred error Code {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), exp.Message);
                        Log4cplus.ERROR_LogMessage(DeviceName);
                        bRes = false;
                    }
                }
                
                bContinue = false;
            }while(bContinue);
                
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRes;

        }

        public override bool ExportXmlToString()
        {
            return true;
        }
    }
}
