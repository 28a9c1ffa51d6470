namespace FenbeRex.ZendaNex.Configuration.PatchManagementVersionSchema
{
    /// <summary>
    /// Version of the patch management component: the dotted version and the build date
    /// (yyyyMMdd), read from the server's PatchManagementVersion XML or from the installed agent.
    /// </summary>
    public class PatchManagementVersion
    {
        public string Version;
        public string Build;
    }
}
