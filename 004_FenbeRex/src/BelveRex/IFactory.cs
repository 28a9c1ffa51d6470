using System;

namespace FenbeRex.BelveRex
{
    /// <summary>
    /// Each implementer decides what type Create returns. Callers have to cast the result.
    /// </summary>
    public interface IFactory
    {
        /// <summary>
        /// Create an object by Intended purpose
        /// </summary>
        /// <returns>object</returns>
        Object Create();
    }//IFactory
}
