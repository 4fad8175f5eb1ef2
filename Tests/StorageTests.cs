/*
 * Tests of FenvoLio's storage jobs through its own API, against the storage system stand-in
 * (stubs/): credentials, discovery, volumes and snapshots, auth groups, mount and unmount, file
 * search in mounted snapshots and auto-mount policies. Each test writes the stand-in's state file
 * (HOST_STANDIN_STATE, set by test.sh) for a group of its own name, since the credential cache and
 * the API's caches outlive a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenvoLio;
using Microsoft.Win32;
using Xunit;
using static Tests.TestSupport;
using Code = FenvoLio.ReturnInfo.Code;

namespace Tests
{
    public class StorageTests
    {
        /// <summary>
        /// The same initiator name goes on the host and on the ThisHost server, which is what makes
        /// ThisHost this host's auth group.
        /// </summary>
        const string Iqn = "iqn.1991-05.com.example:testhost";
        /// <summary>
        /// These are the two node addresses joined by a semicolon, the same form discovery returns
        /// for the group.
        /// </summary>
        const string Ips = "127.0.0.2;127.0.0.3";

        // The stand-in's state: this host, and one group with two nodes on this machine, a full and
        // a read-only user, a server for this host and one for another host, and the given volumes.
        static void WriteState(string strGroup, string strVolumes, string strConnections = "")
        {
            File.WriteAllText(Environment.GetEnvironmentVariable("HOST_STANDIN_STATE"),
                "<storage><host iqn='" + Iqn + "'>" + strConnections + "</host><group name='" + strGroup + "'>" +
                "<node address='127.0.0.2'/><node address='127.0.0.3'/><user name='admin' password='secret' permissions='fffr'/>" +
                "<user name='viewer' password='secret' permissions='rrrr'/><server name='ThisHost' iqn='" + Iqn + "' iscsiEnabled='true'/>" +
                "<server name='Other' iqn='iqn.1991-05.com.example:other' iscsiEnabled='true'/>" + strVolumes + "</group></storage>");
        }

        // A snapshot created on 2024-03-<day>, with its assignments and files.
        static string Snap(string strName, int iDay, string strInside = "")
        {
            // iDay is appended after a fixed 0, so it has to be a single digit; 5 gives day 05 at
            // 08:00.
            return "<snapshot name='" + strName + "' created='2024-03-0" + iDay + "T08:00:00' description='daily' applicationManaged='false'>" + strInside + "</snapshot>";
        }

        // The group's snapshots with their mount state, after caching the admin's credentials and
        // loading this host's initiators and the group's auth groups, as the GUI does.
        static List<API.SnapshotInfo> Snapshots(string strGroup)
        {
            API.LoadLocalInitiatorCache();
            Assert.Equal(Code.Success, API.CacheCredentialsReg("127.0.0.2", "admin", "secret").code);
            Assert.Equal(Code.Success, API.RefreshAuthGroupCache(strGroup, "", "", "").code);
            List<API.SnapshotInfo> list = null;
            API.GetVolumeAndSnapshotInfoFromMG(strGroup, "admin", "secret", null, null, API.AppManagedType.All, DateTime.MinValue, DateTime.MaxValue, ref list, null, 0, 100);
            return list;
        }

        // Mounts the snapshot under strRoot with the auth group the API picks; returns its folder.
        static string Mount(API.SnapshotInfo si, string strRoot)
        {
            AuthGroup ag;
            Transport eTransport;
            // The auth group and transport chosen here are the ones MountSnapshot receives, and
            // strPath receives the mounted folder.
            Assert.True(API.SelectAuthGroupForSnapshotMount(si, out ag, out eTransport));
            string strPath = "";
            Assert.Equal(Code.Success, API.MountSnapshot(si.ManagementGroupName, "127.0.0.2", "admin", "secret", strRoot, si, ag, eTransport, ref strPath).code);
            return strPath;
        }

        [Fact]
        public void Credentials_CacheVerifyListClear_RefuseWrongPasswordAndPartialRights()
        {
            WriteState("MGCred", "");
            Assert.Equal(Code.Success, API.CacheCredentialsReg("127.0.0.2", "admin", "secret").code);
            List<string> names;
            API.GetCachedManagementGroupNames(out names);
            Assert.Contains("MGCred", names);
            List<Credentials> creds;
            API.GetCachedManagementGroupCredentials(out creds);
            Credentials cached = creds.Single(c => c.ManagementGroup == "MGCred");
            Assert.Equal(new[] { "admin", "secret", "127.0.0.2" }, new[] { cached.UserName, cached.Password, cached.IpAddress });

            // The group name alone: address and credentials come from the cache.
            Credentials byName = new Credentials { ManagementGroup = "MGCred" };
            // VerifyCredentials fills in address and credentials from the cache and marks the
            // passed object as tested.
            Assert.Equal(Code.Success, API.VerifyCredentials(byName).code);
            Assert.True(byName.TestedCredentials);
            // A wrong password, and the viewer user with the right password, both give
            // GaucheCredentialsFailed. The two users differ only in their permissions string.
            Assert.Equal(Code.GaucheCredentialsFailed, API.VerifyCredentials(new Credentials { ManagementGroup = "MGCred", IpAddress = Ips, UserName = "admin", Password = "wrong" }).code);
            Assert.Equal(Code.GaucheCredentialsFailed, API.VerifyCredentials(new Credentials { ManagementGroup = "MGCred", IpAddress = Ips, UserName = "viewer", Password = "secret" }).code);

            Assert.Equal(Code.Success, API.ClearCredentialsReg("MGCred").code);
            API.GetCachedManagementGroupNames(out names);
            Assert.DoesNotContain("MGCred", names);
            // Clearing a group that is no longer cached gives Failed, not Success.
            Assert.Equal(Code.Failed, API.ClearCredentialsReg("MGCred").code);
        }

        [Fact]
        public void Discovery_FindsGroupsAndTheirAddresses()
        {
            WriteState("MGDisc", "");
            SortedDictionary<string, string> groups = null;
            // DiscoverGroups maps each group name to its address list; an unknown group gives
            // ErrorToDiscoverGroup.
            Assert.Equal(Code.Success, API.DiscoverGroups(ref groups).code);
            Assert.Equal(Ips, groups["MGDisc"]);
            string strIps = null;
            Assert.Equal(Code.Success, API.DiscoverGroupIP("MGDisc", ref strIps).code);
            Assert.Equal(Ips, strIps);
            Assert.Equal(Code.ErrorToDiscoverGroup, API.DiscoverGroupIP("MGNone", ref strIps).code);
        }

        [Fact]
        public void Group_ListsVolumesAndSnapshotsWithMountState()
        {
            // Four snapshots cover four mount states. Assigned to Other gives RemoteAssign,
            // assigned to ThisHost gives LocalAssign, no assignment gives None, and assigned to
            // ThisHost with a matching connection on the host gives LocalMount.
            WriteState("MGVol", "<volume name='Vol1'>" + Snap("V1_SS_1", 1, "<assignment server='Other' access='rw' transport='iscsi'/>") +
                Snap("V1_SS_2", 2, "<assignment server='ThisHost' access='rw' transport='iscsi'/>") + "</volume><volume name='Vol2'>" + Snap("V2_SS_1", 1) +
                Snap("V2_SS_2", 2, "<assignment server='ThisHost' access='rw' transport='iscsi'/>") + "</volume>",
                @"<connection group='MGVol' volume='V2_SS_2' device='\\?\Volume{1}\' target='127.0.0.2' transport='iscsi' mountpoint='/mnt/v\'/>");
            List<API.SnapshotInfo> snaps = Snapshots("MGVol");
            List<API.VolumeInfo> vols;
            // The * filter returns both volumes, and the same call fails with the wrong password.
            Assert.Equal(Code.Success, API.GetVolumeInfo("MGVol", "admin", "secret", "*", out vols).code);
            Assert.Equal(new[] { "Vol1", "Vol2" }, vols.Select(v => v.VolumeName));
            Assert.Equal(Code.GaucheCredentialsFailed, API.GetVolumeInfo("MGVol", "admin", "wrong", "*", out vols).code);
            Assert.Equal(new[] { "V1_SS_1 Vol1 RemoteAssign", "V1_SS_2 Vol1 LocalAssign", "V2_SS_1 Vol2 None", "V2_SS_2 Vol2 LocalMount" },
                snaps.Select(s => s.SnapshotName + " " + s.VolumeName + " " + s.MountStatus));
        }

        [Fact]
        public void AuthGroup_PickedForThisHostsInitiator_NoneWhenNoServerHasIt()
        {
            WriteState("MGAuth", "<volume name='Vol1'>" + Snap("A_SS_1", 1) + "</volume>");
            // ThisHost is picked because its initiator name matches this host's; Other has a
            // different one.
            Assert.Equal(Code.Success, API.LoadLocalInitiatorCache().code);
            API.SnapshotInfo si = Snapshots("MGAuth").Single();
            AuthGroup ag;
            Transport eTransport;
            Assert.True(API.SelectAuthGroupForSnapshotMount(si, out ag, out eTransport));
            Assert.Equal("ThisHost", ag.AuthGroupName);
            Assert.Equal(Transport.iSCSI, eTransport);

            // This host's server now has another initiator name.
            string strState = Environment.GetEnvironmentVariable("HOST_STANDIN_STATE");
            // Only the ThisHost server's name changes. The host element keeps Iqn, so no server
            // matches any more.
            File.WriteAllText(strState, File.ReadAllText(strState).Replace("'ThisHost' iqn='" + Iqn, "'ThisHost' iqn='" + Iqn + ".moved"));
            Assert.Equal(Code.Success, API.RefreshAuthGroupCache("MGAuth", "", "", "").code);
            // The same si is reused, so the failure comes from the refreshed auth-group cache, not
            // from a new listing.
            Assert.False(API.SelectAuthGroupForSnapshotMount(si, out ag, out eTransport));
        }

        [Fact]
        public void Snapshot_MountListUnmountUnassign()
        {
            // The snapshot holds one file, docs\a.txt, whose content is "alpha".
            WriteState("MGMount", "<volume name='Vol1'>" + Snap("M_SS_1", 1, @"<file path='docs\a.txt'>alpha</file>") + "</volume>");
            string strRoot = NewDir("mount");
            // The default manual mount directory is set to the same root the mount below is given.
            RegistrySettings.SetDefaultManualMountDirectory(strRoot);
            // Windows automount, which a mount switches on, is on while NoAutoMount is 0.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\MountMgr\"))
            {
                // NoAutoMount set to 1 reads as off, and SetWindowsAutoMountState(true) turns
                // automount back on.
                key.SetValue("NoAutoMount", 1);
                Assert.False(RegistrySettings.IsWindowsAutoMountEnabled());
                RegistrySettings.SetWindowsAutoMountState(true);
                Assert.True(RegistrySettings.IsWindowsAutoMountEnabled());
            }
            string strPath = Mount(Snapshots("MGMount").Single(), strRoot);
            // The mount lays the snapshot out under the root, then the group name, then the
            // snapshot name, so the file is reachable by its path inside the snapshot.
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(strRoot, "MGMount", "M_SS_1", "docs", "a.txt")));

            List<API.SnapshotInfo> mounted;
            // Null filters with the full date range ask for every mounted snapshot. This one comes
            // back with the path Mount returned and with LocalMount.
            Assert.Equal(Code.Success, API.GetMountedSnapshotInfo(null, null, null, API.AppManagedType.All, DateTime.MinValue, DateTime.MaxValue, out mounted).code);
            API.SnapshotInfo si = mounted.Single();
            Assert.Equal(new object[] { "M_SS_1", "Vol1", strPath, API.ServerMountStatus.LocalMount }, new object[] { si.SnapshotName, si.VolumeName, si.MountPath, si.MountStatus });
            // The cache runs only around the read from it and is stopped right after.
            API.MountedSnapshotCache.StartCache();
            List<API.SnapshotInfo> cached;
            API.GetMountedSnapshotInfoFromCache("MGMount", null, null, API.AppManagedType.All, DateTime.MinValue, DateTime.MaxValue, out cached);
            API.MountedSnapshotCache.StopCache(true);
            Assert.Equal("M_SS_1", cached.Single().SnapshotName);

            Assert.Equal(Code.Success, API.UnmountSnapshot(si).code);
            // Unmounting removes the group's folder under the root; unassigning then takes the
            // snapshot back to None.
            Assert.False(Directory.Exists(Path.Combine(strRoot, "MGMount")));
            Assert.Equal(Code.Success, API.UnassignSnapshotFromThisHost(si).code);
            Assert.Equal(API.ServerMountStatus.None, Snapshots("MGMount").Single().MountStatus);
        }

        [Fact]
        public void SearchFile_ByNamePatternAndSnapshotDate()
        {
            // S_SS_1 (day 1) holds docs\report.txt and notes.txt, and S_SS_2 (day 5) holds
            // docs\report.txt. Both are mounted before searching.
            WriteState("MGSearch", "<volume name='Vol1'>" + Snap("S_SS_1", 1, @"<file path='docs\report.txt'>1</file><file path='notes.txt'>n</file>") +
                Snap("S_SS_2", 5, @"<file path='docs\report.txt'>2</file>") + "</volume>");
            string strRoot = NewDir("search");
            Snapshots("MGSearch").ForEach(si => Mount(si, strRoot));
            ProgressStatusCoordinator pc = new ProgressStatusCoordinator();
            List<API.FileSearch> found = null;
            // There are two space-separated patterns. report* matches report.txt in both snapshots
            // (2), and *.txt matches those two plus notes.txt (3), so a file fitting both patterns
            // counts once for each, giving 5.
            Assert.Equal(Code.Success, API.SearchFile("MGSearch", "report* *.txt", null, null, DateTime.MinValue, DateTime.MaxValue, true, ref pc, ref found, 0, 100).code);
            Assert.Equal(5, found.Count);
            // From day 3 on only S_SS_2 remains, and report* finds one file there, created at
            // 08:00 on day 5.
            Assert.Equal(Code.Success, API.SearchFile("MGSearch", "report*", null, null, new DateTime(2024, 3, 3), DateTime.MaxValue, true, ref pc, ref found, 0, 100).code);
            Assert.Equal(new DateTime(2024, 3, 5, 8, 0, 0), found.Single().SnapshotCreationDate);
            // No .xls file exists, which gives NothingFound rather than Success with an empty
            // list.
            Assert.Equal(Code.NothingFound, API.SearchFile("MGSearch", "*.xls", null, null, DateTime.MinValue, DateTime.MaxValue, true, ref pc, ref found, 0, 100).code);
        }

        [Fact]
        public void AutoMountPolicies_SetPauseListReadDelete()
        {
            // The volumes have no snapshots, so only the policies are exercised.
            WriteState("MGAuto", "<volume name='Vol1'/><volume name='Vol2'/>");
            string strRoot = NewDir("automount");
            Assert.True(API.SetAutoMountDirectory(strRoot));
            // As read back below, the count maps to RetentionCount and the last argument to
            // m_bIsRemoteVolume, true only for Vol2. Vol1's paused state and message come from
            // PauseAutoMountPolicy.
            Assert.True(API.SetAutoMountPolicy("MGAuto", "Vol1", 3, false, "", false));
            Assert.True(API.SetAutoMountPolicy("MGAuto", "Vol2", 2, false, "", true));
            Assert.True(API.PauseAutoMountPolicy("MGAuto", "Vol1", true, "maintenance"));
            List<API.AutoMountPolicy> policies = null;
            Assert.Equal(Code.Success, API.GetAllAutoMountPolicies(ref policies).code);
            // Each policy becomes one string, sorted so the check ignores list order; Vol2's empty
            // message leaves a trailing space.
            Assert.Equal(new[] { "Vol1 3 True False maintenance", "Vol2 2 False True " },
                policies.Where(p => p.ManagementGroupName == "MGAuto").Select(p => p.VolumeName + " " + p.RetentionCount + " " + p.Paused + " " + p.m_bIsRemoteVolume + " " + p.Message).OrderBy(s => s));

            string strPath = "";
            Assert.True(API.DeleteAutoMountPolicy("MGAuto", "Vol1"));
            // GetAutoMountPolicy returns the auto-mount root along with the remaining policies.
            Assert.Equal(Code.Success, API.GetAutoMountPolicy(ref strPath, ref policies).code);
            // The returned root may end with a separator, so either kind is trimmed before
            // comparing.
            Assert.Equal(strRoot, strPath.TrimEnd('\\', '/'));
            Assert.Equal(new[] { "Vol2" }, policies.Where(p => p.ManagementGroupName == "MGAuto").Select(p => p.VolumeName));
        }
    }
}
