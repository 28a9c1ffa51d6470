using System;

using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.BelveRex;

namespace FenbeRex.AgentObjectsManager
{
    /// <summary>
    /// IHandlers - the interfaces that activate the Handlers
    /// </summary>
    public interface IHandler
    {
        /// <summary>
        /// Init called once just after the object has been created.
        /// </summary>
        /// <returns>Status.</returns>
        eSAEnumerationsError Init();

        /// <summary>
        /// Enable
        /// </summary>
        /// <returns>Status.</returns>
        bool Enable(bool _Enable, long ID);

        /// <summary>
        /// IsInstalled - check if the handler was inited.
        /// </summary>
        /// <returns>Status.</returns>
        eSAEnumerationsError IsInstalled();

        /// <summary>
        /// Start.
        /// </summary>
        /// <returns>Status.</returns>
        bool Start();

        /// <summary>
        /// Stop.
        /// </summary>
        void Stop();        

        /// <summary>
        /// Register - put the Handler on register state,to get updates when the hadware changes.
        /// </summary>
        /// <param name="_Observer">the object to regesiter.</param>
        /// <param name="iMsg">message from FenbeRexHardware.h.</param>
        /// <returns>Status.</returns>
        bool Register(IObserver _Observer, FenbeRex.BelveRex.eSAHWEventID iMsg);

        /// <summary>
        /// DeRegister - remove the Handler from register state.
        /// </summary>
        /// <param name="_Observer">the object to DeRegister.</param>
        /// <param name="iMsg">message from FenbeRexHardware.h.</param>
        bool DeRegister(IObserver _Observer, FenbeRex.BelveRex.eSAHWEventID iMsg);

        /// <summary>
        /// Notify - notifies all handlers on the Handler on register state.
        /// </summary>
        /// <param name="iMsg">message from FenbeRexHardware.h.</param>
        void Notify(FenbeRex.BelveRex.eSAHWEventID iMsg, ref object pData);

        /// <summary>
        /// InvokeAction - invoke action.
        /// </summary>
        /// <param name="iOpcode">operation type.</param>
        /// <param name="pData">Data to supply to the handler</param>
        /// <param name="pResultData">Optional data returned from the handler</param>
        eSAEnumerationsError InvokeAction(FenbeRex.BelveRex.eSAHWEventID iOpcode, object pData, ref object pResultData);
    }

    /// <summary>
    /// IObserver - interface that allow the handlers to invoked, if some event occurs.
    /// </summary>
    public interface IObserver
    {
        /// <summary>
        /// Notify
        /// </summary>
        /// <param name="iOpcode">the event that occurred.</param>
        void Notify(long DeviceId, FenbeRex.BelveRex.eSAHWEventID iOpcode, ref object pData);
    }
}
