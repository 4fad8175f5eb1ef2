/*
 * Runs a Windows service whose worker thread repeatedly reads the snapshot auto-mount policies,
 * mounts snapshots for each policy that is not paused, then scrubs the mount location. OnStart
 * resets the shared stop flag and wake-up event before starting a single worker thread. OnStop
 * clears the flag and signals the event so the worker leaves its wait early, then joins briefly
 * and aborts it if needed. Between passes the worker re-reads the policies every five seconds for
 * up to a minute, and starts a new pass early when the sorted list differs by count or by
 * CompareAutoMountPolicy. The installer class registers the service to run as LocalSystem.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices; // DllImport
using FenvoLio; // RecoveryManager API

namespace SyriRix
{
    // Our windows service class
    public class RecoveryManagerSnapshotAutoMountService : ServiceBase
    {
        /// <summary>
        /// Length of one wait slice between passes; twelve slices make the roughly 60 second gap,
        /// and the policies are re-read after each slice.
        /// </summary>
        private const int m_iLoopWaitTime_ms = 5000; // 5 seconds
        /// <summary>
        /// How long OnStop joins the worker before falling back to Abort.
        /// </summary>
        private const int m_iTimeToStopWaitTime_ms = 2000; // 2 seconds
        /// <summary>
        /// Shared stop flag: OnStart sets it true and OnStop sets it false. The worker checks it at
        /// the top of each pass and after every wait slice. Being static, it is shared by every
        /// instance of the class.
        /// </summary>
        static private bool m_bWorkerThreadContinue = true;

        public RecoveryManagerSnapshotAutoMountService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mirrors the native service status layout passed by reference to SetServiceStatus, so the
        /// field order must match the native structure. Only currentState is ever assigned here, so
        /// the other fields stay zero.
        /// </summary>
        public struct SERVICE_STATUS
        {
            public int serviceType;
            public int currentState;
            public int controlsAccepted;
            public int win32ExitCode;
            public int serviceSpecificExitCode;
            public int checkPoint;
            public int waitHint;
        }

        #region P/Invokes

        /// <summary>
        /// Reports m_ServiceStatus to the service control manager, using the handle supplied by
        /// ServiceBase.
        /// </summary>
        [DllImport("ADVAPI32.DLL", EntryPoint = "SetServiceStatus")]
        public static extern int SetServiceStatus(System.IntPtr hServiceStatus, ref SERVICE_STATUS lpServiceStatus);

        #endregion // P/Invokes

        /// <summary>
        /// Values written to SERVICE_STATUS.currentState; they match the native service state
        /// codes.
        /// </summary>
        public enum State
        {
            SERVICE_STOPPED = 0x00000001,
            SERVICE_START_PENDING = 0x00000002,
            SERVICE_STOP_PENDING = 0x00000003,
            SERVICE_RUNNING = 0x00000004,
            SERVICE_CONTINUE_PENDING = 0x00000005,
            SERVICE_PAUSE_PENDING = 0x00000006,
            SERVICE_PAUSED = 0x00000007,
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "HP_StoreVirtual_Snapshot_Automount";
        }

        /// <summary>
        /// Auto-reset event used only to cut short the worker's wait slices. OnStop sets it, and
        /// each WaitOne returns either on that signal or after five seconds.
        /// </summary>
        private AutoResetEvent m_pEventWorkThreadSleep = new AutoResetEvent(false);

        private SERVICE_STATUS m_ServiceStatus;

        /// <summary>
        /// Created in OnStart only when null, so a second OnStart leaves an existing thread in
        /// place rather than starting another.
        /// </summary>
        private Thread m_pWorkerThread = null;

        /// <summary>
        /// Base time for the restart timeout; the worker resets it after its first policy load.
        /// </summary>
        private DateTime m_dtStartOfService = DateTime.UtcNow;

        #region Check for support log activation

        /// <summary>
        /// Brings the debug log into line with the registry setting. It opens the log when the
        /// setting is on and the log is closed, and closes it when the setting is off and the log
        /// is open. When the two already agree it does nothing. Called at start and at the top of
        /// each worker pass, so toggling the setting takes effect within one pass.
        /// </summary>
        private void CheckForSupportLogActivation()
        {
            // Log file state
            bool bLogFileActive = Common.IsDebugLogFileOpen();

            // Does registry want it open?
            bool bRegistryEnabled = NorlaTor.EVLATRORegistry.IsSupportLogsEnabled(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerAutoMount);
            // log file not in desired state?  fix
            if (bLogFileActive != bRegistryEnabled)
            {
                if (bRegistryEnabled)
                {
                    // Open the debug log file
                    Common.OpenDebugLogFile(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerAutoMount);
                }
                else
                {
                    // Close the debug log file
                    Common.CloseDebugLogFile();
                }
            }
        }

        #endregion // Check for support log activation

        #region Service life cycle

        /// <summary>
        /// The stop flag and the event are reset before the thread is started, so a newly started
        /// worker sees the flag true and an unsignalled event.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // Check for support logs state
            CheckForSupportLogActivation();

            Common.LogMessage("OnStart - enter");

            // Update the service state to Start Pending.  
            this.m_ServiceStatus.currentState = (int)State.SERVICE_START_PENDING;
            SetServiceStatus(this.ServiceHandle, ref this.m_ServiceStatus);

            RecoveryManagerSnapshotAutoMountService.m_bWorkerThreadContinue = true;

            // Start the worker thread
            this.m_pEventWorkThreadSleep.Reset();

            if(this.m_pWorkerThread == null)
            {
                this.m_pWorkerThread = new Thread(new ThreadStart(ServiceWorkerMethod));
                this.m_pWorkerThread.Start();
            }

            // Update the service state to Running
            this.m_ServiceStatus.currentState = (int)State.SERVICE_RUNNING;
            SetServiceStatus(this.ServiceHandle, ref this.m_ServiceStatus);

            Common.LogMessage("OnStart - finished");
        }

        /// <summary>
        /// The flag is cleared before the event is set, so a worker woken by the signal already
        /// sees the stop request and leaves both its wait loop and its main loop.
        /// </summary>
        protected override void OnStop()
        {
            Common.LogMessage("OnStop - enter");

            // Update the service state to Stop Pending.  
            this.m_ServiceStatus.currentState = (int)State.SERVICE_STOP_PENDING;
            SetServiceStatus(this.ServiceHandle, ref this.m_ServiceStatus);

            // Stop any active services
            RecoveryManagerSnapshotAutoMountService.m_bWorkerThreadContinue = false;

            // Wake up the worker thread to terminate it
            this.m_pEventWorkThreadSleep.Set();

            // Wait a little for the thread to die
            if ((this.m_pWorkerThread != null) &&
                (this.m_pWorkerThread.IsAlive))
            {
                // Waits up to two seconds; a mount still in progress can outlast this, in which
                // case the thread is aborted and its ThreadAbortException handler logs the abort.
                this.m_pWorkerThread.Join(m_iTimeToStopWaitTime_ms);

                // Last resort stop the thread if it isn't responding
                if (this.m_pWorkerThread.IsAlive)
                {
                    this.m_pWorkerThread.Abort();
                }
            }

            // Update the service state to Stopped.  
            this.m_ServiceStatus.currentState = (int)State.SERVICE_STOPPED;
            SetServiceStatus(this.ServiceHandle, ref this.m_ServiceStatus);

            this.ExitCode = 0;

            Common.LogMessage("OnStop - finished");

            // Closed last so the final OnStop messages still reach the log.
            Common.CloseDebugLogFile();
        }

        #endregion // Service life cycle

        #region Worker thread

        public void ServiceWorkerMethod()
        {
            try
            {
                // GetAutoMountPolicy starts from the temp folder and may replace it through the
                // ref parameter. The resulting path is the mount target for every pass.
                string sRecoveryManagerMountPoint = System.IO.Path.GetTempPath();

                // Get the auto mount policies
                List<API.AutoMountPolicy> listPolicies = null;
                ReturnInfo retWork = API.GetAutoMountPolicy(ref sRecoveryManagerMountPoint, ref listPolicies);

                // Sort the policies
                listPolicies.Sort(CompareAutoMountPolicy);

                Common.LogMessage("ServiceWorkerMethod - Initial policy load - Count: " + listPolicies.Count.ToString());
                foreach (API.AutoMountPolicy policy in listPolicies)
                {
                    Common.LogMessage(policy.ToString());
                }

                // Reset here so the restart timer counts from the end of the initial load rather
                // than from construction.
                m_dtStartOfService = DateTime.UtcNow;

                // Loop until told to stop
                while (m_bWorkerThreadContinue)
                {
                    // Check for support logs state
                    CheckForSupportLogActivation();

                    Common.LogMessage("ServiceWorkerMethod - Starting Policy service loop...");

                    // Service Loop

                    // Refresh the local initiator cache - this must be emmediately prior to processing automount policies
                    Common.LogMessage("ServiceWorkerMethod Service Loop - loading local initiator cache...");
                    API.LoadLocalInitiatorCache();

                    // Clear the authgroup cache - this must be emmediately prior to processing automount policies
                    Common.LogMessage("ServiceWorkerMethod Service Loop - clearing authgroup cache...");
                    API.ClearAuthGroupCache();

                    // If we have a suicide parameter - we should check if we need to commit suicide
                    long lSuicideTimeoutMin = RegistrySettings.GetServiceSuicideTimeoutInMinutes();
                    // A timeout of zero or less disables the restart check entirely, including the
                    // memory limit. Otherwise the process is killed once it has run longer than
                    // the timeout or its working set exceeds 150 * 1024 * 1024 bytes (150 MB). For
                    // example, with a 60 minute timeout, the first pass after minute 60 kills it.
                    if (lSuicideTimeoutMin > 0)
                    {
                        Process pCurrentProcess = Process.GetCurrentProcess();
                        TimeSpan tsCurrent = DateTime.UtcNow - m_dtStartOfService;
                        if ((tsCurrent.TotalMinutes > lSuicideTimeoutMin) ||
                            (pCurrentProcess.WorkingSet64 > 150 * 1024 * 1024))
                        {
                            // Log reason to space restart policy
                            Common.LogMessage("ServiceWorkerMethod - Killing the AutoMount Service - suicide timeout");
                            // Written before Kill, because no code after Kill runs in this
                            // process.
                            EventLog.WriteEntry(
                                "IXVEVO StoreVirtual Snapshot Automount",
                                "Restarting service automatically",
                                EventLogEntryType.Information,
                                (int)FenvoLio.EventLogEvents.AutoMountSuicide);

                            // Kill this process - it will be restarted automatically
                            pCurrentProcess.Kill();
                        }
                        pCurrentProcess.Dispose();
                    }

                    // Failed?
                    if (retWork.code != ReturnInfo.Code.Success)
                    {
                        // Log issues - unless it was our fault...
                        if (retWork.code != ReturnInfo.Code.FileLockError)
                        {
                            EventLog.WriteEntry(
                                "IXVEVO StoreVirtual Snapshot Automount",
                                string.Format(Program.GetResourceString("ErrorEventMsg_GetAutoMounPolicyFailed"), retWork.ToString() + " " + retWork.message),
                                EventLogEntryType.Warning,
                                (int)FenvoLio.EventLogEvents.AutoMountPolicyLoad);
                        }
                    }
                    else
                    {
                        // Process the policies
                        foreach (API.AutoMountPolicy policy in listPolicies)
                        {
                            // Paused policies are skipped here but still take part in the change
                            // comparison, so pausing or unpausing one triggers an early pass.
                            if (!policy.Paused)
                            {
                                // Process a policy
                                Common.LogMessage("Processing policy: " + policy.ToString() + " to " + sRecoveryManagerMountPoint);
                                // A false result only produces a warning event; the remaining
                                // policies in the list are still processed.
                                if (!MountSnapshot.Run(policy, sRecoveryManagerMountPoint))
                                {
                                    // EventLog a failed mount operation
                                    string sText = String.Format(
                                        Program.GetResourceString("ErrorEventMsg_MountFailed"),
                                        Program.GetUserName(policy.DesignatedUserName),
                                        policy.DesignatedUserDomain,
                                        policy.ManagementGroupName,
                                        policy.VolumeName,
                                        policy.RetentionCount);
                                    EventLog.WriteEntry(
                                        "IXVEVO StoreVirtual Snapshot Automount",
                                        sText,
                                        EventLogEntryType.Warning,
                                        (int)FenvoLio.EventLogEvents.AutomountPolicyMountFailure);
                                }
                            }
                        }

                        // Scrub the mount location
                        Common.LogMessage("Scrubbing mount location");
                        // Runs only when the policy load succeeded, and only after every mount for
                        // this pass has been attempted.
                        Common.ScrubSnapshotsMountLocation();
                    }

                    // Wait for changes to the policy, or the loop timeout
                    List<API.AutoMountPolicy> listNewPolicies = null;
                    bool bLoopAbort = false;
                    // Up to 12 slices of 5 seconds, about 60 seconds in all. It ends early when
                    // the stop flag clears or a re-read policy list differs. For example, if a new
                    // policy appears during slice 3, the loop ends after about 15 seconds and the
                    // next pass starts.
                    for (int iWaitLoop = 0; (!bLoopAbort) && (m_bWorkerThreadContinue) && (iWaitLoop < 12); iWaitLoop++)
                    {
                        Common.LogMemoryStats("Automount Loop End");
                        this.m_pEventWorkThreadSleep.WaitOne(m_iLoopWaitTime_ms);
                        Common.LogMemoryStats("Automount Loop Start");

                        // If to abort - quit this wait
                        if (!m_bWorkerThreadContinue)
                            break;

                        // Wait until its time to update
                        // Get the auto mount policies
                        retWork = API.GetAutoMountPolicy(ref sRecoveryManagerMountPoint, ref listNewPolicies);
                        // A failed re-read is ignored and the wait simply continues to the next
                        // slice.
                        if (retWork.code == ReturnInfo.Code.Success)
                        {
                            // Sort the policies
                            listNewPolicies.Sort(CompareAutoMountPolicy);

                            // Check for and count or differences
                            if (listNewPolicies.Count != listPolicies.Count)
                            {
                                // New count - abort
                                bLoopAbort = true;
                            }
                            else
                            {
                                // Both lists are sorted with the same comparer, so comparing by
                                // index detects any change in group name, volume name, retention
                                // count or paused state.
                                for (int iPolicy = 0; !bLoopAbort && iPolicy < listPolicies.Count; iPolicy++)
                                {
                                    if (CompareAutoMountPolicy(listPolicies[iPolicy], listNewPolicies[iPolicy]) != 0)
                                    {
                                        bLoopAbort = true;
                                    }
                                }
                            }
                        }
                    }

                    // Set the policies for this run
                    listPolicies = listNewPolicies;
                } // While loop
            }
            catch (ThreadAbortException e)
            {
                // Log the exception
                Common.LogError("ServiceWorkerMethod - thread abort exception", e);
            }
            catch (Exception e)
            {
                // Log the exception
                Common.LogError("ServiceWorkerMethod - Exception", e);
            }

            // Reached when the loop ends or a non-abort exception is caught. A
            // ThreadAbortException is raised again at the end of its catch block, so an aborted
            // worker never logs this line.
            Common.LogMessage("ServiceWorkerMethod - Exit");
        }

        #endregion // Worker thread

        #region Compare Policy

        /// <summary>
        /// Orders by management group name, then volume name, then retention count ascending, then
        /// paused before unpaused. For example, two policies with equal names and retention counts
        /// 3 and 5 give 3 - 5 = -2, so the first sorts earlier. It returns 0 only when all four
        /// fields match, which the wait loop treats as unchanged.
        /// </summary>
        private int CompareAutoMountPolicy(API.AutoMountPolicy x, API.AutoMountPolicy y)
        {
            int iResult = String.Compare(x.ManagementGroupName, y.ManagementGroupName);
            if (iResult == 0)
            {
                iResult = String.Compare(x.VolumeName, y.VolumeName);
                if (iResult == 0)
                {
                    iResult = x.RetentionCount - y.RetentionCount;
                    if (iResult == 0)
                    {
                        if (x.Paused == y.Paused)
                        {
                            return 0;
                        }

                        if (x.Paused)
                        {
                            return -1;
                        }
                        return 1;
                    }
                }
            }

            return iResult;
        }

        #endregion // Compare Policy
    }

    // Instances of this class are used to install and uninstall the service at
    // runtime. The RunInstaller attribute indicates that the application's
    // Main method should invoke this code to perform installation tasks.
    [RunInstaller(true)]
    public class RecoveryManagerSnapshotAutomountProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        private System.ServiceProcess.ServiceProcessInstaller m_pAutoMOuntServiceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller m_RMAutoMountServiceInstaller;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the two installers. The process installer runs the service as LocalSystem, so no
        /// user name or password is needed. The service installer supplies the names the service
        /// control manager shows. Both are added to Installers so that installation runs them.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_pAutoMOuntServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.m_RMAutoMountServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // m_pAutoMOuntServiceProcessInstaller
            // 
            this.m_pAutoMOuntServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.m_pAutoMOuntServiceProcessInstaller.Password = null;
            this.m_pAutoMOuntServiceProcessInstaller.Username = null;
            // 
            // m_RMAutoMountServiceInstaller
            // 
            this.m_RMAutoMountServiceInstaller.Description = "IXVEVO StoreVirtual RecoveryManager Snapshot Automount Service";
            this.m_RMAutoMountServiceInstaller.DisplayName = "IXVEVO StoreVirtual Recovery Manager Automount";
            this.m_RMAutoMountServiceInstaller.ServiceName = "IXVEVO StoreVirtual Snapshot Automount";
            // 
            // RecoveryManagerSnapshotAutomountProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.m_pAutoMOuntServiceProcessInstaller,
            this.m_RMAutoMountServiceInstaller});
        }

        public RecoveryManagerSnapshotAutomountProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
