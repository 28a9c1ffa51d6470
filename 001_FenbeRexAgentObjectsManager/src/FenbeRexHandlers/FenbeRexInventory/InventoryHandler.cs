/*
 * Implements the inventory Handler. Init checks that the agent configuration has an
 * InventoryHandler entry, then creates an InventoryTaskManager bound to this handler. Start and
 * Stop start and stop that manager, and InvokeAction turns each inventory-generation request into
 * a dictionary of registry query keys queued on it. The m_bIsInstall flag is the state these
 * methods share: Init refuses to run while it is set, InvokeAction rejects requests while it is
 * clear, Start sets it and Stop clears it. LoadInventoryDumpFile reads a binary-serialized
 * inventory part through a binder that resolves type names inside this assembly.
 */
using System;
using FenbeRex.AgentObjectsManager.Handlers.Inventory;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using UnmanagedInterface = FenbeRex.ZendaNex.UnmanagedInterface;
using System.Collections.Generic;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory
{
    internal class InventoryHandler : Handler
    {
        #region Attributes

        /// <summary>
        /// Set by a successful Init or by Start, and cleared by Stop. It gates both a repeated Init
        /// and every InvokeAction call.
        /// </summary>
        bool m_bIsInstall = false;
        /// <summary>
        /// Overwritten at the end of every Init call, success or failure, with the code that call
        /// returns.
        /// </summary>
        protected eSAEnumerationsError m_eInitLastError = eSAEnumerationsError.SAHW_NO_ERR;
        /// <summary>
        /// Created by Init before the manager's own Init runs, so the reference stays set even when
        /// that call fails.
        /// </summary>
        protected InventoryTaskManager m_InventoryTaskManager = null;

        #endregion Attributes

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public InventoryHandler()
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Load inventory dump file
        /// </summary>
        /// <typeparam name="T">Sent objects</typeparam>
        /// <param name="a_szDumpFilePath">Dump file path</param>
        /// <param name="a_pInventoryDumpObject">The objects to load</param>
        /// <returns>Success</returns>
        protected bool LoadInventoryDumpFile<T>(string a_szDumpFilePath,ref T a_pInventoryDumpObject)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");

            bool bSuccess = true;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binFormatter = null;
            System.IO.FileStream fileStream = null;
            try
            {
                // FileMode.Open throws when the file does not exist. The catch turns that into
                // false, and the using block closes the stream on every path.
                using (fileStream = new System.IO.FileStream(a_szDumpFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    binFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // The binder lets the stream name only the agent's own types, which hold the
                    // inventory parts, so no other type is created while the file is read. Another
                    // type, or a part other than T, is reported as false.
                    binFormatter.Binder = new InventoryDumpBinder();
                    // The ref target is assigned only after deserialization and the cast both
                    // succeed; on failure it keeps the caller's value.
                    a_pInventoryDumpObject = (T)binFormatter.Deserialize(fileStream);
                }
                UnmanagedInterface.Log4cplus.INFO_LogMessage(String.Format("Info: Load the inventory dump file: {0} into part {1}", a_szDumpFilePath, typeof(T)));
            }
            catch (Exception ex)
            {
                // The exception message is logged together with the thread's last Win32 error
                // code.
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), ex.Message));
                bSuccess = false;
            }

            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return bSuccess;
        }

        /// <summary>
        /// Init the object
        /// </summary>
        /// <returns>error ID</returns>
        public override eSAEnumerationsError Init()
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
            // The configuration singleton is obtained before the try, so a failure here is not
            // caught by this method.
            AgentConfig oAgentConfig = FenbeRex.BelveRex.CSingleton<AgentConfig>.CreateInstance();

            try
            {
                oError = new Error();
                // Checks run in order: a repeated Init is refused first, before the configuration
                // is consulted.
                if (m_bIsInstall)
                {
                    eError = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                }
                else if(ConfigurationHelper.FindHandler("InventoryHandler", oAgentConfig)==null)
                {
                    // FindHandler returning null means the configuration holds no InventoryHandler
                    // entry, so no task manager is created.
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Missing Handler from config file :{0}", "InventoryHandler"));
                    eError = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
                }
                else if (eError != eSAEnumerationsError.SAHW_NO_ERR)
                {
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Error happened in InitInternalHandler : {0}", (Enum.GetName(typeof(eSAEnumerationsError), eError))));
                }
                else
                {
                    // new the task manager
                    m_InventoryTaskManager = new InventoryTaskManager();
                    // The flag is set only when the manager's Init succeeds. After a failure the
                    // flag stays clear, so a later Init call creates a fresh manager.
                    oError = m_InventoryTaskManager.Init(this);
                    if (!oError.Success)
                    {
                        UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format("Failed to init inventory task manager"));
                        eError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
                    }
                    else
                    {
                        m_bIsInstall = true;    // successfully init
                    }
                }
            }
            catch (Exception oException)
            {
                oError.SetError(oException);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());

                eError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }

            // Recorded on every path, including the exception path, which reports
            // SAHW_ERR_INTERNAL.
            m_eInitLastError = eError;

            return eError;
        }

        /// <summary>
        /// Enable the object
        /// </summary>
        /// <param name="_Enable">True - enable, False - disable</param>
        /// <param name="ID">Timer ID</param>
        /// <returns>Success</returns>
        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Is the object installed
        /// </summary>
        /// <returns>Error ID</returns>
        public override eSAEnumerationsError IsInstalled()
        {
            if (m_bIsInstall)
            {
                return eSAEnumerationsError.SAHW_NO_ERR;
            }
            else
            {
                return eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
        }

        /// <summary>
        /// Start the inventory handler
        /// </summary>
        /// <returns>True, if succeeded</returns>
        public override bool Start()
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");

            // Without a manager, Start skips starting one but still sets the flag and returns
            // true.
            if (m_InventoryTaskManager != null)
            {
                // start the working queue listener
                m_InventoryTaskManager.Start();
            }
            m_bIsInstall = true;
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");

            return m_bIsInstall;
        }

        /// <summary>
        /// Stop the inventory handler
        /// </summary>
        public override void Stop()
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            Error oError = null;

            try
            {
                oError = new Error();
                if (m_InventoryTaskManager != null)
                {
                    oError = m_InventoryTaskManager.Stop();
                    if (!oError.Success)
                    {
                        UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format(@"Failed to stop inventory task manager"));
                    }
                }
                // The flag is cleared even when the manager's Stop reports failure. A later Init
                // can then run again and build a new manager.
                m_bIsInstall = false;
            }
            catch (Exception oException)
            {
                oError.SetError(oException);
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(oError.BuildErrorReport());
            }
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// handles Inventory request
        /// </summary>
        /// if iOpcode = 1 , pData shuld containing list of registry Paths for the fallow statment: key1 | key 2 \ key 3 or keyPath1 \ keyPath2 .... 
        /// else pdata will be null
        /// <param name="iOpcode">com Opcode</param>
        /// <param name="pData">Object of registry query keys collection Dictionary :Key = Registry full path ,Value = Key name</param>
        /// <returns>Error ID</returns>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError eError = eSAEnumerationsError.SAHW_NO_ERR;
            Dictionary<int, string> aryQueryKeys = null;

            try
            {
                // A request is accepted only after Init or Start has set the flag.
                if (!m_bIsInstall)
                {
                    eError = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Error The handler {0} not install", "InventoryHandler"));
                }
                else if (iOpcode == eSAHWEventID.SAHW_INVENTORY_GENERATION)
                {
                    // A null payload is replaced by an empty dictionary, so a task is still
                    // queued, just with no registry keys.
                    if (pData == null)
                    {
                        UnmanagedInterface.Log4cplus.Persistent_LogMessage("Inventory request has been received with no registry keys");
                        aryQueryKeys = new Dictionary<int, string>();
                    }

                    // get input data(not from custom object)
                    else if (!(pData is Dictionary<int, string>))
                    {
                        // A payload of any other type is also replaced by an empty dictionary
                        // rather than rejected.
                        UnmanagedInterface.Log4cplus.Persistent_LogMessage("Inventory request has been received with Invalid input data");
                        aryQueryKeys = new Dictionary<int, string>();
                    }

                    // get input data is from custom object
                    else
                    {
                        // The caller's dictionary is passed on as is; its count only chooses which
                        // message is logged.
                        aryQueryKeys = (Dictionary<int, string>)pData;
                        if( aryQueryKeys.Count > 0)
                        UnmanagedInterface.Log4cplus.Persistent_LogMessage("Inventory request has been received with registry keys");
                        else 
                            UnmanagedInterface.Log4cplus.Persistent_LogMessage("Inventory request has been received with no registry keys");

                    }
                    // Every accepted generation request enqueues exactly one task. An exception
                    // thrown here is reported as SAHW_ERR_INTERNAL by the catch below.
                    m_InventoryTaskManager.EnqueueTask(aryQueryKeys);

                }
                else
                {
                    // Any opcode other than SAHW_INVENTORY_GENERATION is refused with
                    // SAHW_ERR_UNKNOWN_HW_TYPE.
                    UnmanagedInterface.Log4cplus.ERROR_LogMessage(string.Format(@"Unknown Type of  iOpcode: {0} in  HotKeyHandler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                    eError = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
                }
            }
            catch (Exception oException)
            {
                UnmanagedInterface.Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred errCode {0}, System Description {1}", System.Runtime.InteropServices.Marshal.GetLastWin32Error(), oException.Message));
                eError = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }

            UnmanagedInterface.Log4cplus.DEBUG_LogMessage("Leave");
            return eError;
        }

        /// <summary>
        /// Resolves the type names of an inventory dump in the agent's own assembly only.
        /// </summary>
        private sealed class InventoryDumpBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string a_szAssemblyName, string a_szTypeName)
            {
                // a_szAssemblyName is not consulted; the type name alone is looked up in the
                // assembly that defines this binder. A name that assembly does not define yields
                // null, and the throw below makes Deserialize fail, so LoadInventoryDumpFile
                // returns false.
                Type oType = typeof(InventoryDumpBinder).Assembly.GetType(a_szTypeName);
                if (oType == null)
                {
                    throw new System.Runtime.Serialization.SerializationException(String.Format("The type {0} is not an inventory type", a_szTypeName));
                }
                return oType;
            }
        }

        #endregion Methods
    }
}
