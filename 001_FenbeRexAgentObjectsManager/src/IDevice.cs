using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.BelveRex;

namespace FenbeRex.AgentObjectsManager
{
    /// <summary>
    /// IDevice - device internal interface for any device that wants to register the device.
    /// </summary>
    interface IDevice
    {
        /// <summary>
        /// Init - Initializes the device.
        /// </summary>
        /// <returns>Status.</returns>
        eSAEnumerationsError Init(FenbeRex.ZendaNex.AgentConfiguration.DeviceConfig a_DeviceConfig);

        /// <summary>
        /// Start - starts the device monitoring.
        /// </summary>
        /// <returns>Status.</returns>
        bool Start();

        /// <summary>
        /// Stop - stops the device monitoring.
        /// </summary>
        void Stop();

        /// <summary>
        /// RegisterDeviceListener - Let the device know that the external world is interested in information from it.
        /// </summary>
        /// <returns>Status.</returns>
        bool RegisterDeviceListener(FenbeRex.BelveRex.IGlobalListener GlobalListener);

        /// <summary>
        /// UnRegisterDeviceListener - Let the device know that the external world is no longer interested in events occurring within it.
        /// </summary>
        /// <returns>Status.</returns>
        bool UnRegisterDeviceListener(FenbeRex.BelveRex.IGlobalListener GlobalListener);

        /// <summary>
        /// IsInstalled - the device must check that it is installed, otherwise no other action can be taken with it.
        /// </summary>
        /// <returns>Status.</returns>
        eSAEnumerationsError IsInstalled();

        /// <summary>
        /// StatusChanged - called when the device event status has changed.
        /// </summary>
        void StatusChanged(AgentDeviceDefinitions iStatus, FenbeRex.BelveRex.eSAHWEventID iOpcode, ref object pData);
    }
}
