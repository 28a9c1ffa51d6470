using System;

namespace FenbeRex.BelveRex
{
    /// <summary>
    /// Creates a new T on every call.
    /// </summary>
    public class FactoryNoSingleton<T> : IFactory where T : new()
    {
        public Object Create()
        {
            return new T();
        }
    }
}
