/*
 * Runs a periodic health check of the local Windows machine and hands the results to the handler
 * framework through Notify. A command passed to InvokeAction rewrites the enable flags and
 * property lists of the referenced sub-handlers in the agent configuration, flushes it, and starts
 * or stops the span timer. Each span tick signals an event that wakes the worker thread started by
 * Start. If the agent is not disabled and a command has been applied, that thread runs
 * DoMonitoring, which collects memory, process, service, disk, script, network and averaged CPU
 * figures into one result schema. A separate CPU timer adds processor samples to a running sum
 * between reports, and one lock object created during Init guards config changes, that sum and
 * each monitoring pass.
 */
using System;
using System.Collections.Generic;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using System.Threading;
using System.Timers;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.AgentObjectsManager.Helpers;
using System.ServiceProcess;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers.FenbeRexInventory;
using System.Diagnostics;
using FenbeRex.SAEmbeddedServicesInstallationUtility;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Net.NetworkInformation;
using System.Management;


namespace FenbeRex.AgentObjectsManager.FenbeRexHandlers.PerformanceMonitoring
{
    /// <summary>
    /// Lifecycle follows the handler base: Init reads configuration and builds the timers, Start
    /// launches the worker thread, InvokeAction applies commands, and Stop ends the thread and the
    /// timers.
    /// </summary>
    public class PerformanceMonitoringHandler : Handler, IDisposable
    {

        #region Private Members

        #region Constants

        /// <summary>
        /// Five minutes in milliseconds (1000 * 60 * 5 = 300000). It is used when the SpanTime
        /// property is missing or is not a number.
        /// </summary>
        protected const int DEFAULT_SPAN_TIME = (1000 * 60 * 5);
        /// <summary>
        /// CPU sampling interval in milliseconds, used when the CPU handler has no usable SpanTime
        /// property.
        /// </summary>
        protected const int DEFAULT_CPU_SPAN_TIME = 1000;
        /// <summary>
        /// Matched case-insensitively against property names, both in the performance monitoring
        /// handler and in the CPU handler.
        /// </summary>
        protected const string SPAN_TIME_PROPERTY_KEY = "SpanTime";
        protected const string WMI_METHOD = "WMIMethod";
        /// <summary>
        /// A services property whose value equals this, in any case, triggers the scan of all
        /// auto-start services that are not running, instead of a check of a single service.
        /// </summary>
        protected const string START_UP_SERVICES = "AutoStart";
        /// <summary>
        /// Property values containing this case-sensitive prefix name one drive, and the character
        /// right after it is the drive letter, e.g. hdUsage_c gives C.
        /// </summary>
        protected const string HD_USAGE = "hdUsage_";
        /// <summary>
        /// Only disks whose type equals this, compared in any case, are used for usage percentages.
        /// </summary>
        protected const string HD_DISK_TYPE = "Fixed";
        /// <summary>
        /// Scripts run from this folder beside the executing assembly, and their result files are
        /// read from it.
        /// </summary>
        protected const string SCRIPT_FOLDER_NAME = "Scripts";
        /// <summary>
        /// A script named check.bat is expected to leave check.dat in the scripts folder.
        /// </summary>
        protected const string SCRIPT_RESULT_FILE_EXTENSION = ".dat";
        protected const string MONITORING_OK_RESPONSE = "No problem";

        #endregion


        #region Variables

        /// <summary>
        /// Shared lock for config changes, the CPU accumulator and monitoring passes. It stays null
        /// until InitInternalHandler creates it.
        /// </summary>
        protected object m_pSynchronizationObject;
        /// <summary>
        /// Time between monitoring passes in milliseconds. It is also the longest time a single
        /// script may run.
        /// </summary>
        protected int m_iSpanTime = DEFAULT_SPAN_TIME;
        /// <summary>
        /// Set once Init completes. While it is false, InvokeAction refuses commands; once it is
        /// true, a second Init returns already-initialized.
        /// </summary>
        protected bool m_bIsInstall;
        /// <summary>
        /// Keeps Run looping. Start sets it after starting the thread, and Stop clears it before
        /// waking the thread.
        /// </summary>
        protected bool m_bIsMonitoringThreadOnLine;
        protected Thread m_oMonitoringThread;
        /// <summary>
        /// Created by InitTimer. Each tick only signals m_oMonitoringWorkEvent, so the monitoring
        /// work itself happens on the worker thread.
        /// </summary>
        protected System.Timers.Timer m_oSpanMonitoringWork;
        /// <summary>
        /// Index 0 of the wait array in Run, while the stop event is index 1; this order decides
        /// which branch a wake-up takes.
        /// </summary>
        protected AutoResetEvent m_oMonitoringWorkEvent;
        protected AutoResetEvent m_oStopMonitoringEvent;
        /// <summary>
        /// Counter for total processor time. It is null when the Processor category is missing or
        /// creation failed, and CPU sampling then falls back to m_oCpuUsage.
        /// </summary>
        protected PerformanceCounter m_oPerformanceCounter;
        /// <summary>
        /// Fires every CPU span and adds one sample to m_fTotalCpuUse. Its interval is set only in
        /// Init.
        /// </summary>
        protected System.Timers.Timer m_oCpuPerformanceTimer;
        /// <summary>
        /// Running sum of CPU percentages since the last report. RunCpuMonitoring divides it by
        /// m_TotalCount and then resets both.
        /// </summary>
        protected float m_fTotalCpuUse;
        /// <summary>
        /// Starts at 1 and grows by one per sample, so after n samples it holds n + 1; the divisor
        /// can never be zero.
        /// </summary>
        protected ulong m_TotalCount = 1;
        /// <summary>
        /// Gates DoMonitoring in Run. It is set after a command is applied, and PostSendCallBack
        /// updates it from the outcome of a send.
        /// </summary>
        protected bool m_bSendMonitoringRequest;
        /// <summary>
        /// CPU handler config found during Init. RunCpuMonitoring reads its Enable flag from here
        /// rather than from the dictionary built for each pass.
        /// </summary>
        protected HandlerConfig m_oCPUMonitoringHandler;
        /// <summary>
        /// Created in Init. It is the CPU sampler used when the performance counter is null, and it
        /// is sampled once when a command enables CPU monitoring.
        /// </summary>
        protected CpuUsage m_oCpuUsage;
        #endregion

        #endregion

        #region public Functions

        /// <summary>
        /// Win32 QueryServiceConfig, called in the usual two steps: first with no buffer to learn
        /// the size needed, then with a buffer of that size.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "QueryServiceConfig", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool QueryServiceConfig(SafeHandle hService, IntPtr intPtrQueryConfig, UInt32 cbBufSize, out UInt32 pcbBytesNeeded);

        #region contractor and finalize




        /// <summary>
        /// Builds the thread and events but starts nothing. The span timer and lock object come
        /// later from Init, and the CPU timer gets its interval only there.
        /// </summary>
        public PerformanceMonitoringHandler()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_bIsInstall = false;
            m_bIsMonitoringThreadOnLine = false;
            // The thread is not started here. Start starts it, and replaces it with a new one if
            // it has already run.
            m_oMonitoringThread = new Thread(new ThreadStart(Run));
            m_oSpanMonitoringWork = null;
            m_oMonitoringWorkEvent = new AutoResetEvent(false);
            m_oStopMonitoringEvent = new AutoResetEvent(false);
            m_oCpuPerformanceTimer = new System.Timers.Timer();
            m_oCpuPerformanceTimer.AutoReset = true;
            m_oCpuPerformanceTimer.Elapsed += new ElapsedEventHandler(CPUPormanceMonitoringTimerCallBack);
            Log4cplus.DEBUG_LogMessage("Leave");
        }



        #endregion

        #region protected Functions

