/*
 * Wraps a native credential cache and the Gauche client calls to find storage management groups,
 * cache their sign-in details and IP lists, list volumes and snapshots, and assign, connect, mount
 * and undo mounts of snapshots on this host. Lookups such as GetGroupIP and FetchCredentials feed
 * the group queries, which turn Gauche XML into SnapshotInfo and VolumeInfo objects.
 * SnapshotInfo.UpdateMountStatus reads a lock-guarded auth-group cache that RefreshAuthGroupCache
 * must fill per group before local auth groups can be found. A background MountedSnapshotCache
 * thread rebuilds the list of locally mounted snapshots, which GetMountedSnapshotInfoFromCache
 * filters and SearchFile scans with one thread per snapshot and pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using System.Management;
using NorlaTor;
using System.Windows.Forms;

namespace FenvoLio
{
    /// <summary>
    /// 
    /// External C API Declarations
    /// 
    /// The Total Merged Snapshot Recovery C++ consists of a rather complex set of DLLs - wincommon.dll, login.dll, gauche.dll, gaucheClient.dll, libeay32.dll, ssleay32.dll and ctclient.dll.  
    /// 
    /// The .Net provides helper functions and abstracts the native C++ DLLs from the client application.
    /// 
    /// However, there are somethings that the .Net application manage still has to use the native Wincommon API directly.  These include encyrpting and saving to disk 
    /// for the credentials and managing and identifying drive letters to the MountedDevices registry key.
    /// 
    /// The below P/Inovkes allow the .Net application to use the native API from Wincommon.
    /// 
    /// </summary>
    /// 


    public class API
    {
        /// <summary>
        /// Stores a user name and password for a group name in the native credential cache. Callers
        /// treat a return of 0 as success and log any other value in hex as the failure code.
        /// </summary>
        [DllImport("wincommon.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 CC_Cache([MarshalAs(UnmanagedType.LPWStr)] string groupName, [MarshalAs(UnmanagedType.LPWStr)] string userName, [MarshalAs(UnmanagedType.LPWStr)] string password);
        /// <summary>
        /// Stores the IP list string for a group next to its cached credentials. GetGroupIP later
        /// reads it back through CC_FetchGroupIPList, so whatever string is cached here, including
        /// a semicolon-joined list, is returned unchanged.
        /// </summary>
        [DllImport("wincommon.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 CC_CacheGroupIPList([MarshalAs(UnmanagedType.LPWStr)] string groupName, [MarshalAs(UnmanagedType.LPWStr)] string strIpList);
        /// <summary>
        /// Returns the cached user name and password as two native Unicode buffers. Callers read
        /// them with Marshal.PtrToStringUni and release them with Marshal.FreeCoTaskMem, and only
        /// after a 0 result; on any other result the buffers are left untouched.
        /// </summary>
        [DllImport("wincommon.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 CC_FetchV([MarshalAs(UnmanagedType.LPWStr)] string groupName, out IntPtr userName, out IntPtr password);
        /// <summary>
        /// Returns the cached IP list for a group as one native Unicode buffer, read with
        /// PtrToStringUni and released with FreeCoTaskMem by GetGroupIP when the result is 0.
        /// </summary>
        [DllImport("wincommon.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 CC_FetchGroupIPList([MarshalAs(UnmanagedType.LPWStr)] string groupName, out IntPtr strIpList);
        /// <summary>
        /// Removes the cached entry for a group; ClearCredentialsReg maps any non-zero result to
        /// Failed.
        /// </summary>
        [DllImport("wincommon.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 CC_Clear([MarshalAs(UnmanagedType.LPWStr)] string groupName);

        #region Search for Files API

        /// <summary>
        /// Searches every mounted snapshot that passes the group, volume, snapshot and date filters
        /// for names matching each space-separated pattern in fileFilter, using one worker thread
        /// per snapshot and pattern. Results land in outputInfo, which is created if null or
        /// cleared if reused, so the caller's list reference stays valid. Progress is reported as
        /// 20 after the snapshot lookup, the workers add their shares, and 100 at the end, each
        /// mapped into the pMinPercentage..pMaxPercentage range by CalculatePercentageComplete. The
        /// returned ri is the snapshot-lookup result, changed to NothingFound when no file or
        /// folder matched.
        /// </summary>
        static public ReturnInfo SearchFile(string groupFilter, string fileFilter, string volumeFilter, string snapshotFilter, DateTime startDate, DateTime endDate, bool recurse, ref ProgressStatusCoordinator pCoordinator, ref List<FileSearch> outputInfo, int pMinPercentage, int pMaxPercentage)
        {
            //1. Get the list of snapshots that are mounted
            Common.LogMessage("Starting Search File - GetMountedSnapshotInfo");
            // Filled by the out parameter below; the lookup always assigns a list, so this null is
            // only a placeholder.
            List<SnapshotInfo> listOfSnapshots = null;
            pCoordinator.AddStatus(Common.GetResourceString(("ProgressReport_Search_FetchingMountedSnapshots")));
            // Uses the mounted-snapshot cache when its worker thread runs and queries the system
            // directly otherwise; AppManagedType.All keeps both application-managed and plain
            // snapshots.
            ReturnInfo ri = API.GetMountedSnapshotInfoFromCache(groupFilter, volumeFilter, snapshotFilter, AppManagedType.All, startDate, endDate, out listOfSnapshots);
            // The snapshot lookup counts as the first 20 percent of this search's share of the
            // progress bar.
            pCoordinator.SetPercentageComplete(ProgressStatusCoordinator.CalculatePercentageComplete(20, pMinPercentage, pMaxPercentage));
            // On a failed lookup the method returns before outputInfo is touched, so the caller's
            // list still holds its previous contents.
            if (ri.Failure())
            {
                return ri;
            }

            //2. start a thread per snapshot
            if (outputInfo == null)
            {
                // A new list is only created when the caller passed none; the ref parameter hands
                // it back.
                outputInfo = new List<FileSearch>();
            }
            else
            {
                // Reusing and clearing the caller's list keeps any UI binding to that instance
                // pointing at the fresh results.
                outputInfo.Clear();
            }

            // Both registry flags are read once here and copied into every worker, so all threads
            // apply the same hide rules even if the settings change during the search.
            bool hideSystemFilesAndFolders = RegistrySettings.GetHideSystemFilesAndFolders();
            bool hideHiddenFilesAndFolders = RegistrySettings.GetHideHiddenFilesAndFolders();
            Common.LogMessage("Starting Search File - Loading threads for searching each snapshot - File Search Pattern: \"" + fileFilter + "\"");

            // Each space-separated piece becomes its own pattern; for example "*.doc *.xls" over
            // three snapshots starts six threads, two per snapshot.
            string[] parts = fileFilter.Split(' ');
            // With no mounted snapshot there is nothing to search, and ri from the lookup is
            // returned unchanged.
            if (listOfSnapshots.Count == 0 || parts.Length == 0)
            {
                // nothing found
                return ri;
            }

            // Each entry owns its own fileList and ri, so the threads never write into a shared
            // list; results are merged only after every thread has been joined.
            List<ThreadedFileSearchResults> searchThreadList = new List<ThreadedFileSearchResults>();

            // Outer loop over snapshots, inner loop over patterns: every snapshot/pattern pair
            // gets a separate thread.
            foreach (SnapshotInfo si in listOfSnapshots)
            {
                foreach (string part in parts)
                {
                    // A fresh results object per thread keeps one search's output from mixing with
                    // another's.
                    ThreadedFileSearchResults tsr = new ThreadedFileSearchResults();
                    // The coordinator is passed by reference and shared by every worker, which all
                    // post status text and progress into it.
                    tsr.Init(si, part, recurse, hideSystemFilesAndFolders, hideHiddenFilesAndFolders, ref pCoordinator, listOfSnapshots.Count * parts.Length);
                    // The parameterised thread start lets the entry itself be handed to the worker
                    // as its object argument.
                    tsr.searchThread = new Thread(SearchSnapshotThreadStart);

                    Common.LogMessage("Starting Search Thread for Snapshot: " + si.m_strSnapshotName + " with search pattern: \"" + part + "\"");

                    // The entry is kept in the list before the thread starts so it can be joined
                    // later.
                    searchThreadList.Add(tsr);
                    // Passing tsr to Start is how SearchSnapshotThreadStart receives its work and
                    // where it writes its results.
                    tsr.searchThread.Start(tsr);
                }
            }

            // Every thread must finish before any fileList is read, since each is still being
            // filled until its worker returns.
            Common.LogMessage("Waiting for all threads to finish");

            // 3. join the threads and collect results
            foreach (ThreadedFileSearchResults tsr in searchThreadList)
            {
                // Join blocks until that worker returns; after this loop every fileList and ri is
                // final.
                tsr.searchThread.Join();
            }

            Common.LogMessage("Search threads finished");

            // Only successful, non-empty results are merged. A failed thread contributes nothing,
            // and its error reaches the user only through the status text it posted, not through
            // the returned ri.
            foreach (ThreadedFileSearchResults tsr in searchThreadList)
            {
                // The null and count checks skip workers that found nothing, so the log only lists
                // searches that produced hits.
                if (tsr.ri.Success() && tsr.fileList != null && tsr.fileList.Count > 0)
                {
                    Common.LogMessage("Search Thread for Snapshot: " + tsr.si.m_strSnapshotName + " with search pattern: \"" + tsr.fileFilter + "\" - found: " + tsr.fileList.Count.ToString() + " files");
                    // Results are appended in thread-list order, which is snapshot order then
                    // pattern order; a file matching two patterns appears twice.
                    outputInfo.AddRange(tsr.fileList);
                }
            }

            // The total counts merged entries from all snapshot/pattern pairs.
            Common.LogMessage("Search found " + outputInfo.Count.ToString() + " files");

            // An empty merge is reported as NothingFound even though the snapshot lookup itself
            // succeeded.
            if (outputInfo.Count == 0)
            {
                // Only the code changes here; the message from the lookup, if any, stays in ri.
                ri.code = ReturnInfo.Code.NothingFound;
            }

            // Final progress value: 100 percent of this search's share, mapped into the caller's
            // range.
            pCoordinator.SetPercentageComplete(ProgressStatusCoordinator.CalculatePercentageComplete(100, pMinPercentage, pMaxPercentage));

            // The returned ri carries the lookup outcome or NothingFound; per-thread failures do
            // not change it.
            return ri;
        }


        /// <summary>
        /// Thread entry point for one snapshot/pattern pair. It unpacks the
        /// ThreadedFileSearchResults entry, searches the snapshot's mount path, stores the result
        /// code and file list back into the entry, and adds its share of the middle 60 progress
        /// points. The share is 60 divided by the number of search threads with integer division,
        /// so three threads add 20 each and seven add 8 each.
        /// </summary>
        public static void SearchSnapshotThreadStart(object o)
        {
            //this should be the limit of the scope of the Gauche manual mounted snapshot cache
            //typically the limit is within the AppID/GroupName\SnapName directory folder
            ThreadedFileSearchResults tsr = (ThreadedFileSearchResults)o;


            // Posts a localized status line naming the snapshot being searched.
            tsr.coordinator.AddStatus(String.Format(Common.GetResourceString(("ProgressReport_Search_SearchingSnapshot")), tsr.si.SnapshotName));

            // SearchWithinSnapshot writes its hits straight into this entry's own fileList, which
            // SearchFile reads after Join.
            tsr.ri = SearchWithinSnapshot(tsr.si.MountPath, tsr.fileFilter, tsr.si.Date, tsr.recurse, tsr.hideSystemFilesAndFolders, tsr.hideHiddenFilesAndFolders, ref tsr.coordinator, ref tsr.fileList);

            // Reads the current percentage and adds this worker's share, e.g. 40 plus 60/3 gives
            // 60.
            lock (m_SearchProgressLock)
            {
                tsr.coordinator.SetPercentageComplete(tsr.coordinator.GetPercentageComplete() + 60 / tsr.threadCnt);
            }
        }

        /// <summary>
        /// Serialises the progress updates of the search threads.
        /// </summary>
        private static readonly Object m_SearchProgressLock = new Object();

        /// <summary>
        /// Recursively collects folders and files under pParentDirectory whose names match
        /// pSearchPattern, stamping each hit with the snapshot creation date. Folders are matched
        /// before files at each level, then, when recurse is set, every subfolder not excluded by
        /// the hidden or system rules is descended into whether or not its own name matched. Hits
        /// are appended to the list passed by ref. An exception aborts only the current folder
        /// level: it is logged, posted to the coordinator and returned as an Exception result,
        /// which a calling level ignores, so sibling folders are still searched.
        /// </summary>
        private static ReturnInfo SearchWithinSnapshot(String pParentDirectory, string pSearchPattern, DateTime pSnapshotCreationDate, bool recurse, bool pHideSystemFilesAndFolders, bool pHideHiddenFilesAndFolders, ref ProgressStatusCoordinator pCoordinator, ref List<FileSearch> lstFilesAndFoldersFound)
        {
            // Starts as the default result, which is returned unchanged when no exception occurs.
            ReturnInfo ri = new ReturnInfo();
            // Reused for every hit; each loop iteration assigns a new FileSearch before adding it.
            FileSearch file = null;
            // Typed as FileSystemInfo so the same attribute checks work on both DirectoryInfo and
            // FileInfo objects.
            System.IO.FileSystemInfo fileInfo = null;

            try
            {
                // Get list of files in current directory
                string[] directoryList = Directory.GetDirectories(pParentDirectory, pSearchPattern);
                // First pass: folders at this level whose names match the pattern are themselves
                // reported as hits.
                foreach (string listDirectory in directoryList)
                {
                    // The attribute checks below read the folder's attributes through this object.
                    fileInfo = new DirectoryInfo(listDirectory);

                    //check attributes for hidden or system
                    if ((fileInfo.Attributes & System.IO.FileAttributes.System) != 0 && pHideSystemFilesAndFolders)
                    {
                        // system file or folder - do not want to include
                        continue;
                    }

                    // Hidden folders are dropped only when the user setting asks for it; the
                    // system check above works the same way.
                    if ((fileInfo.Attributes & System.IO.FileAttributes.Hidden) != 0 && pHideHiddenFilesAndFolders)
                    {
                        // hidden file or folder - do not want to include
                        continue;
                    }

                    // SourcePath is the full path minus the name, keeping the trailing separator;
                    // for example a folder "E:\snap\docs" named "docs" yields "E:\snap\".
                    file = new FileSearch() { IsFolder = true, FullPath = fileInfo.FullName, Name = fileInfo.Name, SourcePath = fileInfo.FullName.Substring(0, fileInfo.FullName.Length - fileInfo.Name.Length), SnapshotCreationDate = pSnapshotCreationDate, FileModifiedDate = fileInfo.LastWriteTime };
                    // Appends into the shared per-thread list; each worker has its own list, so no
                    // lock is needed.
                    lstFilesAndFoldersFound.Add(file);
                }

                // Second pass: files at this level matching the pattern, filtered by the same hide
                // rules as the folders.
                string[] fileList = Directory.GetFiles(pParentDirectory, pSearchPattern);
                // Each file path is wrapped in a FileInfo only to read its attributes, name and
                // last write time.
                foreach (string listFile in fileList)
                {
                    // FileInfo reads the attributes used by the two hide checks that follow.
                    fileInfo = new FileInfo(listFile);

                    //check attributes for hidden or system
                    if ((fileInfo.Attributes & System.IO.FileAttributes.System) != 0 && pHideSystemFilesAndFolders)
                    {
                        // system file or folder - do not want to include
                        continue;
                    }

                    // Hidden files are skipped only when the caller asked to hide them.
                    if ((fileInfo.Attributes & System.IO.FileAttributes.Hidden) != 0 && pHideHiddenFilesAndFolders)
                    {
                        // hidden file or folder - do not want to include
                        continue;
                    }

                    // Same derivation as for folders: "E:\snap\a.txt" named "a.txt" gives
                    // SourcePath "E:\snap\".
                    file = new FileSearch() { IsFolder = false, FullPath = fileInfo.FullName, Name = fileInfo.Name, SourcePath = fileInfo.FullName.Substring(0, fileInfo.FullName.Length - fileInfo.Name.Length), SnapshotCreationDate = pSnapshotCreationDate, FileModifiedDate = fileInfo.LastWriteTime };
                    // File hits follow the folder hits of the same level in the result list.
                    lstFilesAndFoldersFound.Add(file);
                }

                // Recursion is optional; without it only the starting folder is searched.
                if (recurse)
                {
                    // Listing without a pattern returns every subfolder, so folders whose names do
                    // not match are still searched inside.
                    string[] dirList = Directory.GetDirectories(pParentDirectory);
                    // Each subfolder is checked against the hide rules before descending, so
                    // hidden or system trees are skipped entirely when those settings are on.
                    foreach (string listDirectory in dirList)
                    {
                        // Only used to read the subfolder's attributes for the hide checks.
                        fileInfo = new DirectoryInfo(listDirectory);

                        //check attributes for hidden or system
                        if ((fileInfo.Attributes & System.IO.FileAttributes.System) != 0 && pHideSystemFilesAndFolders)
                        {
                            // system file or folder - do not want to include
                            continue;
                        }

                        // A hidden subfolder is neither reported nor searched when hidden items
                        // are hidden.
                        if ((fileInfo.Attributes & System.IO.FileAttributes.Hidden) != 0 && pHideHiddenFilesAndFolders)
                        {
                            // hidden file or folder - do not want to include
                            continue;
                        }

                        // The same list and coordinator flow down by ref; the returned ReturnInfo
                        // of the deeper level is discarded.
                        SearchWithinSnapshot(listDirectory, pSearchPattern, pSnapshotCreationDate, recurse, pHideSystemFilesAndFolders, pHideHiddenFilesAndFolders, ref pCoordinator, ref lstFilesAndFoldersFound);
                    }
                }
            }

            catch (Exception ex)
            {
                // The full exception goes to the error log; the status bar gets only the message.
                Common.LogError(ex);
                // Replaces the default result so the thread entry stores an Exception code for
                // this level.
                ri = new ReturnInfo(ReturnInfo.Code.Exception, ex.Message);

                //update the UI status bar with the latest file copy information
                pCoordinator.AddStatus(ex.Message);
            }
            // Success unless this level threw; deeper failures do not show here.
            return ri;
        }
        #endregion

        #region Locally Mounted Snapshots API

        /// <summary>
        /// Initiators present on this host, loaded once from Gauche by LoadLocalInitiatorCache and
        /// matched against each auth group's initiators.
        /// </summary>
        private static List<Initiator> m_localInitiatorCache = new List<Initiator>();
        /// <summary>
        /// Set only after a successful initiator load; FindLocalAuthGroupsForManagementGroup loads
        /// lazily while it is false.
        /// </summary>
        private static bool m_bIsLocalInitiatorCacheLoaded = false;
        /// <summary>
        /// Auth groups per management group, keyed by management group name as
        /// RefreshAuthGroupCache stores them. Entries are replaced whole on refresh and read by the
        /// Find methods, which hand out copies.
        /// </summary>
        static private Dictionary<string /*group-ip*/, List<AuthGroup>> m_AuthGroupCache = new Dictionary<string /*group-ip*/, List<AuthGroup>>();
        /// <summary>
        /// Guards both the auth-group dictionary and the initiator cache. Monitor locks are
        /// re-entrant, so methods holding it can call each other, as FindLocalAuthGroupByName does.
        /// </summary>
        private static Object m_AuthGroupCacheLock = new Object();

        /// <summary>
        /// Loads the host's initiators under the shared lock. On success the cache list is replaced
        /// and the loaded flag set; on failure the previous list and flag are kept and the failing
        /// ri returned.
        /// </summary>
        public static ReturnInfo LoadLocalInitiatorCache()
        {
            ReturnInfo ri = new ReturnInfo();

            // Holding the same lock as the auth-group readers means no reader sees the initiator
            // list half-replaced.
            lock (m_AuthGroupCacheLock)
            {
                List<Initiator> localInitiatorList = null;
                // The out list is assigned to the cache only after a successful call.
                ri = Gauche.GetLocalInitiatorList(out localInitiatorList);
                if (ri.Success())
                {
                    Common.LogMessage("Successfully populated the local initiator cache");
                    // The whole list is swapped rather than edited, so earlier readers keep the
                    // list they started with.
                    m_localInitiatorCache = localInitiatorList;
                    m_bIsLocalInitiatorCacheLoaded = true;
                }
                // Returning inside the lock is fine: the lock is released when the block exits.
                return ri;
            }
        }

        /// <summary>
        /// Reports whether the initiator list has ever been loaded successfully.
        /// </summary>
        public static bool IsInitiatorCacheLoaded()
        {
            // Read without the lock; a bool read is atomic, and the flag only goes from false to
            // true in the shown code.
            return m_bIsLocalInitiatorCacheLoaded;
        }

        /// <summary>
        /// Looks up an auth group by name in the full cached list for a management group, local or
        /// not, and returns a copy in pAGOut. Returns false when the group was never refreshed or
        /// no name matches. UpdateMountStatus uses it to see whether another host's auth group
        /// holds a matching session initiator.
        /// </summary>
        public static bool FindAuthGroupByName(string strMGName, string strAGName, out AuthGroup pAGOut)
        {
            // Set first so every false return leaves the out parameter null.
            pAGOut = null;
            lock (m_AuthGroupCacheLock)
            {
                List<AuthGroup> authGroupList = null;
                // A management group that was never refreshed counts as not found.
                if (m_AuthGroupCache.TryGetValue(strMGName, out authGroupList) == false)
                {
                    return false;
                }

                foreach (AuthGroup ag in authGroupList)
                {
                    // Names must be equal under string CompareTo; the first match wins.
                    if (ag.AuthGroupName.CompareTo(strAGName) == 0)
                    {
                        // A copy is returned so callers cannot change the cached auth group.
                        pAGOut = new AuthGroup();
                        pAGOut.CopyFrom(ag);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds, for one management group, the auth groups that contain at least one initiator of
        /// this host. Each kept group is a copy whose initiator list holds only the matching local
        /// initiators. For example, a group with initiators A and B on a host with B and C comes
        /// back holding just B, and a group with neither is dropped. With bMustBeActive set, groups
        /// without an active initiator are skipped. The management group must already be in the
        /// cache; the initiator list is loaded here if needed.
        /// </summary>
        public static ReturnInfo FindLocalAuthGroupsForManagementGroup(string strMGName, out List<AuthGroup> authGroupList, bool bMustBeActive)
        {
            Common.LogMessage("API.FindLocalAuthGroupsForManagementGroup - MG: " + strMGName);

            // Always a new list, so the caller gets an empty list rather than null on every
            // failure path.
            authGroupList = new List<AuthGroup>();
            ReturnInfo ri = new ReturnInfo();
            lock (m_AuthGroupCacheLock)
            {
                // Defensive re-creation of the dictionary; the same guard appears in every method
                // that reads or writes it.
                if (m_AuthGroupCache == null)
                {
                    m_AuthGroupCache = new Dictionary<string, List<AuthGroup>>();
                }


                List<AuthGroup> tempAuthGroupList = null;
                // The auth groups are only present after RefreshAuthGroupCache succeeded for this
                // management group; otherwise this specific failure code is returned.
                if (m_AuthGroupCache.TryGetValue(strMGName, out tempAuthGroupList) == false)
                {
                    ri = new ReturnInfo(ReturnInfo.Code.FailedToFindAuthGroupsForMG, "Unable to find AuthGroups for MG: " + strMGName);
                    return ri;
                }

                // The initiator list is loaded on first use, still under the same lock, which
                // LoadLocalInitiatorCache takes again re-entrantly.
                if (m_bIsLocalInitiatorCacheLoaded == false)
                {
                    ri = LoadLocalInitiatorCache();
                    if (ri.Failure())
                    {
                        return ri;
                    }
                }

                // Iterates the cached list itself, not a copy, which is why the whole loop stays
                // inside the lock.
                foreach (AuthGroup ag in tempAuthGroupList)
                {
                    // We only skip the non-active AG's if the client wants us to.  
                    if (bMustBeActive == false || ag.HasActiveInitiator())
                    {
                        Common.LogMessage("API.FindLocalAuthGroupsForManagementGroup - checking out MG: " + ag.ManagementGroupName + " for matching local initiators");

                        // Copy then clear, so the returned object keeps the group's other data but
                        // starts with no initiators, and the cached group is never modified.
                        AuthGroup newOne = new AuthGroup();
                        newOne.CopyFrom(ag);
                        newOne.ClearInitiators();

                        // Adds each local initiator the original group accepts, so only this
                        // host's initiators end up on the copy.
                        foreach (Initiator localInitiator in m_localInitiatorCache)
                        {
                            if (ag.HasMatchingInitiator(localInitiator))
                            {
                                Common.LogMessage("API.FindLocalAuthGroupsForManagementGroup - found matching initiator: " + localInitiator.ToString());
                                newOne.AddInitiator(localInitiator);
                            }
                        }

                        // A group that accepts none of this host's initiators does not belong to
                        // this host and is left out.
                        if (newOne.GetInitiatorCount() > 0)
                        {
                            authGroupList.Add(newOne);
                            Common.LogMessage("API.FindLocalAuthGroupsForManagementGroup - Found AuthGroup with matching initiators:\n" + newOne.ToString());
                        }
                    }
                }
            }

            return ri;
        }

        /// <summary>
        /// Finds one auth group by name among the local groups of a management group, as built by
        /// FindLocalAuthGroupsForManagementGroup with inactive groups included. Null or empty names
        /// return InvalidParameter. Without a match the result is Failed and pFoundAG stays null.
        /// The returned object is the copy built for this call, not the cached entry.
        /// </summary>
        public static ReturnInfo FindLocalAuthGroupByName(string strMGName, string strAuthGroupName, out AuthGroup pFoundAG)
        {
            Common.LogMessage("API.FindLocalAuthGroupByName MG: " + strMGName + ", AuthGroup: " + strAuthGroupName);

            // Cleared first so every early return leaves the out value null.
            pFoundAG = null;
            if (String.IsNullOrEmpty(strMGName))
            {
                return new ReturnInfo(ReturnInfo.Code.InvalidParameter, "Invalid MG Name");
            }

            if (String.IsNullOrEmpty(strAuthGroupName))
            {
                return new ReturnInfo(ReturnInfo.Code.InvalidParameter, "Invalid Auth Group Name");
            }

            ReturnInfo ri = new ReturnInfo();
            // Taken here and again inside the called method; the re-entrant lock allows that.
            lock (m_AuthGroupCacheLock)
            {
                List<AuthGroup> localAuthGroups = null;
                // Passing false keeps groups without an active initiator, so an assignment to an
                // inactive local group is still recognised.
                ri = FindLocalAuthGroupsForManagementGroup(strMGName, out localAuthGroups, false);
                if (ri.Failure())
                {
                    return ri;
                }

                // Failure is preset and only reset when a match is found below.
                ri = new ReturnInfo(ReturnInfo.Code.Failed, "Failed to find local auth group by name: " + strAuthGroupName);

                foreach (AuthGroup ag in localAuthGroups)
                {
                    // Both the management group and the auth group name must match exactly with
                    // ordinal string equality.
                    if (ag.ManagementGroupName == strMGName && ag.AuthGroupName == strAuthGroupName)
                    {
                        pFoundAG = ag;
                        // Reset turns the preset failure back into success.
                        ri.Reset();
                        break;
                    }
                }
            }
            return ri;
        }

        /// <summary>
        /// Tells whether RefreshAuthGroupCache has stored an entry for this management group, even
        /// an empty one.
        /// </summary>
        public static bool IsAuthGroupCacheLoadedForManagementGroup(string strMGName)
        {
            bool bIsLoaded = false;
            lock (m_AuthGroupCacheLock)
            {
                if (m_AuthGroupCache == null)
                {
                    m_AuthGroupCache = new Dictionary<string, List<AuthGroup>>();
                }

                List<AuthGroup> tempAuthGroupList = null;
                // Only the presence of the key counts, not how many groups it holds.
                if (m_AuthGroupCache.TryGetValue(strMGName, out tempAuthGroupList))
                {
                    bIsLoaded = true;
                }
            }
            return bIsLoaded;
        }

        /// <summary>
        /// Fetches the auth groups of a management group from the storage group and replaces its
        /// cache entry. Blank credentials are filled from the native cache and a blank IP list from
        /// GetGroupIP before calling Gauche.GetServerInfo. On failure the old entry, if any, stays
        /// in place and the failing ri is returned.
        /// </summary>
        public static ReturnInfo RefreshAuthGroupCache(string strMGName, string strIPAddrList, string strUserName, string strPassword)
        {
            // The password is masked in the log line.
            Common.LogMessage("API.RefreshAuthGroupCache - enter...\r\n\tMG: " + strMGName + "\r\n\tIPs: " + strIPAddrList + "\r\n\tUser: " + strUserName + "\r\n\tPassword: ********");

            ReturnInfo ri = new ReturnInfo();
            // If either the user name or the password is null or blank, both are fetched from the
            // cache and both are overwritten.
            if ((strUserName == null || strUserName.Trim().Length == 0) || (strPassword == null || strPassword.Trim().Length == 0))
            {
                // FetchCredentials returns only a code, so it is stored in ri.code and the message
                // stays empty.
                ri.code = API.FetchCredentials(strMGName, ref strUserName, ref strPassword);
                if (ri.Failure())
                {
                    Common.LogMessage("API.RefreshAuthGroupCache - leave - failed to fetch management group credentials");
                    return ri;
                }
            }

            if (strIPAddrList == null || strIPAddrList.Trim().Length == 0)
            {
                // Resolves the group name to an IP list from the cache or by network discovery;
                // null means neither worked.
                strIPAddrList = API.GetGroupIP(strMGName);
                if (String.IsNullOrEmpty(strIPAddrList))
                {
                    Common.LogMessage("API.RefreshAuthGroupCache - leave - failed to get a valid IP list for the target management group");
                    ri.code = ReturnInfo.Code.ErrorToDiscoverGroup;
                    return ri;
                }
            }

            List<AuthGroup> pRetAuthGroups = null;
            // The auth groups come back in the out list only when the server call succeeds.
            ri = Gauche.GetServerInfo(strMGName, strIPAddrList, strUserName, strPassword, out pRetAuthGroups);

            // The cache is only touched on success with a list, so a failed refresh never wipes
            // existing data.
            if (ri.Success() && pRetAuthGroups != null)
            {
                lock (m_AuthGroupCacheLock)
                {
                    if (m_AuthGroupCache == null)
                    {
                        m_AuthGroupCache = new Dictionary<string, List<AuthGroup>>();
                    }

                    // remove and then add with new data
                    List<AuthGroup> tempAuthGroupList = null;
                    // Removing before adding avoids the duplicate-key exception Dictionary.Add
                    // would throw for an existing name.
                    if (m_AuthGroupCache.TryGetValue(strMGName, out tempAuthGroupList))
                    {
                        m_AuthGroupCache.Remove(strMGName);
                    }

                    // Stored as a copy of the returned list, so the cache does not share the list
                    // object with anyone.
                    m_AuthGroupCache.Add(strMGName, new List<AuthGroup>(pRetAuthGroups));

                    Common.LogMessage("API.RefreshAuthGroupCache - loaded Auth Group List:\n" + AuthGroup.ListToString(pRetAuthGroups));
                }
            }

            Common.LogMessage("API.RefreshAuthGroupCache - finished - result: " + ri.ToString());
            return ri;
        }

        /// <summary>
        /// Chooses which local auth group and transport to mount a snapshot through. Among the
        /// host's active local auth groups for the snapshot's management group, the first that
        /// supports the preferred transport wins. Otherwise the first group in the list is used
        /// with the transport of its first active initiator. Returns false when no local active
        /// group exists or the fallback group has no active initiator.
        /// </summary>
        public static bool SelectAuthGroupForSnapshotMount(SnapshotInfo pSnapInfo /*in*/, out AuthGroup preferredAG /*out*/, out Transport eSelectedTransport)
        {
            Common.LogMessage("API.SelectAuthGroupForSnapshotMount - enter - Snap: " + pSnapInfo.SnapshotName + " MG: " + pSnapInfo.ManagementGroupName);

            string strMGName = pSnapInfo.ManagementGroupName;
            preferredAG = null;
            // iSCSI is the default until a group is chosen.
            eSelectedTransport = Transport.iSCSI;

            // check first for preferred transport, then use whatever is available.  otherwise, fail

            List<AuthGroup> refAGList = null;

            // Only groups that have an active initiator and at least one initiator of this host
            // are considered.
            ReturnInfo ri = API.FindLocalAuthGroupsForManagementGroup(strMGName, out refAGList, true);
            if (ri.Success() == false ||
                refAGList == null ||
                refAGList.Count < 1)
            {
                Common.LogError("API.SelectAuthGroupForSnapshotMount - failed to find any authgroups for the local host on MG: " + strMGName);
                return false;
            }


            // mount the snapshot using find the appropriate authgroup and transport.
            Transport ePrefTransport = RegistrySettings.GetPreferredTransport();

            // A snapshot already assigned to another host over iSCSI is mounted here over iSCSI as
            // well, whatever the registry prefers.
            if (pSnapInfo.MountStatus == ServerMountStatus.RemoteAssign)
            {
                // authgroup has really nothing to do with fc, we put mount locally - so make sure preferred transport is iSCSI and let things proceed
                if (pSnapInfo.SnapshotTransport == Transport.iSCSI)
                {
                    ePrefTransport = Transport.iSCSI;
                }
            }

            Common.LogMessage("API.SelectAuthGroupForSnapshotMount - preferred transport is: " + ePrefTransport.ToString());

            foreach (AuthGroup ag in refAGList)
            {
                // make sure AG has an active initiator
                if (ag.HasActiveInitiator() == false)
                {
                    Common.LogMessage("API.SelectAuthGroupForSnapshotMount -authgroup: " + ag.AuthGroupName + " is discarded because it has no active initiators");
                    continue;
                }

                // A group qualifies only if it supports the preferred transport; the loop stops at
                // the first one.
                if ((ePrefTransport == Transport.iSCSI && ag.IsISCSISupported()) ||
                    (ePrefTransport == Transport.FC && ag.IsFibreChannelSupported()))
                {
                    // The out value is a copy, so the caller may change it without touching any
                    // list.
                    preferredAG = new AuthGroup();
                    preferredAG.CopyFrom(ag);
                    eSelectedTransport = ePrefTransport;
                    Common.LogMessage("API.SelectAuthGroupForSnapshotMount - found preferred transport in the authgroup: " + preferredAG.ToString());
                    break;
                }
            }

            // No group supports the preferred transport, so the first local group is used with
            // whatever transport its first active initiator has.
            if (preferredAG == null)
            {
                // no ag found with preferred transport, take the first authgroup
                Common.LogMessage("API.SelectAuthGroupForSnapshotMount - no authgroup has been found with the preferred transport - attempting to select the default");
                preferredAG = new AuthGroup();
                preferredAG.CopyFrom(refAGList[0]);
                // If that group has no active initiator the selection fails, since there is no
                // transport to mount with.
                Initiator firstActive = preferredAG.GetFirstActiveInitiator();
                if (firstActive == null)
                {
                    return false;
                }
                // The transport follows the chosen initiator, e.g. a Fibre Channel initiator
                // selects FC even when iSCSI is preferred.
                eSelectedTransport = firstActive.Transport;
                Common.LogMessage("API.SelectAuthGroupForSnapshotMount - default authgroup selected: " + preferredAG.ToString() + " Initiator: " + firstActive.ToString());
            }

            Common.LogMessage("SelectAuthGroupForSnapshotMount - preferred AuthGroup: " + preferredAG.ToString());

            // Success means preferredAG is non-null and eSelectedTransport is set.
            return true;
        }

        /// <summary>
        /// Drops cached auth groups for every management group. Afterwards every lookup fails until
        /// RefreshAuthGroupCache runs again; the initiator cache is not touched.
        /// </summary>
        public static void ClearAuthGroupCache()
        {
            lock (m_AuthGroupCacheLock)
            {
                m_AuthGroupCache.Clear();
            }
        }

        /// <summary>
        /// Lists the volumes this host currently sees through Gauche.GetLocalVolumes as
        /// SnapshotInfo objects. Volume elements need both targetVolume and managementGroup
        /// attributes. Names containing a semicolon are skipped, and a name already in the list is
        /// not added again, since one volume can appear once per session. Each new entry is filled
        /// by InitFromGetLocalVolumeInfoData from the same XML. An empty list is reported as
        /// NothingFound, including after an exception, whose message is kept.
        /// </summary>
        public static ReturnInfo GetLocalVolumeInfo(out List<SnapshotInfo> outputSnapInfoList)
        {
            ReturnInfo ri = new ReturnInfo();
            // Always a new list, so callers never get null back.
            outputSnapInfoList = new List<SnapshotInfo>();

            try
            {
                Common.LogMessage("API.GetLocalVolumeInfo - enter....");
                //
                // gauche client API (iSCSI) - fetch all locally mounted volumes
                //
                XmlDocument pGaucheDoc = new XmlDocument();
                // Any code other than 0 means the local query failed; its result is returned with
                // the empty list.
                ri = Gauche.GetLocalVolumes(ref pGaucheDoc);
                if (ri.code != ReturnInfo.Code.Success)
                {
                    Common.LogMessage("API.GetLocalVolumeInfo - failed to get local volume info: " + ri.ToString());
                    return ri;
                }

                //
                // loop the returned volumes to display each group and snapshot
                //
                Common.LogMessage("API.GetLocalVolumeInfo - processing getLocalVolumes data...");
                // Every "volume" element at any depth below the document root is considered.
                XmlNodeList volumeList = pGaucheDoc.DocumentElement.GetElementsByTagName("volume");
                foreach (XmlNode volumeNode in volumeList)
                {
                    XmlNode volAttribute = volumeNode.Attributes.GetNamedItem("targetVolume");
                    XmlNode groupAttribute = volumeNode.Attributes.GetNamedItem("managementGroup");
                    if (volAttribute != null &&
                        groupAttribute != null)
                    {
                        string strVolumeName = volAttribute.Value;
                        string strGroupName = groupAttribute.Value;
                        Common.LogMessage("API.GetLocalVolumeInfo - found locally mounted volume - MG: " + strGroupName + " Volume: " + strVolumeName);

                        // Names with a semicolon are skipped; snapshot names containing ";" are
                        // treated the same way in GetVolumeAndSnapshotInfoFromMG.
                        if (volumeNode.Attributes.GetNamedItem("targetVolume").Value.Contains(";"))
                        {
                            Common.LogMessage("API.GetLocalVolumeInfo - Discarded - volume name has a semicolon character");
                            continue;
                        }

                        SnapshotInfo snapInfo = null;

                        // check to see if we've already saw this snapshot
                        foreach (SnapshotInfo si in outputSnapInfoList)
                        {
                            if (si.VolumeName.CompareTo(strVolumeName) == 0)
                            {
                                snapInfo = si;
                                break;
                            }
                        }

                        if (snapInfo != null)
                        {
                            // we've seen this snapshot already on another session
                            Common.LogMessage("API.GetLocalVolumeInfo - this snapshot was found before");
                        }
                        else
                        {
                            Common.LogMessage("API.GetLocalVolumeInfo - this is a new snapshot, have not seen it yet");

                            // this is a new snapshot, save it
                            snapInfo = new SnapshotInfo();
                            // Init rescans the whole document for this group/volume pair, so
                            // target and mount data from every matching element end up in one
                            // object.
                            if (snapInfo.InitFromGetLocalVolumeInfoData(strGroupName, strVolumeName, pGaucheDoc) == false)
                            {
                                Common.LogMessage("API.GetLocalVolumeInfo - Discarded - failed to init snapshot info");
                            }
                            else
                            {
                                Common.LogMessage("API.GetLocalVolumeInfo - Saved volume: " + snapInfo.m_strVolumeName + " from group: " + snapInfo.m_strMGName + " with IP: " + snapInfo.m_strTargetIP);
                                outputSnapInfoList.Add(snapInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogError("API.GetLocalVolumeInfo", ex);
            }

            // NothingFound overrides the code even after an exception, so callers see NothingFound
            // with the exception text in message.
            if (outputSnapInfoList.Count == 0)
            {
                ri.code = ReturnInfo.Code.NothingFound;
            }
            
            Common.LogMessage("API.GetLocalVolumeInfo - finished - result: " + ri.ToString());

            return ri;
        }

        /// <summary>
        /// Returns mounted snapshots matching the filters, preferring the background cache. When
        /// the cache thread is not running the system is queried directly through
        /// GetMountedSnapshotInfo. When it runs but has never completed an update, the call waits
        /// for one and fails if none comes. Name filters are turned into regular expressions by
        /// Common.ConvertToRegexPattern and matched case-insensitively; empty filters match
        /// everything. Creation dates must fall within startDate..endDate, both ends included.
        /// </summary>
        public static ReturnInfo GetMountedSnapshotInfoFromCache(string groupFilter, string volumeFilter, string snapshotFilter, AppManagedType type, DateTime startDate, DateTime endDate, out List<SnapshotInfo> outputInfo)
        {
            ReturnInfo ri = new ReturnInfo();
            outputInfo = new List<SnapshotInfo>();
            try
            {
                // Empty filters and MinValue/MaxValue dates are logged as "<empty>".
                Common.LogMessage("GetMountedSnapshotInfoFromCache GroupFilter: " + ((String.IsNullOrEmpty(groupFilter)) ? "<empty>" : groupFilter) + " VolFilter: " + ((String.IsNullOrEmpty(volumeFilter)) ? "<empty>" : volumeFilter) + " SnapFilter: " + ((String.IsNullOrEmpty(snapshotFilter)) ? "<empty>" : snapshotFilter) + " StartFilter: " + ((startDate == DateTime.MinValue) ? "<empty>" : startDate.ToString("yyyy/MM/dd HH:mm:ss")) + " EndFilter: " + ((endDate == DateTime.MaxValue) ? "<empty>" : endDate.ToString("yyyy/MM/dd HH:mm:ss")));

                if (MountedSnapshotCache.IsCacheRunning() == false)
                {
                    Common.LogMessage("GetMountedSnapshotInfoFromCache - cache not running, getting mounted snapshots info from system.");
                    // The direct query talks to the management groups over the network, so this
                    // path is much slower than the cached one.
                    return GetMountedSnapshotInfo(groupFilter, volumeFilter, snapshotFilter, type, startDate, endDate, out outputInfo);
                }

                if (MountedSnapshotCache.IsCacheInitialized() == false)
                {
                    Common.LogMessage("GetMountedSnapshotInfoFromCache - cache is not initialized, waiting for update.");
                    // The wait is bounded (30 seconds inside WaitForCacheUpdate); a false result
                    // fails this call.
                    bool bSuccessOnWait = MountedSnapshotCache.WaitForCacheUpdate();
                    if (!bSuccessOnWait)
                    {
                        ri = new ReturnInfo(ReturnInfo.Code.Failed, "Failed to update the local volume cache in time");
                        return ri;
                    }
                }

                Common.LogMessage("GetMountedSnapshotInfoFromCache - getting cached snapshot data.");
                // The cache hands out new SnapshotInfo copies, so filtering here never changes
                // cached objects.
                List<SnapshotInfo> mng_snaplist = MountedSnapshotCache.getCacheInfo();
                
                Common.LogMessage("GetMountedSnapshotInfoFromCache - filtering snapshot data.");
                foreach (SnapshotInfo mng_snap in mng_snaplist)
                {
                    // not a match
                    if (String.IsNullOrEmpty(snapshotFilter) == false && Regex.IsMatch(mng_snap.m_strSnapshotName, Common.ConvertToRegexPattern(snapshotFilter), RegexOptions.IgnoreCase) == false)
                    {
                        // Snapshot name filter; entries failing it are skipped before the other
                        // checks run.
                        continue;
                    }

                    // not a match
                    if (String.IsNullOrEmpty(groupFilter) == false && Regex.IsMatch(mng_snap.m_strMGName, Common.ConvertToRegexPattern(groupFilter), RegexOptions.IgnoreCase) == false)
                    {
                        // Group name filter, on the management group name.
                        continue;
                    }

                    if (String.IsNullOrEmpty(volumeFilter) == false && Regex.IsMatch(mng_snap.m_strVolumeName, Common.ConvertToRegexPattern(volumeFilter), RegexOptions.IgnoreCase) == false)
                    {
                        // Volume name filter; for these entries the volume name has been updated
                        // from the snapshot data and may be the parent volume name.
                        continue;
                    }

                    // filter only for normal / managed / pitphotos
                    // (snapshot)AppManaged is True for both "managed" or "Pitphotos" option selected at application

                    if (type != AppManagedType.All)
                    {
                        // managed only but not app managed is false
                        if (type == AppManagedType.Managed && mng_snap.m_bIsAppManaged == false)
                        {
                            // Managed keeps only application-managed snapshots.
                            continue;
                        }
                        // pit only but is app managed is true
                        else if (type == AppManagedType.PIT && mng_snap.m_bIsAppManaged)
                        {
                            // PIT keeps only snapshots that are not application-managed.
                            continue;
                        }
                    }


                    // Inclusive range; a snapshot created exactly at startDate or endDate is kept.
                    if (mng_snap.m_dtTimeCreated < startDate || mng_snap.m_dtTimeCreated > endDate)
                    {
                        continue;
                    }

                    // No filter exclude snapshot so its an eligible snap
                    outputInfo.Add(mng_snap);
                }
            }
            catch (System.Exception ex)
            {
                Common.LogError("GetMountedSnapshotInfoFromCache", ex);
                ri = new ReturnInfo(ReturnInfo.Code.Exception, ex.Message);
            }

            // Success with an empty list is possible here; only the direct path reports
            // NothingFound.
            return ri;
        }

        // filter per specific type only
        public static ReturnInfo GetMountedSnapshotInfoFromCache(AppManagedType type, DateTime startDate, DateTime endDate, out List<SnapshotInfo> outputInfo)
        {
            // Type and date filtering only: null name filters match every group, volume and
            // snapshot.
            return GetMountedSnapshotInfoFromCache(null, null, null, type, startDate, endDate, out outputInfo);
        }

        /// <summary>
        /// Queries the system for snapshots mounted on this host, with their full snapshot data.
        /// Local volumes come from GetLocalVolumeInfo; only LocalMount entries passing the group
        /// and snapshot filters are kept and grouped by management group. For each group, cached
        /// credentials and a target IP are looked up, then one Gauche.GetSnapshotInfo call fetches
        /// data for all its volumes. Snapshot nodes are matched back to entries by volume name,
        /// updated, filtered a last time and added. A failing group is skipped without failing the
        /// call. This is also what the cache thread runs with no filters.
        /// </summary>
        public static ReturnInfo GetMountedSnapshotInfo(string groupFilter, string volumeFilter, string snapshotFilter, AppManagedType type, DateTime startDate, DateTime endDate, out List<SnapshotInfo> outputSnapInfoList)
        {
            ReturnInfo ri = new ReturnInfo();
            // Always a new list; when the result is empty the code becomes NothingFound.
            outputSnapInfoList = new List<SnapshotInfo>();
            try
            {
                Common.LogMessage("API.GetMountedSnapshotInfo GroupFilter: " +
                    ((String.IsNullOrEmpty(groupFilter)) ? "<empty>" : groupFilter) +
                    " VolFilter: " +
                    ((String.IsNullOrEmpty(volumeFilter)) ? "<empty>" : volumeFilter) +
                    " SnapFilter: " +
                    ((String.IsNullOrEmpty(snapshotFilter)) ? "<empty>" : snapshotFilter) +
                    " StartFilter: " +
                    ((startDate == DateTime.MinValue) ? "<empty>" : startDate.ToString("yyyy/MM/dd HH:mm:ss")) +
                    " EndFilter: " +
                    ((endDate == DateTime.MaxValue) ? "<empty>" : endDate.ToString("yyyy/MM/dd HH:mm:ss")));

                //
                // ask gauche for the list of mounted snapshots
                //
                List<SnapshotInfo> tempSnapInfo = null;
                // The local list is the starting set; later steps only enrich or drop its entries.
                ri = API.GetLocalVolumeInfo(out tempSnapInfo);
                // Any code other than Success returns early, including NothingFound when nothing
                // is mounted.
                if (ri.code != ReturnInfo.Code.Success)
                {
                    Common.LogMessage("API.GetMountedSnapshotInfo - failed to get local volume info: " + ri.ToString());
                    return ri;
                }

                //
                // loop the returned volumes to display each group and snapshot
                //
                Dictionary<string /*group name*/, List<SnapshotInfo> /*mount list*/> mounts = new Dictionary<string, List<SnapshotInfo>>();
                Common.LogMessage("API.GetMountedSnapshotInfo - processing getLocalVolumes data...");

                foreach (SnapshotInfo tempSnap in tempSnapInfo)
                {
                    //
                    // skip all remote snapshots (not Local mounts) - we have no idea where they are getting
                    // the mount points for remote snaps, and the GaucheAPI.getLocalVolumes doesn't return anything useful!
                    //
                    if (tempSnap.MountStatus != ServerMountStatus.LocalMount)
                    {
                        // Only entries with a mount path are kept, since only those have a place
                        // to search or dismount.
                        continue;
                    }

                    Common.LogMessage("API.GetMountedSnapshotInfo - processing locally mounted volume - MG: " + tempSnap.m_strMGName + " Volume: " + tempSnap.m_strVolumeName);

                    // Group filter applied before any network call, so excluded groups cost
                    // nothing.
                    if (!String.IsNullOrEmpty(groupFilter) && Regex.IsMatch(tempSnap.m_strMGName, Common.ConvertToRegexPattern(groupFilter), RegexOptions.IgnoreCase) == false)
                    {
                        Common.LogMessage("API.GetMountedSnapshotInfo ---- Discarded by group filter");
                        continue;
                    }

                    // At this stage SnapshotName equals the mounted target volume name, because
                    // the local data sets both names to that value.
                    if (!String.IsNullOrEmpty(snapshotFilter) && Regex.IsMatch(tempSnap.SnapshotName, Common.ConvertToRegexPattern(snapshotFilter), RegexOptions.IgnoreCase) == false)
                    {
                        Common.LogMessage("API.GetMountedSnapshotInfo ---- Discarded by snapshot filter");
                        continue;
                    }

                    Common.LogMessage("API.GetMountedSnapshotInfo ---- Saved volume or snapshot: " + tempSnap.m_strVolumeName + " from group: " + tempSnap.m_strMGName + " with IP: " + tempSnap.m_strTargetIP);
                    List<SnapshotInfo> tmplst = null;
                    // Groups the kept entries by management group name, so each group costs one
                    // credential lookup and one query.
                    if (!mounts.TryGetValue(tempSnap.m_strMGName, out tmplst))
                    {
                        tmplst = new List<SnapshotInfo>();
                        tmplst.Add(tempSnap);
                        mounts.Add(tempSnap.m_strMGName, tmplst);
                    }
                    else
                    {
                        tmplst.Add(tempSnap);
                    }
                }



                Common.LogMessage("API.GetMountedSnapshotInfo ---- Processing the saved volume/snapshots...");
                foreach (KeyValuePair<string, List<SnapshotInfo>> mount in mounts)
                {
                    string currGroup = mount.Key;

                    Common.LogMessage("API.GetMountedSnapshotInfo - Getting credentials for group :" + currGroup);

                    string userName = "";
                    string password = "";
                    // Groups without cached credentials are skipped, and their snapshots are left
                    // out of the result.
                    ReturnInfo riCredentials = FetchCredentialsReg(currGroup, ref userName, ref password);
                    if (riCredentials.Failure())
                    {
                        Common.LogMessage("API.GetMountedSnapshotInfo ----Failed to get credentials for group: " + currGroup);
                        continue;
                    }

                    Common.LogMessage("API.GetMountedSnapshotInfo - Getting IP for group :" + currGroup);

                    List<SnapshotInfo> volList = mount.Value;
                    string volumeNames = "";
                    string strTargetIP = "";
                    // Builds the semicolon-terminated name list for the query; two snapshots "SS1"
                    // and "SS2" give "SS1;SS2;".
                    foreach (SnapshotInfo si in volList)
                    {
                        if (si.MountStatus == ServerMountStatus.LocalMount)
                        {
                            volumeNames = volumeNames + si.m_strVolumeName + ";";
                            // The first target IP found among the group's snapshots is used for
                            // the whole group.
                            if (String.IsNullOrEmpty(strTargetIP))
                            {
                                strTargetIP = si.m_strTargetIP;
                            }
                        }
                    }

                    if (String.IsNullOrEmpty(strTargetIP))
                    {
                        // Fallback order for the IP: the local session target, then the registry,
                        // then network discovery.
                        ReturnInfo riGroupIP = RegistrySettings.FetchGroupIPReg(currGroup, out strTargetIP);
                        if (riGroupIP.Failure())
                        {
                            // Discovery may scan every network adapter and gateway, so this path
                            // can be slow.
                            riGroupIP = DiscoverGroupIP(currGroup, ref strTargetIP);
                            if (riGroupIP.Failure())
                            {
                                Common.LogMessage("API.GetMountedSnapshotInfo ---- Failed to get IP address for group: " + currGroup);
                                continue;
                            }
                        }
                    }

                    XmlDocument doc = new XmlDocument();

                    Common.LogMessage("API.GetMountedSnapshotInfo ----Getting snapshot info for: " + volumeNames);
                    Int32 iSearchDepth = 1;
                    Int32 iVerbosity = 1;
                    // The depth values are passed to Gauche unchanged; a failed query skips only
                    // this group.
                    ReturnInfo riSnapInfo = Gauche.GetSnapshotInfo(ref doc, strTargetIP, userName, password, volumeNames, iSearchDepth, iVerbosity);
                    if (riSnapInfo.Failure())
                    {
                        Common.LogMessage("API.GetMountedSnapshotInfo ----Failed to retrieved snapshot info: " + riSnapInfo.ToString());
                        continue;
                    }
                    else
                    {
                        Common.LogMessage("API.GetMountedSnapshotInfo ----Successfully retrieved snapshot info");
                    }

                    // Every "snapshot" element in the reply, at any depth, is matched against this
                    // group's entries.
                    XmlNodeList snapList = doc.DocumentElement.GetElementsByTagName("snapshot");
                    foreach (XmlNode node in snapList)
                    {
                        // The reply's "name" attribute is compared with the mounted target volume
                        // name.
                        string currVolName = node.Attributes.GetNamedItem("name").Value;

                        bool bFoundSnapshot = false;
                        foreach (SnapshotInfo si in volList)
                        {
                            // Match on the local volume name; each entry is used at most once per
                            // node because of the breaks below.
                            if (si.m_strVolumeName.CompareTo(currVolName) == 0)
                            {
                                bFoundSnapshot = true;

                                // Lowercased first, so "True" and "true" both mark a snapshot
                                // being deleted, which is neither updated nor returned.
                                string strDeleting = node.Attributes.GetNamedItem("deleting").Value.ToLower();
                                if (strDeleting.CompareTo("true") != 0)
                                {
                                    // Overwrites the entry's names, description, dates and
                                    // transport from the node and recomputes its mount status.
                                    si.UpdateWithGetSnapshotInfoData(node);
                                    Common.LogMessage("API.GetMountedSnapshotInfo ---- processing snap si for filter");
                                    // FilterSnapshot returns true to exclude; volume, type and
                                    // date filters are applied here now that full data is known.
                                    if (Common.FilterSnapshot(si, node, volumeFilter, snapshotFilter, type, startDate, endDate))
                                    {
                                        Common.LogMessage("API.GetMountedSnapshotInfo ---- Discarded by final filter - volume, or type, or date");
                                        // Excluded entries stop the search for this node; the
                                        // entry is simply not added.
                                        break;
                                    }

                                    Common.LogMessage("API.GetMountedSnapshotInfo ---- saved snapshot: " + si.m_strSnapshotName);
                                    // The same object from the local list is returned, now
                                    // enriched with snapshot data.
                                    outputSnapInfoList.Add(si);
                                    break;
                                }
                            }
                        }
                        // A reply node with no matching local entry is only logged.
                        if (!bFoundSnapshot)
                        {
                            Common.LogMessage("API.GetMountedSnapshotInfo ----Failed to find snapshot info in Gauche output for snapshot: " + currVolName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogError("GetMountedSnapshotInfo", ex);
            }

            // NothingFound overrides Success or Exception whenever nothing was added; an exception
            // message is kept.
            if (outputSnapInfoList.Count == 0)
            {
                ri.code = ReturnInfo.Code.NothingFound;
            }

            return ri;
        }

        #endregion
        #region Management Group API

        /// <summary>
        /// Lists the volumes of a management group reached by name or IP. The name is resolved with
        /// GetGroupIP, a volume filter meaning "all" is sent to Gauche as null, and the reply's
        /// volume elements are turned into VolumeInfo objects. Volumes whose isPrimary is false
        /// count as remote and are dropped unless remote mounts are allowed. Common.FilterVolume
        /// returning true excludes a volume. An empty result is reported as NothingFound.
        /// </summary>
        public static ReturnInfo GetVolumeInfo(string ipGroup, string userName, string password, string volumeFilter, out List<VolumeInfo> outputInfo)
        {
            ReturnInfo ri = new ReturnInfo();
            outputInfo = new List<VolumeInfo>();

            try
            {
                // An empty ipGroup makes GetGroupIP throw; the catch below turns that into an
                // Exception code, then NothingFound.
                string ip = API.GetGroupIP(ipGroup);
                if (string.IsNullOrEmpty(ip))
                {
                    ri.code = ReturnInfo.Code.ErrorToDiscoverGroup;
                    return ri;
                }

                XmlDocument pGaucheDoc = null;

                // don't send a filter down to gauche if its "all"
                string strTempFilter;
                // The "all" filter becomes null so Gauche returns every volume instead of matching
                // the literal filter text.
                if (Common.IsFilterPattern(volumeFilter))
                {
                    strTempFilter = null;
                }
                else
                {
                    strTempFilter = volumeFilter;
                }

                // The depth is lowered to 1 when the show-mount-status setting is on; both values
                // are passed to Gauche unchanged.
                Int32 iVerbosity = 10;
                if (RegistrySettings.GetShowSSMountStatus())
                {
                    iVerbosity = 1;
                }
                Int32 iSearchDepth = 1;

                ri = Gauche.GetVolumeInfo(ref pGaucheDoc, ip, userName, password, strTempFilter, iSearchDepth, iVerbosity);

                // Any non-zero code returns immediately with the empty list.
                if (ri.code != ReturnInfo.Code.Success)
                {
                    return ri;
                }

                bool bAllowRemotes = RegistrySettings.GetAllowRemoteSnapshotMounts();

                XmlNodeList volumeList = pGaucheDoc.DocumentElement.GetElementsByTagName("volume");
                foreach (XmlNode volumeNode in volumeList)
                {
                    // Convert.ToBoolean throws on anything other than true/false text, and a
                    // missing attribute throws too; both end the loop through the catch.
                    bool bIsRemoteVol = Convert.ToBoolean(volumeNode.Attributes.GetNamedItem("isPrimary").Value) == false;
                    if (bAllowRemotes == false && bIsRemoteVol)
                    {
                        continue;
                    }

                    VolumeInfo volInfo = new VolumeInfo();
                    volInfo.m_strVolumeName = (volumeNode.Attributes.GetNamedItem("name").Value);

                    // The name is set first because FilterVolume needs it; true means excluded.
                    if (Common.FilterVolume(volInfo, volumeNode, volumeFilter))
                    {
                        continue;
                    }

                    // Group name and remote flag are filled only for volumes that are kept.
                    volInfo.m_strMGName = (volumeNode.Attributes.GetNamedItem("groupName").Value);
                    if (bIsRemoteVol)
                    {
                        volInfo.m_bIsRemoteVolume = true;
                    }

                    outputInfo.Add(volInfo);
                }

            }
            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogError("GetVolumeInfo", ex);
            }

            if (outputInfo.Count == 0)
            {
                // Overrides Success and Exception alike when no volume was kept.
                ri.code = ReturnInfo.Code.NothingFound;
            }

            return ri;
        }


        /// <summary>
        /// Linear search by exact snapshot name; returns the first match or null.
        /// </summary>
        public static SnapshotInfo FindSnapshotInListByName(ref List<SnapshotInfo> aList, string strSnapName)
        {
            SnapshotInfo pRetSI = null;
            foreach (SnapshotInfo si in aList)
            {
                if (si.SnapshotName.CompareTo(strSnapName) == 0)
                {
                    pRetSI = si;
                    break;
                }
            }
            return pRetSI;
        }

        /// <summary>
        /// Comparison for List.Sort that orders newest first: if si1 was created later than si2 it
        /// returns -1, so si1 sorts ahead; equal dates return 0.
        /// </summary>
        public static int CompareSnapshotInfoByDateNewestToOldest(SnapshotInfo si1, SnapshotInfo si2)
        {
            if (si1.Date < si2.Date)
            {
                return 1;
            }
            else if (si1.Date == si2.Date)
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Returns the source snapshots plus every associated snapshot named in their snapshot sets
        /// that exists in allSnapsInMG. For example, source [A] where A's set names B and C, with
        /// only B in the group, gives [A, B]; C is logged and skipped. Names already in the result
        /// are not added again. Only the sets of the source snapshots are expanded, not the sets of
        /// snapshots added along the way.
        /// </summary>
        public static List<SnapshotInfo> BuildCompositeAssociatedSnapList(ref List<SnapshotInfo> allSnapsInMG, ref List<SnapshotInfo> sourceSnapList)
        {
            // The result starts as a copy, so the caller's source list is never changed.
            List<SnapshotInfo> newList = new List<SnapshotInfo>(sourceSnapList);

            // An empty source returns an empty new list.
            if (sourceSnapList == null || sourceSnapList.Count == 0)
            {
                return newList;
            }

            foreach (SnapshotInfo si in sourceSnapList)
            {
                // Names of the snapshots recorded as belonging to the same set, taken from
                // associatedSnapshot child nodes.
                List<string> associatedSets = si.SnapshotSet;
                foreach (string snapName in associatedSets)
                {
                    // Checked against the growing result, so a snapshot named by two sources is
                    // added once.
                    if (API.FindSnapshotInListByName(ref newList, snapName) == null)
                    {
                        // see if we can find the snapshot within the MG
                        SnapshotInfo siMG = API.FindSnapshotInListByName(ref allSnapsInMG, snapName);
                        // An associated snapshot missing from the group list is skipped; the
                        // others are still added.
                        if (siMG == null)
                        {
                            Common.LogError("API.BuildCompositeAssociatedSnapList - unable to find the associated snapshot: " + snapName + " for snapshot: " + si.SnapshotName + " - skipping this snapshot");
                            continue;
                        }

                        // The same object from allSnapsInMG is added, not a copy.
                        newList.Add(siMG);
                    }
                }
            }

            return newList;
        }

        /// <summary>
        /// Lists the snapshots of a management group with their local mount state, applying volume,
        /// snapshot, type and date filters. The group IP is resolved, local volumes are read so
        /// mounted snapshots can reuse their local objects, and one Gauche.GetVolumeInfo call
        /// returns volumes with snapshot children. Snapshots named with ";", being deleted, remote
        /// while remotes are not allowed, filtered out, or remote with an unfinished copy are
        /// skipped. Progress runs 5, 20, then up to 100 across the volumes.
        /// </summary>
        public static ReturnInfo GetVolumeAndSnapshotInfoFromMG(string strMGName, string strUserName, string strPassword, string strVolumeName, string strSnapshotFilter, AppManagedType eAppManagedTypeFilter, DateTime dtStartDateFilter, DateTime dtEndDateFilter, ref List<SnapshotInfo> outputInfo, ProgressStatusCoordinator pCoordinator, int pMinPercentage, int pMaxPercentage)
        {
            Common.LogMessage("API.GetVolumeAndSnapshotInfo - enter\n\tGroup: " + strMGName + "\n\tUser: " + strUserName + "\n\tPswd: ********" + "\n\tVolumeFilter: " + (strVolumeName == null ? "" : strVolumeName) + "\n\tSnapshotFilter: " + (strSnapshotFilter == null ? "" : strSnapshotFilter) + "\n\tTypeFilter: " + eAppManagedTypeFilter.ToString() + "\n\tStartDateFilter: " + dtStartDateFilter.ToString() + "\n\tEndDateFilter: " + dtEndDateFilter.ToString() + "\n");

            ReturnInfo ri = new ReturnInfo();
            // A null list is replaced; a passed-in list is cleared, so the caller's instance
            // receives the result.
            if (outputInfo == null)
            {
                outputInfo = new List<SnapshotInfo>();
            }
            outputInfo.Clear();

            // Without a coordinator a private one is made so the progress calls below need no null
            // checks.
            if (pCoordinator == null)
            {
                pCoordinator = new ProgressStatusCoordinator();
            }

            try
            {
                pCoordinator.AddStatus(Common.GetResourceString(("ProgressReport_GetSnapshotInfo_FetchingGroupIP")));
                // Resolves a name through the credential cache or discovery; a literal IP is used
                // as is.
                string strIPAddrList = GetGroupIP(strMGName);
                if (string.IsNullOrEmpty(strIPAddrList))
                {
                    Common.LogError("GetSnapshotInfo - failed to find group IP");
                    ri.code = ReturnInfo.Code.ErrorToDiscoverGroup;
                    return ri;
                }

                // "All" becomes null so the query is not restricted to a volume.
                if (Common.IsFilterPattern(strVolumeName))
                {
                    strVolumeName = null;
                }

                // get the list of locally mounted snapshots so we can match smartly :)
                // there is a bug where gaucheAPI can possibly return a "snapshot" as locally mounted, but its not in the same MG
                // therefore we need to check both the MG name and snapshot name.
                pCoordinator.AddStatus(Common.GetResourceString(("ProgressReport_GetSnapshotInfo_FetchingVolumes")));
                Common.LogMessage("API.GetVolumeAndSnapshotInfo - collecting local volume info...");
                List<SnapshotInfo> localSnapshots = null;
                // Its result code is not checked; GetLocalVolumeInfo always assigns a list,
                // possibly empty, so nothing is then recognised as mounted.
                ReturnInfo locallyMountedRi = API.GetLocalVolumeInfo(out localSnapshots);
                pCoordinator.SetPercentageComplete(ProgressStatusCoordinator.CalculatePercentageComplete(5, pMinPercentage, pMaxPercentage));

                // 0 - full volume and snapshot
                // 1 - show only if locally mounted - by volume name
                Int32 iVerbosity = 2;
                // Depths passed to Gauche: start 2 or 3 depending on remotes, maximum 2 or 1
                // depending on the mount-status setting.
                if (RegistrySettings.GetShowSSMountStatus())
                {
                    iVerbosity = 1;
                }

                bool includeRemoteSnapshots = RegistrySettings.GetAllowRemoteSnapshotMounts();
                Int32 iSearchDepth = 2;
                // Allowing remote snapshots also changes the start depth sent to Gauche.
                if (includeRemoteSnapshots)
                {
                    iSearchDepth = 3;
                }

                XmlDocument pGaucheDoc = null;
                // Failure returns before any snapshot is added; outputInfo stays empty and
                // NothingFound is not applied on this path.
                ri = Gauche.GetVolumeInfo(ref pGaucheDoc, strIPAddrList, strUserName, strPassword, strVolumeName, iSearchDepth, iVerbosity);
                if (ri.Failure())
                {
                    Common.LogError("API.GetVolumeAndSnapshotInfo - failed Gauche.GetVolumeInfo" + ri.ToString());
                    return ri;
                }

                // process the volume/snapshot list
                pCoordinator.SetPercentageComplete(ProgressStatusCoordinator.CalculatePercentageComplete(20, pMinPercentage, pMaxPercentage));
                // Counts processed volumes for the progress value.
                Int32 i = 0;
                // Every "volume" element at any depth under the root is processed.
                XmlNodeList volumeList = pGaucheDoc.DocumentElement.GetElementsByTagName("volume");
                if (volumeList != null)
                {
                    Common.LogError("API.GetVolumeAndSnapshotInfo - processing volume info results - number of volumes: " + volumeList.Count.ToString());

                    foreach (XmlNode volumeNode in volumeList)
                    {
                        i++;
                        XmlNode nameAttribute = volumeNode.Attributes.GetNamedItem("name");
                        string strTargetVolume = nameAttribute.Value;
                        Common.LogMessage("API.GetVolumeAndSnapshotInfo - found volume: " + strTargetVolume + " processing children for snapshots...");

                        foreach (XmlNode node in volumeNode.ChildNodes)
                        {
                            // Only direct "snapshot" children of a volume are considered.
                            if (node.Name == "snapshot")
                            {
                                XmlNode snapshotNode = node;
                                string strGroupName = snapshotNode.Attributes.GetNamedItem("groupName").Value;
                                string strSnapshotName = snapshotNode.Attributes.GetNamedItem("name").Value;

                                // snapshot with a ";" char in name is a temporary intermediate ss
                                // that shouldn't be recognized (they are intermediate snapshots that are being removed
                                if (strSnapshotName.Contains(";"))
                                {
                                    continue;
                                }

                                string strDeleting = snapshotNode.Attributes.GetNamedItem("deleting").Value;
                                // Exact, case-sensitive comparison with "true" here.
                                if (strDeleting == "true")
                                {
                                    continue;
                                }

                                string isPrimary = snapshotNode.Attributes.GetNamedItem("isPrimary").Value;
                                // Remote snapshots are kept only when the remote-mount setting
                                // allows them.
                                if (isPrimary == "false" && includeRemoteSnapshots == false)
                                {
                                    continue;
                                }


                                // we can't find child nodes in ".getVolumesInfo" call, therefore we need to take this gauche call output 
                                // and reconcile it with the gauche getLocalVolumes later, and thereafter mark the found locally mounted snapshots as connected
                                Common.LogMessage("API.GetVolumeAndSnapshotInf - found snapshot: " + strSnapshotName + " at MG: " + strGroupName + " - searching local volumes to see if its mounted...");

                                SnapshotInfo snapInfo = null;
                                // Match on both management group and volume name, because a local
                                // volume name alone may belong to another group.
                                foreach (SnapshotInfo si in localSnapshots)
                                {
                                    Common.LogMessage("API.GetVolumeAndSnapshotInf - checking GLV snapshot: " + si.m_strVolumeName + " " + si.ManagementGroupName);
                                    if (si.ManagementGroupName.CompareTo(strGroupName) == 0 &&
                                        si.m_strVolumeName.CompareTo(strSnapshotName) == 0)
                                    {
                                        Common.LogMessage("API.GetVolumeAndSnapshotInf - found mounted snap: " + si.ToString());
                                        snapInfo = si;
                                        break;
                                    }
                                }

                                // Snapshots not mounted here get a fresh object; mounted ones keep
                                // their mount path, mount volume and file system data.
                                if (snapInfo == null)
                                {
                                    snapInfo = new SnapshotInfo();
                                }

                                Common.LogMessage("API.GetVolumeAndSnapshotInf - updating the snapshot object with snapshot info data");
                                // Fills names, dates and sets from the node and recomputes mount
                                // status, so a matched local object becomes LocalMount or
                                // LocalConnect.
                                snapInfo.UpdateWithGetSnapshotInfoData(snapshotNode);

                                // this volume name really can't ever be overwritted because we get it from the actual volume, not the snapshot node within the volumes
                                snapInfo.VolumeName = strTargetVolume;
                                pCoordinator.AddStatus(String.Format(Common.GetResourceString(("ProgressReport_GetSnapshotInfo_FetchingSnapshotInfo")), snapInfo.SnapshotName));
                                // Filters are applied after the update so type and date data are
                                // available; true means excluded.
                                if (Common.FilterSnapshot(snapInfo, snapshotNode, strVolumeName, strSnapshotFilter, eAppManagedTypeFilter, dtStartDateFilter, dtEndDateFilter))
                                {
                                    // snapshot excluded by filter, don't add it
                                    continue;
                                }

                                // we are skipping processing and possibly mounting remote snapshots (as long as the remote copy isnt complete)
                                if (snapInfo.IsRemoteSnapshot() && snapInfo.IsRemoteCopyComplete() == false)
                                {
                                    // Remote snapshots count as usable only once their copy
                                    // progress is exactly 100.
                                    Common.LogMessage("API.GetVolumeAndSnapshotInfo - we are skipping this remote snapshot - the remote copy is not complete");
                                    continue;
                                }

                                Common.LogMessage("API.GetVolumeAndSnapshotInfo - found and loaded snapshot:\n\t" + snapInfo.ToString());
                                // Added in document order: volumes as returned, then their
                                // snapshots.
                                outputInfo.Add(snapInfo);
                            }

                            // Runs after each child node; with 4 volumes, nodes of the second
                            // volume report 20 + 2*80/4 = 60, mapped into the caller's range.
                            pCoordinator.SetPercentageComplete(ProgressStatusCoordinator.CalculatePercentageComplete(20 + (i * 80 / volumeList.Count), pMinPercentage, pMaxPercentage));
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogError("GetSnapshotInfo", ex);
                // The exception text is also shown in the status area.
                pCoordinator.AddStatus(ex.Message);
            }

            // Final value: 100 percent of this call's share, mapped into the caller's range.
            pCoordinator.SetPercentageComplete(ProgressStatusCoordinator.CalculatePercentageComplete(100, pMinPercentage, pMaxPercentage));

            Common.LogMessage("API.GetVolumeAndSnapshotInfo - found: " + outputInfo.Count.ToString() + " snapshots");
            if (outputInfo.Count == 0)
            {
                // NothingFound replaces any code, including Exception, when nothing was added.
                ri.code = ReturnInfo.Code.NothingFound;
            }
            Common.LogMessage("API.GetVolumeAndSnapshotInfo - leaving - result: " + ri.ToString());
            return ri;
        }

        /// <summary>
        /// Fetches the data of one snapshot by exact name. A Success or NothingFound reply is
        /// parsed; any other code is returned. The reply must hold exactly one snapshot element,
        /// otherwise NothingFound is returned and pSnapInfo stays null.
        /// </summary>
        public static ReturnInfo GetSnapshotInfoBySnapshotName(string strIPAddrList, string strUserName, string strPassword, string strSnapshotName, out SnapshotInfo pSnapInfo)
        {
            pSnapInfo = null;
            ReturnInfo ri = new ReturnInfo();

            Common.LogMessage("API.GetSnapshotInfoBySnapshotName - enter\n\tIP: " + strIPAddrList + "\n\tUser: " + strUserName + "\n\tPswd: ********" + "\n\tSnapshotName: " + strSnapshotName + "\n");

            try
            {
                XmlDocument pGaucheDoc = null;
                ri = Gauche.GetSnapshotInfo(ref pGaucheDoc, strIPAddrList, strUserName, strPassword, strSnapshotName);

                // NothingFound from Gauche is not treated as an error here; the element count
                // below decides.
                if ((ri.code != ReturnInfo.Code.Success) &&
                    (ri.code != ReturnInfo.Code.NothingFound))
                {
                    Common.LogMessage("API.GetSnapshotInfoBySnapshotName - failed to gauche call to getSnapshotInfo - result: " + ri.ToString());
                    return ri;
                }

                XmlNodeList snapshots = pGaucheDoc.DocumentElement.GetElementsByTagName("snapshot");
                // Zero or several matches are both reported as NothingFound.
                if (snapshots.Count != 1)
                {
                    Common.LogMessage("API.GetSnapshotInfoBySnapshotName - nothing found");
                    ri.code = ReturnInfo.Code.NothingFound;
                    return ri;
                }

                pSnapInfo = new SnapshotInfo();
                // A new object filled only from the reply, so no local mount path is known and the
                // status is worked out from assignments alone.
                pSnapInfo.UpdateWithGetSnapshotInfoData(snapshots[0]);

                Common.LogMessage("API.GetSnapshotInfoBySnapshotName - found and loaded snapshot info:\n" + pSnapInfo.ToString());

            }
            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogMessage(ex);
            }

            Common.LogMessage("API.GetSnapshotInfoBySnapshotName - finished - result: " + ri.ToString());
            return ri;
        }
        #endregion
        #region Mount/Dismount API

        /// <summary>
        /// Taken from http://www.codeproject.com/KB/system/driveletterandvolumename.aspx
        /// </summary>
        /// <param name="strMountVolume">iSCSI volume name - example: {[VOLUME30 2A 06 00 00 00 00 00]}</param>
        /// <returns></returns>
        internal static string GetFirstVolumeMountPoint(string strMountVolume)
        {
            // Finds where a volume is mounted by walking WMI Win32_MountPoint on this machine.
            // Each entry's Volume reference is bound to read the volume's DeviceID, which must
            // equal strMountVolume exactly. The matching entry's Directory reference gives the
            // returned folder or drive path. Returns null when WMI has no mount points, nothing
            // matches, or any exception occurs.
            Common.LogMessage("API.GetFirstVolumeMountPoint - searching for mount volume id: " + strMountVolume);

            try
            {
                // The local machine's root\cimv2 namespace, where Win32_MountPoint and
                // Win32_Volume live.
                ManagementScope scope = new ManagementScope(@"\\.\ROOT\cimv2");
                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_MountPoint");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                // Get runs the query; the collection is enumerated lazily below.
                using (ManagementObjectCollection queryCollection = searcher.Get())
                {
                    // An empty WMI result returns null at once.
                    if (queryCollection == null || queryCollection.Count == 0)
                    {
                        Common.LogMessage("API.GetFirstVolumeMountPoint - failed to get any WMI objects for mount points");
                        return null;
                    }

                    foreach (ManagementObject m in queryCollection)
                    {
                        using (m)
                        {
                            // Volume is a WMI object path; wrapping it in ManagementObject binds to that
                            // Win32_Volume instance.
                            string strVolume = m.GetPropertyValue("Volume").ToString();
                            string strDeviceId;
                            using (ManagementObject volume = new ManagementObject(strVolume))
                            {
                                strDeviceId = volume.GetPropertyValue("DeviceID").ToString();
                            }

                            Common.LogMessage("API.GetFirstVolumeMountPoint - found vol: " + strVolume + " volId: " + strDeviceId);
                            // Case-sensitive ordinal comparison against the requested volume id.
                            if (strDeviceId == strMountVolume)
                            {
                                // Directory is also an object path; its Name property is the mount folder
                                // path.
                                string strMountPoint;
                                using (ManagementObject ltrName = new ManagementObject(m.GetPropertyValue("Directory").ToString()))
                                {
                                    strMountPoint = ltrName.GetPropertyValue("Name").ToString();
                                }
                                Common.LogMessage("API.GetFirstVolumeMountPoint - found the volume mount point: " + strMountPoint);
                                return strMountPoint;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogError(ex);
            }

            Common.LogMessage("API.GetFirstVolumeMountPoint - nothing found");
            return null;
        }

        /// <summary>
        /// Mounts a snapshot into a folder built from strMountPoint, the management group and the
        /// snapshot name, starting from its current mount status. None (and RemoteAssign, treated
        /// as None) assigns the snapshot to pAG, connects it, then mounts it. LocalAssign connects
        /// then mounts, LocalConnect only mounts, and LocalMount remounts only if the folder
        /// differs. Each failure undoes the steps this call did, with the undo results ignored so
        /// ri keeps the first error. strSnapMountPoint is set before any mount and stays set even
        /// on failure.
        /// </summary>
        public static ReturnInfo MountSnapshot(string strMGName, string strIPAddrList, string strUserName, string strPassword, string strMountPoint, SnapshotInfo pSnapInfo, AuthGroup pAG, Transport eTransport, ref string strSnapMountPoint)
        {
            ReturnInfo ri = new ReturnInfo();

            try
            {
                Common.LogMessage("API.MountSnapshot - enter\n\tGroup: " + strMGName + "\n\tIP: " + strIPAddrList + "\n\tUser: " + strUserName + "\n\tPswd: ********" +
                "\n\tmountPoint: " + strMountPoint +
                "\n\tSnapshotName: " + pSnapInfo.SnapshotName +
                "\n\tAuthGroup: " + (pAG == null ? "" : pAG.ToString()) +
                " \n\tSelected Transport: " + eTransport.ToString() +
                " \n\n");

                //Mount the snapshot depending on its mount status
                ServerMountStatus eMountStatus = pSnapInfo.MountStatus;

                // Builds the destination folder; e.g. root, group and snapshot names are combined
                // into one path under strMountPoint.
                strSnapMountPoint = Common.BuildWindowsDestinationFolder(strMountPoint, pSnapInfo.m_strMGName, pSnapInfo.m_strSnapshotName);
                // An invalid path stops before any server change is made.
                if (Common.IsPathValid(strSnapMountPoint) == false)
                {
                    Common.LogMessage("API.MountSnapshot - error - unable to construct the snapshot mount point");
                    ri.code = ReturnInfo.Code.DestinationPathInvalid;
                    // The message shows the bad path, or "-" when the path is empty.
                    ri.message = Common.GetResourceString("ReturnCode_DestinationPathInvalid") + (String.IsNullOrEmpty(strSnapMountPoint) ? "-" : strSnapMountPoint);
                    return ri;
                }

                // Assigned means that the server and transport are already assigned but we have to now mount the snap
                if (eMountStatus == ServerMountStatus.RemoteAssign)
                {
                    // Another host's assignment does not stop this one; this host is assigned as
                    // well, so the None path runs.
                    eMountStatus = ServerMountStatus.None;
                }

                //does this get persisted on machine reboot, or do we have to do this every 
                //time we reconnect the lasthope iSCSI volume
                bool bIsAutoMountEnabled = RegistrySettings.IsWindowsAutoMountEnabled();
                bool bAutoMountStateChanged = false;
                // Windows automount is switched on for the mount and switched back off after the
                // switch statement.
                if (bIsAutoMountEnabled == false)
                {
                    RegistrySettings.SetWindowsAutoMountState(true);
                    bAutoMountStateChanged = true;
                }

                // The persistent flag is passed to every connect call below.
                bool bPersistSnapshot = EVLATRORegistry.RecoveryManager_GetPersistentMountFlag();

                switch (eMountStatus)
                {
                    case ServerMountStatus.Unknown:
                        Common.LogMessage("API.MountSnapshot - error - mount status unknown");
                        // Unknown status is reported with the login-failure code, and nothing is
                        // changed on the server.
                        ri.code = ReturnInfo.Code.GroupLoginFailed;
                        break;

                    case ServerMountStatus.UnknownLocalIqn:
                        Common.LogMessage("API.MountSnapshot - error - mount status - no IQN");
                        // Status without a local IQN is refused before any server call.
                        ri.code = ReturnInfo.Code.NoIqn;
                        break;

                    case ServerMountStatus.None:
                        Common.LogMessage("API.MountSnapshot - mount status none - starting mount...");
                        // we need to assign the server to the snapshot and then connect
                        if (pAG == null)
                        {
                            Common.LogMessage("API.MountSnapshot - error - no authgroup identified for mount");
                            // Assigning requires an auth group; without one the NoServer code is
                            // returned.
                            ri.code = ReturnInfo.Code.NoServer;
                        }
                        else
                        {
                            Common.LogMessage("API.MountSnapshot - assign server: " + pAG.AuthGroupName + " to snapshot");
                            // Step one: assign the snapshot to this host's auth group over the
                            // chosen transport.
                            ri = Gauche.AssignSnapshotServer(strIPAddrList, strUserName, strPassword, pSnapInfo.m_strSnapshotName, pAG.AuthGroupName, eTransport, true);
                            if (ri.Failure())
                            {
                                Common.LogMessage("API.MountSnapshot - error - failed to assign server to snapshot - " + ri.ToString());
                            }
                            else
                            {
                                Common.LogMessage("API.MountSnapshot - assign server succeeded");

                                // gauche call 3 - connect snapshot
                                Common.LogMessage("API.MountSnapshot - connect snapshot");
                                // Step two: connect the snapshot to this host.
                                ri = Gauche.ConnectSnapshot(strIPAddrList, strUserName, strPassword, pSnapInfo.m_strSnapshotName, bPersistSnapshot);
                                if (ri.Failure())
                                {
                                    Common.LogMessage("API.MountSnapshot - error - failed to connect to snapshot");
                                    // Connect failed, so the assignment made above is undone; the
                                    // undo result is ignored and ri keeps the connect error.
                                    Gauche.UnassignSnapshot(strIPAddrList, strUserName, strPassword, pSnapInfo.m_strSnapshotName);
                                }
                                else
                                {
                                    Common.LogMessage("API.MountSnapshot - connect snapshot succeeded");

                                    // now we mount - do the local gauche api
                                    Common.LogMessage("API.MountSnapshot - mount snapshot to: " + strSnapMountPoint);
                                    // Step three: mount the connected snapshot into the built
                                    // folder.
                                    ri = Gauche.MountSnapshot(pSnapInfo.m_strMGName, pSnapInfo.m_strSnapshotName, strSnapMountPoint);
                                    // NothingDone from the mount is accepted and rewritten to
                                    // Success.
                                    if (ri.code == ReturnInfo.Code.NothingDone ||
                                        ri.Success())
                                    {
                                        Common.LogMessage("API.MountSnapshot - mount success " + ri.ToString());
                                        ri.code = ReturnInfo.Code.Success;
                                    }
                                    else
                                    {
                                        Common.LogMessage("API.MountSnapshot - error - failed to mount to snapshot");
                                        // Mount failed after connect and assign, so both are
                                        // undone in reverse order.
                                        Gauche.DisconnectSnapshot(pSnapInfo.m_strMGName, pSnapInfo.m_strSnapshotName);
                                        Gauche.UnassignSnapshot(strIPAddrList, strUserName, strPassword, pSnapInfo.m_strSnapshotName);
                                    }
                                }
                            }
                        }
                        break;

                    case ServerMountStatus.LocalMount:
                        {
                            // Paths compare case-insensitively, so "E:\Snap" and "e:\snap" count
                            // as the same folder.
                            bool bIsSameMountPoint = pSnapInfo.m_strMountPath.Equals(strSnapMountPoint, System.StringComparison.InvariantCultureIgnoreCase);
                            if (!bIsSameMountPoint)
                            {
                                Common.LogMessage("API.MountSnapshot - already mounted but to different mount point, mounting snapshot to: " + strSnapMountPoint);
                                // Already mounted elsewhere: a second mount into the new folder is
                                // attempted.
                                ri = Gauche.MountSnapshot(pSnapInfo.m_strMGName, pSnapInfo.m_strSnapshotName, strSnapMountPoint);
                                if (ri.code == ReturnInfo.Code.NothingDone ||
                                    ri.Success())
                                {
                                    Common.LogMessage("API.MountSnapshot - mount success " + ri.ToString());
                                    ri.code = ReturnInfo.Code.Success;
                                }
                                else
                                {
                                    Common.LogMessage("API.MountSnapshot - error - failed to mount to snapshot");
                                    // The existing mount was not made by this call, so it is
                                    // left in place.
                                }
                            }
                            else
                            {
                                Common.LogMessage("API.MountSnapshot - error - already mounted");
                                // Same folder: nothing is done and the caller gets NothingDone
                                // with a localized warning.
                                ri.code = ReturnInfo.Code.NothingDone;
                                ri.message = String.Format(Common.GetResourceString(("WarningMsg_SnapshotAlreadyMounted")));


                            }

                        }
                        break;

                    case ServerMountStatus.LocalConnect:
                        // now we mount - do the local gauche api
                        Common.LogMessage("API.MountSnapshot - already connected, mounting snapshot to: " + strSnapMountPoint);
                        // Already connected, so only the mount step runs; a failure leaves the
                        // connection in place.
                        ri = Gauche.MountSnapshot(pSnapInfo.m_strMGName, pSnapInfo.m_strSnapshotName, strSnapMountPoint);
                        if (ri.code == ReturnInfo.Code.NothingDone ||
                            ri.Success())
                        {
                            Common.LogMessage("API.MountSnapshot - mount success " + ri.ToString());
                            ri.code = ReturnInfo.Code.Success;
                        }
                        else
                        {
                            Common.LogMessage("API.MountSnapshot - error - failed to mount to snapshot");
                        }
                        break;

                    case ServerMountStatus.LocalAssign:
                        // snapshot is assigned to this server but not connected
                        // save the rw flag
                        if (pSnapInfo.m_strAccess != "rw")
                        {
                            Common.LogMessage("API.MountSnapshot - snapshot assigned but not at the right permissions");
                            ri.code = ReturnInfo.Code.AccessDenied;
                        }
                        else
                        {
                            Common.LogMessage("API.MountSnapshot - already assigned - connecting snapshot");

                            // The existing assignment is reused; only connect and mount run.
                            ri = Gauche.ConnectSnapshot(strIPAddrList, strUserName, strPassword, pSnapInfo.m_strSnapshotName, bPersistSnapshot);
                            // Any code other than 0 is a failed connect.
                            if (ri.code == ReturnInfo.Code.Success)
                            {
                                Common.LogMessage("API.MountSnapshot - connect snapshot succeeded");

                                ri = Gauche.MountSnapshot(pSnapInfo.m_strMGName, pSnapInfo.m_strSnapshotName, strSnapMountPoint);
                                if (ri.code == ReturnInfo.Code.NothingDone ||
                                    ri.Success())
                                {
                                    Common.LogMessage("API.MountSnapshot - mount success " + ri.ToString());
                                    ri.code = ReturnInfo.Code.Success;
                                }
                                else
                                {
                                    Common.LogMessage("API.MountSnapshot - error - failed to mount to snapshot");
                                    // Mount failed, so the connect made here and the earlier
                                    // assignment are both undone.
                                    Gauche.DisconnectSnapshot(pSnapInfo.m_strMGName, pSnapInfo.m_strSnapshotName);
                                    Gauche.UnassignSnapshot(strIPAddrList, strUserName, strPassword, pSnapInfo.m_strSnapshotName);
                                }
                            }
                            else
                            {
                                Common.LogMessage("API.MountSnapshot - error - failed to connect to snapshot");
                                // Connect failed, so the existing assignment is removed as well.
                                Gauche.UnassignSnapshot(strIPAddrList, strUserName, strPassword, pSnapInfo.m_strSnapshotName);
                            }
                        }
                        break;
                }

                // Restores the automount state only when this call changed it.
                if (bAutoMountStateChanged)
                {
                    RegistrySettings.SetWindowsAutoMountState(bIsAutoMountEnabled);
                }
            }
            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogError("API.MountSnapshot - unexpected exception", ex);
            }

            Common.LogMessage("API.MountSnapshot - leave - result: " + ri.ToString());
            return ri;
        }

        /// <summary>
        /// Takes a snapshot off this host as far as its status allows: LocalMount is dismounted and
        /// the group's manual mount folder removed if it has no subfolders left, and iSCSI
        /// snapshots are then disconnected and their inactive target removed. Snapshots not
        /// assigned, connected or mounted here are left alone with Success. The assignment itself
        /// is not removed; UnassignSnapshotFromThisHost does that.
        /// </summary>
        public static ReturnInfo UnmountSnapshot(SnapshotInfo pSI)
        {
            if (pSI == null)
            {
                // A null snapshot returns InvalidParameter without logging.
                return new ReturnInfo(ReturnInfo.Code.InvalidParameter, "API::UnmountSnapshot - NULL ptr snapshot info");
            }

            ReturnInfo ri = new ReturnInfo();

            Common.LogMessage("API.UnmountSnapshot - enter.  Snapshot:\n" + pSI.ToString());

            try
            {
                ServerMountStatus eMountStatus = pSI.MountStatus;

                // Only the three local states need work; remote or unmounted snapshots return
                // Success at once.
                if (eMountStatus != ServerMountStatus.LocalMount &&
                    eMountStatus != ServerMountStatus.LocalConnect &&
                    eMountStatus != ServerMountStatus.LocalAssign)
                {
                    Common.LogMessage("API.UnmountSnapshot - nothing to do - this snapshot is not assigned, connected or mounted on this server");
                    return ri;
                }

                // mount, need dismount
                if (eMountStatus == ServerMountStatus.LocalMount)
                {
                    Common.LogMessage("API.UnmountSnapshot - unmounting snapshot");
                    // A failed dismount stops here, so the disconnect is not attempted on a volume
                    // still in use.
                    ri = API.DismountSnapshot(pSI);
                    if (ri.Failure())
                    {
                        Common.LogMessage("API.UnmountSnapshot - dismount failed - result: " + ri.ToString());
                        return ri;
                    }


                    // The group folder under the default manual mount directory, e.g. the default
                    // directory plus "\" plus the group name.
                    String defaultManualDir = RegistrySettings.GetDefaultManualMountDirectory() + "\\" + pSI.ManagementGroupName;
                    if (Directory.Exists(defaultManualDir))
                    {
                        DirectoryInfo parentFolder = new DirectoryInfo(defaultManualDir);
                        // Only subfolders are counted; if files remain, the non-recursive Delete
                        // throws and the catch turns the result into Exception.
                        if (parentFolder.GetDirectories().Length == 0)
                        {
                            Common.LogMessage("API.UnmountSnapshot - empty parent directory: " + parentFolder.FullName);
                            Directory.Delete(defaultManualDir);
                        }
                    }
                }

                // Only iSCSI snapshots are disconnected here; FC snapshots stop after the
                // dismount.
                if (pSI.SnapshotTransport == Transport.iSCSI)
                {
                    // disconnect
                    Common.LogMessage("API.UnmountSnapshot - disconnecting snapshot");
                    // Disconnects by the mount volume id; the call continues on failure so the
                    // target cleanup still runs.
                    ri = Gauche.DisconnectSnapshot(pSI.m_strMountVolume);
                    // One specific Gauche error code is not logged; either way ri keeps the
                    // disconnect result, which is what this method returns.
                    if (ri.code != ReturnInfo.Code.Success && ri._gaucheErrorCode != 0x8000100C)
                    {
                        //Won't return. as doing further work could make some more progress in dismount
                        //Example: connected disconnect requires unassign
                        Common.LogError("API.UnmountSnapshot - disconnect failed - result: " + ri.ToString());
                    }

                    Common.LogMessage("API.UnmountSnapshot - removing inactive target");
                    // Removes the leftover inactive target for this group/snapshot pair.
                    Common.RemoveInactiveiSCSITarget(pSI.ManagementGroupName, pSI.SnapshotName);
                }
            }
            catch (Exception ex)
            {
                Common.LogError("API.UnmountSnapshot - Blowing exception", ex);
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
            }

            Common.LogMessage("API.UnmountSnapshot - finished - result: " + ri.ToString());
            return ri;
        }

        /// <summary>
        /// Dismounts a snapshot's mount path through Gauche and removes the then-empty mount
        /// folder. An empty mount path is treated as already dismounted and returns Success.
        /// NothingFound from the dismount is also Success. Folder removal is non-recursive, so a
        /// folder still holding files is kept; a failed delete is only logged and does not change
        /// the result.
        /// </summary>
        public static ReturnInfo DismountSnapshot(SnapshotInfo pSI)
        {
            if (pSI == null)
            {
                return new ReturnInfo(ReturnInfo.Code.InvalidParameter, "API::DismountSnapshot - NULL ptr snapshot info");
            }

            Common.LogMessage("API.DismountSnapshot - enter.  Snapshot:\n" + pSI.ToString());

            ReturnInfo ri = new ReturnInfo();

            // The mount path is both what is dismounted and which folder is removed afterwards.
            string strTargetVolume = pSI.MountPath;
            if (string.IsNullOrEmpty(strTargetVolume))
            {
                Common.LogError("API.DismountSnapshot - leaving - unmounted snapshot");
                return ri;//success - should work for both managed and manual.
            }

            // Dismounts by path rather than by group and snapshot name.
            ri = Gauche.DismountVolume(strTargetVolume);
            // return not found error as success
            if (ri.code == ReturnInfo.Code.NothingFound)
            {
                // A volume Gauche no longer knows is already dismounted, so the result is reset to
                // Success.
                ri.Reset();
            }

            // remove mount folder
            try
            {
                // for .net - directory exists checks for both files and directories
                if (ri.Success() && !string.IsNullOrEmpty(pSI.MountPath) && System.IO.Directory.Exists(pSI.MountPath))
                {
                    // Can expect system delete error if outside of BelreVelManager_HOME - does not need to delete!
                    // non-recursive delete since we want it to fail if there are files/folders inside snapshot location!
                    System.IO.Directory.Delete(pSI.MountPath, false);
                    // The folder is removed only after a successful dismount and only if it still
                    // exists.
                    Common.LogMessage(String.Format("API.DismountSnapshot - Removed snapshot mount location {0}.", pSI.MountPath));
                }
                else
                {
                    // Reached when the dismount failed or the folder is already gone; this only
                    // logs.
                    Common.LogMessage(String.Format("API.DismountSnapshot - Failed to unmount snapshot: {0}.from MG: {1}\r\nError: {2}", pSI.SnapshotName, pSI.ManagementGroupName, ri.ToString()));
                }
            }
            catch (System.Exception ex)
            {
                // Delete fails with files left inside, which keeps the data and only logs the
                // error.
                Common.LogError(String.Format("API.DismountSnapshot - Failed to remove snapshot mount location {0}.", pSI.MountPath), ex);
            }

            Common.LogMessage("API.DismountSnapshot - finished - result: " + ri.ToString());
            return ri;
        }

        // this causes many windows shell 9009 event log errors because these iscsi disks are removed
        // while they are still being accessed.  As well, there could be VSS providers that are still 
        // using resources - it's up to the VSS provider to issue a sys_ui_exit call
        public static ReturnInfo UnassignSnapshotFromThisHost(SnapshotInfo pSI)
        {
            // Removes this host's assignments of a snapshot on the storage group. It finds the
            // group IP (the snapshot's target IP, else GetGroupIP), fetches cached credentials,
            // refreshes the auth-group cache for the group if missing, then unassigns every
            // assigned auth group that is local to this host. Non-local groups are left alone.
            // Per-group failures are only logged, so ri stays Success once credentials were found.
            if (pSI == null)
            {
                // A null snapshot returns InvalidParameter.
                return new ReturnInfo(ReturnInfo.Code.InvalidParameter, "API::UnmountSnapshot - NULL ptr snapshot info");
            }

            ReturnInfo ri = new ReturnInfo();

            Common.LogMessage("API.UnassignSnapshotFromThisHost - enter.  Snapshot:\n" + pSI.ToString());

            try
            {
                // Unassign the server from the snapshot
                Common.LogMessage("API.UnassignSnapshotFromThisHost - starting unassign of the server from the snapshot...");
                // The target IP from a connected session is tried first, avoiding a cache or
                // network lookup.
                string strIPAddrList = pSI.m_strTargetIP;
                if (string.IsNullOrEmpty(strIPAddrList))
                {
                    strIPAddrList = API.GetGroupIP(pSI.m_strMGName);
                    if (string.IsNullOrEmpty(strIPAddrList))
                    {
                        Common.LogError("API.UnassignSnapshotFromThisHost - error failed to get the ip address list for the management group");
                        // A missing IP list is reported with the FailedToGetCredentials code.
                        ri.code = ReturnInfo.Code.FailedToGetCredentials;
                        return ri;
                    }
                }

                String strUserName = "";
                String strPassword = "";
                // Cached credentials are required; without them nothing is unassigned.
                ri.code = API.FetchCredentials(pSI.m_strMGName, ref strUserName, ref strPassword);
                if (ri.Failure())
                {
                    Common.LogMessage("API.UnassignSnapshotFromThisHost - error failed to get the login credentials for the management group");
                    return ri;
                }

                // Local auth groups can only be recognised once the group's entry exists in the
                // cache.
                if (API.IsAuthGroupCacheLoadedForManagementGroup(pSI.m_strMGName) == false)
                {
                    // The refresh result is not checked; if it fails, every lookup below fails and
                    // nothing is unassigned.
                    API.RefreshAuthGroupCache(pSI.m_strMGName, strIPAddrList, strUserName, strPassword);
                }

                // Names come from the snapshot's permission nodes.
                foreach (string asName in pSI.m_listAssignedAuthGroups)
                {
                    AuthGroup asAG = null;
                    // Succeeds only for auth groups holding at least one of this host's
                    // initiators.
                    ReturnInfo ri2 = API.FindLocalAuthGroupByName(pSI.m_strMGName, asName, out asAG);
                    if (ri2.Success())
                    {

                        Common.LogMessage("API.UnassignSnapshotFromThisHost - unassigning server: " + asAG.AuthGroupName + " from snapshot " + pSI.SnapshotName);
                        // Unassigns one auth group at a time by name.
                        ri2 = Gauche.UnassignSnapshotFromServer(asAG.AuthGroupName, strIPAddrList, strUserName, strPassword, pSI.SnapshotName);
                        if (ri2.Failure())
                        {
                            Common.LogMessage("API.UnassignSnapshotFromThisHost - failed to unassign the snapshot from the server: " + ri2.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogError("API.UnassignSnapshotFromThisHost - Blowing exception", ex);
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
            }

            Common.LogMessage("API.UnassignSnapshotFromThisHost - finished - result: " + ri.ToString());
            return ri;
        }

        #endregion
        /// <summary>
        /// Stress loop that connects and disconnects one fixed snapshot 3000 times with hard-coded
        /// group details, logging memory statistics before each round so memory growth in the
        /// native calls can be seen.
        /// </summary>
        public static void TestMemory()
        {
            for (int i = 0; i < 3000; i++)
            {
                // Logged before each connect/disconnect pair.
                Common.LogMemoryStats("API.TestMemory - ConnectSnap/DisconnectSnap");
                Gauche.ConnectSnapshot("10.0.18.9", "admin", "admin", "MG1-Vol1_SS_1", false);
                Gauche.DisconnectSnapshot("BBTH-MG1", "MG1-Vol1_SS_1");
            }
        }

        /// <summary>
        /// Returns the "path" attribute of every "mount" element from Gauche.GetLocalVolumes, in
        /// document order. The result code of the query is not checked, and a path may be a drive
        /// letter or a folder.
        /// </summary>
        public static List<string> GetAllSANMountedDriveLetter()
        {
            XmlDocument doc = null;
            List<string> outputList = new List<string>();

            //
            // gauche client API (iSCSI) - fetch all locally mounted volumes
            //
            Gauche.GetLocalVolumes(ref doc);
            // Reused for each mount element before being added.
            string deviceName = string.Empty;

            // process results
            XmlNodeList volumeList = doc.DocumentElement.GetElementsByTagName("mount");
            foreach (XmlNode volumeNode in volumeList)
            {
                // A mount element without a path attribute throws, since Value is read from the
                // missing item.
                deviceName = volumeNode.Attributes.GetNamedItem("path").Value;

                outputList.Add(deviceName);
            }
            return outputList;
        }
        #region Netlib Wrappers


        /// <summary>
        /// Netlib retrieval of cached credentials. Checks against both default cache files.
        /// </summary>
        internal static ReturnInfo.Code FetchCredentials(string group, ref string userName, ref string password)
        {


            // Returns the cached user name and password for a group as a bare result code. An
            // empty or null group returns InvalidParameter, any non-zero native result returns
            // FailedToGetCredentials, and the ref strings change only on success. Unlike
            // FetchCredentialsReg there is no try/catch, so a missing DLL throws to the caller.
            if (!(group != null && group.Length > 0))
            {
                return ReturnInfo.Code.InvalidParameter;
            }

            //Make call to fetch credentials and handle resulting IntPtr buffers.
            IntPtr userBuffer = IntPtr.Zero, passBuff = IntPtr.Zero;
            // The Int32 native result is widened into an Int64; only 0 counts as success.
            Int64 fetchRet = CC_FetchV(group, out userBuffer, out passBuff);
            if (fetchRet == 0)
            {
                userName = Marshal.PtrToStringUni(userBuffer);
                password = Marshal.PtrToStringUni(passBuff);
                // Both buffers are released only after being copied into managed strings;
                // FreeCoTaskMem matches buffers from the COM task allocator.
                Marshal.FreeCoTaskMem(userBuffer); Marshal.FreeCoTaskMem(passBuff);
            }
            else
            {
                return ReturnInfo.Code.FailedToGetCredentials;
            }

            return ReturnInfo.Code.Success;
        }

        /// <summary>
        /// Cache credentials using the CacheCredentials API.
        /// </summary>
        /// <param name="ipGroup">The IP or group name associated with the credentials to be stored.</param>
        /// <param name="userName">The username associated with the credentials to be stored.</param>
        /// <param name="password">The password associated with the credentials to be stored.</param>
        /// <returns>Result of cache operation.</returns>
        public static ReturnInfo CacheCredentialsReg(string ipGroup, string userName, string password)
        {
            // Checks credentials against a group reached by name or IP, then caches them under the
            // group name reported by the device, not the name passed in, along with the resolved
            // IP. The credential write must succeed; a failed IP-list write is only logged and ri
            // stays Success. Invalid credentials return the test result without caching.
            ReturnInfo ri = new ReturnInfo();

            // test credentials...
            string ip = API.GetGroupIP(ipGroup);
            // A group that cannot be resolved to an IP returns ErrorToDiscoverGroup before any
            // network test.
            if (string.IsNullOrEmpty(ip))
            {
                ri.code = ReturnInfo.Code.ErrorToDiscoverGroup;
                return ri;
            }
            // Only tested credentials are cached.
            ri = Gauche.TestCredentials(ip, userName, password);
            if (ri.Success())
            {
                // The group name comes from the device, so caching by IP still stores the entry
                // under the real group name.
                string strGroupName = Gauche.GetGroupName(ip, userName, password);

                try
                {
                    // The credential write; any non-zero result is logged in hex and the call
                    // reports Failed.
                    Int32 iResult = CC_Cache(strGroupName, userName, password);
                    if (iResult != 0)
                    {
                        Common.LogError("Failed to cache group credentials into credential cache for group: " + strGroupName + " - result: " + iResult.ToString("X"));
                        ri.code = ReturnInfo.Code.Failed;
                    }
                    else
                    {
                        // The resolved IP string, which may be a semicolon list, is cached for
                        // later GetGroupIP calls.
                        iResult = CC_CacheGroupIPList(strGroupName, ip);
                        if (iResult != 0)
                        {
                            Common.LogError("Failed to cache IP list into credential cache for group: " + strGroupName + " - result: " + iResult.ToString("X"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ri.message = ex.Message;
                    ri.code = ReturnInfo.Code.Exception;
                    Common.LogMessage(ex);
                }
            }
            return ri;
        }

        /// <summary>
        /// Caches credentials and an IP list under the given group without testing them. An empty
        /// group returns InvalidParameter. Unlike the three-argument overload, a failed IP-list
        /// write also returns Failed.
        /// </summary>
        public static ReturnInfo CacheCredentialsReg(string ip, string group, string userName, string password)
        {
            ReturnInfo ri = new ReturnInfo();

            if (String.IsNullOrEmpty(group))
            {
                ri.code = ReturnInfo.Code.InvalidParameter;
                return ri;
            }

            try
            {
                Int32 iResult = CC_Cache(group, userName, password);
                if (iResult != 0)
                {
                    Common.LogError("Failed to cache group credentials into credential cache for group: " + group + " - result: " + iResult.ToString("X"));
                    ri.code = ReturnInfo.Code.Failed;
                }
                else
                {
                    // Runs only after the credentials were cached successfully.
                    iResult = CC_CacheGroupIPList(group, ip);
                    if (iResult != 0)
                    {
                        Common.LogError("Failed to cache IP list into credential cache for group: " + group + " - result: " + iResult.ToString("X"));
                        ri.code = ReturnInfo.Code.Failed;
                    }
                }
            }
            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogMessage(ex);
            }
            return ri;
        }

        /// <summary>
        /// Retrieve cached credentials using CacheCredentials API.
        /// </summary>
        /// <param name="group">String specifying the group name of the credentials to fetch.</param>
        /// <param name="userName">Reference to string where the cached user name will be stored.</param>
        /// <param name="password">Reference to string where the cached passwrod will be stored.</param>
        /// <returns>Result of credential retieval.</returns>
        public static ReturnInfo FetchCredentialsReg(string group, ref string userName, ref string password)
        {
            // Same native read as FetchCredentials, but returns a ReturnInfo with Failed for a
            // non-zero result and Exception for a thrown error, and does not check the group name
            // first. userName and password change only on success.
            ReturnInfo ri = new ReturnInfo();

            try
            {
                IntPtr userBuffer = IntPtr.Zero, passBuff = IntPtr.Zero;
                Int64 fetchRet = CC_FetchV(group, out userBuffer, out passBuff);
                if (fetchRet == 0)
                {
                    userName = Marshal.PtrToStringUni(userBuffer);
                    password = Marshal.PtrToStringUni(passBuff);
                    Marshal.FreeCoTaskMem(userBuffer); Marshal.FreeCoTaskMem(passBuff);
                }
                else
                {
                    ri.code = ReturnInfo.Code.Failed;
                }
            }
            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogMessage(ex);
            }

            return ri;
        }

        /// <summary>
        /// Clear cached credentials using the CacheCredentials API.
        /// </summary>
        /// <param name="group">String specifying the group name to clear from the cache.</param>
        /// <returns>Result of cache clear operation.</returns>
        public static ReturnInfo ClearCredentialsReg(string group)
        {
            ReturnInfo ri = new ReturnInfo();

            try
            {
                // Any non-zero native result is reported as Failed.
                Int32 iResult = CC_Clear(group);
                if (iResult != 0)
                {
                    ri.code = ReturnInfo.Code.Failed;
                }
            }
            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogMessage(ex);
            }

            return ri;
        }

        #endregion
        #region Cluster Operations

        /// <summary>
        /// Tests credentials against a group reached by name or IP and requires full administrator
        /// rights. strPermissions receives the permission string from Gauche. A passed test whose
        /// permissions are not full rights becomes GaucheCredentialsFailed with a localized
        /// message.
        /// </summary>
        public static ReturnInfo TestCredentials(string ipGroup, string userName, string password, out string strPermissions)
        {
            ReturnInfo ri = new ReturnInfo();
            strPermissions = "";

            string ip = API.GetGroupIP(ipGroup);
            if (string.IsNullOrEmpty(ip))
            {
                // An unresolvable group gives ErrorToDiscoverGroup with an empty message.
                ri = new ReturnInfo(ReturnInfo.Code.ErrorToDiscoverGroup, "");
                return ri;
            }

            ri = Gauche.TestCredentials(ip, userName, password, out strPermissions);
            if (ri.Success())
            {
                // Valid credentials with lesser rights are still rejected.
                if (IsFullSANAdmin(strPermissions) == false)
                {
                    ri = new ReturnInfo(ReturnInfo.Code.GaucheCredentialsFailed, Common.GetResourceString("ErrorMsg_CredentialsAreNotFullSANAdmin"));
                }
            }

            return ri;
        }

        public static bool IsFullSANAdmin(string strPermissions)
        {
            // True only when the permission string is exactly "fffr", compared case-sensitively.
            return string.IsNullOrEmpty(strPermissions) == false && strPermissions == "fffr";
        }

        /// <summary>
        /// Resolves the group, tests the credentials and reports whether the returned permissions
        /// mean full rights. The test's result code is ignored; only the permission string decides.
        /// An unresolvable group returns false.
        /// </summary>
        public static bool IsFullSANAdmin(string ipGroup, string userName, string password)
        {
            Common.LogMessage("IsFullSANAdmin - IP:" + ipGroup + " user:" + userName + " password:********");
            string ip = API.GetGroupIP(ipGroup);
            if (string.IsNullOrEmpty(ip))
            {
                Common.LogMessage("IsFullSANAdmin - Failed - GetGroupIP");
                return false;
            }

            string strPermissions;
            Gauche.TestCredentials(ip, userName, password, out strPermissions);

            Common.LogMessage("IsFullSANAdmin - permissions retrieved: " + strPermissions);
            return API.IsFullSANAdmin(strPermissions);
        }

        public static bool AreCredentialsValid(string group, string ip, string userName, string password)
        {
            // Only a literal IP is accepted; a group name or host name returns false without any
            // network call.
            if (EVLATROUtils.IsIPAddress(ip))
            {
                string strDiscoveredGroup = Gauche.GetGroupName(ip, userName, password);
                // Valid only when the device reports a group name equal to the expected one; an
                // empty reply also means invalid.
                return !(String.IsNullOrEmpty(strDiscoveredGroup) || strDiscoveredGroup != group);
            }
            return false;
        }

        /// <summary>
        /// Reads the group name from a device at a literal IP. group changes only when the
        /// group-info query succeeds; a non-IP input returns ErrorInvalidIPParameter.
        /// </summary>
        public static ReturnInfo DiscoverGroupName(string ip, string userName, string password, ref string group)
        {
            ReturnInfo ri = new ReturnInfo();

            if (EVLATROUtils.IsIPAddress(ip))
            {
                XmlDocument pGaucheDoc = null;
                // The depth value 1 is passed to Gauche unchanged.
                ri = Gauche.GetGroupInfo(ref pGaucheDoc, ip, userName, password, 1);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    group = Gauche.GetGroupName(pGaucheDoc);
                }
            }
            else
            {
                ri.code = ReturnInfo.Code.ErrorInvalidIPParameter;
            }
            return ri;
        }

        // (WORKING FOR CLOUD AS WELL - default cloud port)
        // this method is used to assist in actually discovering any SAN's (n1's) on the subnet(s).
        // however, it only works if the passed in params are in the form of a key pair (user,pass) that is in the form of
        // "admin/admin", "jive/jive", "none/none".
        public static ReturnInfo DiscoverGroupIP(string group, ref string ip)
        {
            // Finds the IP addresses answering for a group name by probing from every usable
            // network adapter. For each adapter that is up, each address with a non-zero IPv4
            // mask, and each non-zero gateway of that adapter, Gauche.GetGroupIP is asked with the
            // mask, gateway and wait time. Every non-empty answer is appended with ";" separators.
            // For example, one adapter with two IPv4 addresses and one gateway makes two probes,
            // and answers X and Y give "X;Y". ip is null when nothing answered, with
            // ErrorToDiscoverGroup returned.
            ReturnInfo ri = new ReturnInfo();
            // Cleared first so a failed discovery never returns the caller's old value.
            ip = null;
            string tempIp = null;
            // Read once and used for every probe.
            uint maxDiscoverWaitTime = RegistrySettings.GetMaxDiscoverWaitTimeInSeconds();

            Common.LogMessage("DiscoverGroupIP - group: " + group + " discover wait time: " + maxDiscoverWaitTime + "(secs)");

            try
            {
                // With no network available at all, discovery fails without probing.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    ri.code = ReturnInfo.Code.ErrorToDiscoverGroup;
                    ri.message = String.Format(Common.GetResourceString("Group"), group);
                    return ri;
                }

                foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Adapters that are down are not probed.
                    if (card.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties cardProperties = card.GetIPProperties();

                        foreach (UnicastIPAddressInformation ipAddressInfo in card.GetIPProperties().UnicastAddresses)
                        {
                            if (ipAddressInfo.IPv4Mask != null &&
                                ipAddressInfo.IPv4Mask.ToString() != "0.0.0.0")
                            {
                                // The gateway list belongs to the adapter, so every address on
                                // that adapter is probed with each of its gateways.
                                foreach (GatewayIPAddressInformation gwAddress in cardProperties.GatewayAddresses)
                                {
                                    if (gwAddress.Address != null && gwAddress.Address.ToString() != "0.0.0.0")
                                    {
                                        // remove semi colon delimiter - temp ip...
                                        tempIp = Gauche.GetGroupIP(group, ipAddressInfo.IPv4Mask.ToString(), gwAddress.Address.ToString(), maxDiscoverWaitTime);
                                        if (!string.IsNullOrEmpty(tempIp))
                                        {
                                            // First answer starts the list; later answers are
                                            // appended after ";", duplicates included.
                                            if (string.IsNullOrEmpty(ip))
                                            {
                                                ip = tempIp;
                                            }
                                            else
                                            {
                                                ip += ";" + tempIp;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // this means all the n1's in the subnet didn't have the matching "group" - it happens - each n1 resposnse
                // has a "group" attribute that returns True or False - gauche doesn't require gw ip's and subnets be the same
                // in terms of match/discoverability (which is buggy).  This is just a wortthwhile sanity check
                if (String.IsNullOrEmpty(ip))
                {
                    ri.code = ReturnInfo.Code.ErrorToDiscoverGroup;
                    ri.message = String.Format(Common.GetResourceString("Group"), group);
                }
            }
            catch (Exception ex)
            {
                // An exception discards the reason code but keeps its message; ip keeps whatever
                // was gathered before it.
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogMessage(ex);
            }

            return ri;
        }

        /// <summary>
        /// Finds every storage group reachable from this host's adapters, keyed by group id. Each
        /// up adapter, IPv4 address and gateway gets a Gauche.DiscoverUDP probe. Every "nsm"
        /// element with a real systemId adds its ipAddress to that id's entry. Several managers of
        /// one group give a semicolon list such as "X;Y". The SortedDictionary keeps ids in order.
        /// Success means at least one group was found, whatever the individual probe results were.
        /// </summary>
        public static ReturnInfo DiscoverGroups(ref SortedDictionary<string /*group*/, string /*ip*/> groups)
        {
            ReturnInfo ri = new ReturnInfo();
            // Always a new dictionary, so the caller's old contents are discarded even on failure.
            groups = new SortedDictionary<string, string>();

            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    ri.code = ReturnInfo.Code.ErrorToDiscoverGroup;
                    return ri;
                }

                foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (card.OperationalStatus == OperationalStatus.Up)
                    {
                        IPInterfaceProperties cardProperties = card.GetIPProperties();

                        foreach (UnicastIPAddressInformation ipAddressInfo in card.GetIPProperties().UnicastAddresses)
                        {
                            if (ipAddressInfo.IPv4Mask != null &&
                                ipAddressInfo.IPv4Mask.ToString() != "0.0.0.0")
                            {
                                foreach (GatewayIPAddressInformation gwAddress in cardProperties.GatewayAddresses)
                                {
                                    if (gwAddress.Address != null && gwAddress.Address.ToString() != "0.0.0.0")
                                    {
                                        XmlDocument pConfigDoc = null;
                                        // Each probe overwrites ri; only the final group count
                                        // decides the returned code.
                                        ri = Gauche.DiscoverUDP(ref pConfigDoc, ipAddressInfo.IPv4Mask.ToString(), gwAddress.Address.ToString(), RegistrySettings.GetMaxDiscoverWaitTimeInSeconds());

                                        // Only successful probes are parsed; failed ones are
                                        // skipped silently.
                                        if (ri.code == ReturnInfo.Code.Success)
                                        {
                                            XmlNodeList nsmList = pConfigDoc.DocumentElement.GetElementsByTagName("nsm");
                                            foreach (XmlNode nsmNode in nsmList)
                                            {
                                                string strGroupId = nsmNode.Attributes.GetNamedItem("systemId").Value;
                                                // Managers reporting the placeholder id
                                                // "NO_SYSTEM_ID" are not grouped.
                                                if (strGroupId.CompareTo("NO_SYSTEM_ID") == 0)
                                                {
                                                    continue;
                                                }
                                                // get the ip - ignore the systenName - we are actually going
                                                // to use the returned group id of each discovered manager.
                                                string strIP = nsmNode.Attributes.GetNamedItem("ipAddress").Value;
                                                string ipList;

                                                // don't know how to check if its duplicated
                                                // bug in gauche - since gw's return incorrect
                                                // info, doesn't return subnetmask or gateway info
                                                // can't do compare...
                                                if (groups.TryGetValue(strGroupId, out ipList))
                                                {
                                                    ipList = ipList + ";" + strIP;
                                                    groups.Remove(strGroupId);
                                                }
                                                else
                                                {
                                                    ipList = strIP;
                                                }
                                                groups.Add(strGroupId, ipList);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The code depends only on whether anything was found, overriding the last probe's
                // result.
                if (groups.Count == 0)
                {
                    ri.code = ReturnInfo.Code.ErrorToDiscoverGroup;
                }
                else
                {
                    ri.code = ReturnInfo.Code.Success;
                }
            }
            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogMessage(ex);
            }

            return ri;
        }

        /// <summary>
        /// Resolves a group name to its IP list: a literal IP is returned as is, a cached list is
        /// used when present, and network discovery is tried last. Returns null when discovery
        /// fails. An empty or null input throws, which callers without their own catch pass on.
        /// </summary>
        internal static string GetGroupIP(string ipGroup)
        {
            if (string.IsNullOrEmpty(ipGroup) || ipGroup.Length == 0)
            {
                throw new Exception("Empty string passed as IP - GetGroupIP");
            }

            // A single literal IP skips both the cache and discovery.
            if (EVLATROUtils.IsIPAddress(ipGroup))
            {
                return ipGroup;
            }

            IntPtr ip;

            string strFetchedIp = "";
            Int32 result = CC_FetchGroupIPList(ipGroup, out ip);
            if (result == 0)
            {
                // The buffer is freed right after copying, whether the string is empty or not.
                strFetchedIp = Marshal.PtrToStringUni(ip);
                Marshal.FreeCoTaskMem(ip);
            }
            else
            {
                // A cache miss is logged as an error but is not final; discovery follows.
                Common.LogError("Failed to get group IP list from credential cache - group: " + ipGroup + " - error: " + result.ToString("X"));
            }

            // Discovery runs for a cache miss and also for an empty cached list.
            if (String.IsNullOrEmpty(strFetchedIp))
            {
                // Discovery probes every adapter and gateway, so this path can be slow.
                ReturnInfo ri = API.DiscoverGroupIP(ipGroup, ref strFetchedIp);
                if (ri.Failure() || String.IsNullOrEmpty(strFetchedIp))
                {
                    Common.LogError("Failed to discover group IP list - group: " + ipGroup + " - error: " + ri.ToString());
                    return null;
                }
            }
            return strFetchedIp;
        }

        // populate pListMGCredentials with a list of cached mgname/user/password
        public static ReturnInfo GetCachedManagementGroupCredentials(out List<Credentials> pListMGCredentials)
        {
            // Builds a Credentials entry for every cached management group that has a valid cached
            // user name and password. The IP is filled from the registry only when it is a literal
            // IP address. Each entry has StoreCredentials false, marking it as already cached.
            // Groups without valid credentials are left out silently.
            pListMGCredentials = new List<Credentials>();
            List<string> pListOfMGNames = new List<string>();
            ReturnInfo ri = new ReturnInfo();

            try
            {
                // A failed name listing is returned as is, with the localized message added there.
                ri = GetCachedManagementGroupNames(out pListOfMGNames);
                if (ri.Failure())
                {
                    return ri;
                }

                // inspect each of the cmg's for user/pass, ignore cmg's without them
                foreach (string strMGName in pListOfMGNames)
                {
                    String userName = "";
                    String password = "";
                    ReturnInfo rii = API.FetchCredentialsReg(strMGName, ref userName, ref password);
                    if (rii.Success() &&
                        EVLATROUtils.IsValidUserName(userName) &&
                        EVLATROUtils.IsValidPassword(password))
                    {
                        Credentials cmg = new Credentials();
                        cmg.ManagementGroup = strMGName;
                        cmg.UserName = userName;
                        cmg.Password = password;
                        string ipmg;
                        // A missing or non-IP registry value leaves IpAddress unset.
                        if (RegistrySettings.GetIPFromGroupName(strMGName, out ipmg))
                        {
                            if (EVLATROUtils.IsIPAddress(ipmg))
                            {
                                cmg.IpAddress = ipmg;
                            }
                        }

                        cmg.StoreCredentials = false;
                        pListMGCredentials.Add(cmg);
                    }
                }

                // Success is returned even when no group had usable credentials.
                ri.Reset();
            }
            catch (Exception ex)
            {
                Common.LogError(ex);
                ri.code = ReturnInfo.Code.Exception;
                ri.message = Common.GetResourceString("ErrorMsg_UnexpectedError") + "\n" + ex.Message;
            }

            return ri;
        }

        // populate pList with the list of cached management groups names
        public static ReturnInfo GetCachedManagementGroupNames(out List<string> pList)
        {
            // Lists management group names from the credential cache, dropping names that fail
            // EVLATROUtils.IsValidManagementGroupName. A NothingFound listing becomes Success with
            // an empty list; other failures keep their code with a localized prefix added to the
            // message.
            pList = new List<string>();

            ReturnInfo ri = new ReturnInfo();

            try
            {
                // NetLib group cache file - gather cmg names
                ri = RegistrySettings.GetCredentialCacheManagementGroups(ref pList);
                if (ri.Failure())
                {
                    ri.message = String.Format("{0}:\n{1}", Common.GetResourceString("ErrorMsg_RetrieveStoredCredentialsError"), ri.message);
                }

                // only return valid MG names...
                int i = 0;
                // Removes invalid names in place; the index only advances when a name is kept. For
                // [A, bad, B], index 1 removes "bad", the list becomes [A, B], and index 1 then
                // keeps B.
                while (i < pList.Count())
                {
                    string strMGName = pList[i];
                    if (!EVLATROUtils.IsValidManagementGroupName(strMGName))
                    {
                        pList.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }

                // An empty cache is not an error for callers.
                if (ri.code == ReturnInfo.Code.NothingFound)
                {
                    ri.Reset();
                }
            }
            catch (Exception ex)
            {
                Common.LogError(ex);
                ri.code = ReturnInfo.Code.Exception;
                ri.message = Common.GetResourceString("ErrorMsg_UnexpectedError") + "\n" + ex.Message;
            }

            return ri;
        }

        // use the ipAddress OR group to login and test credentials
        // find any parameters that are not populated correctly and make sure they
        // are populated and returned. This code is here to encapsulate the mess
        // in CMS code for logging into a management group to verify its a MG, the
        // usercredentials exists, etc
        //
        // CMS Caching broken (does not return an error code and correctly handle caching)
        // verifycredentials does not check against what is cached or any other way of inspecting
        // a QA like or group OR IP like username/password
        public static ReturnInfo VerifyCredentials(Credentials pCredentials)
        {
            // Completes and tests a Credentials object, writing found values back into it. A
            // missing IP is taken from the registry, then found by discovery; a name is then
            // required. Missing user name or password is filled from the cache when a name is
            // known. The credentials are tested for full rights. A missing name is then read from
            // the device. TestedCredentials records whether the final result is Success.
            ReturnInfo ri = new ReturnInfo();

            string strMGName = pCredentials.ManagementGroup;
            string strUserName = pCredentials.UserName;
            string strPassword = pCredentials.Password;
            string strIpAddrList = pCredentials.IpAddress;

            try
            {
                // ip address not set?  make sure group name has been provided
                if (EVLATROUtils.IsIPAddress(strIpAddrList) == false)
                {
                    if (EVLATROUtils.IsValidManagementGroupName(strMGName) == false)
                    {
                        // nothing we can do here..
                        ri.code = ReturnInfo.Code.Failed;
                        ri.message = Common.GetResourceString("ErrorMsg_IPorGroupNameRequired");

                        return ri;
                    }

                    // we don't have the IP address OR there is no ip address list
                    // fetch it from credentials cache
                    if (RegistrySettings.GetIPFromGroupName(strMGName, out strIpAddrList) == false ||
                        EVLATROUtils.IsIPAddress(strIpAddrList) == false)
                    {
                        // going to make a network call to detect the IP address - this provides a
                        // persistent retry and ip fetching mechanism
                        ri = API.DiscoverGroupIP(strMGName, ref strIpAddrList);
                        if (ri.Failure() ||
                            EVLATROUtils.IsIPAddress(strIpAddrList) == false)
                        {
                            // nothing we can do here..
                            ri.code = ReturnInfo.Code.Failed;
                            ri.message = Common.GetResourceString("ErrorMsg_GroupIPAddressNotFound");
                            return ri;
                        }
                    }

                    // The resolved IP is written back for the caller.
                    pCredentials.IpAddress = strIpAddrList;
                }

                // if no userpass was provided...
                if (EVLATROUtils.IsValidManagementGroupName(strMGName))
                {
                    // Either field being invalid triggers a lookup that overwrites both.
                    if (EVLATROUtils.IsValidUserName(strUserName) == false ||
                        EVLATROUtils.IsValidPassword(strPassword) == false)
                    {
                        // we have an MG name, let's see if we have cached cred's?
                        ri = API.FetchCredentialsReg(strMGName, ref strUserName, ref strPassword);
                        if (ri.Success() &&
                            EVLATROUtils.IsValidUserName(strUserName) &&
                            EVLATROUtils.IsValidPassword(strPassword))
                        {
                            // fixed some bad parameter data passed in
                            pCredentials.UserName = strUserName;
                            pCredentials.Password = strPassword;
                        }
                        else
                        {
                            // The cache error is wrapped with a localized prefix and the code
                            // becomes Failed.
                            ri.message = String.Format("{0}:\n{1}", Common.GetResourceString("ErrorMsg_RetrieveStoredCredentialsError"), ri.ToString());
                            ri.code = ReturnInfo.Code.Failed;

                            return ri;
                        }
                    }
                }

                // our result from our test credentials calll
                string strGroupPermissions = "";

                // test the credentials
                ri = API.TestCredentials(strIpAddrList, strUserName, strPassword, out strGroupPermissions);
                if (ri.Success())
                {
                    Common.LogMessage("Verify Credentials - successfully tested the credentials at IP address: " + strIpAddrList);

                    // if no group name was supplied...
                    if (EVLATROUtils.IsValidManagementGroupName(strMGName) == false)
                    {
                        Common.LogMessage("Verify Credentials - need to identify the management group name at IP address: " + strIpAddrList);
                        // The group name is read from the device only after a passed test.
                        ri = API.DiscoverGroupName(strIpAddrList, strUserName, strPassword, ref strMGName);
                        if (ri.Success() &&
                            EVLATROUtils.IsValidManagementGroupName(strMGName))
                        {
                            pCredentials.ManagementGroup = strMGName;
                        }
                        else
                        {
                            Common.LogError("Verify Credentials - failed to discover management group name at IP address: " + strIpAddrList);
                            ri = new ReturnInfo(ReturnInfo.Code.Failed, "Failed to identify management group name");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogError(ex);
                ri.code = ReturnInfo.Code.Exception;
                ri.message = Common.GetResourceString("ErrorMsg_UnexpectedError") + "\n" + ex.Message;
            }

            // Set on every path that reaches here, including failures, so a stale true is never
            // left behind.
            pCredentials.TestedCredentials = ri.Success();
            return ri;
        }
        #endregion
        #region Auto Mount Functionality

        /// <summary>
        /// Stores the auto-mount root folder in the registry.
        /// </summary>
        public static bool SetAutoMountDirectory(string strDirectory)
        {
            Common.LogMessage("API::SetAutoMountPath - enter\r\n\tPath: " + strDirectory);
            return EVLATRORegistry.RecoveryMgr_SetAutoMountDirectory(strDirectory);
        }

        /// <summary>
        /// Reads the auto-mount root folder from the registry into the ref string.
        /// </summary>
        public static void GetAutoMountDirectory(ref string rstrDirectory)
        {
            Common.LogMessage("API::GetAutoMountPath - enter");
            rstrDirectory = EVLATRORegistry.RecoveryMgr_GetAutoMountDirectory();
        }
        /// <summary>
        /// Writes an auto-mount policy for a group volume and keeps its status message in step. A
        /// paused policy with a message stores that message; an unpaused policy clears it. A paused
        /// policy with an empty message leaves the stored message unchanged. Returns the result of
        /// the policy write only.
        /// </summary>
        public static bool SetAutoMountPolicy(string strMGName, string strVolName, Int16 iRetentionCount, bool bPause, string strPauseMessage, bool bIsRemoteVolume)
        {
            Common.LogMessage("API::SetAutoMountPolicy - enter\r\n\tGroup: " + strMGName + "\r\n\tVolume: " + strVolName + "\r\n\tRetention: " + iRetentionCount.ToString() + "\r\n\tPause: " + bPause.ToString() + "\r\n\tMessage: " + strPauseMessage + "\r\n\tRemote Volume: " + bIsRemoteVolume.ToString());

            // The remote flag is stored with the policy.
            bool bRet = EVLATRORegistry.RecoveryMgr_SetAutoMountPolicy(strMGName, strVolName, iRetentionCount, bPause, bIsRemoteVolume);

            if (bPause && !String.IsNullOrEmpty(strPauseMessage))
            {
                EVLATRORegistry.RecoveryMgr_SetAutoMountPolicyStatusMessage(strMGName, strVolName, strPauseMessage);
            }

            if (!bPause)
            {
                // Resuming always clears any old pause message.
                EVLATRORegistry.RecoveryMgr_SetAutoMountPolicyStatusMessage(strMGName, strVolName, "");
            }
            return bRet;
        }

        /// <summary>
        /// Sets only the pause state and always overwrites the status message, even with an empty
        /// or null one.
        /// </summary>
        public static bool PauseAutoMountPolicy(string strMGName, string strVolName, bool bPause, string strPauseMessage)
        {
            Common.LogMessage("API::PauseAutoMountPolicy - enter\r\n\tGroup: " + strMGName + "\r\n\tVolume: " + strVolName + "\r\n\tPause: " + bPause.ToString() + "\r\n\tMessage: " + strPauseMessage);
            bool bRet = EVLATRORegistry.RecoveryMgr_SetAutoMountPolicyPauseState(strMGName, strVolName, bPause);
            EVLATRORegistry.RecoveryMgr_SetAutoMountPolicyStatusMessage(strMGName, strVolName, strPauseMessage);
            return bRet;
        }

        /// <summary>
        /// Same as GetAutoMountPolicy with the mount path discarded.
        /// </summary>
        public static ReturnInfo GetAllAutoMountPolicies(ref List<AutoMountPolicy> policy)
        {
            string tempMp = "";
            return GetAutoMountPolicy(ref tempMp, ref policy);
        }

        /// <summary>
        /// Reads all auto-mount policies by sending a getautomountpolicy command to Gauche and
        /// checking the reply's result block. A single "mountpoint" element sets path. Each
        /// "volume" child of a named "group" element becomes an AutoMountPolicy, with the paused
        /// ones getting their message from the registry. With no group element the result is
        /// NothingFound. With policies present on a cluster node the code becomes
        /// MsClusterServiceIsRunning, though the list is still filled.
        /// </summary>
        public static ReturnInfo GetAutoMountPolicy(ref string path, ref List<AutoMountPolicy> policy)
        {
            ReturnInfo ri = new ReturnInfo();

            try
            {
                // A null list is replaced, and any list is cleared, so failures return an empty
                // list.
                if (policy == null)
                {
                    policy = new List<AutoMountPolicy>();
                }

                policy.Clear();

                XmlDocument pGaucheDocIn = new XmlDocument();
                XmlDocument pGaucheDocOut;
                // The command is a fixed XML request with no parameters.
                string strCmdIn = "<gauche version='1.0'><command method='getautomountpolicy'></command></gauche>";
                pGaucheDocIn.LoadXml(strCmdIn);
                // A transport-level failure returns here with an empty list.
                ri = Gauche.InvokeCommand(pGaucheDocIn, out pGaucheDocOut);
                if (ri.code == ReturnInfo.Code.Success)
                {
                    // The reply's own result block must also report 0.
                    ri = Gauche.ParseResponseBlockForResultCode(pGaucheDocOut);
                    if (ri.code == ReturnInfo.Code.Success)
                    {
                        XmlNodeList mount = pGaucheDocOut.DocumentElement.GetElementsByTagName("mountpoint");
                        // path changes only when exactly one mountpoint element exists.
                        if (mount.Count == 1)
                        {
                            path = mount[0].Attributes.GetNamedItem("path").Value;

                        }
                        XmlNodeList groupList = pGaucheDocOut.DocumentElement.GetElementsByTagName("group");
                        if (groupList.Count >= 1)
                        {
                            // A new list is assigned to the ref parameter, so the caller's
                            // variable points to the fresh list.
                            policy = new List<AutoMountPolicy>();
                            foreach (XmlNode group in groupList)
                            {
                                string strMGName = group.Attributes.GetNamedItem("name").Value;
                                // Groups with an empty name are skipped entirely.
                                if (!string.IsNullOrEmpty(strMGName))
                                {
                                    foreach (XmlNode node in group.ChildNodes)
                                    {
                                        if (node.Name == "volume")
                                        {
                                            AutoMountPolicy pAMP = new AutoMountPolicy();
                                            pAMP.m_strMGName = strMGName;
                                            // Convert.ToInt16 throws on non-numeric or
                                            // out-of-range text, failing the whole read through
                                            // the catch.
                                            pAMP.m_sRetentionCount = Convert.ToInt16(node.Attributes.GetNamedItem("retentionCount").Value);
                                            pAMP.m_strVolumeName = node.Attributes.GetNamedItem("name").Value;
                                            XmlNode remote = node.Attributes.GetNamedItem("remote");
                                            if (remote != null)
                                            {
                                                // Convert.ToBoolean accepts "true"/"false" in any
                                                // letter case and throws on other text.
                                                pAMP.m_bIsRemoteVolume = Convert.ToBoolean(remote.Value.ToString());
                                            }

                                            XmlNode paused = node.Attributes.GetNamedItem("paused");
                                            if (paused != null)
                                            {
                                                pAMP.m_bPaused = Convert.ToBoolean(paused.Value.ToString());
                                            }
                                            // Only paused policies get their reason text from the
                                            // registry.
                                            if (pAMP.m_bPaused)
                                            {
                                                RegistrySettings.GetAutoMountPolicyMessage(pAMP.m_strMGName, pAMP.m_strVolumeName, out pAMP.m_strMessage);
                                            }
                                            policy.Add(pAMP);
                                        }
                                    }
                                }
                            }

                            // The cluster check runs only when at least one policy exists.
                            if (policy.Count > 0 && EVLATROUtils.IsComputerInMicrosoftServerCluster())
                            {
                                ri.code = ReturnInfo.Code.MsClusterServiceIsRunning;
                            }
                        }
                        else
                        {
                            ri.code = ReturnInfo.Code.NothingFound;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ri.message = ex.Message;
                ri.code = ReturnInfo.Code.Exception;
                Common.LogMessage(ex);
            }

            return ri;
        }

        /// <summary>
        /// Deletes one group/volume policy from the registry and returns the registry result.
        /// </summary>
        public static bool DeleteAutoMountPolicy(string strMGName, string strVolName)
        {
            return EVLATRORegistry.RecoveryMgr_DeleteAutoMountPolicy(strMGName, strVolName);
        }
        #endregion


        #region Helper Classes

        /// <summary>
        /// Base for volume, snapshot and policy rows in the UI; NotifyPropertyChanged lets bound
        /// views update. The group name is read-only to outside code and set through the internal
        /// field.
        /// </summary>
        public class VolumeInfo : NotifyPropertyChanged
        {
            internal string m_strMGName;
            internal string m_strVolumeName;
            /// <summary>
            /// Set only for volumes whose isPrimary attribute is false.
            /// </summary>
            public bool m_bIsRemoteVolume;

            public string ManagementGroupName
            {
                get
                {
                    return m_strMGName;
                }
            }
            public string VolumeName
            {
                get
                {
                    return m_strVolumeName;
                }
                set
                {
                    m_strVolumeName = value;
                }
            }
            /// <summary>
            /// Localized Yes/No for grid display.
            /// </summary>
            public string IsRemoteVolumeString
            {
                get
                {
                    string strRet = Common.GetResourceString("No");
                    if (m_bIsRemoteVolume)
                    {
                        strRet = Common.GetResourceString("Yes");
                    }
                    return strRet;
                }
            }
        }
        /// <summary>
        /// Filter used by the snapshot queries; the decision rests only on each snapshot's
        /// applicationManaged flag.
        /// </summary>
        public enum AppManagedType
        {
            All, //no app managed or pit only - combination of normal and app managed snaphots
            Managed, //app managed only
            PIT //pit only
        }
        /// <summary>
        /// Set from the snapshot's applicationManagedBy attribute: "vss" maps to Windows, "vmware"
        /// to VMware, anything else or a missing attribute to None.
        /// </summary>
        public enum AppManagedByType
        {
            None,
            Windows,
            VMware
        }
        /// <summary>
        /// Computed by SnapshotInfo.UpdateMountStatus from mount path, mount volume, assigned auth
        /// groups and session initiators, and used by MountSnapshot and UnmountSnapshot to choose
        /// their steps.
        /// </summary>
        public enum ServerMountStatus
        {
            None, //unmounted
            Unknown, //attempted mount, no idea what happened
            UnknownLocalIqn, //attempted mount, remote assigned, couldn't fetch local iqn
            LocalMount, //mounted and managed by this server
            LocalConnect, //connected by this server
            LocalAssign, //assigned by this server
            RemoteConnect, //connected to a remote server
            RemoteAssign, //assigned to at least 1 remote server
            AllDriveLettersInUse //no free drive letter to mount on
        }

        /// <summary>
        /// One snapshot or mounted volume, filled from Gauche XML either from local volume data or
        /// from snapshot data, or both in that order. It keeps the auth groups assigned to it and
        /// the initiators of its connected sessions so UpdateMountStatus can tell whether this host
        /// or another has it. Property-changed notifications are raised after each fill so bound
        /// views refresh.
        /// </summary>
        public class SnapshotInfo : VolumeInfo
        {
            //extra for master data
            internal string m_strSnapshotName;
            internal string m_strSnapshotDescription;
            public Boolean m_bAutoMounted;
            internal Boolean m_bIsAppManaged;
            internal bool m_bIsRemoteSnapshot;
            /// <summary>
            /// Copy progress of a remote snapshot; 100 is required before it counts as complete.
            /// </summary>
            internal Int32 m_iRemoteCopyPctComplete;

            /// <summary>
            /// MinValue until a snapshot node supplies the creation time.
            /// </summary>
            internal DateTime m_dtTimeCreated = DateTime.MinValue;
            internal AppManagedByType m_eAppManagedType;
            internal Transport m_eTransport;
            /// <summary>
            /// Names of snapshots taken together with this one, from associatedSnapshot child
            /// nodes.
            /// </summary>
            internal List<string> m_listSnapshotSet;
            /// <summary>
            /// Auth group names from permission nodes; UpdateMountStatus and
            /// UnassignSnapshotFromThisHost walk this list.
            /// </summary>
            internal List<string> m_listAssignedAuthGroups;
            /// <summary>
            /// Initiators from connected iSCSI or FC sessions, compared with cached auth groups to
            /// detect another host's connection.
            /// </summary>
            private List<Initiator> m_listInitiators;

            //extra for manual data
            internal string m_strMountPath;
            /// <summary>
            /// Volume id from the local mount element; a non-empty value means at least
            /// LocalConnect and is what UnmountSnapshot disconnects.
            /// </summary>
            public string m_strMountVolume;
            /// <summary>
            /// Address of the storage group that served the session; used to reach the group
            /// without a lookup.
            /// </summary>
            public string m_strTargetIP;
            public string m_strFileSystemType;
            /// <summary>
            /// Lowercased access mode from the last permission node; MountSnapshot requires "rw"
            /// for an assigned snapshot.
            /// </summary>
            public string m_strAccess;
            /// <summary>
            /// Unknown until a fill computes the status.
            /// </summary>
            internal ServerMountStatus m_eMountStatus = ServerMountStatus.Unknown;

            /// <summary>
            /// Sets every field to empty values so no property returns null.
            /// </summary>
            public SnapshotInfo()
            {

                m_strMGName = "";
                m_strVolumeName = "";
                m_strSnapshotName = "";
                m_strSnapshotDescription = "";
                m_dtTimeCreated = DateTime.MinValue;
                m_bAutoMounted = false;
                m_bIsAppManaged = false;
                m_bIsRemoteSnapshot = false;
                m_iRemoteCopyPctComplete = 0;
                m_eAppManagedType = AppManagedByType.None;
                m_eTransport = Transport.iSCSI;
                m_listSnapshotSet = new List<string>();
                m_listAssignedAuthGroups = new List<string>();
                m_listInitiators = new List<Initiator>();

                m_strMountPath = "";
                m_strMountVolume = "";
                m_strTargetIP = "";
                m_strFileSystemType = "";
                m_strAccess = "";
                m_eMountStatus = ServerMountStatus.Unknown;
            }


            /// <summary>
            /// Same values as the constructor, with new lists so a list shared through an earlier
            /// copy is not cleared.
            /// </summary>
            private void Reset()
            {
                m_strMGName = "";
                m_strVolumeName = "";
                m_strSnapshotName = "";
                m_strSnapshotDescription = "";
                m_dtTimeCreated = DateTime.MinValue;
                m_bAutoMounted = false;
                m_bIsAppManaged = false;
                m_bIsRemoteSnapshot = false;
                m_iRemoteCopyPctComplete = 0;
                m_eAppManagedType = AppManagedByType.None;
                m_eTransport = Transport.iSCSI;
                m_listSnapshotSet = new List<string>();
                m_listAssignedAuthGroups = new List<string>();
                m_listInitiators = new List<Initiator>();

                m_strMountPath = "";
                m_strMountVolume = "";
                m_strTargetIP = "";
                m_strFileSystemType = "";
                m_strAccess = "";
                m_eMountStatus = ServerMountStatus.Unknown;
            }

            /// <summary>
            /// Copies every SnapshotInfo field and both names from another instance, giving this
            /// object new list instances whose elements are shared with the source.
            /// m_bIsRemoteVolume is not copied. Copying from itself is skipped.
            /// </summary>
            public void CopyFrom(SnapshotInfo pSI)
            {
                // A self-copy returns early, before the lists are rebuilt from themselves.
                if (this == pSI)
                {
                    return;
                }

                m_strMGName = pSI.m_strMGName;
                m_strVolumeName = pSI.m_strVolumeName;
                m_strSnapshotName = pSI.m_strSnapshotName;
                m_strSnapshotDescription = pSI.m_strSnapshotDescription;
                m_dtTimeCreated = pSI.m_dtTimeCreated;
                m_bIsAppManaged = pSI.m_bIsAppManaged;
                m_bAutoMounted = pSI.m_bAutoMounted;
                m_bIsRemoteSnapshot = pSI.m_bIsRemoteSnapshot;
                m_iRemoteCopyPctComplete = pSI.m_iRemoteCopyPctComplete;

                m_eAppManagedType = pSI.m_eAppManagedType;
                m_eTransport = pSI.m_eTransport;

                // New lists, so adding to one copy's list does not affect the other.
                m_listSnapshotSet = new List<string>(pSI.m_listSnapshotSet);
                m_listAssignedAuthGroups = new List<string>(pSI.m_listAssignedAuthGroups);
                m_listInitiators = new List<Initiator>(pSI.m_listInitiators);

                m_strMountPath = pSI.m_strMountPath;
                m_strMountVolume = pSI.m_strMountVolume;
                m_strTargetIP = pSI.m_strTargetIP;
                m_strFileSystemType = pSI.m_strFileSystemType;
                m_strAccess = pSI.m_strAccess;
                m_eMountStatus = pSI.m_eMountStatus;

                // Notifies bound views of every displayed property.
                OnPropertyChanged("ManagementGroupName");
                OnPropertyChanged("VolumeName");
                OnPropertyChanged("Transport");
                OnPropertyChanged("SnapshotName");
                OnPropertyChanged("Description");
                OnPropertyChanged("Date");
                OnPropertyChanged("AppManaged");
                OnPropertyChanged("AppManagedBy");
                OnPropertyChanged("SnapshotSetString");
                OnPropertyChanged("MountPath");
                OnPropertyChanged("MountStatus");
                OnPropertyChanged("MountStatusString");
            }

            // for mount points
            public bool InitFromGetLocalVolumeInfoData(string strMGName, string strVolumeName, XmlDocument pGaucheDoc)
            {
                // Fills this object from a getLocalVolumes reply for one group/volume pair. Every
                // matching volume element with a FIBRE or ISCSI bus type contributes names,
                // transport, target address and mount path/volume, with later elements overwriting
                // earlier ones. The file system is looked up for a non-empty mount volume. Returns
                // whether any element matched. An exception, e.g. a missing attribute, is logged
                // and the return value reflects matches found before it.
                Reset();

                // The object is already reset before these checks, so a rejected call leaves it
                // blank.
                if (String.IsNullOrEmpty(strMGName))
                {
                    return false;
                }

                if (String.IsNullOrEmpty(strVolumeName))
                {
                    return false;
                }

                if (pGaucheDoc == null)
                {
                    return false;
                }

                bool bFoundVolume = false;

                try
                {
                    XmlNodeList volumeList = pGaucheDoc.DocumentElement.GetElementsByTagName("volume");
                    // GetElementsByTagName returns an empty list rather than null, so the loop
                    // simply runs zero times when nothing matches.
                    if (volumeList == null)
                    {
                        return false;
                    }

                    foreach (XmlNode volumeNode in volumeList)
                    {
                        string strCurrMG = volumeNode.Attributes.GetNamedItem("managementGroup").Value;
                        if (strCurrMG.CompareTo(strMGName) == 0)
                        {
                            string strCurrVolume = volumeNode.Attributes.GetNamedItem("targetVolume").Value;
                            if (strCurrVolume.CompareTo(strVolumeName) == 0)
                            {
                                string strTransport = volumeNode.Attributes.GetNamedItem("busType").Value;
                                // Volumes on any other bus type are ignored even if names match.
                                if (strTransport == "FIBRE" || strTransport == "ISCSI")
                                {
                                    bFoundVolume = true;
                                    m_strMGName = strCurrMG;
                                    // Local data names only the mounted target, so it serves as
                                    // both volume and snapshot name until snapshot data arrives.
                                    m_strVolumeName = m_strSnapshotName = strCurrVolume;


                                    // FIBRE selects FC; ISCSI keeps the default iSCSI transport.
                                    if (strTransport == "FIBRE")
                                    {
                                        m_eTransport = Transport.FC;
                                    }
                                    foreach (XmlNode node in volumeNode.ChildNodes)
                                    {
                                        // A target child supplies the storage address used later
                                        // to reach the group.
                                        if (node.Name == "target")
                                        {
                                            // populate info from the "<target address='10.11.12.13' .../>
                                            m_strTargetIP = node.Attributes.GetNamedItem("address").Value;
                                        }
                                        // A mount child supplies path and volume id;
                                        // UpdateMountStatus turns these into LocalMount or
                                        // LocalConnect.
                                        if (node.Name == "mount")
                                        {
                                            // save the mount case <mount path="x:" volume="hardware_guid"/>
                                            m_strMountPath = node.Attributes.GetNamedItem("path").Value;
                                            m_strMountVolume = node.Attributes.GetNamedItem("volume").Value;

                                            // clear the mount volume if we cannot get a volumeinfo
                                            // ManagmentObjectSearcher will return null if its not found!
                                            if (!String.IsNullOrEmpty(m_strMountVolume))
                                            {
                                                // File system type is looked up only when a volume
                                                // id exists.
                                                m_strFileSystemType = Common.GetVolumeFileSystem(m_strMountVolume);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (bFoundVolume)
                    {
                        // Status is computed only after all elements have been merged.
                        UpdateMountStatus();

                        OnPropertyChanged("ManagementGroupName");
                        OnPropertyChanged("VolumeName");
                        OnPropertyChanged("SnapshotTransportString");
                        OnPropertyChanged("MountPath");
                        OnPropertyChanged("MountStatusString");
                        Common.LogMessage("API.SnapshotInfo::InitFromGetLocalVolumeInfoData - finished:\n" + ToString());
                    }
                }
                catch (Exception ex)
                {
                    Common.LogError(ex);
                }

                return bFoundVolume;
            }

            /// <summary>
            /// Updates this object from one snapshot node of a Gauche reply. Names, remote flag,
            /// description, application-managed data and creation time are overwritten. Transport
            /// changes only if the node has a Transport attribute. Child nodes append snapshot-set
            /// names, auth groups and connected initiators; the lists are never cleared, so a
            /// second call on the same object adds entries again. A missing required attribute
            /// throws to the caller. Mount status is recomputed at the end.
            /// </summary>
            public void UpdateWithGetSnapshotInfoData(XmlNode pNodeSnap)
            {
                // A null node changes nothing and raises no notifications.
                if (pNodeSnap == null)
                {
                    return;
                }

                // basic data we get from the snapshot  <node .../>
                m_strMGName = pNodeSnap.Attributes.GetNamedItem("groupName").Value;
                m_strSnapshotName = pNodeSnap.Attributes.GetNamedItem("name").Value;
                // isPrimary false means the snapshot is a remote copy.
                m_bIsRemoteSnapshot = (Convert.ToBoolean(pNodeSnap.Attributes.GetNamedItem("isPrimary").Value) == false);
                // Reset so only a remoteSnapshot child in this node can set the progress.
                m_iRemoteCopyPctComplete = 0;

                // volumeName is optional; without it the earlier volume name stays.
                XmlNode tmpNode = pNodeSnap.Attributes.GetNamedItem("volumeName");
                if (tmpNode != null)
                {
                    m_strVolumeName = tmpNode.Value;
                }

                // extra data available in the SNAPSHOT 
                // this metadata is only available in the snapshot - these were the params
                // needed by the java apps to display the extra info for the GUI
                XmlNode nodeTemp = null;
                m_strSnapshotDescription = pNodeSnap.Attributes.GetNamedItem("description").Value;
                m_bIsAppManaged = Convert.ToBoolean(pNodeSnap.Attributes.GetNamedItem("applicationManaged").Value);
                // Convert.ToDateTime parses with the current culture.
                m_dtTimeCreated = Convert.ToDateTime(pNodeSnap.Attributes.GetNamedItem("created").Value);
                nodeTemp = pNodeSnap.Attributes.GetNamedItem("applicationManagedBy");
                // Missing attribute becomes "-", which maps to None below.
                string strAppManagedBy = (nodeTemp == null ? "-" : nodeTemp.Value).ToLower();
                if (strAppManagedBy == "vss")
                {
                    m_eAppManagedType = AppManagedByType.Windows;
                }
                else if (strAppManagedBy == "vmware")
                {
                    m_eAppManagedType = AppManagedByType.VMware;
                }
                else
                {
                    m_eAppManagedType = AppManagedByType.None;
                }

                // update the transport
                nodeTemp = pNodeSnap.Attributes.GetNamedItem("Transport");
                // Without the attribute the transport stays as before, e.g. FC from local data.
                if (nodeTemp != null)
                {
                    m_eTransport = Transport.iSCSI;
                    string str = nodeTemp.Value;
                    // Only exact "FC" selects Fibre Channel; any other value means iSCSI.
                    if (str.CompareTo("FC") == 0)
                    {
                        m_eTransport = Transport.FC;
                    }
                }

                // update the snapshot set and authgroups data from kids
                foreach (XmlNode node in pNodeSnap.ChildNodes)
                {
                    // Associated snapshot names feed BuildCompositeAssociatedSnapList.
                    if (node.Name == "associatedSnapshot")
                    {
                        m_listSnapshotSet.Add(node.Attributes.GetNamedItem("name").Value);
                    }

                    if (node.Name == "permission")
                    {
                        // Each permission node overwrites the access mode, so the last one wins.
                        m_strAccess = node.Attributes.GetNamedItem("access").Value.ToLower();
                        XmlNode authGroupNode = node.Attributes.GetNamedItem("authGroup");
                        // Only permissions with an authGroup attribute add an auth group name.
                        if (authGroupNode != null)
                        {
                            string strAuthGroup = authGroupNode.Value;
                            m_listAssignedAuthGroups.Add(strAuthGroup);
                        }
                    }

                    if (node.Name == "session" &&
                        node.Attributes.GetNamedItem("status").Value.ToLower() == "connected")
                    {
                        // A connected iSCSI session sets the target address used for later calls.
                        m_strTargetIP = node.Attributes.GetNamedItem("targetAddress").Value;

                        // The transport has already been set above, so the iqn is added only for
                        // iSCSI snapshots.
                        if (m_eTransport == Transport.iSCSI &&
                            node.Attributes.GetNamedItem("iqn") != null)
                        {
                            string strIqn = node.Attributes.GetNamedItem("iqn").Value;
                            m_listInitiators.Add(new Initiator(strIqn, true));
                        }
                    }
                    else if (node.Name == "fcsession" &&
                        node.Attributes.GetNamedItem("volumeStatus").Value.ToLower() == "connected")
                    {
                        // handle FC sessions
                        XmlNodeList fcSessions = node.ChildNodes;
                        // Each initiator path of a connected FC session is recorded.
                        if (fcSessions != null)
                        {
                            foreach (XmlNode path in fcSessions)
                            {
                                if (path.Name == "initiator")
                                {
                                    XmlNode pidNode = path.Attributes.GetNamedItem("PID");
                                    XmlNode wwnnNode = path.Attributes.GetNamedItem("WWNN");
                                    XmlNode portNode = path.Attributes.GetNamedItem("WWPN");
                                    // All three identifiers must be present for an FC initiator to
                                    // be recorded.
                                    if (pidNode != null && wwnnNode != null && portNode != null)
                                    {
                                        m_listInitiators.Add(new Initiator(wwnnNode.Value, portNode.Value, pidNode.Value, "operational", true));
                                    }
                                }
                            }
                        }
                    }

                    // remote snapshots report their copy progress
                    if (node.Name == "remoteSnapshot")
                    {
                        // Progress is read only from remoteSnapshot children.
                        XmlNode percentNode = node.Attributes.GetNamedItem("percentComplete");
                        if (percentNode != null)
                        {
                            m_iRemoteCopyPctComplete = Convert.ToInt32(percentNode.Value);
                        }
                    }
                }

                // Recomputed after children are read, since the status depends on the auth groups
                // and initiators just added.
                UpdateMountStatus();

                OnPropertyChanged("ManagementGroupName");
                OnPropertyChanged("VolumeName");
                OnPropertyChanged("SnapshotTransportString");
                OnPropertyChanged("SnapshotName");
                OnPropertyChanged("Description");
                OnPropertyChanged("Date");
                OnPropertyChanged("AppManaged");
                OnPropertyChanged("AppManagedBy");
                OnPropertyChanged("AppManagedString");
                OnPropertyChanged("SnapshotSetString");
                OnPropertyChanged("MountStatusString");
                OnPropertyChanged("IsRemoteSnapshotString");
                Common.LogMessage("API.SnapshotInfo::UpdateWithGetSnapshotInfoData - finished update:\n" + ToString());
            }

            /// <summary>
            /// Reads the registry on every get; true when this snapshot's transport equals the
            /// preferred one.
            /// </summary>
            public bool IsPreferred
            {
                get
                {
                    Transport ePrefTrans = RegistrySettings.GetPreferredTransport();
                    if (m_eTransport != ePrefTrans)
                    {
                        return false;
                    }
                    return true;
                }
            }

            public string SnapshotName
            {
                get
                {
                    return m_strSnapshotName;
                }
            }

            public string Description
            {
                get
                {
                    return m_strSnapshotDescription;
                }
            }

            public DateTime Date
            {
                get
                {
                    return m_dtTimeCreated;
                }
            }

            public bool AppManaged
            {
                get
                {
                    return m_bIsAppManaged;
                }
            }

            public AppManagedByType AppManagedBy
            {
                get
                {
                    return m_eAppManagedType;
                }
            }

            /// <summary>
            /// e.g. "Yes (Windows)" for a VSS-managed snapshot, or the localized "No".
            /// </summary>
            public string AppManagedString
            {
                get
                {
                    if (AppManaged)
                    {
                        return String.Format("{0} ({1})", Common.GetResourceString("Yes"), AppManagedBy);
                    }
                    return Common.GetResourceString("No");
                }
            }

            public List<string> SnapshotSet
            {
                get
                {
                    return m_listSnapshotSet;
                }
            }
            /// <summary>
            /// Comma-separated names, e.g. "SS1, SS2".
            /// </summary>
            public string SnapshotSetString
            {
                get
                {
                    return string.Join(", ", m_listSnapshotSet.ToArray());
                }
            }

            public Transport SnapshotTransport
            {
                get
                {
                    return m_eTransport;
                }
            }

            public string SnapshotTransportString
            {
                get
                {
                    return this.m_eTransport.ToString();
                }
            }

            public ServerMountStatus MountStatus
            {
                get
                {
                    return m_eMountStatus;
                }
            }

            /// <summary>
            /// Works out where this snapshot is held. A mount path gives LocalMount and a mount
            /// volume alone gives LocalConnect. Otherwise, with assigned auth groups, the status
            /// starts at RemoteAssign; a local auth group makes it LocalAssign. A non-local group
            /// whose cached initiators include a session initiator makes it RemoteConnect and stops
            /// the search. With [X local, Y remote with a matching initiator] the result is
            /// RemoteConnect. With no cached groups for the management group, the result stays
            /// RemoteAssign.
            /// </summary>
            public void UpdateMountStatus()
            {
                Common.LogMessage("API.SnapshotInfo::UpdateMountStatus - determining mount status");
                // None stays when there is no local mount data and no assigned auth group.
                m_eMountStatus = ServerMountStatus.None;

                //
                // add the locally mounted data for dismount
                //
                if (string.IsNullOrEmpty(m_strMountVolume) == false)
                {
                    m_eMountStatus = ServerMountStatus.LocalConnect;
                }

                // Checked after the mount volume, so a mount path wins.
                if (string.IsNullOrEmpty(m_strMountPath) == false)
                {
                    m_eMountStatus = ServerMountStatus.LocalMount;
                }

                //
                // re-evaluate the connect status IIF this snapshot wasn't mounted by this server!
                //
                if (m_eMountStatus == ServerMountStatus.None)
                {
                    // Assignment checks run only when this host has neither mounted nor connected
                    // the snapshot.
                    if (m_listAssignedAuthGroups != null &&
                        m_listAssignedAuthGroups.Count > 0)
                    {
                        Common.LogMessage("API.SnapshotInfo::UpdateMountStatus - checking AuthGroups assigned to the snap...");

                        // if ANY of the authgroups assigned to this snap are the local authgroups, then we know we just "assigned" it
                        // if any of the initiators ALSO are the same but the authgroup ISN'T, then some other authgroup/host is using this snap
                        m_eMountStatus = ServerMountStatus.RemoteAssign;

                        foreach (string agName in m_listAssignedAuthGroups)
                        {
                            AuthGroup localAg = null;
                            // Takes the auth-group cache lock; fails for every name when the
                            // group's cache entry is missing.
                            ReturnInfo ri = API.FindLocalAuthGroupByName(m_strMGName, agName, out localAg);
                            if (ri.Success() && localAg != null)
                            {
                                Common.LogMessage("API.SnapshotInfo::UpdateMountStatus - found local AuthGroup assigned to the snap - local assign");
                                m_eMountStatus = ServerMountStatus.LocalAssign;
                            }
                            else
                            {
                                // authgroup is not local, but does any initiator match? if not, then its not assigned here
                                foreach (Initiator ti in m_listInitiators)
                                {
                                    // find the ag in the store and see if initiators match
                                    AuthGroup ag = null;
                                    // Looks in all cached groups of the management group, not just
                                    // local ones.
                                    if (API.FindAuthGroupByName(m_strMGName, agName, out ag))
                                    {
                                        if (ag.HasMatchingInitiator(ti))
                                        {
                                            Common.LogMessage("API.SnapshotInfo::UpdateMountStatus - found an initiator from another AuthGroup: " + ag.AuthGroupName + " attached to the snap - might be connected.");
                                            m_eMountStatus = ServerMountStatus.RemoteConnect;
                                            break;
                                        }
                                    }
                                }
                            }
                            // RemoteConnect ends the search; LocalAssign does not, so a later
                            // group can still turn it into RemoteConnect.
                            if (m_eMountStatus == ServerMountStatus.RemoteConnect) break;
                        }
                    }
                }
                Common.LogMessage("API.SnapshotInfo::UpdateMountStatus - updated mount status: " + MountStatusToString(m_eMountStatus));
            }

            public string MountStatusString
            {
                get
                {
                    return MountStatusToString(m_eMountStatus);
                }
            }


            /// <summary>
            /// Setting the path does not recompute the status; it only notifies views.
            /// </summary>
            public string MountPath
            {
                get
                {
                    return m_strMountPath;
                }
                set
                {
                    m_strMountPath = value;
                    OnPropertyChanged("MountStatus");
                    OnPropertyChanged("MountStatusString");
                }
            }

            /// <summary>
            /// Localized text for each status; an unlisted value gives an empty string.
            /// </summary>
            public static string MountStatusToString(ServerMountStatus eStatus)
            {
                string str = "";
                switch (eStatus)
                {
                    case ServerMountStatus.None:
                        str = Common.GetResourceString("SnapshotMountStatus_None");
                        break;
                    case ServerMountStatus.Unknown:
                        str = Common.GetResourceString("SnapshotMountStatus_Unknown");
                        break;
                    case ServerMountStatus.UnknownLocalIqn:
                        str = Common.GetResourceString("SnapshotMountStatus_UnknownLocalIqn");
                        break;
                    case ServerMountStatus.LocalMount:
                        str = Common.GetResourceString("SnapshotMountStatus_ThisServer");
                        break;
                    case ServerMountStatus.LocalConnect:
                        str = Common.GetResourceString("SnapshotMountStatus_ThisServerConnectedOnly");
                        break;
                    case ServerMountStatus.LocalAssign:
                        str = Common.GetResourceString("SnapshotMountStatus_ThisServerAssignedOnly");
                        break;
                    case ServerMountStatus.RemoteConnect:
                        str = Common.GetResourceString("SnapshotMountStatus_RemoteConnect");
                        break;
                    case ServerMountStatus.RemoteAssign:
                        str = Common.GetResourceString("SnapshotMountStatus_RemoteAssign");
                        break;
                }
                return str;
            }

            public bool IsRemoteSnapshot()
            {
                return m_bIsRemoteSnapshot;
            }

            public string IsRemoteSnapshotString
            {
                get
                {
                    string strRet = Common.GetResourceString("No");
                    if (m_bIsRemoteSnapshot)
                    {
                        strRet = Common.GetResourceString("Yes");
                    }
                    return strRet;
                }
            }

            /// <summary>
            /// True only for a remote snapshot whose copy progress is exactly 100.
            /// </summary>
            public bool IsRemoteCopyComplete()
            {
                return m_bIsRemoteSnapshot && m_iRemoteCopyPctComplete == 100;
            }
            /// <summary>
            /// Multi-line dump of the fields for log messages.
            /// </summary>
            public override string ToString()
            {
                string strRet = "Snapshot Name: " + m_strSnapshotName +
                    "\n\tParent Volume Name: " + m_strVolumeName +
                    "\n\tManagementGroup: " + m_strMGName +
                    "\n\tAppManaged: " + AppManagedString +
                    "\n\tSnapSet: " + Common.ListToString(m_listSnapshotSet) +
                    "\n\tTransport: " + m_eTransport.ToString() +
                    "\n\tRemoteSnap: " + m_bIsRemoteSnapshot.ToString() +
                    "\n\tRemoteCopyPct: " + m_iRemoteCopyPctComplete.ToString() +
                    "\n\tMountPath: " + m_strMountPath +
                    "\n\tMountVol: " + m_strMountVolume +
                    "\n\tFileSystem: " + m_strFileSystemType +
                    "\n\tAccess: " + m_strAccess +
                    "\n\tAuthGroups: " + Common.ListToString(m_listAssignedAuthGroups) +
                    "\n\tInitiators: " + Initiator.ListToString(m_listInitiators) +
                    "\n\tCreateDate: " + m_dtTimeCreated.ToShortDateString() + " " + m_dtTimeCreated.ToShortTimeString() +
                    "\n\tMount Status: " + MountStatusString +
                    "\n\n";


                return strRet;
            }
        }

        /// <summary>
        /// One search hit shown in the results grid. DestinationPath starts as the default recovery
        /// folder from the registry, read at construction.
        /// </summary>
        public class FileSearch : NotifyPropertyChanged
        {
            public bool IsFolder { get; set; }
            public string Name { get; set; }
            public string FullPath { get; set; }
            public DateTime FileModifiedDate { get; set; }
            public DateTime SnapshotCreationDate { get; set; }
            public string SourcePath { get; set; }
            private string mDestinationPath = RegistrySettings.GetDefaultRecoveryDirectory();
            public string DestinationPath
            {
                get
                { return mDestinationPath; }
                set
                {
                    // Forward slashes become backslashes, e.g. "D:/restore/x" becomes
                    // "D:\restore\x"; a null value throws.
                    mDestinationPath = value.Replace("/", "\\");
                    OnPropertyChanged("DestinationPath");
                }
            }
            private string mSummary = "";
            public string Summary
            {
                get
                { return mSummary; }
                set
                {
                    mSummary = value;
                    OnPropertyChanged("Summary");
                }
            }

        }

        /// <summary>
        /// Work item for one search thread. The worker reads si, fileFilter, the flags and the
        /// shared coordinator, and writes ri and fileList; SearchFile reads them only after Join.
        /// </summary>
        public class ThreadedFileSearchResults
        {
            public SnapshotInfo si;
            public string fileFilter;
            public List<API.FileSearch> fileList;
            public ReturnInfo ri;
            public Thread searchThread;
            public ProgressStatusCoordinator coordinator;
            public int threadCnt;

            /// <summary>
            /// Called before the thread starts; gives the entry a fresh list and result so a reused
            /// entry carries nothing over.
            /// </summary>
            public void Init(SnapshotInfo pSnapshotInfo, string pFileFilter, bool pRecurse, bool pHideSystemFilesAndFolders, bool pHideHiddenFilesAndFolders, ref ProgressStatusCoordinator pCoordinator, int pThreadCnt)
            {
                si = pSnapshotInfo;
                fileFilter = pFileFilter;
                recurse = pRecurse;
                fileList = new List<FileSearch>();
                ri = new ReturnInfo();
                searchThread = null;
                hideSystemFilesAndFolders = pHideSystemFilesAndFolders;
                hideHiddenFilesAndFolders = pHideHiddenFilesAndFolders;
                coordinator = pCoordinator;
                threadCnt = pThreadCnt;
            }

            public bool recurse = true;
            public bool hideSystemFilesAndFolders = true;
            public bool hideHiddenFilesAndFolders = true;
        }

        /// <summary>
        /// Snapshot of GetLocalVolumeInfo results held behind a lock. LoadCache replaces the list
        /// and marks it loaded even when the query failed, and readers get a new list holding the
        /// same SnapshotInfo objects.
        /// </summary>
        public static class LocalVolumeCache
        {
            // cache data
            private static List<SnapshotInfo> m_pLocalVolumeInfoCache = new List<SnapshotInfo>();
            private static Object m_pLock_Cache = new Object();
            private static bool m_bIsCacheLoaded = false;
            private static DateTime m_dtLastUpdate = DateTime.MinValue;

            // cache control
            //

            public static ReturnInfo LoadCache()
            {
                ReturnInfo ri = new ReturnInfo();

                lock (m_pLock_Cache)
                {
                    // The out argument replaces the cached list directly, with an empty or partial
                    // list after a failure.
                    ri = API.GetLocalVolumeInfo(out m_pLocalVolumeInfoCache);
                    m_dtLastUpdate = System.DateTime.Now;
                    // Loaded means a load ran, not that it succeeded.
                    m_bIsCacheLoaded = true;
                }

                return ri;
            }

            public static void ClearCache()
            {
                lock (m_pLock_Cache)
                {
                    // A new empty list, so callers holding the old one keep their data.
                    m_pLocalVolumeInfoCache = new List<SnapshotInfo>();
                    m_dtLastUpdate = DateTime.MinValue;
                    m_bIsCacheLoaded = false;
                }
            }

            public static Boolean IsCacheLoaded()
            {
                bool bRet = false;

                lock (m_pLock_Cache)
                {
                    bRet = m_bIsCacheLoaded;
                }

                return bRet;
            }

            public static List<SnapshotInfo> GetLocalVolumesFromCache()
            {
                List<SnapshotInfo> pVolumeList = new List<SnapshotInfo>();
                lock (m_pLock_Cache)
                {
                    // A shallow copy: the list is new but its SnapshotInfo objects are shared with
                    // the cache.
                    pVolumeList = new System.Collections.Generic.List<SnapshotInfo>(m_pLocalVolumeInfoCache);
                }
                return pVolumeList;
            }

        }

        // cache mounted snapshot list at specific intervals, with subscription support and 1 cached list
        // expected usage is for client applications to add there interest in a specific snapshot (or all snapshots),
        // and then the initial load provided by caching task will be provided to the caller and anytime thereafter
        // when there are changes to the mounted snapshot - there is a cache 'working copy' and 'shared read copy'

        // maintains the on system cache of mounted snapshot
        // mounted snapshots are discovered using the GAUCHE.getLocalVolumes mathod call.
        public static class MountedSnapshotCache
        {

            /// <summary>
            /// Starts the background refresh thread once. Events are reset, the sleep time is read
            /// from the registry, and the thread starts only when that time is above 30 ms. The
            /// call then waits up to 2 seconds for the thread to report that it runs. A second call
            /// while the thread runs returns at once.
            /// </summary>
            public static void StartCache()
            {
                lock (m_pLock_Control)
                {
                    // already started?
                    if (m_bCacheRunning)
                    {
                        // The running flag is set by the thread itself, so it is true only after
                        // the thread has begun.
                        return;
                    }

                    Common.LogMessage("API.MountedSnapshotCache - starting cache");

                    // reset the start and stop triggers
                    m_pEvent_Start.Reset();
                    m_pEvent_Stop.Reset();
                    m_pEvent_ThreadSleep.Reset();
                    
                    // get the delta to sleep
                    m_iSleepTimeout_ms = (int)RegistrySettings.GetMountedSnapshotCacheSleepTimeoutInMillisecs();
                    
                    // check sleep timeout - if its 0 then we won't start thread.
                    if (m_iSleepTimeout_ms > 30)
                    {
                        // start the worker thread...
                        m_pCacheThread = new Thread(new ThreadStart(ThreadWorkerCacheUpdateTask));
                        m_pCacheThread.Name = "SnapshotCacheThread";
                        // The thread runs ThreadWorkerCacheUpdateTask until a stop is requested.
                        m_pCacheThread.Start();

                        // wait up to 2 seconds until the thread has successfully
                        // started...
                        m_pEvent_Start.WaitOne(2 * 1000);

                        Common.LogMessage("API.MountedSnapshotCache - cache started");
                    }
                    else
                    {
                        Common.LogMessage("API.MountedSnapshotCache - cache disabled with sleep timeout value");
                    }
                }
            }

            /// <summary>
            /// Asks the refresh thread to stop and wakes it from its sleep. With waitForIt, the
            /// call blocks until the thread signals that it has exited; otherwise it returns at
            /// once. Does nothing if the thread was never created.
            /// </summary>
            public static void StopCache(bool waitForIt)
            {
                try{
                    if (m_pCacheThread == null)
                    {
                        return;
                    }

                    lock (m_pLock_Control)
                    {
                        Common.LogMessage("API.MountedSnapshotCache - stopping cache");

                        // initiate a shutdown
                        m_bStopCache = true;

                        // signal to the event - wake up the thread - stop it will go back
                        // to sleep...
                        m_pEvent_ThreadSleep.Set();
                    }

                    if (waitForIt)
                    {
                        // wait until the thread has stopped
                        Common.LogMessage("API.MountedSnapshotCache - waiting for cache to stop...");
                        // No timeout: the call blocks until the thread finishes its current query.
                        m_pEvent_Stop.WaitOne();
                        Common.LogMessage("API.MountedSnapshotCache - stopped");
                    }
                    else{
                        Common.LogMessage("API.MountedSnapshotCache - stop queued");
                    }
                }catch(Exception ex)
                {
                    Common.LogMessage(ex);
                }
            }

            /// <summary>
            /// Makes the thread skip its queries without stopping it; it keeps waking at each sleep
            /// interval.
            /// </summary>
            public static void PauseCache()
            {
                try
                {
                    if (m_pCacheThread == null)
                    {
                        return;
                    }

                    lock (m_pLock_Control)
                    {
                        Common.LogMessage("API.MountedSnapshotCache - suspending or pausing the cache");

                        m_bPauseCache = true;
                    }
                }
                catch (Exception ex)
                {
                    Common.LogMessage(ex);
                }
            }

            /// <summary>
            /// Clears the pause flag and wakes the thread so it refreshes at once.
            /// </summary>
            public static void ResumeCache()
            {
                try
                {
                    if (m_pCacheThread == null)
                    {
                        return;
                    }

                    lock (m_pLock_Control)
                    {
                        Common.LogMessage("API.MountedSnapshotCache - resuming the cache");

                        m_bPauseCache = false;

                        // signal to the event - wake up the thread
                        m_pEvent_ThreadSleep.Set();
                    }
                }
                catch (Exception ex)
                {
                    Common.LogMessage(ex);
                }
            }

            /// <summary>
            /// Like StopCache, but waits only half a second and then aborts the thread if it has
            /// not exited.
            /// </summary>
            public static void KillCache()
            {
                try
                {
                    if (m_pCacheThread == null)
                    {
                        return;
                    }

                    lock (m_pLock_Control)
                    {
                        Common.LogMessage("API.MountedSnapshotCache - stopping cache");

                        // initiate a shutdown
                        m_bStopCache = true;

                        // signal to the event - wake up the thread - stop it will go back
                        // to sleep...
                        m_pEvent_ThreadSleep.Set();
                    }

                    // wait up to half a second for the thread to stop, otherwise abort it
                    Common.LogMessage("API.MountedSnapshotCache - waiting for cache to stop...");
                    if (m_pEvent_Stop.WaitOne(500) == false)
                    {
                        // Abort raises ThreadAbortException in the worker.
                        m_pCacheThread.Abort();
                        Common.LogMessage("API.MountedSnapshotCache - killing cache thread");
                    }
                }
                catch (Exception ex)
                {
                    Common.LogMessage(ex);
                }
            }

            /// <summary>
            /// True only while the worker thread's loop is running.
            /// </summary>
            public static Boolean IsCacheRunning()
            {
                bool isRunning = false;
                lock (m_pLock_Control)
                {
                    isRunning = m_bCacheRunning;
                }
                return isRunning;
            }

            /// <summary>
            /// True after the first successful or empty refresh.
            /// </summary>
            public static Boolean IsCacheInitialized()
            {
                bool isInitialized = false;
                lock (m_pLock_Control)
                {
                    isInitialized = m_bInitialized;
                }
                return isInitialized;
            }

            /// <summary>
            /// Read by the worker at the top of each loop.
            /// </summary>
            public static Boolean IsStopCachePending()
            {
                bool isStopCachePending = false;
                lock (m_pLock_Control)
                {
                    isStopCachePending = m_bStopCache;
                }
                return isStopCachePending;
            }

            // cache data
            private static List<SnapshotInfo> m_pSnapshotCache = new List<SnapshotInfo>();
            /// <summary>
            /// Guards the running, stop, pause and initialized flags.
            /// </summary>
            private static Object m_pLock_Control = new Object();
            /// <summary>
            /// Guards the cached list and the last-update time.
            /// </summary>
            private static Object m_pLock_Cache = new Object();
            /// <summary>
            /// Lets only one caller at a time wait for a cache update.
            /// </summary>
            private static Object m_pLock_WaitOnCacheUpdate = new Object();

            // cache control
            //
            private static Thread m_pCacheThread = null;
            private static bool m_bPauseCache = false;
            private static bool m_bStopCache = false;
            private static bool m_bCacheRunning = false;
            private static bool m_bInitialized = false;
            //setup the triggers to start and stop
            private static AutoResetEvent m_pEvent_WaitForUpdate = new AutoResetEvent(false);
            /// <summary>
            /// Signalled by the worker once it runs; StartCache waits on it.
            /// </summary>
            private static AutoResetEvent m_pEvent_Start = new AutoResetEvent(false);
            /// <summary>
            /// Signalled by the worker as its last action; StopCache and KillCache wait on it.
            /// </summary>
            private static AutoResetEvent m_pEvent_Stop = new AutoResetEvent(false);
            /// <summary>
            /// The worker sleeps on this event; setting it wakes the worker early.
            /// </summary>
            private static AutoResetEvent m_pEvent_ThreadSleep = new AutoResetEvent(false);
            /// <summary>
            /// Replaced from the registry on start and on every loop.
            /// </summary>
            private static int m_iSleepTimeout_ms = 30000; // for display purposes in UI (app settings UI)
            /// <summary>
            /// Time of the last successful refresh; MinValue until one completes.
            /// </summary>
            private static DateTime m_dtLastUpdate = DateTime.MinValue; // time last updated

            //simple cache get data
            public static List<SnapshotInfo> getCacheInfo()
            {
                // Returns new SnapshotInfo copies of the cached list so callers can change them
                // freely. When the thread is not running an empty list is returned.
                Common.LogMessage("API.MountedSnapshotCache - getCacheInfo");

                List<SnapshotInfo> cacheInfoClone = new List<SnapshotInfo>();

                if(MountedSnapshotCache.IsCacheRunning())
                {
                    lock (m_pLock_Cache)
                    {
                        foreach (SnapshotInfo si in m_pSnapshotCache)
                        {
                            SnapshotInfo newSi = new SnapshotInfo();
                            newSi.CopyFrom(si);
                            cacheInfoClone.Add(newSi);
                        }
                    }
                }

                Common.LogMessage("API.MountedSnapshotCache - getCacheInfo complete");

                return cacheInfoClone;
            }

            //simple cache get data
            public static Boolean WaitForCacheUpdate()
            {
                // Waits up to 30 seconds for the worker's next refresh when the cached data is
                // older than the moment of the call. Returns false at once if the thread is not
                // running, and returns false without waiting if an update happened at or after the
                // call time.
                if (MountedSnapshotCache.IsCacheRunning() == false)
                {
                    // return immediately if cache is not running
                    return false;
                }

                // The call time is the cutoff: data updated before it counts as stale.
                DateTime dtNOW = DateTime.Now;

                Common.LogMessage("API.MountedSnapshotCache - WaitForCacheUpdate");

                bool bResult = false;

                lock (m_pLock_WaitOnCacheUpdate)
                {
                    if (GetLastUpdate() < dtNOW)
                    {
                        // cache data is stale... wait for an update...
                        m_pEvent_WaitForUpdate.Reset();
                        // The worker signals after every pass, including failed queries, so true
                        // means a pass ran, not that it succeeded.
                        bResult = m_pEvent_WaitForUpdate.WaitOne(30*1000);

                        // falls thru somewhat undeterministically - no pub/sub mechanism from this thread
                    }
                }

                Common.LogMessage("API.MountedSnapshotCache - WaitForCacheUpdate completed: " + bResult.ToString());
                return bResult;
            }

            /// <summary>
            /// Sets the initialized flag under the control lock.
            /// </summary>
            private static void SetInitialized()
            {
                lock (m_pLock_Control)
                {
                    m_bInitialized = true;
                }
            }

            /// <summary>
            /// Stores the last-update time under the cache lock.
            /// </summary>
            private static void SetLastUpdate(DateTime dt)
            {
                lock (m_pLock_Cache)
                {
                    m_dtLastUpdate = dt;
                }
            }

            /// <summary>
            /// Reads the last-update time under the cache lock.
            /// </summary>
            private static DateTime GetLastUpdate()
            {
                DateTime dtRet = DateTime.MinValue;
                lock (m_pLock_Cache)
                {
                    dtRet = m_dtLastUpdate;
                }

                return dtRet;
            }

            // worker thread loop
            private static void ThreadWorkerCacheUpdateTask()
            {
                // Worker loop: marks itself running, signals the starter, then repeats until a
                // stop is requested. Each pass, unless paused, runs GetMountedSnapshotInfo with no
                // filters, replaces the cache with copies on Success or NothingFound, stamps the
                // update time and signals waiters. It then sleeps for the registry time, or 10
                // seconds when that is below 30 ms, unless woken early. On exit it clears its
                // flags and signals stop.
                Common.LogMessage("API.MountedSnapshotCache - cache thread - starting");
                
                // worker init
                m_bCacheRunning = true;

                // worker alert caller we're alive before we start processing...
                m_pEvent_Start.Set();

                // loop until we're dead...
                try 
                {
                    //loop until stop cache
                    while (IsStopCachePending() == false)
                    {
                        bool bDoRetry = false;
                        // check to see if we're paused...
                        if (m_bPauseCache == false && bDoRetry == false)
                        {
                            Common.LogMessage("API.MountedSnapshotCache - cache thread - getting mounted snapshots");

                            // sending nulls - we always want to return all...
                            List<SnapshotInfo> currentSnapList = null;
                            
                            // No filters and the full date range, so the cache holds every
                            // snapshot mounted here.
                            ReturnInfo ri = API.GetMountedSnapshotInfo(null, null, null, AppManagedType.All, DateTime.MinValue, DateTime.MaxValue, out currentSnapList);
                            // NothingFound counts as success, so when nothing is mounted the cache
                            // is emptied instead of keeping stale entries.
                            if (ri.Success() || ri.code==ReturnInfo.Code.NothingFound)
                            {
                                // made it, process the current mount list
                                lock (m_pLock_Cache)
                                {
                                    // remove the stale data first
                                    m_pSnapshotCache.Clear();

                                    //load the current list
                                    if (currentSnapList == null)
                                    {
                                        Common.LogMessage("API.MountedSnapshotCache - cache thread - no mounted snapshots found");
                                    }
                                    else
                                    {
                                        Common.LogMessage("API.MountedSnapshotCache - cache thread - mounted snapshots retrieved - Count: " + (currentSnapList.Count()).ToString());
                                        foreach(SnapshotInfo si in currentSnapList)
                                        {
                                            SnapshotInfo newSi = new SnapshotInfo();
                                            // Copies are stored so later changes by
                                            // GetMountedSnapshotInfo's callers do not reach the
                                            // cache.
                                            newSi.CopyFrom(si);
                                            m_pSnapshotCache.Add(newSi);
                                        }
                                    }

                                    // updated last-update time
                                    SetLastUpdate(DateTime.Now);
                                }
                                // Set on the first successful pass;
                                // GetMountedSnapshotInfoFromCache waits until then.
                                m_bInitialized = true;

                            }
                            else
                            {
                                // A failed query leaves the previous cached list and update time
                                // in place.
                                Common.LogMessage("API.MountedSnapshotCache - cache thread - failed to get mounted snapshots: " + ri.message);
                            }

                            // notify callers of new data (shared, not copy on write) -only when we don't retry.
                            if (!bDoRetry)
                                m_pEvent_WaitForUpdate.Set();
                        }
                        // check the timeout - we deadlock if someone disables the timer while we're just sitting here
                        // w/ infinite timeout, so we identify this and check again periodically
                        m_iSleepTimeout_ms = (int)RegistrySettings.GetMountedSnapshotCacheSleepTimeoutInMillisecs();
                        {
                            // Re-read each loop so a registry change takes effect without a
                            // restart.
                            int iTimeout = m_iSleepTimeout_ms;
                            bool bChanged = false;
                            // A disabled or tiny timeout is replaced by 10 seconds; e.g. a
                            // registry value of 0 makes each pass wait 10000 ms.
                            if (iTimeout < 30)
                            {
                                // if inf looping - stay here
                                bChanged = true;
                                // Keeps the loop from spinning when the registry value is 30 ms or
                                // less.
                                iTimeout = 10 * 1000;
                            }

                            Common.LogMessage("API.MountedSnapshotCache - cache thread - sleeping: " + iTimeout.ToString() + "(ms)");

                            //set event to wakeup and cancel the thread sleep. when thread wakes up it will do to next loop max iterations
                            m_pEvent_ThreadSleep.WaitOne(iTimeout);
                        }
                    }
                }catch (ThreadAbortException)
                {
                    // An abort from KillCache is cancelled here so the cleanup below still runs.
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    // An exception ends the loop, and the cleanup below still runs.
                    Common.LogMessage("API.MountedSnapshotCache - cache thread - exception: " + ex.Message);
                    Common.LogError(ex);
                }

                // worker cleanup
                m_bCacheRunning = false;
                // Cleared so a later StartCache can run the thread again.
                m_bStopCache = false;

                // Logged before the stop event is set so waiters see a complete log.
                Common.LogMessage("API.MountedSnapshotCache - cache thread - stopped");

                // Set the stop handle to indicate that the worker is done
                m_pEvent_Stop.Set();
            }
        }

        // epxose only what is immediately relevant to an auto mount policy
        public class AutoMountPolicy : VolumeInfo
        {
            // retention count for auto mount policies...
            internal Int16 m_sRetentionCount;
            /// <summary>
            /// Number of snapshots kept by the policy, read from retentionCount in the policy
            /// reply.
            /// </summary>
            public Int16 RetentionCount
            {
                get { return m_sRetentionCount; }
                set { m_sRetentionCount = value; OnPropertyChanged("RetentionCount"); }
            }

            internal bool m_bPaused;
            /// <summary>
            /// Pause state; setting it only changes this object and notifies views.
            /// </summary>
            public bool Paused
            {
                get { return m_bPaused; }
                set { m_bPaused = value; OnPropertyChanged("Paused"); }
            }

            // as retrieved from the registry, not the pause which is written to the registry
            public string Status
            {
                // Computed on every get: paused overrides running, and a stopped auto-mount
                // service overrides both.
                get
                {
                    string strRet = Common.GetResourceString("PolicyStatus_AutoMountPolicyRunning");
                    if (Paused)
                    {
                        strRet = Common.GetResourceString("PolicyStatus_AutoMountPolicyPaused");
                    }
                    if (!EVLATROUtils.IsRecoveryManagerAutoMountServiceRunning())
                    {
                        strRet = Common.GetResourceString("PolicyStatus_AutoMounServiceIsNotRunning");
                    }
                    return strRet;
                }
            }

            /// <summary>
            /// Pause reason from the registry; filled only for paused policies.
            /// </summary>
            internal string m_strMessage = String.Empty; // populated in API.GetAutoMountPolicy()
            public string Message
            {
                get { return m_strMessage; }
                set { m_strMessage = value; OnPropertyChanged("Message"); }
            }

            /// <summary>
            /// Transport text shown for the policy; not set by GetAutoMountPolicy.
            /// </summary>
            internal string m_strTransport = String.Empty;
            public string Transport
            {
                get { return m_strTransport; }
                set { m_strTransport = value; OnPropertyChanged("Transport"); }
            }

            /// <summary>
            /// User the group's credentials are cached for ("domain\user" or "user"); empty if none.
            /// </summary>
            public string DesignatedUserName
            {
                get { string strUser = "", strPassword = ""; API.FetchCredentialsReg(m_strMGName, ref strUser, ref strPassword); return strUser; }
            }

            /// <summary>
            /// Domain part of DesignatedUserName; empty for a user without a domain.
            /// </summary>
            public string DesignatedUserDomain
            {
                get { string strUser = DesignatedUserName; return strUser.Contains("\\") ? strUser.Substring(0, strUser.IndexOf('\\')) : String.Empty; }
            }

            /// <summary>
            /// Single-line summary for logging: group, volume, retention and pause state.
            /// </summary>
            public override string ToString()
            {
                return "MG: " + m_strMGName + " Vol: " + m_strVolumeName + " RetentionCnt: " + m_sRetentionCount.ToString() + " Paused: " + m_bPaused.ToString();
            }
        }
        #endregion
    }
}
