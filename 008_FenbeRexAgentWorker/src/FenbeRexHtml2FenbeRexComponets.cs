using FenbeRex.AgentObjectsManager;

namespace FenbeRex.AgentWorker
{
    /// <summary>
    /// A server request name bound to the device that carries it out.
    /// </summary>
    public class FenbeRexHtml2FenbeRexComponets
    {
        public DeviceInfoClass m_DeviceInfo;
        public string m_FenberexHtmlComponentName;
    }

    /// <summary>
    /// Status codes cast to eServerStatusCode by value: 803 is the settings id error report.
    /// </summary>
    public enum eServerStatus_t
    {
        eSettingsIdRequest = 803
    }
}