        /// <summary>
        /// Applies a monitoring command. Every referenced sub-handler is first switched off and
        /// then re-enabled only if the command names it, so each command replaces the previous set
        /// of monitors instead of adding to it.
        /// </summary>
        protected void SetPerformanceMonitoringInConfig(Object pData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            AgentConfig l_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            Dictionary<string, HandlerConfig> l_oDictAllRelevantConfigHandlers = null;
            Dictionary<string, Dictionary<string, object>> l_oPerformanceDictionary = null;
            Dictionary<string, object> l_oFreeMemolyDictionary = null;
            Dictionary<string, object> l_oNetworkActivity = null;
            Dictionary<string, object> l_oStarUpService = null;
            Dictionary<string, object> l_oProcessMonitor = null;
            Dictionary<string, object> l_oScripts = null;
            bool l_bIsInputCommand = false;
            string l_szResponse = String.Empty;
            string l_sPerformancereferenceName = string.Empty;
            lock (m_pSynchronizationObject)
            {
                // pData must be this dictionary type, or the cast throws InvalidCastException.
                // Each missing section is replaced by an empty dictionary, so the enable helpers
                // find nothing to enable.
                l_oPerformanceDictionary = (Dictionary<string, Dictionary<string, object>>)pData;
                // The per_ section holds the CPU, memory, memory ratio and disk keys together. Any
                // section present, even an empty one, marks the command as one that starts the
                // span timer.
                if (l_oPerformanceDictionary.ContainsKey("per_"))
                {
                    l_oFreeMemolyDictionary = l_oPerformanceDictionary["per_"];
                    l_bIsInputCommand = true;
                }
                else
                {
                    l_oFreeMemolyDictionary = new Dictionary<string, object>();
                }
                
                if (l_oPerformanceDictionary.ContainsKey("network_activity_"))
                {
                    l_oNetworkActivity = l_oPerformanceDictionary["network_activity_"];
                    l_bIsInputCommand = true;
                }
                else
                {
                    l_oNetworkActivity = new Dictionary<string, object>();
                }
                if (l_oPerformanceDictionary.ContainsKey("ser_"))
                {
                    l_oStarUpService = l_oPerformanceDictionary["ser_"];
                    l_bIsInputCommand = true;
                }
                else
                {
                    l_oStarUpService = new Dictionary<string, object>();
                }
                if (l_oPerformanceDictionary.ContainsKey("pr_"))
                {
                    l_oProcessMonitor = l_oPerformanceDictionary["pr_"];
                    l_bIsInputCommand = true;
                }
                else
                {
                    l_oProcessMonitor = new Dictionary<string, object>();
                }
                // The cust section carries the script entries.
                if (l_oPerformanceDictionary.ContainsKey("cust"))
                {
                    l_oScripts = l_oPerformanceDictionary["cust"];
                    l_bIsInputCommand = true;
                }
                else
                {
                    l_oScripts = new Dictionary<string, object>();
                }
                // Holds the handler configs found in AgentConfig. The changes below are made on
                // these objects before FlushConfig.
                l_oDictAllRelevantConfigHandlers = BuildHandlersDictionary(l_oAgentConfig);
                if (!l_oDictAllRelevantConfigHandlers.ContainsKey(AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER))
                {
                    Log4cplus.ERROR_LogMessage("Can not find the  PerformanceMonitoringHandler in config file");

                }
                HandlerConfig l_oPerformanceMonitoringHandlerConfig = l_oDictAllRelevantConfigHandlers[AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER];

                // The switch uses the Name of the config object, not the dictionary key. Null
                // entries from references that couldn't be resolved are logged and skipped.
                foreach (string handlerName in l_oDictAllRelevantConfigHandlers.Keys)
                {
                    HandlerConfig currentHandlerConfig = l_oDictAllRelevantConfigHandlers[handlerName];
                    if (currentHandlerConfig == null)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: missing handler in config file: {0}", handlerName));
                        continue;
                    }
                    switch (currentHandlerConfig.Name)
                    {
                        // CPU keeps its property list (TurnOffHandler with false), so its SpanTime
                        // survives. Only the timer is switched on or off here, and its interval
                        // stays the one set in Init.
                        case AgentHandlerName.SA_CPU_HANDLER:
                            TurnOffHandler(currentHandlerConfig, false);
                            EnableHardwareMonitoring(currentHandlerConfig, "cpuUsage", l_oFreeMemolyDictionary);
                            if (currentHandlerConfig.Enable == 0)
                            {
                                // Disabling also clears AutoReset, so even a timer that fires once
                                // more will not repeat.
                                m_oCpuPerformanceTimer.Enabled = false;
                                m_oCpuPerformanceTimer.AutoReset = false;
                                m_oCpuPerformanceTimer.Stop();
                                Log4cplus.INFO_LogMessage(string.Format("Info: Performance Monitoring timer has been Stopped"));
                            }
                            else
                            {
                                double l_dCpu = 0;
                                // The sample is taken and discarded before the timer starts. A
                                // failure here is only logged, and the timer is still started.
                                if (!m_oCpuUsage.SampleCpuAPI(ref l_dCpu))
                                {
                                    Log4cplus.ERROR_LogMessage(string.Format("Error: function m_oCpuUsage SampleCpuAPI"));
                                }
                                m_oCpuPerformanceTimer.Enabled = true;
                                m_oCpuPerformanceTimer.AutoReset = true;
                                m_oCpuPerformanceTimer.Start();

                                Log4cplus.INFO_LogMessage(string.Format("Info: Performance Monitoring timer has been started"));
                            }
                            break;
                        case AgentHandlerName.SA_FREE_MEMORY_HANDLER:
                            // Free memory, disks, network, services, processes and scripts lose
                            // their old properties here; only CPU and memory ratio keep theirs.
                            TurnOffHandler(currentHandlerConfig, true);
                            EnableHardwareMonitoring(currentHandlerConfig, "memUsage", l_oFreeMemolyDictionary);
                            break;

                        case AgentHandlerName.SA_MEMORY_RATIO_HANDLER:
                            TurnOffHandler(currentHandlerConfig, false);
                            EnableHardwareMonitoring(currentHandlerConfig, "memRatio", l_oFreeMemolyDictionary);
                            break;

                        // Disk entries are rebuilt from every per_ key that contains hdUsage.
                        case AgentHandlerName.SA_HD_USE_DISK_SPACE_HANDLER:
                            TurnOffHandler(currentHandlerConfig, true);
                            EnableHDUsedMonitoring(currentHandlerConfig, "hdUsage", l_oFreeMemolyDictionary);
                            break;

                        case AgentHandlerName.SA_NETWORK_USAGE_HANDLER:
                            TurnOffHandler(currentHandlerConfig, true);
                            // Network, services, processes and scripts each turn every key of
                            // their own section into a property. The values stored in the sections
                            // are ignored.
                            EnableMonitoringWithPropertys(currentHandlerConfig, "network_activity", l_oNetworkActivity);
                            break;

                        case AgentHandlerName.SA_STARTUP_SERVICES_HANDLER:
                            TurnOffHandler(currentHandlerConfig, true);
                            EnableMonitoringWithPropertys(currentHandlerConfig, "services", l_oStarUpService);
                            break;

                        case AgentHandlerName.SA_PROCESS_MONITOR_HANDLER:
                            TurnOffHandler(currentHandlerConfig, true);
                            EnableMonitoringWithPropertys(currentHandlerConfig, "processes", l_oProcessMonitor);
                            break;

                        case AgentHandlerName.SA_SCRIPTS_HANDLER:
                            TurnOffHandler(currentHandlerConfig, true);
                            // For scripts, the property name is the handler name constant itself.
                            EnableMonitoringWithPropertys(currentHandlerConfig, AgentHandlerName.SA_SCRIPTS_HANDLER, l_oScripts);
                            break;
                        default:
                            break;
                    }
                }

                // The config is saved before the status notification and before the span timer
                // changes.
                l_oAgentConfig.FlushConfig();
                // The framework is notified with SEND_STATUS_REQUEST_MONITORING, and then the gate
                // checked by Run is opened.
                Object l_oResult = (Object)ePeriodicSendStatusNames.SEND_STATUS_REQUEST_MONITORING;
                Notify(eSAHWEventID.SAHW_ENABLE_STATUS_CODE, ref l_oResult);
                m_bSendMonitoringRequest = true;

                // With no section present the span timer stops, so no further passes run even
                // though the gate is open. The worker thread keeps waiting in either case.
                if (l_bIsInputCommand)
                {
                    m_oSpanMonitoringWork.Start();
                    Log4cplus.Persistent_LogMessage(string.Format("Info: PerformanceMonitoring request has been received"));
                }
                else
                {
                    m_oSpanMonitoringWork.Stop();
                    Log4cplus.Persistent_LogMessage(string.Format("Info: PerformanceMonitoring request with no action has been received"));
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Returns the main handler plus every handler named by its handlerreference properties
        /// (matched in any case), keyed by the property value. A reference that can't be resolved
        /// is stored as null, and a value listed twice makes Add throw ArgumentException. When the
        /// main handler is missing, the result is empty.
        /// </summary>
        protected Dictionary<string, HandlerConfig> BuildHandlersDictionary(AgentConfig a_oAgentConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Dictionary<string, HandlerConfig> l_hOutputDictionary = new Dictionary<string, HandlerConfig>();
            HandlerConfig l_oHandlerConfig = null;
            l_oHandlerConfig = ConfigurationHelper.FindHandler(AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER, a_oAgentConfig);

            if (l_oHandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage("Can not find the  PerformanceMonitoringHandler in config file");
                Log4cplus.DEBUG_LogMessage("Leave");
                return l_hOutputDictionary;
            }

            l_hOutputDictionary.Add(AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER, l_oHandlerConfig);

            foreach (HandlerProperty l_oHandlerProperty in l_oHandlerConfig.HandlerPropertyList)
            {
                if (l_oHandlerProperty.Name.ToLower() != "handlerreference")
                {
                    continue;
                }
                l_oHandlerConfig = ConfigurationHelper.FindHandler(l_oHandlerProperty.value, a_oAgentConfig);
                // The key is the property value exactly as written, so lookups by AgentHandlerName
                // constants find it only if the spelling matches.
                l_hOutputDictionary.Add(l_oHandlerProperty.value, l_oHandlerConfig);

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_hOutputDictionary;
        }

        /// <summary>
        /// Creates the shared lock, reads the span time, builds the span timer and tries to create
        /// the performance counter. Only the timer is required for success, and any exception gives
        /// false.
        /// </summary>
        protected bool InitInternalHandler(HandlerConfig a_oInternalHandler)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            try
            {
                m_pSynchronizationObject = new Object();
                foreach (HandlerProperty l_oHandlerProperty in a_oInternalHandler.HandlerPropertyList)
                {
                    // Only the first SpanTime property counts. TryParse writes 0 on failure, so
                    // the default is put back: "abc" gives 300000, and "60000" gives one minute.
                    if (l_oHandlerProperty.Name.ToLower() == SPAN_TIME_PROPERTY_KEY.ToLower())
                    {
                        if (!int.TryParse(l_oHandlerProperty.value, out m_iSpanTime))
                        {
                            Log4cplus.ERROR_LogMessage("Error: The value of performance monitoring span time property invalid set value to default");
                            m_iSpanTime = DEFAULT_SPAN_TIME;
                        }
                        Log4cplus.INFO_LogMessage(string.Format("Info: Performance monitoring span time = {0}", m_iSpanTime));
                        break;
                    }
                }

                // InitTimer uses m_iSpanTime, so the span must be parsed first. A value of 0 or
                // below makes the Interval setter throw, and InitTimer then reports failure.
                if (!InitTimer())
                {
                    Log4cplus.ERROR_LogMessage("Error: failed to init the timer object");
                    l_bRetVal = false;
                }
                else
                {
                    // A missing counter is not an error, because CPU samples then come from
                    // m_oCpuUsage or WMI.
                    l_bRetVal = InitPerformanceCounter();
                    if (!l_bRetVal)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to Init Performance Counter , Using WMI as alternative for get CPU use"));
                        l_bRetVal = true;
                    }
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System Error code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Creates the counter only if the Processor category exists. Otherwise it leaves the
        /// counter null and returns false, and in both failure paths the goto skips the creation
        /// step.
        /// </summary>
        protected bool InitPerformanceCounter()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            try
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: Start To init performance counter object"));

                try
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: Look if  The performance counter \"Processor\" found in the System"));
                    l_bRetVal = PerformanceCounterCategory.Exists("Processor");
                    if (!l_bRetVal)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: The performance counter \"Processor\" not found in the System"));
                        l_bRetVal = false;
                        m_oPerformanceCounter = null;
                        goto CLEAN_UP;
                    }
                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, The performance counter \"Processor\" not found in the System ,System Error code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                    l_bRetVal = false;
                    goto CLEAN_UP;
                }

                Log4cplus.INFO_LogMessage(string.Format("Info: The performance counter \"Processor\" found in the System"));
                // The _Total instance covers all processors together, giving one percentage for
                // the machine.
                m_oPerformanceCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                Log4cplus.INFO_LogMessage(string.Format("Info: Performance counter initialized successfully"));
            
