namespace FenbeRex.ZendaNex.PasswordServicesWizard.Communication
{
    /// <summary>
    /// The kind of password service a wizard flow carries (007 CommunicationObjectFlow). No caller
    /// names a member yet; a flow starts at the zero value.
    /// </summary>
    public enum ePasswordServiceItemType
    {
    }

    /// <summary>
    /// The last error of a password service flow (007 CommunicationObjectFlow.LastError): the
    /// agent's Error object.
    /// </summary>
    public class ErrorObject : FenbeRex.ZendaNex.Error.Error
    {
    }
}
