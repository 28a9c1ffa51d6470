/*
 * Returns the shared GenerateArchiveHelper singleton as IGenerateArchive; because the method is
 * virtual, a derived factory can return another.
 */
using FenbeRex.BelveRex;

namespace FenbeRex.AgentObjectsManager.Helpers.GenerateArchive
{
    class GenerateArchiveHelperFactory
    {
        public virtual IGenerateArchive CreateInstance()
        {
            return CSingleton<GenerateArchiveHelper>.CreateInstance();
        }
    }
}
