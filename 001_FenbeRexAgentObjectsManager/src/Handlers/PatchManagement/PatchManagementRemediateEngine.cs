/*
 * Runs patch remediation on a background worker. Callers put remediate tasks on a normal or a
 * high-priority queue, and the worker thread started by Start drains them in batches. For each
 * batch it prepares the patch management engine and makes sure a missing-patch scan exists. It
 * then installs each task on a short-lived thread, after matching it against the last saved scan
 * result, and reports every outcome to the server as serialized XML. When a batch ends by emptying
 * its queues or by using up its time budget, it marks a reboot as owed and activates the reboot
 * policy; CheckRebootOwe and ReceivedRebootSetting adjust that state. Init must run before Start,
 * and one shared lock object guards the queues and reboot state across the caller, worker and
 * install threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using FenbeRex.ZendaNex.Error;
using System.IO;
using FenbeRex.ZendaNex.UnmanagedInterface;
using System.Xml.Serialization;
using FenbeRex.ZendaNex.AgentConfiguration;
using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementInstallation;
using FenbeRex.AgentObjectsManager.ObjectManagerHelper;
using FenbeRex.BelveRex;
using FenbeRex.AgentObjectsManager.FenbeRexHandlers;
using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.RebootHandling;
using FenbeRex.AgentObjectsManager.Helpers;
using System.Reflection;
using System.Runtime.InteropServices;
using FenbeRex.AgentObjectsManager.MachineID;
using FenbeRex.BelveRex.UnmanagedInterface;
using System.Xml;
using FenbeRex.ZendaNex.Heplers;
using FenbeRex.AgentObjectsManager.Handlers.PatchManagement.PatchManagementScheduler;
namespace FenbeRex.AgentObjectsManager.Handlers.PatchManagement
{

	/// <summary>
	/// Owns one long-lived worker thread and two task queues. Callers on other threads refill the
	/// queues while the worker drains them, so every queue access in this class goes through
	/// RemediateSyncOperationsObject.
	/// </summary>
	internal class PatchManagementRemediateEngine
	{
		public delegate Error RefreshRemediateTasksDelegate(TimeSpan tsMaxOperationDurationTime, DateTime PreviousPolicyTime);

		/// <summary>
		/// Passed to SystemHelper.GetLastBootTime in CheckRebootOwe. The text that call produces is
		/// read back with DateTime.TryParse and DateTime.Parse, so its layout must stay parseable
		/// under the current culture.
		/// </summary>
		protected const string REBOOT_TIME_FORMAT_FOR_PATCH_MANAGEMENT = "{0:0000}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}.{6:000}"; // {year}/{Month}/{Day} {Hour}:{Minute}:{Second}.{Millisecond} "2013/07/22 12:28:09.961"


		protected Thread m_RemediateThread;
		/// <summary>
		/// Auto-reset, so each Set releases only one waiting call. Run, RunMissingPatchScan and
		/// RunRemediateOperation all wait on it, and GetServerLogID hands it to the server log
		/// helper as well.
		/// </summary>
		protected AutoResetEvent m_StopEvent;
		/// <summary>
		/// Set by StartNewRemediateOperation and ReplaceOldPatchesWithFreshOnes to wake Run. The
		/// completion event below is set by the per-task install thread in its finally block, once
		/// for each task.
		/// </summary>
		protected AutoResetEvent m_NewRemediateTaskEvent;
		protected AutoResetEvent m_CompletionRemediateOperationEvent;
		/// <summary>
		/// Cleared by Stop, by a stop event caught in Run or RunMissingPatchScan, and by
		/// HandleStopEvent. The loops in Run and MainRemediateTasks continue only while it is true,
		/// and StartNewRemediateOperation queues nothing while it is false.
		/// </summary>
		protected bool m_bIsThreadOnLine;

		/// <summary>
		/// Normal-priority queue. MainRemediateTasks takes from it only when the high-priority
		/// queue is empty. DisableScheduleRemediateQueue clears it, and so does every reboot-policy
		/// path that calls that method.
		/// </summary>
		protected Queue<RemediateTaskInformation> m_pRemediateTaskList;
		protected Queue<RemediateTaskInformation> m_HighPriorityRemediateTaskList;

		protected PatchManagementInstallationEngine m_pPatchManagementInstallationEngine;

		/// <summary>
		/// A TimeSpan of -1 ms marks an unlimited operation. MainRemediateTasks skips its
		/// time-budget check when m_MaxOperationDuration equals this value.
		/// StartNewRemediateOperation lets -1 through and rejects every other value of zero or
		/// below.
		/// </summary>
		protected TimeSpan m_DisablePeriodic = new TimeSpan(0, 0, 0, 0, -1);
		/// <summary>
		/// Written by StartNewRemediateOperation on the caller's thread. The worker reads it as the
		/// batch time budget and as the scan duration in RunMissingPatchScan. A refresh through
		/// ReplaceOldPatchesWithFreshOnes leaves it unchanged.
		/// </summary>
		protected TimeSpan m_MaxOperationDuration;
		protected object m_pRemediateSyncOperationsObject;
		protected string m_szServerLogID;
		protected Handler m_pTagetHandle;
		protected string m_szHandleName;
		protected ServerLogHelper m_pGetServerLogIDHelper;


		/// <summary>
		/// True from the start to the end of InvokeRemediateTasks. ApplyRemediatePatches reads it
		/// to choose between starting a new operation and swapping the queue contents of the
		/// running one.
		/// </summary>
		protected bool m_IsRemediateTasksInProcessing;
		protected string m_szScheduleUserName;
		protected PatchScanEngine m_pPatchScanEngine;
		/// <summary>
		/// Private copy made by ReceivedRebootSetting and read by the ApplyRebootMachinePolicy
		/// calls in MainRemediateTasks. Both sides hold LockRebootNewObjectModification while they
		/// touch it.
		/// </summary>
		protected setPatchRebootSetting m_pPatchRebootSetting;

		private object m_LockRebootNewObjectModification = new Object();

		public event RefreshRemediateTasksDelegate OnRefreshRemediateTasksCallBack;
		public PatchManagementRemediateEngine()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Log4cplus.DEBUG_LogMessage("Leave");
		}

		~PatchManagementRemediateEngine()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Log4cplus.DEBUG_LogMessage("Leave");
		}


		/// <summary>
		/// Must run before Start. It creates the worker thread object without starting it, the
		/// three events, both queues and the lock object. Exceptions are caught and returned in the
		/// Error instead of being thrown, so the caller has to check Success; after an exception,
		/// the fields after the failing step stay unset.
		/// </summary>
		public Error Init(PatchManagementInstallationEngine a_pPatchManagementInstallationEngine, PatchScanEngine a_pPatchScanEngine)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();

			try
			{
				this.m_pPatchManagementInstallationEngine = a_pPatchManagementInstallationEngine;
				this.m_RemediateThread = new Thread(Run);
				this.m_StopEvent = new AutoResetEvent(false);
				this.m_NewRemediateTaskEvent = new AutoResetEvent(false);
				this.m_CompletionRemediateOperationEvent = new AutoResetEvent(false);

				this.m_bIsThreadOnLine = false;
				this.m_pRemediateSyncOperationsObject = new object();

				this.m_pRemediateTaskList = new Queue<RemediateTaskInformation>();
				m_HighPriorityRemediateTaskList = new Queue<RemediateTaskInformation>();
				m_szServerLogID = null;
				this.m_pGetServerLogIDHelper = new ServerLogHelper();

				this.m_pPatchScanEngine = a_pPatchScanEngine;
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Start the Remediate thread
		/// </summary>
		/// <returns></returns>
		public Error Start()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();

			try
			{
				// The flag is set before the thread starts, so the Run loop sees it as true on its
				// first check. A Thread object can be started only once. Calling Start again after
				// Stop therefore throws, and the failure comes back in the Error unless Init has
				// built a new thread.
				if ((m_bIsThreadOnLine) == true)
				{
					Log4cplus.WARN_LogMessage("Thread already running");
				}
				else
				{
					m_bIsThreadOnLine = true;
					m_RemediateThread.Start();

				}
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Stop the Remediate thread
		/// </summary>
		/// <returns></returns>
		public Error Stop()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();

			try
			{
				// Clearing the flag before signalling means whichever loop wakes next exits. The
				// join waits up to one second; after that the thread is aborted, even if it is in
				// the middle of a batch.
				m_bIsThreadOnLine = false;
				m_StopEvent.Set();
				if (false == m_RemediateThread.Join(1000))
				{
					Log4cplus.ERROR_LogMessage("Thread not responds to stop event, call abort");
					m_RemediateThread.Abort();
				}

			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Entry point for a new set of tasks. A null or empty array changes nothing and returns
		/// success. When no batch is running, StartNewRemediateOperation replaces the chosen queue
		/// and wakes the worker. When a batch is running, ReplaceOldPatchesWithFreshOnes swaps the
		/// chosen queue contents so the running loop picks them up, and the handler, handler name
		/// and period keep their earlier values.
		/// </summary>
		public Error ApplyRemediatePatches(bool a_bUpdateHighPriorityRemediatePatches, Handler a_pTagetHandle, string a_szHandleName, RemediateTaskInformation[] a_pRemediateTaskInformation, TimeSpan a_pPeriodTime)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			bool bIsRemediateTasksInProcessing = false;
			try
			{
				if ((null == a_pRemediateTaskInformation) || (0 == a_pRemediateTaskInformation.Length))
				{
					Log4cplus.DEBUG_LogMessage("No Remediate task received");
				}
				else
				{
					lock (this.RemediateSyncOperationsObject)
					{
						// The flag is read under the lock, but the decision is made outside it. A
						// batch that finishes in between still picks up the fresh tasks, because
						// swapping them into the queue also wakes the worker.
						bIsRemediateTasksInProcessing = m_IsRemediateTasksInProcessing;
					}

					if (false == bIsRemediateTasksInProcessing)
					{
						pError = StartNewRemediateOperation(a_bUpdateHighPriorityRemediatePatches, a_pTagetHandle, a_szHandleName, a_pRemediateTaskInformation, a_pPeriodTime);
						if (false == pError.Success)
						{
							Log4cplus.ERROR_LogMessage("Failed to start new remediate operation");
						}
					}
					else
					{
						pError = ReplaceOldPatchesWithFreshOnes(a_bUpdateHighPriorityRemediatePatches, a_pRemediateTaskInformation);
						if (false == pError.Success)
						{
							Log4cplus.ERROR_LogMessage("Failed to refreshing remediate patches queue");
						}
					}
				}
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Stores the handler and name that SendRemediateReportToServer uses later, then fetches a
		/// server log ID. Only while the worker is online does it validate the period, remove
		/// pending reboot timers unless a reboot is owed, and replace the selected queue. Every
		/// early exit jumps to CLEAR_RESOURCES and returns the Error as it stands, so a rejected
		/// period returns success with nothing queued.
		/// </summary>
		protected Error StartNewRemediateOperation(bool a_bUpdateHighPriorityRemediatePatches, Handler a_pTagetHandle, string a_szHandleName, RemediateTaskInformation[] a_pRemediateTaskInformation, TimeSpan a_pPeriodTime)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			DateTime pStartRemediateWorkTime = DateTime.Now;
			this.m_pTagetHandle = a_pTagetHandle;
			this.m_szHandleName = a_szHandleName;
			Queue<RemediateTaskInformation> pRemediateTaskList = null;

			try
			{
				// The log ID has to exist before any task runs, because every report built in
				// SendRemediateReportToServer copies m_pGetServerLogIDHelper.ServerLogID.
				pError = GetServerLogID(a_pTagetHandle, a_szHandleName);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to get server log id");
					goto CLEAR_RESOURCES;
				}

				if (m_bIsThreadOnLine)
				{
					m_MaxOperationDuration = a_pPeriodTime;

					// Example: a period of -1 ms passes as unlimited. A period of 0 ms or -5000 ms
					// is rejected. A period of 7,200,000 ms (two hours) is accepted and becomes
					// the budget that MainRemediateTasks checks.
					if ((this.m_MaxOperationDuration.TotalMilliseconds != -1) && (m_MaxOperationDuration.TotalMilliseconds <= 0))
					{
						Log4cplus.INFO_LogMessage(String.Format("The End Time not possible value abort Remediate operation , Start Time {0}, Max Operation duration time in milliseconds {1}", pStartRemediateWorkTime, m_MaxOperationDuration.Milliseconds));
						goto CLEAR_RESOURCES;
					}

					if (a_bUpdateHighPriorityRemediatePatches == true)
					{
						pRemediateTaskList = m_HighPriorityRemediateTaskList;
					}
					else
					{
						pRemediateTaskList = m_pRemediateTaskList;
					}
					lock (this.RemediateSyncOperationsObject)
					{

						// When no reboot is owed, leftover reboot and reboot-notification timers
						// are removed before the new batch is queued; when a reboot is owed they
						// stay in place. If either removal fails, the queue is left untouched and
						// the worker is not woken.
						if (false == CSingleton<PatchMgmtRebootSettingImp>.CreateInstance().OweReboot)
						{
							PatchMgmtTimerManger pPatchMgmtTimerManger = CSingleton<PatchMgmtTimerManger>.CreateInstance();
							pError = pPatchMgmtTimerManger.RemoveAllTimerInPack(ePatchMgmtOperationType.PATCH_MGMT_REBOOT_OPERATION);
							if (false == pError.Success)
							{
								Log4cplus.ERROR_LogMessage("Failed in remove reboot timer");
								goto CLEAR_RESOURCES;
							}
							pError = pPatchMgmtTimerManger.RemoveAllTimerInPack(ePatchMgmtOperationType.PATCH_MGMT_REBOOT_NOTIFICATION);
							if (false == pError.Success)
							{
								Log4cplus.ERROR_LogMessage("Failed in remove reboot notification timer");
								goto CLEAR_RESOURCES;
							}
						}

						// Clearing and then enqueuing replaces the queue rather than adding to it:
						// tasks still waiting from an earlier request on the same queue are
						// dropped. Doing both under the lock keeps MainRemediateTasks from
						// dequeuing from a half-filled queue.
						pRemediateTaskList.Clear();


						foreach (RemediateTaskInformation item in a_pRemediateTaskInformation)
						{
							pRemediateTaskList.Enqueue(item);
						}
					}

					// Set after the lock is released. Run wakes on it and calls
					// InvokeRemediateTasks.
					m_NewRemediateTaskEvent.Set();
				}

			CLEAR_RESOURCES:
				;
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}


		/// <summary>
		/// Runs while a batch is in progress. It does the same clear-and-enqueue replacement as
		/// StartNewRemediateOperation, without fetching a log ID, validating the period or touching
		/// reboot timers.
		/// </summary>
		protected Error ReplaceOldPatchesWithFreshOnes(bool a_bUpdateHighPriorityRemediatePatches, RemediateTaskInformation[] a_pRemediateTaskInformation)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			Queue<RemediateTaskInformation> pRemediateTaskList = null;

			try
			{
				if (a_bUpdateHighPriorityRemediatePatches == true)
				{
					pRemediateTaskList = m_HighPriorityRemediateTaskList;
				}
				else
				{
					pRemediateTaskList = m_pRemediateTaskList;
				}

				lock (this.RemediateSyncOperationsObject)
				{
					Log4cplus.INFO_LogMessage(String.Format("New remediate patches received in the refreshed response: {0}", a_pRemediateTaskInformation.Length));
					pRemediateTaskList.Clear();
					foreach (RemediateTaskInformation item in a_pRemediateTaskInformation)
					{
						pRemediateTaskList.Enqueue(item);
					}
					// Wake the worker in case the running batch has already found both queues empty.
					m_NewRemediateTaskEvent.Set();
				}

			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Re-initialises the shared helper with the target handler, the name and the stop event
		/// for every new operation, then asks it for the ID under the "patchinfo" key.
		/// MainRemediateTasks disposes this helper when a batch ends, so this step comes before
		/// every batch that reports through it.
		/// </summary>
		protected Error GetServerLogID(Handler a_pTagetHandle, string a_szHandleName)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();

			try
			{
				pError = this.m_pGetServerLogIDHelper.Init(a_pTagetHandle, a_szHandleName, this.m_StopEvent);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to initialized server log id helper");
					goto CLEAR_RESOURCES;
				}

				pError = m_pGetServerLogIDHelper.GetServerLogID("patchinfo");
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to get server log id");
				}
			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Treats any non-empty LastPatchScanTime value in the PatchManagementHandler section as
		/// proof that a scan has run; the value itself is not parsed. If the config read fails, the
		/// error is returned with the flag false, and InvokeRemediateTasks then stops the batch.
		/// </summary>
		protected Error WasScanRunBefore(ref bool a_bIsScanWasRunning)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			string szLastScanTime = null;
			try
			{
				a_bIsScanWasRunning = false;

				pError = ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "PatchManagementHandler", "LastPatchScanTime", ref szLastScanTime);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to get last scan date in config file");
					goto CLEAR_RESOURCES;
				}

				if (false == String.IsNullOrEmpty(szLastScanTime))
				{
					a_bIsScanWasRunning = true;
					Log4cplus.INFO_LogMessage(" The Agent already was run scan");
					goto CLEAR_RESOURCES;
				}

				Log4cplus.INFO_LogMessage("The Agent did not run any missing patches scan" + '\n' + "Therefore agent need to perform scan operation before remediate operation");
				a_bIsScanWasRunning = false;
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Hands a scan command carrying its own wait event to the scan engine, then blocks until
		/// that event or the stop event fires. The scan duration is the batch's
		/// m_MaxOperationDuration. If the scan cannot be queued or reports failure, every queued
		/// task is drained and reported to the server as failed, so the batch has nothing left to
		/// install.
		/// </summary>
		protected Error RunMissingPatchScan(TimeSpan a_ScanTimeFrame)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			PatchManagementScanObjectCommand pPatchManagementScanObjectCommand = null;
			AutoResetEvent pWaitEvent = null;
			int iWaitResult = 0;

			try
			{
				pWaitEvent = new AutoResetEvent(false);
				pPatchManagementScanObjectCommand = new PatchManagementScanObjectCommand();
				pPatchManagementScanObjectCommand.tsScanDuration = a_ScanTimeFrame;
				pPatchManagementScanObjectCommand.UnInitializedPatchManagement = false;
				pPatchManagementScanObjectCommand.CustomCompletedWaitEvent = pWaitEvent;

				pError = this.m_pPatchScanEngine.InsertQNewScanMessage(pPatchManagementScanObjectCommand);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to start scan missing patches");
					SendMissingScanErrorforAllRemediateTasks("Can not perform remediate patch without scan");
					goto CLEAR_RESOURCES;
				}

				// Int32.MaxValue milliseconds is about 24.8 days, so in practice this wait has no
				// limit. Index 0 is the stop event and index 1 is the scan completion event.
				iWaitResult = WaitHandle.WaitAny(new WaitHandle[] { m_StopEvent, pWaitEvent }, Int32.MaxValue);

				switch (iWaitResult)
				{
					case 0: //call for stop the Remediate thread
						{
							// Because this wait consumed the auto-reset stop event, Run will not
							// see it. The flag is cleared here so the Run and batch loops still
							// end.
							m_bIsThreadOnLine = false;
							pError.SetError(0, "Stop event occurred");
							Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
							break;
						}
					case 1: //Remediate thread operation finished
						{
							Log4cplus.INFO_LogMessage("Scan completed");
							break;
						}
					default: //Something invalid occurred !!
						{
							pError.SetError(0, "Wait Time of occurred");
							break;
						}
				}

				// The scan result is read only while the thread is still online. After a stop, the
				// stop error set above is what gets returned.
				if ((true == m_bIsThreadOnLine) && (!pPatchManagementScanObjectCommand.CustomScanResult.Success))
				{
					pError = pPatchManagementScanObjectCommand.CustomScanResult;
					SendMissingScanErrorforAllRemediateTasks("Can not perform remediate patch without scan");
				}
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Worker loop. The 30-second timeout lets it re-check m_bIsThreadOnLine even when no event
		/// arrives; a timeout matches neither case and simply loops again. Exceptions are logged
		/// and the loop continues, so one failed batch does not end the thread.
		/// </summary>
		protected void Run()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();

			WaitHandle[] arrWaitObjects = new WaitHandle[] { m_StopEvent, m_NewRemediateTaskEvent };
			int iResultOfWait = 0;

			do
			{
				try
				{
					iResultOfWait = WaitHandle.WaitAny(arrWaitObjects, (30 * 1000));
					switch (iResultOfWait)
					{
						case 0:
							{
								m_bIsThreadOnLine = false;
								Log4cplus.INFO_LogMessage("Stop event occurred");
								break;
							}
						case 1:
							{
								// InvokeRemediateTasks returns only after the queues are drained,
								// the time budget is used up or a stop is seen. Batches therefore
								// never overlap on this thread.
								pError = InvokeRemediateTasks();
								if (false == pError.Success)
								{
									Log4cplus.ERROR_LogMessage("Failed to invoke remediate tasks");
								}
								break;
							}
					}
				}
				catch (Exception pException)
				{

					pError.SetError(pException);
					Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
				}
			} while (m_bIsThreadOnLine);
			Log4cplus.DEBUG_LogMessage("Leave");
		}

		/// <summary>
		/// Prepares the patch engine and runs one batch. It queues an install of the patch
		/// management agent, initialises its interface, chooses its server address, makes sure a
		/// scan exists (running one if needed) and then calls MainRemediateTasks. Each step depends
		/// on the one before, so any failure jumps to the end. The finally block clears the
		/// in-progress flag on every exit, including the gotos, because leaving a try always runs
		/// it.
		/// </summary>
		protected Error InvokeRemediateTasks()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			bool bIsScanWasRunning = false;
			bool bSetPLandetroProxy = false;
			try
			{
				lock (this.RemediateSyncOperationsObject)
				{
					m_IsRemediateTasksInProcessing = true;
				}

				pError = this.m_pPatchManagementInstallationEngine.EnqueueCommand(PatchManagementInstallationInfo.eCommandType.eInstallPatchManagement, true, bSetPLandetroProxy);

				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed install patch management agent");
					goto CLEAR_RESOURCES;
				}

				pError = this.m_pPatchManagementInstallationEngine.InitPatchManagementInterface();
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed init patch management com interface");
					goto CLEAR_RESOURCES;
				}

				pError = this.m_pPatchManagementInstallationEngine.DecideAndSetPLandetroAddress();
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage(String.Format("Failed to set pgfi address"));
					// Failing to set the address drains both queues and reports every task as
					// failed with this error text. Those tasks are therefore not retried on the
					// next wake-up.
					SendMissingScanErrorforAllRemediateTasks(pError.BuildErrorReport());
					goto CLEAR_RESOURCES;
				}


				pError = WasScanRunBefore(ref bIsScanWasRunning);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to check if scan was running");
					goto CLEAR_RESOURCES;
				}

				if (false == bIsScanWasRunning)
				{
					// The scan gets the same budget as the batch. Scan time is not counted against
					// the install budget, because the clock in MainRemediateTasks starts only when
					// that method is entered.
					pError = RunMissingPatchScan(m_MaxOperationDuration);
					if (false == pError.Success)
					{
						Log4cplus.ERROR_LogMessage("Failed to run missing patch scan");
						goto CLEAR_RESOURCES;
					}
					bIsScanWasRunning = true;
				}

				if (false == bIsScanWasRunning)
				{
					Log4cplus.ERROR_LogMessage(String.Format("Error: Patch management, Unable to perform remediate, scan patches need to run first"));
					goto CLEAR_RESOURCES;
				}

				Log4cplus.INFO_LogMessage("Starting Patches installation");
				pError = MainRemediateTasks();
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to run remediate tasks");
				}
				Log4cplus.INFO_LogMessage("Finish Patches installation");
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}
			finally
			{
				lock (this.RemediateSyncOperationsObject)
				{
					m_IsRemediateTasksInProcessing = false;
				}
			}


		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Drains the two queues one task at a time, taking from the high-priority queue first. The
		/// check and the dequeue happen under the lock, but each install runs outside it, so fresh
		/// tasks can be swapped in meanwhile. The batch ends when both queues are empty or the time
		/// budget is used up, and both of those endings apply the reboot policy. It also ends when
		/// m_bIsThreadOnLine turns false, which skips the policy. The server log helper is disposed
		/// on every exit.
		/// </summary>
		protected Error MainRemediateTasks()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			RemediateTaskInformation pRemediateTask = null;
			DateTime pStartWorkLoop = DateTime.Now;
			TimeSpan pWorkingTime;
			bool bIsHighPriority = false;

			do
			{
				try
				{
					pRemediateTask = null;
					lock (this.RemediateSyncOperationsObject)
					{
						if ((0 == m_pRemediateTaskList.Count) && (0 == m_HighPriorityRemediateTaskList.Count))
						{
							// Tasks refreshed during this batch were already processed, so a
							// pending wake-up for them is dropped here.
							m_NewRemediateTaskEvent.Reset();
							lock (LockRebootNewObjectModification)
							{
								// Applying the policy sets OweReboot and clears the normal queue,
								// so the next operation sees a reboot as owed. The reboot lock
								// keeps ReceivedRebootSetting from replacing m_pPatchRebootSetting
								// while the policy reads it.
								pError = ApplyRebootMachinePolicy(m_pPatchRebootSetting);
								if (false == pError.Success)
								{
									Log4cplus.ERROR_LogMessage("Failed to apply reboot machine policy");
								}
							}
							break;
						}
						if (m_HighPriorityRemediateTaskList.Count > 0)
						{
							pRemediateTask = m_HighPriorityRemediateTaskList.Dequeue();
							bIsHighPriority = true;
						}
						else
						{
							pRemediateTask = m_pRemediateTaskList.Dequeue();
							bIsHighPriority = false;
						}
					}

					pWorkingTime = DateTime.Now - pStartWorkLoop;

					// The budget is measured from entry to this method and is checked after each
					// dequeue. Example: with a two-hour budget and 2h05m elapsed, the next normal
					// task ends the batch, while high-priority tasks are exempt and keep running.
					// When the duration equals m_DisablePeriodic, there is no limit.
					if ((m_MaxOperationDuration != m_DisablePeriodic) && (pWorkingTime.TotalMilliseconds >= m_MaxOperationDuration.TotalMilliseconds) && (!bIsHighPriority))
					{
						Log4cplus.INFO_LogMessage("Remediate Time frame over, Finishes The remediate task");
						
						lock (LockRebootNewObjectModification)
						{
							pError = ApplyRebootMachinePolicy(m_pPatchRebootSetting);
							if (false == pError.Success)
							{
								Log4cplus.ERROR_LogMessage("Failed in apply reboot machine police");
							}
						}
						break;
					}


					// A failed task is logged and its error reset, so the loop moves on to the
					// next task and one failure does not end the batch.
					pError = RunRemediateTask(pRemediateTask);
					if (false == pError.Success)
					{
						Log4cplus.ERROR_LogMessage(String.Format("Failed to install patch {0}", pRemediateTask.PatchName));

						pError.Reset();
					}
				}
				catch (Exception pException)
				{

					pError.SetError(pException);
					Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
				}
			} while (m_bIsThreadOnLine);

			pWorkingTime = DateTime.Now - pStartWorkLoop;

			Log4cplus.INFO_LogMessage(String.Format("Info: Patch management, Remediate patches Completed, Total Work Time: {0:00}:{1:00}:{2:00}", pWorkingTime.Hours, pWorkingTime.Minutes, pWorkingTime.Seconds));

			m_pGetServerLogIDHelper.Dispose();

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Looks the task up in the last scan result, which can overwrite its FileDigest, and then
		/// installs it. If the lookup fails, the install is skipped and no report goes to the
		/// server for that task; the outcome is only logged, either as an error or as a persistent
		/// success entry.
		/// </summary>
		protected Error RunRemediateTask(RemediateTaskInformation a_pRemediateTask)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();

			eFileDigestState eFileDigestState = eFileDigestState.eFileDigestNotFound;

			try
			{
				//
				// First check if the file digest in the task is located in last scan result
				//

				pError = ExtractFileDigestFromLastScanFile(a_pRemediateTask, ref eFileDigestState);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to extract file digest from last scan file");
				}
				else
				{
					pError = RunRemediateOperation(a_pRemediateTask, eFileDigestState);
					if (false == pError.Success)
					{
						Log4cplus.ERROR_LogMessage(String.Format("Failed to install patch {0}", a_pRemediateTask.PatchName));
					}
				}

			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			if (false == pError.Success)
			{
				Log4cplus.ERROR_LogMessage(String.Format("{0}_Install_patch:" + '\r' + "The patch installation failed:" + '\r' + "Patch name:{1}" + '\r' + "{2}", "Support_PatchManagement", a_pRemediateTask.FileDigestTitle, pError.BuildErrorReport()));
			}
			else
			{
				Log4cplus.Persistent_LogMessage(String.Format("{0}_Install_patch:" + '\r' + "The patch installation have been completed Successfully:" + '\r' + "Patch name:{1}", "Support_PatchManagement", a_pRemediateTask.FileDigestTitle));
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// The three-slot array is shared with the install thread: slot 0 carries the file digest
		/// in, and slot 1 (success flag) and slot 2 (reason) carry the result back. The caller
		/// blocks until the thread signals completion or a stop arrives. A digest not found in the
		/// last scan skips the thread and reports failure at once; start and end are both taken at
		/// method entry, so the reported duration is close to zero.
		/// </summary>
		protected Error RunRemediateOperation(RemediateTaskInformation a_pRemediateTask, eFileDigestState a_eFileDigestState)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			WaitHandle[] arrSyncWaitEvents = new WaitHandle[] { m_StopEvent, m_CompletionRemediateOperationEvent };
			Thread pRemediateOperationThread = null;
			int iSyncEventWaitResult = 0;
			object[] arrParameters = null;
			DateTime pStartRemediateOperation = DateTime.Now;
			DateTime pEndtRemediateOperation = DateTime.Now;

			try
			{
				arrParameters = new object[3];
				arrParameters[0] = a_pRemediateTask.FileDigest;
				arrParameters[1] = true;
				arrParameters[2] = string.Empty;

				if (a_eFileDigestState == eFileDigestState.eFileDigestNotFound)
				{
					pError.SetError(0, "Failed to install patch because it not been found in the last scan result, sending error string to Fenberex Server");
					Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
					arrParameters[1] = false;
					HandlePostRemediateOperation(arrParameters, a_pRemediateTask, pStartRemediateOperation, pEndtRemediateOperation, a_eFileDigestState);
					goto CLEAR_RESOURCES;
				}
				Log4cplus.Persistent_LogMessage(string.Format("Start instal patch:" + '\n' + "Title: {0}" + '\n' + "File digest: {1}", a_pRemediateTask.FileDigestTitle, a_pRemediateTask.FileDigest));

				pRemediateOperationThread = new Thread(RemediateOperationThread);
				pStartRemediateOperation = DateTime.Now;
				pRemediateOperationThread.Start(arrParameters);

				// The array is read only after this wait returns through the completion event. The
				// thread sets that event after writing slots 1 and 2, so the values read here are
				// the final ones.
				iSyncEventWaitResult = WaitHandle.WaitAny(arrSyncWaitEvents, Int32.MaxValue);

				pEndtRemediateOperation = DateTime.Now;

				switch (iSyncEventWaitResult)
				{
					case 0: //call for stop the Remediate thread
						{
							// On a stop, no report is sent for this task. HandleStopEvent shuts
							// the installation engine down, and the batch loop exits because the
							// flag has been cleared.
							pError = HandleStopEvent(pRemediateOperationThread);
							break;
						}
					case 1: //Remediate thread operation finished
						{
							pError = HandlePostRemediateOperation(arrParameters, a_pRemediateTask, pStartRemediateOperation, pEndtRemediateOperation, a_eFileDigestState);
							break;
						}
				}

				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage(String.Format("Failed to Remediate patch {0}", a_pRemediateTask.PatchName));
				}
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}


		/// <summary>
		/// Turns the install outcome into the text sent to the server. On success the description
		/// is the reason string the install produced. On failure it is chosen by where the digest
		/// was found in the last scan, and the method returns a failed Error even though the report
		/// is still sent. The duration is sent in whole milliseconds, so a 90-second install gives
		/// 90000.
		/// </summary>
		protected Error HandlePostRemediateOperation(object[] a_pInputParmes, RemediateTaskInformation a_pRemediateTask, DateTime a_pStartRemediateOperation, DateTime a_pEndtRemediateOperation, eFileDigestState a_eFileDigestState)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			TimeSpan pWorkingTime;
			string szErrorReason = null;
			string szDescriptionReasonToSend = null;
			bool bIsPatchInstalledSuccessfully = false;

			try
			{
				bIsPatchInstalledSuccessfully = (bool)a_pInputParmes[1];
				szErrorReason = (string)a_pInputParmes[2];

				if (bIsPatchInstalledSuccessfully)
				{
					Log4cplus.INFO_LogMessage(String.Format("The Path {0} was successfully installed ready to send report to FenbeRex server", a_pRemediateTask.PatchName));
					szDescriptionReasonToSend = szErrorReason;
				}
				else
				{

					switch (a_eFileDigestState)
					{
						case eFileDigestState.eFileDigestNotFound:
							{
								szDescriptionReasonToSend = string.Format("Patch Installation Failed: The agent could not locate the patch , Patch Name {0}, Patch Title: {1}, Note that the data from the previous scan job may be out of date. Consider refresh scan", a_pRemediateTask.PatchName, a_pRemediateTask.FileDigestTitle);
								break;
							}
						case eFileDigestState.eFileDigestFoundInMissingList:
							{
								szDescriptionReasonToSend = string.Format("Patch Installation Failed: {0}", szErrorReason);
								break;
							}
						case eFileDigestState.eFileDigestFoundInInstalledList:
							{
								szDescriptionReasonToSend = string.Format("Patch Installation Failed: {0}, Station has indicated that patch Name {1}, Patch Title: {2}, has been marked as installed on this asset. Consider refresh scan ", szErrorReason, a_pRemediateTask.PatchName, a_pRemediateTask.FileDigestTitle);
								break;
							}
						default:
							{
								szErrorReason = string.Format("Unknown type of file digest state received {0}", Enum.GetName(typeof(eFileDigestState), a_eFileDigestState));
								break;
							}
					}

					pError.SetError(0, szErrorReason);
					Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
				}

				Log4cplus.INFO_LogMessage(string.Format("Sending description To Fenberex server: {0}", szDescriptionReasonToSend));

				pWorkingTime = (a_pEndtRemediateOperation - a_pStartRemediateOperation);

				SendRemediateReportToServer(bIsPatchInstalledSuccessfully, a_pRemediateTask, szDescriptionReasonToSend, a_pStartRemediateOperation, (int)pWorkingTime.TotalMilliseconds);

				Log4cplus.Persistent_LogMessage(string.Format("The patch {0} install end with result: {1}", a_pRemediateTask.PatchName, szErrorReason));

			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}
		/// <summary>
		/// Clears the online flag so the batch and Run loops end, and disposes the installation
		/// engine. It then waits up to one second for the install thread and aborts the thread if
		/// it is still running.
		/// </summary>
		protected Error HandleStopEvent(Thread a_pRemediateOperationThread)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();

			try
			{
				m_bIsThreadOnLine = false;
				m_pPatchManagementInstallationEngine.Dispose();

				if (false == a_pRemediateOperationThread.Join(1000))
				{
					Log4cplus.WARN_LogMessage(string.Format("Remediate operation thread state {0}. Need to be abort", Enum.GetName(typeof(ThreadState), a_pRemediateOperationThread.ThreadState)));
					a_pRemediateOperationThread.Abort();
				}
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;

		}

		/// <summary>
		/// Runs on its own thread for each task. It tries the install once. Only when that attempt
		/// reports failure while the agent is set to a proxy and downloading from the internet is
		/// allowed does it switch the agent to its default server and try once more. On every exit,
		/// the finally block writes the outcome into the shared array and signals completion, which
		/// releases the wait in RunRemediateOperation.
		/// </summary>
		protected void RemediateOperationThread(object a_pInputObject)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			object[] arrParamters = (object[])a_pInputObject;
			string szFileDigest;
			string szErrorReason = null;
			bool bRemediationSuccess = false;




			try
			{
				szFileDigest = (String)arrParamters[0];

				Log4cplus.INFO_LogMessage(String.Format("Start to install patch ID:{0}", szFileDigest));

				pError = RemediatePatch(szFileDigest, ref bRemediationSuccess, ref szErrorReason);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage(String.Format("Failed to Remediate Patch {0}", szFileDigest));
					szErrorReason = pError.BuildErrorReport();
					bRemediationSuccess = false;
				}
				if ((true == pError.Success) && (bRemediationSuccess != false))
				{ //Finish with success no need for fall spare plan

					Log4cplus.INFO_LogMessage("Remediate Patch was  Successfully installed");
				}
				else if ((!pError.Success) || ((bRemediationSuccess == false) && (!m_pPatchManagementInstallationEngine.IsLandetroAgentSetToProxy)))
				{ //Fail to remediate and it the spare plan (cloud server)
					Log4cplus.INFO_LogMessage("Remediate Patch was failed using  landetro cloud server");
				}
				else if ((!pError.Success) || ((bRemediationSuccess == false) && (!m_pPatchManagementInstallationEngine.DownloadPatchesFromInternet)))
				{ //The agent set to proxy and failed to download the patch "see policy"
					Log4cplus.ERROR_LogMessage("Remediate Patch was failed using patch management proxy server" + '\n' + "The Agent can not direct connection to LANDETRO cloud server");
				}
				else
				{

					Log4cplus.INFO_LogMessage("Remediate Patch was failed using  LANDETRO proxy server, Try to Remediate the patch using  FGI cloud server");

					pError = m_pPatchManagementInstallationEngine.SetLandetroAgentToDefaultServer();
					if (false == pError.Success)
					{
						Log4cplus.ERROR_LogMessage("Failed to set landetro agent to default server");
						// Jumping out of the try still runs the finally block, so the failure from
						// the first attempt is what gets reported.
						goto SEND_MSG_AND_QUIT;
					}

					// The outputs are reset before the retry, so the reported result comes only
					// from the second attempt.
					szErrorReason = string.Empty;
					bRemediationSuccess = false;

					pError = RemediatePatch(szFileDigest, ref bRemediationSuccess, ref szErrorReason);
					if (false == pError.Success)
					{
						Log4cplus.ERROR_LogMessage(String.Format("Failed to Remediate Patch {0}", szFileDigest));
						szErrorReason = pError.BuildErrorReport();
						bRemediationSuccess = false;
					}
				}
			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
				szErrorReason = pError.BuildErrorReport();
				arrParamters[1] = false;
			}
			finally
			{
				try
				{
					arrParamters[1] = bRemediationSuccess;
					arrParamters[2] = szErrorReason;
					m_CompletionRemediateOperationEvent.Set();
				}
				catch (Exception pException)
				{
					Log4cplus.ERROR_LogMessage(string.Format("Exception Occurred, System Error {0}, System Description {1}", Marshal.GetLastWin32Error(), pException.Message));
				}
			}

		SEND_MSG_AND_QUIT:
			Log4cplus.DEBUG_LogMessage("Leave");
		}

		/// <summary>
		/// Installs one patch through the patch management interface and maps the returned state to
		/// a success flag and a reason text. Success and RebootRequired both count as installed. A
		/// state not named in the switch leaves both outputs as the caller set them.
		/// </summary>
		protected Error RemediatePatch(string a_szFileDigest, ref bool a_bIsPatchSuccessfullyInstalled, ref string a_ErrorReason)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			PatchManagementInterface.ePatchState ePatchState = PatchManagementInterface.ePatchState.Success;
			bool bDisableRemediate = false;

			try
			{
				Log4cplus.INFO_LogMessage(String.Format("Start to remediate patch {0}", a_szFileDigest));

				// If the DisableRemediate setting cannot be read, installing is treated as
				// disabled. When installing is disabled, the method returns success without
				// touching the outputs, so RemediateOperationThread keeps its initial false flag
				// and null reason.
				pError = ReadDisableRemediateFromConfig(ref bDisableRemediate);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to read \"DisableRemediate\" property");
					pError.Reset();
					bDisableRemediate = true; ;
				}

				if (true == bDisableRemediate)
				{
					Log4cplus.WARN_LogMessage("Reboot machine was disabled due to configuration setting");
					goto CLEAR_RESOURCES;
				}

				if (false == bDisableRemediate)
				{
					pError = m_pPatchManagementInstallationEngine.PatchManagementInterface.InstallPatch(a_szFileDigest, ref ePatchState);
				}
				// When the interface call itself fails, its error report becomes the reason and
				// the state value is not consulted.
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage(String.Format("Failed to Remediate Patch {0}", a_szFileDigest));
					a_bIsPatchSuccessfullyInstalled = false;
					a_ErrorReason = pError.BuildErrorReport();
					goto CLEAR_RESOURCES;
				}

				Log4cplus.INFO_LogMessage(String.Format("Remediate Patch {0}, Result: {1}", a_szFileDigest, Enum.GetName(typeof(PatchManagementInterface.ePatchState), ePatchState)));

				switch (ePatchState)
				{
					case PatchManagementInterface.ePatchState.Success:
					case PatchManagementInterface.ePatchState.RebootRequired:
						{
							a_ErrorReason = "Success";
							a_bIsPatchSuccessfullyInstalled = true;

							break;
						}

					case PatchManagementInterface.ePatchState.XmlCommandIsInvalid:
						{
							a_ErrorReason = "XML command is invalid. This is usually caused by client not passing the correct XML command";
							a_bIsPatchSuccessfullyInstalled = false;
							break;
						}
					case PatchManagementInterface.ePatchState.PatchDigestNotFoundInScanResults:
						{
							a_ErrorReason = "One of the patch digests passed for deployment was not found in the scan results";
							a_bIsPatchSuccessfullyInstalled = false;
							break;
						}
					case PatchManagementInterface.ePatchState.BadScanResultsDatabase:
						{
							a_ErrorReason = "Failure while reading the scan results database. This might be caused by client passing a non-existent patch";
							a_bIsPatchSuccessfullyInstalled = false;
							break;
						}
					case PatchManagementInterface.ePatchState.UnexpectedException:
						{
							a_ErrorReason = "Unexpected exception occurred";
							a_bIsPatchSuccessfullyInstalled = false;
							break;
						}
					case PatchManagementInterface.ePatchState.TimeoutExpired:
						{
							a_ErrorReason = "Remediation engine error (timeout expired while executing patches, default 6 hours)";
							a_bIsPatchSuccessfullyInstalled = false;
							break;
						}
				}

			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
				a_ErrorReason = pError.BuildErrorReport();
				a_bIsPatchSuccessfullyInstalled = false;
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Builds a patchInstallInfo record from the task, machine ID, account and server log ID.
		/// It serialises the record to indented UTF-8 XML in memory and passes the bytes to the
		/// target handler as a patch management report event, with GetServerResp false. Afterwards
		/// it stores the current time as the last remediate time, which CheckRebootOwe reads under
		/// the same LastRemediateTime name.
		/// </summary>
		protected Error SendRemediateReportToServer(bool a_bResult, RemediateTaskInformation a_pRemediateTaskInformation, string a_szDescription, DateTime a_pStartRemediateTime, int a_iWorkingTime)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			patchInstallInfo pPatchInstallInfo = null;
			IMachineID pMachineId = null;
			MemoryStream pMemoryStream = null;
			XmlSerializer pSerializer = new XmlSerializer(typeof(patchInstallInfo));
			XmlWriter pXmlWriter = null;
			XmlWriterSettings pXmlSettings = null;
			AgentConfig pAgentConfig = null;
			string szMessageToServer = null;

			Byte[] arrPayLoadData = null;

			Object HandleParameters = null;
			
			try
			{
				pPatchInstallInfo = new patchInstallInfo();
				pMachineId = CSingleton<RetrieveAssetIdFromServer>.CreateInstance();

				pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
				if (a_bResult == true)
				{
					szMessageToServer = string.Format("Info: Patch management, The Patch  was installed successfully.\r\nTitle: {0}\r\nFile digest: {1}", a_pRemediateTaskInformation.FileDigestTitle, a_pRemediateTaskInformation.FileDigest);
				}
				else
				{
					szMessageToServer = string.Format("Info: Patch management, The Patch  was installed failed. Description {0}.\r\nTitle: {1}\r\nFile digest: {2}", a_szDescription, a_pRemediateTaskInformation.FileDigestTitle, a_pRemediateTaskInformation.FileDigest);
				}

				// Scheduled tasks carry a start schedule time. Tasks without one are identified in
				// the log by their policy manual event ID instead. Both values are still copied
				// into the record below.
				if (!string.IsNullOrEmpty(a_pRemediateTaskInformation.StartScheduleDateTime))
				{
					szMessageToServer = szMessageToServer + String.Format("\r\nStart schedule date time {0}", a_pRemediateTaskInformation.StartScheduleDateTime);
				}
				else
				{
					szMessageToServer = szMessageToServer + String.Format("\r\nPolicy manual event id {0}", a_pRemediateTaskInformation.PolicyManualEventId);
				}
				Log4cplus.INFO_LogMessage(szMessageToServer);

				pPatchInstallInfo.assetId =  pMachineId.MachineID;
				pPatchInstallInfo.accountId = pAgentConfig.m_AgentCommunication.m_oAgentHttpConfig.Account;
				// The order is day, month, four-digit year, then 24-hour time, each part
				// zero-padded; for example, 9:05:03 PM is written 21:05:03.
				pPatchInstallInfo.installedDate = string.Format("{0:00}-{1:00}-{2:0000} {3:00}:{4:00}:{5:00}", a_pStartRemediateTime.Day, a_pStartRemediateTime.Month, a_pStartRemediateTime.Year, a_pStartRemediateTime.Hour, a_pStartRemediateTime.Minute, a_pStartRemediateTime.Second);
				pPatchInstallInfo.logId = m_pGetServerLogIDHelper.ServerLogID;
				pPatchInstallInfo.manualCommandId = a_pRemediateTaskInformation.ManualCommandId;
				pPatchInstallInfo.patchId = a_pRemediateTaskInformation.PatchId;
				pPatchInstallInfo.userName = a_pRemediateTaskInformation.UserName;
				pPatchInstallInfo.policyId = a_pRemediateTaskInformation.PolicyId;
				pPatchInstallInfo.startScheduleDateTime = a_pRemediateTaskInformation.StartScheduleDateTime;
				pPatchInstallInfo.policyManualEventId = a_pRemediateTaskInformation.PolicyManualEventId;
				// Only manual tasks set manualCommandIdSpecified, which tells XmlSerializer to
				// emit manualCommandId; for every other task that element is left out.
				// timeExecMethod is likewise set only for manual tasks.
				if (a_pRemediateTaskInformation.TimeExecMethod == RemediateTaskInformation.eExecMethod.eManual)
				{
					pPatchInstallInfo.manualCommandIdSpecified = true;
					pPatchInstallInfo.timeExecMethod = 4;
				}
				else
				{
					pPatchInstallInfo.manualCommandIdSpecified = false;
				}

				if (true == a_bResult)
				{
					pPatchInstallInfo.patchStatus = 1;// success 1 , fail 0 ;
					pPatchInstallInfo.failureReasonText = string.Empty;
				}
				else
				{
					pPatchInstallInfo.patchStatus = 0;
					pPatchInstallInfo.failureReasonText = a_szDescription;
				}

				pXmlSettings = new XmlWriterSettings();
				pXmlSettings.Encoding = Encoding.UTF8;
				pXmlSettings.Indent = true;

				using (pMemoryStream = new MemoryStream())
				{
					using (pXmlWriter = XmlWriter.Create(pMemoryStream, pXmlSettings))
					{
						pSerializer.Serialize(pXmlWriter, pPatchInstallInfo);
						arrPayLoadData = pMemoryStream.ToArray();
					}
				}

				HandleParameters = new HandlerPostInformationData()
				{
					ActionDescription = m_szHandleName,
					GetServerResp = false,
					HandlerData = arrPayLoadData,
					PostFinalizeOperationDelegate = null,
					ForceSendRequestInDisableAgentState = false
				};
				m_pTagetHandle.Notify(eSAHWEventID.SAHW_PATCH_MANAGEMENT_REPORT, ref HandleParameters);


				// The check is on patchId, which the dummy report built below sets to DUMMY_PATCH.
				// Every real task updates LastRemediateTime here, including tasks whose install
				// failed.
				if (pPatchInstallInfo.patchId == "DUMMY_PATCH")
				{
					Log4cplus.INFO_LogMessage("This a dummy report to Fenberex server no need to save the last remediate time in the  config file");
				}
				else
				{
					pError = SaveLastRemediateTimeInConfigFile();
					if (false == pError.Success)
					{
						Log4cplus.ERROR_LogMessage("Failed save last remediate time in config file");
					}
				}
			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Writes the current local time using the short date and long time patterns of the current
		/// culture, then flushes the configuration. Because the text depends on the culture, any
		/// reader has to parse it under the same culture.
		/// </summary>
		protected Error SaveLastRemediateTimeInConfigFile()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			DateTime pCurrentTime = DateTime.Now;
			AgentConfig pAgentConfig = null;
			string szLastRemediateTime = null;

			try
			{
				pAgentConfig = CSingleton<AgentConfig>.CreateInstance();
				szLastRemediateTime = string.Format("{0} {1}", pCurrentTime.ToShortDateString(), pCurrentTime.ToLongTimeString()); //DateTime to string
				pError = ConfigurationHelper.SetPropertiesValues(pAgentConfig, "PatchManagementHandler", "LastRemediateTime", szLastRemediateTime);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage(string.Format("Failed to Set Properties Value {0}", "LastRemediateTime"));
					goto CLEAR_RESOURCES;
				}

				pError = pAgentConfig.FlushConfig();
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to flush config");
				}
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Empties both queues, high priority first, and sends a failure report with the given
		/// message and zero duration for each task. The whole drain runs under the lock, so no
		/// refresh can add tasks partway through. A failed send is logged and reset, so the
		/// remaining tasks are still reported.
		/// </summary>
		protected Error SendMissingScanErrorforAllRemediateTasks(string a_szErrorMsg)
		{

			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			DateTime pStartWorkLoop = DateTime.Now;
			RemediateTaskInformation pRemediateTask = null;
			try
			{
				lock (this.RemediateSyncOperationsObject)
				{
					while (m_HighPriorityRemediateTaskList.Count > 0)
					{
						pRemediateTask = m_HighPriorityRemediateTaskList.Dequeue();
						pStartWorkLoop = DateTime.Now;
						pError = SendRemediateReportToServer(false, pRemediateTask, a_szErrorMsg, pStartWorkLoop, 0);
						if (false == pError.Success)
						{
							Log4cplus.WARN_LogMessage(String.Format("Failed to send remediate report to server {0}", pRemediateTask.PatchName));
							pError.Reset();
						}
					}

					while (m_pRemediateTaskList.Count > 0)
					{
						pRemediateTask = m_pRemediateTaskList.Dequeue();
						pStartWorkLoop = DateTime.Now;
						pError = SendRemediateReportToServer(false, pRemediateTask, a_szErrorMsg, pStartWorkLoop, 0);
						if (false == pError.Success)
						{
							Log4cplus.WARN_LogMessage(String.Format("Failed to send remediate report to server {0}", pRemediateTask.PatchName));
							pError.Reset();
						}

					}
				}
			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Classifies the task against the last saved scan result file, which sits in a
		/// PatchManagementUtility folder beside the executing assembly. The missing list is
		/// searched first, so a patch listed as both missing and installed counts as missing. A
		/// missing file is not an error: the state becomes eFileDigestNotFound and success is
		/// returned. A file that cannot be parsed returns the error, and RunRemediateTask then
		/// skips the install.
		/// </summary>
		protected Error ExtractFileDigestFromLastScanFile(RemediateTaskInformation a_pRemediateTask, ref eFileDigestState a_eFileDigestState)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			patchScanResults pPatchScanResults = null;
			string szLastScanFilePath = null;
			bool bIsFileDigestFound = false;

			try
			{
				szLastScanFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"PatchManagementUtility\LastFenbeRexSchemaScanResult.xml");
				if (false == File.Exists(szLastScanFilePath))
				{
					Log4cplus.INFO_LogMessage("Can not found last scan result file");
					a_eFileDigestState = eFileDigestState.eFileDigestNotFound;
					goto CLEAR_RESOURCES;
				}

				pError = SchemaHelper.ConvertStringToObjectSchema(File.ReadAllText(szLastScanFilePath), ref pPatchScanResults);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to convert last scan buffer into scan results schema");
					a_eFileDigestState = eFileDigestState.eFileDigestNotFound;
					goto CLEAR_RESOURCES;
				}

				pError = FindFileDigestByPatchID(a_pRemediateTask, pPatchScanResults.missingHotfixs, ref bIsFileDigestFound);
				if ((true == pError.Success) && (true == bIsFileDigestFound))
				{
					Log4cplus.INFO_LogMessage("Found the file digest in the missing List");
					a_eFileDigestState = eFileDigestState.eFileDigestFoundInMissingList;
					goto CLEAR_RESOURCES;
				}

				// An error from searching the missing list is not returned as such: the installed
				// list is searched next, and its result becomes the returned Error.
				pError = FindFileDigestByPatchID(a_pRemediateTask, pPatchScanResults.installedHotfixs, ref bIsFileDigestFound);
				if ((true == pError.Success) && (true == bIsFileDigestFound))
				{
					Log4cplus.INFO_LogMessage("Found the file digest in the installed list");
					a_eFileDigestState = eFileDigestState.eFileDigestFoundInInstalledList;
					goto CLEAR_RESOURCES;
				}

				Log4cplus.ERROR_LogMessage(string.Format("Failed to find file digest in the last scan file, Patch Name: {0}, Title: {1}", a_pRemediateTask.PatchName, a_pRemediateTask.FileDigestTitle));
				a_eFileDigestState = eFileDigestState.eFileDigestNotFound;

			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}
		/// <summary>
		/// Matches on both patch name and title, ignoring case through ToLower, and stops at the
		/// first match. On a match it overwrites the task's FileDigest with the digest from the
		/// scan, which is the value RunRemediateOperation later installs.
		/// </summary>
		protected Error FindFileDigestByPatchID(RemediateTaskInformation a_pRemediateTask, hotfixAttributes[] a_pPatchList, ref bool a_bIsFileDigestFound)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			string szPatchNameToFind = a_pRemediateTask.PatchName.ToLower();
			string szTitle = a_pRemediateTask.FileDigestTitle.ToLower();
			try
			{
				a_bIsFileDigestFound = false;

				foreach (hotfixAttributes hotfixItem in a_pPatchList)
				{
					if ((szPatchNameToFind == hotfixItem.name.ToLower()) && (szTitle == hotfixItem.title.ToLower()))
					{

						Log4cplus.INFO_LogMessage(string.Format("The File digest found for Patch, Patch Name: {0}, Title: {1}, Base on the previous scan the file digest: {2}", hotfixItem.name, hotfixItem.title, hotfixItem.fileDigest));
						a_pRemediateTask.FileDigest = hotfixItem.fileDigest;
						a_bIsFileDigestFound = true;
						goto CLEAR_RESOURCES;
					}
				}
			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Sends a success report for a placeholder task tied to a policy ID and previous policy
		/// time, without installing anything. Because PatchId is DUMMY_PATCH,
		/// SendRemediateReportToServer does not save a last remediate time, so CheckRebootOwe is
		/// not affected by this report.
		/// </summary>
		public Error SendDummyInstallPatchToFenberexServer(Handler a_pTagetHandle, string a_szPreviousPolicyTime, int a_iPolicyId, string a_sziPolicyUserName, ref bool a_IsbDummyInstallPatchSend)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			RemediateTaskInformation pRemediateTaskInformation = null;
			DateTime pStartDummyRemediateDate = DateTime.MinValue;

			try
			{
				m_pTagetHandle = a_pTagetHandle;
				pStartDummyRemediateDate = DateTime.Now;
				pRemediateTaskInformation = new RemediateTaskInformation();
				pRemediateTaskInformation.FileDigest = "DUMMY_PATCH";
				pRemediateTaskInformation.FileDigestTitle = "DUMMY_PATCH";
				pRemediateTaskInformation.ManualCommandId = 0;
				pRemediateTaskInformation.PatchId = "DUMMY_PATCH";
				pRemediateTaskInformation.PatchName = string.Empty;
				pRemediateTaskInformation.PolicyId = a_iPolicyId;

				pRemediateTaskInformation.PolicyManualEventId = 0;
				pRemediateTaskInformation.StartScheduleDateTime = a_szPreviousPolicyTime;
				pRemediateTaskInformation.UserName = a_sziPolicyUserName;
				pError = SendRemediateReportToServer(true, pRemediateTaskInformation, string.Empty, pStartDummyRemediateDate, 0);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to send dummy remediate report to fenberex server");
					a_IsbDummyInstallPatchSend = false;
					goto CLEAR_RESOURCES;
				}

				a_IsbDummyInstallPatchSend = true;

				Log4cplus.DEBUG_LogMessage("The dummy dummy remediate report was send to fenberex server successfully");
			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
				a_IsbDummyInstallPatchSend = false;
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Clears only the normal queue; high-priority tasks and the task being installed are
		/// unaffected. ApplyRebootMachinePolicy and CheckRebootOwe both call it, so once a reboot
		/// is owed, pending scheduled tasks are dropped.
		/// </summary>
		public Error DisableScheduleRemediateQueue()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			try
			{
				lock (this.RemediateSyncOperationsObject)
				{
					m_pRemediateTaskList.Clear();
				}
			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Clears only the high-priority queue. A task that MainRemediateTasks has already dequeued
		/// still runs.
		/// </summary>
		public Error DisableHighPriorityRemediateQueue()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			try
			{
				lock (this.RemediateSyncOperationsObject)
				{
					m_HighPriorityRemediateTaskList.Clear();
				}
			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Marks a reboot as owed, drops pending scheduled tasks and activates the reboot policy
		/// from the given settings. If clearing the queue fails, the policy is not activated but
		/// OweReboot stays true. Callers sometimes already hold the locks taken here; Monitor locks
		/// are reentrant on the same thread, so these nested locks do not block.
		/// </summary>
		protected Error ApplyRebootMachinePolicy(setPatchRebootSetting pSetPatchRebootSetting)
		{


			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			DateTime pCurrentTime = DateTime.Now;
			string szLastRemediateTimer = string.Empty;
			PatchMgmtRebootSettingImp RebootSettingImp = null;
			try
			{
				PatchMgmtRebootSettingImp pRebootSettingNew = CSingleton<PatchMgmtRebootSettingImp>.CreateInstance();
				RebootSettingImp = CSingleton<PatchMgmtRebootSettingImp>.CreateInstance();
				lock (RemediateSyncOperationsObject)
				{
					pRebootSettingNew.OweReboot = true;
				}

				pError = DisableScheduleRemediateQueue();
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to disable schedule remediate queue");
					goto CLEAR_RESOURCES;
				}
				lock (RemediateSyncOperationsObject)
				{
					pError = RebootSettingImp.ActivateRebootPolicy(pSetPatchRebootSetting);
					if (false == pError.Success)
					{
						Log4cplus.ERROR_LogMessage("Failed to activate reboot policy");
					}
				}
			}
			catch (Exception pException)
			{

				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

		CLEAR_RESOURCES:
			;
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Stores a copy made by serialisation, under the reboot lock, so later changes to the
		/// caller's object do not reach it and MainRemediateTasks never reads a half-replaced copy.
		/// It then cancels the current reboot setting. Manual operations stop at that point;
		/// otherwise, if a reboot is already owed, the policy is activated again right away with
		/// the new settings.
		/// </summary>
		public Error ReceivedRebootSetting(setPatchRebootSetting a_pSetPatchRebootSetting, bool a_IsManualRemediateOperation)
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			try
			{

				lock (LockRebootNewObjectModification)
				{
					pError = SchemaHelper.DuplicateObjectUsingSerialize<setPatchRebootSetting>(a_pSetPatchRebootSetting, ref m_pPatchRebootSetting);
					if (false == pError.Success)
					{
						Log4cplus.ERROR_LogMessage("Failed to received reboot setting");
						goto CLEAR_RESOURCES;
					}
				}
				
				PatchMgmtRebootSettingImp pRebootSettingImp = CSingleton<PatchMgmtRebootSettingImp>.CreateInstance();
				lock (RemediateSyncOperationsObject)
				{
					pError = pRebootSettingImp.CancelCurrentRebootSetting();
					if (false == pError.Success)
					{
						Log4cplus.ERROR_LogMessage("Failed to cancel current reboot setting");
						goto CLEAR_RESOURCES;
					}


					if (a_IsManualRemediateOperation)
					{
						Log4cplus.INFO_LogMessage("The agent received manual remediate task, set flag to prevent activate reboot policy that may cause 2 reboot popups");
						goto CLEAR_RESOURCES;
					}

					if (CSingleton<PatchMgmtRebootSettingImp>.CreateInstance().OweReboot == true)
					{
						pError = pRebootSettingImp.ActivateRebootPolicy(m_pPatchRebootSetting);
						if (false == pError.Success)
						{
							Log4cplus.ERROR_LogMessage(" Failed to activate reboot policy");

						}
					}
				}

			CLEAR_RESOURCES:
				;
			}

			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Decides whether an earlier remediation still needs a reboot by comparing the last
		/// remediate time from configuration with the last boot time. OweReboot is cleared first,
		/// and every early exit leaves it false. Example: a boot at 08:00 and a last remediation at
		/// 07:30 means the reboot has already happened. A remediation at 09:10 is later than the
		/// boot, so OweReboot is set and pending scheduled tasks are dropped.
		/// </summary>
		public Error CheckRebootOwe()
		{
			Log4cplus.DEBUG_LogMessage("Enter");
			Error pError = new Error();
			bool isExists = false;
			DateTime RemediateTimeStamp = DateTime.Now;
			DateTime LastBootTime = RemediateTimeStamp;
			string szLastBootTime = null;
			DateTime dtLastBootTime;
			try
			{
				ConfigurationHelper confHelper = new ConfigurationHelper();
				PatchMgmtRebootSettingImp RebootSettingImp = CSingleton<PatchMgmtRebootSettingImp>.CreateInstance();
				lock (RemediateSyncOperationsObject)
				{
					RebootSettingImp.OweReboot = false;
					pError = SystemHelper.GetLastBootTime(REBOOT_TIME_FORMAT_FOR_PATCH_MANAGEMENT, ref szLastBootTime);
					if (false == pError.Success)
					{
						Log4cplus.ERROR_LogMessage("Failed to get last boot time");
						goto CLEAR_RESOURCES;
					}

					if (false == DateTime.TryParse(szLastBootTime , out dtLastBootTime))
					{
                        Log4cplus.WARN_LogMessage(string.Format("Failed DateTime.TryParse {0}", szLastBootTime));
                        goto CLEAR_RESOURCES;
					}

					RemediateTimeStamp = (dtLastBootTime - TimeSpan.FromMinutes(1));
					var mom = CSingleton<AgentConfig>.CreateInstance();
					string szConfigSection = "LastRemediateTime";
					pError = ConfigurationHelper.ReadTimeFormatFromConfiguration(ref isExists, szConfigSection, ref RemediateTimeStamp);
					if (false == pError.Success)
					{
						Log4cplus.INFO_LogMessage("Failed to Read Time Format From Configuration, no previous remediation was done");
						goto CLEAR_RESOURCES;
					}

					if (false == isExists)
					{
						//If no last time for remediate were found then it mean that the remediate was never running on the client
						Log4cplus.INFO_LogMessage("The remediate was never running on the local machine");
						goto CLEAR_RESOURCES;
					}

					LastBootTime = DateTime.Parse(szLastBootTime);
					// Equal times count as owed, because only a strictly earlier remediate time
					// clears the reboot.
					if (RemediateTimeStamp < LastBootTime)
					{
						Log4cplus.INFO_LogMessage(String.Format("Machine no need to reboot! remediatetime = {0} <  Last Reboot Time {1}",
																 RemediateTimeStamp, LastBootTime));
						goto CLEAR_RESOURCES;
					}
					Log4cplus.Persistent_LogMessage(String.Format("Machine need to reboot! remediatetime = {0} >  Last Reboot Time {1}",
															  RemediateTimeStamp, LastBootTime));
					RebootSettingImp.OweReboot = true;
				}

				pError = DisableScheduleRemediateQueue();
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage("Failed to disable schedule remediate queue");
				}
			}

			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;
		}

		/// <summary>
		/// Only "1" or "true" in any letter case disables installs; a missing, empty or any other
		/// value enables them. A failed read returns the error with the flag false, and
		/// RemediatePatch then treats installs as disabled.
		/// </summary>
		protected Error ReadDisableRemediateFromConfig(ref bool a_bDisableRemediate)
		{
			Log4cplus.DEBUG_LogMessage("Enter");

			Error pError = new Error();
			string szDisableRemediate = null;

			try
			{
				pError = ConfigurationHelper.GetPropertiesValue(CSingleton<AgentConfig>.CreateInstance(), "PatchManagementHandler", "DisableRemediate", ref szDisableRemediate);
				if (false == pError.Success)
				{
					Log4cplus.ERROR_LogMessage(string.Format("Failed to get properties value {0}", "DisableRemediate"));
					a_bDisableRemediate = false;
					goto CLEAR_RESOURCES;
				}

				if (string.IsNullOrEmpty(szDisableRemediate))
				{
					Log4cplus.WARN_LogMessage(string.Format("No value to the properties {0}", "DisableRemediate"));
					a_bDisableRemediate = false;
					goto CLEAR_RESOURCES;
				}

				if ((szDisableRemediate != "1") && (szDisableRemediate.ToLower() != "true"))
				{
					a_bDisableRemediate = false;
					Log4cplus.INFO_LogMessage("machine will physically remediate on time");
					goto CLEAR_RESOURCES;
				}

				Log4cplus.INFO_LogMessage("machine will not physically reboot on time, see logs");
				a_bDisableRemediate = true;

			}
			catch (Exception pException)
			{
				pError.SetError(pException);
				Log4cplus.ERROR_LogMessage(pError.BuildErrorReport());
				a_bDisableRemediate = false;
			}

		CLEAR_RESOURCES:
			Log4cplus.DEBUG_LogMessage("Leave");
			return pError;

		}

		/// <summary>
		/// Read without the lock, so the value can change right after a caller reads it.
		/// ApplyRemediatePatches reads the field under the lock instead.
		/// </summary>
		public bool IsRemediateTasksInProcessing
		{
			get { return m_IsRemediateTasksInProcessing; }
		}
		public string ScheduleUserName
		{
			set { m_szScheduleUserName = value; }
		}
		/// <summary>
		/// Guards both queues, the in-progress flag and the reboot-setting calls. Other code takes
		/// it through this property, so holding it blocks new tasks from being queued or refreshed.
		/// </summary>
		public object RemediateSyncOperationsObject// For preventing RefreshPatchInformationScheduling
		{
			get
			{
				return m_pRemediateSyncOperationsObject;
			}
		}
		/// <summary>
		/// Guards m_pPatchRebootSetting between ReceivedRebootSetting and the reboot-policy calls
		/// in MainRemediateTasks.
		/// </summary>
		public object LockRebootNewObjectModification
		{
			get
			{
				return m_LockRebootNewObjectModification;
			}
			set
			{
				m_LockRebootNewObjectModification = value;
			}
		}




	}
}
