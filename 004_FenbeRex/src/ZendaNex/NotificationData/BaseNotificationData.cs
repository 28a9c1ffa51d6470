/*
 * Defines XML-serializable notification payloads and turns some of them into Windows toast XML
 * strings. BaseNotificationData holds the shared header, body, RTL flag, user name and optional
 * "show more" label, and each subclass implements BuildToastNotificationsXml. The chat and
 * broadcast builders fill a toast object graph: launch string, reminder scenario, ToastGeneric
 * binding, the header as the first text line, body lines after it, and background-activated
 * buttons. They serialize it through ManagedToolLib into a byte buffer and decode that buffer as
 * UTF-16. The hot-key builder returns false without output. CloseNotificationData and
 * DisplyStrings are payloads with no toast logic.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.XPath;

namespace FenbeRex.ZendaNex.NotificationData
{

  /// <summary>
  /// Abstract base for toast-capable payloads; its string fields start as String.Empty, so
  /// MessageBody.Split in the builders sees null only if a caller assigns null.
  /// </summary>
  [XmlRoot("NonInteractiveNotificationData")]
    public abstract class BaseNotificationData
    {
        /// <summary>
        /// Stored and serialized only; none of the builders here read it when producing toast XML.
        /// </summary>
        protected bool m_bRTL;
        protected String m_szMessageBody = String.Empty;
        protected String m_szMessageHeader = String.Empty;
        protected String m_UserName = String.Empty;
        /// <summary>
        /// An empty or null value means no "show more" button; otherwise the text is both the
        /// button caption and the suffix of its arguments.
        /// </summary>
        protected String m_ShowMoreButtonValue = String.Empty;



        /// <summary>
        /// Does nothing beyond logging; the fields already have their defaults from their
        /// initializers.
        /// </summary>
        public BaseNotificationData()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Log4cplus.DEBUG_LogMessage("Leave");
        }

         /// <summary>
         /// Returns true and sets a_ToastNotificationsXml on success, false otherwise; each
         /// override here assigns the output only as its last step, so on false the caller's string
         /// is unchanged.
         /// </summary>
         public abstract bool BuildToastNotificationsXml(String a_ID, ref String a_ToastNotificationsXml);

         /// <summary>
         /// Lines are separated by Environment.NewLine, and each line becomes its own text element
         /// in the toast.
         /// </summary>
         [XmlElement("MessageBody")]
        public String MessageBody
        {

            get { return m_szMessageBody; }
            set { m_szMessageBody = value; }
        }

        [XmlElement("MessageHeader")]
        public String MessageHeader
        {
            get { return m_szMessageHeader; }
            set { m_szMessageHeader = value; }
        }
        [XmlElement("RTL")]
        public bool RTL
        {
            get { return m_bRTL; }
            set { m_bRTL = value; }
        }

        [XmlElement("UserName")]
        public String UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        [XmlElement("ShowMoreButtonValue")]
        public String ShowMoreButtonValue
        {
            get { return m_ShowMoreButtonValue; }
            set { m_ShowMoreButtonValue = value; }
        }
    }


  /// <summary>
  /// Chat payload whose toast can carry up to three buttons: show more, accept and deny, each added
  /// only when its caption is non-empty.
  /// </summary>
  [XmlRoot("ChatNotificationData")]
  public class ChatNotificationData : BaseNotificationData
  {
      [XmlElement("ChatURL")]
      public String ChatURL
      {
          get { return m_ChatURL; }
          set { m_ChatURL = value; }
      }

      [XmlElement("UserResponded")]
      public String UserResponded
      {
          get { return m_UserResponded; }
          set { m_UserResponded = value; }
      }

      /// <summary>
      /// Caption of the accept button; leaving it empty removes that button from the toast.
      /// </summary>
      [XmlElement("AcceptString")]
      public String AcceptString
      {
          get { return m_AcceptString; }
          set { m_AcceptString = value; }
      }

      [XmlElement("DenyString")]
      public String DenyString
      {
          get { return m_DenyString; }
          set { m_DenyString = value; }
      }


      /// <summary>
      /// All four default to String.Empty, so a freshly deserialized chat without these elements
      /// gets no accept or deny button.
      /// </summary>
      protected String m_ChatURL = String.Empty;
      protected String m_UserResponded = String.Empty;
      protected String m_DenyString = String.Empty;
      protected String m_AcceptString = String.Empty;

      /// <summary>
      /// Builds the chat toast inside a try block, so any exception during construction,
      /// serialization or decoding is logged and turned into a false return rather than propagated.
      /// </summary>
      public override bool BuildToastNotificationsXml(String a_ID, ref String a_ToastNotificationsXml)
      {
          Log4cplus.DEBUG_LogMessage("Enter");

          bool l_bRetVal = true;
         
          toast l_toast = null;
          String[] l_pToastTextsStructure = null;
          Byte[] l_pData = null;
          String[] l_pTostContentList = null;

          System.Collections.Generic.List<toastActionsAction> l_ActionList = null;



          try
          {
             
              l_toast = new toast();

              // With a_ID "42" the launch value becomes "42_app-defined-string".
              l_toast.launch = String.Format("{0}_{1}", a_ID, "app-defined-string");
              l_toast.scenario = "reminder";
              l_toast.visual = new toastVisual();
              l_toast.visual.binding = new toastVisualBinding();
              l_toast.visual.binding.template = "ToastGeneric";

              // StringSplitOptions.None keeps empty lines, so a body ending in a newline yields a
              // trailing empty text element.
              l_pTostContentList = this.MessageBody.Split(new String[] { Environment.NewLine }, StringSplitOptions.None);

              if (l_pTostContentList == null || l_pTostContentList.Length == 0)
              {
                  Log4cplus.ERROR_LogMessage("The toast notifications have no data to show");
                  l_bRetVal = false;
              }
              else
              {             
                 // One extra slot for the header: a body "A" + NewLine + "B" gives content
                 // ["A","B"] and a text array of length 3, [header, "A", "B"].
                 l_pToastTextsStructure = new String[l_pTostContentList.Length + 1];
                 l_pToastTextsStructure[0] = this.MessageHeader;//This will be the bold title displayed in the toast
                 // Copies Length - 1 elements, which equals the content count, into slots 1
                 // onward, leaving slot 0 for the header.
                 Array.Copy(l_pTostContentList, 0, l_pToastTextsStructure, 1, l_pToastTextsStructure.Length - 1);
                 l_toast.visual.binding.text = l_pToastTextsStructure;             
                 l_toast.actions = new toastActions();

                 // Buttons are appended in a fixed order, show more, then accept, then deny, and
                 // that order is preserved in the serialized action array.
                 l_ActionList = new System.Collections.Generic.List<toastActionsAction>();

                 //Chat toast will contains the following action buttons:
                 //1. Open Chat
                 //2. Accept
                 //3. Deny

                 if (!String.IsNullOrEmpty(this.ShowMoreButtonValue))
                 {
                     // Background activation with arguments of the form "<id>_<caption>", e.g.
                     // "42_Show more", so the activation carries both the notification ID and the
                     // chosen caption.
                     toastActionsAction l_ToastAction = new toastActionsAction();

                     l_ToastAction.activationType = "background";
                     l_ToastAction.content = this.ShowMoreButtonValue;
                     l_ToastAction.arguments = String.Format("{0}_{1}", a_ID, this.ShowMoreButtonValue);
                     l_ActionList.Add(l_ToastAction);
                 }

                 if (!String.IsNullOrEmpty(this.AcceptString))
                 {
                     toastActionsAction l_ToastAction = new toastActionsAction();

                     l_ToastAction.activationType = "background";
                     l_ToastAction.content = this.AcceptString;
                     // With a_ID "42" and AcceptString "Accept" the arguments become "42_Accept";
                     // two buttons with the same caption would produce identical arguments.
                     l_ToastAction.arguments = String.Format("{0}_{1}", a_ID, this.AcceptString);
                     l_ActionList.Add(l_ToastAction);
                 }

                 if (!String.IsNullOrEmpty(this.DenyString))
                 {
                     toastActionsAction l_ToastAction = new toastActionsAction();

                     l_ToastAction.activationType = "background";
                     l_ToastAction.content = this.DenyString;
                     l_ToastAction.arguments = String.Format("{0}_{1}", a_ID, this.DenyString);
                     l_ActionList.Add(l_ToastAction);
                 }


                 // If no caption was set, this is an empty array and the toast has an actions
                 // element with no buttons.
                 l_toast.actions.action = l_ActionList.ToArray();

                 // Fills l_pData through the ref parameter; the decoding below assumes the bytes
                 // are UTF-16 little-endian, which is what Encoding.Unicode reads.
                 ManagedToolLib.SerializeObjectToByteArray<toast>(ref l_pData, l_toast, typeof(toast));

                 //<toast launch="@@1234_app-defined-string" scenario="reminder"><visual><binding template="ToastGeneric"><text>Title</text><text>Body</text></binding></visual><actions><action activationType="background" content="Button Content" arguments="@@1234_button_arg" /></actions></toast>
                 //Check if this the start of a unicode file which marked by array {255,254}
                 if (l_pData[0] == 255 && l_pData[1] == 254)
                 {
                     // Bytes 255,254 are the UTF-16 little-endian byte order mark; skipping them
                     // keeps a U+FEFF character out of the front of the returned XML string.
                     a_ToastNotificationsXml = Encoding.Unicode.GetString(l_pData, 2, l_pData.Length - 2);
                 }
                 else
                 {
                     // No byte order mark, so the whole buffer is decoded as UTF-16.
                     a_ToastNotificationsXml = Encoding.Unicode.GetString(l_pData);
                 }

              }
          }
          catch (Exception l_Exception)
          {
              // Failure is reported only through the log and the false return value.
              Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_Exception.Message));
              l_bRetVal = false;
          }

          Log4cplus.DEBUG_LogMessage("Leave");

          return l_bRetVal;

      }



  }





  /// <summary>
  /// Does not derive from BaseNotificationData; it carries only the integer ID of the notification
  /// to close.
  /// </summary>
  [XmlRoot("CloseNotificationData")]
  public class CloseNotificationData
  {
      protected Int32 m_NotificationIDToClose;
      [XmlElement("NotificationIDToClose")]
      public Int32 NotificationIDToClose
      {
          get { return m_NotificationIDToClose; }
          set { m_NotificationIDToClose = value; }
      }
  }

  /// <summary>
  /// Hot-key payload with session, recording and display-string data; it never produces toast XML.
  /// </summary>
  [XmlRoot("HotKeyEventNotificationData")]
  public class HotKeyEventNotificationData : BaseNotificationData
  {
      protected UInt32 m_SessionID;
      protected string m_EncodedName;
      protected String m_Bitrate;
      protected Int32 m_MaxLength;
      protected string m_VideoFileName;
      /// <summary>
      /// Serialized as a nested StringsToDisply element containing the DisplyStrings fields; null
      /// unless assigned.
      /// </summary>
      protected DisplyStrings m_DisplyStrings;
      protected eHotKeyAction m_eHotKeyAction;
      protected String m_ServerSessionID;
      /// <summary>
      /// Exposed through ImageBuffer, which is marked XmlIgnore, so the bytes never appear in the
      /// serialized XML.
      /// </summary>
      protected Byte[] m_ImageBuffer;
      protected Int32 m_VideoLength;
      protected bool m_OperationCompleted;
      protected String m_SHA256Sgnature;


      [XmlElement("SessionID")]
      public UInt32 SessionID
      {
          get { return m_SessionID; }
          set { m_SessionID = value; }
      }

      [XmlElement("EncodedName")]
      public string EncodedName
      {
          get { return m_EncodedName; }
          set { m_EncodedName = value; }
      }

      [XmlElement("Bitrate")]
      public String Bitrate
      {
          get { return m_Bitrate; }
          set { m_Bitrate = value; }
      }

      [XmlElement("MaxLength")]
      public Int32 MaxLength
      {
          get { return m_MaxLength; }
          set { m_MaxLength = value; }
      }

      [XmlElement("VideoFileName")]
      public string VideoFileName
      {
          get { return m_VideoFileName; }
          set { m_VideoFileName = value; }
      }

       [XmlElement("StringsToDisply")]
      public DisplyStrings StringsToDisply
      {
          get { return m_DisplyStrings; }
          set { m_DisplyStrings = value; }
      }

      [XmlElement("HotKeyAction")]
      public eHotKeyAction HotKeyAction
      {
          get { return m_eHotKeyAction; }
          set { m_eHotKeyAction = value; }
      }

      [XmlElement("ServerSessionID")]
      public String ServerSessionID
      {
          get { return m_ServerSessionID; }
          set { m_ServerSessionID = value; }
      }


       [XmlElement("VideoLength")]
        public Int32 VideoLength
      {
          get { return m_VideoLength; }
          set { m_VideoLength = value; }
      }


       [XmlElement("OperationCompleted")]
       public bool OperationCompleted
      {
          get { return m_OperationCompleted; }
          set { m_OperationCompleted = value; }
      }


      [XmlElement("SHA246Sgnature")]
      public String SHA256gnature
      {
          get { return m_SHA256Sgnature; }
          set { m_SHA256Sgnature = value; }
      }

       /// <summary>
       /// Excluded from XML serialization, so the buffer exists only on the in-memory object and is
       /// lost on a serialize/deserialize round trip.
       /// </summary>
       [XmlIgnore()]
     public Byte[] ImageBuffer
     {
         get { return m_ImageBuffer; }
         set { m_ImageBuffer = value; }
     }

       /// <summary>
       /// Always returns false and leaves a_ToastNotificationsXml untouched.
       /// </summary>
       public override bool BuildToastNotificationsXml(String a_ID, ref String a_ToastNotificationsXml)
       {
           return false;
       }

  }

  /// <summary>
  /// Holds the display strings for the hot-key payload; here RTL is a string, unlike the bool RTL
  /// on BaseNotificationData.
  /// </summary>
  [XmlRoot("DisplyStrings")]
  public class DisplyStrings
  {
      protected String m_RTL;
      [XmlElement("RTL")]
      public String RTL
      {
          get { return m_RTL; }
          set { m_RTL = value; }
      }

      protected String m_MainScreenTitle;
      [XmlElement("MainScreenTitle")]
      public String MainScreenTitle
      {
          get { return m_MainScreenTitle; }
          set { m_MainScreenTitle = value; }
      }

      protected String m_ReportIncident;
      [XmlElement("ReportIncident")]
      public String ReportIncident
      {
          get { return m_ReportIncident; }
          set { m_ReportIncident = value; }
      }

      protected String m_ReportVideoIncident;
      [XmlElement("ReportVideoIncident")]
      public String ReportVideoIncident
      {
          get { return m_ReportVideoIncident; }
          set { m_ReportVideoIncident = value; }
      }

      protected String m_RecordingDescription;
      [XmlElement("RecordingDescription")]
      public String RecordingDescription
      {
          get { return m_RecordingDescription; }
          set { m_RecordingDescription = value; }
      }

      protected String m_StartRecordin;
      [XmlElement("StartRecordin")]
      public String StartRecordin
      {
          get { return m_StartRecordin; }
          set { m_StartRecordin = value; }
      }

      protected String m_RecordinCountdownPrefix;
      [XmlElement("RecordinCountdownPrefix")]
      public String RecordinCountdownPrefix
      {
          get { return m_RecordinCountdownPrefix; }
          set { m_RecordinCountdownPrefix = value; }
      }

      protected String m_RecordinCountdownSuffix;
      [XmlElement("RecordinCountdownSuffix")]
      public String RecordinCountdownSuffix
      {
          get { return m_RecordinCountdownSuffix; }
          set { m_RecordinCountdownSuffix = value; }
      }

      protected String m_Retake;
      [XmlElement("Retake")]
      public String Retake
      {
          get { return m_Retake; }
          set { m_Retake = value; }
      }

      protected String m_Upload;
      [XmlElement("Upload")]
      public String Upload
      {
          get { return m_Upload; }
          set { m_Upload = value; }
      }

      protected String m_VideoLength;
      [XmlElement("VideoLength")]
      public String VideoLength
      {
          get { return m_VideoLength; }
          set { m_VideoLength = value; }
      }

      protected String m_StopRecording;
      [XmlElement("StopRecording")]
      public String StopRecording
      {
          get { return m_StopRecording; }
          set { m_StopRecording = value; }
      }

      protected String m_RecordingCompleted;
      [XmlElement("RecordingCompleted")]
      public String RecordingCompleted
      {
          get { return m_RecordingCompleted; }
          set { m_RecordingCompleted = value; }
      }

      protected String m_FileCorruptedError;
      [XmlElement("FileCorruptedError")]
      public String FileCorruptedError
      {
          get { return m_FileCorruptedError; }
          set { m_FileCorruptedError = value; }
      }
  }


  /// <summary>
  /// Uses the same XML root name as BaseNotificationData.
  /// </summary>
  [XmlRoot("NonInteractiveNotificationData")]
  public class BroadcastNotificationData : BaseNotificationData
  {
      public BroadcastNotificationData()
      {
          Log4cplus.DEBUG_LogMessage("Enter");
          Log4cplus.DEBUG_LogMessage("Leave");
      }


      /// <summary>
      /// Same construction as the chat builder, except that the only possible button is the
      /// show-more button.
      /// </summary>
      public override bool BuildToastNotificationsXml(String a_ID, ref String a_ToastNotificationsXml)
      {
          Log4cplus.DEBUG_LogMessage("Enter");

          bool l_bRetVal = true;

          toast l_toast = null;
          String[] l_pToastTextsStructure = null;
          Byte[] l_pData = null;
          String[] l_pTostContentList = null;

          System.Collections.Generic.List<toastActionsAction> l_ActionList = null;



          try
          {

              l_toast = new toast();

              l_toast.launch = String.Format("{0}_{1}", a_ID, "app-defined-string");
              l_toast.scenario = "reminder";
              l_toast.visual = new toastVisual();
              l_toast.visual.binding = new toastVisualBinding();
              l_toast.visual.binding.template = "ToastGeneric";

              l_pTostContentList = this.MessageBody.Split(new String[] { Environment.NewLine }, StringSplitOptions.None);

              if (l_pTostContentList == null || l_pTostContentList.Length == 0)
              {
                  Log4cplus.ERROR_LogMessage("The toast notifications have no data to show");
                  l_bRetVal = false;
              }
              else
              {
                  l_pToastTextsStructure = new String[l_pTostContentList.Length + 1];
                  l_pToastTextsStructure[0] = this.MessageHeader;//This will be the bold title displayed in the toast
                  Array.Copy(l_pTostContentList, 0, l_pToastTextsStructure, 1, l_pToastTextsStructure.Length - 1);
                  l_toast.visual.binding.text = l_pToastTextsStructure;
                  l_toast.actions = new toastActions();

                  l_ActionList = new System.Collections.Generic.List<toastActionsAction>();

                  // Skipped when ShowMoreButtonValue is null or empty, which leaves the toast with
                  // an empty action array.
                  if (!String.IsNullOrEmpty(this.ShowMoreButtonValue))
                  {
                      toastActionsAction l_ToastAction = new toastActionsAction();

                      l_ToastAction.activationType = "background";
                      l_ToastAction.content = this.ShowMoreButtonValue;
                      l_ToastAction.arguments = String.Format("{0}_{1}", a_ID, this.ShowMoreButtonValue);
                      l_ActionList.Add(l_ToastAction);
                  }

                  l_toast.actions.action = l_ActionList.ToArray();

                  ManagedToolLib.SerializeObjectToByteArray<toast>(ref l_pData, l_toast, typeof(toast));

                  //<toast launch="@@1234_app-defined-string" scenario="reminder"><visual><binding template="ToastGeneric"><text>Title</text><text>Body</text></binding></visual><actions><action activationType="background" content="Button Content" arguments="@@1234_button_arg" /></actions></toast>
                  //Check if this the start of a unicode file which marked by array {255,254}
                  if (l_pData[0] == 255 && l_pData[1] == 254)
                  {
                      a_ToastNotificationsXml = Encoding.Unicode.GetString(l_pData, 2, l_pData.Length - 2);
                  }
                  else
                  {
                      a_ToastNotificationsXml = Encoding.Unicode.GetString(l_pData);
                  }

              }
          }
          catch (Exception l_Exception)
          {
              Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), l_Exception.Message));
              l_bRetVal = false;
          }

          Log4cplus.DEBUG_LogMessage("Leave");

          return l_bRetVal;
      }


      /// <summary>
      /// ButtonValue, UserResponded and BroadcastType are serialized but not read by the toast
      /// builder above.
      /// </summary>
      protected String m_buttonValue = String.Empty;
      protected bool m_UserResponded;
      protected String m_BroadcastType = String.Empty;


      [XmlElement("ButtonValue")]
      public String ButtonValue
      {
          get { return m_buttonValue; }
          set { m_buttonValue = value; }
      }

      [XmlElement("BroadcastType")]
      public String BroadcastType
      {
          get { return m_BroadcastType; }
          set { m_BroadcastType = value; }
      }

      [XmlElement("UserResponded")]
      public bool UserResponded
      {
          get { return m_UserResponded; }
          set { m_UserResponded = value; }
      }

  }
}
