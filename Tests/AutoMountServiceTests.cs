/*
 * Tests of SyriRix, the auto-mount service: passes of MountSnapshot.Run as the worker makes
 * them, and the service itself started and stopped in this process through OnStart/OnStop, against
 * the storage system stand-in (HOST_STANDIN_STATE, set by test.sh). Each test uses a group of its
 * own name on node 127.0.0.9 and first clears every auto-mount policy, so the service passes only
 * over its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using FenvoLio;
using SyriRix;
using Xunit;
using static Tests.TestSupport;

namespace Tests
{
    public class AutoMountServiceTests
    {
        // The service as mono-service drives it.
        class Service : RecoveryManagerSnapshotAutoMountService
        {
            public void Start() { OnStart(null); }
            public void Stop() { OnStop(); }
            public Thread Worker { get { return (Thread)typeof(RecoveryManagerSnapshotAutoMountService).GetField("m_pWorkerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); } }
        }

        static readonly string m_strState = Environment.GetEnvironmentVariable("HOST_STANDIN_STATE");

        // Snapshot "<group>_<day>" of Vol1 created on 2024-03-<day>, with a readme naming it.
        static string Snap(string strGroup, int iDay, string strInside = "")
        {
            return "<snapshot name='" + strGroup + "_" + iDay + "' created='2024-03-0" + iDay + "T08:00:00' description='d' applicationManaged='false'>" +
                "<file path='docs\\readme.txt'>" + strGroup + "_" + iDay + "</file>" + strInside + "</snapshot>";
        }

        // What the GUI leaves behind: the stand-in's state for the group (this host's server, the
        // given volumes), the group's credentials cached, the auto-mount root and a policy for Vol1
        // with retention 2. Returns the root.
        static string Setup(string strGroup, string strVolumes, bool bPaused = false)
        {
            File.WriteAllText(m_strState, "<storage><host iqn='iqn.1991-05.com.example:amhost'/><group name='" + strGroup + "'><node address='127.0.0.9'/>" +
                "<user name='admin' password='secret' permissions='fffr'/><server name='ThisHost' iqn='iqn.1991-05.com.example:amhost' iscsiEnabled='true'/>" +
                strVolumes + "</group></storage>");
            Assert.True(API.CacheCredentialsReg("127.0.0.9", "admin", "secret").Success());
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(NorlaTor.EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManagerAutoMount, false);
            string strRoot = Path.Combine(Environment.GetEnvironmentVariable("TEST_RUN_DIR"), "automount", strGroup);
            Assert.True(API.SetAutoMountDirectory(strRoot));
            Assert.True(API.SetAutoMountPolicy(strGroup, "Vol1", 2, bPaused, "", false));
            if (!EventLog.SourceExists(Program.m_strEventSource)) { EventLog.CreateEventSource(Program.m_strEventSource, "Application"); }
            return strRoot;
        }

        // One pass for the group's policy, as the worker makes it: policies and mount root from
        // the storage side, the initiator cache reloaded and the auth-group cache cleared first.
        static bool Pass(string strGroup)
        {
            string strMountPoint = Path.GetTempPath();
            List<API.AutoMountPolicy> policies = null;
            Assert.True(API.GetAutoMountPolicy(ref strMountPoint, ref policies).Success());
            API.LoadLocalInitiatorCache();
            API.ClearAuthGroupCache();
            return MountSnapshot.Run(policies.Single(p => p.ManagementGroupName == strGroup), strMountPoint);
        }

        // The snapshot names the service recorded for the group's policy, and their folders.
        static List<string> Recorded(string strGroup, out List<string> paths)
        {
            List<string> names;
            RegistrySettings.GetAutoMountedSnapshotList(strGroup, "Vol1", out names, out paths);
            return names;
        }

        static List<string> Recorded(string strGroup)
        {
            List<string> paths;
            return Recorded(strGroup, out paths);
        }

        // The service's events since iFrom as "<id> <text>".
        static List<string> Events(int iFrom = 0)
        {
            return new EventLog("Application").Entries.Cast<EventLogEntry>().Where(e => e.Source == Program.m_strEventSource)
                .Skip(iFrom).Select(e => e.InstanceId + " " + e.Message.Trim()).ToList();
        }

        static string Readme(string strRoot, string strGroup, string strSnap)
        {
            string strFile = Path.Combine(strRoot, strGroup, strSnap, "docs", "readme.txt");
            return File.Exists(strFile) ? File.ReadAllText(strFile) : null;
        }

        [Fact]
        public void Pass_MountsTwoNewestSnapshots_RecordsThemAndWritesSuccessEvents_AndKeepsThemWhenTheQueryFails()
        {
            string strRoot = Setup("AMKeep", "<volume name='Vol1'>" + Snap("AMKeep", 1) + Snap("AMKeep", 3) + Snap("AMKeep", 2) + "</volume>");
            int iEvents = Events().Count;
            Assert.True(Pass("AMKeep"));

            Assert.Equal(new[] { "AMKeep_3", "AMKeep_2", null }, new[] { 3, 2, 1 }.Select(i => Readme(strRoot, "AMKeep", "AMKeep_" + i)));
            List<string> paths;
            Assert.Equal(new[] { "AMKeep_3", "AMKeep_2" }, Recorded("AMKeep", out paths));
            Assert.Equal(new[] { "AMKeep_3", "AMKeep_2" }, paths.Select(p => File.ReadAllText(p + "docs\\readme.txt")));
            Assert.Equal(new[] { "1 Successfully mounted snapshot: AMKeep_3", "1 Successfully mounted snapshot: AMKeep_2" }, Events(iEvents));

            // A failed snapshot query ends the pass and keeps the record.
            File.WriteAllText(m_strState, File.ReadAllText(m_strState).Replace("secret", "changed"));
            Assert.False(Pass("AMKeep"));
            Assert.Equal(new[] { "AMKeep_3", "AMKeep_2" }, Recorded("AMKeep"));
        }

        [Fact]
        public void Pass_AfterNewerSnapshot_MountsItAndUnmountsAndUnassignsTheOldest()
        {
            string strRoot = Setup("AMRoll", "<volume name='Vol1'>" + Snap("AMRoll", 1) + Snap("AMRoll", 2) + "</volume>");
            Assert.True(Pass("AMRoll"));
            File.WriteAllText(m_strState, File.ReadAllText(m_strState).Replace("</volume>", Snap("AMRoll", 3) + "</volume>"));
            Assert.True(Pass("AMRoll"));

            Assert.Equal(new[] { "AMRoll_3", "AMRoll_2", null }, new[] { 3, 2, 1 }.Select(i => Readme(strRoot, "AMRoll", "AMRoll_" + i)));
            Assert.Equal(new[] { "AMRoll_3", "AMRoll_2" }, Recorded("AMRoll"));
            XElement oldest = XDocument.Load(m_strState).Descendants("snapshot").Single(s => (string)s.Attribute("name") == "AMRoll_1");
            Assert.Empty(oldest.Elements("assignment"));
            Assert.DoesNotContain(XDocument.Load(m_strState).Descendants("connection"), c => (string)c.Attribute("volume") == "AMRoll_1");
        }

        [Fact]
        public void Pass_KeepsWholeSnapshotSetAndCountsOnlyThePolicysVolume()
        {
            // Vol2's newer snapshots do not count; AMSet_2's set member on Vol2 is mounted with it
            // and recorded; a snapshot already mounted here is adopted.
            string strRoot = Setup("AMSet", "<volume name='Vol1'>" + Snap("AMSet", 1) + Snap("AMSet", 2, "<member name='AMSet_8'/>") + Snap("AMSet", 3) +
                "</volume><volume name='Vol2'>" + Snap("AMSet", 8, "<member name='AMSet_2'/>") + Snap("AMSet", 9) + "</volume>");
            Assert.True(Pass("AMSet"));
            Assert.Equal(new[] { "AMSet_2", "AMSet_3", "AMSet_8" }, Recorded("AMSet").OrderBy(s => s));
            Assert.Null(Readme(strRoot, "AMSet", "AMSet_9"));
            Assert.Equal("AMSet_8", Readme(strRoot, "AMSet", "AMSet_8"));
            Assert.True(Pass("AMSet"));
            Assert.Equal(3, Recorded("AMSet").Count);
        }

        [Fact]
        public void Pass_WithoutAuthGroupForThisHost_WarnsAndRecordsNothing()
        {
            Setup("AMNoAg", "<volume name='Vol1'>" + Snap("AMNoAg", 1) + "</volume>");
            File.WriteAllText(m_strState, File.ReadAllText(m_strState).Replace("amhost' iscsiEnabled", "other' iscsiEnabled"));
            int iEvents = Events().Count;
            Assert.True(Pass("AMNoAg"));
            Assert.Empty(Recorded("AMNoAg"));
            Assert.All(Events(iEvents), e => Assert.StartsWith("2 ", e));
            Assert.Contains(Events(iEvents), e => e.Contains("AMNoAg_1"));
        }

        [Fact]
        public void Service_SkipsPausedPolicy_ReportsGroupWithoutCredentialsAndGoesOn()
        {
            string strRoot = Setup("AMPause", "<volume name='Vol1'>" + Snap("AMPause", 1) + "</volume>", true);
            // Sorts after AMPause, so its events come once the paused policy has been passed over.
            Assert.True(API.SetAutoMountPolicy("AMZNoCreds", "Vol1", 2, false, "", false));
            int iEvents = Events().Count;
            Service svc = new Service();
            svc.Start();
            try
            {
                Assert.True(WaitFor(() => Events(iEvents).Any(e => e.StartsWith((int)EventLogEvents.AutomountPolicyMountFailure + " ") && e.Contains("amznocreds"))));
                Assert.Contains(Events(iEvents), e => e.StartsWith((int)Program.EventID.CredentialsAreNotFetched + " ") && e.Contains("amznocreds"));
                Assert.Null(Readme(strRoot, "AMPause", "AMPause_1"));

                Assert.True(API.SetAutoMountPolicy("AMPause", "Vol1", 2, false, "", false));
                Assert.True(WaitFor(() => Readme(strRoot, "AMPause", "AMPause_1") != null));
            }
            finally
            {
                svc.Stop();
                API.DeleteAutoMountPolicy("AMZNoCreds", "Vol1");
            }
        }

        [Fact]
        public void Service_OnStop_EndsTheWorker()
        {
            Setup("AMStop", "<volume name='Vol1'>" + Snap("AMStop", 1) + "</volume>");
            Service svc = new Service();
            svc.Start();
            Assert.True(WaitFor(() => Recorded("AMStop").Count == 1));
            Stopwatch sw = Stopwatch.StartNew();
            svc.Stop();
            Assert.False(svc.Worker.IsAlive);
            Assert.True(sw.ElapsedMilliseconds < 2000, "the worker was aborted");
        }
    }
}
