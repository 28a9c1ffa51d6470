/*
 * Wraps an unmanaged named-pipe utility so managed code can act as a pipe server or client and
 * exchange BaseNamePipeDataObject messages as serialized byte arrays. The constructor creates the
 * utility. Init must run next: it initializes the utility, obtains the native pipe handle in
 * m_PipeObject, and records the pipe name and the concrete message type. Then CreatePipeServer
 * (create, then wait for a client) or ConnectToPipeServer is called before BroadcastMessage or
 * ReceiveMessage, and all of them share that one handle. Failures are logged and returned as an
 * Error object, and exceptions are caught and turned into that Error. Dispose, also run by the
 * finalizer, deletes and releases the handle and disposes the utility.
 */
using System;
using System.Runtime.InteropServices;

using Log4cplus = FenbeRex.ZendaNex.UnmanagedInterface.Log4cplus;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;

namespace FenbeRex.ZendaNex.UnmanagedInterface.NamePipeDataObject
{
    public class NamePipeCommunicationWrapper : IDisposable
    {
        // UnmanagedNamePipeUtility object
        protected UnmanagedNamePipeUtility m_oUnmangedNamePipeUtility;

        /// <summary>
        /// Native handle filled by CreateNamePipeUnmanagedObject; IntPtr.Zero means none was
        /// created or it was already released, and Dispose uses that to skip cleanup.
        /// </summary>
        protected IntPtr m_PipeObject = IntPtr.Zero;

        /// <summary>
        /// Set only by a successful Init; both CreatePipeServer and ConnectToPipeServer reject the
        /// call while it is null or empty.
        /// </summary>
        protected string m_PipeName;

        /// <summary>
        /// Concrete message type handed to the serializer and deserializer, so the XML holds the
        /// derived class's fields and not only the base ones; null until Init succeeds.
        /// </summary>
        protected Type m_pPipeDataObjectType;

        /// <summary>
        /// If constructing the utility throws, the error is only logged and the field stays null,
        /// so a later Init fails inside its try block and returns that as an Error.
        /// </summary>
        public NamePipeCommunicationWrapper()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                // Create unmanaged name pipe utility object
                m_oUnmangedNamePipeUtility = new UnmanagedNamePipeUtility();
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                 Marshal.GetLastWin32Error(), err.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Runs Dispose during garbage collection; anything thrown is logged so nothing escapes the
        /// finalizer.
        /// </summary>
        ~NamePipeCommunicationWrapper()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                Dispose();
            }
            catch (Exception err)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                 Marshal.GetLastWin32Error(), err.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Initialize UnmanagedNamePipeUtility object and create the pipe object
        /// </summary>
        /// <param name="a_szPipeName">the name pipe to work on</param>
        /// <param name="a_pPipeDataObjectType">the type of pipe data transfer object</param>
        public virtual Error.Error Init(string a_szPipeName, Type a_pPipeDataObjectType)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            // Each step below replaces this with its own result, so the Error returned is the
            // first failing step's, or the last successful one.
            Error.Error Err = new Error.Error();

