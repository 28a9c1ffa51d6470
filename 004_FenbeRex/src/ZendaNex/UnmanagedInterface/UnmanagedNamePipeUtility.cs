using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;

namespace FenbeRex.ZendaNex.UnmanagedInterface
{
    using Error = FenbeRex.ZendaNex.Error.Error;

    /// <summary>
    /// Named pipes between the agent and its helper processes, over System.IO.Pipes. The IntPtr a
    /// caller holds is an id in this object's table of pipe objects, not an OS handle. A message
    /// travels as a 4-byte little-endian length and then its bytes, so a reader always gets one
    /// whole message (byte mode, which every platform has). ReadFromPipe and WriteToPipe move raw bytes.
    /// </summary>
    public class UnmanagedNamePipeUtility : IDisposable
    {
        protected class NamePipeObject
        {
            public PipeStream m_pStream;
        }

        protected Dictionary<long, NamePipeObject> m_PipeObjects = new Dictionary<long, NamePipeObject>();
        protected long m_LastPipeObjectId = 0;
        protected object m_Guard = new object();

        public Error Init()
        {
            return new Error();
        }

        public Error CreateNamePipeUnmanagedObject(ref IntPtr a_pPipeObject)
        {
            Error l_Error = new Error();
            lock (m_Guard)
            {
                m_LastPipeObjectId++;
                m_PipeObjects[m_LastPipeObjectId] = new NamePipeObject();
                a_pPipeObject = new IntPtr(m_LastPipeObjectId);
            }
            return l_Error;
        }

        /// <summary>
        /// Creates the server end. a_bMultipleInstances lets further instances of the same name be
        /// created while this one is connected (a server that accepts client after client).
        /// </summary>
        public Error CreatePipe(IntPtr a_pPipeObject, string a_szPipeName, bool a_bMultipleInstances)
        {
            return Run(a_pPipeObject, "CreatePipe " + a_szPipeName, delegate (NamePipeObject a_pObject)
            {
                a_pObject.m_pStream = new NamedPipeServerStream(GetShortPipeName(a_szPipeName), PipeDirection.InOut,
                    a_bMultipleInstances ? NamedPipeServerStream.MaxAllowedServerInstances : 1, PipeTransmissionMode.Byte);
            });
        }

        public Error WaitForConnection(IntPtr a_pPipeObject)
        {
            return Run(a_pPipeObject, "WaitForConnection", delegate (NamePipeObject a_pObject)
            {
                ((NamedPipeServerStream)a_pObject.m_pStream).WaitForConnection();
            });
        }

        /// <summary>
        /// Connects as a client, waiting up to a_TimeOutSeconds for the server to be there.
        /// </summary>
        public Error ConnectToPipeServer(IntPtr a_pPipeObject, string a_szPipeName, uint a_TimeOutSeconds)
        {
            return Run(a_pPipeObject, "ConnectToPipeServer " + a_szPipeName, delegate (NamePipeObject a_pObject)
            {
                NamedPipeClientStream l_pClient = new NamedPipeClientStream(".", GetShortPipeName(a_szPipeName), PipeDirection.InOut);
                l_pClient.Connect((int)Math.Min(a_TimeOutSeconds * 1000L, int.MaxValue));
                a_pObject.m_pStream = l_pClient;
            });
        }

        public Error WriteMessageToPipe(IntPtr a_pPipeObject, byte[] a_pMessage)
        {
            return Run(a_pPipeObject, "WriteMessageToPipe", delegate (NamePipeObject a_pObject)
            {
                byte[] l_pLength = BitConverter.GetBytes(a_pMessage.Length);
                a_pObject.m_pStream.Write(l_pLength, 0, l_pLength.Length);
                a_pObject.m_pStream.Write(a_pMessage, 0, a_pMessage.Length);
                a_pObject.m_pStream.Flush();
            });
        }

        public Error ReadMessageFromPipe(IntPtr a_pPipeObject, ref byte[] a_pMessage)
        {
            byte[] l_pMessage = null;
            Error l_Error = Run(a_pPipeObject, "ReadMessageFromPipe", delegate (NamePipeObject a_pObject)
            {
                int l_iLength = BitConverter.ToInt32(ReadBytes(a_pObject.m_pStream, sizeof(int)), 0);
                l_pMessage = ReadBytes(a_pObject.m_pStream, l_iLength);
            });
            if (l_Error.Success)
            {
                a_pMessage = l_pMessage;
            }
            return l_Error;
        }

