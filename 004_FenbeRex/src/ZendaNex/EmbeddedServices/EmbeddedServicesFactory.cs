/*
 * Maps service names to engine objects: GetEmbeddedServiceEnginesList returns the supported names,
 * and GenerateEmbeddedServiceEngine turns one of those names into a new engine. Both methods log
 * and swallow exceptions, so callers get null instead of an exception and must check for it.
 */
using System;
using FenbeRex.ZendaNex.EmbeddedServices.EmbeddedServiceEngines;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;

namespace FenbeRex.ZendaNex.EmbeddedServices
{
    public class EmbeddedServicesFactory
    {
		//    lookup enum:
		public enum eEmbeddedServiceNames
		{
			TeamViewerEmbedded,
		}

        public static string[] GetEmbeddedServiceEnginesList()
        {
			Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error err = new Error.Error();
            string[] eEmbeddedServices = null;
            try
            {
                // Returns the member names in declaration order, currently just
                // {"TeamViewerEmbedded"}; on an exception the method returns null.
                eEmbeddedServices = Enum.GetNames(typeof(eEmbeddedServiceNames));//get all enums as list
            }
            catch (Exception ex)
            {
				err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            }
			Log4cplus.DEBUG_LogMessage("Leave");
            return eEmbeddedServices;
        }

        public static IEmbeddedServicesEngine GenerateEmbeddedServiceEngine(string a_Name)
        {
			Log4cplus.DEBUG_LogMessage("Enter");
            Error.Error err = new Error.Error();
            IEmbeddedServicesEngine engine=null;
            try
            {
                eEmbeddedServiceNames eEmbeddedServiceName;
                // The check compares names exactly and is case-sensitive, so "teamviewerembedded"
                // is rejected; a numeric string such as "0" is also rejected, and a null name
                // throws and is caught below.
                if (!Enum.IsDefined(typeof(eEmbeddedServiceNames), a_Name))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("The Embedded Service {0} is not supported",a_Name));
                    engine = null;
                }
                else
                {
                    // Parse cannot fail here, because IsDefined has already accepted the name.
                    eEmbeddedServiceName = (eEmbeddedServiceNames)Enum.Parse(typeof(eEmbeddedServiceNames), a_Name);

                    switch (eEmbeddedServiceName)
                    {
                        case eEmbeddedServiceNames.TeamViewerEmbedded:
                            {
                                // Each call builds a new engine, so callers own it and are
                                // responsible for calling Dispose on it.
                                engine = new TeamViewerEmbeddedServicesEngine();
                                break;
                            }
                        // Reached by any enum value without its own case, and returns null in the
                        // same way as an unknown name.
                        default:
                            {
                                Log4cplus.ERROR_LogMessage(String.Format("The Embedded Service {0} is not supported", a_Name));
                                engine = null;
                                break;
                            }
                    }

                }
            }
            catch (Exception ex)
            {
				err.SetError(ex);
                Log4cplus.ERROR_LogMessage(err.BuildErrorReport());
            } 
			Log4cplus.DEBUG_LogMessage("Leave");
            return engine;
        }

    }
}
