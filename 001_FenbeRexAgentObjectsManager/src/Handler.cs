using System;
using System.Collections.Generic;
using FenbeRex.BelveRex;

namespace FenbeRex.AgentObjectsManager
{
    /// <summary>
    /// Base of the handlers: keeps the observers (the devices and the threads that wait on a
    /// handler) and notifies them.
    /// </summary>
    public abstract class Handler : IHandler
    {
        /// <summary>
        /// Each registration with the opcode it was made for.
        /// </summary>
        protected List<KeyValuePair<IObserver, eSAHWEventID>> m_ObserverList = new List<KeyValuePair<IObserver, eSAHWEventID>>();

        public abstract eSAEnumerationsError Init();

        public virtual bool Enable(bool _Enable, long ID)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public abstract eSAEnumerationsError IsInstalled();

        public abstract bool Start();

        public abstract void Stop();

        public abstract eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData);

        public virtual bool Register(IObserver _Observer, eSAHWEventID iMsg)
        {
            KeyValuePair<IObserver, eSAHWEventID> oRegistration = new KeyValuePair<IObserver, eSAHWEventID>(_Observer, iMsg);
            lock (m_ObserverList)
            {
                if (!m_ObserverList.Contains(oRegistration))
                {
                    m_ObserverList.Add(oRegistration);
                }
            }
            return true;
        }

        public virtual bool DeRegister(IObserver _Observer, eSAHWEventID iMsg)
        {
            lock (m_ObserverList)
            {
                return m_ObserverList.Remove(new KeyValuePair<IObserver, eSAHWEventID>(_Observer, iMsg));
            }
        }

        /// <summary>
        /// Every registered observer gets the event once, whatever opcode it registered for: the
        /// devices register under one opcode and are sent others (the activity log, for one).
        /// Exceptions of an observer reach the caller.
        /// </summary>
        public virtual void Notify(eSAHWEventID iMsg, ref object pData)
        {
            List<IObserver> oObservers = new List<IObserver>();
            lock (m_ObserverList)
            {
                foreach (KeyValuePair<IObserver, eSAHWEventID> oRegistration in m_ObserverList)
                {
                    if (!oObservers.Contains(oRegistration.Key))
                    {
                        oObservers.Add(oRegistration.Key);
                    }
                }
            }

            foreach (IObserver pObserver in oObservers)
            {
                pObserver.Notify(0, iMsg, ref pData);
            }
        }
    }
}
