/*
 * Loads the auto-mount service's Windows events, filters them by level, event ID and date range,
 * shows them twenty rows at a time, exports them to CSV and starts or stops the service.
 * UpdateTable replaces mEntries, then on the UI dispatcher rebuilds the level and event-ID choice
 * lists and calls ApplyFilter, which fills mEntriesFiltered and shows the first page. Navigation
 * then moves through mEntriesFiltered via CustomPaging, which keeps the 1-based page number in
 * m_iPagingIndex. Every filter setter rebuilds FilterSummary, and the service button text also
 * records whether the next click starts or stops the service.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FenvoLio;
using RalbeRo.Model;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using NorlaTor;


namespace RalbeRo.ViewModel
{
    /// <summary>
    /// Page that a navigation button of the events screen moves to (see CustomPaging).
    /// </summary>
    public enum PagingMode { First, Next, Previous, Last }

    public class WindowsEventsAutoMountViewModel : BaseViewModel
    {
        #region Members

        /// <summary>
        /// Page size, shared by the row ranges in CustomPaging and the "x of y" page count.
        /// </summary>
        public const int m_iRowsPerPage = 20;
        private const string m_strSeperator = ",";
        /// <summary>
        /// Holds only the rows of the page on screen; Pagination clears and refills it.
        /// </summary>
        private ObservableCollectionNotify<EventLogEntry> mEventsCollection = new ObservableCollectionNotify<EventLogEntry>();
        private ObservableCollectionNotify<string> mUniqueEntryTypeCollection = new ObservableCollectionNotify<string>();
        private ObservableCollectionNotify<string> mUniqueInstanceIdCollection = new ObservableCollectionNotify<string>();

        /// <summary>
        /// Every event from the last load, in loaded order; the CSV export writes all of these
        /// regardless of filters.
        /// </summary>
        private List<EventLogEntry> mEntries = new List<EventLogEntry>();
        /// <summary>
        /// Entries that passed the last successful ApplyFilter; paging indexes into this list.
        /// </summary>
        private List<EventLogEntry> mEntriesFiltered = new List<EventLogEntry>();
        private bool m_bServiceEnabled;
        private string mFilterSummary;

        /// <summary>
        /// 1-based number of the page on screen; CustomPaging both reads and updates it.
        /// </summary>
        private int m_iPagingIndex = 1;

        private string m_strPaging = string.Empty;
        private string m_strServiceStatus = string.Empty;
        private string m_strServiceButtonText = string.Empty;
        /// <summary>
        /// Filters start at the select-all value, so nothing is hidden until the user picks one.
        /// </summary>
        private string mEntryTypeFilter = Global.sSelectAllFilter;
        private string mInstanceIdFilter = Global.sSelectAllFilter;
        /// <summary>
        /// Date bounds default to the select-all range; the two flags below decide whether the date
        /// getters report the select-all text instead of a date.
        /// </summary>
        private DateTime mDateStartFilter = Global.sSelectAllFilterDateStart;
        private DateTime mDateEndFilter = Global.sSelectAllFilterDateEnd;
        private bool mFilterDateStartAllSelection = true;
        private bool mFilterDateEndAllSelection = true;

        #endregion

        #region Constructor

        public WindowsEventsAutoMountViewModel()
            : base(BaseViewModel.GetResourceString("WindowTitle_AutoMountService"), string.Empty)
        {
            // Status and button text come from whether the service is running now.
            if (EVLATROUtils.IsRecoveryManagerAutoMountServiceRunning())
            {
                ServiceStatus = BaseViewModel.GetResourceString("WindowsEvent_ServiceStarted");
                ServiceButtonText = BaseViewModel.GetResourceString("BtnTxt_StopAutoMountService");
            }
            else
            {
                ServiceStatus = BaseViewModel.GetResourceString("WindowsEvent_ServiceStopped");
                ServiceButtonText = BaseViewModel.GetResourceString("BtnTxt_StartAutoMountService");
            }

            ServiceEnabled = !EVLATROUtils.IsServiceDisabled("IXVEVO StoreVirtual Snapshot Automount");

            // A disabled service overrides only the status text; the button text keeps the value
            // set by the running check.
            if (!ServiceEnabled)
            {
                ServiceStatus = BaseViewModel.GetResourceString("WindowsEvent_ServiceDisabled");
            }

            // Built last so FilterEnabled and FilterDisabled start in their no-filter state.
            FilterSummary = CreateFilterSummary();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first read and reused afterwards, so every binding gets the
        /// same instance.
        /// </summary>
        private RelayCommand mStartStopServiceCommand;
        public RelayCommand StartStopServiceCommand
        {
            get
            {
                if (mStartStopServiceCommand == null)
                {
                    mStartStopServiceCommand = new RelayCommand(() => StartStopService());
                }
                return mStartStopServiceCommand;
            }
        }

        private RelayCommand mUpdateCommand;
        public RelayCommand UpdateCommand
        {
            get
            {
                if (mUpdateCommand == null)
                {
                    mUpdateCommand = new RelayCommand(() => UpdateTable());
                }
                return mUpdateCommand;
            }
        }

        /// <summary>
        /// Bound navigation buttons pass a PagingMode that chooses First, Next, Previous or Last.
        /// </summary>
        private RelayCommand<PagingMode> mNavigationCommand;
        public RelayCommand<PagingMode> NavigationCommand
        {
            get
            {
                if (mNavigationCommand == null)
                {
                    mNavigationCommand = new RelayCommand<PagingMode>((param) => Pagination(param));
                }
                return mNavigationCommand;
            }
        }

        private RelayCommand mApplyFilterCommand;
        public RelayCommand ApplyFilterCommand
        {
            get
            {
                if (mApplyFilterCommand == null)
                {
                    mApplyFilterCommand = new RelayCommand(() => this.ApplyFilter());
                }
                return mApplyFilterCommand;
            }
        }

        private RelayCommand mClearCommand;
        public RelayCommand ClearCommand
        {
            get
            {
                if (mClearCommand == null)
                {
                    mClearCommand = new RelayCommand(() => this.Clear());
                }
                return mClearCommand;
            }
        }

        #endregion

        #region UI Properties

        public string ServiceStatus
        {
            get { return m_strServiceStatus; }
            set
            {
                m_strServiceStatus = value;
                OnPropertyChanged("ServiceStatus");
                // Every status change, including those made in the constructor, is also passed
                // with this view model to BaseViewModel.OnStateChanged.
                BaseViewModel.OnStateChanged(this, m_strAutoMountServiceStatusChanged);
            }
        }

        public bool ServiceEnabled
        {
            get { return m_bServiceEnabled; }
            set
            {
                m_bServiceEnabled = value;
                OnPropertyChanged("ServiceEnabled");
            }
        }

        public string ServiceButtonText
        {
            get { return m_strServiceButtonText; }
            set
            {
                m_strServiceButtonText = value;
                OnPropertyChanged("ServiceButtonText");
            }
        }

        public string EntryTypeFilter
        {
            get { return mEntryTypeFilter; }
            set
            {
                mEntryTypeFilter = value;
                OnPropertyChanged("EntryTypeFilter");
                // The summary is rebuilt after the field is set, because CreateFilterSummary reads
                // the properties rather than the fields.
                FilterSummary = CreateFilterSummary();
            }
        }

        public string InstanceIdFilter
        {
            get { return mInstanceIdFilter; }
            set
            {
                mInstanceIdFilter = value;
                OnPropertyChanged("InstanceIdFilter");
                FilterSummary = CreateFilterSummary();
            }
        }

        private bool mFilterEnabled;
        public bool FilterEnabled
        {
            get { return mFilterEnabled; }
            set
            {
                mFilterEnabled = value;
                OnPropertyChanged("FilterEnabled");
            }
        }

        private bool mFilterDisabled;
        public bool FilterDisabled
        {
            get { return mFilterDisabled; }
            set
            {
                mFilterDisabled = value;
                OnPropertyChanged("FilterDisabled");
            }
        }

        public string FilterSummary
        {
            get { return mFilterSummary; }
            set
            {
                mFilterSummary = value;
                OnPropertyChanged("FilterSummary");
            }
        }

        public string DateStartFilter
        {
            get 
            {
                // While the select-all flag is set, the select-all text is returned instead of the
                // stored date; otherwise the short date format of the current culture is used.
                if (mFilterDateStartAllSelection)
                {
                    return Global.sSelectAllFilter;
                }

                return mDateStartFilter.ToString("d");
            }
            set
            {
                // null value when the user wants to select all
                if (string.IsNullOrEmpty(value) || value == Global.sSelectAllFilter)
                {
                    mFilterDateStartAllSelection = true;
                    mDateStartFilter = Global.sSelectAllFilterDateStart;
                }
                else
                {
                    mFilterDateStartAllSelection = false;
                    // Parsed with the current culture, which gives midnight, so the whole start
                    // day is included; text that does not parse makes DateTime.Parse throw from
                    // this setter.
                    mDateStartFilter = DateTime.Parse(value);
                }

                OnPropertyChanged("DateStartFilter");
                FilterSummary = CreateFilterSummary();
            }
        }

        public string DateEndFilter
        {
            get 
            {
                // "Select All" scenario
                if(mFilterDateEndAllSelection)
                {
                    return Global.sSelectAllFilter;
                }

                return mDateEndFilter.ToString("d");
            }
            set
            {
                // null value when the user wants to select all
                if (string.IsNullOrEmpty(value) || value == Global.sSelectAllFilter)
                {
                    mFilterDateEndAllSelection = true;
                    mDateEndFilter = Global.sSelectAllFilterDateEnd;
                }
                else
                {
                    mFilterDateEndAllSelection = false;
                    // Moves the end to the last second of the chosen day, so a date parsed as
                    // 00:00:00 becomes 23:59:59 and events later that day still pass the <= test
                    // in ApplyFilter.
                    mDateEndFilter = DateTime.Parse(value).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                
                OnPropertyChanged("DateEndFilter");
                FilterSummary = CreateFilterSummary();
            }
        }

        public ObservableCollection<string> UniqueEntryTypeCollection
        {
            get { return mUniqueEntryTypeCollection; }
        }

        public ObservableCollection<string> UniqueInstanceIdCollection
        {
            get { return mUniqueInstanceIdCollection; }
        }


        public string Paging
        {
            get { return m_strPaging; }
            set
            {
                m_strPaging = value;
                OnPropertyChanged("Paging");
            }
        }

        #endregion

        /// <summary>
        /// The setter swaps the list without rebuilding the choice lists or the filtered rows;
        /// those change only through UpdateTable or ApplyFilter.
        /// </summary>
        public List<EventLogEntry> AllWindowsEvents 
        {
            get { return mEntries; }
            set { mEntries = value; }
        }

        public ObservableCollectionNotify<EventLogEntry> Events
        {
            get { return mEventsCollection; }
        }

        #region Methods
        public void UpdateTable()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Replaces all previously loaded entries; the filters themselves are kept and
            // re-applied to the new list.
            mEntries = FenvoLio.Common.GetAllWindowsEventsForRecoveryManager();

            RefreshFilters();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Computes the half-open range [startIndex, lastIndex) of mEntriesFiltered for the
        /// requested page, updates m_iPagingIndex and writes the "x of y" text; Pagination copies
        /// that range.
        /// </summary>
        void CustomPaging(PagingMode mode, out int startIndex, out int lastIndex)
        {
            startIndex = 0;
            lastIndex = 0;

            // With 45 entries, First gives rows 0 to 20 and page 1; with 7 entries it gives rows 0
            // to 7.
            if (mode == PagingMode.First)
            {
                startIndex = 0;

                if (mEntriesFiltered.Count < m_iRowsPerPage)
                {
                    lastIndex = mEntriesFiltered.Count;
                }
                else
                {
                    lastIndex = m_iRowsPerPage;
                }

                m_iPagingIndex = 1;
            }
            else if (mode == PagingMode.Next)
            {
                // With 45 entries on page 1, Next gives rows 20 to 40 (page 2), then rows 40 to 45
                // (page 3).
                if (mEntriesFiltered.Count > (m_iPagingIndex * m_iRowsPerPage))
                {
                    if (mEntriesFiltered.Count >= (m_iPagingIndex * m_iRowsPerPage + m_iRowsPerPage))
                    {
                        startIndex = m_iPagingIndex * m_iRowsPerPage;
                        lastIndex = m_iPagingIndex * m_iRowsPerPage + m_iRowsPerPage;
                    }
                    else
                    {
                        startIndex = m_iPagingIndex * m_iRowsPerPage;
                        lastIndex = mEntriesFiltered.Count;
                    }
                    m_iPagingIndex++;
                }
                else
                {
                    // Already on the last page, so Next shows that page again: with 45 entries on
                    // page 3 it gives rows 40 to 45 and the page number stays 3.
                    startIndex = m_iPagingIndex > 1 ? (m_iPagingIndex - 1) * m_iRowsPerPage : 0;
                    lastIndex = mEntriesFiltered.Count;
                }
            }
            else if (mode == PagingMode.Last)
            {
                // Starts at the last multiple of 20: 45 entries give rows 40 to 45. With exactly
                // 40 entries the start also equals 40, which the next check handles.
                startIndex = mEntriesFiltered.Count <= m_iRowsPerPage ? 0 : mEntriesFiltered.Count / m_iRowsPerPage * m_iRowsPerPage;
                lastIndex = mEntriesFiltered.Count;

                if (startIndex == lastIndex)
                {
                    // An empty range means the count is a multiple of 20, so the start steps back
                    // one full page: 40 entries give rows 20 to 40. With no entries the range
                    // stays 0 to 0.
                    startIndex = mEntriesFiltered.Count <= m_iRowsPerPage ? 0 : startIndex - m_iRowsPerPage;
                }

                // The page count rounded up and never below 1: 45 entries give page 3, 40 give
                // page 2, and 0 give page 1.
                m_iPagingIndex = mEntriesFiltered.Count <= m_iRowsPerPage ? 1 : mEntriesFiltered.Count / m_iRowsPerPage + (mEntriesFiltered.Count % m_iRowsPerPage > 0 ? 1 : 0);
            }
            else if (mode == PagingMode.Previous)
            {
                // From page 3, Previous goes to page 2 with rows 20 to 40; on page 1 it stays on
                // the first up to 20 rows.
                if (m_iPagingIndex > 1)
                {
                    m_iPagingIndex--;
                    startIndex = m_iPagingIndex * m_iRowsPerPage - m_iRowsPerPage;
                    lastIndex = m_iPagingIndex * m_iRowsPerPage;
                }
                else
                {
                    startIndex = 0;
                    lastIndex = m_iRowsPerPage > mEntriesFiltered.Count ? mEntriesFiltered.Count : m_iRowsPerPage;
                    m_iPagingIndex = 1;
                }
            }

            // The total uses the same rounding as the Last branch, so 45 entries read as pages out
            // of 3 and an empty list reads "1 of 1".
            Paging = m_iPagingIndex + " of " + (mEntriesFiltered.Count <= m_iRowsPerPage ? 1 : mEntriesFiltered.Count / m_iRowsPerPage + (mEntriesFiltered.Count % m_iRowsPerPage > 0 ? 1 : 0));
        }

        /// <summary>
        /// Writes a header and one line per entry in mEntries, building the whole text in memory
        /// and writing it at once. CreateText replaces a file that already exists.
        /// </summary>
        public void ExportLogsToCSV(string FilePath)
        {
            StringBuilder stbuild = new StringBuilder();
            stbuild.Append(BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_Category")
                + "," + BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_CategoryNumber")
                + "," + BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_Type")
                + "," + BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_Index")
                + "," + BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_InstanceId")
                + "," + BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_MachineName")
                + "," + BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_Source")                
                + "," + BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_TimeGenerated")
                + "," + BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_TimeWritten")
                + "," + BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_UserName")
                + "," + BaseViewModel.GetResourceString("ExportHdr_WindowsEvent_Description") 
                +"\r\n");

            FileInfo csvFile = null;
            StreamWriter csvFileWriter = null;
            try
            {
                csvFile = new FileInfo(FilePath);
                csvFileWriter = null;
                csvFileWriter = csvFile.CreateText();

                foreach (EventLogEntry item in mEntries)
                {
                    stbuild.Append(item.Category);
                    stbuild.Append(m_strSeperator);
                    stbuild.Append(item.CategoryNumber);
                    stbuild.Append(m_strSeperator);
                    stbuild.Append(item.EntryType);
                    stbuild.Append(m_strSeperator);
                    stbuild.Append(item.Index);
                    stbuild.Append(m_strSeperator);
                    stbuild.Append(item.InstanceId);
                    stbuild.Append(m_strSeperator);
                    stbuild.Append(item.MachineName);
                    stbuild.Append(m_strSeperator);
                    stbuild.Append(item.Source);
                    stbuild.Append(m_strSeperator);
                    stbuild.Append(item.TimeGenerated);
                    stbuild.Append(m_strSeperator);
                    stbuild.Append(item.TimeWritten);
                    stbuild.Append(m_strSeperator);
                    stbuild.Append(item.UserName);
                    stbuild.Append(m_strSeperator);
                    // Add Message as last column because it may contain new line
                    stbuild.Append("\"" + (item.Message ?? string.Empty).Replace("\"", "\"\"") + "\"");
                    stbuild.Append("\r\n");
                }

                // WriteLine adds one more line break after the last row, which already ends with
                // \r\n.
                csvFileWriter.WriteLine(stbuild);
                csvFileWriter.Close();

            }
            catch (Exception e)
            {
                // A failure in creating or writing the file is shown in an error box and logged,
                // and it is not rethrown.
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_MountError"),
                    BaseViewModel.GetResourceString("ErrorMsg_UnexpectedError"), e.Message);
                FenvoLio.Common.LogError("Failed to export events", e);
            }
            finally
            {
                // Closes the writer when an exception came after CreateText succeeded.
                if (csvFileWriter != null)
                {
                    csvFileWriter.Close();
                    csvFileWriter = null;
                }
            }
        }

        public void StartStopService()
        {
            // The current button text decides the action, compared case-insensitively with the
            // resource strings. Stopping asks for confirmation first and starting does not. If the
            // text matches neither string, nothing happens.
            if (ServiceButtonText.Equals(BaseViewModel.GetResourceString("BtnTxt_StopAutoMountService"), StringComparison.InvariantCultureIgnoreCase))
            {
                MessageBoxResult result = BaseViewModel.ShowWarningYesNo(BaseViewModel.GetResourceString("WindowTitle_WindowsEventsAutoMountService"), BaseViewModel.GetResourceString("WarningMsg_StopAutoMountService"));
                if (result == MessageBoxResult.Yes)
                {
                    // Status and button text change only when the service call returns true;
                    // otherwise the view keeps showing the old state.
                    if (EVLATROUtils.StopService("IXVEVO StoreVirtual Snapshot Automount"))
                    {
                        ServiceStatus = BaseViewModel.GetResourceString("WindowsEvent_ServiceStopped");
                        ServiceButtonText = BaseViewModel.GetResourceString("BtnTxt_StartAutoMountService");
                    }
                }
            }
            else if (ServiceButtonText.Equals(BaseViewModel.GetResourceString("BtnTxt_StartAutoMountService"), StringComparison.InvariantCultureIgnoreCase))
            {
                if (EVLATROUtils.StartService("IXVEVO StoreVirtual Snapshot Automount"))
                {
                    ServiceStatus = BaseViewModel.GetResourceString("WindowsEvent_ServiceStarted");
                    ServiceButtonText = BaseViewModel.GetResourceString("BtnTxt_StopAutoMountService");
                }
            }
        }

        /// <summary>
        /// Creates the filter summary.
        /// </summary>
        private string CreateFilterSummary()
        {
            // When all four filters are select-all, this returns the no-filter text and sets
            // FilterEnabled to false and FilterDisabled to true. Otherwise it lists only the
            // active filters, joined with " & ".
            string fs = BaseViewModel.GetResourceString("FilterNone");

            if (EntryTypeFilter == Global.sSelectAllFilter &&
                InstanceIdFilter == Global.sSelectAllFilter &&
                DateStartFilter == Global.sSelectAllFilter &&
                DateEndFilter == Global.sSelectAllFilter)
            {
                FilterEnabled = false;
                FilterDisabled = true;
                return fs;
            }

            FilterEnabled = true;
            FilterDisabled = false;

            fs = EntryTypeFilter == Global.sSelectAllFilter ? string.Empty : BaseViewModel.GetResourceString("LBL_AutoMountServiceWindowsEvents_Filter_Level") + ": " + EntryTypeFilter + " & ";
            fs += InstanceIdFilter == Global.sSelectAllFilter ? string.Empty :
                BaseViewModel.GetResourceString("LBL_AutoMountServiceWindowsEvents_Filter_EventID") + ": " + InstanceIdFilter + " & ";
            fs += DateStartFilter == Global.sSelectAllFilter ? string.Empty : BaseViewModel.GetResourceString("LBL_AutoMountServiceWindowsEvents_Filter_StartDate") + ": " + DateStartFilter + " & ";
            fs += DateEndFilter == Global.sSelectAllFilter ? string.Empty : BaseViewModel.GetResourceString("LBL_AutoMountServiceWindowsEvents_Filter_EndDate") + ": " + DateEndFilter;
            // Removes a leading or trailing " & " left by empty parts, for example "Level: Error &
            // " becomes "Level: Error".
            fs = fs.TrimStart(" &".ToCharArray()).TrimEnd(" &".ToCharArray());

            return fs;
        }

        private void RefreshFilters()
        {
            // Invoke runs both steps on the UI thread and waits for them, so the bound collections
            // change there. The choice lists are rebuilt before filtering.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateUniqueNamesCollections();
                ApplyFilter();
            });
        }

        private void ApplyFilter()
        {
            // If start is after end, an error is shown and the previous filtered rows and page are
            // kept. With both dates at select-all, the Global default bounds are compared.
            if (mDateStartFilter > mDateEndFilter)
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ApplyFilter"),
                    BaseViewModel.GetResourceString("DateValidation"));
                return;
            }

            // An entry passes when each filter is empty, select-all or equal to the entry's value
            // as text. EntryType and InstanceId go through ToString, the same form the choice
            // lists hold, and both date bounds are inclusive.
            var query = mEntries.Where(item =>
                {
                    if (string.IsNullOrEmpty(mEntryTypeFilter) || mEntryTypeFilter == Global.sSelectAllFilter || mEntryTypeFilter == item.EntryType.ToString())
                    {
                        if (string.IsNullOrEmpty(mInstanceIdFilter) || mInstanceIdFilter == Global.sSelectAllFilter || mInstanceIdFilter == item.InstanceId.ToString())
                        {
                            return (item.TimeGenerated >= mDateStartFilter && item.TimeGenerated <= mDateEndFilter);
                        }
                    }
                    return false;
                });

            // The list is refilled in place and the view always returns to the first page after
            // filtering.
            mEntriesFiltered.Clear();
            query.ToList().ForEach(x => mEntriesFiltered.Add(x));
            Pagination(PagingMode.First);
        }

        private void Pagination(PagingMode mode)
        {
            int startIndex, lastIndex;
            // Notify is off while clearing and refilling, then NotifyReset is called once after
            // the new page is in place.
            mEventsCollection.Notify = false;
            mEventsCollection.Clear();
            CustomPaging(mode, out startIndex, out lastIndex);
            for (int i = startIndex; i < lastIndex; i++)
            {
                mEventsCollection.Add(mEntriesFiltered[i]);
            }
            mEventsCollection.NotifyReset();
        }

        private void Clear()
        {
            // Each setter also rebuilds the summary. The null dates take the setters' select-all
            // branch and restore the default bounds.
            EntryTypeFilter = Global.sSelectAllFilter;
            InstanceIdFilter = Global.sSelectAllFilter;


            // Clear passed in start and end date
            DateStartFilter = null;
            DateEndFilter = null;

            ApplyFilter();
        }

        /// <summary>
        /// Updates the unique names collections.
        /// </summary>
        private void UpdateUniqueNamesCollections()
        {
            // Grouping by the value itself yields each distinct value once. EntryType is ordered
            // by its enum value and InstanceId numerically, before both are turned into text.
            var entry = mEntries
                         .GroupBy(item => item.EntryType, item => item.EntryType)
                         .OrderBy(uniqueGroup => uniqueGroup.Key)
                         .Select(uniqueGroup => uniqueGroup.Key);

            var instanceId = mEntries
                         .GroupBy(item => item.InstanceId, item => item.InstanceId)
                         .OrderBy(uniqueGroup => uniqueGroup.Key)
                         .Select(uniqueGroup => uniqueGroup.Key);

            mUniqueEntryTypeCollection.Notify = false;
            mUniqueInstanceIdCollection.Notify = false;

            mUniqueEntryTypeCollection.Clear();
            mUniqueInstanceIdCollection.Clear();

            // Select-all is always the first choice, ahead of the sorted distinct values.
            mUniqueEntryTypeCollection.Add(Global.sSelectAllFilter);
            mUniqueInstanceIdCollection.Add(Global.sSelectAllFilter);

            entry.ToList().ForEach(x => mUniqueEntryTypeCollection.Add(x.ToString()));
            instanceId.ToList().ForEach(x => mUniqueInstanceIdCollection.Add(x.ToString()));

            mUniqueEntryTypeCollection.NotifyReset();
            mUniqueInstanceIdCollection.NotifyReset();
        }
        #endregion
    }
}
