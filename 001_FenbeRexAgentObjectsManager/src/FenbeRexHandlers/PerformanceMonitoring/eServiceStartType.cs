/*
 * Lists service start types, implicitly numbered 0 for boot start through 4 for disabled, in
 * declared order.
 */
namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.PerformanceMonitoring
{
    enum eServiceStartType
    {
        SERVICE_BOOT_START,
        SERVICE_SYSTEM_START,
        SERVICE_AUTO_START,
        SERVICE_DEMAND_START,
        SERVICE_DISABLED
    }
}
