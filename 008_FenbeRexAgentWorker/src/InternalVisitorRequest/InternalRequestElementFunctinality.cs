using FenbeRex.ZendaNex;
namespace FenbeRex.AgentWorker.InternalVisitorRequest
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class InternalRequestElementFunctinality
    {
        /// <summary>
        /// The p agent data
        /// </summary>
        protected string m_pAgentData;
        /// <summary>
        /// The m_operation name
        /// </summary>
        protected string m_OperationName;
        /// <summary>
        /// The p hw impl post structure
        /// </summary>
        protected HwImplPostStructure m_pHwImplPostStructure;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalRequestElementFunctinality"/> class.
        /// </summary>
        public InternalRequestElementFunctinality()
        {
            // Agent data starts null; the operation name and posted structure are also unset until
            // a derived class or caller fills them.
            m_pAgentData = null;
        }

        /// <summary>
        /// Gets or sets the name of the operation.
        /// </summary>
        /// <value>
        /// The name of the operation.
        /// </value>
        public string OperationName
        {
            get { return m_OperationName; }
            set { m_OperationName = value; }
        }

        /// <summary>
        /// Gets or sets the agent data.
        /// </summary>
        /// <value>
        /// The agent data.
        /// </value>
        public string AgentData
        {
            get { return m_pAgentData; }
            set { m_pAgentData = value; }
        }
        /// <summary>
        /// Gets or sets the hw impl post structure.
        /// </summary>
        /// <value>
        /// The hw impl post structure.
        /// </value>
        public HwImplPostStructure HwImplPostStructure
        {
            // Visitors read the posted handler data from this structure, so it must be set before
            // accept is called.
            get { return m_pHwImplPostStructure; }
            set { m_pHwImplPostStructure = value; }
        }
    }
}
