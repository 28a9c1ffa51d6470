/*
 * Returns the shared SystemCall singleton as ISystemCall; CreateInstance is virtual, so a subclass
 * can return another implementation.
 */
using FenbeRex.BelveRex;

namespace FenbeRex.ZendaNex.SystemCallFactory
{
    public class SystemCallFactory
    {
       public SystemCallFactory() { }

         public virtual ISystemCall CreateInstance()
        {
            return CSingleton<SystemCall>.CreateInstance();
        }
       
    }


}
