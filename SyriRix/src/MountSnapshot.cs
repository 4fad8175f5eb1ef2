/*
 * Reconciles one volume's automount policy with the snapshots its management group reports. Run
 * gets credentials and the group's address list, then lists every snapshot. It picks the newest
 * snapshots of the policy's volume up to the retention count and expands them into a composite
 * mount set. It mounts or adopts the members of that set, unmounts previously recorded snapshots
 * that have left the set, and writes the new name and path lists to the registry. ServiceMount and
 * ServiceUnmount each handle one snapshot and report to the event log, and any exception ends the
 * run with false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using FenvoLio;
using static FenvoLio.API;

namespace SyriRix
{
    /// <summary>
    /// Holds no fields, so each call to Run works only from its arguments, the registry and the
    /// management group, and policies can be processed one after another without state carried
    /// between them.
    /// </summary>
    public static class MountSnapshot
    {        
        /// <summary>
        /// Run the MountSnapshot
        /// </summary>
        /// <param name="pPolicy"></param>
        /// <param name="strMountPoint"></param>
        /// <returns></returns>
        public static bool Run(AutoMountPolicy pPolicy, String strMountPoint)
        {
            // Returns false only when credentials, the address list or the snapshot list cannot
            // be obtained or an exception is thrown; individual mount or unmount failures are
            // logged and the run still returns true.
            Common.LogMessage("ServiceMountSnapshot::Run - Enter, Policy volume: " + pPolicy.VolumeName + " Mount point: " + strMountPoint);

            try
            {                
                /// first fetch credentials associated with this management group
                String strManagementGroupCredUserName = "";
                String strManagementGroupCredPassword = "";
                // Credentials are read from the registry by management group name; without them no
                // later call can authenticate, so the run stops here with a
                // CredentialsAreNotFetched error event.
                ReturnInfo result = API.FetchCredentialsReg(pPolicy.ManagementGroupName, ref strManagementGroupCredUserName, ref strManagementGroupCredPassword);
                if (result.code != ReturnInfo.Code.Success)
                {  
                    Common.LogMessage("ServiceMountSnapshot::Run - failed to get credentials for management group: " + pPolicy.ManagementGroupName);
                    EventLog.WriteEntry(Program.m_strEventSource, String.Format(Program.GetResourceString("ErrorEventMsg_FailedToGetCredentials"), pPolicy.ManagementGroupName, (result.ToString()+" "+result.message)), EventLogEntryType.Error, (int)Program.EventID.CredentialsAreNotFetched);
                    return false;
                }

                /// get the IP address list to the management group
                String strGroupIpAddrList = null;
                // The registry value is tried first and discovery only when it is missing, so the
                // run stops only when both sources fail.
                result = RegistrySettings.FetchGroupIPReg(pPolicy.ManagementGroupName, out strGroupIpAddrList);
                if (result.code != ReturnInfo.Code.Success)
                {
                    // didn't find the registry setting for the ip address list
                    // so try to discover the management groups IP address list
                    if (API.DiscoverGroupIP(pPolicy.ManagementGroupName, ref strGroupIpAddrList).code != ReturnInfo.Code.Success)
                    {
                        Common.LogMessage("ServiceMountSnapshot::Run - failed to get ip address list for management group: " + pPolicy.ManagementGroupName);
                        EventLog.WriteEntry(Program.m_strEventSource, String.Format(result.ToString()+" "+result.message), EventLogEntryType.Error, (int)Program.EventID.FailedToDiscoverGroupIP);
                        return false;
                    }
                }

                /// get all the snapshots for the management group
                List<SnapshotInfo> allSnapList = null;
               
                // Asks for snapshots across the group with empty strings and the full
                // DateTime.MinValue to DateTime.MaxValue range; narrowing to the policy's volume
                // happens locally below.
                result = API.GetVolumeAndSnapshotInfoFromMG(strGroupIpAddrList,
                                                            strManagementGroupCredUserName,
                                                            strManagementGroupCredPassword,
                                                            String.Empty,
                                                            String.Empty,
                                                            AppManagedType.All,
                                                            DateTime.MinValue,
                                                            DateTime.MaxValue,
                                                            ref allSnapList,
                                                            null,
                                                            0, 100);
                // A failed query ends the run, so the recorded list is not replaced by an empty one.
                if (result.Failure() && !result.NothingFound())
                {
                    Common.LogMessage("ServiceMountSnapshot::Run - failed to get snapshots for management group: " + pPolicy.ManagementGroupName);
                    EventLog.WriteEntry(Program.m_strEventSource, String.Format(Program.GetResourceString("ErrorEventMsg_FailedToGetVolumeSnapshots"), pPolicy.VolumeName, (result.ToString()+" "+result.message)), EventLogEntryType.Error, (int)Program.EventID.FailedToGetVolumeSnapshots);
                    return false;
                }
                Common.LogMessage("ServiceMountSnapshot::Run - MG: " + pPolicy.ManagementGroupName + " Number of snapshots found: " + allSnapList.Count);

                /// filter out snapshots that are mounted
                List<SnapshotInfo> mountedSnapList = new List<SnapshotInfo>();
                // Keeps only snapshots reporting LocalMount, so mountedSnapList is everything
                // currently mounted, whoever mounted it.
                foreach (SnapshotInfo si in allSnapList)
                {
                    Common.LogMessage("\tSnap: " + si.SnapshotName + " - " + si.MountStatusString);

                    switch (si.MountStatus)
                    {
                        case ServerMountStatus.LocalMount:
                        {
                            mountedSnapList.Add(si);
                            break;
                        }
                        default:
                        {
                            break;
                        }
                    }
                }

                /// fetch the snapshots that are considered owned by this
                /// process, based upon values in the registry
                /// filter out snapshots within registry
                List<string> autoMountedSnapNames = null, autoMountedSnapPaths = null;
                // The registry holds parallel name and path lists of snapshots this service
                // recorded for the volume on an earlier run; a failed read is only logged and the
                // run continues.
                if (!RegistrySettings.GetAutoMountedSnapshotList(pPolicy.ManagementGroupName,
                                                                 pPolicy.VolumeName,
                                                                 out autoMountedSnapNames, out autoMountedSnapPaths))
                {
                    Common.LogMessage("ServiceMountSnapshot::Run - failed to get automounted snapshot list for management group: " + pPolicy.ManagementGroupName);
                }

                List<SnapshotInfo> autoMountSnapList = new List<SnapshotInfo>();
                // Intersects the recorded names with the currently mounted snapshots by CompareTo
                // equality, adding at most one entry per name: with A and B recorded but only B
                // mounted, autoMountSnapList is [B], and A is neither unmounted nor recorded
                // again.
                foreach (string strRecordedName in autoMountedSnapNames)
                {
                    foreach (SnapshotInfo siMounted in mountedSnapList)
                    {
                        if (siMounted.SnapshotName.CompareTo(strRecordedName) == 0)
                        {
                            autoMountSnapList.Add(siMounted);
                            break;
                        }
                    }
                }

                Common.LogMessage("ServiceMountSnapshot::Run - Volume: " + pPolicy.VolumeName
                    + " Number of actively automounted snapshots found: " + autoMountSnapList.Count);

                foreach (SnapshotInfo ss in autoMountSnapList)
                {
                    Common.LogMessage("\tVolume Auto Mounted Snap: " + ss.SnapshotName);
                }

                /// filter out snapshots based on the policy (sorted from newest to oldest) --
                ///    must also be snapshots of the volume associated with the policy
                List<SnapshotInfo> sortedSnapList = new List<SnapshotInfo>();
                // A candidate must match the policy on both management group and volume name, so
                // snapshots of other volumes never count toward the retention number.
                foreach (SnapshotInfo si in allSnapList)
                {
                    if (si.ManagementGroupName.CompareTo(pPolicy.ManagementGroupName) ==  0 &&
                        si.VolumeName.CompareTo(pPolicy.VolumeName) ==  0)
                    {
                        sortedSnapList.Add(si);
                    }
                }
                // Names containing a semicolon are removed before sorting, so the retention count
                // never selects them.
                sortedSnapList.RemoveAll((ss) => { return ss.SnapshotName.Contains(";"); });

                // After this sort index 0 is the newest snapshot, which the selection loop below
                // relies on.
                sortedSnapList.Sort(API.CompareSnapshotInfoByDateNewestToOldest);

                Common.LogMessage("ServiceMountSnapshot::Run - Volume: " + pPolicy.VolumeName 
                    + " Number of available snapshots for this volume: " + sortedSnapList.Count);
                foreach (SnapshotInfo ss in sortedSnapList)
                {
                    Common.LogMessage("\tVolume Available Snap: " + ss.SnapshotName);
                }

                /// determine the number of snapshots to be mounted/maintained
                int targetAutoMountedSnaps = Math.Min(pPolicy.RetentionCount, sortedSnapList.Count);

                Common.LogMessage("MountSnapshot::Run"
                    + "\n\ttargetautoMountSnap count: " + targetAutoMountedSnaps
                    + "\n\tNumber of active automount snaps: " + autoMountSnapList.Count
                    + "\n\tAvailable snap count: " + sortedSnapList.Count);

                /// extract the snapshot records from the sorted list based
                /// upon the policy value
                List<SnapshotInfo> finalAssociatedSnapList = new List<SnapshotInfo>();
                // Takes the newest targetAutoMountedSnaps entries. With RetentionCount 3 and five
                // candidates, indices 0 to 2 are taken; with only two candidates, Math.Min caps
                // the count at 2 so the index stays in range. A RetentionCount of 0 selects
                // nothing.
                for ( int iSnap = 0; iSnap < targetAutoMountedSnaps; ++iSnap)
                {
                    SnapshotInfo si = sortedSnapList[iSnap];
                    finalAssociatedSnapList.Add(si);
                }

                /// we always mount/unmount as a set, consisting of all snapshots that are on
                /// the volume (regardless of whether or not they were created by us)
                List<SnapshotInfo> mountSnapList = API.BuildCompositeAssociatedSnapList(ref allSnapList, ref finalAssociatedSnapList);
               
                // mountSnapList is the complete desired set; it drives both the mounts below and
                // the decision about which recorded snapshots to unmount.
                Common.LogMessage("ServiceMountSnapshot::Run - Volume: " + pPolicy.VolumeName 
                    + " Number of snapshots to mount for this volume: " + mountSnapList.Count);

                foreach (SnapshotInfo ss in mountSnapList)
                {
                    Common.LogMessage("Snapshot Name: " + ss.SnapshotName);
                }

                /// build list of snapshot names to mount
                List<SnapshotInfo> newlyMountedSnapshots = new List<SnapshotInfo>();

                // A break inside the switch leaves only the switch, so this flag carries the pause
                // decision to the check at the end of the loop body, which then stops processing
                // the remaining snapshots.
                bool policyPaused = false;

                /// iterate over the snapshots that we'd like to have mounted
                /// and attempt to mount them if needed, the other mounted snapshots should be considered
                /// to be consumed by others and left alone
                foreach (SnapshotInfo si in mountSnapList)
                {
                    ServerMountStatus ms = si.MountStatus;

                    Common.LogMessage("ServiceMountSnapshot::Run - processing snapshot: " + si.SnapshotName 
                        + " Mount Status: "+SnapshotInfo.MountStatusToString(ms));

                    // None, LocalAssign, LocalConnect and Unknown lead to a mount attempt and
                    // LocalMount is adopted without mounting. Any other status is
                    // skipped, and because it is not added to newlyMountedSnapshots it is not
                    // recorded in the registry.
                    switch (ms)
                    {
                        /// never been mounted, nor actively mounted
                        /// if it hasn't been mounted ever, then try to mount it
                        case ServerMountStatus.None:
                        case ServerMountStatus.LocalAssign:
                        case ServerMountStatus.LocalConnect:
                        case ServerMountStatus.Unknown:
                        {
                            /// in addition to adding the snapshot for mounting
                            /// we need to determine if the host has authority to
                            /// request mounts for this management group, this is especially
                            /// true when the host isn't installed directly within the SAN
                            /// 

                            /// attempt to mount the snapshot-sets
                            result = ServiceMount(strGroupIpAddrList,
                                                  strManagementGroupCredUserName,
                                                  strManagementGroupCredPassword,
                                                  strMountPoint,
                                                  si);

                            // A failed mount is not retried in this run, and the snapshot is left
                            // out of newlyMountedSnapshots, so it is not recorded as owned.
                            if (!result.Success())
                            {
                                /// failed to mount selected snapshot roll back
                                Common.LogMessage("ServiceMountSnapshot::Run - mount failed result: " + result.ToString());

                                // ServiceMount has already written its own Error entry for this
                                // failure; this Warning is Run's record of it.
                                EventLog.WriteEntry(Program.m_strEventSource, 
                                    String.Format(Program.GetResourceString("ErrorEventMsg_FailedToMountSnapshot"), si.SnapshotName, (result.ToString() + " " + result.message)), 
                                    EventLogEntryType.Warning, (int)Program.EventID.MountSnapshotFailed);

                                /// the identified consistency group is too large for the
                                /// target group
                                if (result.code == ReturnInfo.Code.MountFailed_GroupSnapSetSizeTooLarge)
                                {
                                    Common.LogMessage("ServiceMountSnapshot::Run - pausing the policy");

                                    /// pause the policy, whenever the target snapshot
                                    /// cluster is too large to mount
                                    API.SetAutoMountPolicy(pPolicy.ManagementGroupName, pPolicy.VolumeName,
                                                            pPolicy.RetentionCount, true,
                                                           result.ToString(), pPolicy.m_bIsRemoteVolume);

                                    // The policy is stored back with its paused flag set and the
                                    // failure text, keeping the same retention count and remote
                                    // flag. Later snapshots in the set are not attempted, but the
                                    // unmount pass and the registry update below still run.
                                    policyPaused = true;
                                    // Leaves only the switch; the policyPaused check at the end of
                                    // the loop body then ends the loop.
                                    break;
                                }

                                // Moves on to the next snapshot without recording this one; the
                                // pause check is not needed here because the flag is still false.
                                continue;
                            }

                            Common.LogMessage("ServiceMountSnapshot::Run - Successfully mounted snapshot: " + si.SnapshotName);
                            newlyMountedSnapshots.Add(si);

                            break;
                        }

                        /// this is a recently added condition, we used to check
                        /// if the policy were just started, then try mounting the
                        /// volume group snapshots again.  We now assume that we will
                        /// try anytime the policy is activated, thus we consider that
                        /// these snapshots don't id to be a part of our group and we claim
                        /// them as our own
                        case ServerMountStatus.LocalMount:
                        {
                            Common.LogMessage("ServiceMountSnapshot::Run - snapshot: " + si.SnapshotName + " already mounted, claiming it as auto mount");
                            // Already mounted members of the set are adopted as owned even if this
                            // service did not mount them. They are recorded in the registry, so a
                            // later run will unmount them once they leave the set.
                            newlyMountedSnapshots.Add(si);

                            break;
                        }

                        default:
                        {
                            break;
                        }
                    }

                    if (policyPaused)
                    {
                        break;
                    }
                }

                /// now that we've mounted the newly needed snapshots
                /// based upon the policy, we will unmount snaps that were
                /// owned by us, but are no longer needed
                List<SnapshotInfo> unmountSnapList = new List<SnapshotInfo>();

                /// determine the snaps that need to be unmounted
                foreach ( SnapshotInfo si in autoMountSnapList )
                {
                    // A recorded, still mounted snapshot is unmounted only when its name is absent
                    // from the whole desired set. With A, B and C recorded and a set of B, C and
                    // D, only A is unmounted. This runs even after a pause, against the full set.
                    if(API.FindSnapshotInListByName(ref mountSnapList, si.SnapshotName) == null)
                    {
                        unmountSnapList.Add(si);
                    }
                }

                /// need to unmount them one at a time
                foreach (SnapshotInfo si in unmountSnapList)
                {
                    Common.LogMessage("ServiceMountSnapshot::Run - processing snapshot: " + si.SnapshotName + " for unmount");

                    // Unmounts run one at a time after all mounts; a failure is logged as a
                    // Warning and the loop continues with the next snapshot.
                    result = ServiceUnmount(si);
                    if (!result.Success())
                    {
                        EventLog.WriteEntry(Program.m_strEventSource, 
                            String.Format(Program.GetResourceString("ErrorEventMsg_FailedToGetVolumeSnapshots"), 
                            pPolicy.VolumeName, (result.ToString()+" "+result.message)), 
                            EventLogEntryType.Warning, (int)Program.EventID.UnmountSnapshotFailed);
                    }
                }

                /// operate against a list of snapshot names
                List<string> mountedSnapshotsList_Name = new List<string>();
                List<string> mountedSnapshotsList_ConvertedPath = new List<string>();
                // Builds parallel lists from the snapshots mounted or adopted in this run, where
                // entry i of the names matches entry i of the paths taken from each snapshot's
                // MountPath; failed mounts and unmounted snapshots are absent.
                foreach (SnapshotInfo si in newlyMountedSnapshots)
                {
                    mountedSnapshotsList_Name.Add(si.SnapshotName);
                    mountedSnapshotsList_ConvertedPath.Add(si.MountPath);
                }

                // The registry list is written only here, at the end, so an exception earlier in
                // the run leaves the previous list in place for the next run.
                Common.LogMessage("ServiceMountSnapshot::Run - Updating snapshot list in registry: " +
                    mountedSnapshotsList_Name.Count);

                /// update the registry with the list of newly added snapshots
                /// this is used during unmounting
                if (!RegistrySettings.UpdateAutoMountedSnapshotList(pPolicy.ManagementGroupName,
                                                                    pPolicy.VolumeName,
                                                                    mountedSnapshotsList_Name,
                                                                    mountedSnapshotsList_ConvertedPath))
                {
                   /// alert that the list couldn't be updated
                    EventLog.WriteEntry(Program.m_strEventSource, 
                        String.Format(Program.GetResourceString("ErrorEventMsg_FailedToUpdateAutoMountedList"), ""), 
                        EventLogEntryType.Warning, (int)Program.EventID.SnapshotListNotUpdated);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the API calls, ends the run with an
                // ExceptionCaught error event and false; mounts and unmounts already done stay as
                // they are.
                Common.LogError("ServiceMountSnapshot::Run - Exception", ex);
                EventLog.WriteEntry(Program.m_strEventSource,
                                        String.Format(Program.GetResourceString("ErrorEventMsg_Exception"), ex.Message),
                                                    EventLogEntryType.Error, (int)Program.EventID.ExceptionCaught);

                return false;
            }

            Common.LogError("ServiceMountSnapshot::Run - finished - success");

            return true;
        }

        /// <summary>
        /// Attempts to mount the snapshot and creates a drive letter or mount point for it in the file system
        /// </summary>
        static ReturnInfo ServiceMount(String strIPAddrList,
                                       String strUserName,
                                       String strPassword,
                                       String strMountPoint,
                                       SnapshotInfo pSI)
        {
            // Mounts one snapshot. It refuses on cluster hosts, makes sure the authgroup cache for
            // the snapshot's group is loaded, and picks an authgroup and transport for this host.
            // It then mounts and copies the converted path onto pSI.MountPath.
            Common.LogMessage("ServiceMount - enter, snap: " + pSI.SnapshotName+" IP: "+strIPAddrList+" mount point: "+strMountPoint);

            /// determine if this machine is part of a microsoft cluster (do not support snapshot automount on these roles)
            ReturnInfo result = new ReturnInfo();
            // This check runs before any network call. On a cluster host every attempt fails at
            // once with MsClusterServiceIsRunning, which is not the pause code, so
            // Run goes on to the next snapshot.
            if(NorlaTor.EVLATROUtils.IsComputerInMicrosoftServerCluster())
            {
                Common.LogMessage("ServiceMount - attempting mount on a Windows Cluster Server");

                result.code = ReturnInfo.Code.MsClusterServiceIsRunning;

                /// generate an alert for the user indicating that the operation failed
                EventLog.WriteEntry(Program.m_strEventSource,
                                    String.Format(Program.GetResourceString("ErrorEventMsg_FailedToMountSnapshot"),
                                                  pSI.SnapshotName, (result.ToString() + " " + result.message)),
                                                  EventLogEntryType.Error, (int)Program.EventID.MountSnapshotFailed);

                return result;
            }

            /// check to see if the authgroup cache is populated for this management group,
            /// if not then we can load it
            if (!API.IsAuthGroupCacheLoadedForManagementGroup(pSI.ManagementGroupName))
            {
                // The cache is loaded only when it is not already loaded for this management
                // group, so later mounts in the same process reuse it; the refresh result is not
                // checked here.
                Common.LogMessage("ServiceMount - loading auth group cache for MG: "+pSI.ManagementGroupName);
                API.RefreshAuthGroupCache(pSI.ManagementGroupName, strIPAddrList, strUserName, strPassword);
            }

            AuthGroup ag = null;
            Transport eTransport = Transport.None;

            // Selection fills both the authgroup and the transport used by the mount. If none is
            // found for this host, the method returns FailedToFindAuthGroupsForMG without
            // attempting a mount.
            if (!API.SelectAuthGroupForSnapshotMount(pSI, out ag, out eTransport))
            {
                Common.LogMessage("ServiceMount - Failed to mount snapshot: " + pSI.SnapshotName + " because an authgroup for this local host could not be found");

                /// generate an alert for the user indicating that the operation failed
                EventLog.WriteEntry(Program.m_strEventSource, 
                                    String.Format(Program.GetResourceString("ErrorEventMsg_FailedToMountSnapshot"), 
                                                  pSI.SnapshotName, (result.ToString() + " " + result.message)), 
                                                  EventLogEntryType.Error, (int)Program.EventID.MountSnapshotFailed);

                return new ReturnInfo(ReturnInfo.Code.FailedToFindAuthGroupsForMG, "Failed to find local authgroup in the management group for mounting snapshot");
            }

            Common.LogMessage("ServiceMount - selected transport: "+eTransport.ToString()+" selected AuthGroup: "+ag.AuthGroupName);

	        String strConvertedPath = "";
	        // strConvertedPath is passed by ref and filled by the mount call; it is copied to
	        // pSI.MountPath only when the mount succeeds.
	        result = API.MountSnapshot(pSI.ManagementGroupName,
							strIPAddrList,
							strUserName,
							strPassword,
							strMountPoint,
		                    pSI,
                            ag,
                            eTransport,
							ref strConvertedPath);
	        if(result.Success())
	        {
                /// log success
		        Common.LogMessage("ServiceMount - success mounting snapshot: "+pSI.SnapshotName);
		        pSI.MountPath = strConvertedPath;

                /// generate alert indicating that the operation was successful
                EventLog.WriteEntry(Program.m_strEventSource, 
                    String.Format(Program.GetResourceString("SuccessEventMsg_AutoMountedSnapshot"), pSI.SnapshotName), 
                    EventLogEntryType.Information, (int)Program.EventID.TotalSuccessNotification);
            }
	        else
	        {
		        Common.LogMessage("ServiceMount - failed mounting snapshot: "+pSI.SnapshotName+" result: "+result.ToString());
                /// generate alert indicating that the operation was failed
                EventLog.WriteEntry(Program.m_strEventSource, 
                    String.Format(Program.GetResourceString("ErrorEventMsg_FailedToMountSnapshot"), pSI.SnapshotName, (result.ToString()+" "+result.message)), 
                    EventLogEntryType.Error, (int)Program.EventID.MountSnapshotFailed);
            }

            Common.LogMessage("ServiceMmount - finished, result: " + result.ToString());

	        return result;
        }

        /// <summary>
        /// Attempts to unmount the snapshot
        /// </summary>
        static ReturnInfo ServiceUnmount(SnapshotInfo pSI)
        {
            Common.LogMessage("ServiceUnmount - enter, snap: " + pSI.SnapshotName);

            ReturnInfo result = API.UnmountSnapshot(pSI);
            if (result.code == ReturnInfo.Code.Success)
            {
                EventLog.WriteEntry(Program.m_strEventSource,
                    String.Format(Program.GetResourceString("SuccessEventMsg_UnmountedSnapshot"), pSI.SnapshotName, (result.ToString() + " " + result.message)),
                    EventLogEntryType.Information, (int)Program.EventID.TotalSuccessNotification);

                // Unassigning is attempted only after a successful unmount. Its failure gives only
                // a Warning and does not change the returned result, so Run still treats the
                // snapshot as unmounted.
                ReturnInfo unassignResult = API.UnassignSnapshotFromThisHost(pSI);
                if (!unassignResult.Success())
                {
                    Common.LogMessage("ServiceUnmount - failed to unassign snapshot from server, result: " + unassignResult.ToString());
                    /// just notify, unsassigning isn't all that important, snapshot is still unmounted
                    EventLog.WriteEntry(Program.m_strEventSource,
                        String.Format(Program.GetResourceString("ErrorEventMsg_FailedToUnassignSnapshot"), pSI.SnapshotName, (unassignResult.ToString() + " " + unassignResult.message)),
                        EventLogEntryType.Warning, (int)Program.EventID.FailedToUnassignSnapshot);
                }
            }
            else
            {
                // When the unmount fails no unassign is attempted, and the failure result goes
                // back to Run, which writes its own Warning as well.
                Common.LogMessage("ServiceUnmount - failed to unmount snapshot from server, result: " + result.ToString());
                EventLog.WriteEntry(Program.m_strEventSource, 
                    String.Format(Program.GetResourceString("ErrorEventMsg_FailedToUnmountSnapshot"), pSI.SnapshotName, (result.ToString()+" "+result.message)), 
                    EventLogEntryType.Warning, (int)Program.EventID.UnmountSnapshotFailed);
            }

            Common.LogMessage("ServiceUnmount - finished, result: " + result.ToString());

            return result;
        }
    }
}
