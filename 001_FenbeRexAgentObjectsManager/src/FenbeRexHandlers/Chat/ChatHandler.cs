/*
 * Loads chat settings for the handler named "ChatlauncherHandler" from the agent configuration,
 * then turns each chat event into a chat notification that the sessions manager is asked to show
 * in the user's session. Init must succeed before InvokeAction does any work. It stores the
 * message template, the accept and deny labels, the RTL flag and the header title in fields that
 * LaunchChat copies into every notification it builds. InvokeAction resolves the user session,
 * then LaunchChat reads SESSION_ID, the chat URL, the domain name and an optional show-more label
 * from the same input dictionary. The user's answer comes back through SuccessCallback or
 * FailureCallBack, and a non-accept or a failure is written to the persistent log and sent as a
 * "Chat" activity log.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Windows.Forms;
using FenbeRex.ZendaNex;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.Configuration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers.Broadcast;

using FenbeRex.AgentObjectsManager.UserInterfaceManager;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.AgentObjectsManager.FenbeRexHandler;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.Chat
{
  /// <summary>
	///  Handles chat requests and shows the chat invitation to the logged-in user
	/// </summary>
	internal class ChatHandler : Handler, IDisposable  // in order to use virtual functions
  {

    /// <summary>
    /// These property names are compared with the lowercased HandlerProperty.Name in
    /// InitInternalHandler, so they must stay all lowercase or they can never match.
    /// </summary>
    protected const string CHAT_MESSAGE_PROPERTY = "chatmessage";
    protected const string CHAT_CONTROL_DENY_PROPERTY = "chatcontroldeny";
    protected const string CHAT_CONTROL_ACCEPT_PROPERTY = "chatcontrolaccept";
    protected const string CHAT_CONTROL_RTL_PROPERTY = "chatcontrolrtl";

    /// <summary>
    /// Interval given to the MinTimeIntervalBetweenOperations instance that InitInternalHandler
    /// creates.
    /// </summary>
    protected const int MIN_TIME_BETWEEN_TWO_CHAT_CALLS = 3; // to prevent endless loop
    /// <summary>
    /// Property name matched the same way as the ones above; unlike them, it is optional, because a
    /// missing title falls back to DEFAULT_CHAT_HEADER_IN_TITLE_TEXT.
    /// </summary>
    protected const string CHAT_HEADER_IN_TITLE = "chatmessageheader";
    protected const string DEFAULT_CHAT_HEADER_IN_TITLE_TEXT = "Chat message";
    /// <summary>
    /// Marker searched for in the chat URL; the admin name is the text after it, up to the next
    /// '&amp;' or the end of the URL.
    /// </summary>
    protected const string ADMIN_KEY = "admin=";
    /// <summary>
    /// Label used when the input dictionary has no ShowMoreButtonTxt entry or that entry is empty.
    /// </summary>
    protected const string DEFAULT_SHOW_MORE_BUTTON_TXT = "More";

    /// <summary>
    /// Becomes true only after InitInternalHandler succeeds; it blocks repeat Init calls and makes
    /// InvokeAction refuse work until then.
    /// </summary>
    protected bool m_bIsInstall;
    /// <summary>
    /// Composite format string: LaunchChat puts the admin name in place of {0}, so "{0} wants to
    /// chat" with admin "bob" becomes "bob wants to chat".
    /// </summary>
    protected string m_ChatMessage;
    protected string m_ChatControlDeny;
    protected string m_ChatControlAccept;
    protected bool m_bRTL; // true if need RTL text align
    protected string m_ChatHeaderTitle;

    private MinTimeIntervalBetweenOperations m_pMinTimeIntervalBetweenOperations;

    /// <summary>
    /// Constructor
    /// </summary>
    public ChatHandler()
    {
      // Fields start empty so that the required-value checks in InitInternalHandler fail when the
      // configuration leaves a value out.
      Log4cplus.DEBUG_LogMessage("Enter");
      
      m_bIsInstall = false;
      m_ChatMessage = string.Empty;
      m_ChatControlDeny = string.Empty;
      m_ChatControlAccept = string.Empty;
      m_ChatHeaderTitle = string.Empty;
      m_bRTL = false;

      Log4cplus.DEBUG_LogMessage("Leave");
    }

    /// <summary>
    /// Copies the handler's properties into the fields and then validates them. If a property
    /// appears twice, the later value wins. Checks run in a fixed order: message, then deny, then
    /// accept. The first one that is empty returns SAHW_ERR_BAD_PARAMS, and the rest are not
    /// checked.
    /// </summary>
    protected eSAEnumerationsError InitInternalHandler(HandlerConfig a_oConfig)
    {
      Log4cplus.DEBUG_LogMessage("Enter");

      // default is no error 
      eSAEnumerationsError rc = eSAEnumerationsError.SAHW_NO_ERR;
      m_pMinTimeIntervalBetweenOperations = new MinTimeIntervalBetweenOperations(MIN_TIME_BETWEEN_TWO_CHAT_CALLS);
      // around the property list
      foreach (HandlerProperty propery in a_oConfig.HandlerPropertyList)
      {
        // Only the name is lowercased, so "ChatMessage" and "CHATMESSAGE" both match, while values
        // keep their case.
        string propertyName = propery.Name.ToLower();
        switch (propertyName)
        {
          case CHAT_MESSAGE_PROPERTY:
            m_ChatMessage = propery.value;
            Log4cplus.INFO_LogMessage(string.Format("Info: Chat message value  {0}",m_ChatMessage ));
            break;

          case CHAT_CONTROL_DENY_PROPERTY:
            m_ChatControlDeny = propery.value;
            Log4cplus.INFO_LogMessage(string.Format("Info: Chat deny value {0}", m_ChatControlDeny));
            break;

          case CHAT_CONTROL_ACCEPT_PROPERTY:
            m_ChatControlAccept = propery.value;
            Log4cplus.INFO_LogMessage(string.Format("Info: Chat accept value {0}", m_ChatControlAccept));
            break;
          case CHAT_CONTROL_RTL_PROPERTY:
            // Only "1" or "true" in any case turn RTL on. Any other value, such as "yes" or "on",
            // leaves it off.
            string value = propery.value.ToLower();
            if (value == "1" || value == Boolean.TrueString.ToLower())
            { // need rtl
              m_bRTL = true;
            }
            else // default no need to rtl
            {
              m_bRTL = false;
            }
            Log4cplus.DEBUG_LogMessage(string.Format("Info: Chat RTL value {0}", m_bRTL));
           break;

          case CHAT_HEADER_IN_TITLE:
            m_ChatHeaderTitle = propery.value;
            Log4cplus.INFO_LogMessage(string.Format("Info: Chat header title value  {0}", m_ChatHeaderTitle));

            break;



          // Unknown names are logged, but they do not change rc or stop initialization.
          default:
            Log4cplus.ERROR_LogMessage(string.Format("Error: Unknown property name {0}", propery.Name));
            break;
        }// end switch
      }// end foreache

      // check that we got all the information that we needed fot this handler
      // check subject (not null) 
      if (m_ChatMessage == null || m_ChatMessage.Length == 0)
      {
        Log4cplus.ERROR_LogMessage(string.Format("Error: No value for chat message"));
        rc = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
      }
      // wait server to send value for chat deny 
      else if (m_ChatControlDeny == null || m_ChatControlDeny.Length == 0)
      {
        Log4cplus.ERROR_LogMessage(string.Format("Error: No value for chat Deny"));
        rc = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
      }
      // wait server to send value for chat accept
      else if (m_ChatControlAccept == null || m_ChatControlAccept.Length == 0)
      {
        Log4cplus.ERROR_LogMessage(string.Format("Error: No value for chat accept"));
        rc = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
      }
      else if (m_ChatHeaderTitle == null || m_ChatHeaderTitle.Length == 0)
      {
        Log4cplus.ERROR_LogMessage(string.Format("Error: No value for chat header title"));
        m_ChatHeaderTitle = DEFAULT_CHAT_HEADER_IN_TITLE_TEXT;
      }
      Log4cplus.DEBUG_LogMessage("Leave");
      return rc;
    }// end method InitInternalHandler
    /// <summary>
    /// Expects a_inputArgs to be a Dictionary&lt;string,string&gt;. A wrong type, or a missing
    /// SESSION_ID or DomainName key, throws here; InvokeAction catches that and returns
    /// SAHW_ERR_INTERNAL.
    /// </summary>
    protected eSAEnumerationsError LaunchChat(Object a_inputArgs)
		{
      Log4cplus.DEBUG_LogMessage("Enter");
      
      FenbeRex.ZendaNex.Error.Error SAError = new FenbeRex.ZendaNex.Error.Error();
			eSAEnumerationsError rc = eSAEnumerationsError.SAHW_NO_ERR;
      ChatNotificationData chatNotification = null;
      Dictionary<string, string> dict = null;
      NotificationImp notification = null;
      string chatURL = null;
      string adminName = null;
      string notificationText = null;
      int sessionID = 0;
      // The dictionary key is the enum member's name, that is the text "ShowMoreButtonTxt".
      string ShowMoreButtonKey = Enum.GetName(typeof(eChatServerKeys), eChatServerKeys.ShowMoreButtonTxt);
      AgentConfig agentConfig = null;
      dict = (Dictionary<string, string>)a_inputArgs;
      agentConfig = CSingleton<AgentConfig>.CreateInstance();
      // If the value is not a number, TryParse leaves sessionID at 0, and 0 is then passed to
      // ShowNotification.
      Int32.TryParse(dict["SESSION_ID"], out sessionID);
      
      // extract the chat url and user name
      if (ExtractChatURLAndAdminName(dict, ref chatURL, ref adminName) == false)
      {
        Log4cplus.ERROR_LogMessage("Error: Failed to extract chat url and admin name");
        rc = eSAEnumerationsError.SAHW_ERR_INTERNAL;
      }
      else
      {
        // The template may only use placeholder {0}. A higher index such as {1} makes
        // String.Format throw FormatException, which InvokeAction turns into SAHW_ERR_INTERNAL.
        notificationText = String.Format(m_ChatMessage, adminName);
        chatNotification = new ChatNotificationData();
        chatNotification.AcceptString = m_ChatControlAccept;
        chatNotification.DenyString = m_ChatControlDeny; ;
        chatNotification.MessageBody = notificationText;

        // The header comes from configuration. Because of the fallback in InitInternalHandler, it
        // is never empty once Init has succeeded.
        chatNotification.MessageHeader = m_ChatHeaderTitle;
        chatNotification.ChatURL = chatURL;
        // DomainName is read with the indexer, so a missing key throws instead of leaving UserName
        // empty.
        chatNotification.UserName = dict[Enum.GetName(typeof(eChatServerKeys), eChatServerKeys.DomainName)];
        // ContainsKey is checked first so that a missing key uses the default label instead of
        // throwing.
        if (dict.ContainsKey(ShowMoreButtonKey) == false || string.IsNullOrEmpty(dict[ShowMoreButtonKey]))
        {
          chatNotification.ShowMoreButtonValue = DEFAULT_SHOW_MORE_BUTTON_TXT;
        }
        else
        {
          chatNotification.ShowMoreButtonValue = dict[ShowMoreButtonKey];
        }
        
        notification = new NotificationImp();
        notification.ChatNotification = chatNotification;
        notification.NotificationType = eNotificationTypes.eChatNotification;
        // Both callbacks receive the notification. SuccessCallback decides accept or deny by
        // comparing UserResponded with the AcceptString set above.
        notification.SuccessCallback = new OnFinish(SuccessCallback);
        notification.FailureCallBack = new OnFinish(FailureCallBack);
        // The flag for toast or action-center display is read from the agent configuration each
        // time a chat is launched.
        notification.EnableToastNotifications = ConfigurationHelper.IsEnableActionCenterNotification(agentConfig);       
        // Only a false Success is treated as failure, and it maps to SAHW_ERR_INTERNAL. Apart from
        // the log entry, no session detail is returned to the caller.
        if (CSingleton<SessionsManager>.CreateInstance().ShowNotification(sessionID, notification).Success == false)
        {
          Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to Show Notification in session {0}", sessionID));
          rc = eSAEnumerationsError.SAHW_ERR_INTERNAL;
        }
      }
    
      Log4cplus.DEBUG_LogMessage("Leave");
      return rc;
	  }// end method LaunchChat
    /// <summary>
    /// Returns the whole ChatURL value and the admin name through the ref parameters. Example:
    /// "chat?x=1&amp;admin=bob&amp;id=5" gives "bob", "chat?admin=bob" gives "bob", and a URL
    /// without the marker gives an empty name. It returns false only when an exception occurs, such
    /// as a missing ChatURL key or a null URL.
    /// </summary>
    protected bool ExtractChatURLAndAdminName(Dictionary<string, string> a_inputArgs, ref string a_ChatURL, ref string a_AdminName)
    {
      Log4cplus.DEBUG_LogMessage("Enter");
      bool rc = true;
      int index = 0;
      try
      {
        a_ChatURL = a_inputArgs[Enum.GetName(typeof(eChatServerKeys), eChatServerKeys.ChatURL)];
        // IndexOf finds the first occurrence and is case-sensitive, so "Admin=" is not matched.
        index = a_ChatURL.IndexOf(ADMIN_KEY);
        if (index == -1)
        {
          Log4cplus.WARN_LogMessage(String.Format("Warning: Failed to find the admin values in the chat url {0}", a_ChatURL));
          a_AdminName = string.Empty;
        }
        else // found the admin keys
        {
          // Skips the six characters of "admin=" so the name starts right after the '='.
          index += ADMIN_KEY.Length;
          a_AdminName = a_ChatURL.Substring(index);
          // The '&' is searched only in the text after the marker, so any earlier parameters in
          // the URL cannot cut the name short.
          index = a_AdminName.IndexOf('&'); // find the next attr
          if (index != -1)
          {
            a_AdminName = a_AdminName.Substring(0, index);

          }
        }
        
      }
      catch (Exception exception)
      {
        Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}",
         Marshal.GetLastWin32Error(), exception.Message));
        rc = false;
      }
      Log4cplus.DEBUG_LogMessage("Leave");
      return rc;

    }
    /// <summary>
    /// Called with the shown notification. An exact match with AcceptString is logged only. Any
    /// other response, including null, counts as not acknowledged and is both logged and sent as an
    /// activity log. Exceptions, such as an argument that is not a NotificationImp, are logged and
    /// not rethrown.
    /// </summary>
    protected void SuccessCallback(INotification a_INotification)
    {
      Log4cplus.DEBUG_LogMessage("Enter");
      NotificationImp notificationImp = null;
      string responseToServer = null;
      
      try
      {
        notificationImp = (NotificationImp)a_INotification;
        // String equality is ordinal and case-sensitive, so the response must equal the configured
        // accept label exactly.
        if (notificationImp.ChatNotification.UserResponded == notificationImp.ChatNotification.AcceptString)
        {
          Log4cplus.Persistent_LogMessage(String.Format("Info: The User {0} as acknowledge chat message",
            notificationImp.ChatNotification.UserName));
        }
        else // deny chat 
        {
          responseToServer = String.Format("The User {0} has not acknowledged the chat message",
            notificationImp.ChatNotification.UserName);
          Log4cplus.Persistent_LogMessage(responseToServer);
          SendActivityLog(responseToServer);
        }
        
      }
      catch (Exception exception)
      {
        Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}",
          Marshal.GetLastWin32Error(), exception.Message));
      }
      Log4cplus.DEBUG_LogMessage("Leave");
    }
    /// <summary>
    /// Reports a fixed message no matter which notification failed, and never throws to its caller.
    /// </summary>
    protected void FailureCallBack(INotification a_INotification)
    {
      Log4cplus.DEBUG_LogMessage("Enter");
      string responseToServer = null;
      try
      {
        responseToServer = "Encountered an unexpected error";
        Log4cplus.Persistent_LogMessage(responseToServer);
        SendActivityLog(responseToServer);
      }
      catch (Exception exception)
      {
        Log4cplus.ERROR_LogMessage(String.Format("Exception Occurred, System Error {0}, System Description {1}",
         Marshal.GetLastWin32Error(), exception.Message));
      }
      Log4cplus.DEBUG_LogMessage("Leave");
    }
    /// <summary>
    /// Sends the message under the "Chat" category with this handler as the source. It catches and
    /// logs every exception so that the callbacks above never throw.
    /// </summary>
    protected void SendActivityLog(string a_message)
    {
      Log4cplus.DEBUG_LogMessage("Enter");
      try
      {
        AgentActionsHelper.SendActivityLog(this, "Chat", a_message, null);
      }
      catch (Exception exception)
      {
        Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), exception.Message));
      }

      Log4cplus.DEBUG_LogMessage("Leave");
    }
    #region override method

    /// <summary>
    /// method init the ChatHandler.
    /// </summary>
    /// <returns>eSAEnumerationsError.SAHW_NO_ERR if success . error otherwise </returns>
    public override eSAEnumerationsError Init()
    {
      // Can succeed only once: a later call returns SAHW_ERR_ALREADY_INITIALIZED without reading
      // the configuration again. If InitInternalHandler fails, m_bIsInstall stays false, so Init
      // can be called again. Fields already filled by the failed attempt keep their values until a
      // property overwrites them.
      Log4cplus.DEBUG_LogMessage("Enter");
      
      eSAEnumerationsError rc = eSAEnumerationsError.SAHW_NO_ERR;
      AgentConfig agentConf = CSingleton<AgentConfig>.CreateInstance();
      HandlerConfig handlerConfig = null;

      try
      {
        //make sure that the env was init  only once 
        if (m_bIsInstall == true)
        {
          rc = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
          Log4cplus.DEBUG_LogMessage("ChatHandler all ready initialized");
        }
        else // install just once
        {

          #region get handler config 
          // The handler is looked up by the fixed name "ChatlauncherHandler". If it is absent, rc
          // becomes SAHW_ERR_CANT_FIND_HANDLER and the next block is skipped.
          handlerConfig = ConfigurationHelper.FindHandler("ChatlauncherHandler", agentConf);
          if (handlerConfig == null)
          {
            Log4cplus.ERROR_LogMessage(String.Format("Error: Missing handler from config file :{0}", "ChatlauncherHandler"));
            rc = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
          }
          #endregion // get Config Hnadler 

          #region init  internal handler
          if (rc == eSAEnumerationsError.SAHW_NO_ERR)
          {
            rc = InitInternalHandler(handlerConfig);
            if (rc != eSAEnumerationsError.SAHW_NO_ERR)
            {
              Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to init internal handler : {0}", Enum.GetName(typeof(eSAEnumerationsError), rc)));
            }
            else // success 
            {
              // This is the only place that sets the flag, so IsInstalled and InvokeAction depend
              // on it.
              m_bIsInstall = true;
            }
          }// end init Internal Handler 
          #endregion // init internal handler
        }// end else all ready initialized
      }// end try
      #region catch exception
      catch (Exception exception)
      {
        Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), exception.Message));
        rc = eSAEnumerationsError.SAHW_ERR_INTERNAL;
      }
      #endregion // catch exception 
      Log4cplus.DEBUG_LogMessage("Leave");
      return rc;
    }// end method Init
    public override bool Enable(bool _Enable, long ID)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// method that check if the environment was initialized successfully
    /// </summary>
    /// <returns></returns>
    public override eSAEnumerationsError IsInstalled()
    {
      Log4cplus.DEBUG_LogMessage("Enter");
      
      // Returns SAHW_NO_ERR only after a successful Init; otherwise it returns
      // SAHW_WARNING_HANDLER_NOT_INSTALL.
      eSAEnumerationsError rc = eSAEnumerationsError.SAHW_NO_ERR;
      if (m_bIsInstall == false) // the environment was not initialized yet
      {
        rc = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
      }
      Log4cplus.DEBUG_LogMessage("Leave");
      return rc;
    }// end method  IsInstall

    /// <summary>
    /// method Start - nothing to start, chats are launched through InvokeAction.
    /// </summary>
    /// <returns> always true </returns>
    public override bool Start()
    {
      Log4cplus.DEBUG_LogMessage("Enter");

      Log4cplus.DEBUG_LogMessage("Leave");
      // Starting has no effect on m_bIsInstall, so chats depend only on Init having succeeded.
      return true;
    }// end method Start

    /// <summary>
    /// method stop the HandlerChat.
    /// </summary>
    public override void Stop()
    {
      Log4cplus.DEBUG_LogMessage("Enter");

      // Nothing is released and m_bIsInstall is not reset, so the handler can still launch chats
      // afterwards.
      Log4cplus.DEBUG_LogMessage("Leave");
    }// end method  Stop

    /// <summary>
    /// launch a chat notification for the requesting user session
    /// </summary>
    /// <param name="iOpcode"></param>
    /// <param name="pData"></param>
    /// <param name="pResultData"></param>
    /// <returns></returns>
    public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, Object pData, ref Object pResultData)
    {
      Log4cplus.DEBUG_LogMessage("Enter");
      
      // Steps run in order: the install check, the opcode check (only SAHW_CHAT is handled), the
      // session lookup, then LaunchChat. Any exception raised along the way, including the
      // dictionary lookups in LaunchChat, becomes SAHW_ERR_INTERNAL. pResultData is never
      // assigned.
      eSAEnumerationsError rc = eSAEnumerationsError.SAHW_NO_ERR;
      try
      {
        if (m_bIsInstall == false)
        {
          rc = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
          Log4cplus.ERROR_LogMessage(String.Format("Error: The handler {0} not install", "ChatlauncherHandler"));
        }
        else // m_bIsInstall == true
        {
          // check the value of opcode (is the same as register in the conf)
          if (iOpcode == eSAHWEventID.SAHW_CHAT)
          {
            // update the session id 
            if (ReportSessionHelper.GetUserSessionID(pData) == false)
            {
              // This error means the user in pData could not be matched to a session, so no
              // notification is attempted.
              rc = eSAEnumerationsError.SAHW_ERR_NO_MACH_CONNECT_SESSION_TO_USER;
              Log4cplus.ERROR_LogMessage("Error: Failed to get user session id from the user name");
            }
            else // get session id 
            {

              // call function that know to handle this case
              rc = LaunchChat(pData);
              if (rc != eSAEnumerationsError.SAHW_NO_ERR)
              {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to launch chat Window"));
              }
            }
          }
          else // Unknown requese 
          {
            Log4cplus.ERROR_LogMessage(String.Format("Error: Unknown Type of iOpcode: {0} in ChatHandler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
            // Any opcode other than SAHW_CHAT is rejected as bad parameters, even when the handler
            // is installed.
            rc = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
          }
        }// end else is install
      }// end try
      #region catch exception
      catch (Exception exception)
      {
        Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), exception.Message));
        rc = eSAEnumerationsError.SAHW_ERR_INTERNAL;
      }
      #endregion catch exception 

      Log4cplus.DEBUG_LogMessage("Leave");
      return rc;
    }// end method InvokeAction
   

    #endregion //override method
    #region  IDisposable Members
    public void Dispose()
    {
      Log4cplus.DEBUG_LogMessage("Enter");
      // Dispose only calls Stop, which just logs, so the handler stays initialized.
      this.Stop();      
      Log4cplus.DEBUG_LogMessage("Leave");
    }
    #endregion // IDisposable
  }// end class ChatHandler
}// end namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.Chat
