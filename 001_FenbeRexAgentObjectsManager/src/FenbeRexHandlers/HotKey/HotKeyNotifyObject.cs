namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.HotKey
{
    /// <summary>
    /// Plain data holder for a session id, a screenshot image and the address the image is posted
    /// to. The constructor sets only the first two, so ResponseURL stays null until it is assigned.
    /// </summary>
    public class HotKeyNotifyObject
    {

        /// <summary>
        /// member that holds the ID of the active session
        /// on the client
        /// </summary>
        protected uint m_dwSessionID;

        /// <summary>
        /// stores the buffer of the image
        /// of the screenshot
        /// </summary>
        protected byte[] m_pImageBuffer;

        /// <summary>
        /// holds the URL where the result of the request should be
        /// posted
        /// </summary>
        protected string m_szResponseURL;

        #region constructor
        /// <summary>
        /// c'tor of the class.
        /// initializes the members of the class
        /// </summary>
        /// <param name="a_dwSessionID">ID of the session on the client</param>
        /// <param name="a_pImageBuffer">buffer of the image of the screenshot</param>
        public HotKeyNotifyObject(uint a_dwSessionID,
                                    byte[] a_pImageBuffer)
        {
            // The session id and image are fixed at construction; neither property has a setter.
            m_dwSessionID = a_dwSessionID;
            // The array reference is stored as given, so later changes made by the caller show
            // through ImageBuffer.
            m_pImageBuffer = a_pImageBuffer;
        }
        #endregion

        #region  public properties
        /// <summary>
        /// get's the session ID of the active session of the client
        /// </summary>
        public uint SessionID
        {
            get
            {
                return m_dwSessionID;
            }
        }
        /// <summary>
        /// gets the buffer of the image of the screenshot
        /// </summary>
        public byte[] ImageBuffer
        {
            get
            {
                return m_pImageBuffer;
            }
        }
        /// <summary>
        /// sets\gets the URL of the post response of the image
        /// of the screenshot
        /// </summary>
        public string ResponseURL
        {
            get
            {
                return m_szResponseURL;
            }
            // ResponseURL is the only member that can change after construction and is not
            // checked, so null or empty is accepted.
            set
            {
                m_szResponseURL = value;
            }
        }

        #endregion
    }
}
