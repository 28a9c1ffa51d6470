using System;

namespace FenbeRex.BelveRex
{
    /// <summary>
    /// Listener that passes device data to connectors. The callback delegate is stored as an
    /// untyped Delegate, so its signature is not checked at compile time.
    /// </summary>
    public interface IGlobalListener
    {
        /// <summary>
        /// A delegate to store the responce Dlg Func in it for a device
        /// </summary>
        Delegate DelegateConnectCallbackHw2Device
        {
            get;
            set;
        }


        /// <summary>
        /// method receive Connectors objects from pool 
        /// and 
        /// invoke Connector dowork method.
        /// </summary>
        /// <param name="Args">
        /// hex buffer
        /// object from hw module, with data specific for the device , handler id.
        /// </param>
        Boolean Invoke(object[] Args);
    }
}
