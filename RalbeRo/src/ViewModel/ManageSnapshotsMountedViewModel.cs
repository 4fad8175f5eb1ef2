/*
 * Keeps the host's mounted snapshots in a full list and a filtered view, filling the full list
 * from a cache read done on a progress-dialog worker thread. After each load or unmount,
 * RefreshFilters runs on the UI dispatcher: it copies the filter, rebuilds the sorted name
 * choices, restores the names that still exist and reapplies the filter. Unmounting first adds the
 * mounted members of each snapshot set to the selection. It then pauses the cache, unmounts each
 * item and unassigns those that succeeded, then resumes the cache and waits for its next pass. The
 * unmount work list doubles as a busy flag, so only one unmount runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using FenvoLio;
using SnapshotInfo = FenvoLio.API.SnapshotInfo;
using RalbeRo.Model;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;

namespace RalbeRo.ViewModel
{
    /// <summary>
    /// Worker-thread methods change the collections only through
    /// Application.Current.Dispatcher.Invoke, which blocks the worker until the change is done;
    /// keep that rule when adding work to them.
    /// </summary>
    public class ManageSnapshotsMountedViewModel : BaseViewModel
    {
        #region Members

        /// <summary>
        /// Every mounted snapshot from the last load, minus those removed after a successful
        /// unmount. The filter, the name choices and the set expansion in UnmountSnapshots all read
        /// from it.
        /// </summary>
        private ObservableCollectionNotify<SnapshotInfo> m_MountedSnapshotCollection = new ObservableCollectionNotify<SnapshotInfo>();
        /// <summary>
        /// The subset of the mounted list that passed the last ApplyFilter; rebuilt wholesale there
        /// and pruned item by item after successful unmounts.
        /// </summary>
        private ObservableCollectionNotify<SnapshotInfo> mFilteredSnapshotCollection = new ObservableCollectionNotify<SnapshotInfo>();
        /// <summary>
        /// Choice lists for the three name filters, each sorted with the select-all entry first;
        /// RestoreFilter checks the saved names against them.
        /// </summary>
        private ObservableCollectionNotify<string> mUniqueSnapshotNameCollection = new ObservableCollectionNotify<string>();
        private ObservableCollectionNotify<string> mUniqueVolumeNameCollection = new ObservableCollectionNotify<string>();
        private ObservableCollectionNotify<string> mUniqueManagementGroupNameCollection = new ObservableCollectionNotify<string>();
        /// <summary>
        /// True while the matching date means no limit; the date getters then show the select-all
        /// text instead of the date kept in the filter.
        /// </summary>
        private bool mFilterDateStartAllSelection = true;
        private bool mFilterDateEndAllSelection = true;
        private SnapshotFilter mFilter = new SnapshotFilter(true); // live cut (not preserved between uses/sessions)
        /// <summary>
        /// Copy of mFilter taken by PreserveFilter and read by RestoreFilter inside one dispatcher
        /// call; null until the first RefreshFilters.
        /// </summary>
        private SnapshotFilter mFilterPreserve = null;
        private RelayCommand mRefreshCommand;
        private RelayCommand mClearCommand;
        private RelayCommand mApplyFilterCommand;

        private string mFilterSummary;
        private bool mFilterEnabled;
        private bool mFilterDisabled;

        /// <summary>
        /// The work list for the unmount worker and also the busy flag. It is non-null from the
        /// start of UnmountSnapshots until the worker finishes or the setup throws, and a second
        /// call in that time returns at once.
        /// </summary>
        private List<SnapshotInfo> m_pWorkerThread_SnapshotUnmountList;

        #endregion

        #region Constructor

        /// <summary>
        /// Starts with RefreshRequired set and listens to the filter and to the shared state event.
        /// It builds the summary once so FilterEnabled and FilterDisabled have values before any
        /// filter change.
        /// </summary>
        public ManageSnapshotsMountedViewModel():base(GetResourceString("Tab_MountedSnapshots"), "Manage_Snapshots.png") {
            RefreshRequired = true;
            mFilter.PropertyChanged += FilterPropertyChangedHandler;
            BaseViewModel.StateChanged += new PropertyChangedEventHandler(BaseViewModelStateChangedHandler);
            FilterSummary = CreateFilterSummary();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Marks the list stale when something was mounted or user preferences changed. This class
        /// raises the unmounted state itself and already updates its own list, so that name does
        /// not set the flag here.
        /// </summary>
        private void BaseViewModelStateChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == BaseViewModel.sStateChangedMounted || e.PropertyName == BaseViewModel.sUserPreferencesChanged) {
                RefreshRequired = true;
            }
        }

        /// <summary>
        /// Empties the full list only; the filtered list and name choices keep their items until
        /// RefreshFilters runs. Notify is switched off before a bulk change and NotifyReset is
        /// called after it, the pairing every rebuild in this class uses.
        /// </summary>
        private void ClearList() {
            m_MountedSnapshotCollection.Notify = false;
            m_MountedSnapshotCollection.Clear();
            m_MountedSnapshotCollection.NotifyReset();
        }

        // LoadItems
        // This method is setup to be run on the main thread followed by it spawning a background thread that will do the real work of discovering snapshots.
        // If the cache is paused the background thread will block until the cache is unpaused. In doing so allows things like the Unmount snapshot feature
        // to complete before holding up the update of this snapshot list. This method also notifies the user of the process to load this list of snapshots.
        private void LoadItems() {
            Common.LogMessage("ManageSnapshotsMountedViewModel::MountSnapshotsDoWork - start");
            ClearList();
            String sWindowTitle = GetResourceString("WindowsTitle_UpdateMountedSnapshots");
            // The second argument is true here, whereas the unmount passes false when only one
            // snapshot is involved.
            ShowProgressDialog(sWindowTitle, true, new ParameterizedThreadStart(LoadItemsDoWorkThread), "MountedSnapsView-LoadItems");
            RefreshRequired = false;
            Common.LogMessage("ManageSnapshotsMountedViewModel::MountSnapshotsDoWork - end\n\n\n\n");
        }

        // LoadItemsDoWorkThread
        void LoadItemsDoWorkThread(object pCoordinator) {
            // Runs on the progress dialog's worker thread with the dialog's coordinator as its
            // argument; progress jumps to 50 before the cache read and to 100 at the end.
            ProgressStatusCoordinator mCoordinator = pCoordinator as ProgressStatusCoordinator;
            mCoordinator.AddStatus(GetResourceString("ProgressDialogStatus_Loading"));
            Common.LogMessage("ManageSnapshotsMountedViewModel::LoadItemsDoWorkThread - start");
            mCoordinator.SetPercentageComplete(50);
            List<SnapshotInfo> list = new List<SnapshotInfo>();
            // Asks the cache for app-managed snapshots with the select-all start and end dates, so
            // no date limit applies here; date filtering is left to ApplyFilter.
            ReturnInfo result = API.GetMountedSnapshotInfoFromCache(API.AppManagedType.Managed, Global.sSelectAllFilterDateStart, Global.sSelectAllFilterDateEnd, out list);
            // A NothingFound code is reset rather than reported, matching the unmount loop, which also
            // counts NothingFound as neither success nor error.
            if (result.code == ReturnInfo.Code.NothingFound) result.Reset();

            // Collection changes and the error box must run on the UI thread; Invoke waits, so the
            // list is complete before RefreshFilters reads it. On failure the list stays empty,
            // because LoadItems cleared it before starting this worker.
            Application.Current.Dispatcher.Invoke((Action)(() => {
                if (result.Success()) {
                    m_MountedSnapshotCollection.Notify = false;
                    m_MountedSnapshotCollection.Clear();
                    foreach (SnapshotInfo info in list) {
                        m_MountedSnapshotCollection.Add(info);
                    }
                    m_MountedSnapshotCollection.NotifyReset();
                } else {
                    String sCaption = GetResourceString("MsgBoxTitle_ErrorUpdateMountedSnapshots");
                    ShowError(sCaption, result.message);
                    mCoordinator.AddStatus(result.message);
                }
            }));
            // Runs after success and failure alike, so the name choices and the filtered view
            // always match the list, empty or not.
            RefreshFilters();
            mCoordinator.AddStatus(GetResourceString("ProgressReport_TaskComplete"));
            mCoordinator.SetPercentageComplete(100);
            // SetWorkerThreadFinished is the last coordinator call on every path of this worker.
            mCoordinator.SetWorkerThreadFinished();
            Common.LogMessage("ManageSnapshotsMountedViewModel::LoadItemsDoWorkThread - end\n\n\n\n");
        }

        // RefreshFilters
        private void RefreshFilters() {
            // Keep this order. The filter is copied before UpdateUniqueNamesCollections clears and
            // refills the choice lists, RestoreFilter needs the new lists, and ApplyFilter needs
            // the restored names. Runs synchronously on the UI dispatcher, so a worker thread
            // calling it waits until the view is rebuilt.
            System.Windows.Application.Current.Dispatcher.Invoke((System.Action) (() => {
                PreserveFilter();
                UpdateUniqueNamesCollections();
                RestoreFilter();
                ApplyFilter();
            }));
        }

        /// <summary>
        /// Copies all five filter values into a new SnapshotFilter, so later changes to mFilter do
        /// not alter the copy.
        /// </summary>
        private void PreserveFilter() {
            mFilterPreserve = new SnapshotFilter(mFilter.SnapshotName, mFilter.VolumeName, mFilter.ManagementGroupName, mFilter.DateStartFilter, mFilter.DateEndFilter);
        }

        /// <summary>
        /// Keeps each saved name only if it is still among the choices, otherwise falls back to
        /// select-all; a saved volume whose snapshots were all just unmounted becomes select-all.
        /// Dates are not restored; they keep the values live in mFilter.
        /// </summary>
        private void RestoreFilter() {
            mFilter.SnapshotName = (UniqueSnapshotNames.Contains(mFilterPreserve.SnapshotName)) ? mFilterPreserve.SnapshotName : Global.sSelectAllFilter;
            mFilter.VolumeName = (UniqueVolumeNames.Contains(mFilterPreserve.VolumeName)) ? mFilterPreserve.VolumeName : Global.sSelectAllFilter;
            mFilter.ManagementGroupName = (UniqueManagementGroupNames.Contains(mFilterPreserve.ManagementGroupName)) ? mFilterPreserve.ManagementGroupName : Global.sSelectAllFilter;
        }

        /// <summary>
        /// Created on first access and reused; runs LoadItems, which clears the list and starts the
        /// load worker.
        /// </summary>
        public RelayCommand RefreshCommand {
            get {
                if (mRefreshCommand == null) {
                    mRefreshCommand = new RelayCommand(this.LoadItems);
                }
                return mRefreshCommand; 
            } 
        }

        /// <summary>
        /// The full list of mounted snapshots, including those hidden by the filter.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<SnapshotInfo> Items {
            get {
                return m_MountedSnapshotCollection;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<SnapshotInfo> FilteredItems {
            get {
                return mFilteredSnapshotCollection;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> UniqueSnapshotNames {
            get {
                return mUniqueSnapshotNameCollection;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> UniqueVolumeNames {
            get {
                return mUniqueVolumeNameCollection;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> UniqueManagementGroupNames {
            get {
                return mUniqueManagementGroupNameCollection;
            }
        }

        /// <summary>
        /// The getter returns the select-all text while the flag is set, else the filter date in
        /// short date form for the current culture. The setter treats null, empty or select-all as
        /// no limit and stores the select-all date. Any other text goes through DateTime.Parse,
        /// which throws on text it cannot read. The flag is set before the filter date, so a
        /// summary rebuilt from the filter's change event already sees the new value.
        /// </summary>
        public string FilterDateStart {
            get { return (mFilterDateStartAllSelection == true) ? Global.sSelectAllFilter : mFilter.DateStartFilter.ToString("d"); }
            set {
                if (String.IsNullOrEmpty(value) || value == Global.sSelectAllFilter) {
                    mFilterDateStartAllSelection = true;
                    mFilter.DateStartFilter = Global.sSelectAllFilterDateStart;
                } else {
                    mFilterDateStartAllSelection = false;
                    mFilter.DateStartFilter = DateTime.Parse(value);
                }
                OnPropertyChanged("FilterDateStart");
            }
        }

        /// <summary>
        /// Same rules as FilterDateStart, using the select-all end date for no limit.
        /// </summary>
        public string FilterDateEnd {
            get { return (mFilterDateEndAllSelection == true) ? Global.sSelectAllFilter : mFilter.DateEndFilter.ToString("d"); }
            set {
                if (String.IsNullOrEmpty(value) || value == Global.sSelectAllFilter) {
                    mFilterDateEndAllSelection = true;
                    mFilter.DateEndFilter = Global.sSelectAllFilterDateEnd;
                } else {
                    mFilterDateEndAllSelection = false;
                    mFilter.DateEndFilter = DateTime.Parse(value);
                }
                OnPropertyChanged("FilterDateEnd");
            }
        }

        /// <summary>
        /// Exposes the live filter. Changes made through it reach FilterPropertyChangedHandler,
        /// which only rebuilds the summary, so the list is not refiltered until ApplyFilter runs.
        /// </summary>
        public SnapshotFilter Filter {
            get { return mFilter; }
        }

        public string FilterSummary {
            get { return mFilterSummary; }
            set { mFilterSummary = value; OnPropertyChanged("FilterSummary"); }
        }

        /// <summary>
        /// When all five values are select-all, returns the localized no-filter text and sets
        /// FilterDisabled. Otherwise it sets FilterEnabled and joins each active part as label,
        /// colon and value, with an ampersand between parts.
        /// </summary>
        private string CreateFilterSummary() {
            string result = GetResourceString("FilterNone");
            if ((Filter.ManagementGroupName == Global.sSelectAllFilter) &&
                (FilterDateStart == Global.sSelectAllFilter) &&
                (FilterDateEnd == Global.sSelectAllFilter) &&
                (Filter.VolumeName == Global.sSelectAllFilter) &&
                (Filter.SnapshotName == Global.sSelectAllFilter)) {
                FilterEnabled = false;
                FilterDisabled = true;
            } else {
                FilterEnabled = true;
                FilterDisabled = false;
                result = (Filter.ManagementGroupName == Global.sSelectAllFilter) ? String.Empty : GetResourceString("ColHeader_ManagementGroup") + ": " + Filter.ManagementGroupName + " & ";
                result += (FilterDateStart == Global.sSelectAllFilter) ? String.Empty : GetResourceString("DateStart") + ": " + FilterDateStart + " & ";
                result += (FilterDateEnd == Global.sSelectAllFilter) ? String.Empty : GetResourceString("DateEnd") + ": " + FilterDateEnd + " & ";
                result += (Filter.VolumeName == Global.sSelectAllFilter) ? String.Empty : GetResourceString("ColHeader_Volume") + ": " + Filter.VolumeName + " & ";
                result += (Filter.SnapshotName == Global.sSelectAllFilter) ? String.Empty : GetResourceString("Snapshot") + ": " + Filter.SnapshotName;
                // Trimming spaces and ampersands from both ends removes the separator left after
                // the last active part. For example, with management group G and volume V1 set and
                // snapshot left at select-all, the text ends with V1 followed by a space, an
                // ampersand and a space, and the trim cuts it off after V1.
                result = result.TrimStart(" &".ToCharArray()).TrimEnd(" &".ToCharArray());
            }
            return result;
        }

        public bool FilterEnabled {
            get { return mFilterEnabled; }
            set { mFilterEnabled = value; OnPropertyChanged("FilterEnabled"); }
        }

        public bool FilterDisabled {
            get { return mFilterDisabled; }
            set { mFilterDisabled = value; OnPropertyChanged("FilterDisabled"); }
        }

        /// <summary>
        /// Set by the constructor and by mounted or preference state changes, cleared by LoadItems;
        /// nothing in this class reads it.
        /// </summary>
        public bool RefreshRequired { get; set; }

        public RelayCommand ClearCommand {
            get {
                if (mClearCommand == null) {
                    mClearCommand = new RelayCommand(this.Clear);
                }
                return mClearCommand;
            }
        }

        /// <summary>
        /// Resets the names to select-all and, through the date setters' null branch, both dates to
        /// no limit. It then filters at once without waiting for ApplyFilterCommand.
        /// </summary>
        private void Clear() {
            mFilter.SetFilterToSelectAll();
            FilterDateStart = null;
            FilterDateEnd = null;
            ApplyFilter();
        }

        // FilterPropertyChangedHandler:
        private void FilterPropertyChangedHandler(Object sender, PropertyChangedEventArgs e) {
            // Rebuilds the summary whenever the filter reports a change to one of its five values;
            // other property names are ignored.
            if (e.PropertyName == "VolumeName" || 
                e.PropertyName == "SnapshotName" || 
                e.PropertyName == "DateStartFilter" || 
                e.PropertyName == "DateEndFilter" ||
                e.PropertyName == "ManagementGroupName") {
                FilterSummary = CreateFilterSummary();
             }
        }

        public RelayCommand ApplyFilterCommand {
            get {
                if (mApplyFilterCommand == null) {
                    mApplyFilterCommand = new RelayCommand(this.ApplyFilter);
                }
                return mApplyFilterCommand;
            }
        }

        // ApplyFilter:
        private void ApplyFilter() {
            // A start date after the end date shows an error and returns, leaving the filtered
            // list as it was.
            if (mFilter.DateStartFilter > mFilter.DateEndFilter) {
                ShowError(GetResourceString("MsgBoxTitle_ApplyFilter"), GetResourceString("DateValidation"));
                return;
            }
            // An item passes when each name filter is null, empty, select-all or equal to the
            // item's name, and its date lies within the range with both ends included, so an item
            // dated exactly on the start or end value passes.
            IEnumerable<SnapshotInfo> filteredList = m_MountedSnapshotCollection.Where(delegate(SnapshotInfo item) {
                if (String.IsNullOrEmpty(mFilter.SnapshotName) || mFilter.SnapshotName == Global.sSelectAllFilter || mFilter.SnapshotName == item.SnapshotName) {
                    if (String.IsNullOrEmpty(mFilter.VolumeName) || mFilter.VolumeName == Global.sSelectAllFilter || mFilter.VolumeName == item.VolumeName) {
                        if (String.IsNullOrEmpty(mFilter.ManagementGroupName) || mFilter.ManagementGroupName == Global.sSelectAllFilter || mFilter.ManagementGroupName == item.ManagementGroupName) {
                            return (item.Date >= mFilter.DateStartFilter && item.Date <= mFilter.DateEndFilter);
                        }
                    }
                }
                return false;
            });
            mFilteredSnapshotCollection.Notify = false;
            mFilteredSnapshotCollection.Clear();
            filteredList.ToList().ForEach(x => {
                mFilteredSnapshotCollection.Add(x);
            });
            mFilteredSnapshotCollection.NotifyReset();
        }

        // UpdateUniqueNamesCollections: Update the list of unique snapshot names.
        private void UpdateUniqueNamesCollections() {
            // GroupBy on the name followed by OrderBy on the key gives each distinct name once,
            // sorted by the default string order; for volumes V2, V1, V2 the result is V1, V2.
            IEnumerable<String> uniqueSnapshotList = m_MountedSnapshotCollection.GroupBy(item => item.SnapshotName, item => item.SnapshotName).OrderBy(uniqueGroup => uniqueGroup.Key).Select(uniqueGroup => uniqueGroup.Key);
            IEnumerable<String> uniqueVolumeList = m_MountedSnapshotCollection.GroupBy(item => item.VolumeName, item => item.VolumeName).OrderBy(uniqueGroup => uniqueGroup.Key).Select(uniqueGroup => uniqueGroup.Key);
            IEnumerable<String> uniqueManagementGroupList = m_MountedSnapshotCollection.GroupBy(item => item.ManagementGroupName, item => item.ManagementGroupName).OrderBy(uniqueGroup => uniqueGroup.Key).Select(uniqueGroup => uniqueGroup.Key);

            mUniqueSnapshotNameCollection.Notify = false;
            mUniqueVolumeNameCollection.Notify = false;
            mUniqueManagementGroupNameCollection.Notify = false;

            mUniqueSnapshotNameCollection.Clear();
            mUniqueVolumeNameCollection.Clear();
            mUniqueManagementGroupNameCollection.Clear();
            // The select-all entry always comes first in each list, ahead of the sorted names, and
            // is present even when no snapshots are mounted.
            mUniqueSnapshotNameCollection.Add(Global.sSelectAllFilter);
            mUniqueVolumeNameCollection.Add(Global.sSelectAllFilter);
            mUniqueManagementGroupNameCollection.Add(Global.sSelectAllFilter);
            uniqueSnapshotList.ToList().ForEach(x => { mUniqueSnapshotNameCollection.Add(x); });
            uniqueVolumeList.ToList().ForEach(x => { mUniqueVolumeNameCollection.Add(x); });
            uniqueManagementGroupList.ToList().ForEach(x => { mUniqueManagementGroupNameCollection.Add(x); });

            mUniqueSnapshotNameCollection.NotifyReset();
            mUniqueVolumeNameCollection.NotifyReset();
            mUniqueManagementGroupNameCollection.NotifyReset();
        }

        /// <summary>
        /// Runs on the caller's thread, expands the selection with snapshot-set members and opens
        /// the unmount progress dialog. The list passed in is stored, not copied, so set members
        /// are appended to the caller's own list object.
        /// </summary>
        public void UnmountSnapshots(List<API.SnapshotInfo> pRemoveList) {
            Common.LogMessage("ManageSnapshotsMountedViewModel::UnmountSnapshots - start");

            // A non-null work list means an unmount is already under way, so this call is dropped.
            if (m_pWorkerThread_SnapshotUnmountList != null) {
                Common.LogMessage("UnmountSnapshots - the unmount list is not null");
                return;
            }

            try {

                m_pWorkerThread_SnapshotUnmountList = pRemoveList;

                // must check if unmounting any snapshots that are part of a snapshot set
                // if there are snapshots in m_pWorkerThread_SnapshotUnmountList that are part of a snapshot
                // set that information as stored in the SnapshotInfo object must be used to add the related 
                // snapshots to the unmount list (pWorkerThread_SnapshotUnmountList).
                List<API.SnapshotInfo> snapshotsInSet = m_pWorkerThread_SnapshotUnmountList.FindAll(ss => ss.SnapshotSet.Count > 0);
                // Only snapshots that had a set when snapshotsInSet was built are expanded, so
                // members added here are not expanded again. A member is added when it is not yet
                // in the list and is mounted, using the first mounted entry with that name. For
                // example, selecting A whose set names A, B and C, with only A and B mounted,
                // gives the list A, B.
                foreach (API.SnapshotInfo info in snapshotsInSet) {
                    foreach (string snapshot in info.SnapshotSet) {
                        if (m_pWorkerThread_SnapshotUnmountList.FindIndex(ss => ss.SnapshotName == snapshot) == -1) {
                            if (m_MountedSnapshotCollection.Count(ss => ss.SnapshotName == snapshot) > 0) {
                                m_pWorkerThread_SnapshotUnmountList.Add((m_MountedSnapshotCollection.First(ss => ss.SnapshotName == snapshot)));
                            }
                        }
                    }
                }
                // False only when exactly one snapshot will be unmounted; the load always passes
                // true.
                bool bCanCancel = (m_pWorkerThread_SnapshotUnmountList.Count == 1) ? false : true;
                String sWindowTitle = GetResourceString("WindowTitle_UnmountSnapshots");
                ShowProgressDialog(sWindowTitle, bCanCancel, new ParameterizedThreadStart(this.UnmountSnapshotsDoWorkThread), "MountedSnapsView-Unmount");
            } catch(Exception ee) {
                Common.LogError(ee);
                m_pWorkerThread_SnapshotUnmountList = null;
            }
            Common.LogMessage("ManageSnapshotsMountedViewModel::UnmountSnapshots - end\n\n\n\n");
        }

        // UnmountSnapshotsDoWorkThread
        private void UnmountSnapshotsDoWorkThread(Object pObj) {
            // Runs on the progress dialog's worker thread; the elapsed time from here is logged at
            // the end.
            DateTime dateTimeStart = DateTime.Now;
            Common.LogMessage("ManageSnapshotsAvailableViewModel:: UnmountSnapshotsDoWorkThread - start");
            ProgressStatusCoordinator pStatusCoordinator = pObj as ProgressStatusCoordinator;

            // do nothing if the list of snapshots to be unmounted is empty.
            if (m_pWorkerThread_SnapshotUnmountList == null || m_pWorkerThread_SnapshotUnmountList.Count == 0) {
                Common.LogMessage("ManageSnapshotsAvailableViewModel:: UnmountSnapshotsDoWorkThread - the unmount list is null or empty");
                m_pWorkerThread_SnapshotUnmountList = null;
                pStatusCoordinator.SetWorkerThreadFinished();
                return;
            }

            // Pause the mounted snapshot cache so that the removed snapshot(s) are not found by
            // the cache updater.
            API.MountedSnapshotCache.PauseCache();

            // Both counts are passed as out arguments, so increments made before an exception in
            // UnmountSnapshotsDoWorkForReal stay visible here and still decide whether the error
            // question appears.
            int successCount = 0;
            int errorCount = 0;
            // Do the actual unmount of the snapshots on the unmount list.
            // This is a try-catch block because to avoid an exception from leaving the pause on the 
            // mounted snapshot cache active.
            try {
                UnmountSnapshotsDoWorkForReal(pStatusCoordinator, out successCount, out errorCount);
            } catch (Exception ee) {
                pStatusCoordinator.AddStatus(ee.Message);
                Common.LogError(ee);
            }

            // Unpause the mounted snapshot cache and wait for it to complete its
            // next cache pass.
            API.MountedSnapshotCache.ResumeCache();
            // After resuming the cache, the worker waits for its next pass before rebuilding the
            // filters. The rebuild uses the in-memory list already pruned by the unmount loop and
            // does not reload from the cache.
            pStatusCoordinator.AddStatus(GetResourceString("ProgressReportWaitForCacheUpdate"));
            API.MountedSnapshotCache.WaitForCacheUpdate();
            RefreshFilters();

            // Raises the unmounted state for other views; this class's own handler ignores that
            // name.
            OnStateChanged(this, BaseViewModel.sStateChangedUnmounted);
            // When any unmount failed, a question box is shown on the UI thread; answering Yes
            // calls SetForceUserToCloseDialog(true) on the coordinator.
            if (errorCount != 0) {
                Application.Current.Dispatcher.Invoke((Action)(() => {
                    MessageBoxResult result = ShowQuestion(GetResourceString("MsgBoxTitle_UnmountSnapshot"), GetResourceString("ErrorMsg_UnmountOperationHadErrors"));
                    if (result == MessageBoxResult.Yes) {
                        pStatusCoordinator.SetForceUserToCloseDialog(true);
                    }
                }));
            }
            pStatusCoordinator.AddStatus(GetResourceString("ProgressReport_TaskComplete"));
            pStatusCoordinator.SetPercentageComplete(100);
            pStatusCoordinator.SetWorkerThreadFinished();
            // Clearing the work list ends the busy period, so UnmountSnapshots accepts a new
            // request after this point.
            m_pWorkerThread_SnapshotUnmountList = null;
            DateTime dateTimeEnd = DateTime.Now;
            TimeSpan elapsedTime = dateTimeEnd - dateTimeStart;
            Common.LogMessage("ManageSnapshotsMountedViewModel::UnmountSnapshotsDoWork - end - elapsed time: " + elapsedTime.TotalSeconds.ToString() + " (seconds)");
        }

        // UnmountSnapshotsDoWorkForReal
        private void UnmountSnapshotsDoWorkForReal(ProgressStatusCoordinator pStatusCoordinator, out int iSuccessCount, out int iErrorCount) {
            // Unmounts every listed snapshot, then unassigns from this host only those that
            // unmounted successfully. Progress runs from 0 to 60 for unmounting and from 60 to 80
            // for unassigning, and the caller sets 100. For three snapshots each unmount adds 20,
            // giving 20, 40 and 60; if two succeeded, each unassign adds 10, giving 70 and 80.
            iSuccessCount = iErrorCount = 0;

            Common.LogMessage("ManageSnapshotsMountedViewModel::UnmountSnapshotsDoWorkForReal - start");

            // allocate the total amount of progress per snapshot removal/unassign failing to klnow the overall progress at various steps.
            double singleItemProgress = 60.0 / m_pWorkerThread_SnapshotUnmountList.Count;
            // Reported values are truncated to int: with seven snapshots each step is about 8.57,
            // so the first reports read 8, 17 and 25.
            double progress = 0.0;

            List<SnapshotInfo> successfullyUnmountedList = new List<SnapshotInfo>();

            int iItemNumber = 0;
            foreach (SnapshotInfo pSI in m_pWorkerThread_SnapshotUnmountList) {
                // Cancel is checked before each item, so a snapshot already being unmounted
                // finishes and the rest of the list is skipped.
                if (pStatusCoordinator.IsCancelSet()) {
                    Common.LogMessage("UnmountSnapshotsDoWork - cancel detected - leaving the unmount loop");
                    break;
                }
                
                // Create the status message and then send it to the status log window
                String sStatusMessage = String.Format(GetResourceString("ProgressDialogStatus_ProgressReport_XofN"), GetResourceString("ProgressDialogStatus_UnmountingSnapshot"), ++iItemNumber, m_pWorkerThread_SnapshotUnmountList.Count, pSI.SnapshotName);
                pStatusCoordinator.AddStatus(sStatusMessage);
                
                // Unmount a snapshot.
                ReturnInfo pRI = API.UnmountSnapshot(pSI);
                
                // Add some result details on the unmount operation to the status log window.
                pStatusCoordinator.AddStatus(String.Format("{0}: {1}", GetResourceString("ProgressDialogStatus_Result"), pRI.message));
                    
                // keep count of errors and successes
                if (pRI.Success()) {
                    iSuccessCount++;
                    successfullyUnmountedList.Add(pSI);
                } else if (pRI.code == ReturnInfo.Code.NothingFound) {
                    //ignore no result
                } else {
                    // Any code other than success or NothingFound counts as an error and leads to the
                    // question box in the caller.
                    iErrorCount++;
                }

                // Removal from both lists happens on the UI thread and only on success. An
                // exception there is logged and added to the status log without stopping the loop.
                Application.Current.Dispatcher.Invoke((Action)(() => {
                    try {
                        if (pRI.Success()) {
                            m_MountedSnapshotCollection.Remove(pSI);
                            mFilteredSnapshotCollection.Remove(pSI);
                        }
                    } catch (Exception ee) {
                        pStatusCoordinator.AddStatus(ee.Message);
                        Common.LogError(ee);
                    }
                }));
                progress += singleItemProgress;
                pStatusCoordinator.SetPercentageComplete((int)progress);
            }

            // don't claim the snapshot for unmount if the cancel flag set.
            iItemNumber = 0;
            // Unassigning is skipped entirely when nothing unmounted, or when cancel was set
            // during or after the unmount loop.
            if (successfullyUnmountedList.Count > 0 && !pStatusCoordinator.IsCancelSet()) {
                singleItemProgress = 20.0 / successfullyUnmountedList.Count;
                // If truncation or an early loop exit left progress below 60, it is raised to 60
                // before the unassign steps start.
                if (progress < 60) {
                    progress = 60;
                    pStatusCoordinator.SetPercentageComplete((int)progress);
                }
                foreach (SnapshotInfo pSI in successfullyUnmountedList) {
                    if (pStatusCoordinator.IsCancelSet()) {
                        Common.LogMessage("UnmountSnapshotsDoWork - cancel detected - leaving the unassign loop");
                        break;
                    }
                    // Create the status message and then send it to the status log window
                    String sStatusMessage = String.Format(GetResourceString("ProgressDialogStatus_ProgressReport_XofN"), GetResourceString("ProgressDialogStatus_UnassigningSnapshot"), ++iItemNumber, successfullyUnmountedList.Count, pSI.SnapshotName);
                    pStatusCoordinator.AddStatus(sStatusMessage);

                    // Unassign the unmounted snapshot.
                    ReturnInfo riUnassign = API.UnassignSnapshotFromThisHost(pSI);
                    // Add some result details on the unassign operation to the status log window.
                    pStatusCoordinator.AddStatus(String.Format("{0}: {1}", GetResourceString("ProgressDialogStatus_Result"), riUnassign.message));
                    // Unassign results are logged but not counted, so a failed unassign does not
                    // bring up the error question.
                    progress += singleItemProgress;
                    pStatusCoordinator.SetPercentageComplete((int)progress);
                }
            }
            // Every path leaves progress at 80 or more, including a cancelled run or one with no
            // successful unmounts.
            if (progress < 80) {
                progress = 80;
                pStatusCoordinator.SetPercentageComplete((int)progress);
            }
        }
        #endregion
    }
}
