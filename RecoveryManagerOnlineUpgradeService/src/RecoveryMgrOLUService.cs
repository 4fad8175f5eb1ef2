/*
 * Runs as a Windows service that, on a schedule read from the registry, fetches an upgrade list
 * file into a local download folder and, in the auto-download state, the installers that list
 * names. OnStart starts one worker thread. ServiceWorkerMethod registers a remoting channel for
 * tray notifications, then loops: it waits on an event, rereads settings through
 * ReadValuesFromRegistry, works out the current schedule window in UpdateNextScheduleTime and runs
 * a check when the last run predates that window's start. OnStop clears the shared continue flag
 * and signals the event so the wait ends early. ProjectInstaller registers the process as an
 * automatically started service.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;
using System.Resources;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using FenvoLio;
using NorlaTor;

namespace RecoveryManagerOnlineUpgradeService
{
    #region Class Declarations

    /// <summary>
    /// RunInstaller(true) lets installer tools find this class; the ServiceName set below matches
    /// the one RecoveryMgrOLUService sets in its own InitializeComponent, so the installed entry
    /// and the running service agree.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        #region installer code

        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// LocalSystem needs no credentials, which is why Username and Password are null; Automatic
        /// start type starts the service with the system.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "HP StoreVirtual Recovery Manager Online Upgrade";
            this.serviceInstaller1.DisplayName = "HP StoreVirtual Recovery Manager Online Upgrade";
            this.serviceInstaller1.ServiceName = "HP_StoreVirtual_RecoveryManager_OLU";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }

        #endregion
    }

    public class RecoveryMgrOLUService : ServiceBase
    {   
        #region Class Variables
        private const string m_strFileName_UpgradeXml = "upgrades.xml";
        /// <summary>
        /// How long OnStop waits in Join for the worker before aborting it.
        /// </summary>
        private const int m_iTimeToStopWaitTime_ms = 2000;
        private RecoveryMgrOLUService.SERVICE_STATUS m_ServiceStatus;
        private Thread m_pThreadWorker;
        /// <summary>
        /// Starts unsignaled. The worker waits on it between passes and OnStop sets it to end that
        /// wait early; as an auto-reset event, one Set releases one wait and then resets.
        /// </summary>
        private AutoResetEvent m_pEventWorkThreadSleep = new AutoResetEvent(false);
        /// <summary>
        /// Static loop flag read by the worker thread and written by OnStart (true) and OnStop
        /// (false).
        /// </summary>
        private static bool m_bWorkerThreadContinue = true;
        private EVLATRORegistry.RecoveryManagerOLUTypes m_eOnlineUpgradeState;
        private EVLATRORegistry.RecoveryManagerOLUSourceType m_eUpgradeSource;
        /// <summary>
        /// Wait used before the first registry read; ReadValuesFromRegistry replaces it on each
        /// pass.
        /// </summary>
        private int m_iLoopWaitTime_ms = (int)EVLATRORegistry.m_uiDefault_RMOLU_ServiceSleep_ms;
        /// <summary>
        /// Replaced by the stored last-check time once the installed version has been read; the
        /// worker compares it with m_dtSchedulePreviousTime to decide whether a check is due.
        /// </summary>
        private DateTime m_dtScheduleLastRunTime = DateTime.MinValue;
        /// <summary>
        /// Start of the current schedule window, set with m_dtScheduleNextTime by
        /// UpdateNextScheduleTime.
        /// </summary>
        private DateTime m_dtSchedulePreviousTime = DateTime.MinValue;
        private DateTime m_dtScheduleNextTime = DateTime.MinValue;
        private string m_strFTPUrl = "";
        private string m_strFTPUserName = "";
        private string m_strFTPPassword = "";
        private string m_strNetworkShareSourceDirectory = "";
        private string m_strDownloadDirectory = "";
        private string m_strRecoveryManagerVersion = "";
        private string m_strScheduleInfo = "";
        private int m_iScheduleHourOfDay = 0;
        private int m_iScheduleMinuteOfDay = 0;
        private string m_strScheduleTimeOfDay = "";
        /// <summary>
        /// Index into m_astrOccuranceOptions: 0 to 6 are Sunday to Saturday and 7 is Everyday.
        /// </summary>
        private int m_iScheduleDayOfWeek = 7; // 7 == everyday
        private string m_strScheduleOccurence = "";
        /// <summary>
        /// The order matters: UpdateNextScheduleTime casts the index to DayOfWeek, where Sunday is
        /// 0, so the first seven entries must run Sunday to Saturday with Everyday last at index 7.
        /// </summary>
        private string[] m_astrOccuranceOptions = new string[8]{"Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Everyday"};
        /// <summary>
        /// One day for Everyday and seven days for any single weekday; subtracting it from the next
        /// run time gives the previous run time.
        /// </summary>
        private TimeSpan m_tsScheduleInterval;
        private System.ComponentModel.IContainer components;

        private FenvoLio.RecoveryMgrOLUToolTrayNotificationObject m_pobjNotificationService = new FenvoLio.RecoveryMgrOLUToolTrayNotificationObject();
        #endregion
        /// <summary>
        /// These values match the Win32 service state codes written to SERVICE_STATUS.currentState.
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

        /// <summary>
        /// Sequential layout makes the struct marshal as seven 32-bit fields in this order, the
        /// layout SetServiceStatus reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]

        public struct SERVICE_STATUS
        {
            public int serviceType;
            public int currentState;
            public int controlsAccepted;
            public int win32ExitCode;
            public int serviceSpecificExitCode;
            public int checkPoint;
            public int waitHint;
        };

        /// <summary>
        /// The status is passed by reference together with ServiceHandle; this class sets only
        /// currentState, so the other fields stay zero.
        /// </summary>
        [DllImport("ADVAPI32.DLL")]
        public static extern int SetServiceStatus(IntPtr hServiceStatus, ref SERVICE_STATUS lpServiceStatus);

        public RecoveryMgrOLUService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the debug log in step with the registry switch: nothing happens when they agree,
        /// the log is opened when the switch is on and the file is closed, and closed in the
        /// opposite case. It runs at start and on every worker pass, so toggling the switch takes
        /// effect without a restart.
        /// </summary>
        private void CheckForSupportLogActivation()
        {
            bool bLogFileIsCurrentlyOpen = Common.IsDebugLogFileOpen();
            bool bCheckRegistryForOpenLogFile = EVLATRORegistry.IsSupportLogsEnabled(EVLATRORegistry.SupportLogsApp.RecoveryManagerOLU);
            if (bCheckRegistryForOpenLogFile == bLogFileIsCurrentlyOpen)
            {
                // we are ok... in sync
            }
            else
            {
                if (bCheckRegistryForOpenLogFile == true)
                {
                    Common.OpenDebugLogFile(EVLATRORegistry.SupportLogsApp.RecoveryManagerOLU);
                }
                else
                {
                    Common.CloseDebugLogFile();
                }
            }
        }

        // with the introduction of tray notifications this service need one of those so that it can send the notifications to it when new content is downloaded.

        protected override void OnStart(string[] args)
        {
            // Runs first so the OnStart messages reach the log when support logs are enabled.
            CheckForSupportLogActivation();

            Common.LogMessage("OnStart - enter");

            IntPtr handle = this.ServiceHandle;
            m_ServiceStatus.currentState = (int)State.SERVICE_START_PENDING;
            SetServiceStatus(handle, ref m_ServiceStatus);

            m_bWorkerThreadContinue = true;
            // Clears any signal left from an earlier OnStop that no wait consumed, so the worker's
            // first wait runs its full time.
            m_pEventWorkThreadSleep.Reset();

            // A thread is created only when none is held yet.
            if (m_pThreadWorker == null)
            {
                m_pThreadWorker = new Thread(new ThreadStart(this.ServiceWorkerMethod));
                m_pThreadWorker.Start();
            }

            // Running is reported as soon as the thread has started, without waiting for the
            // worker to register its channel.
            m_ServiceStatus.currentState = (int)State.SERVICE_RUNNING;
            SetServiceStatus(handle, ref m_ServiceStatus);

            Common.LogMessage("OnStart - finished");
        }//OnStart

        // There we go,  get rid of the service processes we started. This part is only called when the service is stopped.
        protected override void OnStop()
        {
            Common.LogMessage("OnStop - enter");

            IntPtr handle = this.ServiceHandle;
            m_ServiceStatus.currentState = (int)State.SERVICE_STOP_PENDING;
            SetServiceStatus(handle, ref m_ServiceStatus);

            if (m_pobjNotificationService != null)
            {
                // send the shutting down notification to the tool tray notification service
                m_pobjNotificationService.SetShutdownFlag();

                // Every process with this name on the machine is killed.
                Process[] processes = System.Diagnostics.Process.GetProcessesByName("RecoveryManagerToolTrayNotification");
                foreach (Process process in processes)
                {
                    Common.LogMessage("Killing Process: " + process.ProcessName);
                    process.Kill();
                }
            }
            
            // The flag is cleared before the event is set, so a worker woken from its wait sees
            // false and breaks; a worker in the middle of a pass stops at the next loop test.
            m_bWorkerThreadContinue = false;
            m_pEventWorkThreadSleep.Set();

            if (m_pThreadWorker != null && m_pThreadWorker.IsAlive == true)
            {
                m_bWorkerThreadContinue = false;
                
                // If the thread is still alive after the join, it is aborted; the worker catches
                // the ThreadAbortException and logs it.
                m_pThreadWorker.Join(m_iTimeToStopWaitTime_ms); // give the thread 2 seconds to stop it's task
                if (m_pThreadWorker.IsAlive == true)
                {
                    m_pThreadWorker.Abort();
                }
            }
            // Stopped is reported and the exit code set before the log closes, so the final
            // messages are still written.
            m_ServiceStatus.currentState = (int)State.SERVICE_STOPPED;
            SetServiceStatus(handle, ref m_ServiceStatus);
            this.ExitCode = 0;

            Common.LogMessage("OnStop - finished");
            Common.CloseDebugLogFile();

        }//OnStop

        public void ServiceWorkerMethod()
        {
            TcpChannel channel = null;
            try
            {
                Common.LogMessage("ServiceWorkerMethod - Starting to registry the tool tray notification service");
                System.Collections.IDictionary channelProperties = new System.Collections.Hashtable();
                // Port 8085 with rejectRemoteRequests true makes the TCP channel accept only
                // connections from the local machine; the binary formatter's TypeFilterLevel.Low
                // limits deserialization to the basic type set.
                channelProperties["port"] = 8085;
                channelProperties["rejectRemoteRequests"] = true;
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
                channel = new TcpChannel(channelProperties, null, serverProvider);
                ChannelServices.RegisterChannel(channel, false);
                // In Singleton mode one object instance answers every client connecting to this
                // URI.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(FenvoLio.RecoveryMgrOLUToolTrayNotificationObject), "RecoveryManagerOnlineUpgradeService", WellKnownObjectMode.Singleton);

                Common.LogMessage("ServiceWorkerMethod - Finished registration of the tool tray notification service");
            }
            catch (Exception ex)
            {
                // A registration failure is logged and written to the event log, but the schedule
                // loop below still runs.
                Common.LogError("Exception registering the tool tray notification service", ex);
                System.Diagnostics.EventLog.WriteEntry(Program.m_strEventSource, 
                    string.Concat("Unexpected exception:", Environment.NewLine, ex.Message), 
                    System.Diagnostics.EventLogEntryType.Error, (int)Program.EventID.ExceptionCaught);
            }

            // Stays null until the installed version string parses, and while it is null the
            // scheduled work is skipped.
            Version pCurrentRecoveryManagerVersion = null; // typical version 9.20.00.00
            try
            {
                while (m_bWorkerThreadContinue)
                {
                    // The lookup is repeated on each pass while the version string is still empty,
                    // which covers a service that starts before the version has been recorded.
                    if (String.IsNullOrEmpty(m_strRecoveryManagerVersion))
                    {
                        EVLATRORegistry.RecoveryManager_GetInstalledVersion(out m_strRecoveryManagerVersion);
                        try
                        {
                            // System.Version throws on a malformed string; the catch leaves the
                            // version null, and the stored last-check time is loaded only when
                            // parsing succeeds.
                            pCurrentRecoveryManagerVersion = new System.Version(m_strRecoveryManagerVersion);

                            m_dtScheduleLastRunTime = EVLATRORegistry.RecoveryMgr_GetOLULastCheckForUpdateTime();

                            System.Diagnostics.EventLog.WriteEntry(Program.m_strEventSource, "Successfully initialized OLU version information: " + m_strRecoveryManagerVersion, System.Diagnostics.EventLogEntryType.SuccessAudit, (int)Program.EventID.ServiceProgressNotification);
                        }
                        catch (Exception ex)
                        {
                            Common.LogError("Exception getting version information from the registry: " + ex.Message);
                            pCurrentRecoveryManagerVersion = null;
                        }
                    }

                    // when running under the debugger this naps at the end of the loop,
                    // if we call OnStop while taking the nap then there is a valid chance that it hangs
                    // to allow OnStop to shutdown we nap here first instead before we start looping
                    m_pEventWorkThreadSleep.WaitOne(m_iLoopWaitTime_ms);
                    // Checked straight after the wait, so a stop requested during the wait exits
                    // without starting another pass.
                    if (m_bWorkerThreadContinue == false)
                    {
                        break;
                    }

                    // check to see if the recovery manager is installed, the service can start before RM is installed :/
                    if (pCurrentRecoveryManagerVersion != null)
                    {
                        // the log file can be opened or closed at any time
                        CheckForSupportLogActivation();
                        Common.LogMessage("ServiceWorkerMethod - Starting Policy service loop...");

                        // Settings are reread on every pass, so registry changes apply without a
                        // restart; a failed read skips only this pass and the next one tries again
                        // after the wait.
                        if (ReadValuesFromRegistry() == false)
                        {
                            Common.LogMessage("ServiceWorkerMethod - Failed to process configuration information from registry - service loop processing ended");
                        }
                        else
                        {
                            // Must follow a successful read, because it uses the hour, minute, day
                            // and interval parsed there.
                            UpdateNextScheduleTime();

                            Common.LogMessage("ServiceWorkerMethod - schedule summary:" + Environment.NewLine +
                                "\tCurrent Version: " + m_strRecoveryManagerVersion + Environment.NewLine +
                                "\tScheduleInfo: " + m_strScheduleInfo + Environment.NewLine +
                                "\tHour:      " + m_iScheduleHourOfDay.ToString() + Environment.NewLine +
                                "\tMinute:    " + m_iScheduleMinuteOfDay.ToString() + Environment.NewLine +
                                "\tDayOfWeek: " + m_iScheduleDayOfWeek + " (" + ToOccurrance(m_iScheduleDayOfWeek) + ")" + Environment.NewLine +
                                "\tOccurence: " + m_strScheduleOccurence + Environment.NewLine +
                                "\tLast Run Time:           " + FormatDateTime(m_dtScheduleLastRunTime) + Environment.NewLine +
                                "\tPrevious Scheduled Time: " + FormatDateTime(m_dtSchedulePreviousTime) + Environment.NewLine +
                                "\tNext Scheduled Time:     " + FormatDateTime(m_dtScheduleNextTime) + Environment.NewLine +
                                "\tFTP URL:       " + m_strFTPUrl + Environment.NewLine +
                                "\tFTP Username:  " + m_strFTPUserName + Environment.NewLine +
                                "\tFTP Password:  " + (String.IsNullOrEmpty(m_strFTPPassword) ? "" : "********") + Environment.NewLine +
                                "\tNetwork Share: " + m_strNetworkShareSourceDirectory + Environment.NewLine +
                                "\tDownload Dir:  " + m_strDownloadDirectory + Environment.NewLine +
                                "\tSource:        " + m_eUpgradeSource.ToString() + Environment.NewLine +
                                "\tState:         " + m_eOnlineUpgradeState.ToString() + Environment.NewLine + Environment.NewLine);

                            bool bDoUpdateCheck = false;

                            // A check runs only when the last run came before the start of the
                            // current window. For example, with a Monday 2:30 PM weekly schedule,
                            // the previous time is this week's Monday 14:30, so a last run on
                            // Sunday triggers a check and a last run on Tuesday does not.
                            if (m_dtScheduleLastRunTime < m_dtSchedulePreviousTime)
                                bDoUpdateCheck = true;

                            if (bDoUpdateCheck == false)
                            {
                                Common.LogMessage("ServiceWorkerMethod - nothing to do...:)");
                            }
                            else
                            {
                                Common.LogMessage("ServiceWorkerMethod - checking for updates...");

                                // When auto-checking is off, nothing is downloaded and the
                                // last-run time is not updated.
                                if (m_eOnlineUpgradeState == EVLATRORegistry.RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates)
                                {
                                    Common.LogMessage("ServiceWorkerMethod - auto check for updates disabled - nothing to do...:)");
                                }
                                else
                                {
                                    // The upgrade list is fetched in both the check-only and
                                    // auto-download states; its result is not used here.
                                    DownloadUpgradeXml();

                                    if (m_eOnlineUpgradeState == EVLATRORegistry.RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload)
                                    {
                                        Common.LogMessage("ServiceWorkerMethod - downloading any new installers...");

                                        // The download folder is cleaned against the current
                                        // version before any new installers are pulled.
                                        CleanupDownloadDirectory(pCurrentRecoveryManagerVersion);
                                        DoWorkDownloadFile();
                                    }
                                    // The stamp is set and stored after the attempt whatever the
                                    // download results were, so a failed check is retried only in
                                    // the next window, and a restart won't repeat this window.
                                    m_dtScheduleLastRunTime = DateTime.Now;
                                    EVLATRORegistry.RecoveryMgr_SetOLULastCheckForUpdateTime(m_dtScheduleLastRunTime);
                                }
                            }

                        }//if (ReadValuesFromRegistry() == false)
                    } // if (pCurrentRecoveryManagerVersion != null) 
                }//while (m_bWorkerThreadContinue)
            }
            catch (System.Threading.ThreadAbortException pThreadAbortEx)
            {
                // An abort from OnStop lands here; .NET rethrows ThreadAbortException when this
                // catch block ends, so the exit message below is not logged on that path.
                Common.LogError("ServiceWorkerMethod - thread abort exception", pThreadAbortEx);
            }
            catch (Exception ex)
            {
                // Any other exception ends the loop and the worker thread after it is logged.
                Common.LogError("ServiceWorkerMethod - Exception", ex);
            }
            Common.LogMessage("ServiceWorkerMethod - Exit");
        }//ServiceWorkerMethod

        /// <summary>
        /// Returns true when the settings for the current state are usable. It logs and returns
        /// false at the first problem, and some failures also go to the event log; exceptions,
        /// including those from parsing the schedule string, are caught below and also give false.
        /// </summary>
        private bool ReadValuesFromRegistry()
        {
            try
            {
                m_eOnlineUpgradeState = EVLATRORegistry.RecoveryMgr_GetOLUState();
                m_eUpgradeSource = EVLATRORegistry.RecoveryMgr_GetOLUSource();

                m_iLoopWaitTime_ms = (int)EVLATRORegistry.RecoveryMgr_GetOLUServiceSleepInMilliseconds();
                // Values under 1000 ms are replaced by the default, so a stored 500 gives the
                // default wait.
                if (m_iLoopWaitTime_ms < 1000)
                {
                    m_iLoopWaitTime_ms = (int)EVLATRORegistry.m_uiDefault_RMOLU_ServiceSleep_ms;
                }

                // The early return leaves the download folder, schedule and source fields at their
                // values from the last full read.
                if (m_eOnlineUpgradeState == EVLATRORegistry.RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates)
                {
                    // skip all the other checks
                    return true;
                }

                m_strDownloadDirectory = RegistrySettings.GetOLUDownloadDirectory();
                // A missing download folder is created; if creation fails, the whole read fails.
                if (Directory.Exists(m_strDownloadDirectory) == false)
                {
                    try
                    {
                        Common.LogError("ReadValuesFromRegistry - the download directory does not exist - attempting to create it now");
                        Directory.CreateDirectory(m_strDownloadDirectory);
                    }
                    catch (Exception ex)
                    {
                        Common.LogError("ReadValuesFromRegistry - exception creating download directory", ex);
                        return false;
                    }
                }

                m_strScheduleInfo = RegistrySettings.GetOLU_CheckForUpdateInterval();
                if (String.IsNullOrEmpty(m_strScheduleInfo))
                {
                    Common.LogError("ReadValuesFromRegistry - error - update interval string is null or empty");
                    return false;
                }
                // Expected format is hour:minute:AM-or-PM:occurrence, such as "2:30:PM:Monday".
                // Fewer than four parts or a non-numeric hour or minute throws, and the outer
                // catch returns false; parts after the fourth are ignored.
                string[] scheduleinfos = m_strScheduleInfo.Split(new char[1] { ':' });
                m_iScheduleHourOfDay = int.Parse(scheduleinfos[0]);
                m_iScheduleMinuteOfDay = int.Parse(scheduleinfos[1]);
                m_strScheduleTimeOfDay = scheduleinfos[2];
                m_strScheduleOccurence = scheduleinfos[3];

                // The hour is on a 12-hour clock, so 1 to 12 is accepted and 0 or 13 fail.
                if (m_iScheduleHourOfDay < 1 || m_iScheduleHourOfDay > 12)
                {
                    Common.LogError("ReadValuesFromRegistry - the scheduled hour is invalid - must be a value 1-12 (" + m_strScheduleInfo + ")");
                    return false;
                }
                if (m_iScheduleMinuteOfDay < 0 || m_iScheduleMinuteOfDay >= 60)
                {
                    Common.LogError("ReadValuesFromRegistry - the scheduled hour is invalid - must be a value 1-59 (really should be 0, 15, 30 or 45)(" + m_strScheduleInfo + ")");
                    return false;
                }
                // The comparison is case-sensitive, so "am" or "pm" in lower case fail.
                if (m_strScheduleTimeOfDay.CompareTo("AM") != 0 && m_strScheduleTimeOfDay.CompareTo("PM") != 0)
                {
                    Common.LogError("ReadValuesFromRegistry - the scheduled daytime is invalid - must be a value AM or PM (" + m_strScheduleInfo + ")");
                    return false;
                }
                bool bOccurenceExists = false;
                // The index of the matching entry becomes the day of week: "Sunday" gives 0 and
                // "Everyday" gives 7.
                for (int i = 0; i < m_astrOccuranceOptions.Length; i++)
                {
                    string strOccurence = m_astrOccuranceOptions[i];
                    if (m_strScheduleOccurence.CompareTo(strOccurence) == 0)
                    {
                        bOccurenceExists = true;
                        m_iScheduleDayOfWeek = i;
                        break;
                    }
                }
                if (bOccurenceExists == false)
                {
                    Common.LogError("ReadValuesFromRegistry - the scheduled occurrance is invalid - must be a value Everyday, Sunday, Monday, Tuesday, Wednesday, Thursday, Friday or Saturday (" + m_strScheduleInfo + ")");
                    return false;                    
                }

                // Converts to a 24-hour clock: 1 PM becomes 13, 12 PM stays 12, 12 AM becomes 0
                // and 11 AM stays 11.
                if (m_strScheduleTimeOfDay == "PM" && m_iScheduleHourOfDay != 12)
                    m_iScheduleHourOfDay += 12;
                else if (m_strScheduleTimeOfDay == "AM" && m_iScheduleHourOfDay == 12)
                    m_iScheduleHourOfDay = 0;

                // Everyday gives a one-day interval; any single weekday gives seven days.
                m_tsScheduleInterval = new TimeSpan(1, 0, 0, 0, 0);
                if (m_strScheduleOccurence.CompareTo("Everyday") != 0)
                {
                    m_tsScheduleInterval = new TimeSpan(7, 0, 0, 0, 0);
                }


                // if using hp upgrade ftp site or a user specific one read it
                if (m_eUpgradeSource != EVLATRORegistry.RecoveryManagerOLUSourceType.eNetworkShare)
                {
                    string strFTPString = "";
                    // Each of the two FTP source kinds reads its own details string; any other
                    // non-share value leaves the string empty, and the next check rejects it.
                    switch (m_eUpgradeSource)
                    {
                        case EVLATRORegistry.RecoveryManagerOLUSourceType.eHPStoreVirtualOnline:
                            strFTPString = RegistrySettings.GetOLUSource_HPUpgradeFTPSiteDetails();
                            break;
                        case EVLATRORegistry.RecoveryManagerOLUSourceType.eOtherFTP:
                            strFTPString = RegistrySettings.GetOLUSource_UserFTPSiteDetails();
                            break;
                    }

                    if (String.IsNullOrEmpty(strFTPString))
                    {
                        Common.LogError("ReadValuesFromRegistry - invalid FTP info Site is null or empty");
                        return false;
                    }

                    // GetFtpDetails splits the details string into user name, password and URL; a
                    // false result is logged and written to the event log as an FTP configuration
                    // error.
                    if (Common.GetFtpDetails(strFTPString, out m_strFTPUserName, out m_strFTPPassword, out m_strFTPUrl) == false)
                    {
                        Common.LogError("ReadValuesFromRegistry - invalid FTP info UserName: " + m_strFTPUserName + " Password: " + (String.IsNullOrEmpty(m_strFTPPassword) ? "" : "********") + " Site: " + m_strFTPUrl);
                        System.Diagnostics.EventLog.WriteEntry(Program.m_strEventSource, 
                            Program.GetResourceString("ErrorMsg_FtpDetailNotProperlyConfigured"), 
                            System.Diagnostics.EventLogEntryType.Error, (int)Program.EventID.FtpDetailNotConfigured);
                        return false;
                    }

                    // All three parts are required even when splitting succeeded.
                    if (String.IsNullOrEmpty(m_strFTPUrl) ||
                        String.IsNullOrEmpty(m_strFTPUserName) ||
                        String.IsNullOrEmpty(m_strFTPPassword))
                    {
                        Common.LogError("ReadValuesFromRegistry - invalid FTP info UserName: " + m_strFTPUserName + " Password: " + (String.IsNullOrEmpty(m_strFTPPassword) ? "" : "********") + " Site: " + m_strFTPUrl);
                        System.Diagnostics.EventLog.WriteEntry(Program.m_strEventSource, 
                            Program.GetResourceString("ErrorMsg_FtpDetailNotProperlyConfigured"), 
                            System.Diagnostics.EventLogEntryType.Error, (int)Program.EventID.FtpDetailNotConfigured);
                        return false;
                    }
                } // if ftp

                // network share check
                if (m_eUpgradeSource == EVLATRORegistry.RecoveryManagerOLUSourceType.eNetworkShare)
                {
                    m_strNetworkShareSourceDirectory = RegistrySettings.GetOLUSource_NetworkSharedPath();
                    if (String.IsNullOrEmpty(m_strNetworkShareSourceDirectory))
                    {
                        Common.LogError("ReadValuesFromRegistry - invalid network share path is null or empty");
                        // A missing share path is reported under the same FtpDetailNotConfigured
                        // event ID as the FTP errors.
                        System.Diagnostics.EventLog.WriteEntry(Program.m_strEventSource, 
                            Program.GetResourceString("ErrorMsg_NetworkShareNotProperlyConfigured"), 
                            System.Diagnostics.EventLogEntryType.Error, (int)Program.EventID.FtpDetailNotConfigured);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogError("ReadValuesFromRegistry - unexpected exception", ex);
                // The event text is the resource message followed directly by the exception
                // message.
                System.Diagnostics.EventLog.WriteEntry(Program.m_strEventSource, 
                    Program.GetResourceString("ErrorMsg_ReadRegistry") + ex.Message, 
                    System.Diagnostics.EventLogEntryType.Error, (int)Program.EventID.ReadRegistryError);

                return false;
            }

            return true;
        }//ReadValuesFromRegistry

        public List<FenvoLio.FileDetailOnlineUpgrade> GetAvailableVersions()
        {
            // Reads upgrades.xml from the download folder, so it relies on DownloadUpgradeXml
            // having placed the file there. On failure it logs the error and returns whatever the
            // helper left in its out parameter.
            string strXmlFileName = Path.Combine(m_strDownloadDirectory, m_strFileName_UpgradeXml);
            string strError = "";
            List<FenvoLio.FileDetailOnlineUpgrade> pAvailableVersions = null;
            if (RecoveryManagerOLUSupport.GetAvailableInstallerVersionsFromUpgradesXmlFile(strXmlFileName, out pAvailableVersions, out strError) == false)
            {
                Common.LogMessage("GetAvailableVersions - failed to process the upgrade xml file" + Environment.NewLine + "Error: " + strError);
                
            }
            return pAvailableVersions;
        }

        public bool DownloadUpgradeXml()
        {
            Common.LogMessage("DownloadUpgradeXml - enter");
            // Overwrite is on, so each check replaces the list from the previous check.
            bool bOverWriteIfExists = true;

            string strDownloadError = "";
            bool bResult = RecoveryManagerOLUSupport.PullFileToTheDownloadDirectory(m_eUpgradeSource, m_strDownloadDirectory, m_strFileName_UpgradeXml, bOverWriteIfExists, out strDownloadError);
            if (bResult == false)
            {
                Common.LogMessage("DownloadUpgradeXml - failed to download the upgrade xml file" + Environment.NewLine + "Error: " + strDownloadError);
                // The resource text is a format string whose first placeholder receives the
                // download error.
                System.Diagnostics.EventLog.WriteEntry(Program.m_strEventSource,
                    string.Format(Program.GetResourceString("ErrorMsg_UnableFindUpgradeXml"), strDownloadError), 
                    System.Diagnostics.EventLogEntryType.Error, (int)Program.EventID.UpgradeXmlNotFound);
            }
            return bResult;
        }
        
        private List<string> GetAllFtpFromUpgradeXML(string filepath)
        {
            List<string> urlsFTP = new List<string>();
            if (File.Exists(filepath))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(filepath);
                XmlNodeList urls;
                urls = doc.SelectNodes(@"/Packages/DownloadURLs/URL");
                foreach (XmlNode url in urls)
                {
                    urlsFTP.Add(url.InnerText);
                }
            }
            return urlsFTP;
        }

        private void DoWorkDownloadFile()
        {
            
            // The upgrade list is fetched again here and nothing is downloaded if that fetch
            // fails.
            if (DownloadUpgradeXml() == false)
            {
                return;
            }

            List<FileDetailOnlineUpgrade> pAvailableVersions = GetAvailableVersions();            
            Common.LogMessage("DoWorkDownloadFile - download installer list - found: " + pAvailableVersions.Count);
            // With an empty list the method returns before the notification flag is set.
            if (pAvailableVersions.Count == 0)
            {
                // nothing to do
                return;
            }

            // download any new files
            string pVersion = "";
            foreach (FileDetailOnlineUpgrade pFileDetail in pAvailableVersions)
            {
                Common.LogMessage("DoWorkDownloadFile - checking for installer: " + pFileDetail.ToString());
                // After the loop this holds the version of the last list entry, whether or not
                // anything was downloaded.
                pVersion = pFileDetail.Version.ToString();

                string filePath = Path.Combine(m_strDownloadDirectory, pFileDetail.Filename);
                // Files are matched by name only: an installer already in the folder is skipped
                // with no version check.
                if (File.Exists(filePath) == false)
                {
                    bool bOverWriteIfExists = false;
                    string strDownloadError = "";
                    // Overwrite is off for installers. A failed download is written as an
                    // Information event and the loop goes on to the next entry.
                    bool bResult = RecoveryManagerOLUSupport.PullFileToTheDownloadDirectory(m_eUpgradeSource, m_strDownloadDirectory, pFileDetail.Filename, bOverWriteIfExists, out strDownloadError);                    
                    if (bResult == false)
                    {
                        Common.LogMessage("DoWorkDownloadFile - failed to download the installer file" + Environment.NewLine + "Error: " + strDownloadError);
                        System.Diagnostics.EventLog.WriteEntry(Program.m_strEventSource,
                            string.Format(Program.GetResourceString("ErrorMsg_FileNotDonwloaded"), "Version: " + pFileDetail.Version + Environment.NewLine + strDownloadError), 
                            System.Diagnostics.EventLogEntryType.Information, (int)Program.EventID.ServiceProgressNotification);
                    }
                    else
                    {
                        Common.LogMessage("DoWorkDownloadFile - successfully downloaded the installer file" + Environment.NewLine + "Error: " + strDownloadError);
                        System.Diagnostics.EventLog.WriteEntry(Program.m_strEventSource,
                            string.Format(Program.GetResourceString("SuccessMsg_FileDownloadSuccessfully"), pFileDetail.Version), 
                            System.Diagnostics.EventLogEntryType.Information, (int)Program.EventID.ServiceProgressNotification);
                    }
                }  // if file exists
            }

            Common.LogMessage("Setting download notification flag for version: " + pVersion);
            // completed the download pass  grab the latest version we have available            
            m_pobjNotificationService.SetDownloadFlag(pVersion);
        }

        private void UpdateNextScheduleTime()
        {
            DateTime dtNow = DateTime.Now;

            // Example: with the schedule "9:00:AM:Everyday" and a current time of 10:00, today's
            // 9:00 has passed, so the next time is tomorrow at 9:00 and the previous time becomes
            // today at 9:00.
            DateTime dtTodayScheduledLocal = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, m_iScheduleHourOfDay, m_iScheduleMinuteOfDay, 0);
            TimeSpan tsOneDay = new TimeSpan(1, 0, 0, 0);

            m_dtScheduleNextTime = dtTodayScheduledLocal;
            // The test is strictly earlier, so when now equals the scheduled minute exactly,
            // today's time counts as the next run.
            if (m_dtScheduleNextTime < dtNow)
            {
                m_dtScheduleNextTime = m_dtScheduleNextTime.Add(tsOneDay);
            }
            // Steps forward one day at a time until the weekday matches, at most six steps. For a
            // Monday schedule checked on a Wednesday, the next time moves through Thursday to
            // Monday, five steps.
            if (m_iScheduleDayOfWeek != 7)
            {
                DayOfWeek pDayOfWeek = (DayOfWeek)m_iScheduleDayOfWeek;
                while (m_dtScheduleNextTime.DayOfWeek != pDayOfWeek)
                {
                    m_dtScheduleNextTime = m_dtScheduleNextTime.Add(tsOneDay);
                }                
            }

            // For a weekly schedule this gives the same weekday and time one week before the next
            // run.
            m_dtSchedulePreviousTime = m_dtScheduleNextTime.Subtract(m_tsScheduleInterval);
        }
 
        private void CleanupDownloadDirectory(Version pCurrentVersion)
        {
            FenvoLio.RecoveryManagerOLUSupport.CleanupOLUDownloadDirectory(m_strDownloadDirectory, pCurrentVersion);
        }

        private string FormatDateTime(DateTime dt)
        {
            // Fields are not zero-padded, so 9:05:07.030 shows as 9:5:7.30.
            return dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second + "." + dt.Millisecond;
        }

        private string ToOccurrance(int iDayNum)
        {
            // The range 0 to 7 matches the eight entries of m_astrOccuranceOptions, so the index
            // can't fall outside the array.
            if (iDayNum < 0 || iDayNum > 7) return "Invalid";
            return m_astrOccuranceOptions[iDayNum];
        }


        #region Dispose and InitializeComponent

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
            // 
            // RecoveryMgrOLUService
            // 
            this.ServiceName = "HP_StoreVirtual_RecoveryManager_OLU";                                    
        }
        #endregion
    }
    #endregion
}
