/*
 * Runs a step-by-step recovery wizard whose current screen is an enum value that Next and Back
 * step through, skipping NoMountedSnapshots whenever the cached list of mounted snapshots is not
 * empty. Searches run on a worker thread started through ShowProgressDialog, and their results are
 * put into UI-bound collections through the dispatcher. The user moves items between the
 * search-result list and the selected list, and selected paths are kept across any re-search.
 * Destinations start at the registry default and are made unique by name, then
 * ValidateDestinations checks free space, duplicates, mounted targets and overwrites. Entering
 * Summary copies each selected item on a worker thread and counts successes and failures.
 */
using System.Diagnostics;
using System.Linq;
using FenvoLio;
using FileSearch = FenvoLio.API.FileSearch;
using SnapshotInfo = FenvoLio.API.SnapshotInfo;
using AppManagedType = FenvoLio.API.AppManagedType;
using RalbeRo.Model;
using RalbeRo.View;
using NorlaTor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace RalbeRo.ViewModel
{
	public class RecoveryWizardViewModel : BaseViewModel
	{
		// Constants and variables
		#region Constants and Enum

		private const WizardScreens mFirstScreen = WizardScreens.Welcome;
		private const WizardScreens mLastScreen = WizardScreens.Summary;
		
		/// <summary>
		/// Navigation relies on the declared order: Next and Back use ++ and --, and the button
		/// checks use &lt; and &gt;, so reordering these members changes the wizard flow.
		/// </summary>
		public enum WizardScreens 
		{
			Welcome,
			/// <summary>
			/// Sits between Welcome and Search, so every step from Welcome passes through it, and
			/// Next or Back skip over it when mounted snapshots exist.
			/// </summary>
			NoMountedSnapshots,
			Search,
			SelectSources,
			SpecifyDestinations,
			Summary,
		}

		#endregion

		// Private variables
		#region Private Variables
		
		private int mSummarySucceeded = 0;
		/// <summary>
		/// Both counters are reset by PrepareSummaryScreen, raised once per item by FileCopyDoWork,
		/// and read on demand by SummaryMessage.
		/// </summary>
		private int mSummaryFailed = 0;
		/// <summary>
		/// Set by BaseViewModelStateChangedHandler when snapshots are mounted or unmounted; only
		/// ShowMountAdditionalSnapshots clears it, while Back only reads it.
		/// </summary>
		internal bool mMountedSnapshotsDirtyFlag;
		private long mNumberOfFilesFound = 0;

		private RelayCommand mClearCommand = null;
		private FileSearchFilter mFilter = new FileSearchFilter();
		/// <summary>
		/// Items move between this list and mSelectedCollection through SelectionAddItems and
		/// SelectionRemoveItems, so an item normally sits in one list or the other.
		/// </summary>
		private ObservableCollectionNotify<FileSearch> m_listSearchResultCollection = new ObservableCollectionNotify<FileSearch>();
		private ObservableCollectionNotify<FileSearch> mSelectedCollection = new ObservableCollectionNotify<FileSearch>();

		private string mFilterSummary;
    	
    	/// <summary>
    	/// Read once when the view model is built, and read again only when user preferences
    	/// change.
    	/// </summary>
    	private string mDefaultDestinationPath = RegistrySettings.GetDefaultRecoveryDirectory();

		// Screen related vars
		private WizardScreens mCurrentScreen = mFirstScreen;
		private RelayCommand mBackCommand = null;
		private RelayCommand mNextCommand = null;
		private RelayCommand mCancelCommand = null;

		private ObservableCollectionNotify<string> mWelcomeCollection = new ObservableCollectionNotify<string>();

		/// <summary>
		/// Filled by reference from the snapshot cache; its Count decides whether the wizard must
		/// show NoMountedSnapshots.
		/// </summary>
		private List<SnapshotInfo> mSnapshotCollection = new List<SnapshotInfo>();
		private ObservableCollectionNotify<string> mUniqueSnapshotNameCollection = new ObservableCollectionNotify<string>();
		private ObservableCollectionNotify<string> mUniqueVolumeNameCollection = new ObservableCollectionNotify<string>();
		private ObservableCollectionNotify<string> mUniqueManagementGroupNameCollection = new ObservableCollectionNotify<string>();

		private bool mFilterEnabled;
		private bool mFilterDisabled;

		/// <summary>
		/// Holds the full paths of the selected items from before a re-search, so
		/// FileSearchDoWorkRunCompleted can move the matching new results back into the selected
		/// list.
		/// </summary>
		private List<string> m_listMountMore_PreserveSelectionList = new List<string>();

		#endregion

		public RecoveryWizardViewModel()
            : base(GetResourceString("WindowTitle_FileRecoveryWizard"), "Recovery_Manager_Wizard.png")
		{
			//set the welcome screen items
			mWelcomeCollection.Add(GetResourceString("WindowTitle_RecoveryWizardFindFilesOrFolders"));
			mWelcomeCollection.Add(GetResourceString("WindowTitle_RecoveryWizardSelectFilesOrFolders"));
			mWelcomeCollection.Add(GetResourceString("WindowTitle_RecoveryWizardMountAdditionalSnapshots"));
			mWelcomeCollection.Add(GetResourceString("WindowTitle_RecoveryWizardSpecifyRecoveryDestination"));
			mWelcomeCollection.Add(GetResourceString("WindowTitle_RecoveryWizardSummary"));

			// Keeps FilterSummary and the FilterEnabled and FilterDisabled flags current whenever
			// one of the listed filter fields is edited.
			mFilter.PropertyChanged += FilterPropertyChangedHandler;
		    StateChanged += BaseViewModelStateChangedHandler;
			
			// Computed once here so the summary text and both flags are set before the first
			// filter change event.
			FilterSummary = CreateFilterSummary();
		}

		private void BaseViewModelStateChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == sStateChangedUnmounted || e.PropertyName == sStateChangedMounted)
			{
				// Reloading the cache here keeps the Count checks in Next and Back accurate after
				// a mount or unmount; the flag makes the dropdown lists refresh later.
				mMountedSnapshotsDirtyFlag = true;
                API.GetMountedSnapshotInfoFromCache(AppManagedType.All,Global.sSelectAllFilterDateStart,Global.sSelectAllFilterDateEnd,out mSnapshotCollection);
			} 
			else if (e.PropertyName == sUserPreferencesChanged)
			{
				// MakeDestinationUnique then writes the new default over every selected item's
				// destination, so edits made per item are lost.
				DefaultDestinationPath = RegistrySettings.GetDefaultRecoveryDirectory();
				MakeDestinationUnique();
			}
		}
		
		private void FilterPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			// Changes to any other filter property leave the summary as it is.
			if (e.PropertyName == "DateStartString" ||
				e.PropertyName == "DateEndString" ||
				e.PropertyName == "ManagementGroupName" ||
				e.PropertyName == "VolumeName" ||
				e.PropertyName == "SnapshotName" ||
				e.PropertyName == "Path")
			{
				FilterSummary = CreateFilterSummary();
			}
		}

		#region Methods Bound to Properties

		#region Clear Command (Search Filter)

		public RelayCommand ClearCommand
		{
			get
			{
				if (mClearCommand == null)
				{
					mClearCommand = new RelayCommand(Clear);
				}

				return mClearCommand;
			}
		}

		private void Clear()
		{
			// With all five fields set to the select-all value, CreateFilterSummary returns the
			// FilterNone text and disables the filter flags; File and Path are not touched.
			Filter.DateStartString = Global.sSelectAllFilter;
			Filter.DateEndString = Global.sSelectAllFilter;
			Filter.ManagementGroupName = Global.sSelectAllFilter;
			Filter.VolumeName = Global.sSelectAllFilter;
			Filter.SnapshotName = Global.sSelectAllFilter;
		}

		#endregion




		#endregion /// Methods Bound to Properties

		#region public methods
		/// <summary>
		/// Notifications are switched off during the loop, and one reset is raised at the end, so
		/// bound lists redraw once rather than once per item.
		/// </summary>
		public void SelectionAddItems(List<FileSearch> pList)
		{
			mSelectedCollection.Notify = false;
			m_listSearchResultCollection.Notify = false;

			pList.ForEach(x => 
				{
					mSelectedCollection.Add(x);
					m_listSearchResultCollection.Remove(x);
				});
            
			mSelectedCollection.NotifyReset();
			m_listSearchResultCollection.NotifyReset();
		}

		/// <summary>
		/// Returned items are appended to the end of the search results rather than put back at
		/// their old position.
		/// </summary>
		public void SelectionRemoveItems(List<FileSearch> pList)
		{
			mSelectedCollection.Notify = false;
			m_listSearchResultCollection.Notify = false;

			pList.ForEach(x => 
				{
                    mSelectedCollection.Remove(x);
					m_listSearchResultCollection.Add(x);
				});
			
			mSelectedCollection.NotifyReset();
			m_listSearchResultCollection.NotifyReset();
		}

		#endregion

		#region Properties

		public string DefaultDestinationPath
		{
			get
			{
				return mDefaultDestinationPath;
			}
			set
			{
				mDefaultDestinationPath = value;
				OnPropertyChanged("DefaultDestinationPath");
			}
		}
		
		public long NumberOfFilesFound
		{
			get
			{
				return mNumberOfFilesFound;
			}
			set
			{
				mNumberOfFilesFound = value;
				OnPropertyChanged("NumberOfFilesFound");
			}
		}

		public string SummaryMessage
		{
			get
			{
				// {0} is the total and appears twice; for example, with 5 selected, 3 succeeded
				// and 1 failed, this gives "Succeeded: 3/5    Failed: 1/5", using the resource
				// labels.
				string message = string.Format("{1}: {2}/{0}    {3}: {4}/{0}",
													mSelectedCollection.Count,
													GetResourceString("TaskResult_Succeeded"),
													mSummarySucceeded,
													GetResourceString("TaskResult_Failed"),
													mSummaryFailed);

				return message;
			}
		}

		/// <summary>
		/// SummaryMessage has no backing field, so raising this change is the only way bindings
		/// pick up new counter values.
		/// </summary>
		private void UpdateSummaryMessage()
        {
            OnPropertyChanged("SummaryMessage");
		}

		public ObservableCollectionNotify<string> WelcomeItems
		{
			get
			{
				return this.mWelcomeCollection;
			}
		}

		public FileSearchFilter Filter
		{
			get
			{
				return this.mFilter;
			}
		}

		public ObservableCollectionNotify<FileSearch> SearchResultItems
		{
			get
			{
				return this.m_listSearchResultCollection;
			}
		}

		public ObservableCollectionNotify<FileSearch> SelectedItems
		{
			get
			{
				return this.mSelectedCollection;
			}
		}

