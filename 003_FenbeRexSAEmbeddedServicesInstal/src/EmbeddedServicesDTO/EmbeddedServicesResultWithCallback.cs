/*
 * Bundles, in public fields, the delegate, engine, result and request that belong to one
 * operation, plus an unsigned 32-bit key. The references start null and the key starts at zero,
 * and nothing here checks them.
 */
using System;
using FenbeRex.ZendaNex;
using FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServiceEngines;

namespace FenbeRex.SAEmbeddedServicesInstallationUtility.EmbeddedServices.EmbeddedServicesDTO
{
    public class EmbeddedServicesResultWithCallback
    {
        public PostFinalizeOperationDelegate m_PostFinalizeOperationDelegate = null;
        public IEmbeddedServicesEngine m_IEmbeddedServicesEngine = null;
        public EmbeddedServicesResult m_EmbeddedServicesResult = null;
        public EmbeddedServiceData m_EmbeddedServiceData = null;
        public UInt32 m_Key;
    }
}
