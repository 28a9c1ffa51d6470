/*
 * Carries the settings for one outgoing handler request: action description, URL tail, servlet
 * name, payload bytes, whether to wait for the server's reply, the login user and session it
 * belongs to, a delegate to run after finalization, and whether to send even while the agent is
 * disabled. It is a plain property bag in which each property reads and writes its backing field
 * with no checks or conversions.
 */
using System;
using FenbeRex.ZendaNex;

namespace FenbeRex.AgentObjectsManager.ObjectManagerHelper
{
	public class HandlerPostInformationData
	{
		protected string m_ActionDescription = String.Empty;

		protected string m_UrlTail = String.Empty;

		protected byte[] m_HandlerData;

		protected FenbeRex.ZendaNex.PostFinalizeOperationDelegate m_PostFinalizeOperationDelegate;

		protected bool m_bGetServerResp;

		protected String m_szLogInUserName;

        protected bool m_bForceSendRequestInDisableAgentState;

        protected String m_ServletName = String.Empty;

		protected UInt32 m_SessionID;

        /// <summary>
        /// Resets the fields to empty strings, null and false. m_ServletName keeps its String.Empty
        /// initializer, and m_SessionID keeps the UInt32 default of 0, because neither is set here.
        /// </summary>
        public HandlerPostInformationData()
        {
            m_ActionDescription = String.Empty;
            m_UrlTail = String.Empty;

            m_HandlerData = null;
            m_bGetServerResp = false;
            m_PostFinalizeOperationDelegate = null;
            m_szLogInUserName = null;
            m_bForceSendRequestInDisableAgentState = false;
        }

        public String ActionDescription
        {
            get
            {
                return m_ActionDescription;
            }
            set
            {
                m_ActionDescription = value;
            }
        }

        public String UrlTail
        {
            get
            {
                return m_UrlTail;
            }
            set
            {
                m_UrlTail = value;
            }
        }

        /// <summary>
        /// Null until set. The setter stores the caller's array reference as given, so later
        /// changes to that array show through this property.
        /// </summary>
        public byte[] HandlerData
        {
            get
            {
                return m_HandlerData;
            }
            set
            {
                m_HandlerData = value;
            }
        }

        public String ServletName
        {
            get
            {
                return m_ServletName;
            }
            set
            {
                m_ServletName = value;
            }
        }

        public Boolean GetServerResp
        {
            get
            {
                return m_bGetServerResp;
            }
            set
            {
                m_bGetServerResp = value;
            }
        }

        public String LogInUserName
        {
            get
            {
                return m_szLogInUserName;
            }
            set
            {
                m_szLogInUserName = value;
            }
        }

        /// <summary>
        /// Null unless a caller assigns a delegate.
        /// </summary>
        public FenbeRex.ZendaNex.PostFinalizeOperationDelegate PostFinalizeOperationDelegate
        {
            get
            {
                return m_PostFinalizeOperationDelegate;
            }
            set
            {
                m_PostFinalizeOperationDelegate = value;
            }
        }

        public bool ForceSendRequestInDisableAgentState
        {
            get
            {
                return m_bForceSendRequestInDisableAgentState;
            }
            set
            {
                m_bForceSendRequestInDisableAgentState = value;
            }
        }

        public UInt32 SessionID
        {
            get
            {
                return m_SessionID;
            }
            set
            {
                m_SessionID = value;
            }
        }
	}
}
