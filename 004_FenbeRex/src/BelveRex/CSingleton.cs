/*
 * Lazily creates one shared instance of T per closed generic type and returns that same object on
 * every later call.
 */
namespace FenbeRex.BelveRex
{
    /// <summary>
    ///  CSingleton class
    /// </summary>
    public class CSingleton<T>
        where T : class
    {
        private static T m_pInstance;
        private static object m_Guard = new object();


        private CSingleton()
        {

        }

        public static T CreateInstance()
        {

            // Double-checked locking skips the lock once the instance exists; the inner check
            // stops a second thread from creating another.
            if (m_pInstance == null)
            {

                lock (m_Guard)
                {

                    if (m_pInstance == null)
                    {
                        // Passing true lets Activator use T's non-public parameterless
                        // constructor.
                        m_pInstance = (T)System.Activator.CreateInstance(typeof(T), true);
                    }
                }
            }

            return m_pInstance;
        }

    }
}
