/*
 * Lists the snapshots a management group offers and mounts the chosen ones to a local folder, with
 * both jobs run on a worker thread behind a progress dialog. LoadItems and MountSnapshots start
 * those workers through BaseViewModel.ShowProgressDialog. Each worker checks the last-used
 * credentials and refreshes the authgroup cache before it calls the recovery API. Work that
 * touches the bound collections or shows questions goes back to the UI thread through the
 * dispatcher. The snapshot filter feeds both the server query and a summary string. The mount list
 * field is shared between the UI-thread caller and the worker, and it also marks a mount as
 * already running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Windows;

using FenvoLio;
using RalbeRo.Model;

namespace RalbeRo.ViewModel
{
    /// <summary>
    /// View model for the available-snapshots tab. It also listens to the static
    /// BaseViewModel.StateChanged event, so mounts and logins made on other screens reach it.
    /// </summary>
    public class ManageSnapshotsAvailableViewModel : BaseViewModel
    {
        /// <summary>
        /// Bound to the grid through Items. It is only refilled on the UI thread, with
        /// notifications off during the refill and one reset raised at the end.
        /// </summary>
        private ObservableCollectionNotify<FenvoLio.API.SnapshotInfo> m_SnapshotCollection = new ObservableCollectionNotify<FenvoLio.API.SnapshotInfo>();
        /// <summary>
        /// Names of the cached management groups shown in the combobox. They are rebuilt by
        /// UpdateAvailableManagementGroupNames whenever the cached-groups state changes.
        /// </summary>
        private ObservableCollectionNotify<string> m_CachedManagementGroupNameCollection = new ObservableCollectionNotify<string>();


        /// <summary>
        /// Always the opposite of m_bFilterDisabled. CreateFilterSummary sets both together, so the
        /// view can bind to either sense without a converter.
        /// </summary>
        private bool m_bFilterEnabled;
        private bool m_bFilterDisabled;

        /// <summary>
        /// Holds the volume, snapshot name and date bounds that LoadItemsDoWorkThread passes to the
        /// server query. Changes to it rebuild the summary through FilterPropertyChangedHandler.
        /// </summary>
        private SnapshotFilter m_Filter = new SnapshotFilter(true);

        /// <summary>
        /// While true, the start date has no bound. FilterDateStart then returns the select-all
        /// text rather than formatting the date held in m_Filter.
        /// </summary>
        bool m_bFilterDateStartAllSelection = true;
        bool m_bFilterDateEndAllSelection = true;

        RelayCommand m_ClearCommand;

        private string m_strFilterSummary;
        private string m_strSelectedManagementGroup;

        /// <summary>
        /// Default mount folder read from the registry settings. MountLocation turns it into a full
        /// path on every read, and it is reloaded when user preferences change.
        /// </summary>
        private string m_strMountLocation = RegistrySettings.GetDefaultManualMountDirectory();
        /// <summary>
        /// A mount folder for one call, set only by the two-argument MountSnapshots. An empty value
        /// makes the worker fall back to MountLocation, and the worker clears it again when it
        /// finishes.
        /// </summary>
        private string m_strMountToLocation;

        /// <summary>
        /// Snapshots for the running mount job. A non-null value also means a job is in progress:
        /// MountSnapshots refuses to start while it is set, and the worker or a failed start sets
        /// it back to null.
        /// </summary>
        private List<FenvoLio.API.SnapshotInfo> m_pWorkerThread_SnapshotMountList;

        public ManageSnapshotsAvailableViewModel()
            : base(GetResourceString("Tab_AvailableSnapshots"), "Manage_Snapshots.png")
        {
            // No load is pending until a mount or unmount made by another screen sets this flag.
            this.RefreshRequired = false;

            // watch if viewmodel has changed
            BaseViewModel.StateChanged += new System.ComponentModel.PropertyChangedEventHandler(this.BaseViewModelStateChangedHandler);
            // watch if the filter has changed
            m_Filter.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.FilterPropertyChangedHandler);

            // Builds the first summary. This also gives FilterEnabled and FilterDisabled their
            // first values, since CreateFilterSummary sets them as a side effect.
            this.FilterSummary = this.CreateFilterSummary();
        }

        /// <summary>
        /// Handles the shared state events. Mount changes only flag a later refresh, the
        /// cached-group change rebuilds the combobox, and a user-preferences change reloads the
        /// default mount folder.
        /// </summary>
        private void BaseViewModelStateChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
						// The worker raises the mounted event with this object as sender, so the
						// screen's own mounts are told apart by sender. Those are followed by an
						// explicit UpdateTable call in MountSnapshots instead.
						if (e.PropertyName == sStateChangedUnmounted || e.PropertyName == sStateChangedMounted)
						{
							// do not update the list if this screen made the mount change
							if (sender != this)
							{
								// if not visible, flag for a refresh when we do become visible
								this.RefreshRequired = true;
							}
						}
            else if (e.PropertyName == sStateChangedCachedManagementGroups)
            {
                // Update the combobox of cached management groups in case we logged in on the Connect page
                this.UpdateAvailableManagementGroupNames();
            }
            else if (e.PropertyName == sUserPreferencesChanged)
            {
                // Goes through the MountLocation setter, so the registry value is made into a full
                // path and the view is notified.
                this.MountLocation = RegistrySettings.GetDefaultManualMountDirectory();
            }
        }

        /// <summary>
        /// Rebuilds the summary only for the four filter properties the summary reads. Other
        /// property changes on the filter are ignored.
        /// </summary>
        private void FilterPropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VolumeName" || e.PropertyName == "SnapshotName" ||
                e.PropertyName == "DateStartFilter" || e.PropertyName == "DateEndFilter")
            {
                this.FilterSummary = this.CreateFilterSummary();
            }
        }

        public void UpdateTable()
        {
            this.LoadItems();
        }

        private void LoadItems()
        {
            FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel::LoadItems - start");
            try
            {
            // Empties the grid before the worker runs. If the worker returns early, for example
            // when no credentials are stored, the list stays empty rather than showing stale rows.
            this.ClearSnapshotList();

            // perform this work in a separate thread so that our user interface remains responsive, and display a progress dialog
            string windowTitle = GetResourceString("WindowTitle_UpdateAvailableSnapshots");
							// The worker gets the progress coordinator as its argument. The true
							// flag lets the user cancel.
							BaseViewModel.ShowProgressDialog(windowTitle, true, this.LoadItemsDoWorkThread, "AvailableSnapshotsView-LoadItems");
             // Cleared only after the dialog call returns without throwing. An exception is logged
             // and leaves the flag as it was.
             this.RefreshRequired = false;
            }
            catch (Exception e)
            {
							FenvoLio.Common.LogError(e);
            }
            FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: LoadItems - end\n\n\n\n");
        }

        /// <summary>
        /// Worker for LoadItems. It checks credentials, refreshes the authgroup cache, queries the
        /// management group with the current filter, then hands the result to the UI thread. Every
        /// path signals SetWorkerThreadFinished so the dialog can close.
        /// </summary>
        private void LoadItemsDoWorkThread(Object pCoordinator)
        {
            FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: LoadItemsDoWorkThread - enter");

            FenvoLio.ProgressStatusCoordinator mCoordinator = pCoordinator as FenvoLio.ProgressStatusCoordinator;

            // use the last credential set
            mCoordinator.AddStatus(GetResourceString("ProgressReport_CheckingCredentials"));

            FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: LoadItemsDoWorkThread - start");

            System.Threading.Thread.Sleep(1000);

            try
            {
                FenvoLio.Credentials credentialsToUse = FenvoLio.CachedCredentials.LastUsedCredentials;
                // With no stored credentials there is nothing to query. The dialog is closed
                // without an error message and the list stays empty.
                if (credentialsToUse == null || credentialsToUse.IsEmpty())
                {
                    mCoordinator.SetWorkerThreadFinished();
                    return;
                }

                // if this credential set has not been tested, test and save
                if (!credentialsToUse.TestedCredentials)
                {
                    FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: LoadItemsDoWorkThread - testing credentials for: " + credentialsToUse.ManagementGroup);

                    FenvoLio.ReturnInfo testCredentialsResult = FenvoLio.API.VerifyCredentials(credentialsToUse);
                    if (!testCredentialsResult.Success())
                    {
                        ShowError(GetResourceString("MsgBoxTitle_ErrorFailedCredentialsTest"), testCredentialsResult.message);
                        mCoordinator.AddStatus(testCredentialsResult.message);

                        // close progress dialog
                        mCoordinator.SetWorkerThreadFinished();
                        return;
                    }

                    // save the new set so we can load it as a last credentials in the future
                    FenvoLio.ReturnInfo saveCredentialsResult = FenvoLio.CachedCredentials.AddOrUpdateCredentialsInCache(credentialsToUse, true);
                    if (!saveCredentialsResult.Success())
                    {
                        // this credential set wasnt saved, but we can live
                        ShowError(GetResourceString("MsgBoxTitle_ErrorWithCredentials"), GetResourceString("ErrorMsg_FailedToSaveCredentials"), saveCredentialsResult.message);
                    }

                    // update listbox in case caching changed the selected management group
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                    {
                        // Sent through the dispatcher because the handler rebuilds the bound
                        // management-group collection, which has to change on the UI thread.
                        OnStateChanged(null, sStateChangedCachedManagementGroups);
                    }));
                }

                // testing is complete
                // we are pretty confident our methods will work
                // if the credentials are wrong somehow, then the server will respond with a security error

                FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: LoadItemsDoWorkThread - refreshing the authgroup cache: " + credentialsToUse.ManagementGroup);
                // Refreshed before the query so that later authgroup lookups, such as
                // SelectAuthGroupForSnapshotMount when mounting, work from the group's current
                // data.
                FenvoLio.API.RefreshAuthGroupCache(credentialsToUse.ManagementGroup, credentialsToUse.IpAddress, credentialsToUse.UserName, credentialsToUse.Password);

                // copy volume and snapshot list so we can mount them in the background thread
                mCoordinator.AddStatus(GetResourceString("ProgressDialogStatus_Loading"));
                mCoordinator.SetPercentageComplete(20);

                List<FenvoLio.API.SnapshotInfo> pSnapshotList = new List<FenvoLio.API.SnapshotInfo>();
                FenvoLio.Common.LogMemoryStats("Before GetAvailableSnapshots");

                FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: LoadItemsDoWorkThread - collecting all snapshot info for: " + credentialsToUse.ManagementGroup);

                // get the details of each available snapshot
                FenvoLio.ReturnInfo result = FenvoLio.API.GetVolumeAndSnapshotInfoFromMG(
                    credentialsToUse.IpAddress,
                    credentialsToUse.UserName,
                    credentialsToUse.Password,
                    this.m_Filter.VolumeName,
                    this.m_Filter.SnapshotName,
                    FenvoLio.API.AppManagedType.All,
                    this.m_Filter.DateStartFilter,
                    this.m_Filter.DateEndFilter,
                    ref pSnapshotList,
                    mCoordinator,
                    20,
                    90);
                // A not-found code means the filter matched nothing. Resetting the result turns
                // this into success, so the grid simply shows no rows and no error box appears.
                if (result.code == FenvoLio.ReturnInfo.Code.NothingFound)
                {
                    FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: LoadItemsDoWorkThread - nothing found");
                    result.Reset();
                }

                FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: LoadItemsDoWorkThread - loading new snapshot list...");
                // Invoke waits for the UI thread. The collection is therefore filled, or the error
                // shown, before the worker writes its final status and closes the dialog.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    if (result.Success())
                    {
                        // set the collection into the ObservableCollection<SnapshotInfo> for the GUI
                        this.m_SnapshotCollection.Notify = false;
                        this.m_SnapshotCollection.Clear();

                        // The grid was already cleared. A null list after a successful call just
                        // leaves it empty.
                        if (pSnapshotList != null)
                        {
                            foreach (FenvoLio.API.SnapshotInfo snapshot in pSnapshotList)
                            {
                                this.m_SnapshotCollection.Add(snapshot);
                            }
                        }
                        this.m_SnapshotCollection.NotifyReset();
                    }
                    else
                    {
                        // error
                        string error = GetResourceString("MsgBoxTitle_ErrorUpdateAvailableSnapshots");
                        ShowError(error, result.message);
                        mCoordinator.AddStatus(result.message);
                    }
                }));
            }
            catch (Exception e)
            {
                // An exception does not skip the final steps below. The dialog still reaches 100
                // percent and closes, with the exception message left in its status list.
                mCoordinator.AddStatus(e.Message);
    						FenvoLio.Common.LogError("ManageSnapshotsAvailableViewModel:: LoadItemsDoWorkThread", e);
            }

            FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: LoadItemsDoWorkThread - end");

            // close progress dialog
            mCoordinator.AddStatus(GetResourceString("ProgressReport_TaskComplete"));
            mCoordinator.SetPercentageComplete(100);
            mCoordinator.SetWorkerThreadFinished();
        }

        public System.Collections.ObjectModel.ObservableCollection<FenvoLio.API.SnapshotInfo> Items
        {
            get { return this.m_SnapshotCollection; }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> CachedManagementGroupNames
        {
            get { return this.m_CachedManagementGroupNameCollection; }
        }

        /// <summary>
        /// Index of the selected management group as kept by the credential cache, not by this view
        /// model.
        /// </summary>
        public int GetSelectedManagementGroupIndex()
        {
            return FenvoLio.CachedCredentials.GetSelectedManagementGroupIndex();
        }

        public string SelectedManagementGroup
        {
            get { return m_strSelectedManagementGroup; }
            set
            {
                m_strSelectedManagementGroup = value;

                this.OnPropertyChanged("SelectedManagementGroup");
            }
        }

        /// <summary>
        /// Rebuilds the combobox list on the calling thread. It raises one reset notification after
        /// all the names are added, rather than one per name.
        /// </summary>
        private void UpdateAvailableManagementGroupNames()
        {
            m_CachedManagementGroupNameCollection.Notify = false;
            m_CachedManagementGroupNameCollection.Clear();

            List<string> managementgroups = FenvoLio.CachedCredentials.CachedManagementGroupNames;
            managementgroups.ForEach(x =>
            {
                m_CachedManagementGroupNameCollection.Add(x);
            });

            m_CachedManagementGroupNameCollection.NotifyReset();

            // The selection is set only when it differs from the last-used group, so an unchanged
            // value raises no extra PropertyChanged.
            if (SelectedManagementGroup != FenvoLio.CachedCredentials.LastUsedCredentials.ManagementGroup)
            {
                SelectedManagementGroup = FenvoLio.CachedCredentials.LastUsedCredentials.ManagementGroup;
            }
        }

        /// <summary>
        /// Both the getter and the setter pass through Path.GetFullPath. A relative path is
        /// resolved against the process's current directory, and null, empty or invalid input
        /// throws.
        /// </summary>
        public string MountLocation
        {
            get { return System.IO.Path.GetFullPath(m_strMountLocation); }
            set
            {
                m_strMountLocation = System.IO.Path.GetFullPath(value);

                this.OnPropertyChanged("MountLocation");
            }
        }

        public SnapshotFilter Filter
        {
            get { return m_Filter; }
        }

        /// <summary>
        /// The text the view shows for the start date. The select-all text or an empty string
        /// removes the bound and stores the global start value in the filter. Any other text is
        /// parsed with DateTime.Parse, which throws FormatException on unreadable input.
        /// </summary>
        public string FilterDateStart
        {
            get
            {
                if (this.m_bFilterDateStartAllSelection)
                {
                    return Global.sSelectAllFilter;
                }

                // Short date pattern of the current culture, so the text round-trips through
                // DateTime.Parse in the setter.
                return this.m_Filter.DateStartFilter.ToString("d");
            }
            set
            {
                if (String.IsNullOrEmpty(value) || value == Global.sSelectAllFilter)
                {
                    this.m_bFilterDateStartAllSelection = true;
                    this.m_Filter.DateStartFilter = Global.sSelectAllFilterDateStart;
                }
                else
                {
                    this.m_bFilterDateStartAllSelection = false;
                    this.m_Filter.DateStartFilter = DateTime.Parse(value);
                }
                this.OnPropertyChanged("FilterDateStart");
            }
        }

        /// <summary>
        /// Same rules as FilterDateStart for the end date, using the global end value when no bound
        /// is chosen.
        /// </summary>
        public string FilterDateEnd
        {
            get
            {
                if (this.m_bFilterDateEndAllSelection)
                {
                    return Global.sSelectAllFilter;
                }

                return this.m_Filter.DateEndFilter.ToString("d");
            }
            set
            {
                if (String.IsNullOrEmpty(value) || value == Global.sSelectAllFilter)
                {
                    this.m_bFilterDateEndAllSelection = true;
                    this.m_Filter.DateEndFilter = Global.sSelectAllFilterDateEnd;
                }
                else
                {
                    this.m_bFilterDateEndAllSelection = false;
                    this.m_Filter.DateEndFilter = DateTime.Parse(value);
                }
                this.OnPropertyChanged("FilterDateEnd");
            }
        }

        public string FilterSummary
        {
            get { return m_strFilterSummary; }
            set
            {
                m_strFilterSummary = value;

                this.OnPropertyChanged("FilterSummary");
            }
        }

        /// <summary>
        /// Joins the active filters into one line and sets FilterEnabled and FilterDisabled to
        /// match. Each active part ends with " &amp; ", and the separator left at either end is
        /// trimmed. For example, with only the volume set to vol1, the pieces are "", "", "Volume:
        /// vol1 &amp; " and "", and trimming gives "Volume: vol1" (using the localized label).
        /// </summary>
        private string CreateFilterSummary()
        {
            string filter = GetResourceString("FilterNone");
            // Only when all four filters are at the select-all text is the "FilterNone" text
            // returned and the filter shown as disabled.
            if (this.FilterDateStart == Global.sSelectAllFilter &&
                this.FilterDateEnd == Global.sSelectAllFilter &&
                this.Filter.VolumeName == Global.sSelectAllFilter &&
                this.Filter.SnapshotName == Global.sSelectAllFilter)
            {
                this.FilterEnabled = false;
                this.FilterDisabled = true;
            }
            else
            {
                this.FilterEnabled = true;
                this.FilterDisabled = false;
                filter = (this.FilterDateStart == Global.sSelectAllFilter ? String.Empty : GetResourceString("DateStart") +": " + this.FilterDateStart + " & ");
                filter += (this.FilterDateEnd == Global.sSelectAllFilter ? String.Empty : GetResourceString("DateEnd") + ": " + this.FilterDateEnd + " & ");
                filter += (this.Filter.VolumeName == Global.sSelectAllFilter ? String.Empty : GetResourceString("ColHeader_Volume") + ": " + this.Filter.VolumeName + " & ");
                filter += (this.Filter.SnapshotName == Global.sSelectAllFilter ? String.Empty : GetResourceString("Snapshot") + ": " + this.Filter.SnapshotName);
                // Trims both space and '&' characters from each end of the joined text. This
                // removes the leftover separator whichever filters were skipped.
                filter = filter.TrimStart(" &".ToCharArray()).TrimEnd(" &".ToCharArray());
            }
            return filter;
        }

        public bool FilterEnabled
        {
            get { return m_bFilterEnabled; }
            set
            {
                m_bFilterEnabled = value;
                this.OnPropertyChanged("FilterEnabled");
            }
        }

        public bool FilterDisabled
        {
            get { return m_bFilterDisabled; }
            set
            {
                m_bFilterDisabled = value;
                this.OnPropertyChanged("FilterDisabled");
            }
        }

        /// <summary>
        /// Set by the state handler when another screen mounted or unmounted something, and cleared
        /// after a load, so the view can tell when a reload is due.
        /// </summary>
        public bool RefreshRequired { get; set; }

        /// <summary>
        /// Clears the grid with a single reset notification. Callers must be on the UI thread
        /// because the collection is bound.
        /// </summary>
        public void ClearSnapshotList()
        {
            this.m_SnapshotCollection.Notify = false;
            this.m_SnapshotCollection.Clear();
            this.m_SnapshotCollection.NotifyReset();
        }

        /// <summary>
        /// Created on first use and reused afterwards, so the view always binds to the same command
        /// object.
        /// </summary>
        public RelayCommand ClearCommand
        {
            get
            {
                if (m_ClearCommand == null)
                {
                    m_ClearCommand = new RelayCommand(this.Clear);
                }
                return m_ClearCommand;
            }
        }

        /// <summary>
        /// Resets all four filters to select-all and then reloads. The date setters also restore
        /// the global date bounds, and the filter's own change events rebuild the summary before
        /// the reload starts.
        /// </summary>
        private void Clear()
        {
            this.FilterDateStart = Global.sSelectAllFilter;
            this.FilterDateEnd = Global.sSelectAllFilter;
            this.m_Filter.VolumeName = Global.sSelectAllFilter;
            this.m_Filter.SnapshotName = Global.sSelectAllFilter;

            this.UpdateTable();
        }


        /* Mounting */

        public void MountSnapshots(List<FenvoLio.API.SnapshotInfo> pMountList, string pMountToLocation)
        {
            // Kept for the worker to read. MountSnapshotsDoWorkThread sets it back to empty when
            // the job ends, so the next call uses the default folder again.
            m_strMountToLocation = pMountToLocation;
            MountSnapshots(pMountList);
        }

        /// <summary>
        /// Mounts the given snapshots on a worker thread, then reloads the grid. It returns at
        /// once, without reloading, if a mount job is already in progress.
        /// </summary>
        public void MountSnapshots(List<FenvoLio.API.SnapshotInfo> pMountList)
        {
            // perform this work in a separate thread so that our user interface remains responsive, and display a progress dialog
            FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: MountSnapshots - start");
            if (m_pWorkerThread_SnapshotMountList != null)
            {
                FenvoLio.Common.LogMessage("MountSnapshots - the mount list is not null");
                return;
            }

            try
            {
                // The caller's list object is used directly, so the snapshots added below also
                // show up in the list the caller passed in.
                m_pWorkerThread_SnapshotMountList = pMountList;
                // A snapshot with a non-empty SnapshotSet belongs to a set whose members are
                // mounted together. Each member named in the set but not yet in the list is added,
                // but only if the grid shows it as not mounted. For example, if A is selected with
                // set {A, B, C}, B is listed unmounted and C is already mounted, the list becomes
                // A, B.
                var snapshotsInSet = m_pWorkerThread_SnapshotMountList.FindAll(ss => ss.SnapshotSet.Count > 0);
                foreach (var setOwner in snapshotsInSet)
                {
                    foreach (string snapshot in setOwner.SnapshotSet)
                    {
                        if (m_pWorkerThread_SnapshotMountList.FindIndex(ss => ss.SnapshotName == snapshot) == -1)
                        {
                            if (m_SnapshotCollection.Count(ss => ss.SnapshotName == snapshot && ss.MountStatus != FenvoLio.API.ServerMountStatus.LocalMount) > 0)
                            {
                                m_pWorkerThread_SnapshotMountList.Add(m_SnapshotCollection.First(ss => ss.SnapshotName == snapshot));
                            }
                        }
                    }
                }

                FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: MountSnapshots - calling BackgroundWorkerRun");
                {
                    // A single snapshot's mount cannot be cancelled. Two or more, counted after
                    // the set members are added, can be.
                    bool bCanCancel = (m_pWorkerThread_SnapshotMountList.Count == 1 ? false : true);
                    string windowTitle = GetResourceString("WindowTitle_MountSnapshots");
                    BaseViewModel.ShowProgressDialog(windowTitle, bCanCancel, this.MountSnapshotsDoWorkThread, "AvailSnapsView-MountEm");
                    FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: MountSnapshots - returned from calling BackgroundWorkerRun");
                }
            }
            catch (Exception e)
            {
                FenvoLio.Common.LogError(e);
                // Frees the busy marker so a failed start does not block later mount requests.
                m_pWorkerThread_SnapshotMountList = null;
            }
            FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: MountSnapshots - end\n\n\n\n");

            // Reloads after the dialog call so the grid shows the new mount states.
            this.UpdateTable();
        }

        /// <summary>
        /// Runs the mounts with the mounted-snapshot cache paused, then resumes it and waits for it
        /// to catch up. It then asks about errors and releases the mount list. It must run after
        /// MountSnapshots has stored the list.
        /// </summary>
        private void MountSnapshotsDoWorkThread(object pVoid)
        {
            DateTime startTimeThread = DateTime.Now;
            FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: MountSnapshotsDoWork - start");

            FenvoLio.ProgressStatusCoordinator pStatusCoordinator = pVoid as FenvoLio.ProgressStatusCoordinator;

            // MountSnapshots does not reject an empty list, so an empty or missing list is handled
            // here by closing the dialog at once.
            if (m_pWorkerThread_SnapshotMountList == null || m_pWorkerThread_SnapshotMountList.Count == 0)
            {
                FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: MountSnapshotsDoWorkThread - the mount list is null or empty");
                pStatusCoordinator.SetWorkerThreadFinished();
                return;
            }

            FenvoLio.API.MountedSnapshotCache.PauseCache();

            int iSuccessCount = 0, iErrorCount = 0;
            // tell the snapshot file system cache to stop asynchronous collection of relevant data as we are about to do a perform a lot of mounts
            // and we dont want any additional noise from the snapshot file system cache
                        
            try
            {
                // Any exception is caught right here, so ResumeCache below always runs after
                // PauseCache.
                MountSnapshotsDoWorkForReal(pStatusCoordinator, out iSuccessCount, out iErrorCount);
            }
            catch (Exception ex)
            {
                pStatusCoordinator.AddStatus(ex.Message);
                FenvoLio.Common.LogError("ManageSnapshotsAvailableViewModel:: MountSnapshotsDoWork - Exception performing mounts", ex);
            }

            // resume snapshot file system cache
            FenvoLio.API.MountedSnapshotCache.ResumeCache();

            // wait for cache to update since it runs on event queue
            pStatusCoordinator.AddStatus(GetResourceString("ProgressReportWaitForCacheUpdate"));
            // The cache updates from an event queue, so the wait lets the mounted state settle
            // before the other screens are told about it.
            FenvoLio.API.MountedSnapshotCache.WaitForCacheUpdate();

            // Sent with this object as sender, so this screen's own handler does not flag a
            // refresh. MountSnapshots reloads it anyway.
            OnStateChanged(this, sStateChangedMounted);
						if (iErrorCount != 0)
						{
							Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
							{
                // Asked on the UI thread because it is a modal question. Answering Yes sets the
                // coordinator to make the user close the progress dialog.
                MessageBoxResult result = ShowQuestion(GetResourceString("MountSnapshots"), GetResourceString("ErrorMsg_MountOperationHadErrors"));
								if (result == MessageBoxResult.Yes)
								{
									pStatusCoordinator.SetForceUserToCloseDialog(true);
								}
							}));
						}

            // complete and close dialog
            pStatusCoordinator.AddStatus(GetResourceString("ProgressReport_TaskComplete"));
            pStatusCoordinator.SetPercentageComplete(100);
            pStatusCoordinator.SetWorkerThreadFinished();

            // do not mount the same snapshots again
            this.m_pWorkerThread_SnapshotMountList = null;
            this.m_strMountToLocation = string.Empty;

            DateTime endTimeThread = DateTime.Now;

            TimeSpan timeSpan = endTimeThread - startTimeThread;
            FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: MountSnapshotsDoWork - end - elapsed time: " + timeSpan.TotalSeconds.ToString() + " (seconds)");
        }

        /// <summary>
        /// Does the actual mounting. It reads the mounted snapshots from the cache, rejects a
        /// target folder that lies in an existing mount, checks credentials, refreshes the
        /// authgroup cache, then mounts each listed snapshot. Progress runs 5, 10, then up to 80.
        /// </summary>
        private void MountSnapshotsDoWorkForReal(FenvoLio.ProgressStatusCoordinator pStatusCoordinator, out int iSuccessCount, out int iErrorCount)
        {
            // Zeroed first so every early return reports zero successes and zero errors.
            iSuccessCount = iErrorCount = 0;

            FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel::MountSnapshotsDoWorkForReal - start");

            pStatusCoordinator.AddStatus(GetResourceString("ProgressReport_MountSnapshot_VerifyingMountLocation"));
           // if we passed in the location of where to mount to, use that, otherwise mount to default
            List<FenvoLio.API.SnapshotInfo> mountedSnapshotList = new List<FenvoLio.API.SnapshotInfo>();

            // Uses the full date range from Global so that every mounted snapshot is checked,
            // whatever the screen's filter is.
            FenvoLio.ReturnInfo mountedSnapshotListResult = FenvoLio.API.GetMountedSnapshotInfoFromCache(FenvoLio.API.AppManagedType.All,
                RalbeRo.Model.Global.sSelectAllFilterDateStart,
                RalbeRo.Model.Global.sSelectAllFilterDateEnd,
                out mountedSnapshotList);
            // No mounted snapshots is a normal case, so not-found is turned into success with an
            // empty list.
            if (mountedSnapshotListResult.code == FenvoLio.ReturnInfo.Code.NothingFound)
            {
                mountedSnapshotListResult.Reset();
            }

            if (!mountedSnapshotListResult.Success())
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => { 
                    ShowError(GetResourceString("MsgBoxTitle_Mount"), mountedSnapshotListResult.message);
                }));

                pStatusCoordinator.AddStatus(mountedSnapshotListResult.message);
                pStatusCoordinator.SetWorkerThreadFinished();
                return;
            }

            // The folder passed to the two-argument MountSnapshots takes priority over
            // MountLocation.
            string mountLocation = String.IsNullOrEmpty(m_strMountToLocation) ? this.MountLocation : m_strMountToLocation;
            FenvoLio.Common.LogMessage("MountSnapshotsDoWork - mount location: " + mountLocation);

            foreach (FenvoLio.API.SnapshotInfo mounted in mountedSnapshotList)
            {
                if (!String.IsNullOrEmpty(mounted.MountPath))
                {
                    // A target inside an existing mount, such as "C:\Mnt\Snap1\sub" for a mount at
                    // "C:\Mnt\Snap1\", is rejected.
                    if (FenvoLio.Common.IsPathInFolder(mountLocation, mounted.MountPath))
                    {
                        // mount path is on an existing mount
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            ShowError(GetResourceString("MsgBoxTitle_Mount"), GetResourceString("ErrorMsg_MountLocationMustNotBeOnMountedSnapshots"));
                        }));

                        pStatusCoordinator.AddStatus(GetResourceString("ErrorMsg_MountLocationMustNotBeOnMountedSnapshots"));

                        // close progress dialog
                        pStatusCoordinator.SetWorkerThreadFinished();
                        return;
                    }
                }
            }

            pStatusCoordinator.SetPercentageComplete(5);
            pStatusCoordinator.AddStatus(GetResourceString("ProgressReport_CheckingCredentials"));

            // Same credential rules as LoadItemsDoWorkThread. Here, though, missing credentials
            // are reported as an error, because a mount cannot go on without them.
            FenvoLio.Credentials credentialsToUse = FenvoLio.CachedCredentials.LastUsedCredentials;
            if (credentialsToUse == null || credentialsToUse.IsEmpty())
            {
                ShowError(GetResourceString("MsgBoxTitle_ErrorFailedCredentialsTest"), GetResourceString("ErrorMsg_CredentialsNotSelected"));

                pStatusCoordinator.AddStatus(GetResourceString("ErrorMsg_CredentialsNotSelected"));

                // close progress dialog
                pStatusCoordinator.SetWorkerThreadFinished();
                return;
            }

            // if this credential set has not been tested, test and save
            if (!credentialsToUse.TestedCredentials)
            {
                FenvoLio.ReturnInfo testCredentialsResult = FenvoLio.API.VerifyCredentials(credentialsToUse);
                if (!testCredentialsResult.Success())
                {
                    // close progress dialog
                    ShowError(GetResourceString("MsgBoxTitle_ErrorFailedCredentialsTest"), testCredentialsResult.message);

                    pStatusCoordinator.AddStatus(testCredentialsResult.message);
                    pStatusCoordinator.SetWorkerThreadFinished();
                    return;
                }

                // save the new set so we can load it as a last credentials in the future
                FenvoLio.ReturnInfo saveCredentialsResult = FenvoLio.CachedCredentials.AddOrUpdateCredentialsInCache(credentialsToUse, true);
                if (!saveCredentialsResult.Success())
                {
                    // this credential set wasnt saved, but we can live
                    ShowError(GetResourceString("MsgBoxTitle_ErrorWithCredentials"), GetResourceString("ErrorMsg_FailedToSaveCredentials"), saveCredentialsResult.message);
                }

                // update listbox in case caching changed the selected management group
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    OnStateChanged(null, sStateChangedCachedManagementGroups);
                }));
            }

            pStatusCoordinator.SetPercentageComplete(10);


            // testing is complete
            // we are pretty confident our methods will work
            // if the credentials are wrong somehow, then the server will respond with a security error

            FenvoLio.API.RefreshAuthGroupCache(credentialsToUse.ManagementGroup, credentialsToUse.IpAddress, credentialsToUse.UserName, credentialsToUse.Password);
            // Splits 80 percent evenly across the list, which the caller has already checked is
            // not empty. For example, with 4 snapshots each mount adds 20, so progress reads 20,
            // 40, 60 and 80.
            double percentCompleteSegment = 80.0 / (m_pWorkerThread_SnapshotMountList.Count);

            double percentCompleteSoFar = 0.0;
            int i = 0;
            foreach (FenvoLio.API.SnapshotInfo info in m_pWorkerThread_SnapshotMountList)
            {
                // A cancel stops before the next mount. Mounts already finished stay mounted, and
                // setting the list to null marks the job as over.
                if (pStatusCoordinator.IsCancelSet())
                {
                    this.m_pWorkerThread_SnapshotMountList = null;
                    FenvoLio.Common.LogMessage("ManageSnapshotsAvailableViewModel:: MountSnapshotsDoWork - cancellation detected in loop");
                    break;
                }

                // Shows a 1-based counter against the total, for example 2 of 5, together with the
                // snapshot name, using the localized format string.
                string snapshotBeingMounted = String.Format(GetResourceString("ProgressReport0of1c2"), GetResourceString("ProgressReport_WizardRecoveryView_MountingSnapshot"), ++i, m_pWorkerThread_SnapshotMountList.Count, info.SnapshotName);

                pStatusCoordinator.AddStatus(snapshotBeingMounted);
                
                FenvoLio.AuthGroup authGroupOwningSnapshot = null;
                FenvoLio.Transport transport = FenvoLio.Transport.None;
                // which authgroup owns this snapshot
                if (!FenvoLio.API.SelectAuthGroupForSnapshotMount(info, out authGroupOwningSnapshot, out transport))
                {
                    FenvoLio.Common.LogMessage("Failed to mount snapshot: " + info.SnapshotName + " because an authgroup for this local host could not be found");
                    // user will need to click on server tab to refresh authgroup cache
                    ShowError(GetResourceString("MsgBoxTitle_MountError"), GetResourceString("ErrorMsg_ServerNotDefinedInMG"));
                    pStatusCoordinator.AddStatus(GetResourceString("ErrorMsg_ServerNotDefinedInMG"));
                    break;
                }

                string outMountPath = "";
                FenvoLio.ReturnInfo result = FenvoLio.API.MountSnapshot(credentialsToUse.ManagementGroup, credentialsToUse.IpAddress, credentialsToUse.UserName, credentialsToUse.Password,
                                                                                                   mountLocation, info, authGroupOwningSnapshot, transport, ref outMountPath);
                // As with the lookups above, a not-found code is treated as success.
                if (result.code == FenvoLio.ReturnInfo.Code.NothingFound)
                {
                    result.Reset();
                }

                if (result.Success())
                {
                    iSuccessCount++;
                    // Updates the SnapshotInfo object itself (its mount path, from which the
                    // status is worked out), so any list holding the same object sees it as
                    // mounted right away.
                    info.MountPath = outMountPath;
                    info.UpdateMountStatus();

                    // indicate to UI thread that a mount event has happened (even though we havent received the event yet), and update the MountedSnapshot screen
                    OnStateChanged(this, sStateChangedMounted);
                }
                else
                {
                    iErrorCount++;
                    pStatusCoordinator.AddStatus(String.Format("{0} {1}:\n{2}", GetResourceString("Snapshot"), info.SnapshotName, result.message));
                    // This code is given the same server-not-defined message as a failed authgroup
                    // lookup, and it also stops the remaining mounts.
                    if (result.code == FenvoLio.ReturnInfo.Code.NoServer)
                    {
                        // user will need to click on server tab to refresh authgroup cache
                        ShowError(GetResourceString("MsgBoxTitle_MountError"), GetResourceString("ErrorMsg_ServerNotDefinedInMG"));
                        pStatusCoordinator.AddStatus(GetResourceString("ErrorMsg_ServerNotDefinedInMG"));
                        break;
                    }
                }

                percentCompleteSoFar += percentCompleteSegment;
                pStatusCoordinator.SetPercentageComplete((int) percentCompleteSoFar);
            }
            // Raises progress to 80 when the loop ended early through a break or cancel, or when
            // floating-point sums such as 3 × 26.67 fall just short of 80.
            if (percentCompleteSoFar < 80.0)
            {
                // just in case our math was less than 80 at the end
                percentCompleteSoFar = 80.0;
                pStatusCoordinator.SetPercentageComplete((int) percentCompleteSoFar);
            }
        }
    }
}