            try
            {
                // Init m_oUnmangedNamePipeUtility and create pipe object
                Err = m_oUnmangedNamePipeUtility.Init();
                // The pipe handle is only requested once the utility has initialized.
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage("Failed to init unmanaged name pipe utility");
                }
                else
                {
                    // The handle is written into m_PipeObject through ref; the name and type are
                    // stored only after this succeeds, so on failure m_PipeName stays null and
                    // both connect methods will refuse to run.
                    Err = m_oUnmangedNamePipeUtility.CreateNamePipeUnmanagedObject(ref m_PipeObject);
                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to create pipe object");
                    }
                    else
                    {
                        // Set pipe name
                        m_PipeName = a_szPipeName;

                        // Set pipe data object type
                        m_pPipeDataObjectType = a_pPipeDataObjectType;

                        Log4cplus.INFO_LogMessage(string.Format("Info: The unmanaged name pipe utility initialized successfully with pipe name {0}", m_PipeName));
                    }
                }
            }
            catch (Exception err)
            {
                // Exceptions, for example from a utility that failed to construct, become the
                // returned Error instead of propagating.
                Err.SetError(err);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Leave");

            return Err;
        }

        /// <summary>
        /// Create name pipe server
        /// </summary>
        public Error.Error CreatePipeServer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error Err = new Error.Error();

            try
            {
                // Guards against calling before a successful Init.
                if (string.IsNullOrEmpty(m_PipeName))
                {
                    Err.SetError(0, "Pipe Name value is empty can not create pipe server");
                    Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
                }
                else
                {
                    // Creates the server end of m_PipeName on the shared handle and waits for a
                    // client only if that worked, so one returned Error covers both steps.
                    Err = m_oUnmangedNamePipeUtility.CreatePipe(m_PipeObject, m_PipeName, false);
                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to create name pipe server {0}", m_PipeName));
                    }
                    else
                    {
                        // Wait for pipe connection
                        Err = m_oUnmangedNamePipeUtility.WaitForConnection(m_PipeObject);
                        if (!Err.Success)
                        {
                            Log4cplus.ERROR_LogMessage(string.Format("Failed to wait for pipe connection on {0}", m_PipeName));
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Err.SetError(err);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Exit");

            return Err;
        }

        /// <summary>
        /// Connect to pipe server as a client
        /// </summary>
        public Error.Error ConnectToPipeServer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error Err = new Error.Error();

            try
            {
                if (string.IsNullOrEmpty(m_PipeName))
                {
                    Err.SetError(0, "The name pipe is empty string");
                    Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
                }
                else
                {
                    // The constant 20 goes to the utility unchanged; callers have no way to set
                    // it.
                    Err = m_oUnmangedNamePipeUtility.ConnectToPipeServer(m_PipeObject, m_PipeName, 20);
                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to connect to pipe  server {0}", m_PipeName));
                    }
                }
            }
            catch (Exception err)
            {
                Err.SetError(err);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Exit");

            return Err;
        }

        /// <summary>
        /// Broadcast message to all connected clients
        /// </summary>
        /// <param name="a_BaseNamePipeDataObject">Contains any message that needs to be 
        /// broadcasted over name pipe to all connected clients</param>
        public Error.Error BroadcastMessage(BaseNamePipeDataObject a_BaseNamePipeDataObject)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error Err = new Error.Error();
            // Filled by the serializer through ref; if serialization fails nothing is written to
            // the pipe.
            byte[] bytMessage = null;

            try
            {
                // Convert BaseNamePipeDataObject to a view that can be transmitted over the pipe
                Err = ManagedToolLib.SerializeObjectToByteArray(ref bytMessage, a_BaseNamePipeDataObject, m_pPipeDataObjectType);
                // The object is serialized as m_pPipeDataObjectType, the type given to Init, so
                // callers pass an instance of that type.
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to convert message to xml buffer"));
                }
                else
                {
                    // Write message to pipe
                    Err = m_oUnmangedNamePipeUtility.WriteMessageToPipe(m_PipeObject, bytMessage);
                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to send message to pipe {0}", m_PipeName));
                    }
                }
            }
            catch (Exception err)
            {
                Err.SetError(err);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Exit");

            return Err;
        }

        /// <summary>
        /// Receive broadcast message sent from server
        /// </summary>
        /// <param name="a_BaseNamePipeDataObject">Will hold out the data object form server</param>
        public Error.Error ReceiveMessage(ref BaseNamePipeDataObject a_BaseNamePipeDataObject)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Error.Error Err = new Error.Error();
            // Filled by ReadMessageFromPipe through ref and only deserialized when the read
            // succeeded.
            byte[] bytMessage = null;

            try
            {
                // Read message from pipe
                Err = m_oUnmangedNamePipeUtility.ReadMessageFromPipe(m_PipeObject, ref bytMessage);
                if (!Err.Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to read message from pipe {0}", m_PipeName));
                }
                else
                {
                    // Deserializes as the concrete type given to Init but hands it back through
                    // ref typed as the base class, so callers cast to reach the derived fields; on
                    // failure the ref argument is passed on to the deserializer and its contents
                    // depend on that call.
                    Err = ManagedToolLib.DeSerializeByteArrayToObject<BaseNamePipeDataObject>(bytMessage,
                                                                                               m_pPipeDataObjectType,
                                                                                               ref a_BaseNamePipeDataObject);
                    if (!Err.Success)
                    {
                        Log4cplus.ERROR_LogMessage("Failed to convert xml buffer into message object");
                    }
                }
            }
            catch (Exception err)
            {
                Err.SetError(err);
                Log4cplus.ERROR_LogMessage(Err.BuildErrorReport());
            }

            Log4cplus.DEBUG_LogMessage("Exit");

            return Err;
        }

        /// <summary>
        /// Get pipe name
        /// </summary>
        public string PipeName
        {
            // Null until Init succeeds.
            get { return m_PipeName; }
        }

        /// <summary>
        /// Overloaded from I Disposable interface
        /// </summary>
        public virtual void Dispose()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            try
            {
                // The pipe is deleted before its resources are released, and the handle is zeroed
                // afterwards so a second Dispose, such as the finalizer's after an explicit call,
                // skips this block.
                if (m_PipeObject != IntPtr.Zero)
                {
                    // Delete pipe
                    m_oUnmangedNamePipeUtility.DeletePipe(m_PipeObject);

                    // Release resource
                    m_oUnmangedNamePipeUtility.ReleaseResources(m_PipeObject);
                    m_PipeObject = IntPtr.Zero;
                }

                // Disposed only after the handle work above, which needs the utility; setting it
                // to null makes repeated Dispose calls do nothing here.
                if (m_oUnmangedNamePipeUtility != null)
                {
                    m_oUnmangedNamePipeUtility.Dispose();
                    m_oUnmangedNamePipeUtility = null;
                }
            }
            catch (Exception err)
            {
                // Exceptions are logged and not rethrown, so Dispose never throws to its caller or
                // to the finalizer.
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
                 Marshal.GetLastWin32Error(), err.Message));
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
    }
}
