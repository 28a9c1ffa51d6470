/*
 * Holds a version string and a build number as two settable properties with lowercase names, each
 * backed by a private field.
 */
namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServices.EmbeddedServicesDTO
{
    internal class ABotRunnerVersionDTO
    {
        private string m_Version;
        private string m_BuildNumber;
        public string buildNumber { get { return m_BuildNumber; } set { m_BuildNumber = value; } }
        public string version { get { return m_Version; } set { m_Version = value; } }
    }
};
