/*
 * Turns device events of the agent worker into outbound server requests. Init prepares the shared
 * device manager, registers HWCalbackInstance as the global listener's connect callback and
 * records which request names map to which device entries. Each hardware event then reaches
 * HWCalbackInstance, which casts its payload to the type that event carries and hands it to a Send
 * or helper method. Most of these fill a post structure (servlet, URL tail, RDS flag, body,
 * completion delegate) and enqueue it on the post-to-server queue, so the network send happens
 * later, outside this call. The remaining handlers adjust periodic status timers, reset
 * communication settings, signal the worker to close or launch an uninstall process.
 */
namespace FenbeRex.AgentWorker {
  using System;
  using System.Collections.Generic;
  using EvvoZo.HardwareInterface;
  using FenbeRex.AgentObjectsManager;
  using FenbeRex.ZendaNex.UnmanagedInterface;
  using FenbeRex.ZendaNex;
  using System.Xml;
  using System.Threading;
  using FenbeRex.BelveRex;
  using FenbeRex.ZendaNex.AgentConfiguration;
  using FenbeRex.ZendaNex.Communication;
  using FenbeRex.ZendaNex.Error;
  using FenbeRex.AgentObjectsManager.Configuration;
  using System.IO;
  using System.Diagnostics;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using FenbeRex.AgentObjectsManager.Helpers;
  using System.Text;
  using FenbeRex.AgentObjectsManager.MachineID;
  using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
  using  FenbeRex.AgentObjectsManager.FenbeRexHandlers.PerformanceMonitoring;
  using FenbeRex.AgentWorker.Helpers;
  using FenbeRex.AgentObjectsManager.Handlers.F11.VideoRecording;
  using FenbeRex.AgentObjectsManager.Handlers.RemoteControl;
  using System.Security.Permissions;
  using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices;
  using System.Linq;
  using FenbeRex.AgentObjectsManager.Handlers.AI;
  using ObjectManagerHelper = FenbeRex.AgentObjectsManager.ObjectManagerHelper;

  public partial class SAHardwareImplementations : SAHardwareBase {

    /// <summary>
    /// The flag is static, so every instance shares it. Once a successful Init has set it, later
    /// Init calls return at once unless bForceReload is true. A caught exception in
    /// BuildReqhttpToObject clears it.
    /// </summary>
    public static bool bObjSuccessfullyLoaded;
    /// <summary>
    /// Maps a request name such as "InventoryReq" to the device binding found for it. Only
    /// BuildRowReq2Device fills it, and it refuses a key that is already present.
    /// </summary>
    private Dictionary<string, FenbeRexHtml2FenbeRexComponets > m_Request2DeviceMgrDevice;
    
    public SAHardwareImplementations() {
          Log4cplus.DEBUG_LogMessage("Enter");
          // Created up front so BuildRowReq2Device can add to it without a null check.
          this.m_Request2DeviceMgrDevice = new Dictionary<string, FenbeRexHtml2FenbeRexComponets>();
          Log4cplus.DEBUG_LogMessage("Leave");
        }

