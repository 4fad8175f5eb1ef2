/*
 * Tests of RecoveryManagerOnlineUpgradeService: the service started and stopped in this process
 * through OnStart/OnStop, its worker fetching from an FTP server on 127.0.0.1 or from a folder as
 * the network share, both serving the sample in stubs/olu-source (installers 8.5.0.0 and 9.5.0.0;
 * installed version 9.0.0.0). Run under Mono by test.sh, with HKLM and the event log under $TEST_RUN_DIR.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using FenvoLio;
using Microsoft.Win32;
using RecoveryManagerOnlineUpgradeService;
using Xunit;
using static Tests.TestSupport;
using Reg = NorlaTor.EVLATRORegistry;
using Source = NorlaTor.EVLATRORegistry.RecoveryManagerOLUSourceType;
using State = NorlaTor.EVLATRORegistry.RecoveryManagerOLUTypes;

namespace Tests
{
    /// <summary>
    /// xUnit builds one OluFtpServer for the whole class and hands it to the constructor, so every
    /// test here shares the same FTP server.
    /// </summary>
    public class OnlineUpgradeServiceTests : IClassFixture<OluFtpServer>
    {
        // The service as mono-service drives it, its first nap (30 s before any setting is read) cut short.
        class Service : RecoveryMgrOLUService
        {
            /// <summary>
            /// The private m_iLoopWaitTime_ms is set to 100 before OnStart. If the field were
            /// renamed, GetField would return null and SetValue would throw NullReferenceException.
            /// </summary>
            public Service() { typeof(RecoveryMgrOLUService).GetField("m_iLoopWaitTime_ms", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, 100); }
            /// <summary>
            /// OnStart gets null arguments, and Stop maps straight to OnStop.
            /// </summary>
            public void Start() { OnStart(null); }
            public void Stop() { OnStop(); }
        }

        readonly OluFtpServer m_pFtp;
        public OnlineUpgradeServiceTests(OluFtpServer pFtp) { m_pFtp = pFtp; }

        /// <summary>
        /// Invariant culture keeps the AM/PM designator fixed: a time of 15:05 gives
        /// "3:05:PM:Everyday".
        /// </summary>
        static string Schedule(DateTime dt) { return dt.ToString("h:mm:tt", CultureInfo.InvariantCulture) + ":Everyday"; }

        // Settings of one run: a fresh download folder, the scheduled time a minute ago and
        // the last check before it, one pass a second.
        string Configure(string strName, State eState, Source eSource)
        {
            string strDir = NewDir("olu-" + strName);
            Registry.LocalMachine.CreateSubKey(Reg.m_strStoreVirtualBaseKey_RecoveryManager).SetValue(Reg.m_strRegValName_InstalledVersion, "9.0.0.0");
            // With all versions hidden, only the newer installer is expected to be downloaded, as
            // the download test checks.
            Reg.RecoveryMgr_SetOLUShowAllVersions(false);
            Reg.RecoveryMgr_SetOLUState(eState);
            Reg.RecoveryMgr_SetOLUSource(eSource);
            // Both the FTP site and the network path are set, so eSource alone decides where the
            // worker fetches from.
            Reg.RecoveryMgr_SetOLUSource_UserFTPSiteDetails(m_pFtp.m_strSite);
            Reg.RecoveryMgr_SetOLUSource_NetworkPath(OluFtpServer.m_strSample);
            Reg.RecoveryMgr_SetOLUDownloadDirectory(strDir);
            // The setup is a one-second pass, the scheduled time a minute ago and the last check
            // three minutes ago. This is so that an early pass finds a check due.
            Reg.RecoveryMgr_SetOLUServiceSleepInMilliseconds(1000);
            Reg.RecoveryMgr_SetOLUCheckForUpdateInterval(Schedule(DateTime.Now.AddMinutes(-1)));
            Reg.RecoveryMgr_SetOLULastCheckForUpdateTime(DateTime.Now.AddMinutes(-3));
            return strDir;
        }

        /// <summary>
        /// Stop runs in finally, so the worker is stopped even when WaitFor times out and the
        /// assertion throws.
        /// </summary>
        static void Run(Func<bool> pDone)
        {
            var pService = new Service();
            pService.Start();
            try { Assert.True(WaitFor(pDone)); }
            finally { pService.Stop(); }
        }

        /// <summary>
        /// Names are sorted so they compare to fixed arrays whatever order GetFiles returns.
        /// </summary>
        static string[] Files(string strDir) { return Directory.GetFiles(strDir).Select(Path.GetFileName).OrderBy(s => s).ToArray(); }

        // The service's events as the GUI's event list reads them.
        static int CountEvents(int iId, string strText)
        {
            // The event log keeps events from earlier runs, so callers take a count first and
            // check that it grows.
            return Common.GetAllWindowsEventsForRecoveryManager().Count(e => e.InstanceId == iId && e.Message.Contains(strText));
        }

        [Fact]
        public void CheckOnly_FetchesManifestAtTheScheduledTime_NotBefore()
        {
            string strDir = Configure("check", State.eAutoCheckWithManualDownload, Source.eOtherFTP);
            Reg.RecoveryMgr_SetOLUCheckForUpdateInterval(Schedule(DateTime.Now.AddMinutes(5)));
            DateTime dtLast = Reg.RecoveryMgr_GetOLULastCheckForUpdateTime();
            var pService = new Service();
            pService.Start();
            try
            {
                Thread.Sleep(2500);
                Assert.Empty(Files(strDir));
                Assert.Equal(dtLast, Reg.RecoveryMgr_GetOLULastCheckForUpdateTime());

                Reg.RecoveryMgr_SetOLUCheckForUpdateInterval(Schedule(DateTime.Now.AddMinutes(-1)));
                Assert.True(WaitFor(() => Reg.RecoveryMgr_GetOLULastCheckForUpdateTime() > dtLast));
                Assert.Equal(new[] { "upgrades.xml" }, Files(strDir));
            }
            finally { pService.Stop(); }
        }

        [Fact]
        public void AutoDownload_FetchesNewerInstallers_AndTellsTheRemotingClient()
        {
            string strDir = Configure("download", State.eAutoCheckWithAutoDownload, Source.eOtherFTP);
            File.WriteAllText(Path.Combine(strDir, RecoveryManagerOLUSupport.m_strInstallerFilePrefix + "_8.0.0.0.exe"), "older than installed");
            // The flag is static, so it is cleared before the run.
            RecoveryMgrOLUToolTrayNotificationObject.m_bFileDownloaded = false;
            int iEvents = CountEvents((int)Program.EventID.ServiceProgressNotification, "9.5.0.0");
            var pTray = (RecoveryMgrOLUToolTrayNotificationObject)Activator.GetObject(typeof(RecoveryMgrOLUToolTrayNotificationObject), "tcp://localhost:8085/RecoveryManagerOnlineUpgradeService");
            // The proxy check confirms that GetDownloadFlag and GetDownloadVersion reach the
            // service's object over TCP remoting rather than a local instance.
            Assert.True(RemotingServices.IsTransparentProxy(pTray));

            Run(() => File.Exists(Path.Combine(strDir, "olu-installer_9.5.0.0.exe")) && pTray.GetDownloadFlag());
            Assert.Equal("9.5.0.0", pTray.GetDownloadVersion());
            Assert.Equal(new[] { "olu-installer_9.5.0.0.exe", "upgrades.xml" }, Files(strDir));
            // Exactly one new progress event names 9.5.0.0.
            Assert.Equal(iEvents + 1, CountEvents((int)Program.EventID.ServiceProgressNotification, "9.5.0.0"));

            // Details without a host are reported, and the support log holds no password.
            string strLogDir = NewDir("olu-log");
            Reg.SetSupportLogDirectory(Reg.SupportLogsApp.RecoveryManagerOLU, strLogDir);
            Reg.SetSupportLogsEnabled(Reg.SupportLogsApp.RecoveryManagerOLU, true);
            // These site details have a user and a password but no host.
            Reg.RecoveryMgr_SetOLUSource_UserFTPSiteDetails("ftp://olu:pa55word");
            string strText = Program.GetResourceString("ErrorMsg_FtpDetailNotProperlyConfigured");
            iEvents = CountEvents((int)Program.EventID.FtpDetailNotConfigured, strText);
            try { Run(() => CountEvents((int)Program.EventID.FtpDetailNotConfigured, strText) > iEvents); }
            finally { Reg.SetSupportLogsEnabled(Reg.SupportLogsApp.RecoveryManagerOLU, false); Common.CloseDebugLogFile(); }
            Assert.DoesNotContain("pa55word", File.ReadAllText(Directory.GetFiles(strLogDir).Single()));
        }

        [Fact]
        public void NetworkShare_DownloadsTheSame_AndAnEmptyShareIsReported()
        {
            string strDir = Configure("share", State.eAutoCheckWithAutoDownload, Source.eNetworkShare);
            Run(() => File.Exists(Path.Combine(strDir, "olu-installer_9.5.0.0.exe")));
            Assert.Equal(new[] { "olu-installer_9.5.0.0.exe", "upgrades.xml" }, Files(strDir));

            string strText = Program.GetResourceString("ErrorMsg_NetworkShareNotProperlyConfigured");
            int iEvents = CountEvents((int)Program.EventID.FtpDetailNotConfigured, strText);
            // An empty path raises the same event id as bad FTP details; the two are told apart by
            // their resource text.
            Reg.RecoveryMgr_SetOLUSource_NetworkPath("");
            Run(() => CountEvents((int)Program.EventID.FtpDetailNotConfigured, strText) > iEvents);
        }

        [Fact]
        public void OnStop_SetsTheShutdownFlag_AndTheWorkerEnds()
        {
            // With automatic checks off the worker only loops, so this test sees just start and
            // stop.
            Configure("stop", State.eDoNotAutoCheckForUpdates, Source.eOtherFTP);
            RecoveryMgrOLUToolTrayNotificationObject.m_bShutDownNotification = false;
            var pService = new Service();
            pService.Start();
            // The worker thread is read from the private m_pThreadWorker field so that its
            // liveness can be checked.
            var pWorker = (Thread)typeof(RecoveryMgrOLUService).GetField("m_pThreadWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pService);
            Thread.Sleep(300);
            // The worker must still be running 300 ms after start.
            Assert.True(pWorker.IsAlive);
            pService.Stop();
            // The shutdown flag is static, so a fresh instance reads the value OnStop set. The
            // worker is expected to have ended by the time Stop returns.
            Assert.True(new RecoveryMgrOLUToolTrayNotificationObject().GetShutdownFlag());
            Assert.False(pWorker.IsAlive);
        }
    }
}
