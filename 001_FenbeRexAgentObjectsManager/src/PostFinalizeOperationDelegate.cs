/*
 * Declares a callback type that takes an object and a success flag and returns a bool.
 */
using System;

namespace FenbeRex.AgentObjectsManager
{
    public delegate bool PostFinalizeOperationDelegate(Object ReturnedRefData, bool bWasPostSuccess);
}
