/*
 * Tests of FenvoLio outside the storage system: the online-upgrade manifest, downloads from an
 * FTP server on 127.0.0.1, installer clean-up and MD5, FTP strings, the support log, snapshot and
 * volume filters and the product's events.
 * Run under Mono by test.sh, with HKLM and the event log kept under $TEST_RUN_DIR.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using FenvoLio;
using Microsoft.Win32;
using Xunit;
using static Tests.TestSupport;
using Reg = NorlaTor.EVLATRORegistry;
using Source = NorlaTor.EVLATRORegistry.RecoveryManagerOLUSourceType;

namespace Tests
{
    public class FenvoLioTests
    {
        const string Prefix = RecoveryManagerOLUSupport.m_strInstallerFilePrefix;

        // Installed version, show-all switch and download folder as the upgrade code reads them.
        static string SetUpgradeSettings(string strInstalled, bool bShowAll)
        {
            Registry.LocalMachine.CreateSubKey(Reg.m_strStoreVirtualBaseKey_RecoveryManager).SetValue(Reg.m_strRegValName_InstalledVersion, strInstalled);
            Reg.RecoveryMgr_SetOLUShowAllVersions(bShowAll);
            string strDownloadDir = NewDir("download");
            RegistrySettings.SetOLUDownloadDirectory(strDownloadDir);
            return strDownloadDir;
        }

        // An upgrades.xml with one product entry per version, plus one entry of another product.
        static void WriteManifest(string strFile, params string[] astrVersions)
        {
            string strEntries = string.Concat(astrVersions.Select(v =>
                "<NonNSM><Description>" + RecoveryManagerOLUSupport.m_strManifestProductDescription + " installer</Description><Version>" + v +
                "</Version><Filename>" + Prefix + "_" + v + ".exe</Filename><MD5>00</MD5></NonNSM>"));
            File.WriteAllText(strFile, "<Packages><NonNSMPackages>" + strEntries +
                "<NonNSM><Description>other</Description><Version>9.0</Version><Filename>o.exe</Filename><MD5>00</MD5></NonNSM></NonNSMPackages></Packages>");
        }

        [Fact]
        public void Manifest_ListsNewerInstallers_OrAllWhenShowAllVersions()
        {
            string strDir = SetUpgradeSettings("1.5.0.0", false);
            string strXml = Path.Combine(strDir, "upgrades.xml");
            WriteManifest(strXml, "1.0.0.0", "2.0.0.0");
            File.WriteAllText(Path.Combine(strDir, Prefix + "_2.0.0.0.exe"), "x");

            Assert.True(RecoveryManagerOLUSupport.GetAvailableInstallerVersionsFromUpgradesXmlFile(strXml, out var list, out string strError));
            var pOnly = Assert.Single(list);
            Assert.Equal(new Version(2, 0, 0, 0), pOnly.Version);
            Assert.Equal(OLUInstallerDownloadStatus.ReadyToInstall, pOnly.Status);

            Reg.RecoveryMgr_SetOLUShowAllVersions(true);
            Assert.True(RecoveryManagerOLUSupport.GetAvailableInstallerVersionsFromUpgradesXmlFile(strXml, out list, out strError));
            Assert.Equal(new[] { "1.0.0.0 OnWeb", "2.0.0.0 ReadyToInstall" }, list.Select(f => f.VersionText + " " + f.Status));

            Assert.False(RecoveryManagerOLUSupport.GetAvailableInstallerVersionsFromUpgradesXmlFile(Path.Combine(strDir, "none.xml"), out list, out strError));
            Assert.NotEmpty(strError);
        }

        // Fetches the manifest and one installer from the configured source into the download folder.
        static void AssertPullsBoth(Source eSource, string strDownloadDir)
        {
            string strInstaller = Prefix + "_2.0.0.0.exe";
            foreach (string strFile in new[] { "upgrades.xml", strInstaller })
            {
                Assert.True(RecoveryManagerOLUSupport.PullFileToTheDownloadDirectory(eSource, strDownloadDir, strFile, true, out string strError), strError);
            }
            Assert.True(RecoveryManagerOLUSupport.GetAvailableInstallerVersionsFromUpgradesXmlFile(Path.Combine(strDownloadDir, "upgrades.xml"), out var list, out _));
            Assert.Equal(OLUInstallerDownloadStatus.ReadyToInstall, Assert.Single(list).Status);
            Assert.Equal("installer", File.ReadAllText(Path.Combine(strDownloadDir, strInstaller)));
        }

        static string NewSource()
        {
            string strDir = NewDir("source");
            WriteManifest(Path.Combine(strDir, "upgrades.xml"), "2.0.0.0");
            File.WriteAllText(Path.Combine(strDir, Prefix + "_2.0.0.0.exe"), "installer");
            return strDir;
        }

        [Fact]
        public void Pull_FromFtp_WrongPasswordFails()
        {
            string strDownloadDir = SetUpgradeSettings("1.5.0.0", false);
            using (var pFtp = new OluFtpServer(Path.GetDirectoryName(NewSource())))
            {
                string strSite = "127.0.0.1:" + pFtp.m_iPort + "/source";
                RegistrySettings.SetOLUSource_UserFTPSiteDetails("ftp://olu:olu@" + strSite);
                AssertPullsBoth(Source.eOtherFTP, strDownloadDir);
                Assert.True(APIOnlineUpgrades.CheckFtpConnection(strSite, "olu", "olu"));

                RegistrySettings.SetOLUSource_UserFTPSiteDetails("ftp://olu:wrong@" + strSite);
                File.Delete(Path.Combine(strDownloadDir, "upgrades.xml"));
                Assert.False(RecoveryManagerOLUSupport.PullFileToTheDownloadDirectory(Source.eOtherFTP, strDownloadDir, "upgrades.xml", true, out string strError));
                Assert.Contains("upgrades.xml", strError);
                Assert.False(File.Exists(Path.Combine(strDownloadDir, "upgrades.xml")));
                Assert.ThrowsAny<Exception>(() => APIOnlineUpgrades.CheckFtpConnection("ftp://" + strSite, "olu", "wrong"));
            }
        }

        [Fact]
        public void Cleanup_DeletesOlderInstallersOnly()
        {
            string strDir = SetUpgradeSettings("1.5.0.0", false);
            foreach (string strName in new[] { Prefix + "_1.0.0.0.exe", Prefix + "_2.0.0.0.exe", "notes_1.0.txt" })
            {
                File.WriteAllText(Path.Combine(strDir, strName), "x");
            }
            RecoveryManagerOLUSupport.CleanupOLUDownloadDirectory(strDir, "1.5.0.0");
            Assert.Equal(new[] { Prefix + "_2.0.0.0.exe", "notes_1.0.txt" }, Directory.GetFiles(strDir).Select(Path.GetFileName).OrderBy(s => s));

            // With every version shown nothing is removed.
            File.WriteAllText(Path.Combine(strDir, Prefix + "_1.0.0.0.exe"), "x");
            Reg.RecoveryMgr_SetOLUShowAllVersions(true);
            RecoveryManagerOLUSupport.CleanupOLUDownloadDirectory(strDir, new Version(1, 5));
            Assert.Equal(3, Directory.GetFiles(strDir).Length);
        }

        [Fact]
        public void CompareMd5_MatchesHexDigestIgnoringCase()
        {
            string strFile = Path.Combine(NewDir("md5"), "installer.exe");
            File.WriteAllText(strFile, "abc");
            Assert.True(Common.CompareMd5(strFile, "900150983CD24FB0D6963F7D28E17F72"));
            Assert.False(Common.CompareMd5(strFile, "00000000000000000000000000000000"));
            Assert.False(Common.CompareMd5(strFile + ".missing", "900150983cd24fb0d6963f7d28e17f72"));
        }

        [Fact]
        public void GetFtpDetails_SplitsUserPasswordAndUrl()
        {
            Assert.True(Common.GetFtpDetails("ftp://user:pa55@host.example/dir/sub", out string strUser, out string strPassword, out string strUrl));
            Assert.Equal(new[] { "user", "pa55", "ftp://host.example/dir/sub" }, new[] { strUser, strPassword, strUrl });
            // The host begins after the last at-sign, so a password may hold one.
            Assert.True(Common.GetFtpDetails("ftp://user:p@ss@host.example/dir", out strUser, out strPassword, out strUrl));
            Assert.Equal(new[] { "p@ss", "ftp://host.example/dir" }, new[] { strPassword, strUrl });
            Assert.False(Common.GetFtpDetails("ftp://host.example/dir", out strUser, out strPassword, out strUrl));
        }

        [Fact]
        public void SupportLog_OpenWriteClose_AndQuietWhenOff()
        {
            var eApp = Reg.SupportLogsApp.RecoveryManagerUI;
            string strDir = NewDir("supportlog");
            Reg.SetSupportLogDirectory(eApp, strDir);
            Reg.SetSupportLogsEnabled(eApp, true);
            Common.OpenDebugLogFile(eApp);
            Assert.True(Common.IsDebugLogFileOpen());
            Common.LogMessage("hello");
            Common.LogError("bad thing");
            Common.LogError("context", new InvalidOperationException("boom"));
            Common.CloseDebugLogFile();
            Assert.False(Common.IsDebugLogFileOpen());
            string strText = File.ReadAllText(Directory.GetFiles(strDir).Single());
            Assert.Contains(", INFORMATION, hello", strText);
            Assert.Contains(", ERROR, bad thing", strText);
            Assert.Contains("Message: boom", strText);

            Reg.SetSupportLogsEnabled(eApp, false);
            Common.OpenDebugLogFile(eApp);
            Assert.False(Common.IsDebugLogFileOpen());
            Common.LogMessage("dropped");
            Common.LogError(new Exception("dropped"));
            Assert.Single(Directory.GetFiles(strDir));
        }

        // A snapshot as a getsnapshotinfo reply describes it.
        static API.SnapshotInfo Snapshot(string strVolume, string strName, bool bAppManaged, string strCreated)
        {
            var pDoc = new XmlDocument();
            pDoc.LoadXml("<snapshot groupName='mg' name='" + strName + "' volumeName='" + strVolume + "' isPrimary='true' description='' applicationManaged='" +
                bAppManaged + "' created='" + strCreated + "'/>");
            var pSnap = new API.SnapshotInfo();
            pSnap.UpdateWithGetSnapshotInfoData(pDoc.DocumentElement);
            return pSnap;
        }

        [Fact]
        public void Filter_SnapshotsAndVolumes_ByPatternDateAndType()
        {
            var pNode = new XmlDocument().CreateElement("snapshot");
            var dtFrom = new DateTime(2020, 1, 1);
            var dtTo = new DateTime(2020, 12, 31);
            Func<API.SnapshotInfo, string, string, API.AppManagedType, bool> Excluded =
                (si, v, s, t) => Common.FilterSnapshot(si, pNode, v, s, t, dtFrom, dtTo);
            var pPit = Snapshot("Vol1", "vol1_daily.3", false, "2020-06-01T10:00:00");
            var pApp = Snapshot("Vol1", "vol1_app", true, "2020-06-01T10:00:00");

            Assert.False(Excluded(pPit, "vol?", "*DAILY*", API.AppManagedType.All));
            Assert.True(Excluded(pPit, "vol", "", API.AppManagedType.All));
            Assert.True(Excluded(pPit, "", "daily", API.AppManagedType.All));
            Assert.True(Excluded(pPit, "", "", API.AppManagedType.Managed));
            Assert.False(Excluded(pPit, "", "", API.AppManagedType.PIT));
            Assert.True(Excluded(pApp, "", "", API.AppManagedType.PIT));
            Assert.False(Excluded(pApp, "", "", API.AppManagedType.Managed));
            Assert.True(Excluded(Snapshot("Vol1", "old", false, "2019-12-31T23:59:00"), "", "", API.AppManagedType.All));
            Assert.True(Excluded(Snapshot("Vol1", "new", false, "2021-01-01T00:01:00"), "", "", API.AppManagedType.All));

            var pVol = new API.VolumeInfo { VolumeName = "Mail-DB" };
            Assert.False(Common.FilterVolume(pVol, pNode, "mail-*"));
            Assert.False(Common.FilterVolume(pVol, pNode, ""));
            Assert.True(Common.FilterVolume(pVol, pNode, "Mail"));
        }

        [Fact]
        public void Events_OfTheProductAreReadBackNewestFirst()
        {
            string strMarker = Guid.NewGuid().ToString();
            foreach (string strSource in new[] { Reg.m_strEventSource_RecoveryManager_AutoMountService, Reg.m_strEventSource_RecoveryManager_OLUService, "FenvoLioTests other" })
            {
                if (!EventLog.SourceExists(strSource)) { EventLog.CreateEventSource(strSource, "Application"); }
                EventLog.WriteEntry(strSource, strMarker + " " + strSource, EventLogEntryType.Warning, (int)EventLogEvents.AutoMountPolicyLoad);
            }
            var listMine = Common.GetAllWindowsEventsForRecoveryManager().Where(e => e.Message.StartsWith(strMarker)).ToList();
            Assert.Equal(new[] { Reg.m_strEventSource_RecoveryManager_OLUService, Reg.m_strEventSource_RecoveryManager_AutoMountService }, listMine.Select(e => e.Source));
            Assert.Equal(15, listMine[0].InstanceId);
        }

        [Fact]
        public void HideHiddenSetting_IsReadBackApartFromHideSystem()
        {
            RegistrySettings.SetHideSystemFilesAndFolders(false);
            RegistrySettings.SetHideHiddenFilesAndFolders(true);
            Assert.True(RegistrySettings.GetHideHiddenFilesAndFolders());
            Assert.False(RegistrySettings.GetHideSystemFilesAndFolders());
        }
    }
}
