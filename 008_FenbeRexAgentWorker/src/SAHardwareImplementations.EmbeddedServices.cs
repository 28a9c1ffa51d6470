namespace FenbeRex.AgentWorker {
  using System;
  using System.Runtime.InteropServices;
  using FenbeRex.BelveRex;
  using FenbeRex.ZendaNex;
  using FenbeRex.ZendaNex.UnmanagedInterface;

  /// <summary>
  /// The embedded services and TeamViewer results: JSON posts to the addonsConsume servlet
  /// (through RDS, with the RDS name), like SendEmbeddedServicesTaskResult. No answer is awaited:
  /// the server sends its follow-up requests through the poll.
  /// </summary>
  public partial class SAHardwareImplementations {

    /// <summary>pData is the 003 EmbeddedServiceStatus (account, agent version, asset id).</summary>
    protected bool GetEmbeddedServicesList(IPostToServerMsgQ a_pPostToServerMsgQ, object pData) {
      return PostJsonToAddonsConsume(a_pPostToServerMsgQ, pData, "/getEmbeddedServicesList");
    }

    /// <summary>pData is the TeamViewerStartSessionResultDTO of the StartTeamViewerEmbeddedService request.</summary>
    protected bool SendTeamViewerTaskResult(IPostToServerMsgQ a_pPostToServerMsgQ, object pData) {
      return PostJsonToAddonsConsume(a_pPostToServerMsgQ, pData, "/StartTeamViewerEmbeddedServiceResult");
    }

    /// <summary>pData is the TeamViewerStartAttendedSessionResultDTO of the startAttendedTeamViewerSession request.</summary>
    protected bool SendAttendedTeamViewerTaskResult(IPostToServerMsgQ a_pPostToServerMsgQ, object pData) {
      return PostJsonToAddonsConsume(a_pPostToServerMsgQ, pData, "/startAttendedTeamViewerSessionResult");
    }

    protected bool PostJsonToAddonsConsume(IPostToServerMsgQ a_pPostToServerMsgQ, object pData, string a_szUrlTail) {
      Log4cplus.DEBUG_LogMessage("Enter");
      bool bIsSuccessful = true;
      ImplPostStructureEx implPostStructureEx = null;
      byte[] arrBytes = null;

      try {
        if (pData == null) {
          Log4cplus.ERROR_LogMessage(string.Format("Error: Nothing to post to addonsConsume{0}", a_szUrlTail));
          bIsSuccessful = false;
        } else {
          arrBytes = System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(pData));
          implPostStructureEx = new ImplPostStructureEx();
          implPostStructureEx.m_ActionDescription = "addonsConsume";
          implPostStructureEx.m_AddRdsNameToUrlTail = true;
          implPostStructureEx.m_bForceSendRequestInDisableAgentState = false;
          implPostStructureEx.m_bPost = true;
          implPostStructureEx.m_bUseRds = true;
          implPostStructureEx.m_ContentType = "application/json";
          implPostStructureEx.m_HandlerData = arrBytes;
          implPostStructureEx.m_ServletName = "addonsConsume";
          implPostStructureEx.m_UrlTail = a_szUrlTail;
          implPostStructureEx.PostFinalizeOperationDelegate = null;
          implPostStructureEx.SessionID = 0;
          bIsSuccessful = a_pPostToServerMsgQ.Enqueue(implPostStructureEx);
        }
      } catch (Exception ex) {
        Log4cplus.ERROR_LogMessage(string.Format(
          "Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
        bIsSuccessful = false;
      }

      Log4cplus.DEBUG_LogMessage("Leave");
      return bIsSuccessful;
    }
  }
}
