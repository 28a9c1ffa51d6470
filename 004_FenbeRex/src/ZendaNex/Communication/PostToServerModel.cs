using System;

namespace FenbeRex.ZendaNex.Communication
{
    /// <summary>
    /// Class to hold data that should be sent to the server
    /// </summary>
    public class HwImplPostStructure
    {
        #region property
        public HandlerId m_HandlerId;
        public Boolean m_bPost;
        public String m_ServletName;
        public String m_UrlTail;
        public String m_ContentType;
        public byte[] m_HandlerData;
        public Boolean m_bUseRds;
        public String m_ActionDescription;
        public Boolean m_bForceSendRequestInDisableAgentState;
        public Boolean m_AddRdsNameToUrlTail;

        /// <summary>
        /// string to send to server
        /// string to DTO
        /// bool whether post was successfull
        /// </summary>
        public CallbackPostFinalizeOperationDelegate PostFinalizeOperationDelegate;

        /// <summary>
        /// the object that holds the callback Method
        /// </summary>
        public Object CallbackObject;
        #endregion

    }//class HwImplPostStructure

    /// <summary>
    /// File upload item. HandleMessage detects this type and sends it through UploadeFile, not
    /// PostToServer.
    /// </summary>
    public class HwImplPostStructureUploadFile : HwImplPostStructure
    {
        #region property
        public String UploadFilePath;
        public int MaxNumberOfRetries;
        public Object DtoFromServer;
        #endregion
        public HwImplPostStructureUploadFile()
        {
            // Uploads are always marked as POST, so PrintRequestSettingToLog reports them the same
            // way as other POSTs.
            m_bPost = true;
            MaxNumberOfRetries = 1;
        }

    }

}
