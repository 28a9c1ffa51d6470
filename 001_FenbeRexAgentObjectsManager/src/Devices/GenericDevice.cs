namespace FenbeRex.AgentObjectsManager.Devices
{
    /// <summary>
    /// The device of the names that have no device class: it passes every request to its handlers
    /// and their events to the global listener (DeviceBase).
    /// </summary>
    internal class GenericDevice : DeviceBase, IObserver
    {
    }
}