CLEAN_UP:
                ;

            }
            catch (Exception ex_1)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System Error code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex_1.Message));
                l_bRetVal = false;
                m_oPerformanceCounter = null;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Creates the span timer with the current m_iSpanTime and auto-repeat, but doesn't start
        /// it. SetPerformanceMonitoringInConfig starts or stops it.
        /// </summary>
        protected bool InitTimer()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            try
            {
                m_oSpanMonitoringWork = new System.Timers.Timer();
                m_oSpanMonitoringWork.Elapsed += new ElapsedEventHandler(this.TimeCallBack);
                m_oSpanMonitoringWork.Interval = m_iSpanTime;
                m_oSpanMonitoringWork.AutoReset = true;

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Sets Enable to 0 and, when asked, clears the property list in place. It always returns
        /// true, and callers re-enable the handler afterwards.
        /// </summary>
        protected bool TurnOffHandler(HandlerConfig a_HandlerConfig, Boolean a_bCleanPropertys)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            Boolean l_bRetVal = true;
            a_HandlerConfig.Enable = 0;
            if (a_bCleanPropertys)
            {
                if (a_HandlerConfig.HandlerPropertyList != null)
                {
                    a_HandlerConfig.HandlerPropertyList.Clear();
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Enables the handler when the command dictionary contains the exact key; the value is
        /// ignored. It never sets Enable to 0 itself, so it relies on the TurnOffHandler call
        /// before it, and it returns false only for a null config.
        /// </summary>
        protected bool EnableHardwareMonitoring(HandlerConfig a_HandlerConfig, String a_PerformanceCommandName, Dictionary<string, object> a_InputArgs)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            bool l_bIsToEnable = false;
            if (a_HandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: handler {0} not found in config file", a_PerformanceCommandName));
                l_bRetVal = false;
            }
            else
            {
                if (a_InputArgs.ContainsKey(a_PerformanceCommandName))
                {
                    l_bIsToEnable = true;
                }

                if (!l_bIsToEnable)
                {
                    // The format argument is the config object itself, so the log shows its
                    // ToString text.
                    Log4cplus.INFO_LogMessage(string.Format("Info: No need to enable handler {0}", a_HandlerConfig));
                }
                else
                {
                    a_HandlerConfig.Enable = 1;
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Clears the properties, then adds one property named a_PerformanceCommandName for each
        /// key containing it (case-sensitive). Keys cpuUsage, hdUsage_C and hdUsage_D give two
        /// properties, hdUsage = hdUsage_C and hdUsage = hdUsage_D. A plain hdUsage key gives a
        /// property that RunHDUsageMonitor treats as a request for the fullest disk.
        /// </summary>
        protected bool EnableHDUsedMonitoring(HandlerConfig a_HandlerConfig, String a_PerformanceCommandName, Dictionary<string, object> a_InputArgs)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            List<string> l_hdUsageList = null;
            bool l_bIsToEnable = false;

            if (a_HandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Handler {0} not Found in config file", a_PerformanceCommandName));
                l_bRetVal = false;

            }
            else
            {
                if (a_HandlerConfig.HandlerPropertyList != null)
                {
                    // The list is cleared before knowing whether anything is enabled, so a command
                    // without disk keys leaves the handler with no properties.
                    a_HandlerConfig.HandlerPropertyList.Clear();
                }
                l_hdUsageList = new List<string>();
                foreach (string variableName in a_InputArgs.Keys)
                {
                    if (variableName.IndexOf(a_PerformanceCommandName) != -1)
                    {
                        l_hdUsageList.Add(variableName);
                    }

                }

                if (l_hdUsageList.Count > 0)
                {
                    l_bIsToEnable = true;
                }

                if (!l_bIsToEnable)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: No need to enable handler {0}", a_HandlerConfig));
                }
                else
                {
                    a_HandlerConfig.Enable = 1;
                    if (a_HandlerConfig.HandlerPropertyList == null)
                    {
                        a_HandlerConfig.HandlerPropertyList = new List<HandlerProperty>();
                    }
                    foreach (string l_szCurrPropertyValue in l_hdUsageList)
                    {
                        HandlerProperty l_oNewHandlerProperty = new HandlerProperty();
                        l_oNewHandlerProperty.Name = a_PerformanceCommandName;
                        l_oNewHandlerProperty.value = l_szCurrPropertyValue;

                        a_HandlerConfig.HandlerPropertyList.Add(l_oNewHandlerProperty);
                    }
                }
            }

            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Replaces the property list with one property per key, each named a_szPropertyName. An
        /// empty dictionary leaves Enable at the 0 that TurnOffHandler set.
        /// </summary>
        protected bool EnableMonitoringWithPropertys(HandlerConfig a_HandlerConfig, String a_szPropertyName, Dictionary<string, object> a_InputArgs)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            if (a_HandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: handler {0}  not found in config file", a_szPropertyName));
                l_bRetVal = false;
            }
            else
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: Enable performance monitoring handler: {0}, Input Dictionary Size: {1}", a_HandlerConfig.Name, a_InputArgs.Count));
                if (a_HandlerConfig.HandlerPropertyList != null)
                {
                    a_HandlerConfig.HandlerPropertyList.Clear();
                }

                if (a_InputArgs.Count == 0)
                {
                    Log4cplus.INFO_LogMessage(string.Format("Info: no need to enable handler {0}", a_HandlerConfig.Name));
                }
                else
                {
                    a_HandlerConfig.Enable = 1;

                    if (a_HandlerConfig.HandlerPropertyList == null)
                    {
                        a_HandlerConfig.HandlerPropertyList = new List<HandlerProperty>();
                    }

                    // Dictionary key order decides property order, which later sets the order in
                    // which results are added.
                    foreach (string l_szCurrPropertyValue in a_InputArgs.Keys)
                    {
                        HandlerProperty l_oNewHandlerProperty = new HandlerProperty();
                        l_oNewHandlerProperty.Name = a_szPropertyName;
                        l_oNewHandlerProperty.value = l_szCurrPropertyValue;

                        a_HandlerConfig.HandlerPropertyList.Add(l_oNewHandlerProperty);
                        Log4cplus.INFO_LogMessage(string.Format("Info: Add new handler property: Name {0} , value {1}", l_oNewHandlerProperty.Name, l_oNewHandlerProperty.value));
                    }

                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Records whether a monitoring request was sent: a failure closes the gate Run checks, and
        /// a success reopens it. The return value is the same outcome.
        /// </summary>
        protected bool PostSendCallBack(object a_obj, bool a_bWasPostSuccess)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            try
            {
                if (!a_bWasPostSuccess)
                {
                    Log4cplus.ERROR_LogMessage("Error: unable to send monitoring request");
                    m_bSendMonitoringRequest = false;
                    l_bRetVal = false;
                    goto CLEAN_UP;
                }
                else
                {
                    Log4cplus.INFO_LogMessage("Info: The monitoring request send successfully");
                    m_bSendMonitoringRequest = true;
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_bRetVal = false;
            }
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Worker loop. Every branch ends with continue, which in a do-while jumps to the
        /// condition, so the loop ends only when a wake-up finds m_bIsMonitoringThreadOnLine false.
        /// While the agent is disabled (DisableAgent "Y") nothing runs, but a stop still ends the
        /// loop through that condition.
        /// </summary>
        protected void Run()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            WaitHandle[] waitHandles = { m_oMonitoringWorkEvent, m_oStopMonitoringEvent };
            int l_eventInt = 0;
            AgentConfig l_oAgentConfig = null;

            l_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            do
            {
                // WaitAny returns the lowest index when both events are set, so a pending work
                // signal is served before a stop. The thread still exits after that pass, because
                // Stop has already cleared the flag.
                l_eventInt = WaitHandle.WaitAny(waitHandles);
                if (l_oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent == "Y")
                {
                    Log4cplus.DEBUG_LogMessage("Agent is Disable not perform monitoring");
                    continue;
                }
                else if (l_eventInt == 0)
                {
                    Log4cplus.DEBUG_LogMessage("Start perform Monitoring");
                    // Until a command has been applied, span ticks are ignored.
                    if (m_bSendMonitoringRequest)
                    {
                        DoMonitoring(l_oAgentConfig);
                    }
                    continue;
                }
                else if (l_eventInt == 1)
                {
                    Log4cplus.DEBUG_LogMessage("Monitoring Thead get Stop event");
                    continue;
                }
            } while (m_bIsMonitoringThreadOnLine);
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Runs on a timer thread and only signals the worker, so passes never overlap. Ticks that
        /// arrive during a pass collapse into one pending signal of the AutoResetEvent.
        /// </summary>
        protected void TimeCallBack(Object source, ElapsedEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            m_oMonitoringWorkEvent.Set();
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Adds one CPU sample in percent to the running sum under the shared lock. The counter is
        /// used when present, otherwise m_oCpuUsage, and WMI only when that sampler fails. The
        /// count grows even when every source failed, which pulls the average down.
        /// </summary>
        protected void CPUPormanceMonitoringTimerCallBack(Object sender, ElapsedEventArgs e)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            AgentConfig l_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            bool l_bRetVal = true;
            double l_CpuValue = 0;

            string AgentPropertiesPath = string.Empty;
            string AgentInstallationFolder = string.Empty;

            lock (m_pSynchronizationObject)
            {
                if (m_oPerformanceCounter != null)
                {
                    // For this rate counter, NextValue measures the load since its previous call;
                    // Init makes the first call.
                    m_fTotalCpuUse += m_oPerformanceCounter.NextValue();
                }
                else
                {
                    l_bRetVal = m_oCpuUsage.SampleCpuAPI(ref l_CpuValue);
                    if (!l_bRetVal)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in sampling Cpu"));
                    }
                    else
                    {
                        m_fTotalCpuUse += (float)l_CpuValue;
                    }
                }


                if (!l_bRetVal)
                {
                    try
                    {
                        // The WMI path adds LoadPercentage for every processor object, so two
                        // processor entries at 30 and 50 add 80 as one sample.
                        ManagementObjectSearcher mngmntObj = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");
                        foreach (ManagementObject managementObject in mngmntObj.Get())
                        {
                            m_fTotalCpuUse += Convert.ToSingle(managementObject["LoadPercentage"]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                    }

                }
                m_TotalCount++;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// One pass under the shared lock, so CPU sampling and command handling wait meanwhile.
        /// Each Run* method reads its handler from a freshly built dictionary and adds to a new
        /// schema. The schema reaches Notify only when its IsDataAvailable flag is set.
        /// </summary>
        protected void DoMonitoring(AgentConfig a_oAgentConfig)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            PrefomanceMonitoringResultSchema l_oPrefomanceMonitoringResultSchema = null;
            Dictionary<string, HandlerConfig> l_oDictAllRelevantConfigHandlers = null;
            lock (m_pSynchronizationObject)
            {

                l_oDictAllRelevantConfigHandlers = BuildHandlersDictionary(a_oAgentConfig);
                l_oPrefomanceMonitoringResultSchema = new PrefomanceMonitoringResultSchema();

                RunFreeMemoryMonitoring(l_oPrefomanceMonitoringResultSchema, l_oDictAllRelevantConfigHandlers);
                RunMemoryRatioMonitoring(l_oPrefomanceMonitoringResultSchema, l_oDictAllRelevantConfigHandlers);
                RunProcessMonitor(l_oPrefomanceMonitoringResultSchema, l_oDictAllRelevantConfigHandlers);
                RunServicesMonitor(l_oPrefomanceMonitoringResultSchema, l_oDictAllRelevantConfigHandlers);
                RunHDUsageMonitor(l_oPrefomanceMonitoringResultSchema, l_oDictAllRelevantConfigHandlers);
                RunScriptsMonitor(l_oPrefomanceMonitoringResultSchema, l_oDictAllRelevantConfigHandlers);
                RunNetWorkUsageMonitor(l_oPrefomanceMonitoringResultSchema, l_oDictAllRelevantConfigHandlers);
                // CPU runs last and resets the accumulator, so each report covers the samples
                // taken since the previous report.
                RunCpuMonitoring(l_oPrefomanceMonitoringResultSchema, l_oDictAllRelevantConfigHandlers);
                if (l_oPrefomanceMonitoringResultSchema.IsDataAvailable)
                {
                    Object l_oResult = (Object)l_oPrefomanceMonitoringResultSchema;
                    this.Notify(eSAHWEventID.SAHW_MONITORING_PERFORMANCE, ref l_oResult);
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");

        }

        /// <summary>
        /// Computes the average as sum divided by count, then resets the sum to 0 and the count to
        /// 1. For example, samples 20, 40 and 60 since the last report leave a sum of 120 and a
        /// count of 4, giving 30.
        /// </summary>
        protected void RunCpuMonitoring(PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema, Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            float l_fCpuAvgUsage = 0;
            if (m_oCPUMonitoringHandler == null)
            {
                Log4cplus.DEBUG_LogMessage("CPU Monitoring not Found in Config File");
            }
            else if (m_oCPUMonitoringHandler.Enable == 0)
            {
                Log4cplus.DEBUG_LogMessage("CPU Monitoring not Enable");
            }
            else
            {
                try
                {
                    l_fCpuAvgUsage = m_fTotalCpuUse / m_TotalCount;
                    a_oPrefomanceMonitoringResultSchema.CpuUse = l_fCpuAvgUsage;
                    m_fTotalCpuUse = 0;
                    m_TotalCount = 1;
                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                    a_oPrefomanceMonitoringResultSchema.CpuUse = 0;
                }
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Stores the percentage of physical memory in use into FreeMemory. With 8000 total and
        /// 2000 free, 6000 is in use and the value is 100 * 6000 / 8000 = 75. A missing handler
        /// returns false, and a disabled one returns true with nothing stored.
        /// </summary>
        protected bool RunFreeMemoryMonitoring(PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema, Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;

            memoryType l_oMemInventory = null;

            try
            {
                if (!a_oHandlerConfigDictionary.ContainsKey(AgentHandlerName.SA_FREE_MEMORY_HANDLER))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Can not find handler in config file {0}", AgentHandlerName.SA_FREE_MEMORY_HANDLER));
                    l_bRetVal = false;
                }
                else if (a_oHandlerConfigDictionary[AgentHandlerName.SA_FREE_MEMORY_HANDLER].Enable == 0)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: free memory monitoring not enable"));
                }
                else
                {
                    MemoryInventory l_oMemoryInventory = new MemoryInventory();
                    if (!l_oMemoryInventory.BuildMemoryInventory(ref l_oMemInventory).Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Failed to build memory inventory"));
                        l_bRetVal = false;
                    }
                    else
                    {
                        long l_lMemInUse = l_oMemInventory.memoryPhysicalTotal - l_oMemInventory.memoryPhysicalFree;
                        // 100f makes the division use float, so a result such as 37.5 keeps its
                        // fraction.
                        float l_fFreeMem = ((100f * l_lMemInUse) / l_oMemInventory.memoryPhysicalTotal);
                        a_oPrefomanceMonitoringResultSchema.FreeMemory = l_fFreeMem;
                    }
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred System error  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_bRetVal = false;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Ratio = (physical in use − virtual in use) / physical total × 100, truncated to int.
        /// With physical 8000 total and 2000 free, and virtual 10000 total and 7000 free, this
        /// gives (6000 − 3000) / 8000 × 100 = 37.5, stored as 37. It is negative when virtual use
        /// exceeds physical use. A missing handler is only logged and still returns true.
        /// </summary>
        protected bool RunMemoryRatioMonitoring(PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema, Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            double l_dRatioVal = 0;
            memoryType l_oMemInventory = null;
            try
            {
                Error l_oError = new Error();
                if (!a_oHandlerConfigDictionary.ContainsKey(AgentHandlerName.SA_MEMORY_RATIO_HANDLER))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Can not find handler in config file {0}", AgentHandlerName.SA_MEMORY_RATIO_HANDLER));
                }
                else if (a_oHandlerConfigDictionary[AgentHandlerName.SA_MEMORY_RATIO_HANDLER].Enable == 0)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Memory ratio monitoring not enable"));
                }
                else
                {
                    
                    MemoryInventory l_oMemoryInventory = new MemoryInventory();
                    if (!l_oMemoryInventory.BuildMemoryInventory(ref l_oMemInventory).Success)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to build memory inventory"));
                        l_bRetVal = false;
                    }
                    else
                    {
                        double l_physicalMemoryInUse = l_oMemInventory.memoryPhysicalTotal - l_oMemInventory.memoryPhysicalFree;
                        double l_virtualMemoryINUse = l_oMemInventory.memoryVirtualTotal - l_oMemInventory.memoryVirtualFree;
                        l_dRatioVal = ((double)(l_physicalMemoryInUse - l_virtualMemoryINUse) / (double)l_oMemInventory.memoryPhysicalTotal) * 100;
                        a_oPrefomanceMonitoringResultSchema.MemoryRatio = (int)l_dRatioVal;
                    }
                }
            }
               
            catch (Exception ex)
            {

                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred System error  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_bRetVal = false;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Reports each configured process as "1" when running and "0" when not, matching names
        /// case-insensitively and keeping the configured spelling in the report. It returns false
        /// when the handler is missing or the process list can't be built.
        /// </summary>
        protected bool RunProcessMonitor(PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema, Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            string l_szCurrentValue = string.Empty;
            string l_szCurrentValueUpper = string.Empty;
            HandlerConfig l_oProcessMonitorHandler = null;
            Dictionary<string, string> l_hProcessDictionary = null;
            string[] l_CurrentProcesses = null;
            ProccessesInventory l_oProcessesInventory = null;

            try
            {
                Error l_oError = new Error();
                l_bRetVal = a_oHandlerConfigDictionary.ContainsKey(AgentHandlerName.SA_PROCESS_MONITOR_HANDLER);
                if (!l_bRetVal)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Can not find Handler in config file {0}", AgentHandlerName.SA_PROCESS_MONITOR_HANDLER));
                    l_bRetVal = false;
                    goto CLEAN_UP;
                }
                l_oProcessMonitorHandler = a_oHandlerConfigDictionary[AgentHandlerName.SA_PROCESS_MONITOR_HANDLER];
                if (l_oProcessMonitorHandler.Enable == 0)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Process monitor not enable"));
                    l_bRetVal = true;
                    goto CLEAN_UP;
                }
               
                l_hProcessDictionary = new Dictionary<string, string>();
                l_oProcessesInventory = new ProccessesInventory();
                if (!l_oProcessesInventory.BuildProcessesInventory(ref l_CurrentProcesses).Success)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to build processes inventory"));
                    l_bRetVal = false;
                    goto CLEAN_UP;
                }

                ControlCharacterDetectAndFix l_controlCharacterDetectAndFix = new ControlCharacterDetectAndFix();
                // The inventory may be corrected in place. A failed check only warns, and the list
                // is still used.
                if (!l_controlCharacterDetectAndFix.ValidateAndFixProcessesInventoryData(ref l_CurrentProcesses, ref l_oProcessesInventory).Success)
                {
                    Log4cplus.WARN_LogMessage(string.Format("Warning: Failed to validate and fix devices inventory data"));
                    l_bRetVal = true;
                }

                // Keys are lower-case names. Repeated names, such as several instances of one
                // program, collapse into one entry.
                foreach (string currentValue in l_CurrentProcesses)
                {
                    if (!l_hProcessDictionary.ContainsKey(currentValue.ToLower()))
                    {
                        l_hProcessDictionary.Add(currentValue.ToLower(), currentValue);
                    }
                }
                foreach (HandlerProperty l_oHandlerPro in l_oProcessMonitorHandler.HandlerPropertyList)
                {
                    if (l_hProcessDictionary.ContainsKey(l_oHandlerPro.value.ToLower()))
                    {
                        a_oPrefomanceMonitoringResultSchema.AddProcessMonitor(l_oHandlerPro.value, "1");
                    }
                    else
                    {
                        a_oPrefomanceMonitoringResultSchema.AddProcessMonitor(l_oHandlerPro.value, "0");
                    }
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred  System error  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_bRetVal = false;
            }
            
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Reports each configured service as "1" only when its status is Running; a service not
        /// found counts as stopped. The AutoStart value runs the start-up scan instead and adds no
        /// entry of its own.
        /// </summary>
        protected void RunServicesMonitor(PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema, Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            HandlerConfig l_oServicesMonitorHandler = null;
            if (!a_oHandlerConfigDictionary.ContainsKey(AgentHandlerName.SA_STARTUP_SERVICES_HANDLER))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error :Can not find Handler in config file {0}", AgentHandlerName.SA_STARTUP_SERVICES_HANDLER));
                goto CLEAN_UP;
            }
            l_oServicesMonitorHandler = a_oHandlerConfigDictionary[AgentHandlerName.SA_STARTUP_SERVICES_HANDLER];
            if (l_oServicesMonitorHandler.Enable == 0)
            {
                Log4cplus.DEBUG_LogMessage("Services Monitor not Enable");
                goto CLEAN_UP;
            }
            ServiceController[] l_oAllServices = null;
            try
            {
                l_oAllServices = ServiceController.GetServices();
            }
            catch (Exception ex)
            {
                // Without the service list every requested service is reported as not running.
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred System error  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_oAllServices = new ServiceController[0];
            }
            foreach (HandlerProperty l_oHandlerProperty in l_oServicesMonitorHandler.HandlerPropertyList)
            {
                if (l_oHandlerProperty.value.ToLower() == START_UP_SERVICES.ToLower())
                {
                    RunStartUpServicesMonitor(l_oAllServices, a_oPrefomanceMonitoringResultSchema);
                    continue;
                }

                if (GetServicesControlStatus(l_oHandlerProperty.value, l_oAllServices) == ServiceControllerStatus.Running)
                {
                    a_oPrefomanceMonitoringResultSchema.AddReportedServices(l_oHandlerProperty.value, "1");
                }
                else
                {
                    a_oPrefomanceMonitoringResultSchema.AddReportedServices(l_oHandlerProperty.value, "0");
                }
            }
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Reads the disk inventory once. Each property is answered either with the highest usage
        /// among all fixed disks or with the usage of one drive letter. A failed or empty inventory
        /// returns false with nothing reported, while a missing or disabled handler returns true.
        /// </summary>
        protected bool RunHDUsageMonitor(PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema, Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            bool l_bRetVal = true;
            string l_szDiskName = string.Empty;
            string l_szCurrentValue = string.Empty;
            string l_szCurrentValueUpper = string.Empty;
            HandlerConfig l_oHdMonitorHandler = null;
            UnmanagedInventoryUtilityWrapper l_oUnmanagedInventoryUtilityWrapper = null;
            diskDriveType[] l_oAllDiskDriveTypes = null;
            DiskInventory l_oDiskInventory = null;
            try
            {
                Error l_oError = new Error();
                if (!a_oHandlerConfigDictionary.ContainsKey(AgentHandlerName.SA_HD_USE_DISK_SPACE_HANDLER))
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Can not find handler in config file {0}", AgentHandlerName.SA_HD_USE_DISK_SPACE_HANDLER));
                    goto CLEAN_UP;
                }
                l_oHdMonitorHandler = a_oHandlerConfigDictionary[AgentHandlerName.SA_HD_USE_DISK_SPACE_HANDLER];
                if (l_oHdMonitorHandler.Enable == 0)
                {
                    Log4cplus.WARN_LogMessage(string.Format("HD Usage Monitor not Enable"));
                    goto CLEAN_UP;
                }

                l_oUnmanagedInventoryUtilityWrapper = CSingleton<UnmanagedInventoryUtilityWrapper>.CreateInstance();
                l_oDiskInventory = new DiskInventory();
                if (!l_oDiskInventory.GetDiskInventory(l_oUnmanagedInventoryUtilityWrapper, ref l_oAllDiskDriveTypes).Success || l_oAllDiskDriveTypes == null || l_oAllDiskDriveTypes.Length == 0)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Failed to get disk inventory"));
                    l_bRetVal = false;
                }
                else
                {
                    ControlCharacterDetectAndFix l_controlCharacterDetectAndFix = new ControlCharacterDetectAndFix();
                    if (!l_controlCharacterDetectAndFix.ValidateAndFixDiskInventoryData(ref l_oAllDiskDriveTypes, ref l_oDiskInventory).Success)
                    {
                        Log4cplus.WARN_LogMessage(string.Format("Failed to validate and fix disk inventory data"));
                        l_bRetVal = true;
                    }
                    foreach (HandlerProperty l_oHandlerProperty in l_oHdMonitorHandler.HandlerPropertyList)
                    {
                        // IndexOf is case-sensitive here: hdUsage_c matches the per-drive branch,
                        // but HDUSAGE_C falls through to the fullest-disk branch.
                        if (l_oHandlerProperty.value.IndexOf(HD_USAGE) == -1)
                        {
                            Log4cplus.DEBUG_LogMessage(string.Format("Find The Disk with the biggest usage percent"));
                            GetWorstDiskUsagePercent(l_oAllDiskDriveTypes, l_oHandlerProperty, a_oPrefomanceMonitoringResultSchema);
                        }
                        else
                        {
                            // The letter is the upper-cased character at position HD_USAGE.Length,
                            // which is right after the prefix when the value starts with it, so
                            // hdUsage_d gives D. A value ending at the prefix throws
                            // IndexOutOfRangeException, which the catch logs, and the remaining
                            // properties are skipped.
                            Char l_Char = l_oHandlerProperty.value.ToUpper()[HD_USAGE.Length];
                            Log4cplus.INFO_LogMessage(string.Format("Find The Disk usage percent of {0}", l_Char));
                            GetDiskUsagePercent(l_oAllDiskDriveTypes, l_Char, l_oHandlerProperty, a_oPrefomanceMonitoringResultSchema);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred System error  {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_bRetVal = false;
            }
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_bRetVal;
        }

        /// <summary>
        /// Runs each configured script one after another in property order, while the caller holds
        /// the lock.
        /// </summary>
        protected void RunScriptsMonitor(PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema, Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            HandlerConfig l_oScriptHandler = null;
            if (!a_oHandlerConfigDictionary.ContainsKey(AgentHandlerName.SA_SCRIPTS_HANDLER))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Can not find handler in config file {0}", AgentHandlerName.SA_SCRIPTS_HANDLER));
                goto CLEAN_UP;
            }
            l_oScriptHandler = a_oHandlerConfigDictionary[AgentHandlerName.SA_SCRIPTS_HANDLER];
            if (l_oScriptHandler.Enable == 0)
            {
                Log4cplus.DEBUG_LogMessage("Scripts Monitor not Enable");
                goto CLEAN_UP;
            }
            foreach (HandlerProperty l_oHandlerProperty in l_oScriptHandler.HandlerPropertyList)
            {
                RunScript(l_oHandlerProperty.value, a_oPrefomanceMonitoringResultSchema);
            }
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Adds cumulative IPv4 byte counters for each configured adapter, in property order.
        /// </summary>
        protected void RunNetWorkUsageMonitor(PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema, Dictionary<string, HandlerConfig> a_oHandlerConfigDictionary)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            HandlerConfig l_oCurrentHandler = null;
            if (!a_oHandlerConfigDictionary.ContainsKey(AgentHandlerName.SA_NETWORK_USAGE_HANDLER))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Can not find handler in config file {0}", AgentHandlerName.SA_NETWORK_USAGE_HANDLER));
                goto CLEAN_UP;
            }
            l_oCurrentHandler = a_oHandlerConfigDictionary[AgentHandlerName.SA_NETWORK_USAGE_HANDLER];
            if (l_oCurrentHandler.Enable == 0)
            {
                Log4cplus.DEBUG_LogMessage("NetWork Usage Monitor not Enable");
                goto CLEAN_UP;
            }
            foreach (HandlerProperty l_oHandlerProperty in l_oCurrentHandler.HandlerPropertyList)
            {
                GetNetWorkUsage(l_oHandlerProperty, a_oPrefomanceMonitoringResultSchema);
            }
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Runs one script from the Scripts folder and stores the contents of its .dat result file
        /// under the full property value. The value is split on "-sys-", and the last part,
        /// trimmed, is the script's path relative to that folder: "Disk check-sys-check.bat" runs
        /// Scripts\check.bat and reads Scripts\check.dat. Any failure is logged and adds nothing.
        /// </summary>
        protected void RunScript(String a_ScriptName, PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            string l_ScriptPath = null;
            string l_ResultesFilePath = null;
            string l_ScriptResult = null;
            string l_ResultesFileName = null;
            Process l_oProcess = null;
            string l_szCurrentDirectory = null;
            string[] splitSeparator = new string[] { "-sys-" };
            string[] l_szPropertyValue = null;

            l_szPropertyValue = a_ScriptName.Split(splitSeparator, StringSplitOptions.None);
            if (l_szPropertyValue == null || l_szPropertyValue.Length == 0)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Script input command not in the right format: {0}", a_ScriptName));
                goto CLEAN_UP;
            }

            l_szCurrentDirectory = l_szPropertyValue[l_szPropertyValue.Length - 1].Trim();
            string l_szScriptsFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SCRIPT_FOLDER_NAME);
            l_ScriptPath = Path.Combine(l_szScriptsFolder, l_szCurrentDirectory);
            // Rejects values that lead outside the folder after path normalization, such as
            // ..\other.exe, before anything is started.
            if (!IsPathInsideFolder(l_ScriptPath, l_szScriptsFolder))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Script is not located in the scripts folder: {0}", a_ScriptName));
                goto CLEAN_UP;
            }

            // Only the file name is kept for the result, so sub\check.bat still expects check.dat
            // directly in the Scripts folder.
            l_ResultesFileName = Path.GetFileNameWithoutExtension(l_szCurrentDirectory);
            l_ResultesFileName += SCRIPT_RESULT_FILE_EXTENSION;
            l_ResultesFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SCRIPT_FOLDER_NAME);
            l_ResultesFilePath = Path.Combine(l_ResultesFilePath, l_ResultesFileName);

            if (!File.Exists(l_ScriptPath))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Can not found script {0}", l_ScriptPath));
                goto CLEAN_UP;
            }
            try
            {
                using (l_oProcess = new Process())
                {
                    l_oProcess.StartInfo.FileName = l_ScriptPath;
                    l_oProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // With the Scripts folder as working directory, a result file written by bare
                    // name lands where it is read below.
                    l_oProcess.StartInfo.WorkingDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SCRIPT_FOLDER_NAME);

                    l_oProcess.Start();
                    // This waits at most one span time. It runs inside DoMonitoring's lock, so the whole
                    // monitoring pass and the CPU sampling timer wait until the script exits or is ended.
                    if (!l_oProcess.WaitForExit(m_iSpanTime))
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Script {0} did not finish in time", l_ScriptPath));
                        // After Kill, the result file is not read, and leaving the using block
                        // disposes the process.
                        l_oProcess.Kill();
                        goto CLEAN_UP;
                    }
                    l_oProcess.Close();
                }
            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                goto CLEAN_UP;
            }
            if (!File.Exists(l_ResultesFilePath))
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Can not found script result path {0}", l_ResultesFilePath));
                goto CLEAN_UP;
            }
            // The whole file text becomes the reported result, unparsed.
            l_ScriptResult = File.ReadAllText(l_ResultesFilePath);
            Log4cplus.INFO_LogMessage(string.Format("Info: The Script {0} result :{1}", a_ScriptName, l_ScriptResult));
            a_oPrefomanceMonitoringResultSchema.AddScripts(a_ScriptName, l_ScriptResult);
// Because a failed service listing leaves an empty array, the start-up scan then finds nothing.
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Both paths are made absolute, and the folder gets exactly one trailing separator, so
        /// C:\App\Scripts2\x.bat does not count as inside C:\App\Scripts. The comparison ignores
        /// case, as Windows paths do.
        /// </summary>
        private static bool IsPathInsideFolder(string a_szPath, string a_szFolder)
        {
            string l_szFolder = Path.GetFullPath(a_szFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string l_szPath = Path.GetFullPath(a_szPath);
            return l_szPath.StartsWith(l_szFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Searches by service name, ignoring case, and returns the status of the first match. An
        /// unknown name is logged and reported as Stopped, so callers can't tell it apart from a
        /// stopped service.
        /// </summary>
        protected ServiceControllerStatus GetServicesControlStatus(String a_ServicesName, ServiceController[] l_oAllServicesArray)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            ServiceControllerStatus? l_RetVal = null;
            foreach (ServiceController l_oServiceController in l_oAllServicesArray)
            {
                if (l_oServiceController.ServiceName.ToLower() != a_ServicesName.ToLower())
                {
                    continue;
                }
                l_RetVal = l_oServiceController.Status;
                break;
            }

            if (l_RetVal == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Can not found Service {0}", a_ServicesName));
                l_RetVal = ServiceControllerStatus.Stopped;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return (ServiceControllerStatus)l_RetVal;
        }

        /// <summary>
        /// Lists services whose start type is 2 (SERVICE_AUTO_START in Win32) and whose status is
        /// not Running, adding each one's name and display name. Each service gets two
        /// QueryServiceConfig calls: one to learn the byte count and one into an unmanaged buffer
        /// of that size. Start-up data is marked as present even when no service qualifies.
        /// </summary>
        protected void RunStartUpServicesMonitor(ServiceController[] a_oAllServicesArray, PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            QUERY_SERVICE_CONFIG serviceConfig;
            UInt32 dwBytesNeeded = 0;
            UInt32 cbBufSize = 0;
            IntPtr qscPtr = IntPtr.Zero;
            a_oPrefomanceMonitoringResultSchema.StartUpServicesActivated = true;

            foreach (ServiceController currentService in a_oAllServicesArray)
            {
                try
                {
                    // Set for every service, including ones skipped later, so the pass is reported
                    // whenever any service exists.
                    a_oPrefomanceMonitoringResultSchema.IsDataAvailable = true;
                    PerformanceMonitoringHandler.QueryServiceConfig(currentService.ServiceHandle, qscPtr, cbBufSize, out dwBytesNeeded);
                    // A size of zero means no size was returned, so that service is skipped.
                    if (dwBytesNeeded == 0)
                    {
                        Log4cplus.ERROR_LogMessage(string.Format("Error: Can not get the Service {0} StartUp info", currentService.DisplayName));
                        continue;
                    }
                    qscPtr = Marshal.AllocHGlobal((int)dwBytesNeeded);
                    cbBufSize = dwBytesNeeded;
                    PerformanceMonitoringHandler.QueryServiceConfig(currentService.ServiceHandle, qscPtr, cbBufSize, out dwBytesNeeded);
                    serviceConfig = (QUERY_SERVICE_CONFIG)Marshal.PtrToStructure(qscPtr, typeof(QUERY_SERVICE_CONFIG));
                    // The buffer is freed and the pointer cleared right after marshaling. The
                    // finally block therefore frees only when an exception came between allocation
                    // and this point.
                    Marshal.FreeHGlobal(qscPtr);
                    qscPtr = IntPtr.Zero;
                    if (2 != serviceConfig.dwStartType)
                    {
                        continue;
                    }
                    // Running auto-start services are not listed, only those that should be
                    // running but are not.
                    if (currentService.Status == ServiceControllerStatus.Running)
                    {
                        continue;
                    }
                    a_oPrefomanceMonitoringResultSchema.AddStartUpServices(currentService.ServiceName, currentService.DisplayName);
                }
                catch (Exception ex)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                    continue;
                }
                finally
                {
                    if (qscPtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(qscPtr);
                    }

                }

            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Takes the highest usage among fixed disks that have a name; with disks at 40, 85 and 10
        /// it reports 85. When no disk qualifies, it still reports -1.
        /// </summary>
        protected void GetWorstDiskUsagePercent(diskDriveType[] a_oDiskDriveType, HandlerProperty a_oHandlerProperty, PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            int l_MaxPercent = -1;
            int l_CurrentPercent = -1;
            foreach (diskDriveType l_oDiskInfo in a_oDiskDriveType)
            {
                if (l_oDiskInfo.diskType.ToLower() != HD_DISK_TYPE.ToLower())
                {
                    continue;
                }
                if (l_oDiskInfo.diskName.Length == 0)
                {
                    continue;
                }
                l_CurrentPercent = CalculationDiskUsagePercent(l_oDiskInfo);
                if (l_CurrentPercent > l_MaxPercent)
                {
                    l_MaxPercent = l_CurrentPercent;
                }
            }
            Log4cplus.DEBUG_LogMessage(string.Format("The worst disk usage percent {0}%", l_MaxPercent));
            a_oPrefomanceMonitoringResultSchema.AddHDUseDiskSpace(a_oHandlerProperty.value, l_MaxPercent.ToString());
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Uses the first fixed, named disk whose name starts with the letter, compared in upper
        /// case. -1 means no match and nothing is reported, while a disk at 0% is reported as 0.
        /// </summary>
        protected void GetDiskUsagePercent(diskDriveType[] a_oDiskDriveType, Char a_DiskChar, HandlerProperty a_oHandlerProperty, PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            int l_CurrentPercent = -1;

            foreach (diskDriveType l_oDiskInfo in a_oDiskDriveType)
            {
                if (l_oDiskInfo.diskType.ToLower() != HD_DISK_TYPE.ToLower())
                {
                    continue;
                }
                if (l_oDiskInfo.diskName.Length == 0)
                {
                    continue;
                }
                if (l_oDiskInfo.diskName.ToUpper()[0] != a_DiskChar)
                {
                    continue;
                }
                l_CurrentPercent = CalculationDiskUsagePercent(l_oDiskInfo);
                break;
            }
            if (l_CurrentPercent == -1)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Can not found the request disk {0}", a_DiskChar));
            }
            else
            {
                Log4cplus.INFO_LogMessage(string.Format("Info: The disk {0} usage percent {1}%", a_DiskChar, l_CurrentPercent));
                a_oPrefomanceMonitoringResultSchema.AddHDUseDiskSpace(a_oHandlerProperty.value, l_CurrentPercent.ToString());
            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Used share of capacity, truncated toward zero: capacity 500 and free 125 give (375 /
        /// 500) × 100 = 75, and 99.9 becomes 99.
        /// </summary>
        protected int CalculationDiskUsagePercent(diskDriveType a_oDiskDriveType)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            int l_RetVal = 0;
            l_RetVal = (int)((double)(a_oDiskDriveType.diskCapacity - a_oDiskDriveType.diskFreeSpace) / (double)a_oDiskDriveType.diskCapacity * 100);
            Log4cplus.INFO_LogMessage(string.Format("Info: The disk {0} usage percent  {1}", a_oDiskDriveType.diskName, l_RetVal));
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_RetVal;
        }

        /// <summary>
        /// The text after the last '-' is taken as the MAC, with colons removed and lower-cased.
        /// "LAN-00:1A:2B:3C:4D:5E" gives 001a2b3c4d5e, matching the hex form
        /// PhysicalAddress.ToString returns once lower-cased. The MAC therefore can't use '-'
        /// separators. The first matching adapter's totals are reported as "received;sent".
        /// </summary>
        protected void GetNetWorkUsage(HandlerProperty a_oCurrentHandlerProperty, PrefomanceMonitoringResultSchema a_oPrefomanceMonitoringResultSchema)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            int l_Index = 0;
            string l_PhyAdress = null;
            long l_MaxBytesRecived = -1;
            long l_MaxBytesSent = -1;
            l_Index = a_oCurrentHandlerProperty.value.LastIndexOf("-");
            if (l_Index == -1)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Input network adapter not in the current format {0}", a_oCurrentHandlerProperty.value));
                goto CLEAN_UP;
            }
            l_PhyAdress = a_oCurrentHandlerProperty.value.Substring(l_Index + 1).Replace(":", string.Empty).Trim();
            l_PhyAdress = l_PhyAdress.ToLower();
            foreach (NetworkInterface netInt in NetworkInterface.GetAllNetworkInterfaces())
            {
                String l_currentValue = netInt.GetPhysicalAddress().ToString();
                l_currentValue = l_currentValue.Trim();
                l_currentValue = l_currentValue.ToLower();
                if (l_PhyAdress != l_currentValue)
                {
                    continue;
                }
                // These are running totals kept by the adapter, not amounts per span.
                l_MaxBytesRecived = netInt.GetIPv4Statistics().BytesReceived;
                l_MaxBytesSent = netInt.GetIPv4Statistics().BytesSent;
                break;
            }
            // -1 in either value means no adapter matched, and nothing is reported.
            if (l_MaxBytesRecived == -1 || l_MaxBytesSent == -1)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Can not found network adapter {0}", a_oCurrentHandlerProperty.value));
                goto CLEAN_UP;
            }
            a_oPrefomanceMonitoringResultSchema.AddNetworkUsage(a_oCurrentHandlerProperty.value, string.Format("{0};{1}", l_MaxBytesRecived, l_MaxBytesSent));
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// Reads the first SpanTime property of the CPU handler. With no such property the value
        /// stays 1000, and a non-number is logged and also gives 1000.
        /// </summary>
        protected void GetCPUTimerSpanTime(HandlerConfig a_oHandlerConfig, out int a_CPUTimerSpanTime)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            a_CPUTimerSpanTime = DEFAULT_CPU_SPAN_TIME;
            for (int i = 0; i < a_oHandlerConfig.HandlerPropertyList.Count; i++)
            {
                if (a_oHandlerConfig.HandlerPropertyList[i].Name.ToLower() != SPAN_TIME_PROPERTY_KEY.ToLower())
                {
                    continue;
                }
                if (int.TryParse(a_oHandlerConfig.HandlerPropertyList[i].value, out a_CPUTimerSpanTime))
                {
                    break;
                }
                Log4cplus.ERROR_LogMessage(string.Format("Error: CPU span time value  is not a number :{0}", a_oHandlerConfig.HandlerPropertyList[i].value));
                a_CPUTimerSpanTime = DEFAULT_CPU_SPAN_TIME;
                break;

            }
            Log4cplus.DEBUG_LogMessage("Leave");
        }
        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// One-time setup. InitInternalHandler must run first because it creates the lock and span
        /// timer; the CPU timer interval then comes from the CPU handler, and setting Enabled to
        /// true starts that timer at once. A second call returns SAHW_ERR_ALREADY_INITIALIZED.
        /// </summary>
        public override eSAEnumerationsError Init()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError l_eRetVal = eSAEnumerationsError.SAHW_NO_ERR;
            AgentConfig l_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig l_oPerformanceMonitoringHandlerConfig = null;
            int l_CpuTimerSpanTime = 0;
            try
            {
                if (m_bIsInstall)
                {
                    l_eRetVal = eSAEnumerationsError.SAHW_ERR_ALREADY_INITIALIZED;
                    goto CLEAN_UP;
                }
                l_oPerformanceMonitoringHandlerConfig = ConfigurationHelper.FindHandler(AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER, l_oAgentConfig);
                if (l_oPerformanceMonitoringHandlerConfig == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Missing handler from config file :{0}", AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER));
                    l_eRetVal = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                    goto CLEAN_UP;
                }
                if (!InitInternalHandler(l_oPerformanceMonitoringHandlerConfig))
                {
                    Log4cplus.ERROR_LogMessage("Error in initialization the performance monitoring handler");
                    l_eRetVal = eSAEnumerationsError.SAHW_ERR_INIT_PERFORMANCE_MONITORING_HANDLER;
                    goto CLEAN_UP;
                }
                m_oCPUMonitoringHandler = ConfigurationHelper.FindHandler(AgentHandlerName.SA_CPU_HANDLER, l_oAgentConfig);
                if (m_oCPUMonitoringHandler == null)
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Missing handler from config file :{0}", AgentHandlerName.SA_CPU_HANDLER));
                    l_eRetVal = eSAEnumerationsError.SAHW_ERR_CANT_FIND_HANDLER;
                    goto CLEAN_UP;
                }
                GetCPUTimerSpanTime(m_oCPUMonitoringHandler, out  l_CpuTimerSpanTime);
                // An interval of 0 or less throws here, and Init then returns SAHW_ERR_INTERNAL
                // with the handler not installed.
                m_oCpuPerformanceTimer.Interval = l_CpuTimerSpanTime;
                if (m_oCPUMonitoringHandler.Enable == 1)
                {
                    m_oCpuPerformanceTimer.Enabled = true;
                    m_oCpuPerformanceTimer.AutoReset = true;
                }
                else
                {
                    m_oCpuPerformanceTimer.Enabled = false;
                    m_oCpuPerformanceTimer.AutoReset = false;
                }

                if (m_oPerformanceCounter != null)
                {
                    // The first NextValue of this counter returns 0, so it is called once here and
                    // the result thrown away.
                    m_oPerformanceCounter.NextValue();
                }
                m_oCpuUsage = new CpuUsage();
                // A failed CpuUsage init is only logged, and CPU samples then rely on the counter
                // or WMI.
                if (!m_oCpuUsage.Init())
                {
                    Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in m_oCpuUsage Init"));
                }

                // Set only after every step above succeeded. InvokeAction depends on it to know
                // that the lock and span timer exist.
                m_bIsInstall = true;

            }
            catch (Exception ex)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Exception Occurred, System Error code {0}, System Description {1}", Marshal.GetLastWin32Error(), ex.Message));
                l_eRetVal = eSAEnumerationsError.SAHW_ERR_INTERNAL;
            }
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_eRetVal;
        }

        public override bool Enable(bool _Enable, long ID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Reports SAHW_WARNING_HANDLER_NOT_INSTALL until Init has succeeded.
        /// </summary>
        public override eSAEnumerationsError IsInstalled()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError l_eRetVal = eSAEnumerationsError.SAHW_NO_ERR;

            if (!m_bIsInstall)
            {
                l_eRetVal = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
            }
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_eRetVal;
        }

        /// <summary>
        /// Starts the worker only when the performance monitoring handler exists and is enabled in
        /// config, and returns whether the worker is online. The CPU timer is started here as well
        /// when the CPU handler is enabled.
        /// </summary>
        public override bool Start()
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            AgentConfig l_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
            HandlerConfig l_oPerformanceMonitoringHandlerConfig = null;
            l_oPerformanceMonitoringHandlerConfig = ConfigurationHelper.FindHandler(AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER, l_oAgentConfig);
            if (l_oPerformanceMonitoringHandlerConfig == null)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: Can not find Handler in config file {0}", AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER));
                m_bIsMonitoringThreadOnLine = false;
                goto CLEAN_UP;
            }
            if (l_oPerformanceMonitoringHandlerConfig.Enable == 0)
            {
                Log4cplus.ERROR_LogMessage(string.Format("Error: The handler in not  enable {0}", AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER));
                m_bIsMonitoringThreadOnLine = false;
                goto CLEAN_UP;
            }

            // Thread.Start throws if it is called on the same thread twice. This flag guards
            // against that while online, and a used thread object is replaced after a stop.
            if (m_bIsMonitoringThreadOnLine)
            {
                Log4cplus.DEBUG_LogMessage("Performance Monitoring Thread all ready on line");
                goto CLEAN_UP;
            }

            if (m_oMonitoringThread.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                m_oMonitoringThread = new Thread(new ThreadStart(Run));
            }
            m_oMonitoringThread.Start();
            m_bIsMonitoringThreadOnLine = true;

            if (m_oCPUMonitoringHandler != null && m_oCPUMonitoringHandler.Enable == 1)
            {
                // Starting a timer that Init already enabled leaves it running.
                m_oCpuPerformanceTimer.Start();
            }
            Log4cplus.DEBUG_LogMessage("Performance Monitoring Start");
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
            return m_bIsMonitoringThreadOnLine;
        }

        /// <summary>
        /// The loop flag is cleared before the stop signal, so the woken thread sees false. Then
        /// span ticks stop, the thread is joined, and CPU sampling stops. Join has no timeout, so
        /// it waits for any pass in progress, including a script that may run for up to one span.
        /// </summary>
        public override void Stop()
        {
            Log4cplus.DEBUG_LogMessage("Enter");

            m_bIsMonitoringThreadOnLine = false;
            if (m_oStopMonitoringEvent != null)
            {
                m_oStopMonitoringEvent.Set();
            }
            if (m_oSpanMonitoringWork != null)
            {
                m_oSpanMonitoringWork.Stop();
            }

            if (m_oMonitoringThread != null && m_oMonitoringThread.IsAlive)
            {
                m_oMonitoringThread.Join();
            }
            m_oCpuPerformanceTimer.Stop();
            Log4cplus.DEBUG_LogMessage("Leave");
        }

        /// <summary>
        /// The only opcode accepted is SAHW_MONITORING_PERFORMANCE. Every other opcode returns
        /// SA_INVALID_COMMAND_EXECUTION.
        /// </summary>
        public override eSAEnumerationsError InvokeAction(eSAHWEventID iOpcode, object pData, ref object pResultData)
        {
            Log4cplus.DEBUG_LogMessage("Enter");
            eSAEnumerationsError l_eRetVal = eSAEnumerationsError.SAHW_NO_ERR;

            // Checked first, so SetPerformanceMonitoringInConfig never runs before the lock object
            // and span timer exist.
            if (!m_bIsInstall)
            {
                l_eRetVal = eSAEnumerationsError.SAHW_WARNING_HANDLER_NOT_INSTALL;
                Log4cplus.ERROR_LogMessage(string.Format("Error: The handler {0} not install", AgentHandlerName.SA_PERFORMANCE_MONITORING_HANDLER));
                goto CLEAN_UP;
            }
         
            if (iOpcode == eSAHWEventID.SAHW_MONITORING_PERFORMANCE)
            {
                SetPerformanceMonitoringInConfig(pData);
                goto CLEAN_UP;
            }
            else
            {
                // Any other opcode leaves the config unchanged and returns
                // SAHW_ERR_UNKNOWN_HW_TYPE. pResultData is never assigned on any path.
                Log4cplus.ERROR_LogMessage(string.Format("Error: Unknown type of  iopcode: {0} in  performance monitoring handler", Enum.GetName(typeof(eSAHWEventID), iOpcode)));
                l_eRetVal = eSAEnumerationsError.SAHW_ERR_UNKNOWN_HW_TYPE;
            }
CLEAN_UP:
            Log4cplus.DEBUG_LogMessage("Leave");
            return l_eRetVal;
        }

        public void Dispose()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

    }
}
