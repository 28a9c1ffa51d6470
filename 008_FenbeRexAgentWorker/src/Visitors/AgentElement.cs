/*
 * Defines the double-dispatch contract for server requests: an AgentElement's accept passes itself
 * to an AgentVisitor, and overload resolution on the element's static type picks the matching
 * Visit. AgentVisitor has one Visit overload per request class, 22 in all. Adding a request type
 * therefore means adding an overload here and implementing it in every class that implements
 * AgentVisitor. Each Visit returns bool to report success.
 */
namespace FenbeRex.AgentWorker.Visitors
{
    using FenbeRex.AgentWorker.VisitorsRequests;

    public interface AgentElement
    {
        bool accept(AgentVisitor visitor);
    }

    public interface AgentVisitor
    {
        bool Visit(MonitoringRequestVisitor MonitoringReq);
        bool Visit(InventoryRequestVisitor InvRequest);
        bool Visit(RemoteControlVisitor RcRequest);
        bool Visit(ChatRequestVisitor ChatRequest);
        bool Visit(BroadcastRequestVisitor BroadCastRequest);
        bool Visit(UpgradeRequestVisitor UpgadeRequest);
        bool Visit(ReportSessionRequestVisitor ReportRequest);
        bool Visit(ServerRedirectVisitor ServerRedirectRequest);
        bool Visit(RDSRedirectVisitor ServerRedirectRequest);
        bool Visit(SendSessionStatusRequestVisitor SessionChanged);
        bool Visit(DisableEnableAsset DisableEnableAssetReq);
        bool Visit(PatchManagementVisitor PatchManagementVisitorReq);
        bool Visit(ForceFlipToFenbeRexServer ForceFlipToFenbeRexServerReq);
        bool Visit(PatchManagementRelayServer pPatchManagementRelayServer);
        bool Visit(DynamicConfigurationVisitor pDynamicConfigurationVisitor);
        bool Visit(SendLogsToServerVisitor pSendLogsToServerVisitor);
        bool Visit(RunExecutableCommandVisitor a_pRunExecutableCommandVisitor);
        bool Visit(EmbeddedServicesVisitor a_EmbeddedServicesVisitor);
        bool Visit(TeamViewerVisitor a_TeamViewerVisitor);
        bool Visit(AttendedTeamViewerVisitor a_AttendedTeamViewerVisitor);
        bool Visit(AiVisitor a_AiVisitor);
        bool Visit(UpdateAccountIdVisitor a_UpdateAccountIdVisitor);
    }
}
