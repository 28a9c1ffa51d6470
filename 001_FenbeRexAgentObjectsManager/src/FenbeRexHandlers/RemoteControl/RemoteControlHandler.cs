/*
 * Connects the agent to a remote-control component: it reads the handler's settings from the
 * "RcLauncherHandler" section of the agent configuration and starts a remote-control session when
 * the server asks for one. Init reads the configuration once. If remote control is enabled, it
 * creates and initializes a RemoteControlDownloadManager; otherwise it removes the component.
 * Start and Stop forward to that manager and set or clear the installed flag. InvokeAction sends
 * every request to LanchRemoteControl. That method checks that remote control is enabled and that
 * the component is ready. It then deserializes the server payload into
 * RemoteControlNotificationData, validates it, and drives a LaunchRemoteControlConfirmation
 * through Init, PreparationForStartRemoteControl and LaunchRemoteControl. While the payload is
 * read, the encryption choice is written into the ultravnc.ini file beside the executing assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using FenbeRex.AgentObjectsManager.Handlers.RemoteControl;
using FenbeRex.AgentObjectsManager.Helpers;
using FenbeRex.BelveRex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.ZendaNex.NotificationData;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.RemoteControl
{
    /// <summary>
    /// Fields set by ReadHandlerConfiguration are state that later calls read. They stay at their
    /// initial values until Init has succeeded, so Init must run before a session request can use
    /// the configured message, header or service description.
    /// </summary>
    internal class RemoteControlHandler : Handler
    {

        #region Fields

        #region Private Constants

        /// <summary>
        /// The the seconds which pass before agent invokes Remote control again.
        /// </summary>
        private const int MIN_TIME_BETWEEN_TWO_RC_CALLS = 3;
        private const int SINGLE_ENTRY_SESSION_IN_DICTIONARY = 0;

        #endregion

        #region Protected Fields

        /// <summary>
        /// Guards Init against running twice. Init, Start and Stop set or clear it, and IsInstalled
        /// reports it. Stop clears it, so a later Init reads the configuration again and rebuilds
        /// the download manager.
        /// </summary>
        protected bool m_bIsInstall;
        /// <summary>
        /// Stays true until ReadHandlerConfiguration finds a "ConfirmRc" value other than "y" or
        /// "1". It is passed to each new LaunchRemoteControlConfirmation.
        /// </summary>
        protected bool m_ConfirmRc = true;
        /// <summary>
        /// Placeholder count reported when the configured "RCmessage" template is converted.
        /// FormatRemoteControlMessage sets it to -1 when that conversion fails.
        /// </summary>
        protected int m_DelimNoAdminFormatStr;
        /// <summary>
        /// The configured "RCmessage" template after conversion to .NET format placeholders.
        /// FormatDisplayMessage uses it in place of a message the server did not send.
        /// </summary>
        protected string m_AdministratorMsg = string.Empty;
        protected string m_RemoteControlAccept = string.Empty;
        protected string m_RemoteControlDeny = string.Empty;
        /// <summary>
        /// Header text from the "RemoteControlHeader" key. It is copied into MessageHeader of every
        /// notification and passed to the confirmation engine.
        /// </summary>
        protected string m_RemoteControlHeader = string.Empty;
        protected string m_RemoteControRTL = string.Empty;
        /// <summary>
        /// Built from the "RemoteControlServiceDescription" key with the agent version appended. It
        /// is passed to both the download manager and the confirmation engine.
        /// </summary>
        protected string m_RemoteControServiceDesc = string.Empty;

        #endregion

        #region Const (Protected)

        protected const string REMOTE_CONTROL_HEADER_IN_TITLE = "remotecontrolheader";
        protected const string DEFAULT_REMOTE_CONTROL_HEADER_IN_TITLE_TEXT = "Remote control message";

        #endregion

        #region Private Fields

        /// <summary>
        /// The min time interval between operations object.
        /// </summary>
        private MinTimeIntervalBetweenOperations m_MinTimeIntervalBetweenOperations;
        /// <summary>
        /// True only when the configured "enabledremotecontrol" number is exactly 1. It decides
        /// between creating the download manager and removing the component, and LanchRemoteControl
        /// rejects requests while it is false.
        /// </summary>
        private bool m_EnabledRemoteControl;
        /// <summary>
        /// Created only in Init and only when remote control is enabled. Start and Stop check it
        /// for null, and LanchRemoteControl reads its RemoteControlStatus to decide whether the
        /// component is ready.
        /// </summary>
        private RemoteControlDownloadManager m_RemoteControlDownloadManager;

        #endregion

        #endregion

        #region Events

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the  <see cref="RemoteControlHandler"/> class.
        /// </summary>
        public RemoteControlHandler()
        {
            // Builds the interval object from the three-second constant documented above.
            this.m_MinTimeIntervalBetweenOperations = new MinTimeIntervalBetweenOperations(MIN_TIME_BETWEEN_TWO_RC_CALLS);
        }

        #endregion


        #region Methods

        #region Public Methods (13)

        /// <summary>
        /// Inits the remote desktop handler
        /// </summary>
        public override FenbeRex.BelveRex.eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;

            try
            {
                l_Error = new Error();

                // A second Init call only logs, so the configuration and the download manager are
                // not rebuilt until Stop has cleared the flag.
                if (this.m_bIsInstall == true)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Remote control handler already Initialized"));
                }
                else
                {
                    // When the configuration read fails, the handler stays not installed and no
                    // manager is created, so IsInstalled keeps returning the not-installed
                    // warning.
                    l_Error = this.ReadHandlerConfiguration();

                    if (l_Error.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to Read Handler Configuration values"));
                        this.m_bIsInstall = false;
                    }
                    else
                    {
                        if (this.m_EnabledRemoteControl == true)
                        {
                            // The manager receives the service description, this handler and
                            // ZipHelper.UnzipFile as its unzip delegate. The handler counts as
                            // installed only if the manager's Init succeeds.
                            this.m_RemoteControlDownloadManager = new RemoteControlDownloadManager();
                            l_Error = this.m_RemoteControlDownloadManager.Init(this.m_RemoteControServiceDesc, this, new UnZipDlegate(ZipHelper.UnzipFile));
                            if (l_Error.Success == false)
                            {
                                Log4cplus.ERROR_LogMessage("Failed to init remote control download manager");
                            }
                            else
                            {
                                this.m_bIsInstall = true;
                            }
                        }
                        else
                        {
                            // With remote control disabled, removing the component still leaves
                            // the handler marked installed. RemoveRemoteControlComponent only logs
                            // its own failures and does not change the returned error.
                            this.RemoveRemoteControlComponent();
                            this.m_bIsInstall = true;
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

            // Converts the internal Error into the enumeration the Handler base type returns.
            return l_Error.FenbeRexError;
        }


        /// <summary>
        /// Enable/Disable handler
        /// </summary>
        /// <param name="_Enable">Enable/Disable</param>
        /// <param name="ID">HandlerID</param>
        /// <returns>bool statue</returns>
        public override bool Enable(bool _Enable, long ID)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }


        /// <summary>
        /// Verifies if handler is installed
        /// </summary>
        /// <returns>Status</returns>
        public override FenbeRex.BelveRex.eSAEnumerationsError IsInstalled()
        {
            // Maps the installed flag to the two status codes.
            if (this.m_bIsInstall == false)
            {
                return eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            else
            {
                return eSAEnumerationsError.SAHW_NO_ERR;
            }
        }


        /// <summary>
        /// Start Handler
        /// </summary>
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;

            try
            {
                l_Error = new Error();

                // The manager is null when remote control is disabled or Init has not created it,
                // and then only the flag below changes.
                if (this.m_RemoteControlDownloadManager != null)
                {
                    this.m_RemoteControlDownloadManager.Start();
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            // Runs after the try block, so the handler is marked installed even when starting the
            // manager threw. The boolean result still reports that failure.
            this.m_bIsInstall = true;

            return l_Error.Success;
        }


        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;

            try
            {
                l_Error = new Error();
                if (this.m_RemoteControlDownloadManager != null)
                {
                    this.m_RemoteControlDownloadManager.Stop();
                }

                // Clearing the flag lets a later Init run its full configuration path again.
                this.m_bIsInstall = false;
            }

            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }


        /// <summary>
        /// Remove component from Agent if disabled
        /// </summary>
        private void RemoveRemoteControlComponent()
        {

            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = null;

            eRemoteControlStatus l_RemoteControlStatus = eRemoteControlStatus.eNotFound;



            try
            {
                l_Error = new Error();
                // Calls the static RemoteControlDownloadManager method with a status variable set
                // to eNotFound. The returned Error replaces the one created above.
                l_Error = RemoteControlDownloadManager.RemoveRemoteControlComponent(ref l_RemoteControlStatus);

                if (l_Error.Success == false)
                {
                    Log4cplus.WARN_LogMessage("Failed to remove remote control component");
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }


        /// <summary>
        /// Initiate remote control session.
        /// </summary>
        /// <param name="a_ServerInputData">The server input data.</param>
        /// <returns>Success / Failure</returns>
        protected Error LanchRemoteControl(object a_ServerInputData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;
            LaunchRemoteControlConfirmation l_LaunchRemoteControlConfirmation = null;
            RemoteControlNotificationData l_RemoteControlNotificationData = null;
            object l_ObjSatatusVal;

            try
            {
                l_Error = new Error();
                // The checks run in order: first whether remote control is enabled, then whether
                // the component reports eReady. Each rejection sets an error and notifies
                // SAHW_REMOTE_CONTROL with a short status string ("disable" or "notready").
                // Reading the payload and validating it only happen when both checks pass.
                if (this.m_EnabledRemoteControl == false)
                {
                    l_Error.SetError(eSAEnumerationsError.SAHW_ERR_REMOTE_CONTROL_NOT_ENABLED,
                                     "The remote control is not enabled can't not start sesion");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    l_ObjSatatusVal = "disable";
                    this.Notify(eSAHWEventID.SAHW_REMOTE_CONTROL, ref l_ObjSatatusVal);
                }

                else if (this.m_RemoteControlDownloadManager.RemoteControlStatus != eRemoteControlStatus.eReady)
                {

                    l_Error.SetError(eSAEnumerationsError.SAHW_ERR_INTERNAL,
                                     "The remote control component is not ready to use");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    l_ObjSatatusVal = "notready";
                    this.Notify(eSAHWEventID.SAHW_REMOTE_CONTROL, ref l_ObjSatatusVal);
                }


                else
                {
                    // Deserializes the server payload and fills a new notification object. A
                    // failure here, or in validation below, is reported with the "failed" status
                    // string.
                    l_Error = this.ReadRemoteControlSettingsIntoNotificationStructure(a_ServerInputData, ref l_RemoteControlNotificationData);
                    if (l_Error.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to read remote control settings into notification structure");
                        l_ObjSatatusVal = "failed";
                        this.Notify(eSAHWEventID.SAHW_REMOTE_CONTROL, ref l_ObjSatatusVal);
                    }
                    else
                    {
                        // Validation uses the populated notification. It needs a server address, a
                        // user name and, unless the user name is "undefined", a domain.
                        l_Error = RemoteControlCommandValidation(l_RemoteControlNotificationData);
                        if (l_Error.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to validate the remote control command settings");
                            l_ObjSatatusVal = "failed";
                            this.Notify(eSAHWEventID.SAHW_REMOTE_CONTROL, ref l_ObjSatatusVal);
                        }

                        else
                        {

                            #region Create initLaunchRemoteControlConfirmation

                            // A new confirmation engine is created for each request. This
                            // handler's Notify and SendActivityLog are subscribed so the engine
                            // can report status and activity for this session.
                            l_LaunchRemoteControlConfirmation = new LaunchRemoteControlConfirmation();
                            l_LaunchRemoteControlConfirmation.OnNotifed += Notify;
                            l_LaunchRemoteControlConfirmation.OnSendActivityLog += SendActivityLog;


                            // Init l_LaunchRemoteControlConfirmation
                            l_Error = l_LaunchRemoteControlConfirmation.Init(this.m_RemoteControServiceDesc,
                                                                             this.
                                                                                 m_AdministratorMsg,
                                                                             this.
                                                                                 m_RemoteControlHeader,
                                                                             this.m_ConfirmRc);

                            #endregion

                            // From here on, a failure is only logged and returned. Any status
                            // notification for these steps has to come from the engine through the
                            // subscribed Notify handler.
                            if (l_Error.Success == false)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Failed to init launch remote control confirmation engine"));
                            }
                            else
                            {
                                // Preparation must succeed before the launch call is made with the
                                // same notification data.
                                l_Error = l_LaunchRemoteControlConfirmation.PreparationForStartRemoteControl(l_RemoteControlNotificationData);
                                if (l_Error.Success == false)
                                {
                                    Log4cplus.ERROR_LogMessage(string.Format("Failed to prepare remote control settings"));
                                }
                                else
                                {
                                    // The launch result becomes the method's result, and
                                    // InvokeAction reduces it to success or an internal error.
                                    l_Error = l_LaunchRemoteControlConfirmation.LaunchRemoteControl(l_RemoteControlNotificationData);
                                    if (l_Error.Success == false)
                                    {
                                        Log4cplus.ERROR_LogMessage(string.Format("Failed to launch remote control"));
                                    }
                                }
                            }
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
        /// Reads the remote control settings into notification structure.
        /// </summary>
        /// <param name="a_ServerInputData">The server input data.</param>
        /// <param name="a_RemoteControlNotificationData">The remote control notification data.</param>
        /// <returns>Success / Failure</returns>
        protected Error ReadRemoteControlSettingsIntoNotificationStructure(object a_ServerInputData,
                                                                  ref RemoteControlNotificationData
                                                                      a_RemoteControlNotificationData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = null;
            VisitorsDevicesSchema l_ServerInput = null;
            string l_TargetUserName = string.Empty;
            short l_Port = 0;

            try
            {
                l_Error = new Error();
                // The payload object is turned into a string and deserialized as
                // VisitorsDevicesSchema. Every field used below comes from its
                // m_RemoteControlSchema member.
                l_ServerInput = ManagedToolLib.DeSerializeStringToObject<VisitorsDevicesSchema>(a_ServerInputData.ToString());

                // A new object is assigned before any check, so the caller gets a partly filled
                // notification even when a later step fails.
                a_RemoteControlNotificationData = new RemoteControlNotificationData();

                #region Populate server input

                // The administrator name is required. Without it no other field is filled and the
                // error is returned.
                l_TargetUserName = l_ServerInput.m_RemoteControlSchema.AdministratorName;
                if (string.IsNullOrEmpty(l_TargetUserName) == true)
                {
                    l_Error.SetError(0, "The administrator name value was not sent in the remote control command");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
                else
                {
                    a_RemoteControlNotificationData.MessageHeader = m_RemoteControlHeader;

                    // The body is the server message with its placeholders replaced by the
                    // administrator name. It is null when formatting fails.
                    a_RemoteControlNotificationData.MessageBody =
                        this.FormatDisplayMessage(l_TargetUserName, l_ServerInput.m_RemoteControlSchema.Message);

                    a_RemoteControlNotificationData.ClientName = l_ServerInput.m_RemoteControlSchema.Encoding;
                    a_RemoteControlNotificationData.DomainName = l_ServerInput.m_RemoteControlSchema.DomainName;
                    a_RemoteControlNotificationData.UserName = l_ServerInput.m_RemoteControlSchema.CompUserName;

                    a_RemoteControlNotificationData.VncServerAddress = l_ServerInput.m_RemoteControlSchema.ServerUrl;


                    // A session ID that does not parse falls back to the remote-access session ID
                    // constant. It never causes an error.
                    a_RemoteControlNotificationData.SessionID = ParseSessionID(l_ServerInput.m_RemoteControlSchema.SessionID);

                    a_RemoteControlNotificationData.AcceptString = l_ServerInput.m_RemoteControlSchema.Confirmation;
                    a_RemoteControlNotificationData.DenyString = l_ServerInput.m_RemoteControlSchema.Refuse;
                    // A missing button label becomes "More". For example, a null or empty value
                    // gives "More".
                    if (string.IsNullOrEmpty(l_ServerInput.m_RemoteControlSchema.SowMore) == true)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Show more was not accepted from FenbeRex server, using default value {0}", "More"));
                        a_RemoteControlNotificationData.ShowMoreButtonValue = "More";
                    }

                    else

                    {
                        a_RemoteControlNotificationData.ShowMoreButtonValue = l_ServerInput.m_RemoteControlSchema.SowMore;
                    }

                    // The port must parse as a 16-bit signed number. "5900" gives 5900, but
                    // "70000" is above 32767 and fails, so the method returns the parse error and
                    // skips the RTL and encryption steps.
                    if (short.TryParse(l_ServerInput.m_RemoteControlSchema.Port, out l_Port) == true)
                    {
                        a_RemoteControlNotificationData.VncServerPort = l_Port;

                        // The comparison ignores case, so "rtl" or "Rtl" gives true. A null, empty
                        // or other value gives false.
                        if (string.IsNullOrEmpty(l_ServerInput.m_RemoteControlSchema.RTL) == false &&

                            l_ServerInput.m_RemoteControlSchema.RTL.ToUpper() == "RTL")
                        {
                            a_RemoteControlNotificationData.RTL = true;
                        }
                        else
                        {
                            a_RemoteControlNotificationData.RTL = false;
                        }

                        #region Encryption

                        // Writes the encryption setting to ultravnc.ini and fills the repeater
                        // fields. Its Error becomes this method's result.
                        l_Error = ReadRepeaterAndEncryptionData(l_ServerInput, a_RemoteControlNotificationData);
                        if (l_Error.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage("Failed to read repeater and encryption data");
                        }

                        #endregion Encryption
                    }
                    else
                    {
                        l_Error.SetError(0,
                                         string.Format("Failed to parse port value {0}",
                                                       l_ServerInput.m_RemoteControlSchema.Port));
                        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                    }
                }
                #endregion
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
        /// Validates the remote control command arguments
        /// </summary>
        /// <param name="a_RemoteControlNotificationData">The remote control notification data.</param>
        /// <returns>Success / Failure</returns>
        private Error RemoteControlCommandValidation(RemoteControlNotificationData a_RemoteControlNotificationData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = null;

            try
            {
                l_Error = new Error();

                // The checks run in order and stop at the first missing value. For example,
                // UserName "undefined" with an empty DomainName passes. UserName "bob" with an
                // empty DomainName fails with the domain error.
                if (string.IsNullOrEmpty(a_RemoteControlNotificationData.VncServerAddress) == true)
                {
                    l_Error.SetError(0, "The VNC server address value was not sent in the remote control command");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
                else if (string.IsNullOrEmpty(a_RemoteControlNotificationData.UserName) == true)
                {
                    l_Error.SetError(0, "The target user nsme was not sent in the remote control command");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
                else if (a_RemoteControlNotificationData.UserName != "undefined" &&

                         string.IsNullOrEmpty(a_RemoteControlNotificationData.DomainName) == true)
                {
                    l_Error.SetError(0, "The domain was not sent in the remote control command");
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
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
        /// Formats the display message.
        /// </summary>
        /// <param name="a_AdministratorName">Name of the administrator.</param>
        /// <param name="a_MessageFromServer">The message from server.</param>
        /// <returns></returns>
        private string FormatDisplayMessage(string a_AdministratorName, string a_MessageFromServer)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;

            string l_DisplayMessage = null;

            int l_DelimNoAdminFormatStr = 0;

            try
            {
                l_Error = new Error();

                //Server doesn't send a message
                if (string.IsNullOrEmpty(a_MessageFromServer) == true)
                {
                    // Falls back to the configured template that FormatRemoteControlMessage
                    // already converted. That template goes through the same conversion again
                    // below.
                    Log4cplus.WARN_LogMessage(string.Format("The agent did not get the message to display using default value, {0}", this.m_AdministratorMsg));
                    a_MessageFromServer = this.m_AdministratorMsg;
                }

                // Converts the message in place to .NET placeholders and returns how many
                // administrator-name arguments it needs.
                l_Error = this.ParseServerMessageContent(ref a_MessageFromServer, ref l_DelimNoAdminFormatStr);
                if (l_Error.Success == false)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Failed to Parse Server Message Content  message content {0}", a_MessageFromServer));
                    // A conversion failure is cleared rather than reported, so the method returns
                    // null and the caller stores a null MessageBody.
                    l_Error.Reset();
                }
                else
                {
                    // Each format argument is the administrator name. For example, a count of 2
                    // gives an array holding the name twice, so a template with {0} and {1} shows
                    // the name in both places.
                    var l_StringFormatArguments = new object[l_DelimNoAdminFormatStr];
                    for (int i = 0; i < l_DelimNoAdminFormatStr; i++)
                    {
                        l_StringFormatArguments[i] = a_AdministratorName;
                    }

                    // string.Format throws FormatException when the template refers to an index
                    // the array does not have. For example, a count of 1 with a {1} in the
                    // template throws, and the catch below returns null.
                    l_DisplayMessage = string.Format(a_MessageFromServer, l_StringFormatArguments);
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                // An exception always produces a null message, never a partly formatted one.
                l_DisplayMessage = null;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_DisplayMessage;

        }


        /// <summary>
        /// Parses the session ID value
        /// </summary>
        /// <param name="a_SessionIDAsString">The session ID as string.</param>
        /// <returns></returns>
        private int ParseSessionID(string a_SessionIDAsString)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            int l_SessionID = 0;

            // int.TryParse returns false for null, empty, non-numeric or out-of-range text, so all
            // of these take the fallback branch.
            if (int.TryParse(a_SessionIDAsString, out l_SessionID) == true)
            {
                Log4cplus.INFO_LogMessage(string.Format("Session ID value is {0}", l_SessionID));
            }
            else
            {
                // The fallback uses the remote-access constant, so a server session ID that cannot
                // be read is treated as a remote-access session.
                l_SessionID = ApplicationDefinitions.FENBEREX_REMOTE_ACCESS_SESSION_ID;
                Log4cplus.WARN_LogMessage(string.Format("Paramerter {1} could not be parsed assuming remote access is {0}", ApplicationDefinitions.FENBEREX_REMOTE_ACCESS_SESSION_ID, a_SessionIDAsString));
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_SessionID;
        }



        private Error ParseServerMessageContent(ref string a_MessageContent, ref int a_DelimNoAdminFormatStr)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;
            string l_OutputTempalte = string.Empty;
            string[] l_InputPatterns = null;

            try
            {
                l_Error = new Error();
                // This list adds the .NET forms {0} and {1} to the forms used for the configured
                // message, so server text may already use .NET placeholders.
                l_InputPatterns = new string[] { "%s", "%0:s", "%0", "%1", "{0}", "{1}" };
                // The converted text goes to a separate output string and the placeholder count
                // comes back through the ref parameter.
                l_Error = StringManipulation.ConvertMsgAnsiToNetStrings(ref a_MessageContent, ref l_OutputTempalte,
                                                                        l_InputPatterns, ref a_DelimNoAdminFormatStr);

                if (l_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to conver msg ansi to net strings"));
                }
                else
                {
                    // The caller's string is replaced only on success. On failure it keeps its
                    // original text.
                    a_MessageContent = l_OutputTempalte;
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
        /// Reads the repeater and encryption data.
        /// </summary>
        /// <param name="a_ServerInput">The server input.</param>
        /// <param name="a_RemoteControlNotificationData">The remote control notification data.</param>
        /// <returns> Success / Failure</returns>
        protected Error ReadRepeaterAndEncryptionData(VisitorsDevicesSchema a_ServerInput, RemoteControlNotificationData a_RemoteControlNotificationData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = null;
            // Names the ultravnc.ini key that turns the encryption plugin on or off.
            string l_KeyPlugIn = "UseDSMPlugin";
            string l_ValuePlugIn = string.Empty;

            try
            {
                l_Error = new Error();

                #region Encrypted

                // Both sides are lowercased, so "enc", "ENC" or "Enc" set the value to "1". Any
                // other encoding leaves it as the empty string, which is written as it is. A null
                // encoding throws, and the catch returns the error.
                if (a_ServerInput.m_RemoteControlSchema.Encoding.ToLower() == "ENC".ToLower())
                {
                    l_ValuePlugIn = "1";
                }

                #endregion

                // The ini file is written on every launch, so a request without encryption
                // overwrites a "1" left by an earlier encrypted request.
                l_Error = ChangeEncryptionSetting(l_KeyPlugIn, l_ValuePlugIn);
                if (l_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to change Use DSM Plugin to {0}", l_ValuePlugIn));
                }

                #region Repeater

                else if (string.IsNullOrEmpty(a_ServerInput.m_RemoteControlSchema.GUID) == false)
                {
                    // A repeater GUID from the server turns on EnableSSL as well. The repeater
                    // fields are only set when the ini write succeeded.
                    a_RemoteControlNotificationData.VncRepeaterSessionGuid = a_ServerInput.m_RemoteControlSchema.GUID;
                    a_RemoteControlNotificationData.EnableSSL = true;
                }
                else
                {
                    // Without a GUID, both fields are reset to their "no repeater" values.
                    a_RemoteControlNotificationData.VncRepeaterSessionGuid = string.Empty;
                    a_RemoteControlNotificationData.EnableSSL = false;
                }
                #endregion Repeater
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }


        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Error l_Error = null;

            try
            {
                l_Error = new Error();
                // The operation code is not consulted. Every action is treated as a remote-control
                // launch, and pResultData is left unchanged.
                l_Error = this.LanchRemoteControl(pData);
                if (l_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage("Failed to in lanch remote control");
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            // Any failure becomes SAHW_ERR_INTERNAL, so a specific code such as "not enabled" is
            // visible only in the log and in the notification.
            if (l_Error.Success == false)
            {
                return eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }

            else
            {
                return eSAEnumerationsError.SAHW_NO_ERR;
            }
        }

        #endregion


        #region Methods (Protected)

        #region Methods (12)

        /// <summary>
        /// Reads Handler Configuration
        /// </summary>
        /// <returns>Success / Failure</returns>
        protected Error ReadHandlerConfiguration()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error l_Error = null;
            AgentConfig l_AgentConfig = null;
            string l_MessageFormat = null;
            string l_ConfirmRc = null;

            try
            {
                l_Error = new Error();

                // Reads the shared AgentConfig through CSingleton, so every lookup below sees the
                // same configuration instance.
                l_AgentConfig = CSingleton<AgentConfig>.CreateInstance();
                // The lookup defaults to 0, so a missing key leaves remote control disabled. For
                // example, 1 enables it, and 2 or 0 disable it.
                if (ConfigurationHelper.GetPropertiesValueAsNumber(l_AgentConfig, 
                                                                   "RcLauncherHandler",
                                                                   "EnabledRemoteControl".ToLower(), 0) == 1)
                {
                    this.m_EnabledRemoteControl = true;
                }
                else
                {
                    this.m_EnabledRemoteControl = false;
                }

                // Each later read runs only if the one before it succeeded. The first failure
                // stops the chain, and the fields it did not reach keep their previous or initial
                // values.
                l_Error = ConfigurationHelper.GetPropertiesValue(l_AgentConfig, "RcLauncherHandler",
                                                                 "ConfirmRc".ToLower(), ref l_ConfirmRc);

                if (l_Error.Success == false)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to read the Remote Control Message from agent config file"));
                }
                else
                {
                    // Matches "y", "Y" or "1" without regard to case. Any other value turns
                    // confirmation off.
                    if (l_ConfirmRc.ToLower() == "y" || l_ConfirmRc.ToLower() == "1")
                    {
                        this.m_ConfirmRc = true;
                    }
                    else
                    {
                        this.m_ConfirmRc = false;
                    }

                    // The "RCmessage" template is converted right away into m_AdministratorMsg and
                    // m_DelimNoAdminFormatStr.
                    l_Error = ConfigurationHelper.GetPropertiesValue(l_AgentConfig, "RcLauncherHandler",
                                                                     "RCmessage", ref l_MessageFormat);

                    if (l_Error.Success == false)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to read the remote control confirm from agent config file"));
                    }
                    else
                    {
                        // A conversion failure stops the chain here, so the accept, deny, header,
                        // RTL and service-description keys are not read.
                        l_Error = this.FormatRemoteControlMessage(l_MessageFormat, ref this.m_DelimNoAdminFormatStr);

                        if (l_Error.Success == false)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to format remote control message"));
                        }
                        else
                        {
                            // The remaining keys are read straight into their fields through ref
                            // parameters.
                            l_Error = ConfigurationHelper.GetPropertiesValue(l_AgentConfig, "RcLauncherHandler",
                                                                             "RemoteControlAccept", ref this.m_RemoteControlAccept);

                            if (l_Error.Success == false)
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Failed to read the Remote Control accept from agent config file"));
                            }
                            else
                            {
                                l_Error = ConfigurationHelper.GetPropertiesValue(l_AgentConfig, "RcLauncherHandler",
                                                                                 "RemoteControlDeny", ref this.m_RemoteControlDeny);

                                if (l_Error.Success == false)
                                {
                                    Log4cplus.ERROR_LogMessage(string.Format("Failed to read the Remote Control deny from agent config file"));
                                }
                                else
                                {
                                    l_Error = ConfigurationHelper.GetPropertiesValue(l_AgentConfig, "RcLauncherHandler",
                                                                                     "RemoteControlHeader", ref this.m_RemoteControlHeader);

                                    if (l_Error.Success == false)
                                    {
                                        Log4cplus.ERROR_LogMessage(string.Format("Failed to read the Remote Control header from agent config file"));
                                    }
                                    else
                                    {
                                        l_Error = ConfigurationHelper.GetPropertiesValue(l_AgentConfig, "RcLauncherHandler",
                                                                                         "RTL", ref this.m_RemoteControRTL);

                                        if (l_Error.Success == false)
                                        {
                                            Log4cplus.ERROR_LogMessage(string.Format("Failed to read the Remote Control RTL from agent config file"));
                                        }
                                        else
                                        {
                                            l_Error = ConfigurationHelper.GetPropertiesValue(l_AgentConfig, "RcLauncherHandler",
                                                                                             "RemoteControlServiceDescription", ref this.m_RemoteControServiceDesc);

                                            if (l_Error.Success == false)
                                            {
                                                Log4cplus.ERROR_LogMessage(string.Format("Failed to read the Remote Control dervice description from agent config file"));
                                            }
                                            else
                                            {
                                                // The agent version is appended with no separator,
                                                // and the result is the description later given to
                                                // the download manager and the confirmation engine.
                                                this.m_RemoteControServiceDesc = this.m_RemoteControServiceDesc +
                                                                                       l_AgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.AgentVersion;
                                            }
                                        }
                                    }
                                }
                            }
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

        protected Error FormatRemoteControlMessage(string a_Message, ref int a_DelimNoAdminFormatStr)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            int l_DelimNoAdminFormatStr = 0;

            // The accepted placeholder forms for the configured message. Unlike the list for
            // server messages, it has no .NET-style {0} or {1}.
            string[] l_InputPatterns = new string[] { "%s", "%0:s", "%0", "%1" };

            // replace all known patterns to .net patterns

            l_Error = StringManipulation.ConvertMsgAnsiToNetStrings(ref a_Message, ref this.m_AdministratorMsg, l_InputPatterns, ref l_DelimNoAdminFormatStr);

            // On failure the count is set to -1 instead of the converted value. m_AdministratorMsg
            // keeps whatever the conversion left in it.
            if (l_Error.Success == false)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to convert msg ansi to net strings - rcmessage"));
                a_DelimNoAdminFormatStr = -1;
            }
            else
            {
                a_DelimNoAdminFormatStr = l_DelimNoAdminFormatStr;
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Error;
        }



        protected void SendActivityLog(string a_message)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                //SendActivityLog
                AgentActionsHelper.SendActivityLog(this, "Remote Control", a_message, null);
            }
            catch (Exception l_Excepction)
            {
                // Exceptions from sending the activity log are only logged, together with the last
                // Win32 error code, so a failed log never stops the confirmation flow that raised
                // it.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
                                                         Marshal.GetLastWin32Error(), l_Excepction.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }



        #endregion

        #endregion Methods (Protected)

        #region Changes To Ultravnc.ini

        /// <summary>
        /// Sets the Use DSM Plugin value in Ultravnc config file
        /// </summary>
        /// <param name="szValue">Value to be written</param>
        /// <returns>Success / Failure</returns>
        private Error ChangeEncryptionSetting(string szKey, string szValue)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = null;


            l_Error = new Error();
            // The ini path is built from the directory of the executing assembly, then
            // "ModularComponents\RemoteControl", then "ultravnc.ini".
            string l_FullFileNameAndPathToVncConfigFile = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                              "ModularComponents\\RemoteControl"), "ultravnc.ini");

            // A missing file is an error, so the key is only written into an existing file.
            if (File.Exists(l_FullFileNameAndPathToVncConfigFile) == false)
            {
                l_Error.SetError(0,
                                 string.Format("Ultravnc config file not found,Path: {0}",
                                               l_FullFileNameAndPathToVncConfigFile));
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }
            else if (ExternCalls.WritePrivateProfileString("admin",
                                                      szKey, szValue, l_FullFileNameAndPathToVncConfigFile) != 1)
            {
                // Writes the key under the "admin" section. Any return value other than 1 counts
                // as failure, and the last Win32 error code is recorded in the Error.
                l_Error.SetError(Marshal.GetLastWin32Error(), "Failed to set the path value Ultravnc config file");
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }


            Log4cplus.DEBUG_LogMessage("Leave");

            return l_Error;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        #endregion

        #endregion

    }
}
