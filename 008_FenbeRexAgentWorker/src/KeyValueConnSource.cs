/*
 * Carries one incoming message through the agent: a pair of its IncomingMessageMethod and its
 * payload object, plus a flag for arrival over SSL. AgentHttpCompiler.HandleMessage casts the
 * pair's Value to string and forwards the flag. Post2ServerCallback builds one with the
 * two-argument constructor.
 */
using System.Collections.Generic;

using FenbeRex.BelveRex;

namespace FenbeRex.AgentWorker
{
    /// <summary>
    /// 
    /// struct that had all the parameters and connection source 
    /// and destination
    /// 
    /// </summary>
    public class KeyValueConnSource
    {
        /// <summary>
        /// Leaves the pair at its default, with a null Value, which HandleMessage rejects as an
        /// empty request.
        /// </summary>
        public KeyValueConnSource()
        {
        }

        public KeyValueConnSource(IncomingMessageMethod eInputMethod, ref object sReadMessage)
        {
            m_KeyNameValue = new KeyValuePair<IncomingMessageMethod, object>(eInputMethod, sReadMessage);
            // This form always reports non-SSL arrival, so relayed patch settings enqueued by
            // Post2ServerCallback carry the flag as false.
            m_bGetMessagesUsingSSL = false;
        }

        public KeyValueConnSource(IncomingMessageMethod eInputMethod, ref object sReadMessage, bool a_bGetMessagesUsingSSL )
        {
            m_KeyNameValue = new KeyValuePair<IncomingMessageMethod, object>(eInputMethod, sReadMessage);
            // Only this overload can mark a message as received over SSL; no setter exists for the
            // flag.
            m_bGetMessagesUsingSSL = a_bGetMessagesUsingSSL;
        }

        /// <summary>
        /// 
        /// get set IncmingMethod key value
        /// 
        /// </summary>
        public KeyValuePair<IncomingMessageMethod, object> KeyNameValue
        {
            get
            {
                return m_KeyNameValue;
            }
            set
            {
                m_KeyNameValue = value;
            }
        }

        public bool GetMessagesUsingSSL
        {
            get { return m_bGetMessagesUsingSSL; }
        }

        /// <summary>
        /// 
        /// protected Variable Area
        /// 
        /// </summary>
        protected KeyValuePair<IncomingMessageMethod, object> m_KeyNameValue;
        protected IncomingMessageMethod incomingMessageMethod;
        protected object sReadMessage;
        protected bool m_bGetMessagesUsingSSL;
	}//end class
}//end namespace