#region Screen Related Vars

		public WizardScreens FirstScreen
		{
			get
			{
				return mFirstScreen;
			}
		}

		public WizardScreens CurrentScreen
		{
			get
			{
				return this.mCurrentScreen;
			}
		}

		public WizardScreens LastScreen
		{
			get
			{
				return mLastScreen;
			}
		}
#endregion



		public ObservableCollection<string> UniqueSnapshotNames
		{
			get
			{
				return mUniqueSnapshotNameCollection;
			}
		}

		public ObservableCollection<string> UniqueVolumeNames
		{
			get
			{
				return mUniqueVolumeNameCollection;
			}
		}

		public ObservableCollection<string> UniqueManagementGroupNames
		{
			get
			{
				return mUniqueManagementGroupNameCollection;
			}
		}

		public string FilterSummary
		{
			get
			{
				return mFilterSummary;
			}
			set
			{
				mFilterSummary = value;
				OnPropertyChanged("FilterSummary");
			}
		}
		
		/// <summary>
		/// Each field not set to select-all adds "Label: value &amp; ", and the loose " &amp;" is
		/// then trimmed from both ends; for example, Volume V1 and Snapshot S2 give "Volume: V1
		/// &amp; Snapshot: S2 &amp; ", which becomes "Volume: V1 &amp; Snapshot: S2".
		/// </summary>
		private string CreateFilterSummary()
		{
			string typeSummary = GetResourceString("FilterNone");

			if ((Filter.DateStartString == Global.sSelectAllFilter) &&
				(Filter.DateEndString == Global.sSelectAllFilter) &&
				(Filter.ManagementGroupName == Global.sSelectAllFilter) &&
				(Filter.VolumeName == Global.sSelectAllFilter) &&
				(Filter.SnapshotName == Global.sSelectAllFilter))
			{
				// The two flags are always set as opposites, one for each state of the filter.
				FilterEnabled = false;
				FilterDisabled = true;
			}
			else
			{
				FilterEnabled = true;
				FilterDisabled = false;
				
				typeSummary = Filter.DateStartString == Global.sSelectAllFilter
                  						? string.Empty
                  						: GetResourceString("DateStart") + ": " + Filter.DateStartString + " & ";
				typeSummary += Filter.DateEndString == Global.sSelectAllFilter 
                  						? string.Empty 
                  						: GetResourceString("DateEnd") + ": " + Filter.DateEndString + " & ";
				typeSummary += Filter.ManagementGroupName == Global.sSelectAllFilter 
                  						? string.Empty 
                  						: GetResourceString("ColHeader_ManagementGroup") + ": " + Filter.ManagementGroupName + " & ";
				typeSummary += Filter.VolumeName == Global.sSelectAllFilter
                  						? string.Empty
					                      	: GetResourceString("ColHeader_Volume") + ": " + Filter.VolumeName + " & ";
				typeSummary += Filter.SnapshotName == Global.sSelectAllFilter
                  						? string.Empty
					                      	: GetResourceString("Snapshot") + ": " + Filter.SnapshotName + " & ";
				// TrimStart and TrimEnd remove any run of space and '&' characters from each end,
				// not just the exact " & " text.
				typeSummary = typeSummary.TrimStart(" &".ToCharArray()).TrimEnd(" &".ToCharArray());
			}

			return typeSummary;
		}
		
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
#endregion /// Properties

		#region Button Enabling and Command Methods

		#region Screen functions

		/// <summary>
		/// Back is available on every screen after Welcome, including Summary.
		/// </summary>
		public bool EnableBackButton()
		{
			if (mCurrentScreen > WizardScreens.Welcome)
				return true;
			return false;
		}
		
		/// <summary>
		/// Next is disabled on NoMountedSnapshots, so the user must use Back or mount snapshots
		/// first, and also on Summary, which is the last screen.
		/// </summary>
		public bool EnableNextButton()
		{
			if(mCurrentScreen == WizardScreens.NoMountedSnapshots)
            {
                return false;
            }
			if (mCurrentScreen < WizardScreens.Summary)
				return true;
			return false;
		}

		/// <summary>
		/// Cancel is offered only once the user is past the start, or past the screen that has no
		/// snapshots to offer.
		/// </summary>
		public bool EnableCancelButton()
		{
			if ((mCurrentScreen == WizardScreens.Welcome)
                    || mCurrentScreen == WizardScreens.NoMountedSnapshots)
				return false;
			return true;
		}

		public bool IsLastScreen()
		{
			if (mCurrentScreen == WizardScreens.Summary)
				return true;
			return false;
		}

		public RelayCommand BackCommand
		{
			get
			{
				if (mBackCommand == null)
				{
					mBackCommand = new RelayCommand(Back);
				}
				return mBackCommand;
			}
		}

		public RelayCommand NextCommand
		{
			get
			{
				if (mNextCommand == null)
				{
					mNextCommand = new RelayCommand(Next);
				}
				return mNextCommand;
			}
		}

		public RelayCommand CancelCommand
		{
			get
			{
				if (mCancelCommand == null)
				{
					mCancelCommand = new RelayCommand(Cancel);
				}
				return mCancelCommand;
			}
		}

		/// <summary>
		/// For example, from Search the index drops to NoMountedSnapshots, and because snapshots
		/// exist it drops again to Welcome; if the cached list is empty, the screen is forced to
		/// NoMountedSnapshots.
		/// </summary>
		private void Back()
		{
			if (mCurrentScreen <= mFirstScreen)
				return;

			mCurrentScreen--;

			// The cache is read again only while the list is empty; a list that is not empty is
			// used as it is.
			if (mCurrentScreen != WizardScreens.Welcome && mSnapshotCollection.Count < 1)
			{
				CheckMountSnapshotAndSetCurrentScreen();
			}

            // Skips the empty-snapshot screen when moving backward, mirroring the forward skip in
            // Next.
            if (mCurrentScreen == WizardScreens.NoMountedSnapshots && mSnapshotCollection.Count > 0)
            {
                mCurrentScreen--;
            }
			
			OnPropertyChanged("CurrentScreen");
			
			// Because the flag is not cleared here, every Back step refreshes the dropdowns until
			// ShowMountAdditionalSnapshots clears it.
			if (mMountedSnapshotsDirtyFlag)
			{
				UpdateUniqueNamesCollections();
			}

			switch (mCurrentScreen)
			{
				case WizardScreens.Search:
					// Unlike Next, this does not reset the filter, so returning to Search keeps
					// the user's choices.
					UpdateUniqueNamesCollections();
					break;

				case WizardScreens.SelectSources:
					break;

				case WizardScreens.SpecifyDestinations:
					break;

				case WizardScreens.Summary:
					break;

				case WizardScreens.Welcome:
					break;
                case WizardScreens.NoMountedSnapshots:
                    break;
			}
		}	

		/// <summary>
		/// For example, Welcome goes to NoMountedSnapshots and then straight to Search when
		/// snapshots exist; with none mounted, CheckMountSnapshotAndSetCurrentScreen leaves the
		/// wizard on NoMountedSnapshots.
		/// </summary>
		private void Next()
		{
			if (mCurrentScreen >= this.LastScreen)
				return;

			this.mCurrentScreen++;

			// This runs on every forward step while the list is empty, so a step from any screen
			// can land on NoMountedSnapshots.
			if (mSnapshotCollection.Count < 1)
			{
				CheckMountSnapshotAndSetCurrentScreen();
			}

            if (mCurrentScreen == WizardScreens.NoMountedSnapshots && mSnapshotCollection.Count > 0)
            {
                mCurrentScreen++;
            }

			switch (mCurrentScreen)
			{
				case WizardScreens.Search:
					UpdateUniqueNamesCollections();
					// Each forward entry into Search starts from a reset filter.
					mFilter.Reset();
					break;

				case WizardScreens.SelectSources:
					// Both lists are emptied here, and DoFileSearch fills them after the screen
					// change.
					m_listSearchResultCollection.Clear();
					mSelectedCollection.Clear();
					break;

				case WizardScreens.SpecifyDestinations:
					// Every selected item gets the default destination again each time this screen
					// is entered going forward.
					MakeDestinationUnique();
					break;

				case WizardScreens.Summary:
					PrepareSummaryScreen();
					break;

				case WizardScreens.Welcome:
					break;
                case WizardScreens.NoMountedSnapshots:
                    break;
			}

			// The screen change is raised before the long-running work starts, so the new screen
			// is shown behind the progress dialog.
			OnPropertyChanged("CurrentScreen");

			// The search and the copy run only after the screen state is set up, because both use
			// state that the earlier switch prepares.
			switch (mCurrentScreen)
			{
				case WizardScreens.SelectSources:
					DoFileSearch();
					break;
				case WizardScreens.Summary:
					DoFileCopy();
					break;
			}
		}

		/// <summary>
		/// Only the screen and the five lists are reset; the filter, the snapshot list and the
		/// summary counters keep their values.
		/// </summary>
		private void Cancel()
		{
			mCurrentScreen = mFirstScreen;
			m_listSearchResultCollection.Clear();
			mSelectedCollection.Clear();
			mUniqueSnapshotNameCollection.Clear();
			mUniqueManagementGroupNameCollection.Clear();
			mUniqueVolumeNameCollection.Clear();

			OnPropertyChanged("CurrentScreen");
		}

		/// <summary>
		/// Mounting or unmounting inside the modal dialog raises state changes that set
		/// mMountedSnapshotsDirtyFlag, and that flag then drives the refresh and re-search below.
		/// </summary>
		public void ShowMountAdditionalSnapshots()
		{
			ManageSnapshotsAvailableView msaView = new ManageSnapshotsAvailableView();
            // Credentials are refreshed and the cached-groups change is broadcast before the
            // dialog opens, so it shows current management groups.
            CachedCredentials.Refresh();
            OnStateChanged(null, sStateChangedCachedManagementGroups);
			new OkCancelDialog(getCurrentParentWindow(), 
			                   GetResourceString("WindowTitle_AvailableSnapshots"),
			                   msaView,false){SizeToContent = SizeToContent.Manual,Height=450,Width=750}.ShowDialog();

			if (mMountedSnapshotsDirtyFlag)
            {
                mMountedSnapshotsDirtyFlag = false;
				UpdateUniqueNamesCollections();

				// DoFileSearch records the current selection before clearing, so items the user
				// had picked stay selected after the re-search.
				DoFileSearch();
			}
		}

		private void RedirectToShowMountAdditionalSnapshots()
		{
			MainWindowViewModel mainWindowViewModel = new MainWindowViewModel();
			mainWindowViewModel.Show(new ManageSnapshotsViewModel().DisplayName);
		}

		/// <summary>
		/// Clears the counters and the result text of each item before DoFileCopy fills them again.
		/// </summary>
		private void PrepareSummaryScreen()
		{
			mSummarySucceeded = 0;
			mSummaryFailed = 0;

			UpdateSummaryMessage();
			mSelectedCollection.Notify = false;
			
			foreach (FileSearch file in mSelectedCollection)
			{
				file.Summary = "";
			}

			mSelectedCollection.NotifyReset();
		}

		#endregion

		#endregion

		#region Search Methods
		
		private void DoFileSearch()
		{
            // The paths must be captured before the clears below, because the selected list is
            // emptied before the search.
            m_listMountMore_PreserveSelectionList.Clear();
            foreach (var selectedItem in SelectedItems)
            {
                m_listMountMore_PreserveSelectionList.Add(selectedItem.FullPath);
            }

			m_listSearchResultCollection.Clear();
			mSelectedCollection.Clear();
			NumberOfFilesFound = this.m_listSearchResultCollection.Count;
			
			string title = GetResourceString("WindowTitle_SearchingForFiles");
			// Work is done by FileSearchDoWorkThread on a separate thread, with the progress
			// coordinator passed as its argument.
			ShowProgressDialog(title,false, new ParameterizedThreadStart(FileSearchDoWorkThread),"Wizard-FileSearch");
			
			// Reads the count again once ShowProgressDialog returns, having set it to zero before
			// the search.
			this.NumberOfFilesFound = this.m_listSearchResultCollection.Count;
		}

		/// <summary>
		/// Runs on a worker thread, so every change to a bound collection goes through the
		/// dispatcher, and the coordinator must always be marked finished.
		/// </summary>
		private void FileSearchDoWorkThread(object pCoordinator)
		{
			ProgressStatusCoordinator mCoordinator = pCoordinator as ProgressStatusCoordinator;
			mCoordinator.AddStatus(GetResourceString("ProgressReport_WizardRecoveryView_Searching"));

			List<FileSearch> list = new List<FileSearch>();

			Common.LogMessage("Starting search");
			Common.LogMemoryStats("Before File Search");
			ReturnInfo result = new ReturnInfo();
			try
			{
				// The filter values are passed in, and the result list is filled by reference.
				result = API.SearchFile(mFilter.ManagementGroupName,mFilter.File,mFilter.VolumeName,mFilter.SnapshotName,mFilter.DateStart,mFilter.DateEnd,true,ref mCoordinator,ref list,0,90);
				
				// Partial results from reachable devices are treated as success and shown instead
				// of reported as an error.
				if(result.code == ReturnInfo.Code.SOME_DEVICES_NOT_ACCESSIBLE)
				{
				    result.Reset();
				}
			}
			catch (Exception error)
			{
                // On an exception the coordinator is finished and the method returns, which leaves
                // both lists empty from DoFileSearch and the preserved selection not restored.
                Common.LogError(error);
                mCoordinator.AddStatus(error.Message);
                mCoordinator.SetPercentageComplete(100);
				mCoordinator.SetWorkerThreadFinished();
				return;
			}

			// The registry setting decides whether items that lie inside a found folder are
			// dropped from the results.
			if (RegistrySettings.GetEliminateFolderDuplicates())
			{
				mCoordinator.AddStatus(GetResourceString("ProgressReport_Search_EliminateFolderDuplicates"));
				list = EliminateFolderDuplicates(list);
			}

			Common.LogMemoryStats("After File Search");
			Common.LogMessage("Search returned - found: " + list.Count.ToString());

			mCoordinator.SetPercentageComplete(90);
		    mCoordinator.AddStatus(string.Format(GetResourceString("ProgressReport_Search_FileFolderCnt"),list.Count));
			mCoordinator.AddStatus(GetResourceString("ProgressDialogStatus_Loading"));
			
			// Dispatcher.Invoke is synchronous, so the result list is fully filled on the UI
			// thread before the worker carries on; on failure the list stays empty and the error
			// is shown.
			Application.Current.Dispatcher.Invoke((Action)delegate { 
				m_listSearchResultCollection.Notify = false;
				m_listSearchResultCollection.Clear();
				
				if (result.Success())
				{
					foreach (FileSearch file in list)
					{
						m_listSearchResultCollection.Add(file); 
					}
				}
				else
				{
                    ShowError(GetResourceString("MsgBoxTitle_Searching"),result.message);
                    mCoordinator.AddStatus(result.message);
                }
				
				m_listSearchResultCollection.NotifyReset();
			});
			
			
						
			// Runs on the worker thread after the dispatcher call returns, so it sees the filled
			// result list.
			FileSearchDoWorkRunCompleted();
			
			mCoordinator.AddStatus(GetResourceString("ProgressReport_TaskComplete"));
            mCoordinator.SetPercentageComplete(100);
            mCoordinator.SetWorkerThreadFinished();
		}

		private void FileSearchDoWorkRunCompleted()
		{
			// Nothing needs restoring if there was no earlier selection or the new search found
			// nothing.
			if (m_listMountMore_PreserveSelectionList.Count() < 1 || m_listSearchResultCollection.Count < 1)
			{
				return;
			}

            // Items match on FullPath, so a preserved item returns only if the new search finds
            // the same path.
            var searchResult =  from item in m_listSearchResultCollection
                                where m_listMountMore_PreserveSelectionList.Contains(item.FullPath)
                                select item;

		    var restoreList = searchResult.ToList();
			if(restoreList.Count() < 1)
			{
				return;
			}

			Application.Current.Dispatcher.Invoke((Action)delegate
			{
				m_listSearchResultCollection.Notify = false;
				mSelectedCollection.Notify = false;

				foreach (var restoredItem in restoreList)
				{
					m_listSearchResultCollection.Remove(restoredItem);
					mSelectedCollection.Add(restoredItem);
				}

				m_listSearchResultCollection.NotifyReset();
				mSelectedCollection.NotifyReset();
			});

			// The list is cleared only when something was restored; otherwise the next
			// DoFileSearch clears it before capturing again.
			m_listMountMore_PreserveSelectionList.Clear();
		}

		#endregion

		#region Recover Methods

		private void DoFileCopy()
		{
			// With nothing selected no copy runs, and the summary stays at 0/0.
			if (mSelectedCollection.Count < 1)
				return;

			string title = GetResourceString("WindowTitle_RecoverFilesAndFolders");
			// The true argument, unlike the search call, lines up with the cancel check inside
			// FileCopyDoWork.
			ShowProgressDialog(title, true ,new ParameterizedThreadStart(FileCopyDoWork),"Wizard-FileCopy");
		}

		private void FileCopyDoWork(object pCoordinator)
		{
			ProgressStatusCoordinator mCoordinator = pCoordinator as ProgressStatusCoordinator;
			Thread.Sleep(1000);

			int fileCount = 0;

			Common.LogMemoryStats("Before file recovery");
			try
			{
				foreach (FileSearch fileToCheck in mSelectedCollection)
				{
					// Cancellation is checked only between items, so an item already being copied
					// runs to completion.
					if (mCoordinator.IsCancelSet())
					{
						break;
					}

					string progressMsg = String.Format(GetResourceString("ProgressReport0of1c2"),
                                                    GetResourceString("ProgressReport_WizardRecoveryView_Copying"), 
                                                    ++fileCount, 
                                                    mSelectedCollection.Count, 
                                                    fileToCheck.Name);
					mCoordinator.AddStatus(progressMsg);

					// An exact, case-sensitive string match of SourcePath and DestinationPath
					// counts as a failure without any copy being attempted.
					ReturnInfo result = new ReturnInfo();

					// Check if source and destination are the same
					if (fileToCheck.SourcePath == fileToCheck.DestinationPath)
					{
                        result.code = ReturnInfo.Code.Failed;
						result.message = GetResourceString("ErrorMsg_FileCopySameSourceDestPath");
					}
					else if (!fileToCheck.IsFolder)
                    {
                        result = CopyFiles(fileToCheck);
					}
					else
                    {
                        result = CopyFolders(fileToCheck);
					}

					if (result.Success())
					{
						// On success the copy method's message is replaced with the success text;
						// on failure its error message is kept for the item's Summary.
						result.message = GetResourceString("TaskResult_RecoverySuccess");
					}
					
					fileToCheck.Summary = result.message;

					if (result.Success())
					{
						mSummarySucceeded++;
					}
					else
					{
						mSummaryFailed++;
					}

					Application.Current.Dispatcher.Invoke((Action)(() =>
					{
					    UpdateSummaryMessage();
					}));
					
					// Integer division rounds down; for example, item 3 of 8 reports 300/8 = 37
					// percent.
					mCoordinator.SetPercentageComplete((fileCount*100)/mSelectedCollection.Count);
				}

				mCoordinator.AddStatus(GetResourceString("ProgressReport_TaskComplete"));
			}
			catch (Exception file_recovery_error)
			{
				// An exception that escapes a copy method ends the loop, and the remaining items
				// are counted neither as succeeded nor as failed.
				mCoordinator.AddStatus(file_recovery_error.Message);
				Common.LogError(file_recovery_error);
			}

			Common.LogMemoryStats("After file recovery");
			mCoordinator.SetWorkerThreadFinished();
		}

		#endregion	

		#region Validation Methods

		/// <summary>
		/// The checks run in order: free space, duplicate name and destination pairs, destinations
		/// inside mounted snapshots, then overwrite confirmation; the first failure returns false.
		/// </summary>
		public Boolean ValidateDestinations()
		{
            // The wait cursor covers the size calculation, which walks every source item.
            Mouse.OverrideCursor = Cursors.Wait;
            if(!VerifyEnoughSpaceRecovery())
            {
                Mouse.OverrideCursor = null;
                return false;
            }
           
			// KeyValuePair equality compares both strings with case; for example, two items named
			// a.txt going to C:\R give 2 pairs but 1 distinct pair, which fails the check.
			var nameDestinationPairs = from item in mSelectedCollection
													select new KeyValuePair<string, string>(item.Name, item.DestinationPath);
			var distinctPaths = nameDestinationPairs.Distinct();
			Mouse.OverrideCursor = null;

			// Make sure each destination path coresponds to a unique file
			if (nameDestinationPairs.Count() != distinctPaths.Count())
			{
                // Groups by name alone, so the list covers every name shared by more than one
                // item, whatever its destination.
                var matchingFiles = from item in mSelectedCollection
                                    group item.FullPath by item.Name
                                        into fileGroup
                                        select fileGroup;
			    var files = from item in matchingFiles
                           where item.Count() > 1
                           select item.Key;

                string errorNames = "";
                files.ToList().ForEach(x => errorNames += x + "\n");
                string message = string.Format("{0}\n\n{1}\n{2}", GetResourceString("ErrorMsg_FileAndDestMustBeUnique"),
					                               GetResourceString("ErrorMsg_ChangeDestinationPathDuplicateFiles"),
                                                   errorNames);

                ShowError(GetResourceString("MsgBoxTitle_SpecifyRecoveryDestination"),message);
				return false;
			}

			// Preload the Mounted snapshots (Write)
            List<SnapshotInfo> mountedSnapshots = new List<SnapshotInfo>();
            // The snapshot list is read into its own local copy here, so the wizard's shared
            // mSnapshotCollection is left as it is.
            API.GetMountedSnapshotInfoFromCache(AppManagedType.All,Global.sSelectAllFilterDateStart,Global.sSelectAllFilterDateEnd,out mountedSnapshots);

		    string errorStr = "";
			//make sure the files are not being restored to a mounted dir
			foreach (FileSearch item in mSelectedCollection)
            {
                // A destination fails if it lies inside any mount path; for example, mount
                // E:\Snap1\ holds destination E:\Snap1\out but not E:\Snap10.
                if (mountedSnapshots.FindIndex(s => Common.IsPathInFolder(item.DestinationPath, s.MountPath)) > -1)
				{
				    errorStr += item.Name + "\n";
				}
			}

		    if (!String.IsNullOrEmpty(errorStr))
		    {
		        ShowError(GetResourceString("MsgBoxTitle_SpecifyRecoveryDestination"),GetResourceString("ErrorMsg_DestMustNotBeOnMountedSnapshots"));
                return false;
		    }

            //Compile a list of files that will be overwritten if they exist
            List<string> existingFileList = new List<string>();
		    foreach (FileSearch item in mSelectedCollection)
		    {
		        // The target checked is the destination folder plus the item name, which is the
		        // same path CopyFiles writes to.
		        string itemToCheck = Path.Combine(item.DestinationPath, item.Name);
                bool exists = item.IsFolder ? Directory.Exists(itemToCheck) : File.Exists(itemToCheck);
		        if (exists)
		        {
		            existingFileList.Add(itemToCheck);
		        }

		    }

            //ask the user if they wish to continue recovery with overwrite
            if (existingFileList.Count > 0)
            {
                var myMessageList = new MessageList(GetResourceString("WindowTitle_Overwrite"), GetResourceString("LBL_OverwriteMessageWarning"), GetResourceString("LBL_ContinueToOverwrite"), existingFileList);
                myMessageList.SizeToContent = SizeToContent.Manual;
                myMessageList.Height = 400;
                myMessageList.Width = 600;
                myMessageList.ShowDialog();
                // DialogResult is nullable, so both an explicit refusal and closing the dialog
                // without a choice stop the recovery.
                if (myMessageList.DialogResult == false || !myMessageList.DialogResult.HasValue)
                {
                    return false;
                }
            }

			return true;
		}

        private bool VerifyEnoughSpaceRecovery()
        {
            // Free space must exceed, not just equal, the total size needed on each destination
            // key.
            Dictionary<string, long> sizeRequirementDict = GetDestinationDriveSizeRequired();
            long freeDriveSpace = 0;

            foreach(KeyValuePair<string, long> keyValuePair in sizeRequirementDict)
            {
                try
                {
                    // Any failure to read free space stops validation, showing the exception
                    // message and logging its stack trace.
                    freeDriveSpace = EVLATROUtils.GetAvailableFreeSpace(keyValuePair.Key);
                    if(freeDriveSpace <= keyValuePair.Value)
                    {
                        ShowError(GetResourceString("MsgBoxTitle_ErrorSpaceRequired"),string.Format(GetResourceString("ErrorMsg_SpaceRequired"), keyValuePair.Key));
                        return false;                        
                    }
                }
                catch(Exception e)
                {
                    ShowError(GetResourceString("MsgBoxTitle_ErrorSpaceRequired"), e.Message);
                    Common.LogMessage(e.StackTrace);
                    return false;
                }
            }

            return true;
        }

        private Dictionary<string, long> GetDestinationDriveSizeRequired()
        {
            string driveLetter = string.Empty;
            Dictionary<string,long> fileSizeDict = new Dictionary<string,long>();

            foreach(FileSearch fS in mSelectedCollection)
            {
                // A local destination is keyed by its first two characters, such as "C:", so all
                // items going to one drive are totalled together.
                driveLetter = fS.DestinationPath.Substring(0,2);

                // A destination starting with \\ is keyed by its whole path instead, so each UNC
                // folder is checked on its own.
                if (driveLetter != @"\\")              
                {
                    if (!fileSizeDict.Keys.Contains(driveLetter))
                    {
                        // Sizes come from the source item, because the destination copy does not
                        // exist yet.
                        fileSizeDict.Add(driveLetter, Common.GetSourceDirectoryOrFileSize(fS.FullPath, fS.IsFolder));
                    }
                    else
                    {
                        fileSizeDict[driveLetter] = fileSizeDict[driveLetter] + Common.GetSourceDirectoryOrFileSize(fS.FullPath, fS.IsFolder);
                    }
                }
                else
                {                    
                    if (!fileSizeDict.Keys.Contains(fS.DestinationPath))
                    {                        
                        fileSizeDict.Add(fS.DestinationPath, Common.GetSourceDirectoryOrFileSize(fS.FullPath, fS.IsFolder));
                    }
                    else
                    {
                        fileSizeDict[fS.DestinationPath] = fileSizeDict[fS.DestinationPath] + Common.GetSourceDirectoryOrFileSize(fS.FullPath, fS.IsFolder);
                    }
                }
            }

            return fileSizeDict;
        }

		/// <summary>
		/// Every item is first reset to the default destination; then each name shared by several
		/// items, ignoring case, gets its own numbered subfolder.
		/// </summary>
		public void MakeDestinationUnique()
		{
			foreach (FileSearch file in mSelectedCollection)
			{
				file.DestinationPath = DefaultDestinationPath;
			}

            // Names are lowercased so that names differing only in case, which the file system
            // treats as one, still collide.
            var nameDestinationPairs = from item in mSelectedCollection
                                     select new KeyValuePair<string, string>(item.Name.ToLower(), item.DestinationPath);
			var distinctPaths = nameDestinationPairs.Distinct();

			// Make sure each destination path coresponds to a unique file
			if (nameDestinationPairs.Count() != distinctPaths.Count())
			{
                var matchingFiles = from item in mSelectedCollection
                                    group item.FullPath by item.Name.ToLower()
                                        into fileGroup
                                        select fileGroup;
				var files = from item in matchingFiles
                           where item.Count() > 1
                           select item.Key;

				// Every item carrying a repeated name is moved, including the first; for example,
				// two Report.doc items under C:\R become C:\R\Reportdoc1 and C:\R\Reportdoc2.
				int number = 0;
				foreach(var file in files.ToList())
				{
                    // The counter restarts for each repeated name, so different names each begin
                    // their numbering at 1.
                    number = 0;
					foreach (FileSearch item in mSelectedCollection)
					{
					    if (item.Name.Equals(file, StringComparison.InvariantCultureIgnoreCase))
						{
							item.DestinationPath = item.DestinationPath + @"\" + item.Name.Replace(".", "") + ++number;
						}
					}
				}
			}
			// One reset is raised after all destinations are edited, since the edits were made on
			// items and not on the list itself.
			mSelectedCollection.NotifyReset();
		}

		/// <summary>
		/// Does not raise the CurrentScreen change; Next and Back raise it after calling this.
		/// </summary>
		public void CheckMountSnapshotAndSetCurrentScreen()
		{
			Mouse.OverrideCursor = Cursors.Wait;
            API.GetMountedSnapshotInfoFromCache(AppManagedType.All,
				                                   Global.sSelectAllFilterDateStart,
				                                   Global.sSelectAllFilterDateEnd,
				                                   out mSnapshotCollection			
                );
            Mouse.OverrideCursor = null;
			
			// A list that is not empty leaves the screen index as the caller set it.
			if (mSnapshotCollection.Count == 0)
			{
				mCurrentScreen = WizardScreens.NoMountedSnapshots;
			}
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// Reads the snapshot cache again and rebuilds the three filter dropdowns as sorted
		/// distinct values, each headed by the select-all entry.
		/// </summary>
		internal void UpdateUniqueNamesCollections()
		{
			API.GetMountedSnapshotInfoFromCache(AppManagedType.All,
				                                   Global.sSelectAllFilterDateStart,
				                                   Global.sSelectAllFilterDateEnd,
				                                   out mSnapshotCollection);
			
			// Grouping by the value itself with orderby gives each name once, in sorted order.
			var uniqueSnapshotNameGroups = from item in mSnapshotCollection
			                               group item.SnapshotName by item.SnapshotName
			                               into uniqueGroup
			                               orderby uniqueGroup.Key
			                               select uniqueGroup;
			var uniqueSnapshotNames = from uniqueGroup in uniqueSnapshotNameGroups
			                          select uniqueGroup.Key;

			var uniqueVolumeNameGroups = from item in mSnapshotCollection
			                             group item.VolumeName by item.VolumeName
			                             into uniqueGroup
			                             orderby uniqueGroup.Key
			                             select uniqueGroup;
			var uniqueVolumeNames = from uniqueGroup in uniqueVolumeNameGroups
			                        select uniqueGroup.Key;

			var uniqueManagementGroupNameGroups = from item in mSnapshotCollection
			                                      group item.ManagementGroupName by item.ManagementGroupName
			                                      into uniqueGroup
			                                      orderby uniqueGroup.Key
			                                      select uniqueGroup;
			var uniqueManagementGroupNames = from uniqueGroup in uniqueManagementGroupNameGroups
			                                 select uniqueGroup.Key;

			// Notifications are switched off so that the clear and the refill produce one reset
			// per list.
			mUniqueSnapshotNameCollection.Notify = false;
			mUniqueVolumeNameCollection.Notify = false;
			mUniqueManagementGroupNameCollection.Notify = false;

			mUniqueSnapshotNameCollection.Clear();
			mUniqueVolumeNameCollection.Clear();
			mUniqueManagementGroupNameCollection.Clear();

			// The select-all entry goes first so it sits above the sorted names and matches the
			// value Clear and the filter summary test for.
			mUniqueSnapshotNameCollection.Add(Global.sSelectAllFilter);
			mUniqueVolumeNameCollection.Add(Global.sSelectAllFilter);
			mUniqueManagementGroupNameCollection.Add(Global.sSelectAllFilter);
			uniqueSnapshotNames.ToList().ForEach(x => mUniqueSnapshotNameCollection.Add(x));
			uniqueVolumeNames.ToList().ForEach(x => mUniqueVolumeNameCollection.Add(x));
			uniqueManagementGroupNames.ToList().ForEach(x => mUniqueManagementGroupNameCollection.Add(x));

			mUniqueSnapshotNameCollection.NotifyReset();
			mUniqueVolumeNameCollection.NotifyReset();
			mUniqueManagementGroupNameCollection.NotifyReset();
		}

		/// <summary>
		/// Drops any item lying strictly inside a folder that is also in the results; for example,
		/// folder C:\A removes C:\A\b.txt but keeps C:\AB\c.txt and C:\A itself.
		/// </summary>
		private static List<FileSearch> EliminateFolderDuplicates(List<FileSearch> pList)
		{
			List<FileSearch> list = new List<FileSearch>();

			if (pList != null)
			{
				bool found = false;
                // Only folders can contain other results, so each item is compared with the
                // folders alone.
                var folders = pList.FindAll(x=>x.IsFolder);
				string string_to_look_for;
				string string_to_process;

				foreach (var item in pList)
				{
					try
					{
						found = false;
                        foreach (FileSearch folders_item in folders)
						{
						    string_to_look_for = folders_item.FullPath;
							string_to_process = item.FullPath;
							
							// Skips comparing a folder with itself, so the containing folder stays
							// in the output.
							if (string_to_process.CompareTo(string_to_look_for) != 0)
							{
								// Adding the separator keeps a sibling that shares the same
								// prefix, such as C:\AB beside C:\A, from being taken for a child.
								string_to_look_for += Path.DirectorySeparatorChar;
								if (string_to_process.IndexOf(string_to_look_for) == 0)
								{
									found = true;
									break;
								}
							}
						}

						if (found == false)
						{
							list.Add(item);
						}
					}
					catch (Exception error)
					{
						// An item that throws during the comparison is logged and left out of the
						// output list.
						Common.LogError(error);
                    }
				}
            }

			return list;
		}
		
		/// <summary>
		/// Source and destination are built by joining each folder with the item name; a null item
		/// returns an untouched ReturnInfo.
		/// </summary>
		private static ReturnInfo CopyFiles(FileSearch pFileSearch)
		{
			ReturnInfo result = new ReturnInfo();

			if(pFileSearch!=null)
			{
				try
				{
					string destPath = pFileSearch.DestinationPath + Path.DirectorySeparatorChar + pFileSearch.Name;
                    string sourcePath = pFileSearch.SourcePath + Path.DirectorySeparatorChar + pFileSearch.Name;
					// The destination folder is created when missing, and a failure to create it
					// is reported separately from copy errors.
					if (Directory.Exists(pFileSearch.DestinationPath) == false)
					{
						try
						{
                            Directory.CreateDirectory(pFileSearch.DestinationPath);
						}
						catch (Exception create_dest_path_error)
						{
                            Common.LogError(create_dest_path_error);
                            result.code = ReturnInfo.Code.Exception;
							result.message = GetResourceString("ErrorMsg_UnexpectedError") + "\n" + create_dest_path_error.Message;
							return result;
						}
					}
                    // Overwrite is allowed, matching the overwrite confirmation that
                    // ValidateDestinations gets from the user.
                    File.Copy(sourcePath, destPath, true);
				}
				catch (Exception error)
				{
					Common.LogError(error);
                    result.code = ReturnInfo.Code.Exception;
					result.message = GetResourceString("ErrorMsg_UnexpectedError") + "\n" + error.Message;
					return result;
				}
			}

			return result;
        }
		
		/// <summary>
		/// Unlike CopyFiles, the source is the item's FullPath, and the whole tree is copied by
		/// Common.CopyDirectory, which returns 0 on success.
		/// </summary>
		private static ReturnInfo CopyFolders(FileSearch pFileSearch)
		{
			ReturnInfo result = new ReturnInfo();

			if(pFileSearch!=null)
			{
				try
				{
                    Common.LogMessage("\r\n\r\nCopyFolders:\r\n\tFullPath: " + pFileSearch.FullPath + "\r\n\tFolderName: " + pFileSearch.Name + "\r\n\tSourceDir: " + pFileSearch.SourcePath + "\r\n");
                    string sourceDir = pFileSearch.FullPath;
                    // The destination is the folder path with a trailing separator, passed to
                    // Common.CopyDirectory without the item's name.
                    string destDir = pFileSearch.DestinationPath + Path.DirectorySeparatorChar;

					Common.LogMessage("\r\n\r\nBeginning copy folder:\r\n" + sourceDir + "\r\nto:\r\n" + destDir);
					int copyResult = Common.CopyDirectory(sourceDir,destDir);
					// A nonzero result becomes a Failed code, and the logged text, including the
					// code, becomes the item's Summary.
					if (copyResult != 0)
					{
                        var logString = "Failed to copy directory:\r\n" + sourceDir + "\r\nto:\r\n" + destDir + "\r\nResult: " + copyResult;
						if (copyResult == 5)
						{
							logString += " (Access Denied)";
						}
                        Common.LogError(logString);
                        result.code = ReturnInfo.Code.Failed;
						result.message = logString;
						return result;
					}
				}
				catch(Exception error)
				{
                    Common.LogError(error);
                    result.code = ReturnInfo.Code.Exception;
					result.message = GetResourceString("ErrorMsg_UnexpectedError") + "\n" + error.Message;
				}
			}

			return result;
		}

		#endregion
	}
}
