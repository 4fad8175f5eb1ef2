/*
 * Holds snapshot and file search criteria as bindable properties, and every setter raises a change
 * notification for its own property. The two dates are kept as text, so the select-all value can
 * sit in the same field as a typed date. DateStart and DateEnd turn that text into a day range and
 * fall back to the select-all bounds from Global when the text does not parse.
 */
using System;
using FenvoLio;

namespace RalbeRo.Model
{
    public class FileSearchFilter : NotifyPropertyChanged
    {
        private string mFile = "";
        private string mDateStartString = Global.sSelectAllFilter;
        private string mDateEndString = Global.sSelectAllFilter;
        private string mManagementGroupName = "";
        private string mVolumeName = "";
        private string mSnapshotName = "";

        /// <summary>
        /// Goes through the setters, so one notification fires per criterion. The name fields start
        /// as empty strings but hold the select-all value after a Reset.
        /// </summary>
        public void Reset()
        {
            File = Global.sSelectAllFilter;
            DateStartString = Global.sSelectAllFilter;
            DateEndString = Global.sSelectAllFilter;
            ManagementGroupName = Global.sSelectAllFilter;
            VolumeName = Global.sSelectAllFilter;
            SnapshotName = Global.sSelectAllFilter;
        }
        public string File
        {
            get { return mFile; }
            set { mFile = value; OnPropertyChanged("File"); }
        }
        public string DateStartString
        {
            get
            {
                DateTime ret = DateTime.Now;
                // When the stored text parses as a date, only the culture's short date is
                // returned, so a time of day typed with it is dropped from display and from later
                // parsing.
                if (DateTime.TryParse(mDateStartString, out ret) == true)
                    return ret.ToString("d");
                else
                    return mDateStartString;
            }
            set 
            {
                // Null or empty input becomes the select-all value, so clearing the box never
                // leaves an empty string in the field.
                if (string.IsNullOrEmpty(value) == true)
                    mDateStartString = Global.sSelectAllFilter;
                else
                    mDateStartString = value; 
                OnPropertyChanged("DateStartString"); 
            }
        }
        public string DateEndString
        {
            get
            {
                DateTime ret = DateTime.Now;
                if (DateTime.TryParse(mDateEndString, out ret) == true)
                    return ret.ToString("d");
                else
                    return mDateEndString;
            }
            set
            {
                if (string.IsNullOrEmpty(value) == true)
                    mDateEndString = Global.sSelectAllFilter;
                else
                    mDateEndString = value; 
                OnPropertyChanged("DateEndString"); 
            }
        }
        public DateTime DateStart
        {
            get
            {
               DateTime ret = Global.sSelectAllFilterDateStart;  
               // Parses the normalised string rather than the raw field and keeps only the date,
               // so the range starts at midnight of the chosen day.
               if (DateTime.TryParse(DateStartString, out ret) == true)
                    return ret.Date;
                else               
                    return Global.sSelectAllFilterDateStart;
            }
        }
        public DateTime DateEnd
        {
            get
            {
                DateTime ret = Global.sSelectAllFilterDateEnd;
                // For a parsed day D this returns D at 23:59:59, so a start and end on the same
                // day cover that whole day.
                if (DateTime.TryParse(DateEndString, out ret) == true)
                    return ret.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                else
                    return Global.sSelectAllFilterDateEnd;
            }
        }
        public string ManagementGroupName
        {
            get { return mManagementGroupName; }
            set { mManagementGroupName = value; OnPropertyChanged("ManagementGroupName"); }
        }
        public string VolumeName
        {
            get { return mVolumeName; }
            set { mVolumeName = value; OnPropertyChanged("VolumeName"); }
        }
        public string SnapshotName
        {
            get { return mSnapshotName; }
            set { mSnapshotName = value; OnPropertyChanged("SnapshotName"); }
        }

    }
}
