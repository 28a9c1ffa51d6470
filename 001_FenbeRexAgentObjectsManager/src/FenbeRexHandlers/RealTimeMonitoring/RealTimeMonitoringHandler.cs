using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using FenbeRex.AgentObjectsManager.Configuration;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory;
using FenbeRex.BelveRex;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.Helpers;

namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.RealTimeMonitoring
{
    /// <summary>
    /// Signals a monitoring pass on each timer tick. Each pass rescans software and storage,
    /// rescans hardware after a device notification or when a scan is overdue, and sends one
    /// inventory update when any hash changed.
    /// </summary>
    class RealTimeMonitoringHandler:Handler,IDisposable
    {
        // sync object 
        protected object m_pSynchronizationObject;

        // The Default Span time for monitoring 
        protected const int DEFAULT_SPAN_TIME = 30*1000;
        protected const string SPAN_TIME_PROPERTY_KEY = "SpanTime";

        /// <summary>
        /// Set only by a successful Init. It gates InvokeAction and IsInstalled.
        /// </summary>
        protected bool m_bIsInstall;
        // The span time (in milliseconds) for monitoring 
        protected int m_iSpanTime;
        // Is Monitoring ON/OFF 
        protected bool m_bIsMonitoringThreadOnLine;

        // The monitoring thread 
        protected Thread m_oMonitorThread;
        // the monitor schedule timer 
        protected System.Timers.Timer m_oMonitorScheduleTimer;

        // The monitoring thread Event 
        protected AutoResetEvent m_oMonitorThreadEvent;

        protected AutoResetEvent m_StopEvent;
        
        // Device notification form 
        protected DeviceNotificationForm m_pDeviceNotificationForm;
        // Device notification indicator 
        protected bool m_bDeviceNotificationOccurred;
        protected static int MAX_INTERVAL_BETWEEN_DEVICECHANGE_EXAMINATION = 300000; //5*60*1000; // max interval between device change scan even if no notification (in milliseccond)
        /// <summary>
        /// Holds the time of the last hardware scan. MinValue means no hardware scan has run yet.
        /// </summary>
        protected DateTime m_LastDeviceChangeExamination = DateTime.MinValue;       // holds the last time that a device change examination was performed
        /// <summary>
        /// C'tor
        /// </summary>
        public  RealTimeMonitoringHandler()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_bIsInstall = false;
            m_iSpanTime = DEFAULT_SPAN_TIME;
            m_bIsMonitoringThreadOnLine = false;
            // init the thread 
            m_oMonitorThread = new Thread(new ThreadStart(Run));
            // init the thread event 
            m_oMonitorThreadEvent = new AutoResetEvent(false);

            //The thread stop indicator
            m_StopEvent = new AutoResetEvent(false);

            Log4cplus.DEBUG_LogMessage("Leave");

        }
        /// <summary>
        /// Init the enternel Handler 
        /// </summary>
        /// <param name="a_oInternalHandler">enternel Handler </param>
        /// <returns>true on success else false </returns>
        protected bool InitInternalHandler(HandlerConfig a_oInternalHandler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;

            //create new sync. object
            m_pSynchronizationObject = new object();
            foreach (HandlerProperty oProp in a_oInternalHandler.HandlerPropertyList)
            {
                //Get the span time property  from config
                if ((oProp.Name.ToLower() == SPAN_TIME_PROPERTY_KEY.ToLower()))
                {
                    // TryParse sets m_iSpanTime to 0 when it fails, so it is reset to the default
                    // afterwards. A parsed value of zero or less is kept, and it makes InitTimer
                    // fail.
                    if (!int.TryParse(oProp.value, out m_iSpanTime))
                    {
                        Log4cplus.ERROR_LogMessage("Error: The value of performance monitoring span time property invalid set value to default");
                        m_iSpanTime = DEFAULT_SPAN_TIME;
                    }
                    Log4cplus.INFO_LogMessage(String.Format("Info: real time monitoring span time = {0}",m_iSpanTime));
                    // Only the first property that matches the key, compared case-insensitively,
                    // is used.
                    break;
                }
            }

            //Init Device notification 
            if (!InitDeviceNotification())
            {
                Log4cplus.ERROR_LogMessage("Error: Failed to init device notification");
                bRetVal = false;
            }

            //Init Timer
            else if (!InitTimer())
            {
                Log4cplus.ERROR_LogMessage("Error: Failed to init the timer object");
                bRetVal = false;
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal; 
        }
        /// <summary>
        /// Init the device notification
        /// </summary>
        /// <returns>true on success else false</returns>
        protected bool InitDeviceNotification()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            try
            {
                // reset the last device examination (the first examination is done be default)
                m_LastDeviceChangeExamination = DateTime.MinValue;
                // init the indicator
                m_bDeviceNotificationOccurred = false;
                // create the form 
                m_pDeviceNotificationForm = new DeviceNotificationForm();
                // init the form
                bRetVal = m_pDeviceNotificationForm.Init();
                if (!bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to init device notification form"));
                    bRetVal = false;
                }
                else
                {
                    //Register the delegate event 
                    m_pDeviceNotificationForm.OnDeviceNotificationEvent += new DeviceNotificationForm.DeviceNotificationDelegate(DeviceNotificationEvent);
                }

            }
            catch (System.Exception exp)
            {
                // GetLastWin32Error is logged next to the exception message, but it reflects only
                // the last P/Invoke failure on this thread and may not relate to the exception.
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception Occurred, System error {0}, System Description {1}", Marshal.GetLastWin32Error(), exp.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }
        /// <summary>
        /// The device notification event
        /// </summary>
        void DeviceNotificationEvent()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            try
            {
                // The form raises this event from its own thread. The lock orders the write
                // against DoMonitoring, which reads and clears this flag while holding the same
                // lock.
                lock (m_pSynchronizationObject)     // synchronize access to member variable
                {
                    m_bDeviceNotificationOccurred = true;
                }

            }
            catch (System.Exception exp)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error: Exception Occurred, System error {0}, System Description {1}", Marshal.GetLastWin32Error(), exp.Message));
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// This function set the config file to intiated state when  the perfomance monitoring handlers 
        /// </summary>
        /// <param name="pData"></param>
        protected void SetRTConfigFile(object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            Dictionary<string, HandlerConfig> oHandlerConfigDictionary = null;
            HandlerConfig oHcRTMonitoring = null;
            bool bSetConfigFileOn = false;
            //lock the sync object
            lock (m_pSynchronizationObject)
            {
                //Check if update inventory has been requested/or terminated
                if (((Dictionary<string, Dictionary<string, object>>)pData)["comp_update"] != null)
                {
                    // The timer is created stopped and is started only here. No monitoring pass
                    // runs after Start until a configuration request with a non-null "comp_update"
                    // arrives.
                    bSetConfigFileOn = true;
                    //Resume the timer, if it suppose to be on
                    m_oMonitorScheduleTimer.Start();
                    Log4cplus.Persistent_LogMessage(String.Format("Info: RealTimeMonitoring request has been received"));
                }
                else
                {
                    bSetConfigFileOn = false;
                    //Stop the timer
                    m_oMonitorScheduleTimer.Stop();
                    Log4cplus.Persistent_LogMessage(String.Format("Info: RealTimeMonitoring request with no action has been received"));
                }

                //Build Handlers Dictionary
                oHandlerConfigDictionary = BuildHandlersDictionary(oAgentConfig);
                oHcRTMonitoring = ConfigurationHelper.FindHandler("RTMonitoringHandler", oAgentConfig);
                // check that we have found the handler in the config file
                if (oHcRTMonitoring == null)
                {
                    Log4cplus.ERROR_LogMessage("Can not find the  RTMonitoringHandler in config file");
                }
                else if(oHcRTMonitoring.Enable == 0)
                {
                    Log4cplus.ERROR_LogMessage(" RTMonitoringHandler are not enable");
                }
                else
                {
                    foreach (string szHandler in oHandlerConfigDictionary.Keys)
                    {
                        HandlerConfig oHC = oHandlerConfigDictionary[szHandler];
                        // check that we have found the handler in the config file
                        if (oHC == null)
                        {
                            Log4cplus.ERROR_LogMessage(String.Format("Missing Handler in config file: {0}",szHandler));
                        }
                        else 
                        {
                            // Every handler referenced by RTMonitoringHandler is enabled or
                            // disabled to match the request. The Enable flags are what the
                            // Run*Monitoring methods check before scanning.
                            if (!bSetConfigFileOn)
                            {
                                // Set Monitoring handler to initiated state 
                                oHC.Enable = 0;
                            }
                            else
                            {
                                oHC.Enable = 1;
                            }
                        }
                    }
                }
                 // Save the new config file
                 oAgentConfig.FlushConfig();
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// Build Handler Dictonary that contain the sub Hnadlers that will permom on realTime mointring
        /// </summary>
        /// <param name="a_oAgentConfig"> The Agent configuraation object</param>
        /// <returns>Handler dictionary</returns>
        protected Dictionary<string, HandlerConfig> BuildHandlersDictionary(AgentConfig a_oAgentConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Dictionary<string, HandlerConfig> oHandlersConfigDictionary = new Dictionary<string, HandlerConfig>();
            HandlerConfig oHC = null;
            // Read the configuration file and check if there is a record from the handler
            oHC = ConfigurationHelper.FindHandler("RTMonitoringHandler", a_oAgentConfig);
            // check that we have found the handler in the config file
            if (oHC == null)
            {
                Log4cplus.ERROR_LogMessage("Can not find the  Real Time MonitoringHandler in config file");
            }
            else
            {
                // go over all the properties and add the HandlerReference and the config 
                foreach (HandlerProperty hp in oHC.HandlerPropertyList)
                {
                    // Each "HandlerReference" property names a sub-handler. Adding a duplicate
                    // name throws ArgumentException. A name that is not found in the config is
                    // stored with a null value, which the callers log and skip.
                    if (hp.Name.ToLower() == "handlerreference")
                    {
                        // This reassigns oHC, which is the variable the enclosing foreach is
                        // iterating over. The loop keeps using the collection it captured when it
                        // started.
                        oHC = ConfigurationHelper.FindHandler(hp.value, a_oAgentConfig);
                        oHandlersConfigDictionary.Add(hp.value, oHC);
                    }
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return oHandlersConfigDictionary;
        }
        /// <summary>
        /// This fucntion Init the timer object
        /// </summary>
        /// <returns> true on success else failed</returns>
        protected bool InitTimer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            try
            {
                // Schedule Timer 
                m_oMonitorScheduleTimer = new System.Timers.Timer();
                m_oMonitorScheduleTimer.Elapsed += TimeCallBack;
                // set the interval
                m_oMonitorScheduleTimer.Interval = m_iSpanTime;
                // set to regual timer
                m_oMonitorScheduleTimer.AutoReset = true;
            }
            catch (System.Exception oExp)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), oExp.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave"); ;
            return bRetVal;
        }
        /// <summary>
        /// This function perform Main loop for the perfomance monitoring handler 
        /// </summary>
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            WaitHandle[] arrWaitHandler = new WaitHandle[2] { m_oMonitorThreadEvent, m_StopEvent };
            int iEventIx = 0;
            AgentConfig m_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            do
            {
                // Index 0 means a timer tick and index 1 means the stop event. WaitAny returns the
                // lowest signalled index, so a pending tick is handled before a stop that arrives
                // at the same time.
                iEventIx = WaitHandle.WaitAny(arrWaitHandler);

                // The disable flag is checked on every wake-up, so changing it takes effect at the
                // next tick without restarting the thread. While the flag is "Y", ticks are
                // consumed without doing any work.
                if (m_oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent == "Y")
                {
                    Log4cplus.DEBUG_LogMessage("Agent is disable not perform real time monitoring");
                }
                else
                {
                    switch (iEventIx)
                    {
                        case 0:                                                 // Span Time EVENT 
                            Log4cplus.DEBUG_LogMessage("RealTime Monitoring  Start Monitoring");
                            DoMonitoring(m_oAgentConfig);                       // Do the real time monitoring 
                            break;

                        case 1:
                            Log4cplus.DEBUG_LogMessage("RealTime Monitoring  Thread stop");
                            break;
                    }
                }
        }
        while (m_bIsMonitoringThreadOnLine);
        Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// This function called on timer event occurred
        /// </summary>
        /// <param name="source">The source </param>
        /// <param name="e">The Event argument</param>
        protected void TimeCallBack(Object source, ElapsedEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // Timer event occurred, set the event to run the real time monitoring  
            m_oMonitorThreadEvent.Set();
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Perform the actual monitorign 
        /// </summary>
        /// <param name="a_oAgentConfig">The agent config object</param>
        protected void DoMonitoring(AgentConfig a_oAgentConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            Dictionary<string, HandlerConfig> oHandlerConfigDictionary = null;

            AgentHashPersistent oAgentHashPersistantManager = null;
            UnmanagedInventoryUtilityWrapper oUnmanagedInventoryUtilityWrapper = null;
            bool bHasChange = false;
            DateTime dtEvaluation = DateTime.MinValue; // Variable to store select events log from last evaluation
            TimeSpan tsSinceLastEvaluation = TimeSpan.MinValue;    // Variable to store the time delta since last device change examination

            //lock the sync object
            lock (m_pSynchronizationObject)
            {
                //Build Handlers Dictionary
                oHandlerConfigDictionary = BuildHandlersDictionary(a_oAgentConfig);
                oAgentHashPersistantManager = CSingleton<AgentHashPersistent>.CreateInstance();
                oUnmanagedInventoryUtilityWrapper = CSingleton<UnmanagedInventoryUtilityWrapper>.CreateInstance();

                // Check the software handler (if the handler has found and is enable)
                // and check if we have software changes 
                if (RunSoftwareMonitoring(oHandlerConfigDictionary, oAgentHashPersistantManager, oUnmanagedInventoryUtilityWrapper))
                {
                    bHasChange = true;
                    Log4cplus.DEBUG_LogMessage("Software Has Change");
                }

                // Check the storeag handler (if the handler has found and is enable)
                // and check if we have storage changes 
                if (RunStorageMonitoring(oHandlerConfigDictionary, oAgentHashPersistantManager, oUnmanagedInventoryUtilityWrapper))
                {
                    bHasChange = true;
                    Log4cplus.DEBUG_LogMessage("Storage Has Change");
                }

                // check the time from the last device change examination
                if (m_LastDeviceChangeExamination==DateTime.MinValue)
                {
                    // MinValue means no hardware scan has run since InitDeviceNotification, so the
                    // first monitoring pass always includes hardware and establishes the device
                    // hash.
                    m_bDeviceNotificationOccurred = true;
                } else
                {
                    tsSinceLastEvaluation = DateTime.Now - m_LastDeviceChangeExamination;
                    // Hardware is rescanned when a device notification arrived or when more than
                    // MAX_INTERVAL_BETWEEN_DEVICECHANGE_EXAMINATION ms have passed since the last
                    // scan. With 300000 ms, a scan at 10:00:00 and no notification means the next
                    // forced scan happens at the first tick after 10:05:00.
                    if (tsSinceLastEvaluation.TotalMilliseconds>MAX_INTERVAL_BETWEEN_DEVICECHANGE_EXAMINATION)
                    {
                        Log4cplus.INFO_LogMessage(String.Format("Info: The device change scan will performed event no notification occurred, since it pass {0} from last scan",tsSinceLastEvaluation.ToString()));
                        m_bDeviceNotificationOccurred = true;
                    }

                }

                // The flag is read and cleared under the same lock that DeviceNotificationEvent
                // takes to set it. A notification raised during this pass is applied once the lock
                // is released, so it triggers a scan on the next pass.
                if (m_bDeviceNotificationOccurred) 
                {
                    // chekc the hardware handler (if the handler has found and is enable)
                    // and check if we have changed in the harsware and not only in the soft or storage
                    if (RunHardwareMonitoring(oHandlerConfigDictionary, oAgentHashPersistantManager))
                    {
                        bHasChange = true;
                        Log4cplus.DEBUG_LogMessage("Hardware Has Change");
                    }
                    // update the last examination time
                    m_LastDeviceChangeExamination = DateTime.Now;
                    // reset notification
                    m_bDeviceNotificationOccurred = false;
                }
                // The update is sent only when at least one of the three hashes changed. The new
                // hashes are already flushed by this point, so a failed send is not retried until
                // the data changes again.
                if (bHasChange)
                {
                    Log4cplus.INFO_LogMessage("Info: Sending update inventory to server");
                    if (!SendUpdateInventoryBuffer())
                    {
                        Log4cplus.ERROR_LogMessage("Error: Failed to send inventory update");
                    }
                    else
                    {
                        Log4cplus.INFO_LogMessage("Info: Update inventory send successfully");
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// Run the software monitoring handler  
        /// </summary>
        /// <param name="a_oHandlerConfigDictionary">The handler configuration dictionary</param>
        /// <param name="a_oAgentHashPersistantManager">The persistent layer object</param>
        /// <param name="a_oUnmanagedInventoryUtilityWrapper">The unmanaged inventory wrapper object</param>
        /// <returns>true if there a change in software ,else false</returns>
        protected bool RunSoftwareMonitoring(Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary,
            AgentHashPersistent a_oAgentHashPersistantManager,
            UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szNewData = String.Empty;
            string szOldData = String.Empty;
            bool bIssetChangesInSoftware = false;
            HandlerConfig oHandlerConfig = null;
            softwareType oSoftwareInventory = null;
            string szHashString = null;
            SoftwareInventory oSoftwareInventoryCollector = null;
            // Read the configuration file and check if there is a record from the handler
            a_oHandlerConfigDictionary.TryGetValue("SoftwareHandler", out oHandlerConfig);
            // check that we have found the handler in the config file
            if (oHandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Can not find Handler in config file {0}", "SoftwareHandler"));
            }
            else if (oHandlerConfig.Enable == 0)
            {
                Log4cplus.DEBUG_LogMessage(String.Format("Handler is not Enable {0}", "SoftwareHandler"));    
            }
            else
            {
                oSoftwareInventoryCollector = new SoftwareInventory();
                Error oResult = oSoftwareInventoryCollector.InvokeSoftwareInventory(a_oUnmanagedInventoryUtilityWrapper
                    , false
                    , ref oSoftwareInventory);
                if (!oResult.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Failed to invoke software inventory"));
                    bIssetChangesInSoftware = false;
                }
                else
                {
                    ControlCharacterDetectAndFix oControlCharacterDetectAndFix = new ControlCharacterDetectAndFix();
                    // The hash is computed on the data after the fix-up, so a failed fix-up only
                    // produces a warning and the hash is still compared.
                    oResult = oControlCharacterDetectAndFix.ValidateAndFixSoftwareInventoryData(ref oSoftwareInventory, ref oSoftwareInventoryCollector);
                    if (!oResult.Success)
                    {
                        Log4cplus.WARN_LogMessage(String.Format("Failed to validate and fix software inventory data"));
                    }

                    // Create hash string from the software inventory data
                    szHashString = a_oAgentHashPersistantManager.GetHashFromObject(oSoftwareInventory);
                    // An empty hash is treated as an error and leaves the stored hash unchanged,
                    // so that pass reports no change.
                    if (szHashString == String.Empty)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error in Create Hash string for {0}", "SoftwareHandler"));
                    }
               // check the hash and compare to the old hash string
                    else if (szHashString != a_oAgentHashPersistantManager.m_szSoftWareHash)
                    {
                        // if not equal set new current hash
                        a_oAgentHashPersistantManager.m_szSoftWareHash = szHashString;
                        // Save the new hash string
                        a_oAgentHashPersistantManager.FlushHash();
                        bIssetChangesInSoftware = true;
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return bIssetChangesInSoftware;
        }

        /// <summary>
        /// Run the Storage monitoring handler  
        /// </summary>
        /// <param name="a_oHandlerConfigDictionary">The handler configuration dictionary</param>
        /// <param name="a_oAgentHashPersistantManager">The persistent layer object</param>
        /// <param name="a_oUnmanagedInventoryUtilityWrapper">The unmanaged inventory wrapper object</param>
        /// <returns>true if there a change in Storage ,else false</returns>
        protected bool RunStorageMonitoring(Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary,
            AgentHashPersistent a_oAgentHashPersistantManager,
            UnmanagedInventoryUtilityWrapper a_oUnmanagedInventoryUtilityWrapper)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szNewData = String.Empty;
            string szOldData = String.Empty;
            bool bIssetChangesInStorage = false;
            HandlerConfig oHandlerConfig = null;
            List<storageDeviceType> oStorageDeviceTypeList = null;
            string szHashString = null;
            storageDeviceType[] oStorageDeviceType = null;

            StorageInverntory oStorageInverntory = null;

            // Read the configuration file and check if there is a record from the handler
            a_oHandlerConfigDictionary.TryGetValue("StorageHandler", out oHandlerConfig);
            // check that we have found the handler in the config file
            if (oHandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Can not find Handler in config file {0}", "StorageHandler"));
            }
            else if(oHandlerConfig.Enable == 0)
            {
                Log4cplus.DEBUG_LogMessage(String.Format(" Handler is not Enable {0}", "StorageHandler"));  
            }
            else
            {
                oStorageInverntory = new StorageInverntory();
                Error oResult = oStorageInverntory.BuildStorageDeviceInventory(a_oUnmanagedInventoryUtilityWrapper, ref oStorageDeviceType);
                if (!oResult.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to build storage device"));
                    bIssetChangesInStorage = false;
                }
                else
                {
                    ControlCharacterDetectAndFix oControlCharacterDetectAndFix = new ControlCharacterDetectAndFix();
                    oResult = oControlCharacterDetectAndFix.ValidateAndFixStorageInventoryData(ref oStorageDeviceType, ref oStorageInverntory);
                    if (!oResult.Success)
                    {
                        Log4cplus.WARN_LogMessage(String.Format("Warning: Failed to validate and fix storage inventory data"));
                    }

                    // The List constructor throws ArgumentNullException if the build reported
                    // success but left the array null.
                    oStorageDeviceTypeList = new List<storageDeviceType> (oStorageDeviceType);

                    // Create hash string from the storage inventory data
                    szHashString = a_oAgentHashPersistantManager.GetHashFromObject(oStorageDeviceTypeList);
                    if (szHashString == String.Empty)
                    {
                        Log4cplus.ERROR_LogMessage(String.Format("Error in Create Hash string for {0}", "StorageHandler"));
                    }
                        // check the hash and compare to the old hash string
                    else if (szHashString != a_oAgentHashPersistantManager.m_szStorageHash)
                    {
                        // if not equal set new current hash
                        a_oAgentHashPersistantManager.m_szStorageHash = szHashString;
                        // Save the new hash string
                        a_oAgentHashPersistantManager.FlushHash();
                        bIssetChangesInStorage = true;
                    }
                }
               
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bIssetChangesInStorage;
        }
        
        /// <summary>
        /// Run the Hardware monitoring handler  
        /// </summary>
        /// <param name="a_oHandlerConfigDictionary">The handler configuration dictionary</param>
        /// <param name="a_oAgentHashPersistantManager">The persistent layer object</param>
        /// <returns>true if there a change in Hardware ,else false</returns>
        protected bool RunHardwareMonitoring(Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary,
            AgentHashPersistent a_oAgentHashPersistantManager)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string szNewData = String.Empty;
            string szOldData = String.Empty;
            bool bIssetChangesInHarware = false;
            HandlerConfig oHandlerConfig = null;
            List<deviceType> oDeviceTypeList = null;
            deviceType[] oDeviceType = null;
            string szHashString = null;
            DevicesInventory oDevicesInventory = null;
            Error oError = new Error();
            // Read the configuration file and check if there is a record from the handler
            a_oHandlerConfigDictionary.TryGetValue("HardwareHandler", out oHandlerConfig);
            // check that we have found the handler in the config file
            if (oHandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Can not find Handler in config file {0}", "HardwareHandler"));
            }
            else if (oHandlerConfig.Enable == 0)
            {
                Log4cplus.DEBUG_LogMessage(String.Format("Handler is not Enable {0}", "HardwareHandler"));  
            }
            else
            {
                oDevicesInventory = new DevicesInventory();
                // BuildDevicesInventory is called with null in place of the inventory wrapper that
                // the software and storage scans receive.
                Error oResults = oDevicesInventory.BuildDevicesInventory(null,
                    ref  oDeviceType);
                if (!oResults.Success)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error: Failed to build devices information for the monitoring"));
                    bIssetChangesInHarware = false;
                }
                else
                {
                    ControlCharacterDetectAndFix oControlCharacterDetectAndFix = new ControlCharacterDetectAndFix();
                    oResults = oControlCharacterDetectAndFix.ValidateAndFixDevicesInventoryData(ref oDeviceType, ref oDevicesInventory);
                    if (!oResults.Success)
                    {
                        Log4cplus.WARN_LogMessage(String.Format("Warning: Failed to validate and fix devices inventory data"));
                    }

                    // The List constructor throws ArgumentNullException if the build reported
                    // success but left the array null.
                    oDeviceTypeList = new List<deviceType>(oDeviceType);

                    // Create hash string from the devices inventory data
                    szHashString = a_oAgentHashPersistantManager.GetHashFromObject(oDeviceTypeList);
                    // check the hash and compare to the old hash string
                    if (szHashString != a_oAgentHashPersistantManager.m_szDeviceManagerHash)
                    {
                        // if not equal set new current hash
                        a_oAgentHashPersistantManager.m_szDeviceManagerHash = szHashString;
                        // Save the new hash string
                        a_oAgentHashPersistantManager.FlushHash();
                        bIssetChangesInHarware = true;
                    }
                }

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bIssetChangesInHarware;
        }
        /// <summary>
        /// This function send the update inventory file to the Server 
        /// </summary>
        /// <returns></returns>
        protected bool SendUpdateInventoryBuffer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool bRetVal = true;
            try
            {
                object oData = new HandlerPostInformationData
                {
                    ActionDescription = "RTMonitoringHandler",
                    GetServerResp = false,
                    PostFinalizeOperationDelegate = null,
                    LogInUserName = String.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName),
                    ForceSendRequestInDisableAgentState = false
                };
                // update in Notify if we need to send data to server or not
                Notify(eSAHWEventID.SAHW_RT_MONITORING_CHANGED_REQ_INVENTORY, ref oData);
            }

            catch (System.Exception oExp)
            {
                Log4cplus.ERROR_LogMessage(String.Format(@"Exception happend when  try to send status to the Server,System Errorcode {0}, System Description {1}", Marshal.GetLastWin32Error(),oExp.Message));
                bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return bRetVal;
        }


        #region Handler impl
        /// <summary>
        /// This function Init the handler 
        /// </summary>
        /// <returns>The result code</returns>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError retCode = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig oHandlerConfig = null;
            // Init runs only once. After a successful install, any later call returns
            // RetCodeAlreadyExist without re-reading the config.
            if (m_bIsInstall)
            {
                retCode = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
            }
            else
            {
                // Read the configuration file and check if there is a record from the handler
                oHandlerConfig = ConfigurationHelper.FindHandler("RTMonitoringHandler", oAgentConfig);
                // check that we have found the handler in the config file
                if (oHandlerConfig == null)
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Missing Handler from config file :{0}", "RTMonitoringHandler"));
                    retCode = eSAEnumerationsError.SAHW_ERR_MISSING_SETTINGS;
                }
                else if (!(InitInternalHandler(oHandlerConfig)))
                {
                    Log4cplus.ERROR_LogMessage(String.Format("Error in initialization the real time monitoring handler"));
                    retCode = eSAEnumerationsError.SAHW_ERR_INIT_REAL_TIME_MONITORING_HANDLER;
                }
                else
                {
                    // if not installed to the hanlder
                    m_bIsInstall = true;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return retCode;
        }
         /// <summary>
        /// This function should enable or disable the handler
        /// </summary>
        /// <param name="_Enable">true to enable , else false</param>
        /// <param name="ID">Enumeration for additional info</param>
        /// <returns>true on success else false</returns>
        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// This function check if the hanlders is installed or not
        /// </summary>
        /// <returns>RetCodeSAOK if hanlder is install else RetCodeNotInstall</returns>

        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError retCode = eSAEnumerationsError.SAHW_NO_ERR;
            if(!m_bIsInstall)
            {
                retCode = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return retCode;
        }
        /// <summary>
        /// This function Start the monitoring
        /// </summary>
        /// <returns>true on success else false</returns>
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // Get the settings
            AgentConfig oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig oRTHandlerConfig = null;

            // Read the configuration file and check if there is a record from the handler
            oRTHandlerConfig = ConfigurationHelper.FindHandler("RTMonitoringHandler", oAgentConfig);
            if (oRTHandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error can not find Handler in config file {0}", "RTMonitoringHandler"));
                m_bIsMonitoringThreadOnLine = false;

            }
            else if (oRTHandlerConfig.Enable == 0)
            {
                Log4cplus.ERROR_LogMessage(String.Format("Error The Handler in not  enable {0}", "RTMonitoringHandler"));
                m_bIsMonitoringThreadOnLine = false;

            }
            else if (m_bIsMonitoringThreadOnLine)
            {
                Log4cplus.INFO_LogMessage("Info: Real Time Monitoring Thread all ready on line");
            }
            else
            {
                // set the show up indicator
                m_bIsMonitoringThreadOnLine = true;
                // start the device conenection form
                m_pDeviceNotificationForm.Start();
                // start the monitoring thread, on a new thread object after a stop
                if (m_oMonitorThread.ThreadState != ThreadState.Unstarted)
                {
                    m_oMonitorThread = new Thread(new ThreadStart(Run));
                }
                m_oMonitorThread.Start();
                // The timer will be stoped and started according to setting change
                
                Log4cplus.DEBUG_LogMessage("Performance Monitoring Start");
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bIsMonitoringThreadOnLine;
        }
        /// <summary>
        /// This function stop the perfomoance mointoring
        /// </summary>
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            // The flag is cleared before the stop event is set, so the loop exits after it handles
            // that event.
            m_bIsMonitoringThreadOnLine = false;

            // Set the stop event 
            if (m_StopEvent != null)
            {
                m_StopEvent.Set();
            }
            // stop the timer 
            if (m_oMonitorScheduleTimer != null)
            {
                m_oMonitorScheduleTimer.Stop();
                // After Close, a later configuration request that calls Start on this timer would
                // operate on a disposed timer.
                m_oMonitorScheduleTimer.Close();
            }
            // Joining thread the thread 
            if (m_oMonitorThread != null && m_oMonitorThread.IsAlive)
            {
                m_oMonitorThread.Join();
            }
            //Stop the device monitoring connection obeject
            m_pDeviceNotificationForm.Stop();
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        /// <summary>
        /// This function get message invoke by the handler Manger DTA object 
        /// </summary>
        /// <param name="iOpcode">The opcode eSAHWEventID.SAHW_RT_MONITORING_CHANGED_REQ_INVENTORY</param>
        /// <param name="pData">handlers dictionary
        /// key: 'comp_update', value: dictionary of handlers
        /// </param>
        /// <returns>The result code</returns>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
         {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError retCode = eSAEnumerationsError.SAHW_NO_ERR;
            // Configuration requests are rejected until Init has succeeded, because
            // SetRTConfigFile needs the lock object and the timer that Init creates.
            if (!m_bIsInstall)
            {
                //check that the handler has been installed 
                retCode = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(String.Format("Error The handler {0} not install", "RTMonitoringHandler"));
            }
            else if (iOpcode == eSAHWEventID.SAHW_RT_MONITORING_CHANGED_REQ_INVENTORY)
            {
                // set the config file 
                SetRTConfigFile(pData);
             }
                else
            {
                Log4cplus.ERROR_LogMessage(String.Format("Unknown Type of  iOpcode: {0} in  PerformanceMonitoringHandler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                retCode = eSAEnumerationsError.SAHW_ERR_BAD_PARAMS;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return retCode;
         }
        public void Dispose()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
