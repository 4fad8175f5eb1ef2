/*
 * Holds the criteria for filtering snapshots: snapshot, volume and management-group names plus a
 * date range, each raising a change notification when set. The date setters widen the range to
 * whole days: the start snaps to midnight and the end to the last second of its day.
 * SetFilterToSelectAll puts every criterion to the shared select-all values.
 */
using System;
using FenvoLio;
using RalbeRo.ViewModel;


namespace RalbeRo.Model
{
    public class SnapshotFilter : NotifyPropertyChanged
    {
        private DateTime  m_dtStartFilter;
        private DateTime  m_dtEndFilter;

        public SnapshotFilter(String pSnapshotName, String pVolumeName, String pManagementGroupName, DateTime pStartDate, DateTime pEndDate)
        {
            this.ManagementGroupName = pManagementGroupName;
            this.VolumeName = pVolumeName;
            this.SnapshotName = pSnapshotName;
            this.DateStartFilter = pStartDate;
            this.DateEndFilter = pEndDate;
        }

        /// <summary>
        /// With false, the names stay empty strings and both dates stay at DateTime.MinValue, with
        /// no normalization.
        /// </summary>
        public SnapshotFilter(bool pDefaultFilter)
        {
            if (pDefaultFilter)
            {
                SetFilterToSelectAll();
            }
        }

        #region Property String Management Group Name implementation

        private String m_strMGName = "";

        public String ManagementGroupName
        {
            get
            {
                return m_strMGName;
            }
            set
            {
                m_strMGName = value;
                OnPropertyChanged("ManagementGroupName");
            }
        }
        #endregion

        #region Property String Volume Name implementation

        private String m_strVolumeName = "";

        public String VolumeName
        {
            get
            {
                return m_strVolumeName;
            }
            set
            {
                m_strVolumeName = value;
                OnPropertyChanged("VolumeName");
            }
        }
        #endregion

        #region Property String Snapshot Name implementation

        private String m_strSnapshotName = "";
 
        public String SnapshotName
        {
            get
            {
                return m_strSnapshotName;
            }
            set
            {
                m_strSnapshotName = value;
                OnPropertyChanged("SnapshotName");
            }
        }
        #endregion

        /// <summary>
        /// Every setter raises its own notification, so bound controls update once for each of the
        /// five fields.
        /// </summary>
        public void SetFilterToSelectAll()
        {
            this.SnapshotName = Global.sSelectAllFilter;
            this.VolumeName = Global.sSelectAllFilter;
            this.ManagementGroupName = Global.sSelectAllFilter;
            this.DateStartFilter = Global.sSelectAllFilterDateStart;
            this.DateEndFilter = Global.sSelectAllFilterDateEnd;
        }

        #region Property DateStart implementation

        public DateTime DateStartFilter
        {
            get
            {
                return m_dtStartFilter;
            }
            set
            {
                // The time of day is dropped; for example, 14:35:10 becomes 00:00:00 on the same
                // day. The DateTime kind is reset to Unspecified.
                m_dtStartFilter = new DateTime(value.Year, value.Month, value.Day, 0, 0, 0);    // Start Date at DayBegin
                OnPropertyChanged("DateStartFilter");
            }
        }
        #endregion

        #region Property DateEnd implementation

        public DateTime DateEndFilter
        {
            get
            {
                return m_dtEndFilter;
            }
            set
            {
                // The end moves to 23:59:59 of its day, so a snapshot taken at 16:00 on the end
                // date falls inside the range. The last fraction of a second before midnight is
                // still excluded.
                m_dtEndFilter = new DateTime(value.Year, value.Month, value.Day, 23, 59, 59); // End Date at DayEnd
                OnPropertyChanged("DateEndFilter");
            }
        }
        #endregion
    }
}