        /// <summary>
        /// Reads exactly a_iSize raw bytes into the unmanaged buffer a_pBuffer.
        /// </summary>
        public Error ReadFromPipe(IntPtr a_pPipeObject, IntPtr a_pBuffer, int a_iSize)
        {
            return Run(a_pPipeObject, "ReadFromPipe", delegate (NamePipeObject a_pObject)
            {
                Marshal.Copy(ReadBytes(a_pObject.m_pStream, a_iSize), 0, a_pBuffer, a_iSize);
            });
        }

        /// <summary>
        /// Writes a_iSize raw bytes from the unmanaged buffer a_pBuffer (the peer reads them with
        /// ReadFromPipe).
        /// </summary>
        public Error WriteToPipe(IntPtr a_pPipeObject, IntPtr a_pBuffer, int a_iSize)
        {
            return Run(a_pPipeObject, "WriteToPipe", delegate (NamePipeObject a_pObject)
            {
                byte[] l_pData = new byte[a_iSize];
                Marshal.Copy(a_pBuffer, l_pData, 0, a_iSize);
                a_pObject.m_pStream.Write(l_pData, 0, a_iSize);
                a_pObject.m_pStream.Flush();
            });
        }

        /// <summary>
        /// Disconnects and closes the pipe; the pipe object stays until ReleaseResources.
        /// </summary>
        public Error DeletePipe(IntPtr a_pPipeObject)
        {
            return Run(a_pPipeObject, "DeletePipe", delegate (NamePipeObject a_pObject)
            {
                ClosePipe(a_pObject);
            });
        }

        public Error ReleaseResources(IntPtr a_pPipeObject)
        {
            Error l_Error = Run(a_pPipeObject, "ReleaseResources", delegate (NamePipeObject a_pObject)
            {
                ClosePipe(a_pObject);
            });
            lock (m_Guard)
            {
                m_PipeObjects.Remove(a_pPipeObject.ToInt64());
            }
            return l_Error;
        }

        public void Dispose()
        {
            List<NamePipeObject> l_PipeObjects = null;
            lock (m_Guard)
            {
                l_PipeObjects = new List<NamePipeObject>(m_PipeObjects.Values);
                m_PipeObjects.Clear();
            }
            foreach (NamePipeObject l_pObject in l_PipeObjects)
            {
                try
                {
                    ClosePipe(l_pObject);
                }
                catch (Exception l_Exception)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception: Failed to close pipe, System Description {0}", l_Exception.Message));
                }
            }
        }

        /// <summary>
        /// "\\.\pipe\Name" becomes "Name", the form System.IO.Pipes takes.
        /// </summary>
        protected static string GetShortPipeName(string a_szPipeName)
        {
            const string PIPE_PREFIX = @"\pipe\";
            int l_iIndex = a_szPipeName.IndexOf(PIPE_PREFIX, StringComparison.OrdinalIgnoreCase);
            return (l_iIndex < 0) ? a_szPipeName : a_szPipeName.Substring(l_iIndex + PIPE_PREFIX.Length);
        }

        protected static byte[] ReadBytes(Stream a_pStream, int a_iSize)
        {
            byte[] l_pData = new byte[a_iSize];
            int l_iRead = 0;
            while (l_iRead < a_iSize)
            {
                int l_iCount = a_pStream.Read(l_pData, l_iRead, a_iSize - l_iRead);
                if (l_iCount <= 0)
                {
                    throw new EndOfStreamException(string.Format("The pipe closed after {0} of {1} bytes", l_iRead, a_iSize));
                }
                l_iRead += l_iCount;
            }
            return l_pData;
        }

        protected static void ClosePipe(NamePipeObject a_pObject)
        {
            PipeStream l_pStream = a_pObject.m_pStream;
            a_pObject.m_pStream = null;
            if (l_pStream != null)
            {
                if (l_pStream is NamedPipeServerStream && l_pStream.IsConnected)
                {
                    ((NamedPipeServerStream)l_pStream).Disconnect();
                }
                l_pStream.Dispose();
            }
        }

        /// <summary>
        /// Looks up the pipe object and runs one operation on it; a failure becomes the Error.
        /// </summary>
        protected Error Run(IntPtr a_pPipeObject, string a_szOperation, Action<NamePipeObject> a_Operation)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Error l_Error = new Error();
            NamePipeObject l_pObject = null;

            try
            {
                lock (m_Guard)
                {
                    m_PipeObjects.TryGetValue(a_pPipeObject.ToInt64(), out l_pObject);
                }
                if (l_pObject == null)
                {
                    l_Error.SetError(0, string.Format("{0}: unknown pipe object {1}", a_szOperation, a_pPipeObject));
                    Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
                }
                else
                {
                    a_Operation(l_pObject);
                }
            }
            catch (Exception l_Exception)
            {
                l_Error.SetError(0, a_szOperation, l_Exception);
                Log4cplus.ERROR_LogMessage(l_Error.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_Error;
        }
    }
}
