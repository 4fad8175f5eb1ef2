/*
 * Backs the dialog that adds or edits automount policies. It loads the volumes visible with the
 * last-used credentials, hides those that already have a policy, and lets the user move volumes
 * between a search-result list and a selected list. Loading runs on a progress-dialog worker
 * thread and hands its results to the UI thread through the dispatcher. Credentials are verified
 * and cached on first use, and the state change raised afterwards reloads the management-group
 * names. Create sends one policy per selected volume, while edit rewrites the retention count on
 * every policy passed in through SetSelectedEditItems.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using FenvoLio;
using VolumeInfo = FenvoLio.API.VolumeInfo;
using AutoMountPolicy = FenvoLio.API.AutoMountPolicy;
using RalbeRo.Model;
using System.Threading;
using System;
using NorlaTor;

namespace RalbeRo.ViewModel
{
    public class AutoMountPolicyAddViewModel : BaseViewModel
    {
        private ObservableCollectionNotify<string> m_CachedManagementGroupNameCollection = new ObservableCollectionNotify<string>(); // All Combobox items
        private ObservableCollectionNotify<VolumeInfo> m_SearchResultCollection = new ObservableCollectionNotify<VolumeInfo>(); // Search Results
        private ObservableCollectionNotify<VolumeInfo> m_SelectedCollection = new ObservableCollectionNotify<VolumeInfo>(); // Selected ListView items
        private ObservableCollectionNotify<AutoMountPolicy> m_AutoMountPolicyCollection = new ObservableCollectionNotify<AutoMountPolicy>(); // Combobox items selected

        /// <summary>
        /// Starts at the select-all filter, which CreateFilterSummary treats as no filter; the
        /// value is passed unchanged to GetVolumeInfo when volumes load.
        /// </summary>
        private string m_strVolumeFilter = RalbeRo.Model.Global.sSelectAllFilter;
        private string m_strFilterSummary;

        /// <summary>
        /// The initial retention comes from the registry default; SetSelectedEditItems overrides it
        /// when a single policy is edited.
        /// </summary>
        private int m_RetentionCount = RegistrySettings.GetDefaultAutoMountRetentionCount();
        private int[] m_RetentionCountList = GetRetentionCountList();

        private string m_strSelectedManagementGroup = null;

        private RelayCommand m_ClearCommand;

        //
        // Constructor
        //
        public AutoMountPolicyAddViewModel() : base(GetResourceString("WindowTitle_AddAutoMountPolicy"), "")
        {
            // Subscribed before the first load so later cache changes, such as the one raised
            // after credentials are verified, refresh the group names.
            StateChanged += BaseViewModelStateChangedHandler;
            LoadCachedManagementGroupNames();
            // Computing the summary also sets the filter flags; with the initial select-all
            // filter, FilterEnabled is false and FilterDisabled is true.
            FilterSummary = CreateFilterSummary();
        }

        /// <summary>
        /// Retention choices 0 to the registry maximum; the preferences dialog offers the same.
        /// </summary>
        public static int[] GetRetentionCountList()
        {
            int[] retentionCountList = { 0, 1, 2, 3, 4, 5 };
            int maxRetention = EVLATRORegistry.RecoveryMgr_GetAutoMountMaxRetentionCount();
            // A maximum outside 1 to 49 keeps the default 0 to 5 list; for example, a maximum of
            // 10 gives eleven choices, 0 through 10.
            if ((maxRetention > 0) && (maxRetention < 50))
            {
                retentionCountList = new int[maxRetention + 1];
                for (int i = 0; i <= maxRetention; i++)
                {
                    retentionCountList[i] = i;
                }
            }
            return retentionCountList;
        }

        //
        // Events
        //

        private void BaseViewModelStateChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only the cached-management-group state change is handled here; other state names are
            // ignored.
            if (e.PropertyName == sStateChangedCachedManagementGroups)
            {
                LoadCachedManagementGroupNames();
            }
        }

        //
        // Commands
        //

        public RelayCommand ClearCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (m_ClearCommand == null)
                {
                    m_ClearCommand = new RelayCommand(Clear);
                }
                return m_ClearCommand;
            }
        }

        private void Clear()
        {
            // Putting the filter back to select-all also resets the summary and flags, so the
            // reload that follows runs without a filter.
            VolumeFilter = RalbeRo.Model.Global.sSelectAllFilter;
            UpdateTable();
        }

        //
        // Set selected edit items
        //
        public void SetSelectedEditItems(List<AutoMountPolicy> pList)
        {
            // Notify is switched off while the list is refilled and NotifyReset is called once
            // afterwards, the same pattern the other collections in this class use; pList must not
            // be null.
            m_AutoMountPolicyCollection.Notify = false;
            m_AutoMountPolicyCollection.Clear();

            pList.ForEach(x => m_AutoMountPolicyCollection.Add(x));

            // Retention is copied only when exactly one policy is edited; with several, the
            // current RetentionCount stays and EditAutoMountPolicy later applies it to all of
            // them.
            if (1 == m_AutoMountPolicyCollection.Count)
            {
                RetentionCount = pList[0].RetentionCount;
            }
            m_AutoMountPolicyCollection.NotifyReset();
        }

        //
        // Collection bindings
        //

        public ObservableCollection<String> CachedManagementGroupNames
        {
            get { return m_CachedManagementGroupNameCollection; }
        }

        public ObservableCollection<VolumeInfo> SearchResultItems
        {
            get { return m_SearchResultCollection; }
        }

        public ObservableCollection<VolumeInfo> SelectedItems
        {
            get { return m_SelectedCollection; }
        }

        public ObservableCollection<AutoMountPolicy> AutoMountPolicies
        {
            get { return m_AutoMountPolicyCollection; }
        }

        public string VolumeFilter
        {
            get
            {
                return m_strVolumeFilter;
            }
            set
            {
                m_strVolumeFilter = value;
                OnPropertyChanged("VolumeFilter");
                // Every filter change rebuilds the summary, which in turn updates FilterEnabled
                // and FilterDisabled.
                FilterSummary = CreateFilterSummary();
            }
        }

        public int RetentionCount
        {
            get
            {
                return m_RetentionCount;
            }
            set
            {
                m_RetentionCount = value;
                OnPropertyChanged("RetentionCount");
            }
        }

        public int[] RetentionCountList
        {
            get
            {
                return m_RetentionCountList;
            }
        }

        public string SelectedManagementGroup
        {
            get
            {
                return m_strSelectedManagementGroup;
            }
            set
            {
                m_strSelectedManagementGroup = value;
                OnPropertyChanged("SelectedManagementGroup");
            }
        }

        public string FilterSummary
        {
            get { return m_strFilterSummary; }
            set
            {
                m_strFilterSummary = value;
                OnPropertyChanged("FilterSummary");
            }
        }

        /// <summary>
        /// Returns the FilterNone text for the select-all filter. Otherwise it returns the Volume
        /// text, a colon and the filter; for example, filter db* gives the Volume text followed by
        /// ": db*". It also sets FilterEnabled and FilterDisabled as opposites.
        /// </summary>
        private string CreateFilterSummary()
        {
            string summary = GetResourceString("FilterNone");
            if (VolumeFilter == Global.sSelectAllFilter)
            {
                FilterEnabled = false;
                FilterDisabled = true;
            }
            else
            {
                FilterEnabled = true;
                FilterDisabled = false;
                summary = GetResourceString("ColHeader_Volume") + ": " + VolumeFilter;
            }
            return summary;
        }

        private bool mFilterEnabled = false;
        public bool FilterEnabled
        {
            get
            {
                return mFilterEnabled;
            }
            set
            {
                mFilterEnabled = value;
                OnPropertyChanged("FilterEnabled");
            }
        }

        private bool mFilterDisabled = false;
        public bool FilterDisabled
        {
            get
            {
                return mFilterDisabled;
            }
            set
            {
                mFilterDisabled = value;
                OnPropertyChanged("FilterDisabled");
            }
        }


        //
        // Clear the collections holding lists.
        //
        public void ClearCollectionLists()
        {
            // Both lists are emptied before each load, so volumes selected during an earlier
            // search are dropped as well.
            m_SelectedCollection.Notify = false;
            m_SelectedCollection.Clear();
            m_SelectedCollection.NotifyReset();

            m_SearchResultCollection.Notify = false;
            m_SearchResultCollection.Clear();
            m_SearchResultCollection.NotifyReset();
        }

        //
        // Update the table with the new stuff.
        //
        public void UpdateTable()
        {
            LoadItems();
        }

        private void LoadItems()
        {
            ClearCollectionLists();
            // Without last-used credentials the lists stay empty and no progress dialog is shown.
            if (CachedCredentials.LastUsedCredentials.IsEmpty())
            {
                return;
            }
            string windowTitle = GetResourceString("WindowTitle_UpdateVolumes");
            // The worker runs behind a progress dialog and reports its status lines and
            // percentages through the coordinator it is given.
            ShowProgressDialog(windowTitle, true, LoadItemsDoWorkThread, "AMP-LoadVolumes");
        }

        private void LoadItemsDoWorkThread(Object pCoordinator)
        {
            ProgressStatusCoordinator coordinator = pCoordinator as ProgressStatusCoordinator;
            try
            {
                coordinator.AddStatus(GetResourceString("ProgressDialogStatus_Loading"));

                // Hack around timing problems when a user first enters the dialog by sleeping a bit
                System.Threading.Thread.Sleep(1000);

                // Verify the credentials
                coordinator.AddStatus(GetResourceString("ProgressReport_CheckingCredentials"));
                Credentials creds = CachedCredentials.LastUsedCredentials;
                // Untested credentials are checked through API.VerifyCredentials; on failure the
                // error is shown and the worker ends before any volumes are fetched.
                if (!creds.TestedCredentials)
                {
                    ReturnInfo testResult = API.VerifyCredentials(creds);
                    if (!testResult.Success())
                    {
                        ShowError(GetResourceString("MsgBoxTitle_ErrorFailedCredentialsTest"), testResult.message);
                        coordinator.SetWorkerThreadFinished();
                        return;
                    }
                    // A failure to cache is reported, but loading continues here, whereas
                    // VerifyCredentials returns false in that case.
                    ReturnInfo addResult = CachedCredentials.AddOrUpdateCredentialsInCache(creds, true);
                    if (!addResult.Success())
                    {
                        ShowError(GetResourceString("MsgBoxTitle_ErrorWithCredentials"),
                            GetResourceString("ErrorMsg_FailedToSaveCredentials"), addResult.message);
                    }
                    // Raised on the UI thread, so the state handler rebuilds the bound group-name
                    // list there.
                    Application.Current.Dispatcher.Invoke(new Action(() => {OnStateChanged(null, sStateChangedCachedManagementGroups);}));
                }
                // Progress steps are 20 after the credentials, 70 after the volumes, 90 after the
                // policies and 100 once the list is filled.
                coordinator.SetPercentageComplete(20);

                // Get the list of volumes
                coordinator.AddStatus(GetResourceString("ProgressReport_AddPolicy_FetchingVolumes"));
                if ((null == creds) || creds.IsEmpty())
                {
                    return;
                }
                ReturnInfo result = new ReturnInfo();
                List<VolumeInfo> vList = new List<VolumeInfo>();
                try
                {
                    // m_strVolumeFilter narrows the volume query, and vList is filled through the
                    // out parameter.
                    result = API.GetVolumeInfo(creds.IpAddress, creds.UserName, creds.Password, m_strVolumeFilter, out vList);
                    if (result.code == ReturnInfo.Code.EXCEPTION_RAMMANAGER_NOT_INITIALISED)
                    {
                        result.Reset(); // Back-ward compatible with V2 systems.
                    }
                }
                catch (Exception excep)
                {
                    Common.LogError(excep);
                    coordinator.SetWorkerThreadFinished();
                    return;
                }
                // A failed volume query shows result.message and ends the worker.
                if (!result.Success())
                {
                    ShowError(GetResourceString("MsgBoxTitle_ErrorUpdateVolume"), result.message);
                    coordinator.SetWorkerThreadFinished();
                    return;
                }
                coordinator.SetPercentageComplete(70);

                // Load all volumes in automount policy into no show list.
                coordinator.AddStatus(GetResourceString("ProgressReport_AddPolicy_FetchingAutomountPolicies"));
                List<AutoMountPolicy> amList = new List<AutoMountPolicy>();
                // All policies are fetched so that volumes already covered by a policy can be left
                // out of the results.
                result = API.GetAllAutoMountPolicies(ref amList);
                if (result.code == ReturnInfo.Code.EXCEPTION_RAMMANAGER_NOT_INITIALISED || result.NothingFound())
                {
                    result.Reset();
                }

                if (!result.Success())
                {
                    ShowError(GetResourceString("MsgBoxTitle_ErrorUpdateVolume"), result.message);
                    coordinator.SetWorkerThreadFinished();
                    return;
                }
                coordinator.SetPercentageComplete(90);

                // Fill the UI
                coordinator.AddStatus(GetResourceString("ProgressDialogStatus_Loading"));
                // The collection is filled on the UI thread through Dispatcher.Invoke, which
                // blocks this worker until the fill is done.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (result.Success())
                    {
                        m_SearchResultCollection.Notify = false;

                        foreach (VolumeInfo item in vList)
                        {
                            // A volume is hidden only when one policy matches both its volume name
                            // and its management group; for example, a policy for volume A in
                            // group G1 hides A in G1 but not A in G2.
                            if (null == amList.Find(x => x.VolumeName == item.VolumeName && x.ManagementGroupName == item.ManagementGroupName))
                            {
                                m_SearchResultCollection.Add(item);
                            }
                        }
                        m_SearchResultCollection.NotifyReset();
                    }
                    else
                    {
                        string errorTitle = GetResourceString("MsgBoxTitle_ErrorUpdateVolume");
                        ShowError(errorTitle, result.message);
                    }
                }));

                coordinator.AddStatus(GetResourceString("ProgressReport_TaskComplete"));
                coordinator.SetPercentageComplete(100);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions become a status line and a log entry, and the worker is
                // still marked finished below.
                coordinator.AddStatus(ex.Message);
                Common.LogError(ex);
            }
            coordinator.SetWorkerThreadFinished();
        }

        //
        // Add selected Items
        //
        public void SelectionAddItems(List<VolumeInfo> pList)
        {
            // Each volume moves from the search results to the selection; Remove does nothing if
            // the volume was not in the results.
            pList.ForEach(x =>
                {
                    m_SelectedCollection.Add(x);
                    m_SearchResultCollection.Remove(x);
                });
        }

        //
        // Remove selected Items
        //
        public void SelectionRemoveItems(List<VolumeInfo> pList)
        {
            // The reverse move appends volumes to the end of the search results, so their earlier
            // position is not kept.
            pList.ForEach(x =>
                {
                    m_SelectedCollection.Remove(x);
                    m_SearchResultCollection.Add(x);
                });
        }

        public int GetSelectedManagementGroupIndex()
        {
            return CachedCredentials.GetSelectedManagementGroupIndex();
        }

        //
        // Load up the cached Management Group Names
        //
        private void LoadCachedManagementGroupNames()
        {
            // Rebuilds the combobox items from the credential cache, then follows the management
            // group of the last-used credentials.
            m_CachedManagementGroupNameCollection.Notify = false;
            m_CachedManagementGroupNameCollection.Clear();
            List<String> lst = CachedCredentials.CachedManagementGroupNames;
            lst.ForEach(x => m_CachedManagementGroupNameCollection.Add(x));
            m_CachedManagementGroupNameCollection.NotifyReset();
            // Assigning only when the value differs avoids a needless SelectedManagementGroup
            // notification.
            if (SelectedManagementGroup != CachedCredentials.LastUsedCredentials.ManagementGroup)
            {
                SelectedManagementGroup = CachedCredentials.LastUsedCredentials.ManagementGroup;
            }
        }

        //
        // Create an AutoMountPolicy
        //
        public bool CreateAutoMountPolicy()
        {
            // An empty selection is rejected before any credential check or API call.
            if (m_SelectedCollection.Count < 1)
            {
                ShowError(GetResourceString("MsgBoxTitle_AddPolicy"), GetResourceString("ErrorMsg_NoItemsSelected"));
                return false;
            }

            if (!VerifyCredentials(GetResourceString("MsgBoxTitle_AddPolicy")))
            {
                return false;
            }

            foreach (VolumeInfo item in m_SelectedCollection)
            {
                // One call per volume, with the chosen retention narrowed to Int16 and false as
                // the fourth argument. The loop stops at the first failure, and calls already made
                // for earlier volumes are not undone.
                if (!API.SetAutoMountPolicy(item.ManagementGroupName, item.VolumeName, System.Convert.ToInt16(RetentionCount), false, null, item.m_bIsRemoteVolume))
                {
                    ShowError(GetResourceString("MsgBoxTitle_AddPolicy"), GetResourceString("ColHeader_Volume"), item.VolumeName, "");
                    return false;
                }
            }
            return true;
        }

        //
        // Edit an AutoMountPolicy
        //
        public bool EditAutoMountPolicy()
        {
            if (m_AutoMountPolicyCollection.Count < 1)
            {
                ShowError(GetResourceString("MsgBoxTitle_EditPolicy"), GetResourceString("ErrorMsg_NoItemsSelected"));
                return false;
            }

            if (!VerifyCredentials(GetResourceString("MsgBoxTitle_EditPolicy")))
            {
                return false;
            }

            foreach (AutoMountPolicy item in m_AutoMountPolicyCollection)
            {
                // The new retention is written into each policy object before its call, and the
                // policy's own Paused flag is sent back unchanged. A failure stops the loop,
                // leaving earlier policies already updated.
                item.RetentionCount = Convert.ToInt16(RetentionCount);
                if (!API.SetAutoMountPolicy(item.ManagementGroupName, item.VolumeName, item.RetentionCount, item.Paused, null, item.m_bIsRemoteVolume))
                {
                    ShowError(GetResourceString("MsgBoxTitle_EditPolicy"), GetResourceString("MsgBoxTitle_AutoMountPolicies"),
                        item.ManagementGroupName + " - " + item.VolumeName, "");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true at once for credentials already tested. Otherwise it verifies them, caches
        /// them and returns whether the caching succeeded.
        /// </summary>
        private bool VerifyCredentials(string pMessageTitleAddOrEdit)
        {
            Credentials creds = CachedCredentials.LastUsedCredentials;
            if (null == creds)
            {
                ShowError(pMessageTitleAddOrEdit, "Last Used Credentials are NULL");
                return false;
            }

            // Verify the credentials
            if (!creds.TestedCredentials)
            {
                ReturnInfo testResult = API.VerifyCredentials(creds);
                if (!testResult.Success())
                {
                    // The message puts the failure text, a details label and the API message on
                    // separate lines.
                    string msg = string.Format("{0}\n{1}:\n{2}",
                        GetResourceString("ErrorMsg_FailedToVerifyCredentials"),
                        GetResourceString("LBL_Details"),
                        testResult.message);
                    ShowError(GetResourceString("MsgBoxTitle_CredentialVerification"), msg);
                    return false;
                }
                ReturnInfo addResult = CachedCredentials.AddOrUpdateCredentialsInCache(creds, true);
                if (!addResult.Success())
                {
                    ShowError(GetResourceString("MsgBoxTitle_ErrorWithCredentials"),
                        GetResourceString("ErrorMsg_FailedToSaveCredentials"), addResult.message);
                }
                // Dispatcher.Invoke runs the state change on the UI thread and waits for it, so
                // the group names are reloaded before this method returns.
                Application.Current.Dispatcher.Invoke(new Action(() => { OnStateChanged(null, sStateChangedCachedManagementGroups); }));
                // Credentials that pass verification but fail to cache still yield false, which
                // stops the add or edit.
                return addResult.Success();
            }
            return true;
        }
    }
}
