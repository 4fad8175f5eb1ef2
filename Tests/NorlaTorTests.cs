/*
 * Tests of NorlaTor: the support-log writer, the per-app support-log settings, the registry
 * preferences, auto-mount and online-upgrade settings, the credential cache and the helper checks.
 * Run under Mono by test.sh, with HKLM kept under $TEST_RUN_DIR/registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NorlaTor;
using Xunit;
using static Tests.TestSupport;
using App = NorlaTor.EVLATRORegistry.SupportLogsApp;
using Reg = NorlaTor.EVLATRORegistry;

namespace Tests
{
    public class NorlaTorTests
    {
        // Reads a log while its writer still holds it open.
        static string[] Lines(string strFile)
        {
            // FileShare.ReadWrite lets this reader open the file while the logger still has it
            // open for writing. A reader that allowed only other readers could be refused while
            // the writer holds the file.
            using (var pReader = new StreamReader(new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // Splitting on both CRLF and LF accepts either line ending.
                // StringSplitOptions.None keeps the empty string after the final line break, which
                // the later length check counts as a line.
                return pReader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            }
        }

        /// <summary>
        /// CLIQ's log folder is pointed at a fresh directory before OpenLog. The only file there is
        /// checked by name and content, then a 1 MB limit forces a rollover and the same path is
        /// read again after CloseLog.
        /// </summary>
        [Fact]
        public void SupportLog_OpenWriteRollOverClose()
        {
            string strDir = NewDir("log");
            // The folder has to be in the registry before OpenLog runs, since the log file is
            // expected inside this otherwise empty directory.
            Assert.True(Reg.SetSupportLogDirectory(App.CLIQ, strDir));
            var pLog = new CSLogger();
            Assert.True(pLog.OpenLog(App.CLIQ));
            // These three calls produce the ERROR, WARNING and EXCEPTION rows at indexes 1 to 3.
            // For the exception, only the row's ending with its type name is checked.
            Assert.True(pLog.LogErrorMsg("first").Success);
            Assert.True(pLog.Log("second", Severity.WARNING).Success);
            Assert.True(pLog.Log(new InvalidOperationException("boom")).Success);

            // The file lands inside its folder, named by the app's base name and a time stamp.
            string strFile = Directory.GetFiles(strDir).Single();
            // Single() on the line above already fails if more than one file appeared. The pattern
            // then requires the base name, groups of 8, 6 and 3 digits joined by dashes, and the
            // .log extension.
            Assert.Matches(@"^CLIQ_\d{8}-\d{6}-\d{3}\.log$", Path.GetFileName(strFile));
            string[] astrLines = Lines(strFile);
            // Index 0 is a CSV header, so entries begin at index 1.
            Assert.Equal("Timestamp,ThreadId,Type,Message", astrLines[0]);
            // A row is a quoted timestamp down to milliseconds, the numeric thread id, the entry
            // type and the message, each separated by a comma and one space.
            Assert.Matches(@"^""\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3}"", \d+, ERROR, first$", astrLines[1]);
            Assert.EndsWith(", WARNING, second", astrLines[2]);
            Assert.EndsWith(", EXCEPTION, Exception Type: System.InvalidOperationException", astrLines[3]);

            // At 1 MB the 21st write finds the file too big: it starts again with a rollover line.
            pLog.SetMaxLogSize_MB(1);
            // 18 lines of 60,000 characters add 1,080,000 characters. That is above 1 MB whether
            // it means 1,000,000 or 1,048,576 bytes, so the limit is crossed within this loop.
            for (int i = 0; i < 18; i++) { pLog.LogInfoMsg(new string('x', 60000)); }
            pLog.LogInfoMsg("after");
            Assert.True(pLog.CloseLog());
            Assert.False(pLog.IsLogOpen());
            // Reading strFile again shows the rollover rewrote the same path. It now holds only
            // the header, the rollover row and "after"; Length 4 is those three plus the empty
            // string after the last line break, so none of the 60,000-character rows survive.
            astrLines = Lines(strFile);
            Assert.Equal(4, astrLines.Length);
            Assert.EndsWith(", INFORMATION, Log file rollover", astrLines[1]);
            Assert.EndsWith(", INFORMATION, after", astrLines[2]);

            // A closed log reports the failure instead of throwing.
            Assert.False(pLog.LogInfoMsg("closed").Success);
        }

        /// <summary>
        /// The app's own key is removed so its settings start unset. The legacy values are saved,
        /// changed and finally restored, and in between the app's own values are written and read
        /// back.
        /// </summary>
        [Fact]
        public void SupportLogSettings_RoundTripWithDefaults()
        {
            App eApp = App.AASM_VSS;
            // With throwOnMissingSubKey false, DeleteSubKeyTree does nothing when the key is
            // absent. This works both on a first run and after a run that left settings behind.
            Registry.LocalMachine.DeleteSubKeyTree(Reg.m_strStoreVirtualBaseKey_AASM, false);
            string strLegacy = NewDir("legacy");
            // Both legacy values are saved here because the registry store is shared with the
            // other tests; the last assertion writes them back.
            int iOldFlag = Reg.GetLegacySupportLogFlag();
            string strOldLegacy = Reg.GetLegacySupportLogDirectory();
            // Unset, the app follows the legacy switch mask, folder and the default size.
            Assert.True(Reg.SetLegacySupportLogFlag(1));
            Assert.True(Reg.SetLegacySupportLogDirectory(strLegacy));
            Assert.True(CSLogger.IsLoggingEnabled(eApp));
            Assert.True(CSLogger.GetLogDirectory(eApp, out string strDir));
            // GetLogDirectory hands the folder back with a trailing backslash added to what was
            // stored.
            Assert.Equal(strLegacy + @"\", strDir);
            Assert.Equal(100, Reg.GetSupportLogSizeLimit_MB(eApp));

            string strOwn = NewDir("own");
            // Once these app-level values exist they win over the legacy ones. The legacy flag is
            // still 1, yet IsLoggingEnabled now reads false, and the folder and size are the app's
            // own.
            Assert.True(CSLogger.DisableLogging(eApp));
            Assert.True(CSLogger.UpdateLogDirectory(eApp, strOwn));
            Assert.True(Reg.SetSupportLogSizeLimit_MB(eApp, 7));
            Assert.False(CSLogger.IsLoggingEnabled(eApp));
            Assert.True(CSLogger.GetLogDirectory(eApp, out strDir));
            Assert.Equal(strOwn + @"\", strDir);
            Assert.Equal(7, Reg.GetSupportLogSizeLimit_MB(eApp));
            // Apps sharing a key share their settings.
            Assert.Equal(7, Reg.GetSupportLogSizeLimit_MB(App.AASM_AuthConsole));
            // With &&, the directory is restored only after the flag restore succeeds; either
            // failure fails the assertion.
            Assert.True(Reg.SetLegacySupportLogFlag(iOldFlag) && Reg.SetLegacySupportLogDirectory(strOldLegacy));
        }

        /// <summary>
        /// Window position, group name and the hide flag are written and read back first. Then come
        /// an auto-mount policy with its status message and snapshot list, and last the
        /// online-upgrade settings.
        /// </summary>
        [Fact]
        public void Preferences_AutoMountPolicy_OnlineUpgrade_RoundTrip()
        {
            Assert.True(Reg.RecoveryMgr_SetLastSelectedManagementGroupName("NT-Prefs"));
            Assert.True(Reg.RecoveryMgr_SetHideSystemFilesAndFolders(false));
            Assert.True(Reg.RecoveryMgr_SetLastWindowPos_Main(10, 20, 300, 400));
            Assert.Equal("NT-Prefs", Reg.RecoveryMgr_GetLastSelectedManagementGroupName());
            Assert.False(Reg.RecoveryMgr_GetHideSystemFilesAndFolders());
            Assert.True(Reg.RecoveryMgr_GetLastWindowPos_Main(out int iTop, out int iLeft, out int iWidth, out int iHeight));
            // Values come back in the order they were written, which the getter names top, left,
            // width and height.
            Assert.Equal(new[] { 10, 20, 300, 400 }, new[] { iTop, iLeft, iWidth, iHeight });

            const string G = "NT-Group", V = "NT-Vol";
            // The count, paused and remote values read back below are 2, true and true. Since both
            // flags are true, this call does not show which bool parameter is which.
            Assert.True(Reg.RecoveryMgr_SetAutoMountPolicy(G, V, 2, true, true));
            Assert.True(Reg.RecoveryMgr_SetAutoMountPolicyStatusMessage(G, V, "paused by test"));
            Assert.True(Reg.RecoveryMgr_GetAutoMountPolicy(G, V, out int iCount, out bool bPaused, out string strMsg, out bool bRemote));
            Assert.Equal((2, true, "paused by test", true), (iCount, bPaused, strMsg, bRemote));
            // The two lists are parallel: the snapshot at each index is mounted at the path with
            // the same index.
            Assert.True(Reg.RecoveryMgr_UpdateAutoMountedSnapshotList(G, V, new List<string> { "S1", "S2" }, new List<string> { @"C:\m\S1", @"C:\m\S2" }));
            Assert.True(Reg.RecoveryMgr_GetAutoMountedSnapshotList(G, V, out List<string> snaps, out List<string> mounts));
            Assert.Equal(new[] { "S1", "S2" }, snaps);
            Assert.Equal(new[] { @"C:\m\S1", @"C:\m\S2" }, mounts);
            // The lookup is by snapshot name within the stored list, so a name not in it, like S3,
            // gives false.
            Assert.True(Reg.RecoveryMgr_IsSnapshotAutoMounted(G, V, "S2"));
            Assert.False(Reg.RecoveryMgr_IsSnapshotAutoMounted(G, V, "S3"));
            // After the delete the policy reads as missing and the group's key itself is gone,
            // since V was its only volume.
            Assert.True(Reg.RecoveryMgr_DeleteAutoMountPolicy(G, V));
            Assert.False(Reg.RecoveryMgr_GetAutoMountPolicy(G, V, out iCount, out bPaused, out strMsg, out bRemote));
            Assert.False(Reg.RegKeyExists(Reg.m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + G));

            // The time has whole seconds and no milliseconds, because the value read back is
            // compared for exact equality.
            var dtCheck = new DateTime(2024, 3, 9, 7, 5, 2);
            Assert.True(Reg.RecoveryMgr_SetOLUState(Reg.RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload));
            Assert.True(Reg.RecoveryMgr_SetOLUSource(Reg.RecoveryManagerOLUSourceType.eNetworkShare));
            // The interval text is stored and returned unchanged.
            Assert.True(Reg.RecoveryMgr_SetOLUCheckForUpdateInterval("3:30:PM:Sunday"));
            Assert.True(Reg.RecoveryMgr_SetOLULastCheckForUpdateTime(dtCheck));
            Assert.Equal(Reg.RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload, Reg.RecoveryMgr_GetOLUState());
            Assert.Equal(Reg.RecoveryManagerOLUSourceType.eNetworkShare, Reg.RecoveryMgr_GetOLUSource());
            Assert.Equal("3:30:PM:Sunday", Reg.RecoveryMgr_GetOLUCheckForUpdateInterval());
            Assert.Equal(dtCheck, Reg.RecoveryMgr_GetOLULastCheckForUpdateTime());
        }

        /// <summary>
        /// Zero means success for each cache call. For an unknown group, the read returns non-zero,
        /// sets the record to null and leaves a ref string untouched.
        /// </summary>
        [Fact]
        public void CredentialCache_StoresAndReturnsGroup_RefusesUnknown()
        {
            Assert.Equal(0, EvlatroCredentialCache.saveCredentials("NT-Cached", "admin", "secret", "10.0.0.1"));
            Assert.Equal(0, EvlatroCredentialCache.setCredentialCacheGroupIPs("NT-Cached", "10.0.0.1;10.0.0.2"));
            Assert.Equal(0, EvlatroCredentialCache.getCredentials("NT-Cached", out EvlatroCredentialRecord pRecord));
            Assert.Equal(("NT-Cached", "admin", "secret"), (pRecord.getManagementGroupName(), pRecord.getUserName(), pRecord.getPassword()));
            // The string must be initialised to be passed by ref; a successful call overwrites it.
            string strIPs = "";
            Assert.Equal(0, EvlatroCredentialCache.getCredentialCacheGroupIPs("NT-Cached", ref strIPs));
            Assert.Equal("10.0.0.1;10.0.0.2", strIPs);
            // Mono's registry keeps key names lower-cased.
            Assert.Contains(EvlatroCredentialCache.getAllCredentials(), r => String.Equals(r.getManagementGroupName(), "NT-Cached", StringComparison.OrdinalIgnoreCase));

            Assert.NotEqual(0, EvlatroCredentialCache.getCredentials("NT-Unknown", out pRecord));
            Assert.Null(pRecord);
            Assert.NotEqual(0, EvlatroCredentialCache.getCredentialCacheGroupIPs("NT-Unknown", ref strIPs));
            // This is still the list from the earlier read, so the failed lookup neither cleared
            // nor changed the ref argument.
            Assert.Equal("10.0.0.1;10.0.0.2", strIPs);
        }

        /// <summary>
        /// One address or a semicolon-separated list passes. A trailing semicolon, a dotted form
        /// with only two parts, or a plain name fails.
        /// </summary>
        [Theory]
        [InlineData("10.0.0.1", true)]
        [InlineData("10.0.0.1;192.168.1.254", true)]
        [InlineData("10.0.0.1;", false)]
        [InlineData("10.1", false)]
        [InlineData("group1", false)]
        public void IsIPAddress_AcceptsAddressesAndLists(string strValue, bool bExpected)
        {
            Assert.Equal(bExpected, EVLATROUtils.IsIPAddress(strValue));
        }

        /// <summary>
        /// "80001013" is read as hex and gives NothingFound with that same 32-bit code. "-4"
        /// carries a sign and "1FFFFFFFF" needs 33 bits, so both end as GaucheError with
        /// 0x80001001.
        /// </summary>
        [Fact]
        public void ResultCodes_HexBeforeDecimal()
        {
            // A reply's result is read as hex first; text of neither form, or too big, gives 0x80001001.
            Func<string, FenvoLio.ReturnInfo> Parse = strResult =>
            {
                var pDoc = new System.Xml.XmlDocument();
                // The document has just one response element, carrying result and description
                // attributes, which is the shape the parser reads the code from.
                pDoc.LoadXml("<gauche><response result='" + strResult + "' description='d'/></gauche>");
                return FenvoLio.Gauche.ParseResponseBlockForResultCode(pDoc);
            };
            FenvoLio.ReturnInfo ri = Parse("80001013");
            Assert.Equal((FenvoLio.ReturnInfo.Code.NothingFound, 0x80001013u), (ri.code, ri.GaucheErrorCode));
            foreach (string strResult in new[] { "-4", "1FFFFFFFF" })
            {
                ri = Parse(strResult);
                Assert.Equal((FenvoLio.ReturnInfo.Code.GaucheError, 0x80001001u), (ri.code, ri.GaucheErrorCode));
            }
        }

        [Fact]
        public void StoredValues_AreClampedOrRejected()
        {
            // A timeout of 500 reads back as 60 and 1 reads back as 5, so stored timeouts end up
            // between 5 and 60 seconds.
            Assert.True(Reg.SetDiscoveryTimeoutInSeconds(500));
            Assert.Equal(60u, Reg.GetDiscoveryTimeoutInSeconds());
            Assert.True(Reg.SetDiscoveryTimeoutInSeconds(1));
            Assert.Equal(5u, Reg.GetDiscoveryTimeoutInSeconds());
            // 70000 comes back as 65535, the largest value a 16-bit unsigned number holds.
            Assert.True(Reg.SetSupportLogSizeLimit_MB(App.Zero2VSA, 70000));
            Assert.Equal(65535, Reg.GetSupportLogSizeLimit_MB(App.Zero2VSA));

            // A malformed last check time reads as never; a window position needs four fields.
            Assert.True(Reg.SetRegistryString(Reg.m_strStoreVirtualBaseKey_RecoveryManager, Reg.m_valName_RMOnlineUpgradeLastCheckTime, "2024:13:1:0:0:0"));
            // Month 13 cannot parse, and the getter returns DateTime.MinValue instead of throwing.
            Assert.Equal(DateTime.MinValue, Reg.RecoveryMgr_GetOLULastCheckForUpdateTime());
            Assert.True(Reg.SetRegistryString(Reg.m_strStoreVirtualBaseKey_RecoveryManager, Reg.m_valName_RMSupportLogsWindowLastPos, "1,2,3"));
            // "1,2,3" has three fields, so the getter returns false.
            Assert.False(Reg.RecoveryMgr_GetLastWindowPos_SupportLogs(out _, out _, out _, out _));
        }

        /// <summary>
        /// An update fails before the policy key exists, and also when the two lists differ in
        /// length. Stored lists of different lengths make the getter return false with an empty,
        /// non-null snapshot list.
        /// </summary>
        [Fact]
        public void SnapshotLists_MustPairAndNeedThePolicyKey()
        {
            var pOne = new List<string> { "S1" };
            Assert.False(Reg.RecoveryMgr_UpdateAutoMountedSnapshotList("NT-Lists", "V", pOne, pOne));
            Assert.True(Reg.RecoveryMgr_SetAutoMountPolicy("NT-Lists", "V", 1, false, false));
            Assert.False(Reg.RecoveryMgr_UpdateAutoMountedSnapshotList("NT-Lists", "V", pOne, new List<string>()));
            // Writing the raw values directly gets past the updater's pairing check, leaving two
            // snapshots against one location.
            Assert.True(Reg.SetRegistryString(Reg.m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + @"NT-Lists\V", Reg.m_valName_RMAutoMountSnapshot, "S1;S2"));
            Assert.True(Reg.SetRegistryString(Reg.m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + @"NT-Lists\V", Reg.m_valName_RMAutoMountLocation, "M1"));
            Assert.False(Reg.RecoveryMgr_GetAutoMountedSnapshotList("NT-Lists", "V", out List<string> snaps, out _));
            Assert.Empty(snaps);
            // Deleting the policy leaves no NT-Lists key in the shared store.
            Assert.True(Reg.RecoveryMgr_DeleteAutoMountPolicy("NT-Lists", "V"));
        }
    }
}