    /// <summary>
    /// Does no more than call Destruct, so disposing and destructing release the device manager the
    /// same way.
    /// </summary>
    public override void Dispose()
        {
          Log4cplus.DEBUG_LogMessage("Enter");
          Destruct();
          Log4cplus.DEBUG_LogMessage("Leave");
        }

/// <summary>
/// Releases the device manager and always reports true. Any exception from Dispose reaches the
/// caller; StopHW instead catches it and returns false.
/// </summary>
public override bool Destruct() {
          Log4cplus.DEBUG_LogMessage("Enter");
          CSingleton<DeviceManager>.CreateInstance().Dispose();
          Log4cplus.DEBUG_LogMessage("Leave");
	  return true;
	}

/// <summary>
/// Prepares the device layer in a fixed order: register the event callback, initialize the device
/// manager, generate its objects, then bind request names. Each step runs only if the one before it
/// succeeded. A failure is logged and makes the result false, and any exception is caught, logged
/// and returned as false.
/// </summary>
public override bool Init(bool bForceReload = false)
        {
          bool bIsSuccessful = false;
          Log4cplus.DEBUG_LogMessage("Enter");
          try {
                // Skips the work when an earlier call already succeeded. Passing bForceReload =
                // true repeats the whole sequence.
                if (bObjSuccessfullyLoaded && bForceReload == false) {
                  return true;
                }

                // The callback is registered before the device manager initializes, so events
                // raised during Init or GenerateObjects already reach HWCalbackInstance.
                CSingleton<GlobalListener>.CreateInstance().DelegateConnectCallbackHw2Device =
                    new GlobalListener.StatusChangedSignature(HWCalbackInstance);
                    
                // Optimistic default; each failing branch below sets it back to false.
                bIsSuccessful = true;

                if (CSingleton<DeviceManager>.CreateInstance().Init() == false) {
                  Log4cplus.ERROR_LogMessage("failed to initialize Hardware Implementations");
                  bIsSuccessful = false;
                } else if (CSingleton<DeviceManager>.CreateInstance().GenerateObjects() == false) {
                  Log4cplus.ERROR_LogMessage("failed to generate objects");
                  bIsSuccessful = false;
                } else {
                  // Set before the binding step, so the objects count as loaded even when binding
                  // reports false and Init returns false.
                  bObjSuccessfullyLoaded = true;

                  // A false result here comes only from a duplicate request name. Devices that
                  // cannot be found are logged as warnings inside BuildRowReq2Device and do not
                  // count as failures.
                  bIsSuccessful = BuildReqhttpToObject();
                  if (bIsSuccessful == false) {
                    Log4cplus.WARN_LogMessage("Warning: Some of the potential devices were not initiated properly and listed above");
                  }
                }
                

          } catch (Exception ex) {
              Log4cplus.ERROR_LogMessage(string.Format(
                "Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
              bIsSuccessful = false;
          }
          Log4cplus.DEBUG_LogMessage("Leave");
          return bIsSuccessful;
        }

    /// <summary>
    /// Binds each known request name to its device-manager entry, nine rows in all. Results are
    /// combined with &amp;=, which on bool does not short-circuit, so every row is tried even after
    /// one fails. An exception is logged and clears bObjSuccessfullyLoaded, but the returned value
    /// reflects only the rows combined before the exception.
    /// </summary>
    public bool BuildReqhttpToObject() {
        Log4cplus.DEBUG_LogMessage("Enter");
        bool bIsSuccessful = true;

      try {
    

        // build bind
         var CurrentHW = CSingleton<DeviceManager>.CreateInstance().DeviceNamesMap;
        // InventoryReq--> Inventory
        bIsSuccessful &= BuildRowReq2Device("InventoryReq", "Inventory");
        // A request name and its device name need not match in form: ReportSessionReq binds to
        // ReportSessions, and BroadcastReq binds to BroadCastLauncher.
        bIsSuccessful &= BuildRowReq2Device("ReportSessionReq", "ReportSessions");
        bIsSuccessful &= BuildRowReq2Device("RTMonitoringReq", "RTMonitoring");
        bIsSuccessful &= BuildRowReq2Device("PerformanceMonitoringReq", "PerformanceMonitoring");
        
        bIsSuccessful &= BuildRowReq2Device("AgentUpgradeReq", "AgentUpgrade");
        
        bIsSuccessful &= BuildRowReq2Device("RcLauncherReq", "RcLauncher");
        bIsSuccessful &= BuildRowReq2Device("ChatLauncherReq", "ChatLauncher");
        bIsSuccessful &= BuildRowReq2Device("BroadcastReq", "BroadCastLauncher");

        // Add HotKey Implementations
        bIsSuccessful &= BuildRowReq2Device("HotKeyReq", "HotKey");

      } catch (Exception ex) {
        Log4cplus.ERROR_LogMessage(string.Format(
          "Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
        bObjSuccessfullyLoaded = false;
      }
      Log4cplus.DEBUG_LogMessage("Leave");
      return bIsSuccessful;
    }// Build ReqhttpToObject
    
    /// <summary>
    /// Adds one request-to-device binding. Returns false only when the request name is already
    /// bound, and the existing entry is kept. When the device manager cannot find the device, the
    /// row is skipped with a warning and the method still returns true, so a missing device does
    /// not fail Init. Example: BuildRowReq2Device("HotKeyReq", "HotKey") with no HotKey device
    /// leaves the map unchanged and returns true.
    /// </summary>
    protected bool BuildRowReq2Device(string CompilerName, string DeviceName) {
      Log4cplus.DEBUG_LogMessage("Enter");
      bool bIsSuccessful = true;
      
      bIsSuccessful = true;
      
            bIsSuccessful = m_Request2DeviceMgrDevice.ContainsKey(CompilerName);
            if (bIsSuccessful == true) {
              Log4cplus.ERROR_LogMessage(string.Format(
                "m_Request2DeviceMgrDevice.ContainsKey {0})", CompilerName));
              
              bIsSuccessful = false;
            } else {
              bIsSuccessful = true;
          
              DeviceInfoClass DeviceInfo = new DeviceInfoClass();
              // get device info
              eSAEnumerationsError errResult = eSAEnumerationsError.SAHW_NO_ERR;
              // FindDeviceInfo fills DeviceInfo through out, replacing the empty instance created
              // above. Only SAHW_NO_ERR counts as found.
              errResult = CSingleton<DeviceManager>.CreateInstance().FindDeviceInfo(DeviceName, out DeviceInfo);
              if (errResult != eSAEnumerationsError.SAHW_NO_ERR) {
                Log4cplus.WARN_LogMessage(string.Format(
                  "Warn: Failed to find FindDeviceInfo {0}, continue iterating other devices", DeviceName));
                bIsSuccessful = true;
              } else {
                // The binding holds the device info and the device name; the request name is the
                // map key.
                FenbeRexHtml2FenbeRexComponets objBind = new FenbeRexHtml2FenbeRexComponets();
                objBind.m_DeviceInfo = DeviceInfo;
                objBind.m_FenberexHtmlComponentName = DeviceName;
                m_Request2DeviceMgrDevice.Add(CompilerName, objBind);
              }
            }
            
      Log4cplus.DEBUG_LogMessage("Leave");
      return bIsSuccessful;
    }// BuildRowReq2Device
    
    /// <summary>
    /// Dispatches one hardware event. The payload type depends on the event: most carry a
    /// HandlerPostInformationData, and others carry an enum value, a string, a bool, a byte array,
    /// an object array or a dedicated DTO. Each case casts pData directly, so a payload of the
    /// wrong type throws out of this method. Handler failures are only logged. The method returns
    /// true for every event that does not throw, and events with no case are ignored.
    /// </summary>
    public bool HWCalbackInstance(long lDeviceId, eSAHWEventID iEvent, ref object pData)
    {
      Log4cplus.DEBUG_LogMessage("Enter");
      DeviceInfoClass deviceInfo = null;
      // get device info
      CSingleton<DeviceManager>.CreateInstance().FindDeviceInfo("Inventory", out deviceInfo);

      // The queue is fetched once and passed to every handler below that enqueues a post.
      IPostToServerMsgQ pPostToServerMsgQ = CSingleton<PostToServerMsgQ>.CreateInstance();
      
  switch (iEvent)
  {
    case eSAHWEventID.SAHW_RT_MONITORING_CHANGED_REQ_INVENTORY:
        // The inventory request status goes through RDS (true) with the STATUS_REQUEST_INVETORY
        // code. pData must be a HandlerPostInformationData.
        if (SendStatusCodeToServer(pData, true, eServerStatusCode.STATUS_REQUEST_INVETORY) == false) {
          Log4cplus.ERROR_LogMessage("Error: failed to send inventory request status");
        }
      break;

    case eSAHWEventID.SAHW_STOP_SEND_STATUS_CODE:
      // Here pData is an ePeriodicSendStatusNames value. The timer is changed with -1 for both
      // numeric arguments, whereas EnableSendStatus passes 0 and a default interval.
      ePeriodicSendStatusNames periodicName = (ePeriodicSendStatusNames)pData;
      if (CSingleton<SendPeriodingStatus>.CreateInstance().ChangePeriodWrapper(periodicName, -1, -1) == false) {
        Log4cplus.ERROR_LogMessage(string.Format(
              "Error: failed in ChangePeriod function"));
      }
      break;

    case eSAHWEventID.SAHW_ENABLE_STATUS_CODE:
        // Re-enabling picks the timer's default interval inside EnableSendStatus; an unsupported
        // timer name is logged there and returns false.
        ePeriodicSendStatusNames e_periodicName = (ePeriodicSendStatusNames)pData;
        if (EnableSendStatus(e_periodicName ) == false) {
          Log4cplus.ERROR_LogMessage(string.Format(
          "Error: Failed to enable send status"));
        }
      break;

    case eSAHWEventID.SAHW_INVENTORY_GENERATION:
            // pData carries the uncompressed inventory XML in HandlerData; SendInventoryData
            // compresses it and queues it.
            if (SendInventoryData(pPostToServerMsgQ, pData) == false) {
              Log4cplus.ERROR_LogMessage("Error: Failed to post Inventory buffer to the server");
            }

      break;

    case eSAHWEventID.SAHW_REPORT_SESSIONS:
      // A fresh HWImpReportSessions is created for each event, so no report state carries over
      // between events.
      HWImpReportSessions  l_ReportClass = new HWImpReportSessions();
      if (l_ReportClass.ReportSessionsToServer(pPostToServerMsgQ, pData) == false) {
        Log4cplus.ERROR_LogMessage(string.Format(
              "Error: failed in ReportSessionsToServer"));
      }
      break;

    case eSAHWEventID.SAHW_MONITORING_PERFORMANCE :
          // pData must be a PrefomanceMonitoringResultSchema, not the HandlerPostInformationData
          // most other cases carry.
          if (SendMonitoringData(pPostToServerMsgQ, pData) == false) {
              Log4cplus.ERROR_LogMessage("Error in sending Monitoring Data");
          }
      break;

        case eSAHWEventID.SAHW_REMOTE_CONTROL :
            string remoteControlStatus = (string)pData;
            // The literal "wakeupflag" is a local signal, not a status to report. It sets the HTTP
            // get-request handler's main-thread signal so messages are fetched sooner. Any other
            // string is forwarded to the server by SendRemoteControlStatus.
            if (remoteControlStatus == "wakeupflag") {
                HttpGetReqHandler httpGetReqHndlr = CSingleton<HttpGetReqHandler>.CreateInstance();
                string disableAgentValue = CSingleton<AgentConfig>.CreateInstance().m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent.ToUpper();
                // DisableAgent is upper-cased before the test, so "y", "1", "Yes" and "YES" all
                // count as disabled and suppress the wake-up. Any other value, including an empty
                // one, lets the signal through.
                if (!(disableAgentValue == "Y" || disableAgentValue == "1" || disableAgentValue == "YES"))
                {
                    httpGetReqHndlr.MainThreadSignal.Set();
                }
                else
                {
                    Log4cplus.INFO_LogMessage("Notification for accelerating \"get message\" has bee receive but is not executed since agent is disabled");
                }
            } else {
                SendRemoteControlStatus(pPostToServerMsgQ, remoteControlStatus);
            }
        break;
      case eSAHWEventID.eHwRemoteControlGet:
          {
              // Only reads the class name of the Inventory device info; nothing is sent for this
              // event.
              string l_deviceMgrClass = deviceInfo.m_sClass;
              break;
          }
      case eSAHWEventID.SAHW_DISABLE_AGENT:
          HttpGetReqHandler httpObj = CSingleton<HttpGetReqHandler>.CreateInstance();
      // pData is the disable-agent time string, which is handed to the polling scheduler.
      string szDisableAgentTime = (string)pData;
      const int ciDefatulIntervalTime = 300;
      // The duration starts at 300 seconds and is passed by reference, so
      // SchedPollingDisableAssetTime can replace it.
      int izI64DurationInSeconds = ciDefatulIntervalTime;
      if (httpObj.SchedPollingDisableAssetTime(szDisableAgentTime, ref izI64DurationInSeconds) == false) {
        Log4cplus.ERROR_LogMessage(string.Format(
         "Error: Failed in GenerateAgentStatusToServer"));
      }
      break;

    case eSAHWEventID.SAHW_REQUEST_HOTKEY_SESSION_ID:
        // A session-id request is the one status code for which SendStatusCodeToServer asks to
        // wait for the server's response.
        if(SendStatusCodeToServer(pData, true, eServerStatusCode.STATUS_CAPTURE_SESSION_ID) == false) {
           Log4cplus.ERROR_LogMessage("Error: failed to post session id request");
          }
      break;

    case eSAHWEventID.SAHW_HOT_KEY_EVENT:
          // pData carries the captured image and its URL tail; they are queued unchanged.
          if (SendScreenCapture(pPostToServerMsgQ, pData) == false) {
                   Log4cplus.ERROR_LogMessage("Error: Failed to send screen image to the server");
            }

      break;
    case eSAHWEventID.eHWRestoreAgentCommParam:
      // The restore and resend events both run RestCommunicationValues and differ only in the
      // argument passed.
      if (RestCommunicationValues(false) == false) {
                  Log4cplus.ERROR_LogMessage("Error: Failed to reset rds communication values");
            }
      break;
    case eSAHWEventID.eHWResendAgentCommParam:
      if (RestCommunicationValues(true) == false) {
                  Log4cplus.ERROR_LogMessage("Error: Failed to reset server communication values");
            }
      break;

     case eSAHWEventID.SAHW_RESET_AGENT_WORKER_EVENT:
      // Signals the close event; the worker process that waits on it does the shutdown.
      if (ResetAgentWorker() == false) {
                Log4cplus.ERROR_LogMessage(string.Format(
              "Error: Failed to reset agent worker"));
            }
      break;
      
      case eSAHWEventID.SAHW_UNINSTALL_AGENT_EVENT:
      // The uninstall result is an Error object, and its Success flag decides whether to log.
      if (CallUninstallAgent(pData).Success == false) {
                Log4cplus.ERROR_LogMessage(string.Format(
              "Error: Failed to call uninstall agent utilities"));
            }
      break;

      case eSAHWEventID.SAHW_GET_SERVER_LOG_ID:
      // The servlet, URL tail and body all come from the payload, so this case only forwards it.
      if (GetServerLogID(pPostToServerMsgQ, pData) == false) {
                Log4cplus.ERROR_LogMessage(string.Format(
              "Error: Failed to send message to server log"));
            }
      break;

      case eSAHWEventID.SAHW_PATCH_MANAGEMENT_REPORT:
       // The install report and the scan report below go to different servlets, and their URL
       // parameters differ in letter case.
       if (SendPachInstallReport(pPostToServerMsgQ, pData) == false) {
                Log4cplus.ERROR_LogMessage(string.Format(
              "Error: Failed to send patch install report"));
            }
      break;

      case eSAHWEventID.SAHW_PATCH_MANAGEMENT_SCAN_REPORT:
       if (SendPatchesScanReport(pPostToServerMsgQ, pData) == false) {
                Log4cplus.ERROR_LogMessage(string.Format(
              "Error: Failed to patches scan report"));
            }
      break;

      case eSAHWEventID.SAHW_PATCH_MANAGEMENT_SEND_STATUS_REMEDIATE_REFRESH_LIST:
        // The patch-management status is sent via RDS with the general patch-management code.
        // pData must be a HandlerPostInformationData.
        if(SendStatusCodeToServer(pData, true, eServerStatusCode.STATUS_CODE_PATCH_MANAGEMENT_GENERAL) == false) {
          Log4cplus.ERROR_LogMessage(string.Format(
                    "Error: Failed to Send Status Code To Server {0}", eServerStatusCode.STATUS_CODE_PATCH_MANAGEMENT_GENERAL));
          }
            break;

      case eSAHWEventID.SAHW_SET_MESSAGES_BLOCKING_EXECUTE_FLAG_STATE:
       // pData must be a boxed bool; SetMessagesBlockingExecuteFlagState itself rejects null and
       // other types.
       if (SetMessagesBlockingExecuteFlagState(pData) == false) {
                Log4cplus.ERROR_LogMessage(string.Format(
              "Error: Failed set messages blocking execute flag state"));
            }
      break;

      case eSAHWEventID.SAHW_SEND_AGENT_LOG_FILES:
       // pData is the raw byte array of the log archive.
       if (SendAgentLogZipFileData(pPostToServerMsgQ, pData) == false) {
                Log4cplus.ERROR_LogMessage(string.Format(
              "Error: Failed set messages via SendAgentLogZipFileData"));
            }
      break;

      case eSAHWEventID.SAHW_DYNAMIC_CONFIGURATION_REPORT_ERROR:
       // The setting id travels inside HandlerData as UTF-16 bytes and is decoded by the handler.
       if (SendDynamicConfigurationErrorReport(pData) == false) {
                Log4cplus.ERROR_LogMessage(string.Format(
                    "Error: Failed to send dynamic configuration error report"));
            }
      break;

      case eSAHWEventID.SAHW_SEND_TO_ACTIVITY_LOG:
           // pData is an object array holding the log entry and its completion delegate.
           if (SendActivityLog(pPostToServerMsgQ, pData) == false) {
                   Log4cplus.ERROR_LogMessage(string.Format(
                 "Error: failed to send activity log"));
               }
      break;

      case eSAHWEventID.SAHW_SEND_VIDEO_RECORDING_ENABLED:
           // The payload's ResponseCallback is attached to the queued request.
           if (SendRequestIsVideoTicketEnabled(pPostToServerMsgQ, pData) == false) {
               Log4cplus.ERROR_LogMessage("Failed to send request is video ticket enabled");
           }
          break;

      case eSAHWEventID.SAHW_SEND_VIDEO_RECORDING_TRANSLATIONS:
          // Uses the same RequestIsVideoTicketEnabled payload type as the feature check above, but
          // posts its RequestData as a JSON body.
          if (SendVideoRecordingTranslations(pPostToServerMsgQ, pData) == false) {
               Log4cplus.ERROR_LogMessage("Failed to send request for translations strings");
           }
          break;

      case eSAHWEventID.SAHW_EMBEDDED_SERVICES_STATUS_CODE:
          if (GetEmbeddedServicesList(pPostToServerMsgQ,pData) == false) {
              Log4cplus.ERROR_LogMessage("Failed to send request embedded services list");
          }
          break;

      case eSAHWEventID.SAHW_EMBEDDED_SERVICES_TASK_RESULT:
          // pData is the embedded-services result together with its callback and key.
          if (SendEmbeddedServicesTaskResult(pPostToServerMsgQ,pData) == false) {
              Log4cplus.ERROR_LogMessage("Failed to send embedded services task result");
          }
          break;

      case eSAHWEventID.SAHW_TEAM_VIEWER_START_SESSION_RESULT:
          // The result of a started remote session is handed on with the queue.
          if (SendTeamViewerTaskResult(pPostToServerMsgQ, pData) == false) {
              Log4cplus.ERROR_LogMessage("Failed to send team viewer task result");
          }
          break;

      case eSAHWEventID.SAHW_TEAM_VIEWER_ATTENDED_SESSION_RESULT:
          if (SendAttendedTeamViewerTaskResult(pPostToServerMsgQ,pData) == false) {
              Log4cplus.ERROR_LogMessage("Failed to send attended teamviewer task result");
          }
          break;

      case eSAHWEventID.SAHW_GET_REMOTE_CONTROL_VERSION:
          // pData must be a ComponentlVersionCommand carrying the request and its callback.
          if (SendGetComponentVersion(pPostToServerMsgQ,pData) == false) {
              Log4cplus.ERROR_LogMessage("Failed to send component version request");
          }
          break;

      case eSAHWEventID.SAHW_SEND_TO_AI:
          // pData must be an AiDto naming the zipped log file to upload.
          if (SendAiLogs(pPostToServerMsgQ, pData) == false) {
              Log4cplus.ERROR_LogMessage("Failed to send windows event logs to server");
          }
          break;

      // Events with no case here are accepted silently and still return true.
      default :
          break;
      }// switch (iEvent)
      Log4cplus.DEBUG_LogMessage("Leave");
      return true;
    }// HWCalbackInstance
  
  

    /// <summary>
    /// Serializes a messageType to an XmlDocument through memory. The argument is changed in place:
    /// its loginInformation is replaced by the one MessageFunctions holds, before serialization.
    /// The XML is written as indented UTF-8, read back from position 0, and every attribute on the
    /// root element is removed, such as the namespace declarations XmlSerializer adds. Returns
    /// true; exceptions propagate, and the ref argument is null if one occurs before the document
    /// is created.
    /// </summary>
    private bool ServerGenerateXmlDocFromMemory(
          messageType l_oMessageType,
          ref XmlDocument LoXmlDocument ) {
          Log4cplus.DEBUG_LogMessage("Enter");
          MemoryStream loMemoryStream = null;

          // This XmlDocument will contain the parsed string after load
         LoXmlDocument = null;
        
        using (loMemoryStream = new MemoryStream()) {
          //Set XmlWriterSettings
          XmlWriterSettings loXwSettings = new XmlWriterSettings();
          loXwSettings.Encoding = Encoding.UTF8;
          loXwSettings.NewLineChars = "\r\n";            
          // Entitize writes line breaks inside text as character references, so they survive the
          // reload into XmlDocument.
          loXwSettings.NewLineHandling = System.Xml.NewLineHandling.Entitize;
          loXwSettings.Indent = true;

          // Init the XmlWriter class by our settings          
          XmlWriter loXmlWriter = XmlWriter.Create( loMemoryStream, loXwSettings );

          // Init the XmlSerializer class
          System.Xml.Serialization.
              XmlSerializer loXMLSerializer = new
              System.Xml.Serialization.XmlSerializer( typeof( messageType ) );

          // Login details are set on the caller's object, so the change stays visible to the
          // caller after this method returns.
          l_oMessageType.loginInformation =
                CSingleton<MessageFunctions>.CreateInstance().LoginInformationType;

          //Write the object in XML format to memory
          loXMLSerializer.Serialize(loXmlWriter, l_oMessageType);

          // Rewinds the stream so Load reads the serialized bytes from the start instead of from
          // the end.
          loMemoryStream.Position = 0;

          LoXmlDocument = new XmlDocument();

          LoXmlDocument.Load(loMemoryStream);
          // Root attributes are dropped after loading, so the document's root carries no
          // attributes.
          LoXmlDocument.DocumentElement.Attributes.RemoveAll();

        }// using (loMemoryStream = new MemoryStream())

          Log4cplus.DEBUG_LogMessage("Leave");
          return true;
      }// ServerGenerateXmlDocFromMemory

      
      public override bool EnableRCLauncher(bool _Enable)
        {
            throw new Exception("The method or operation is not implemented.");
        }

      public override bool EnableBroadCastLauncher(bool _Enable)
      {
          throw new Exception("The method or operation is not implemented.");
      }

      public override bool EnableChatLauncher(bool _Enable)
        {
            throw new Exception("The method or operation is not implemented.");
        }

    /// <summary>
    /// Disposes the device manager as Destruct does, but catches any exception, logs it and returns
    /// false.
    /// </summary>
    public override bool StopHW() {
      Log4cplus.DEBUG_LogMessage("Enter");
      bool bIsSuccessful = true;
      
      try{
      CSingleton<DeviceManager>.CreateInstance().Dispose();
      
      } catch (Exception ex) {
        Log4cplus.ERROR_LogMessage(string.Format(
          "Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
        bIsSuccessful = false;
      }
      Log4cplus.DEBUG_LogMessage("Leave");
      return bIsSuccessful;
      }

      /// <summary>
      /// Sends one agent status record with the given code through GenerateAgentStatusToServer,
      /// under the "Status" name and the "agententry" servlet. The action, user, delegate,
      /// force-send flag and session id are taken from the payload. On failure, the payload's
      /// finalize delegate, when set, is called with an empty response and false so the requester
      /// still completes; the method then returns false.
      /// </summary>
      protected bool SendStatusCodeToServer(object pData, bool a_bShouldUseRDS,
        eServerStatusCode  a_eServerStatusCode) {
      Log4cplus.DEBUG_LogMessage("Enter");
      bool bRes = true;

      bool bIsGetServerResp = false;
      ObjectManagerHelper.HandlerPostInformationData lPostResultStatus = null;
      GenerateSendStatusToServer l_GenerateSendStatusToServer = new GenerateSendStatusToServer();
      

      // Only a session-id capture waits for the server's answer; every other code is sent without
      // waiting.
      if (a_eServerStatusCode == eServerStatusCode.STATUS_CAPTURE_SESSION_ID) {
          bIsGetServerResp = true;
      }

      
      lPostResultStatus = (ObjectManagerHelper.HandlerPostInformationData)pData;

      
      
      bool bIsSuccessful = l_GenerateSendStatusToServer.GenerateAgentStatusToServer(
        a_eServerStatusCode,
        "Status",
        "agententry",
        a_bShouldUseRDS, lPostResultStatus.ActionDescription,
       lPostResultStatus.LogInUserName, bIsGetServerResp,
        lPostResultStatus.PostFinalizeOperationDelegate,
        lPostResultStatus.ForceSendRequestInDisableAgentState, lPostResultStatus.SessionID);

      if (bIsSuccessful == false) {
        Log4cplus.ERROR_LogMessage("Error: failed to send status to the server");

        if (lPostResultStatus.PostFinalizeOperationDelegate != null) {
                lPostResultStatus.PostFinalizeOperationDelegate(string.Empty, false, lPostResultStatus);
            }

        bRes = false;
      }
 
      Log4cplus.DEBUG_LogMessage("Leave");
      return bRes;
      }// SendStatusCodeToServer

    /// <summary>
    /// Posts the inventory buffer. The raw XML is first copied to the logs folder as Inventory.xml
    /// and then compressed into the post structure. On a compression failure, the finalize
    /// delegate, when set, is called with an empty response and false, and nothing is queued. On
    /// success the request goes to the "agentinventory" servlet via RDS, and true means only that
    /// it was queued.
    /// </summary>
    protected bool SendInventoryData(IPostToServerMsgQ a_pPostToServerMsgQ, object pData) {
      Log4cplus.DEBUG_LogMessage("Enter");
      bool bRes = true;

      
      ImplPostStructureEx l_PostStructureEx = null;
      ObjectManagerHelper.HandlerPostInformationData l_oHandlerPostInformationData = null;
      GeneralZipXml l_GeneralZipXml = new GeneralZipXml();
      GenerateSendStatusToServer generateSendStatusToServer = new GenerateSendStatusToServer();

      string szAccountEncoded = string.Empty;
      string szComputerNameEncoded = string.Empty; ;
      
      l_oHandlerPostInformationData = (ObjectManagerHelper.HandlerPostInformationData)pData;
 
      // Create packet data structure
      l_PostStructureEx = new ImplPostStructureEx();
      
      l_PostStructureEx.PostFinalizeOperationDelegate =
        l_oHandlerPostInformationData.PostFinalizeOperationDelegate;

      l_PostStructureEx.m_ActionDescription = l_oHandlerPostInformationData.ActionDescription;

      
      l_PostStructureEx.m_bForceSendRequestInDisableAgentState =
        l_oHandlerPostInformationData.ForceSendRequestInDisableAgentState;

      // The copy is taken before compression, so the logs hold the uncompressed XML even when
      // zipping fails.
      generateSendStatusToServer.SaveBufferToLogsFolder("Inventory.xml",
                                                        l_oHandlerPostInformationData.HandlerData);
      // Zip file
      bRes = l_GeneralZipXml.ZipBuffer(l_oHandlerPostInformationData.HandlerData, ref l_PostStructureEx.m_HandlerData);
      if (bRes == false) {
        Log4cplus.ERROR_LogMessage("Error: when try  zip the inventory buffer");

        if (l_oHandlerPostInformationData.PostFinalizeOperationDelegate != null) {
                  l_oHandlerPostInformationData.PostFinalizeOperationDelegate(string.Empty, false, l_oHandlerPostInformationData);
              }

        return false;
      } // if (bRes == false) -> Zip file

      // Create file was successfully zip... continue

      // Get login information
      AgentConfig agentConfig = CSingleton<AgentConfig>.CreateInstance();
      // Both identifiers are percent-encoded for the query string. For example, account "team 1"
      // and serial "PC#7" give "?deflate=1&charset=utf-8&accountId=team%201&serialKey=PC%237".
      szAccountEncoded = Uri.EscapeDataString(agentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account);
      szComputerNameEncoded = Uri.EscapeDataString(agentConfig.m_AgentCommunication.m_oAgentHttpConfig.Serial);
      l_PostStructureEx.m_UrlTail = string.Format(
        "?deflate=1&charset=utf-8&accountId={0}&serialKey={1}",
        szAccountEncoded, szComputerNameEncoded);

      l_PostStructureEx.m_ServletName = "agentinventory";
      l_PostStructureEx.m_bUseRds = true;
      // The session id of the request is carried onto the post.
      l_PostStructureEx.SessionID = l_oHandlerPostInformationData.SessionID;
      a_pPostToServerMsgQ.Enqueue(l_PostStructureEx);


      Log4cplus.DEBUG_LogMessage("Leave");
      return bRes;
    }
    

    /// <summary>
    /// Builds, compresses and queues a performance-monitoring report. The report text is logged in
    /// full at INFO, encoded as UTF-8 and zipped, and a zip failure returns false. If the encoded
    /// sender id is empty, an error is logged and nothing is queued, yet the method still returns
    /// true.
    /// </summary>
    protected bool SendMonitoringData(IPostToServerMsgQ a_pPostToServerMsgQ, object pData) {
      Log4cplus.DEBUG_LogMessage("Enter");

      bool bRes = true;

      // Create packet data structure
      HwImplPostStructure l_PostStructure = null;

      string szResultBuffer = null;
      byte[] LbyteArray = null;
      byte[] lDeflateBuffer = null;
      loginInformationType oLoginInformationType = null;
      GeneralZipXml l_GeneralZipXml = new GeneralZipXml();
      PrefomanceMonitoringResultSchema PerformanceMonitoringResultEntry = (PrefomanceMonitoringResultSchema)pData;
      
       l_PostStructure = new HwImplPostStructure();
      szResultBuffer = PerformanceMonitoringResultEntry.BuildReportsMonitoringBuffer();
      LbyteArray = System.Text.Encoding.UTF8.GetBytes(szResultBuffer);
      Log4cplus.INFO_LogMessage(string.Format(
        "Monitoring Result: {0}", szResultBuffer));
        
      bRes = l_GeneralZipXml.ZipBuffer(LbyteArray, ref lDeflateBuffer);
      if (bRes == false) {
        Log4cplus.ERROR_LogMessage("Error when try to Compression Monitoring Data");
        bRes = false;
      } else {

        l_PostStructure.m_ActionDescription = "PerformanceMonitoring";
        l_PostStructure.m_HandlerData = lDeflateBuffer;

         // Monitoring reports are never forced through while the agent is disabled.
         l_PostStructure.m_bForceSendRequestInDisableAgentState = false;
       
        // Login information is built fresh for each report instead of being read from
        // MessageFunctions.
        oLoginInformationType = GenerateLoginInformation.BuildLoginInformation();
        string szSenderIdEncoded = string.Empty;
        szSenderIdEncoded = Uri.EscapeDataString(oLoginInformationType.SenderID);
        if (string.IsNullOrEmpty(szSenderIdEncoded))
        {
          Log4cplus.ERROR_LogMessage(string.Format(
            "Error: szSenderIdEncoded SenderID was encoded to null"));
        }
        else
        {
          // Only the sender id is percent-encoded; the account goes into the URL as is. For
          // account 42 and sender "PC 1" the tail is "?deflate=1&accountID=42&compID=PC%201".
          l_PostStructure.m_UrlTail = string.Format("?deflate=1&accountID={0}&compID={1}",
                                                    oLoginInformationType.account, szSenderIdEncoded );
          l_PostStructure.m_ServletName = "monitoragent";
          l_PostStructure.m_bUseRds = true;
          a_pPostToServerMsgQ.Enqueue(l_PostStructure);
        }
      }
      
      Log4cplus.DEBUG_LogMessage("Leave");
      return bRes;
      }// SendMonitoringData


    /// <summary>
    /// Queues a screen capture exactly as given. The body and URL tail come from the payload
    /// without compression, and the post goes to "postscreencapture" without RDS. Returns true once
    /// the post is queued; a wrong payload type throws to the caller.
    /// </summary>
    protected bool SendScreenCapture(IPostToServerMsgQ a_pPostToServerMsgQ, object pData) {
      Log4cplus.DEBUG_LogMessage("Enter");
      bool bRes = true;

      ImplPostStructureEx PostStructureEx = null;
      ObjectManagerHelper.HandlerPostInformationData oHandlerPostInformationData = null;

      oHandlerPostInformationData = (ObjectManagerHelper.HandlerPostInformationData)pData;

      PostStructureEx = new ImplPostStructureEx();
      PostStructureEx.PostFinalizeOperationDelegate = oHandlerPostInformationData.PostFinalizeOperationDelegate;
      PostStructureEx.m_ActionDescription = oHandlerPostInformationData.ActionDescription;
      PostStructureEx.m_HandlerData = oHandlerPostInformationData.HandlerData;
      PostStructureEx.m_UrlTail = oHandlerPostInformationData.UrlTail;
      PostStructureEx.m_ServletName = "postscreencapture";
      PostStructureEx.m_bUseRds = false;
      PostStructureEx.m_bForceSendRequestInDisableAgentState =
      oHandlerPostInformationData.ForceSendRequestInDisableAgentState;
      PostStructureEx.SessionID = oHandlerPostInformationData.SessionID;
      a_pPostToServerMsgQ.Enqueue(PostStructureEx);

      Log4cplus.DEBUG_LogMessage("Leave");
      return bRes;
    }// SendScreenCapture


    /// <summary>
    /// Reloads the server connection settings and restarts communication in three steps. It reads
    /// the initial configuration, then refreshes login information and reschedules polling from the
    /// DisableAgent setting, then re-initializes the post queue. Each step runs only when the
    /// previous one succeeded; the first failure is logged and the method returns false.
    /// </summary>
    protected bool RestCommunicationValues(bool a_RestServerValues)
    {
    Log4cplus.DEBUG_LogMessage("Enter");
    bool bRes = true;
    HttpGetReqHandler httpGetReqHndlr = null;

    int izI64DurationInSeconds = 0;

    loginInformationType oOldLoginInformationType = null;
     AgentConfig agentConfig = null;
    httpGetReqHndlr = CSingleton<HttpGetReqHandler>.CreateInstance();
    bRes = httpGetReqHndlr.ReadInitialConfiguration();
    if (bRes == false) {
      Log4cplus.ERROR_LogMessage("Error: Failed to read fenberex server configuration");
      bRes = false;
    } else {

      // save login infomofmaino before new post message
      httpGetReqHndlr.LoginInformation = GenerateLoginInformation.BuildLoginInformation();
      oOldLoginInformationType = CSingleton<MessageFunctions>.CreateInstance().LoginInformationType;
      oOldLoginInformationType.account = httpGetReqHndlr.LoginInformation.account;
      oOldLoginInformationType.ipAddr = httpGetReqHndlr.LoginInformation.ipAddr;
      oOldLoginInformationType.password = httpGetReqHndlr.LoginInformation.password;
      oOldLoginInformationType.SenderID = httpGetReqHndlr.LoginInformation.SenderID;
      oOldLoginInformationType.userName = httpGetReqHndlr.LoginInformation.userName;


      agentConfig = CSingleton<AgentConfig>.CreateInstance();

      // The configured DisableAgent value is passed as the schedule string, and the duration,
      // starting at 0, is passed by reference.
      bRes = httpGetReqHndlr.SchedPollingDisableAssetTime(
          agentConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent, ref izI64DurationInSeconds);

      if (bRes == false) {
        Log4cplus.ERROR_LogMessage(string.Format(
             "Error Failed to schedule get messages timer"));

        bRes = false;
      } else {

        PostToServerMsgQ pPostToServerMsgQ = CSingleton<PostToServerMsgQ>.CreateInstance();
        // The queue is re-initialized last, after the new login and polling schedule are in place.
        bRes = pPostToServerMsgQ.Init();

        if (bRes == false) {
          Log4cplus.ERROR_LogMessage("Error: Failed to in init post to server message queue");
          bRes = false;
        }// if (bRes == false) 
      }
    }

    Log4cplus.DEBUG_LogMessage("Leave");
    return bRes;
    }// RestCommunicationValues


    /// <summary>
    /// Queues a non-POST request via RDS, with the servlet, URL tail and body all taken from the
    /// payload. Exceptions, including a wrong payload type, are caught and make the result false.
    /// </summary>
    protected bool GetServerLogID(IPostToServerMsgQ a_pPostToServerMsgQ, object pData)
    {
    Log4cplus.DEBUG_LogMessage("Enter");

    bool bRes = true;

    HwImplPostStructure l_PostStructure = null;
    ObjectManagerHelper.HandlerPostInformationData oHandlerPostInformationData = null;
    GeneralZipXml l_GeneralZipXml = new GeneralZipXml();

    try {
     
      oHandlerPostInformationData = (ObjectManagerHelper.HandlerPostInformationData)pData;

      l_PostStructure = new HwImplPostStructure();
      // m_bPost false marks this post as a non-POST request.
      l_PostStructure.m_bPost = false;
      l_PostStructure.m_bUseRds = true;
      l_PostStructure.m_ActionDescription = oHandlerPostInformationData.ActionDescription;
      l_PostStructure.m_HandlerData = oHandlerPostInformationData.HandlerData;
      l_PostStructure.m_ServletName = oHandlerPostInformationData.ServletName;
      l_PostStructure.m_UrlTail = oHandlerPostInformationData.UrlTail;
      l_PostStructure.PostFinalizeOperationDelegate = oHandlerPostInformationData.PostFinalizeOperationDelegate;

      l_PostStructure.m_bForceSendRequestInDisableAgentState =
      oHandlerPostInformationData.ForceSendRequestInDisableAgentState;
      
      a_pPostToServerMsgQ.Enqueue(l_PostStructure);
      
    } catch (Exception ex) {
      Log4cplus.ERROR_LogMessage(string.Format(
        "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
      bRes = false;

    }
    Log4cplus.DEBUG_LogMessage("Leave");
    return bRes;
    }
 

    /// <summary>
    /// Compresses a patch-install report and posts it via RDS to the "patchinfo" servlet, with the
    /// account and machine id in the URL. On a zip failure, the finalize delegate, when set, is
    /// called with an empty response and false, and nothing is queued. bRes is never changed, so
    /// the method returns true on both branches and callers learn of a zip failure only through the
    /// delegate.
    /// </summary>
    protected bool SendPachInstallReport(IPostToServerMsgQ a_pPostToServerMsgQ, object pData) {
      Log4cplus.DEBUG_LogMessage("Enter");

      bool bRes = true;

      HwImplPostStructure l_PostStructure = null;
      ObjectManagerHelper.HandlerPostInformationData oHandlerPostInformationData = null;
      GeneralZipXml l_GeneralZipXml = new GeneralZipXml();
      AgentConfig agentConfig = null;
      IMachineID pMachineID = null;

      agentConfig = CSingleton<AgentConfig>.CreateInstance();
      // The machine id comes from RetrieveAssetIdFromServer, read through the IMachineID
      // interface.
      pMachineID = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();


      oHandlerPostInformationData = (ObjectManagerHelper.HandlerPostInformationData)pData;
      // Create packet data structure
      l_PostStructure = new HwImplPostStructure();
      l_PostStructure.PostFinalizeOperationDelegate = oHandlerPostInformationData.PostFinalizeOperationDelegate;
      l_PostStructure.m_ActionDescription = oHandlerPostInformationData.ActionDescription;

      // Zip file
      if (l_GeneralZipXml.ZipBuffer(oHandlerPostInformationData.HandlerData, ref l_PostStructure.m_HandlerData) == false) {
        Log4cplus.ERROR_LogMessage("Error: when try  zip the inventory buffer");

       if (oHandlerPostInformationData.PostFinalizeOperationDelegate != null) {
                  oHandlerPostInformationData.PostFinalizeOperationDelegate(string.Empty, false, oHandlerPostInformationData);
       }

      } else {

        // The values are inserted without percent-encoding. For example, account 42 and machine id
        // M1 give "?deflate=1&charset=utf-8&accountId=42&computerId=M1".
        l_PostStructure.m_UrlTail = string.Format(
          "?deflate=1&charset=utf-8&accountId={0}&computerId={1}", agentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account, pMachineID.MachineID);

        l_PostStructure.m_ServletName = "patchinfo";
        l_PostStructure.m_bUseRds = true;
        l_PostStructure.m_bForceSendRequestInDisableAgentState =
        oHandlerPostInformationData.ForceSendRequestInDisableAgentState;
        a_pPostToServerMsgQ.Enqueue(l_PostStructure);
      } // else -> Zip file
      Log4cplus.DEBUG_LogMessage("Leave");
      return bRes;
    }

    /// <summary>
    /// Follows the same flow as SendPachInstallReport for a patch scan, posting to "patchentry"
    /// with accountID and computerID in upper case. After successful queueing, the uncompressed
    /// scan is also saved to the logs folder as PatchScanResults.xml. Zip failures are reported
    /// through the delegate, and the method still returns true.
    /// </summary>
    protected bool SendPatchesScanReport(IPostToServerMsgQ a_pPostToServerMsgQ, object pData)
    {
    Log4cplus.DEBUG_LogMessage("Enter");

    bool bRes = true;
     HwImplPostStructure l_PostStructure = null;
     ObjectManagerHelper.HandlerPostInformationData oHandlerPostInformationData = null;
     GeneralZipXml l_GeneralZipXml = new GeneralZipXml();
     AgentConfig agentConfig = null;
     IMachineID pMachineID = null;
     GenerateSendStatusToServer generateSendStatusToServer = new GenerateSendStatusToServer();
     
     agentConfig = CSingleton<AgentConfig>.CreateInstance();
     pMachineID = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();

  

    oHandlerPostInformationData = (ObjectManagerHelper.HandlerPostInformationData)pData;
    // Create packet data structure
    l_PostStructure = new HwImplPostStructure();
    l_PostStructure.PostFinalizeOperationDelegate = oHandlerPostInformationData.PostFinalizeOperationDelegate;
    l_PostStructure.m_ActionDescription = oHandlerPostInformationData.ActionDescription;

    // Zip file
    if (l_GeneralZipXml.ZipBuffer(oHandlerPostInformationData.HandlerData, ref l_PostStructure.m_HandlerData) == false) {
      Log4cplus.ERROR_LogMessage("Error: when try  zip the inventory buffer");

      if (oHandlerPostInformationData.PostFinalizeOperationDelegate != null) {
                  oHandlerPostInformationData.PostFinalizeOperationDelegate(string.Empty, false, oHandlerPostInformationData);
              }

    } else {

      l_PostStructure.m_UrlTail = string.Format(
        "?deflate=1&charset=utf-8&accountID={0}&computerID={1}", agentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account, pMachineID.MachineID);

      l_PostStructure.m_ServletName = "patchentry";
      l_PostStructure.m_bUseRds = true;
      l_PostStructure.m_bForceSendRequestInDisableAgentState =
      oHandlerPostInformationData.ForceSendRequestInDisableAgentState;

      a_pPostToServerMsgQ.Enqueue(l_PostStructure);

      // Saved after Enqueue, so no copy is written when zipping fails.
      generateSendStatusToServer.SaveBufferToLogsFolder("PatchScanResults.xml",
          oHandlerPostInformationData.HandlerData);
    }// else -> Zip file

     Log4cplus.DEBUG_LogMessage("Leave");

  return bRes;
    }


    /// <summary>
    /// Posts the agent log archive. pData must be the archive as a byte array; null is logged and
    /// nothing is sent, but the result stays true. The bytes are compressed again by ZipBuffer and
    /// posted via RDS to "getAgentLogFile" with the account and machine id in the URL; a zip
    /// failure is only logged. Only a caught exception, such as a payload that is not byte[],
    /// returns false.
    /// </summary>
    protected bool SendAgentLogZipFileData(IPostToServerMsgQ a_pPostToServerMsgQ, object pData)
    {
    Log4cplus.DEBUG_LogMessage("Enter");

    bool bRes = true;

     byte[] szLogsZipped = null;

     AgentConfig agentConfig = null;

     IMachineID pMachineID = null;

     HwImplPostStructure l_PostStructure = null;

         GeneralZipXml l_GeneralZipXml = new GeneralZipXml();



     try {
       if (pData == null) {
         Log4cplus.ERROR_LogMessage(string.Format(
                  "Error: Failed to get compressed log file folder, Object accepted is null"));
       } else {


         pMachineID = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();

         szLogsZipped = (byte[])pData;


         agentConfig = CSingleton<AgentConfig>.CreateInstance();

         // Create packet data structure
         l_PostStructure = new HwImplPostStructure();
         // No completion delegate is set, so nobody is called back when this post finishes.
         l_PostStructure.PostFinalizeOperationDelegate = null;
         l_PostStructure.m_ActionDescription = "getAgentLogFile";
         // Always gets posted
         l_PostStructure.m_bForceSendRequestInDisableAgentState = true;


         // Zip file
         if (l_GeneralZipXml.ZipBuffer(szLogsZipped, ref l_PostStructure.m_HandlerData) == false) {
           Log4cplus.ERROR_LogMessage(string.Format(
                      "Error: when try zip the Log files buffer"));
         } else {

           l_PostStructure.m_UrlTail = string.Format(
             "?deflate=1&charset=utf-8&accountId={0}&computerId={1}",
             agentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account, pMachineID.MachineID);

           l_PostStructure.m_ServletName = "getAgentLogFile";

           l_PostStructure.m_bUseRds = true;

           a_pPostToServerMsgQ.Enqueue(l_PostStructure);
         }// else -> Zip file
       }

     } catch (Exception ex) {
         Log4cplus.ERROR_LogMessage(string.Format(
           "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
        
         bRes = false;

     }

     Log4cplus.DEBUG_LogMessage("Leave");

     return bRes;
   }

    /// <summary>
    /// Asks the worker to close by setting the named event "Global\\FenbeRexCloseAgentEvent". The
    /// constructor opens the event if it already exists, or else creates it unsignalled and
    /// auto-reset. Set then releases one waiting thread, which can be in another process because
    /// the name is in the Global namespace. Exceptions make the result false.
    /// </summary>
    protected bool ResetAgentWorker() {
      Log4cplus.DEBUG_LogMessage("Enter");

      bool bRes = true;

      try {
       Log4cplus.INFO_LogMessage(string.Format(
        "Info: Signal to fenberex  worker to shutdown itself"));
       
       EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset,
        "Global\\FenbeRexCloseAgentEvent");

      eventWaitHandle.Set();

      } catch (Exception ex) {
        Log4cplus.ERROR_LogMessage(string.Format(
          "Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
        bRes = false;
      }
      Log4cplus.DEBUG_LogMessage("Leave");
      return bRes;
    }
 
     /// <summary>
     /// Chooses the uninstall route. If the fixed product upgrade-code key exists in the registry,
     /// the MSI route is used; otherwise the uninstall utility is launched. Either route returns an
     /// Error that records any failure, and exceptions are stored in the Error and logged.
     /// </summary>
     protected FenbeRex.ZendaNex.Error.Error CallUninstallAgent(object a_pDate) {
      Log4cplus.DEBUG_LogMessage("Enter");

      FenbeRex.ZendaNex.Error.Error l_Error = new FenbeRex.ZendaNex.Error.Error();

      try {
      if (RegisterAgentInUninstallRegistryHelper.
        IsWixMisExistsInRegistry("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UpgradeCodes\\A94431B6F65B9194FB8DB4F5B48664B8") == true) {
        l_Error = CallWixMsiUninstall(a_pDate);
      } else {
        l_Error = CallUninstallAgentUtilities(a_pDate);
      }
      } catch (System.Exception ex) {
        l_Error.SetError(ex);
        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
      }
      Log4cplus.DEBUG_LogMessage("Leave");
      return l_Error;
    }

    /// <summary>
    /// Launches UnInstallAgentUtilities.exe from the directory of the executing assembly, with no
    /// window and without the shell, and returns without waiting for it. Each argument is quoted
    /// and followed by a space: "/c", "ForceUninstall", "QuietMode", plus a temp XML path when
    /// pData is a ReportProgressParameters that could be saved. Example: "\"/c\" \"ForceUninstall\"
    /// \"QuietMode\" \"C:\\Temp\\ReportProgressParameters_417.xml\" ".
    /// </summary>
    protected FenbeRex.ZendaNex.Error.Error CallUninstallAgentUtilities(object a_pDate) {

      Log4cplus.DEBUG_LogMessage("Enter");

      FenbeRex.ZendaNex.Error.Error l_Error = new FenbeRex.ZendaNex.Error.Error();

      Process l_p = null;
      StringBuilder l_szCmdParameters = null;
      string l_szParameter = null;
      ReportProgressParameters l_ReportProgressParameters = null;
      string l_szReportProgressParametersTempFile = null;

      try {

        // A null payload, or one of any other type, is ignored, and the uninstall runs without the
        // progress-file argument.
        if (a_pDate != null && a_pDate is ReportProgressParameters) {
          l_ReportProgressParameters = (ReportProgressParameters)a_pDate;
        }

        l_szCmdParameters = new StringBuilder();

        l_szParameter = string.Format("\"{0}\" ", "/c");
        l_szCmdParameters.Append(l_szParameter);
        
        l_szParameter = string.Format("\"{0}\" ", "ForceUninstall");
        l_szCmdParameters.Append(l_szParameter);

        l_szParameter = string.Format("\"{0}\" ", "QuietMode");
        l_szCmdParameters.Append(l_szParameter);

        if(l_ReportProgressParameters != null) {
            l_Error = SaveReportProgressParametersToTempFolder(l_ReportProgressParameters,
                                                 ref l_szReportProgressParametersTempFile);
            if (l_Error.Success == false) {
                Log4cplus.WARN_LogMessage("Failed to save report progress parameters to temp folder");
                // A failed save becomes a warning: the error is reset so the uninstall still
                // starts, only without the progress-file argument.
                l_Error.Reset();
            } else {               
               Log4cplus.INFO_LogMessage(string.Format(
                    "Save report progress parameters into temp folder {0}", l_szReportProgressParametersTempFile));

               l_szParameter = string.Format("\"{0}\" ", l_szReportProgressParametersTempFile);
               l_szCmdParameters.Append(l_szParameter);
            }
        }

        // The using block only releases the Process handle; it neither stops nor waits for the
        // child process.
        using(l_p = Process.Start(new ProcessStartInfo(Path.Combine(
        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "UnInstallAgentUtilities.exe")) {
          Arguments = l_szCmdParameters.ToString(),
          CreateNoWindow = true,
          UseShellExecute = false
        })) {

          Log4cplus.INFO_LogMessage (string.Format(
              "Create new process name: {0}, process id {1}", l_p.ProcessName, l_p.Id));
       }    

      } catch (Exception ex) {
        l_Error.SetError(ex);
        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
      }

      Log4cplus.DEBUG_LogMessage("Leave");
      return l_Error;
    }

    /// <summary>
    /// Runs the MSI uninstall when configuration provides a usable product GUID, read from the
    /// "MsiUninstallGUID" property of the "AgentUpgradeHandler" section. If the read fails, the
    /// value is empty or Guid.TryParse rejects it, the method falls back to
    /// CallUninstallAgentUtilities and returns that Error. Otherwise msiexec from the system
    /// directory is started with /X and /qn for a quiet removal, and the method returns without
    /// waiting.
    /// </summary>
    protected FenbeRex.ZendaNex.Error.Error CallWixMsiUninstall(object a_pDate) {
      Log4cplus.DEBUG_LogMessage("Enter");
      FenbeRex.ZendaNex.Error.Error l_Error = new FenbeRex.ZendaNex.Error.Error();

      string l_szMsiGuid = null;
      string l_szFilePath = null;
      Process l_p = null;
      ProcessStartInfo l_pi = null;
      Guid l_MsiGuid;

      try {

          l_Error = ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), 
                                        "AgentUpgradeHandler", "MsiUninstallGUID", ref l_szMsiGuid) ;

          if(l_Error.Success == false) {
                Log4cplus.ERROR_LogMessage(string.Format(
                          "Failed to get properties {0} value","MsiUninstallGUID" ));
                      
                   l_Error = CallUninstallAgentUtilities(a_pDate);
          } else if(string.IsNullOrEmpty(l_szMsiGuid)) {
              Log4cplus.ERROR_LogMessage("No Msi Guid value found try to run the old agent uninstall");

               l_Error = CallUninstallAgentUtilities(a_pDate);

          } else if(Guid.TryParse(l_szMsiGuid, out l_MsiGuid) == false) {
              Log4cplus.ERROR_LogMessage("Msi Guid value is not valid try to run the old agent uninstall");

               l_Error = CallUninstallAgentUtilities(a_pDate);

          } else {
              // Built from Environment.SystemDirectory, so the system copy of msiexec runs and no
              // search-path lookup is involved.
              l_szFilePath = string.Format(@"{0}\msiexec", Environment.SystemDirectory);
              l_pi = new ProcessStartInfo(l_szFilePath);
              // The configured text is inserted after /X exactly as it was validated, braces
              // included if present; TryParse accepts the GUID with or without braces.
              l_pi.Arguments = string.Format("/X{0} /qn", l_szMsiGuid);
              l_pi.CreateNoWindow = true;
              l_pi.LoadUserProfile = true;
              l_pi.UseShellExecute = false;

              Log4cplus.Persistent_LogMessage(
                  string.Format("Run MSi uninstall\nCommand line {0} {1} ", l_szFilePath, l_pi.Arguments));

              using(l_p = Process.Start(l_pi)) {

                  // Process.Start can return null without throwing; that case is only logged, and
                  // the Error keeps its success state.
                  if(l_p == null) {
                      Log4cplus.ERROR_LogMessage(string.Format(
                          "The process {0} {1} has failed to run", l_szFilePath, l_pi.Arguments));
                  } else {
                      Log4cplus.INFO_LogMessage(string.Format(
                          "Start to run msi uninstall script"));
                  }

              }
                  
          } // else
          
      } catch (Exception ex) {
        l_Error.SetError(ex);
        Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());

      }
      Log4cplus.DEBUG_LogMessage("Leave");
      return l_Error;
    }// CallWixMsiUninstall

    /// <summary>
    /// Writes the progress parameters as XML to a temp file and returns the file's path through the
    /// ref argument. The name ends in a random number from 0 to 999, e.g.
    /// ReportProgressParameters_417.xml, and File.WriteAllText replaces any file of the same name.
    /// If the schema conversion fails, nothing is written and the path is left as passed in.
    /// </summary>
    protected FenbeRex.ZendaNex.Error.Error SaveReportProgressParametersToTempFolder(
        ReportProgressParameters a_pReportProgressParameters, ref string a_szReportProgressParametersTempFilePath ) {
         Log4cplus.DEBUG_LogMessage("Enter");
         FenbeRex.ZendaNex.Error.Error l_Error = new FenbeRex.ZendaNex.Error.Error();

         string l_szXmlString = null;
         Random rnd = null;
         string l_szFileName = null;

         try {
            l_Error = SchemaHelper.ConvertSchemaToXmlString(a_pReportProgressParameters, ref l_szXmlString);
            if(l_Error.Success == false) {
                Log4cplus.ERROR_LogMessage(string.Format("Failed to convert schema to xml string {0}",
                                                                    typeof(ReportProgressParameters).ToString()));
            } else {

              rnd = new Random();
              // Random.Next(1000) yields 0 to 999, so only a thousand distinct names are possible.
              l_szFileName = string.Format("ReportProgressParameters_{0}.xml", rnd.Next(1000));
              a_szReportProgressParametersTempFilePath = Path.Combine(Path.GetTempPath(), l_szFileName);
              File.WriteAllText(a_szReportProgressParametersTempFilePath, l_szXmlString);
            }

         } catch (Exception ex) {
            l_Error.SetError(ex);
            Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
         }
         Log4cplus.DEBUG_LogMessage("Leave");
         return l_Error;
    }

    /// <summary>
    /// Restarts one periodic status timer with its default interval. Six timer names are supported,
    /// each mapped to an ApplicationDefinitions default. Any other name is logged and returns false
    /// without touching the timer. The change goes through ChangePeriodWrapper with 0 as the second
    /// argument and the interval as the third.
    /// </summary>
    protected bool EnableSendStatus(ePeriodicSendStatusNames a_ePeriodicSendStatusNames) {
      Log4cplus.DEBUG_LogMessage("Enter");
      bool bIsSuccessful = true;
      int iIntervalTime = 0;
      try {
        switch(a_ePeriodicSendStatusNames)  {
          case ePeriodicSendStatusNames.SEND_STATUS_REQUEST_INVENTORY:
            iIntervalTime = ApplicationDefinitions.DEFAULT_INVENTORY_SEND_STATUS_TIME_INTERVAL;
                break;
          case ePeriodicSendStatusNames.SEND_STATUS_REQUEST_MONITORING:
            iIntervalTime = ApplicationDefinitions.DEFAULT_MONITORING_SEND_STATUS_TIME_INTERVAL;
                break;
            case ePeriodicSendStatusNames.SEND_STATUS_REQUEST_REPORT_SESSIONS:
            iIntervalTime = ApplicationDefinitions.DEFAULT_SEND_STATUS_TIME_INTERVAL;
                break;
            case ePeriodicSendStatusNames.SEND_STATUS_REQUEST_PATCH_MANAGEMENT_SCHEDULING:
            iIntervalTime = ApplicationDefinitions.DEFAULT_PATCH_MANAGEMENT_SEND_STATUS_TIME_INTERVAL;
                break;
            case ePeriodicSendStatusNames.SEND_STATUS_QUERY_PATCH_MANAGEMENT_RELAY_SETTING :
                iIntervalTime = ApplicationDefinitions.DEFAULT_RELAY_PATCHMANAGEMENT_DELAY_TIME;
                break;
            case ePeriodicSendStatusNames.SEND_STATUS_REPORT_SETTINGS_ID  :
                iIntervalTime = ApplicationDefinitions.DEFAULT_REPORT_SETTINGS_ID_DELAY_TIME;
                break;
          default :
             Log4cplus.ERROR_LogMessage(string.Format("Error: The Period timer  {0} is mot Not supported in Restarting",
             a_ePeriodicSendStatusNames.ToString()));
             bIsSuccessful = false;
            break;
        }// switch

        // The timer is changed only when the switch found a supported name and set an interval.
        if (bIsSuccessful == true) {
        Log4cplus.INFO_LogMessage(string.Format(
              "Info: The Period timer  {0} Defaul interval time is {1}",
              a_ePeriodicSendStatusNames.ToString(), iIntervalTime));
        
        bIsSuccessful = CSingleton<SendPeriodingStatus>.CreateInstance().ChangePeriodWrapper(a_ePeriodicSendStatusNames, 0, iIntervalTime);
        if (bIsSuccessful == false) {
          Log4cplus.ERROR_LogMessage(string.Format(
                "Error: failed to Change Period Interval, Name {0}, Interval value {1}", a_ePeriodicSendStatusNames.ToString(),
                iIntervalTime));
            bIsSuccessful = false;
        }
        }// if (bIsSuccessful == true)

      } catch (Exception ex) {
        Log4cplus.ERROR_LogMessage(string.Format(
          "Exception Occurred, Patch Management, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
        bIsSuccessful = false;
      }
      Log4cplus.DEBUG_LogMessage("Leave");
      return bIsSuccessful;
    }

    /// <summary>
    /// Passes a boolean payload to SetMessagesBlockingExecuteFlag of HandleAgentMsgQMgr. A null or
    /// non-bool payload is logged and returns false before any change is made.
    /// </summary>
    protected bool SetMessagesBlockingExecuteFlagState(object pData) {
      Log4cplus.DEBUG_LogMessage("Enter");

      bool bIsSuccessful = true;
      string szXml = string.Empty;
      bool blockingExecuteFlag = false;

      try {
        if (pData == null) {
              Log4cplus.ERROR_LogMessage(string.Format("Error: The blocking execute flag state value is null"));
              bIsSuccessful = false;
            } else {
            
            // pData is an object, so this tests for a boxed bool; a string such as "true" fails
            // the test.
            bIsSuccessful = pData is bool;
            if (bIsSuccessful == false) {
              Log4cplus.ERROR_LogMessage(string.Format(
            "Error: The blocking execute flag state value is not in the current type {0}",
            pData.GetType().Name));
                bIsSuccessful = false;
            } else {

            
            blockingExecuteFlag = (bool)pData;

            bIsSuccessful = CSingleton<HandleAgentMsgQMgr>.CreateInstance().
                       SetMessagesBlockingExecuteFlag(blockingExecuteFlag);
            if (bIsSuccessful == false) {
             Log4cplus.ERROR_LogMessage(string.Format(
                            "Error: Failed to set messages blocking execute flag : {0}", blockingExecuteFlag));
             bIsSuccessful = false;
            } else {
               Log4cplus.INFO_LogMessage(string.Format(
                            "Info: The messages blocking execute flag was set successfully"));
            }
            }
            }
      } catch (Exception ex) {
        Log4cplus.ERROR_LogMessage(string.Format(
        "Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
        bIsSuccessful = false;
      }

      Log4cplus.DEBUG_LogMessage("Leave");
      return bIsSuccessful;
    }
  
    /// <summary>
    /// Reports a settings-id error to the server with the eSettingsIdRequest status code. The
    /// setting id is decoded from the payload bytes as UTF-16 little-endian, so bytes 0x31 0x00
    /// 0x32 0x00 give "12". The servlet and the wait-for-response flag come from the payload, and
    /// RDS is always used. On failure, the finalize delegate, when set, is called with an empty
    /// response and false.
    /// </summary>
    protected bool SendDynamicConfigurationErrorReport(object pData) {
      Log4cplus.DEBUG_LogMessage("Enter");

      bool bRes = true;

      ObjectManagerHelper.HandlerPostInformationData lPostResultStatus = null;
      GenerateSendStatusToServer l_GenerateSendStatusToServer = new GenerateSendStatusToServer();
      string szSettingId = null;

      
      lPostResultStatus = (ObjectManagerHelper.HandlerPostInformationData)pData;

      szSettingId = Encoding.Unicode.GetString(lPostResultStatus.HandlerData);

      bool bIsSuccessful = true;

      // The code is taken from eServerStatus_t and cast to eServerStatusCode, so it is sent by its
      // numeric value.
      bIsSuccessful = l_GenerateSendStatusToServer.GenerateAgentStatusToServer(
          (eServerStatusCode)eServerStatus_t.eSettingsIdRequest,
          szSettingId, lPostResultStatus.ServletName,
          true, lPostResultStatus.ActionDescription,
          lPostResultStatus.LogInUserName, lPostResultStatus.GetServerResp,
          lPostResultStatus.PostFinalizeOperationDelegate,
          lPostResultStatus.ForceSendRequestInDisableAgentState, lPostResultStatus.SessionID);

      if (bIsSuccessful == false) {
        Log4cplus.ERROR_LogMessage("Error: failed to report settings id to the server");

        if (lPostResultStatus.PostFinalizeOperationDelegate != null) {
                lPostResultStatus.PostFinalizeOperationDelegate(string.Empty, false, lPostResultStatus);
            }
            
        bRes = false;
      }

      Log4cplus.DEBUG_LogMessage("Leave");
      return bRes;
      }// SendDynamicConfigurationErrorReport


    /// <summary>
    /// Serializes an activity log entry to XML and POSTs it uncompressed via RDS to
    /// "activityLogEntry". pData must be an object array whose first element is the
    /// activityLogEntry and whose second is the PostFinalizeOperationDelegate. A shorter array or
    /// other element types throw, are caught, and make the result false.
    /// </summary>
    protected bool SendActivityLog(IPostToServerMsgQ a_pPostToServerMsgQ, object pData) {
      Log4cplus.DEBUG_LogMessage("Enter");
      bool bIsSuccessful = true;
      activityLogEntry activityLogEntry = null;
      HwImplPostStructure implPostStructure = null;
      byte[] actityLogData = null;
      MemoryStream mStream = null;
      System.Xml.Serialization.XmlSerializer xmlSerializer = null;

      try {
        object[] deleget = (object[])pData;
        activityLogEntry = (activityLogEntry)deleget[0];
        xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(activityLogEntry));

        using (mStream = new MemoryStream()) {
          xmlSerializer.Serialize(mStream, activityLogEntry);
          // The serialized bytes are copied out of the stream inside the using block and become
          // the post body.
          actityLogData = mStream.ToArray();
        }

        implPostStructure = new HwImplPostStructure();
        implPostStructure.PostFinalizeOperationDelegate = (PostFinalizeOperationDelegate)deleget[1];
        implPostStructure.m_ActionDescription = "activityLogEntry";
        implPostStructure.m_bForceSendRequestInDisableAgentState = false;
        implPostStructure.m_ServletName = "activityLogEntry";
        implPostStructure.m_bPost = true;
        implPostStructure.m_bUseRds = true;
        implPostStructure.m_HandlerData = actityLogData;
        a_pPostToServerMsgQ.Enqueue(implPostStructure);

      } catch (Exception ex) {
        Log4cplus.ERROR_LogMessage(string.Format(
          "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
        bIsSuccessful = false;
      }

      Log4cplus.DEBUG_LogMessage("Leave");
      return bIsSuccessful;
    }

    /// <summary>
    /// Asks the server whether the videoRecording feature is enabled for the account. The request
    /// is a GET to "isFeatureEnabled" without RDS and without the RDS name in the tail. The
    /// payload's ResponseCallback becomes the completion delegate, and its session id is carried on
    /// the post. For account 42 the tail is "?accountId=42&amp;featureName=videoRecording".
    /// </summary>
    protected bool SendRequestIsVideoTicketEnabled(IPostToServerMsgQ a_pPostToServerMsgQ, object pData) {
      Log4cplus.DEBUG_LogMessage("Enter");

      bool bIsSuccessful = true;
      RequestIsVideoTicketEnabled requestIsVideoTicketEnabled = null;
      ImplPostStructureEx postStructure = null;
      AgentConfig agentConfig = null;

      try {
        requestIsVideoTicketEnabled = (RequestIsVideoTicketEnabled)pData;
        postStructure = new ImplPostStructureEx();
        agentConfig = CSingleton<AgentConfig>.CreateInstance();

        postStructure.SessionID = requestIsVideoTicketEnabled.SeesionID;
        postStructure.PostFinalizeOperationDelegate = requestIsVideoTicketEnabled.ResponseCallback;
        postStructure.m_ActionDescription = "isFeatureEnabled";
        postStructure.m_bForceSendRequestInDisableAgentState = false;
        postStructure.m_ServletName = "isFeatureEnabled";
        postStructure.m_bPost = false;
        postStructure.m_bUseRds = false;
        postStructure.m_HandlerData = null;
        postStructure.m_AddRdsNameToUrlTail = false;
        postStructure.m_UrlTail = string.Format("?accountId={0}&featureName={1}",
                                                            agentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account,
                                                            "videoRecording");
        a_pPostToServerMsgQ.Enqueue(postStructure);


      } catch (Exception ex) {
        Log4cplus.ERROR_LogMessage(string.Format(
          "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
        bIsSuccessful = false;
      }

      Log4cplus.DEBUG_LogMessage("Leave");
      return bIsSuccessful;
    }

    /// <summary>
    /// POSTs the JSON body prepared by the caller to "api/v1/rb", without RDS and with an empty URL
    /// tail. The payload's ResponseCallback becomes the completion delegate, and its session id is
    /// carried on the post.
    /// </summary>
    protected bool SendVideoRecordingTranslations(IPostToServerMsgQ a_pPostToServerMsgQ,
                                                      object pData) {
      Log4cplus.DEBUG_LogMessage("Enter");
      bool bIsSuccessful = true;
      RequestIsVideoTicketEnabled requestIsVideoTicketEnabled = null;
      ImplPostStructureEx postStructure = null;
         try {
        requestIsVideoTicketEnabled = (RequestIsVideoTicketEnabled)pData;
        postStructure = new ImplPostStructureEx();

        postStructure.SessionID = requestIsVideoTicketEnabled.SeesionID;
        postStructure.PostFinalizeOperationDelegate = requestIsVideoTicketEnabled.ResponseCallback;

        postStructure.m_ActionDescription = String.Empty;
        postStructure.m_bForceSendRequestInDisableAgentState = false;

        postStructure.m_ServletName = "api/v1/rb";

        postStructure.m_bPost = true;
        postStructure.m_HandlerData = requestIsVideoTicketEnabled.RequestData;
        postStructure.m_bUseRds = false;
        postStructure.m_AddRdsNameToUrlTail = false;
        postStructure.m_UrlTail = string.Empty;
        postStructure.m_ContentType = "application/json";
        a_pPostToServerMsgQ.Enqueue(postStructure);


      } catch (Exception ex) {
        Log4cplus.ERROR_LogMessage(string.Format(
          "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
        bIsSuccessful = false;
      }

      Log4cplus.DEBUG_LogMessage("Leave");
      return bIsSuccessful;
    }


      /// <summary>
      /// Reports the result of an embedded-service installation. The result part of the payload is
      /// serialized with Newtonsoft.Json and encoded as UTF-8. It is copied to the logs folder as
      /// addonsConsume.json and POSTed as JSON via RDS to "addonsConsume". The payload key becomes
      /// the session id, and its delegate is called on completion.
      /// </summary>
      protected bool SendEmbeddedServicesTaskResult(IPostToServerMsgQ a_pPostToServerMsgQ,
          object pData) {
        Log4cplus.DEBUG_LogMessage("Enter");
        bool bIsSuccessful = true;

          ImplPostStructureEx  implPostStructureEx = null;
          byte[] arrBytes = null;
          string context = null;
          SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO.EmbeddedServicesResultWithCallback embeddedServiceResult = null;

          try {
              embeddedServiceResult = (SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO.EmbeddedServicesResultWithCallback)pData;
              context = Newtonsoft.Json.JsonConvert.SerializeObject(embeddedServiceResult.m_EmbeddedServicesResult);
              arrBytes = System.Text.Encoding.UTF8.GetBytes(context);
              var generalZipXml = new Helpers.GeneralZipXml();
              generalZipXml.SaveBufferToLogsFolder(string.Format("{0}.json", "addonsConsume")  , arrBytes);
              var retrieveIdFromServer = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();
              var configAgent = CSingleton<AgentConfig>.CreateInstance();
              implPostStructureEx = new ImplPostStructureEx();

              implPostStructureEx.m_ActionDescription = "addonsConsume";
              implPostStructureEx.m_AddRdsNameToUrlTail = true;
              implPostStructureEx.m_bForceSendRequestInDisableAgentState = false;
              implPostStructureEx.m_bPost = true;
              implPostStructureEx.m_bUseRds = true;
              implPostStructureEx.m_ContentType = "application/json";
              implPostStructureEx.m_HandlerData = arrBytes;
              implPostStructureEx.m_ServletName = "addonsConsume";
              // The service name goes into the tail unencoded: Name "Backup" gives
              // "/Backup/installEmbeddedServicesResult".
              implPostStructureEx.m_UrlTail =  string.Format("/{0}/installEmbeddedServicesResult", embeddedServiceResult.m_EmbeddedServicesResult.Name);
              implPostStructureEx.PostFinalizeOperationDelegate = embeddedServiceResult.m_PostFinalizeOperationDelegate;
              implPostStructureEx.SessionID = embeddedServiceResult.m_Key;
              a_pPostToServerMsgQ.Enqueue(implPostStructureEx);

          } catch (Exception ex) {
              Log4cplus.ERROR_LogMessage(string.Format(
                "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
              bIsSuccessful = false;
          }

        Log4cplus.DEBUG_LogMessage("Leave");
        return bIsSuccessful;
      }



      /// <summary>
      /// Reports a remote-control status string to "RemoteAccess.jsp" as a GET, without RDS and
      /// with no completion delegate. Both the machine id and the status are percent-encoded, so
      /// status "session ended" becomes "msg=session%20ended". Returns the Success of an Error that
      /// changes only when an exception is caught.
      /// </summary>
      protected bool SendRemoteControlStatus(IPostToServerMsgQ a_pPostToServerMsgQ, string a_RemortControlStatus) {
          Log4cplus.DEBUG_LogMessage("Enter");
          FenbeRex.ZendaNex.Error.Error errValue = new FenbeRex.ZendaNex.Error.Error();
          RetrieveAssetIdFromServer retrieveAssetIdFromServer = null;
          HwImplPostStructure hwImplPostStructure = null;
          try {
              retrieveAssetIdFromServer = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();
              hwImplPostStructure = new HwImplPostStructure();

              
              // The action name is taken from the RemoteControlGet internal request.
              hwImplPostStructure.m_ActionDescription = Common.eInternalRequests.RemoteControlGet.ToString();
              hwImplPostStructure.m_AddRdsNameToUrlTail = false;
              hwImplPostStructure.m_bForceSendRequestInDisableAgentState = false;
              hwImplPostStructure.m_bPost = false;
              hwImplPostStructure.m_bUseRds = false;
              hwImplPostStructure.m_ContentType = null;
              hwImplPostStructure.m_HandlerData = null;
              hwImplPostStructure.m_ServletName = "RemoteAccess.jsp";
			  hwImplPostStructure.m_UrlTail = string.Format("?agentMsg={0}&msg={1}",
                                                            Uri.EscapeDataString(retrieveAssetIdFromServer.MachineID),
                                                            Uri.EscapeDataString(a_RemortControlStatus));
              hwImplPostStructure.PostFinalizeOperationDelegate = null;

              a_pPostToServerMsgQ.Enqueue(hwImplPostStructure);
          } catch (Exception ex) {

              errValue.SetError(ex);
              Log4cplus.ERROR_LogMessage(errValue.BuildErrorReport());

          }
          Log4cplus.DEBUG_LogMessage("Leave");
          return errValue.Success;
          
      }

      /// <summary>
      /// Requests a component version. The command's request part is serialized to JSON and copied
      /// to the logs folder under the same addonsConsume.json name used for embedded-service
      /// results. It is then POSTed via RDS to "getEmbeddedServiceVersion" with no URL tail and
      /// session id 0, and the command's Callback is attached as the completion delegate.
      /// </summary>
      protected bool SendGetComponentVersion(IPostToServerMsgQ a_pPostToServerMsgQ, object pData)  {
      Log4cplus.DEBUG_LogMessage("Enter");
     
      bool bIsSuccessful = true;
      ComponentlVersionCommand l_oComponentlVersionCommand = null;
        ImplPostStructureEx implPostStructureEx = null;
        byte[] arrBytes = null;
        string context  = null;
        try {
          l_oComponentlVersionCommand = (ComponentlVersionCommand)pData;

          context = Newtonsoft.Json.JsonConvert.SerializeObject(l_oComponentlVersionCommand.ComponentlVersionRequest);
          arrBytes = System.Text.Encoding.UTF8.GetBytes(context);
          var generalZipXml = new Helpers.GeneralZipXml();
          generalZipXml.SaveBufferToLogsFolder(string.Format("{0}.json", "addonsConsume")  , arrBytes);
          implPostStructureEx = new ImplPostStructureEx();
          implPostStructureEx.m_ActionDescription = "getEmbeddedServiceVersion";
          implPostStructureEx.m_AddRdsNameToUrlTail = true;
          implPostStructureEx.m_bForceSendRequestInDisableAgentState = false;
          implPostStructureEx.m_bPost = true;
          implPostStructureEx.m_bUseRds = true;
          implPostStructureEx.m_ContentType = "application/json";
          implPostStructureEx.m_HandlerData = arrBytes;
          implPostStructureEx.m_ServletName = "getEmbeddedServiceVersion";
          implPostStructureEx.m_UrlTail = null;
          implPostStructureEx.PostFinalizeOperationDelegate = l_oComponentlVersionCommand.Callback;
          implPostStructureEx.SessionID = 0;
          a_pPostToServerMsgQ.Enqueue(implPostStructureEx);

        } catch (Exception ex) {
          Log4cplus.ERROR_LogMessage(string.Format(
            "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
          bIsSuccessful = false;
        }

      Log4cplus.DEBUG_LogMessage("Leave");
      return bIsSuccessful;
    }

    /// <summary>
    /// Uploads a zipped Windows event-log file by path instead of from memory: the post structure
    /// names the file and leaves the body null. The tail carries the encoded file name, the SR id
    /// as is and the encoded account. For example, ZipFile "C:\\Temp\\win logs.zip", SrID 7 and
    /// account 42 give
    /// "?method=getWindowsLogsFromAgent&amp;fileName=win%20logs.zip&amp;srId=7&amp;accountId=42".
    /// </summary>
    protected bool SendAiLogs(IPostToServerMsgQ a_pPostToServerMsgQ, Object pData) {
        Log4cplus.DEBUG_LogMessage("Enter");
        bool bIsSuccessful = true;
        AiDto  aiDto = null;
        HwImplPostStructureUploadFile implPostStructureEx = null;
        try {
            aiDto = (AiDto) pData;
            implPostStructureEx = new HwImplPostStructureUploadFile();
            implPostStructureEx.UploadFilePath = aiDto.ZipFile;
            implPostStructureEx.m_ActionDescription = "agentwindowslogs";
            implPostStructureEx.m_AddRdsNameToUrlTail = true;
            implPostStructureEx.m_bForceSendRequestInDisableAgentState = false;
            implPostStructureEx.m_bPost = true;
            implPostStructureEx.m_bUseRds = true;
            implPostStructureEx.m_ContentType = "application/json";
            implPostStructureEx.m_HandlerData = null;
            implPostStructureEx.m_ServletName = "agentwindowslogs";
            implPostStructureEx.m_UrlTail = string.Format("?method=getWindowsLogsFromAgent&fileName={0}&srId={1}&accountId={2}", Uri.EscapeDataString(Path.GetFileName(aiDto.ZipFile)), aiDto.SrID, Uri.EscapeDataString(aiDto.AccountID));
            implPostStructureEx.PostFinalizeOperationDelegate = aiDto.m_callback;
            implPostStructureEx.SessionID = 0;
            // The whole AiDto travels with the post, along with its callback.
            implPostStructureEx.DtoFromServer = aiDto;
            a_pPostToServerMsgQ.Enqueue(implPostStructureEx);
        } catch (Exception ex) {
            Log4cplus.ERROR_LogMessage(string.Format(
              "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
            bIsSuccessful = false;
        }

        Log4cplus.DEBUG_LogMessage("Leave");
        return bIsSuccessful;
    }



    static SAHardwareImplementations() {

    }

    /// <summary>
    /// Exposes the request-to-device map itself. Assigning it replaces the map that
    /// BuildRowReq2Device adds to.
    /// </summary>
    public Dictionary<string, FenbeRexHtml2FenbeRexComponets> Request2DeviceMgrDevice
      {
          get { return m_Request2DeviceMgrDevice; }
          set { m_Request2DeviceMgrDevice = value; }
      }

     
  } // public class SAHardwareImplementations : SAHardwareBase
} // namespace FenbeRex.AgentWorker
