/*
 * Holds the settings of one outgoing HTTP request as public fields: description, URL tail, servlet
 * name, the m_bPost flag, body bytes, content type, the Rds flags and a
 * PostFinalizeOperationDelegate callback. ImplPostStructureEx adds a session id, and
 * HwImplPostStructureUploadFile adds a file path and an object from the server. The classes hold
 * no logic; code that sends the request reads these fields.
 */
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex
{
    public class HwImplPostStructure
    {
        /// <summary>
        /// Repeats most field initializers. m_bPost stays true, while m_ContentType stays null and
        /// m_bUseRds false unless the caller sets them.
        /// </summary>
        public HwImplPostStructure()
        {
            m_ActionDescription = string.Empty;
            m_UrlTail           = string.Empty;
            m_HandlerData       = null;
            this.m_PostFinalizeOperationDelegate = null;
            m_bForceSendRequestInDisableAgentState = false;
        }

        public string       m_ActionDescription = string.Empty;
        
        public string       m_UrlTail           = string.Empty;
        
        public string       m_ServletName       = string.Empty;

        public bool         m_bPost = true;

        public byte[]       m_HandlerData;

        public bool         m_bUseRds;

        public bool         m_AddRdsNameToUrlTail;

        public bool         m_bForceSendRequestInDisableAgentState;

        public string       m_ContentType;

        protected PostFinalizeOperationDelegate m_PostFinalizeOperationDelegate;
        public PostFinalizeOperationDelegate    PostFinalizeOperationDelegate 
        { get { return m_PostFinalizeOperationDelegate; } set { m_PostFinalizeOperationDelegate = value; } }
    }

    public class ImplPostStructureEx : HwImplPostStructure
    {
        protected uint m_SessionID;
        public uint SessionID { get { return m_SessionID; } set { m_SessionID = value; } }
    }

    public class HwImplPostStructureUploadFile : ImplPostStructureEx
    {
        public string UploadFilePath { get; set; }
        public object DtoFromServer { get; set; }
    }
}
