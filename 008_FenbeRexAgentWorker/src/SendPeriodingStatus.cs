/*
 * Schedules the agent's periodic messages to the server. System.Threading timers only set
 * AutoResetEvents, and one worker thread waits on all of them and performs the matching send, so
 * these sends never overlap each other. Init reads the DisableAgent and FirstTime settings and
 * creates the worker thread without starting it. Under the shared lock it then creates timers for
 * each feature pack that has an enabled device, recording each timer in an array indexed by
 * ePeriodicSendStatusNames. Listen starts the thread, ChangePeriodWrapper lets other code
 * reschedule a timer by its enum name, and Stop disposes timers, signals the stop event and joins
 * the thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using FenbeRex.ZendaNex.UnmanagedInterface;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.ZendaNex.Error;
using FenbeRex.BelveRex;
using FenbeRex.AgentWorker.Helpers;
using FenbeRex.ZendaNex;
using FenbeRex.AgentWorker.Visitors;

namespace FenbeRex.AgentWorker
{
	/// <summary>
	/// Calls follow the order Init, Listen, Stop. Timer fields and array slots stay null for any
	/// pack whose activation found no enabled device.
	/// </summary>
	public class SendPeriodingStatus
	{       

		#region Members

		// Infrastructure Thread Members
		protected object m_pSynchronizationObject = null;
		/// <summary>
		/// One slot per ePeriodicSendStatusNames value, filled by the activation methods.
		/// ChangePeriodWrapper casts the enum to an index, so each enum value must lie between 0
		/// and the value count minus one. Slots stay null for timers that were never created.
		/// </summary>
		private Timer[] m_TimerArr = null;
		/// <summary>
		/// Both constants are Timeout.Infinite (-1). As a due time it keeps a timer from firing; as
		/// a period it makes a timer fire only once.
		/// </summary>
		public const System.Int32 DISABLE_DUE_TIME_TIMER = System.Threading.Timeout.Infinite;
		public const System.Int32 DISABLE_PERIODIC_TIMER = System.Threading.Timeout.Infinite;
		/// <summary>
		/// A due time of 0 makes the timer fire as soon as it is created.
		/// </summary>
		public const System.Int32 START_TIMER_IMMEDIATELY = 0;
		/// <summary>
		/// Sizes m_TimerArr and is computed once, when the instance is constructed.
		/// </summary>
		private int m_NumElementsInEnum = Enum.GetValues(typeof(ePeriodicSendStatusNames)).Length;
		private Thread m_MainThread;

		//Retry attempts used in constants bellow 
		// Infinite retry
		private const int MAX_MONITORING_SEND_STATUS_RETRIES = -1;
		private const int MAX_INVENTORY_SEND_STATUS_RETRIES = -1;
		private const int MAX_PATACH_MANAGEMENT_SEND_STATUS_RETRIES = -1;
		private const int MAX_PATACH_MANAGEMENT_RELAY_SETTING_SEND_STATUS_RETRIES = -1;
		private const int MAX_REPORT_SETTINGS_ID_SETTING_SEND_STATUS_RETRIES = -1;

		/// <summary>
		/// Each event is set by a timer callback and consumed by Run. Because the events
		/// auto-reset, several ticks that arrive before Run waits again collapse into a single
		/// send. Their position in Run's wait array decides which switch case handles them.
		/// </summary>
		private AutoResetEvent m_ReportSessionEvent = new AutoResetEvent(false);
		private AutoResetEvent m_MonitoringEvent = new AutoResetEvent(false);
		private AutoResetEvent m_InventoryEvent = new AutoResetEvent(false);
		private AutoResetEvent m_PatchManagementEvent = new AutoResetEvent(false);
		private AutoResetEvent m_PatchManagementRelaySettingsEvent = new AutoResetEvent(false);
		private AutoResetEvent m_ReportSettingsIDEvent = new AutoResetEvent(false);

		/// <summary>
		/// DeleteTimers disposes the report session, monitoring and inventory timers through these
		/// fields.
		/// </summary>
		private Timer m_MonitoringTimer;
		private Timer m_InventoryTimer;
		private Timer m_ReportSessionTimer;
		private Timer m_PatchManagementTimer;
		private Timer m_ReportSettingsIDTimer;

		//Configuration File
		private bool m_bFirstTime = true;
		/// <summary>
		/// Defaults to true until Init reads the setting. Run re-reads the setting on every wake.
		/// </summary>
		private bool m_bDisableAgent = true;
		/// <summary>
		/// Sits at index 0 of Run's wait array, so WaitAny reports it ahead of any timer event
		/// signaled at the same moment.
		/// </summary>
		private AutoResetEvent m_MainThreadStopEvent = new AutoResetEvent(false);
		private AgentConfig m_oAgentConfig = null;

		/// <summary>
		/// The constructor overwrites this with the configured HTTP polling time.
		/// </summary>
		private int m_SentReportSessionPeriodicTime = 30 * 1000;// 30 sec
		/// <summary>
		/// ActivateClassicAgentPeriodicTimers replaces this with a random value between 5 and just
		/// under 10 minutes.
		/// </summary>
		private int m_SentMonitoringPeriodicTime = 5 * 60 * 1000;//5 min
		private int m_SentinventoryPeriodicTime = 60 * 60 * 1000;//1 hoour
		private int m_SentPatchManagementPeriodicTime = 60 * 60 * 1000;//1 hour
		/// <summary>
		/// Due time of the relay settings timer; that timer's period is
		/// m_SentPatchManagementPeriodicTime.
		/// </summary>
		private int m_SentRelayPatchManagementDelayTime = 120 * 1000;//2 minutes
		/// <summary>
		/// Period of the report settings ID timer, which starts immediately.
		/// </summary>
		private int m_iReportSettingsIDDelayTime = 120 * 1000;//2 minutes

		//Main thread indicator
		private bool m_bContinueThread = true;


		/// <summary>
		/// Shared singleton. It receives the report session timer in its Init and handles each
		/// report session tick through accept.
		/// </summary>
		SendSessionStatusRequestVisitor m_SessionChangedVisitor = null;
		/// <summary>
		/// Each callback is initialized with this instance, its enum name, its retry count and its
		/// period. It is then handed to the send call for its status type.
		/// </summary>
		private Post2ServerCallback m_oPost2ServerMonitoringCallback;
		private Post2ServerCallback m_oPost2ServerInventoryCallback;
		private Post2ServerCallback m_oPost2ServerPatchManagementCallback;
		private Post2ServerCallback m_oPost2ServerPatchManagementRelayCallback;
		private Post2ServerCallback m_ReportSettingsIDCallback;
		#endregion
		#region Public Methods
		/// <summary>
		/// Only reads configuration and allocates helpers; no timer or thread exists until Init
		/// runs. The configured polling time is cast to int and becomes the report session period.
		/// </summary>
		public SendPeriodingStatus()
		{
			m_pSynchronizationObject = new Object();
			AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
			m_SentReportSessionPeriodicTime = (int)(pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.PollingTime);
			this.m_SessionChangedVisitor = CSingleton<SendSessionStatusRequestVisitor>.CreateInstance();
			this.m_oPost2ServerMonitoringCallback = new Post2ServerCallback();
			this.m_oPost2ServerInventoryCallback = new Post2ServerCallback();
			this.m_oPost2ServerPatchManagementCallback = new Post2ServerCallback();
			this.m_oPost2ServerPatchManagementRelayCallback = new Post2ServerCallback();
			this.m_ReportSettingsIDCallback = new Post2ServerCallback();
		}

		/// <summary>
		/// Returns false if an exception escapes setup. Both activations are attempted whatever the
		/// first one returns. They run inside the shared lock, so TimerChangeSetting and
		/// DeleteTimers cannot touch timers while they are being created.
		/// </summary>
		public bool Init()
		{
			bool bRes = true;
			try
			{
				Log4cplus.DEBUG_LogMessage(string.Format("Enter"));

				//Get Configurations
				m_oAgentConfig = CSingleton<AgentConfig>.CreateInstance();
				// Get DisableAgent configuration
				m_bDisableAgent = m_oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent == "Y";
				// Only the exact string Y counts as true for both settings. Any other value,
				// including null, gives false.
				m_bFirstTime = m_oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.FirstTime == "Y";

				// The thread is only created here; Listen starts it.
				m_MainThread = new Thread(Run);

				lock (m_pSynchronizationObject)
				{
					// Allocated before activation so each activation method can store its timers.
					// Calling Init again replaces the array.
					m_TimerArr = new Timer[m_NumElementsInEnum];
					bRes = ActivateClassicAgentPeriodicTimers();
					if (false == bRes)
					{
						Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in running Classic periodic timers"));
					}
                    
					bRes = ActivatePatchManagementRelayServerPeriodicTimers();
					if (false == bRes)
					{
						Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in running Classic periodic timers"));
					}
				}
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return bRes;
		}

		/// <summary>
		/// Creates the five classic-mode timers, but only when the feature pack engine initializes
		/// and reports at least one enabled ClassicAgent device. If no device is enabled, that is
		/// logged as information and true is returned. An engine failure returns false and creates
		/// no timer.
		/// </summary>
		protected bool ActivateClassicAgentPeriodicTimers()
		{
			bool bRes = true;
			FenbeRex.ZendaNex.Error.Error stError = new FenbeRex.ZendaNex.Error.Error();
			string sResult = string.Empty;
			string sOutputMessage = string.Empty;
			string sErrorMessage = string.Empty;
			try
			{
				Log4cplus.DEBUG_LogMessage(string.Format("Enter"));
				// Used only to log the time one monitoring period from now.
				DateTime now = System.DateTime.Now;
				bool isEnabled = false;
				FeatureDevicePackManagerEngine FeaturePackEngine = new FeatureDevicePackManagerEngine();
				AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
				if (!(FeaturePackEngine.Init(pAgentConfig, null).Success))
				{
					sOutputMessage = string.Format("Feature Pack, Error: Failed to run m_pDeviceFeaturePackManagementEngine -> Init");
					Log4cplus.ERROR_LogMessage(sOutputMessage);
					bRes = false;
				}
				else if(!(FeaturePackEngine.CheckIfAtLeastOneEnabledDeviceInFeaturePack(ConfigurationHelper.eBuildDevicesListOptions.ClassicAgent, ref isEnabled).Success))
				{
					sOutputMessage = string.Format("Feature Pack, Error: Failed to detect if Classic mode Enable");
					Log4cplus.ERROR_LogMessage(sOutputMessage);
					bRes = false;
				}
				else if (!isEnabled)
				{
					sErrorMessage = string.Format(
													  "Warning: No agent classic mode enabled, Periodic times will not be activated for that pack");
					Log4cplus.INFO_LogMessage(sErrorMessage);
				}
				else
				{
					//Create periodic session status timer and notify the Expected Pool Event
					// Due Time set to 0 - Start immediately
					// Set the timer period to specific sec.
					m_ReportSessionTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.SetReportSessionStatusTimerEvent), (int)ePeriodicSendStatusNames.SEND_STATUS_REQUEST_REPORT_SESSIONS, 0, m_SentReportSessionPeriodicTime);
					// The timer already exists and may already have fired by this point, since its
					// due time is 0.
					this.m_SessionChangedVisitor.Init(this.m_ReportSessionTimer);
					m_TimerArr[(int)ePeriodicSendStatusNames.SEND_STATUS_REQUEST_REPORT_SESSIONS] = m_ReportSessionTimer;

					// creating randome sendsatus time for monitoring in range [5-10] Min
					Random randTimeSpan = new Random();
					// Next(0, 300) returns 0 to 299, giving 300000 to 599000 ms. For example, a
					// draw of 120 gives 120000 + 300000 = 420000 ms, which is logged as 7 minutes.
					// Each activation draws a new value.
					m_SentMonitoringPeriodicTime = (randTimeSpan.Next(0, 300) * 1000) + 300000;
					m_oPost2ServerMonitoringCallback.Init(this, ePeriodicSendStatusNames.SEND_STATUS_REQUEST_MONITORING, MAX_MONITORING_SEND_STATUS_RETRIES, m_SentMonitoringPeriodicTime);


					DateTime time = now + TimeSpan.FromMilliseconds(m_SentMonitoringPeriodicTime);

					Log4cplus.INFO_LogMessage(string.Format("Send Periodic message, Monitoring periodic message is scheduled to {0} minutes at {1}",
															   m_SentMonitoringPeriodicTime / 1000.0f / 60.0f, time));

					//Create periodic monitor timer and notify the Expected Pool Event
					// Due Time set to 0 - Start immediately
					// Set the timer period to specific sec.
					m_MonitoringTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.SetMonitoringStatusTimerEvent), (int)ePeriodicSendStatusNames.SEND_STATUS_REQUEST_MONITORING, 0, m_SentMonitoringPeriodicTime);
					m_TimerArr[(int)ePeriodicSendStatusNames.SEND_STATUS_REQUEST_MONITORING] = m_MonitoringTimer;

					//Create periodic inventory timer and notify the Expected Pool Event
					// Due Time set to 0 - Start immediately on first call
					// Set the timer period to specific sec.
					m_oPost2ServerInventoryCallback.Init(this, ePeriodicSendStatusNames.SEND_STATUS_REQUEST_INVENTORY, MAX_INVENTORY_SEND_STATUS_RETRIES, m_SentinventoryPeriodicTime);

					// When FirstTime is anything other than Y, the due time is Infinite, which
					// leaves the timer idle until its due time is changed. ChangePeriodWrapper
					// with SEND_STATUS_REQUEST_INVENTORY is one way to do that; the period alone
					// does not start the timer.
					if (m_bFirstTime)
					{                        
						m_InventoryTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.SetInventoryStatusTimerEvent), (int)ePeriodicSendStatusNames.SEND_STATUS_REQUEST_INVENTORY, 0, m_SentinventoryPeriodicTime);
					}
					else
					{
						//in order to do not disturb the machine during boot time, inventory will be sent only in m_SentinventoryPeriodicTime
                        
						m_InventoryTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.SetInventoryStatusTimerEvent), (int)ePeriodicSendStatusNames.SEND_STATUS_REQUEST_INVENTORY, System.Threading.Timeout.Infinite, m_SentinventoryPeriodicTime);
					}
					m_TimerArr[(int)ePeriodicSendStatusNames.SEND_STATUS_REQUEST_INVENTORY] = m_InventoryTimer;

					//Create periodic Patch management status timer and notify the Expected Pool Event
					// Due Time set to 0 - Start immediately on first call
					// Set the timer period to specific sec.
					m_oPost2ServerPatchManagementCallback.Init(this, ePeriodicSendStatusNames.SEND_STATUS_REQUEST_PATCH_MANAGEMENT_SCHEDULING, MAX_PATACH_MANAGEMENT_SEND_STATUS_RETRIES, m_SentPatchManagementPeriodicTime);
					// Fires immediately, then every hour.
					m_PatchManagementTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.SetPatchManagementStatusTimerEvent), (int)ePeriodicSendStatusNames.SEND_STATUS_REQUEST_PATCH_MANAGEMENT_SCHEDULING, 0, m_SentPatchManagementPeriodicTime);
					m_TimerArr[(int)ePeriodicSendStatusNames.SEND_STATUS_REQUEST_PATCH_MANAGEMENT_SCHEDULING] = m_PatchManagementTimer;

					m_ReportSettingsIDCallback.Init(this, ePeriodicSendStatusNames.SEND_STATUS_REPORT_SETTINGS_ID, MAX_REPORT_SETTINGS_ID_SETTING_SEND_STATUS_RETRIES, m_iReportSettingsIDDelayTime);
					// Fires immediately, then every 120000 ms.
					m_ReportSettingsIDTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.SetReportSettingsIDTimerEvent), (int)ePeriodicSendStatusNames.SEND_STATUS_REPORT_SETTINGS_ID, START_TIMER_IMMEDIATELY, m_iReportSettingsIDDelayTime);
                    
					m_TimerArr[(int)ePeriodicSendStatusNames.SEND_STATUS_REPORT_SETTINGS_ID] = m_ReportSettingsIDTimer;      
				}
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Error {0}, System Description {1}",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return bRes;
		}
        
		/// <summary>
		/// Mirrors the classic activation for the PatchManagementRelay device option. It creates
		/// one timer that first fires after 2 minutes and then every hour. Like the classic method,
		/// it returns true when no device is enabled.
		/// </summary>
		protected bool ActivatePatchManagementRelayServerPeriodicTimers()
		{
			Log4cplus.DEBUG_LogMessage(string.Format("Enter"));
			FenbeRex.ZendaNex.Error.Error stError = new FenbeRex.ZendaNex.Error.Error();
			bool bRes = true;
			string sResult = string.Empty;
			string sOutputMessage = string.Empty;
			string sErrorMessage = string.Empty;

			try
			{
				bool isEnabled = false;
				FeatureDevicePackManagerEngine FeaturePackEngine = new FeatureDevicePackManagerEngine();
				AgentConfig pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
				if (!(FeaturePackEngine.Init(pAgentConfig, null).Success))
				{
					sOutputMessage = string.Format("Feature Pack, Error: Failed to run m_pDeviceFeaturePackManagementEngine -> Init");
					Log4cplus.ERROR_LogMessage(sOutputMessage);
					bRes = false;
				}
				else if (!(FeaturePackEngine.CheckIfAtLeastOneEnabledDeviceInFeaturePack(ConfigurationHelper.eBuildDevicesListOptions.PatchManagementRelay, ref isEnabled).Success))
				{
					sOutputMessage = string.Format("Feature Pack, Error: Failed to detect if Classic mode Enable");
					Log4cplus.ERROR_LogMessage(sOutputMessage);
					bRes = false;
				}
				else if (!isEnabled)
				{
					sErrorMessage = string.Format(
													  "Warning: No Patch Management relay mode enable, Periodic times will not be activated for that pack");
					Log4cplus.INFO_LogMessage(sErrorMessage);
				}
				else
				{
					//Create periodic Relay Patch management setting status timer, and notify the Expected Pool Event on Warm Up issues
					// Due Time set to 2 min
					// Set the timer period to specific sec.
					m_oPost2ServerPatchManagementRelayCallback.Init(this, ePeriodicSendStatusNames.SEND_STATUS_QUERY_PATCH_MANAGEMENT_RELAY_SETTING,
															   MAX_PATACH_MANAGEMENT_RELAY_SETTING_SEND_STATUS_RETRIES, 120 * 1000);
					m_PatchManagementTimer = new System.Threading.Timer(
						new System.Threading.TimerCallback(this.SetPatchManagementRelaySettingEvent), (int)ePeriodicSendStatusNames.SEND_STATUS_QUERY_PATCH_MANAGEMENT_RELAY_SETTING, m_SentRelayPatchManagementDelayTime, m_SentPatchManagementPeriodicTime);
					// The relay timer is stored under its own enum slot, which is how
					// ChangePeriodWrapper finds it.
					m_TimerArr[(int)ePeriodicSendStatusNames.SEND_STATUS_QUERY_PATCH_MANAGEMENT_RELAY_SETTING] = m_PatchManagementTimer;
					Log4cplus.INFO_LogMessage(string.Format(
												  "Info: Relay patch management is scheduled to bring \"Warm up\" information in {0} seconds ",
												  m_SentRelayPatchManagementDelayTime/1000));
				}
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception occurred, System Error {0}, System Description {1}",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return bRes;
		}

		/// <summary>
		/// Starts the worker thread and always returns true. It throws if Init never created the
		/// thread or if it is called a second time, because a Thread can be started only once.
		/// </summary>
		public bool Listen()
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			m_MainThread.Start();

			Log4cplus.INFO_LogMessage(string.Format("Info: Periodic thread has been started"));
			Log4cplus.DEBUG_LogMessage("Leave");

			return true;
		}

		/// <summary>
		/// Worker loop. It waits with no timeout for any event, re-reads DisableAgent and leaves
		/// the loop if the value is Y, and otherwise dispatches on the index WaitAny returns. Sends
		/// run one at a time on this thread, so a slow send delays the others while their events
		/// stay signaled. Any exception is logged and ends the thread.
		/// </summary>
		private void Run()
		{
			try
			{
				Log4cplus.DEBUG_LogMessage("Enter");
				// The order of this array must match the case numbers below. WaitAny returns the
				// lowest index among signaled handles, so the stop event wins any tie.
				WaitHandle[] waitHandleArr ={
											m_MainThreadStopEvent,
											m_ReportSessionEvent,
											m_MonitoringEvent,
											m_InventoryEvent,
											m_PatchManagementEvent,
											m_PatchManagementRelaySettingsEvent,
                                            m_ReportSettingsIDEvent
                                   };

				do
				{
					// Wait for timer or main final
					int iEvent = WaitHandle.WaitAny(waitHandleArr, Timeout.Infinite);

					//Check if agent is disable (DisableAgent == Y) -> Leave thread
					m_bDisableAgent = m_oAgentConfig.m_AgentCommunication.m_oAgentSettingsConfig.DisableAgent == "Y";

					// The check runs before the switch, so a disabled agent stops even when the
					// wake came from a timer. This break leaves the do-while loop, not a switch.
					if (m_bDisableAgent)
					{
						//If registry is set for stop working with right it
						break;
					}

					// iEvent is the index of the signaled handle in waitHandleArr
					switch (iEvent)
					{
						// Index 0 is the stop event set by Stop; the loop condition then ends the
						// thread.
						case 0:
							m_bContinueThread = false;
							break;

						case 1:
							if (!CheckAndSendReportSessionReq())
							{
								Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in CheckAndSendReportSessionReq"));
							}
							break;

						case 2:
							if (!SendMonitoringStatus())
							{
								Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in SendMonitoringStatus"));
							}
							break;

						case 3:
							if (!SendInventoryStatus())
							{
								Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in SendInventoryStatus"));
							}
							break;

						case 4:
							if (!SendPatchManagementStatus())
							{
								Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in SendPatchManagementStatus"));
							}
							break;
                            
						case 5:
							if (!SendPatchManagementRelayEmptyCallToServer())
							{
								Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in SendPatchManagementStatus"));
							}
							break;

                        case 6:
                            if (!SendReportSettingsID())
                            {
                                Log4cplus.ERROR_LogMessage(string.Format("Error: Failed to send report settings id"));
                            }
                            break;                           
					}
				} while (m_bContinueThread == true);
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
														 Marshal.GetLastWin32Error(), e.Message));
			}
			Log4cplus.DEBUG_LogMessage("Leave");
		}

		/// <summary>
		/// Each tick builds a fresh VisitDeviceManagerImpl and lets the shared visitor accept it.
		/// The result of accept is what this method returns.
		/// </summary>
		private bool CheckAndSendReportSessionReq()
		{

			bool bRes = true;
			try
			{
				Log4cplus.DEBUG_LogMessage("Enter");

                VisitDeviceManagerImpl myVisitDevice = new VisitDeviceManagerImpl();
                    
                bRes = m_SessionChangedVisitor.accept(myVisitDevice);
				if (false == bRes)
				{
					bRes = false;
				}

				Log4cplus.DEBUG_LogMessage("Leave");

			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			return bRes;
		}
		/// <summary>
		/// Sends the monitoring status code with action agententry and waits for the response. The
		/// reply goes to the monitoring callback's FirstTimeSendStatusCallBack. The GetClassName
		/// result is overwritten, so only the send result is returned.
		/// </summary>
		private bool SendMonitoringStatus()
		{
			bool bRes = true;
			try
			{
				Log4cplus.DEBUG_LogMessage("Enter");

				GenerateSendStatusToServer oSendPeriodicStatus = new GenerateSendStatusToServer();
				bool sWaitforres = true;
				string sAction = "agententry";
				string sClassName = string.Empty;

				bRes = ExtractClassName.GetClassName(ref sClassName);
			
				// For a class name X, the purpose reads "X purpose: Monitoring Send Status".
				string sPurpose = string.Format("{0} purpose: {1}", sClassName, "Monitoring Send Status");
				bRes = oSendPeriodicStatus.GenerateAgentStatusToServer(eServerStatusCode.STATUS_CODE_MONITORING, "Status",
																	   sAction, sWaitforres, sPurpose,null,false, m_oPost2ServerMonitoringCallback.FirstTimeSendStatusCallBack);

				if (false == bRes)
				{
					Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in GenerateAgentStatusToServer"));
				}
				else
				{
					if (false == bRes)
					{
						bRes = false;
					}
				}

				Log4cplus.DEBUG_LogMessage("Leave");

			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			return bRes;
		}

		/// <summary>
		/// Same flow as SendMonitoringStatus, but uses the inventory status code and the inventory
		/// callback.
		/// </summary>
		private bool SendInventoryStatus()
		{
			bool bRes = true;

			try
			{
				Log4cplus.DEBUG_LogMessage("Enter");

				GenerateSendStatusToServer oSendInventoryStatus = new GenerateSendStatusToServer();
				bool sWaitforres = true;
				string sAction = "agententry";
				string sClassName = String.Empty;

				bRes = ExtractClassName.GetClassName(ref sClassName);
			
				string sPurpose = string.Format("{0} purpose: {1}", sClassName, "Inventory Send Status");
				bRes = oSendInventoryStatus.GenerateAgentStatusToServer(eServerStatusCode.STATUS_REQUEST_INVETORY,
																		"Status", sAction, sWaitforres, sPurpose,null,false, m_oPost2ServerInventoryCallback.FirstTimeSendStatusCallBack);

				if (false == bRes)
				{
					Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in GenerateAgentStatusToServer"));
				}
				else
				{
					if (false == bRes)
					{
						bRes = false;
					}
				}

				Log4cplus.DEBUG_LogMessage("Leave");
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			return bRes;
		}

		/// <summary>
		/// Same flow as SendMonitoringStatus, but uses the general patch management status code and
		/// the patch management callback.
		/// </summary>
		private bool SendPatchManagementStatus()
		{
			bool bRes = true;
			try
			{
				Log4cplus.DEBUG_LogMessage("Enter");

				GenerateSendStatusToServer oSendPatchManagementStatus = new GenerateSendStatusToServer();
				bool sWaitforres = true;
				string sAction = "agententry";
				string sClassName = String.Empty;

				bRes = ExtractClassName.GetClassName(ref sClassName);

				string sPurpose = string.Format("{0} purpose: {1}", sClassName, "Patch Management Send Status");
				bRes = oSendPatchManagementStatus.GenerateAgentStatusToServer(eServerStatusCode.STATUS_CODE_PATCH_MANAGEMENT_GENERAL, "Status", sAction, sWaitforres, sPurpose,null,false, m_oPost2ServerPatchManagementCallback.FirstTimeSendStatusCallBack);

				if (false == bRes)
				{
					Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in GenerateAgentStatusToServer"));
				}
				else
				{
					if (false == bRes)
					{
						bRes = false;
					}
				}

				Log4cplus.DEBUG_LogMessage("Leave");
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			return bRes;
		}

		/// <summary>
		/// Unlike the status sends, this calls SendServletWithAccountIdToServer with action
		/// relayPatchManagementSettings. The reply goes to the relay callback's
		/// PatchManagementRelayServerCallBack.
		/// </summary>
		private bool SendPatchManagementRelayEmptyCallToServer()
		{
			bool bRes = true;
			try
			{
				Log4cplus.DEBUG_LogMessage("Enter");

				GenerateSendStatusToServer oSendPatchManagementStatus = new GenerateSendStatusToServer();
				bool sWaitforres = true;
				string sAction = "relayPatchManagementSettings";
				string sClassName = String.Empty;

				bRes = ExtractClassName.GetClassName(ref sClassName);

				string sPurpose = string.Format("{0} purpose: {1}", sClassName, "Patch Management Relay setting");
				bRes = oSendPatchManagementStatus.SendServletWithAccountIdToServer(sAction, sWaitforres, sPurpose, m_oPost2ServerPatchManagementRelayCallback.PatchManagementRelayServerCallBack);

				if (false == bRes)
				{
					Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in SendPatchManagementRelayEmptyCallToServer"));
				}
				else
				{
					if (false == bRes)
					{
						bRes = false;
					}
				}

				Log4cplus.DEBUG_LogMessage("Leave");
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1}",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			return bRes;
		}

		/// <summary>
		/// Reads AgentSettingsID from the DynamicConfigurationHandler properties as a number,
		/// defaulting to 0. It sends that number's decimal text as the status value, with the class
		/// name as purpose, the current user name, and the ReportSettingsIDCallBack for the reply.
		/// </summary>
		protected bool SendReportSettingsID()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool bRes = true;
			bool bWaitForResponse = true;
			string sAction = null;
			string sPurpose = string.Empty;
			int iAgentSettingsIDHashValue = 0;

			try
			{
				iAgentSettingsIDHashValue = ConfigurationHelper.GetPropertiesValueAsNumber(CSingleton<AgentConfig>.CreateInstance(), "DynamicConfigurationHandler", "AgentSettingsID", 0);

				GenerateSendStatusToServer oSendPeriodicStatus = new GenerateSendStatusToServer();
				sAction = "agententry";
				string sClassName = String.Empty;
				FenbeRex.AgentWorker.Helpers.ExtractClassName.GetClassName(ref sClassName);

				bRes = oSendPeriodicStatus.GenerateAgentStatusToServer(eServerStatusCode.STATUS_CODE_REPORT_SETTINGS_ID, iAgentSettingsIDHashValue.ToString(), sAction, bWaitForResponse, sClassName, System.Environment.UserName,false, m_ReportSettingsIDCallback.ReportSettingsIDCallBack);
				if (!bRes)
				{
					Log4cplus.ERROR_LogMessage(
						string.Format("Error: Failed to send setting id"));
					bRes = false;
				}
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(
					string.Format("Error: Exception Occurred, Sytem Error: {0}, System Description {1}",
								  Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return bRes;
		}
		#endregion

		#region Timer Event Handle methods

		/// <summary>
		/// Timer callbacks run on thread-pool threads and only set the event, leaving the send to
		/// Run. The state argument carries the enum value but is not used.
		/// </summary>
		private void SetReportSessionStatusTimerEvent(object obj)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			// If this fires before Listen starts the thread, the event stays signaled and Run
			// handles it on its first wait.
			m_ReportSessionEvent.Set();
			Log4cplus.DEBUG_LogMessage("Leave");
		}
		private void SetInventoryStatusTimerEvent(object obj)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			m_InventoryEvent.Set();
			Log4cplus.DEBUG_LogMessage("Leave");
		}
		private void SetMonitoringStatusTimerEvent(object obj)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			m_MonitoringEvent.Set();
			Log4cplus.DEBUG_LogMessage("Leave");
		}
		private void SetPatchManagementStatusTimerEvent(object obj)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			m_PatchManagementEvent.Set();
			Log4cplus.DEBUG_LogMessage("Leave");
		}
		private void SetPatchManagementRelaySettingEvent(object obj)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			m_PatchManagementRelaySettingsEvent.Set();
			Log4cplus.DEBUG_LogMessage("Leave");
		}

		/// <summary>
		/// Protected, unlike the other handlers, so derived classes can reach it.
		/// </summary>
		protected void SetReportSettingsIDTimerEvent(object obj)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			m_ReportSettingsIDEvent.Set();
			Log4cplus.DEBUG_LogMessage("Leave");
		}

		/// <summary>
		/// Looks up the timer by casting the enum to an array index and forwards it to
		/// TimerChangeSetting. Before Init the array is null; the resulting exception is caught
		/// here and false is returned. A slot left null because its pack is disabled reaches
		/// TimerChangeSetting, whose catch also yields false.
		/// </summary>
		public bool ChangePeriodWrapper(ePeriodicSendStatusNames TimerName, int iDueTime, int iPeriod)
		{
			bool bRes = true;
			try
			{
				Log4cplus.DEBUG_LogMessage("Enter");

				bRes = TimerChangeSetting(m_TimerArr[(int)TimerName], iDueTime, iPeriod);
				if (false == bRes)
				{
					Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in CheckServerVsCompMsgAuthentication"));
				}
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return bRes;
		}


		/// <summary>
		/// Takes the shared lock, so a change cannot interleave with timer creation in Init or
		/// disposal in DeleteTimers. Change throws on a disposed timer, and on negative values
		/// other than Infinite. Both cases, like a false result from Change, end as false.
		/// </summary>
		protected bool TimerChangeSetting(Timer TimerObj, int iDueTime, int iPeriod)
		{
			bool bRes = true;
			try
			{
				Log4cplus.DEBUG_LogMessage("Enter");

				lock (m_pSynchronizationObject)
				{
					bRes = TimerObj.Change(iDueTime, iPeriod);

					if (false == bRes)
					{
						Log4cplus.ERROR_LogMessage(string.Format("Error: Failed in changing TimerObj"));
					}

				}
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred error Code {0}, System Description {1})",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return bRes;
		}
		#endregion
		#region   Stop & Delete handlers
		/// <summary>
		/// The order matters. Timers are stopped first so no new events arrive; then the flag and
		/// the stop event end the loop. Join gives the thread 5000 ms before it is aborted and
		/// false is returned. The result of DeleteTimers is not checked.
		/// </summary>
		public bool Stop()
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			bool bRes = true;
			try
			{
				// Delete all timers
				this.DeleteTimers();
				m_bContinueThread = false;

				m_MainThreadStopEvent.Set();

				// spool the thread to finish work
				bRes = m_MainThread.Join(5000);
				if (false == bRes)
				{
					// There is a need to kill The thread
					m_MainThread.Abort();
					Log4cplus.ERROR_LogMessage(
						string.Format("Error:Stop Thread timeout = {0} abort thread ", 5000));
					bRes = false;
				}

			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(string.Format("Exception: Occurred errCode {0}, System Description {1}",
														 Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return bRes;
		}
		/// <summary>
		/// Under the shared lock, stops and then disposes the report session, monitoring and
		/// inventory timers, with a zero-length sleep before each disposal to yield the CPU. If the
		/// classic timers were never created, the first Change throws on the null field, the
		/// remaining timers are skipped and false is returned.
		/// </summary>
		private bool DeleteTimers()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			bool bRes = true;
			try
			{
				lock (m_pSynchronizationObject)
				{
					// Change the Period to prevent another actions before deletion
					this.m_ReportSessionTimer.Change(Timeout.Infinite, Timeout.Infinite);
					// Time to complete in other threads
					Thread.Sleep(0);
					// Delete the timer
					this.m_ReportSessionTimer.Dispose();

					// Change the Period to prevent another actions before deletion
					m_MonitoringTimer.Change(Timeout.Infinite, Timeout.Infinite);
					// Time to complete in other threads
					Thread.Sleep(0);
					// Delete the timer
					this.m_MonitoringTimer.Dispose();

					// Change the Period to prevent another action before deletion
					this.m_InventoryTimer.Change(Timeout.Infinite, Timeout.Infinite);
					// Time to complete in other threads
					Thread.Sleep(0);
					// Delete the timer
					this.m_InventoryTimer.Dispose();
				}
			}
			catch (Exception e)
			{
				Log4cplus.ERROR_LogMessage(
					string.Format("Exception: Occurred errCode {0}, System Description {1}",
								  Marshal.GetLastWin32Error(), e.Message));
				bRes = false;
			}

			Log4cplus.DEBUG_LogMessage("Leave");

			return bRes;
		}
		#endregion
		#region Getters and setters

		/// <summary>
		/// Setting this replaces only the field, which DeleteTimers disposes. ChangePeriodWrapper
		/// still reaches whatever timer is stored in m_TimerArr.
		/// </summary>
		public Timer MonitoringTimer
		{
			get { return m_MonitoringTimer; }
			set { m_MonitoringTimer = value; }
		}

		/// <summary>
		/// Setting this replaces only the field. The inventory slot in m_TimerArr keeps its
		/// previous timer.
		/// </summary>
		public Timer InventoryTimer
		{
			get { return m_InventoryTimer; }
			set { m_InventoryTimer = value; }
		}
		/// <summary>
		/// Exposes the array itself, so callers can read or replace the slots that
		/// ChangePeriodWrapper uses.
		/// </summary>
		public Timer[] TimerArr
		{
			get { return m_TimerArr; }
			set { m_TimerArr = value; }
		}

		#endregion

	}
}
