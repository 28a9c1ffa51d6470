using System;
using System.Security.AccessControl;
using System.Security.Principal;

namespace FenbeRex.ZendaNex.UnmanagedInterface.NamePipeAsynchronousWrapper
{
    /// <summary>
    /// Buffer received callback
    /// </summary>
    /// <param name="a_Buffer"></param>
    public delegate void OnBufferReceived(byte[] a_Buffer);
}
