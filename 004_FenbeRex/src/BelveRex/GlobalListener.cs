using System;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.BelveRex
{
    /// <summary>
    /// Passes the events that the devices raise to the callback the worker sets in
    /// DelegateConnectCallbackHw2Device.
    /// </summary>
    public class GlobalListener : IGlobalListener
    {
        /// <summary>
        /// The callback form: device id, event id and the event data, which the callback may replace.
        /// </summary>
        public delegate bool StatusChangedSignature(long lDeviceId, eSAHWEventID iEvent, ref object pData);

        protected GlobalListener()
        {
        }

        public Delegate DelegateConnectCallbackHw2Device { get; set; }

        /// <summary>
        /// Args holds the device id, the event id and the data; the data slot gets back what the
        /// callback wrote into it. Returns false when no callback is set.
        /// </summary>
        public Boolean Invoke(object[] Args)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = false;

            StatusChangedSignature pCallback = DelegateConnectCallbackHw2Device as StatusChangedSignature;
            if (pCallback == null)
            {
                Log4cplus.WARN_LogMessage(string.Format("No callback is set, event {0} is dropped", Args[1]));
            }
            else
            {
                object pData = Args[2];
                bRetVal = pCallback(Convert.ToInt64(Args[0]), (eSAHWEventID)Args[1], ref pData);
                Args[2] = pData;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }
    }
}
