namespace FenbeRex.BelveRex
{
    /// <summary>
    /// All device status definition
    /// </summary>
    public enum AgentDeviceDefinitions
    {
        /// <summary>
        /// The device is up and running
        /// </summary>
        DEVICE_STATUS_ACTIVE = 0,
        /// <summary>
        /// The device is installed
        /// </summary>
         DEVICE_STATUS_INSTALLED = 1,
        /// <summary>
        /// The device is not installed
        /// </summary>
         DEVICE_STATUS_NOT_INSTALLED = 2,
        /// <summary>
        /// The device is not responsive
        /// </summary>
         DEVICE_STATUS_NOT_ACTIVE = 3,
        AGENT_DEVICE_NULL = 4
    }//AgentDeviceDefinitions

}
