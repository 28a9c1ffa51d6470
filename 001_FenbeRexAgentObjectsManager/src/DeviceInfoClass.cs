namespace FenbeRex.AgentObjectsManager
{
    /// <summary>
    /// One row of the DeviceManager table: the running device and the name of its class.
    /// </summary>
    public class DeviceInfoClass
    {
        public DeviceBase m_pDevice;
        public string m_sClass;
    }
}
