/*
 * Backs the automatic update settings window. On construction it reads whether the background
 * update service is running, fills the hour and minute lists, and loads the saved source, FTP
 * details, schedule, download folder and mode from the registry. Bound properties then hold the
 * user's edits, and each change to an FTP field clears the tested flag. The window is expected to
 * use IsTestRequiredForFTP and CheckFtpConnection before SaveDetails, which writes everything
 * back. Most path and FTP fields are static, so all instances share them and each new instance
 * overwrites them from the registry.
 */
using FenvoLio;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using NorlaTor;
using System.Linq;
using RecoveryManagerOLUSourceType = NorlaTor.EVLATRORegistry.RecoveryManagerOLUSourceType;
using RecoveryManagerOLUTypes = NorlaTor.EVLATRORegistry.RecoveryManagerOLUTypes;


namespace RalbeRo.ViewModel
{
    /// <summary>
    /// Holds the screen's state; values reach the registry only through SaveDetails, never from
    /// property setters.
    /// </summary>
    public class OLUConfigurationViewModel : BaseViewModel
    {
        #region Construstor
        public OLUConfigurationViewModel():base( BaseViewModel.GetResourceString("WindowTitle_OLUUpgradesConfiguration"), "")
        {
            // The initial status and button text come from whether the service is running now.
            // StartStopService later decides what to do by reading the button text back, so these
            // two must stay paired.
            if (EVLATROUtils.IsServiceRunning("HP_StoreVirtual_RecoveryManager_OLU") == true)
            {
                this.ServiceStatus = BaseViewModel.GetResourceString("OLUServiceStatus_ServiceStarted");
                this.ServiceButtonText = BaseViewModel.GetResourceString("BtnText_OLUService_StopService");
            }
            else
            {
                this.ServiceStatus = BaseViewModel.GetResourceString("OLUServiceStatus_ServiceStopped");
                this.ServiceButtonText = BaseViewModel.GetResourceString("BtnText_OLUService_StartService");
            }

            // Selects the first entries, "AM" and "Everyday", as fallbacks before the registry is
            // read; those setters accept only keys present in their lists.
            DefaultDayTime = DayTime[0].Key;
            DefaultOccurence = Occurence[0].Key;

            int i = 0;
            // Hours run from 1 to 12 and are paired with the AM/PM choice rather than a 24-hour
            // value; index 4 holds "5", matching the default hour.
            for (i = 0; i < 12; i++)
            {
                m_aScheduleHourOfDay[i] = (i + 1).ToString();
            }

            for (i = 0; i < 60; i++)
            {
                // The "##00" format pads to two digits, so 5 becomes "05" and 30 stays "30"; a
                // stored minute must use the same form to match a list entry.
                m_aScheduleMinuteOfDay[i] = i.ToString("##00");
            }

            // Loading comes last so registry values replace the defaults set above.
            LoadfromRegistry();
        }
        #endregion

        #region Public Properties

        public RelayCommand StartStopServiceCommand
        {
            get
            {
                // Created on first read and reused for every later binding.
                if (this.mStartStopServiceCommand == null)
                {
                    this.mStartStopServiceCommand = new RelayCommand(this.StartStopService);
                }
                return this.mStartStopServiceCommand;
            }
        }

        public string ServiceStatus
        {
            get
            {
                return this.m_strServiceStatus;
            }
            set
            {
                this.m_strServiceStatus = value;
                this.OnPropertyChanged("ServiceStatus");
            }
        }

        public string ServiceButtonText
        {
            get { return this.m_strServiceButtonText; }
            set
            {
                this.m_strServiceButtonText = value;
                this.OnPropertyChanged("ServiceButtonText");
            }
        }

        public ObservableCollectionNotify<KeyValuePair<RecoveryManagerOLUSourceType, string>> UpgradeComboOptions
        {
            get
            {
                return this.mUpgradeComboOptions;
            }
        }

        public string FTPUrl
        {
            get
            {
                return m_strFTPPath;
            }
            set
            {
                m_strFTPPath = value;
                // Any edit to the address, user name or password invalidates an earlier successful
                // connection test, so a new test is needed.
                m_bIsCredentialsTested = false;
                OnPropertyChanged("FTPUrl");

            }
        }

        public string FTPUsername
        {
            get
            {
                return m_strFTPUsername;
            }
            set
            {
                m_strFTPUsername = value;
                m_bIsCredentialsTested = false;
                OnPropertyChanged("FTPUsername");
            }
        }

        public string FTPPassword
        {
            get
            {
                return m_strFTPPassword;
            }
            set
            {
                m_strFTPPassword = value;
                m_bIsCredentialsTested = false;
                OnPropertyChanged("FTPPassword");
            }
        }

        public string DownloadDirectoryPath
        {
            get
            {
                return m_strDownloadDirectoryPath;
            }
            set
            {
                m_strDownloadDirectoryPath = value;
                OnPropertyChanged("DownloadDirectoryPath");
            }
        }

        /// <summary>
        /// The setter raises no change notification, unlike most properties here.
        /// </summary>
        public bool IsCredentialTested
        {
            get
            {
                return m_bIsCredentialsTested;
            }
            set
            {
                m_bIsCredentialsTested = value;
            }
        }

        public string[] MinuteOfDay
        {
            get
            {
                return m_aScheduleMinuteOfDay;
            }
        }
        public string[] HourOfDay
        {
            get
            {
                return m_aScheduleHourOfDay;
            }
        }
        public List<KeyValuePair<string, string>> DayTime
        {
            get
            {
                return m_DayTime;
            }
            set
            {
                m_DayTime = value;
            }
        }
        public List<KeyValuePair<string, string>> Occurence
        {
            get
            {
                return m_Occurence;
            }
            set
            {
                m_Occurence = value;
            }
        }

        public string DefaultHour
        {
            get
            {
                return m_strDefaultHour;
            }
            set
            {
                m_strDefaultHour = value;
                OnPropertyChanged("DefaultHour");
            }
        }

        public string DefaultMinute
        {
            get
            {
                return m_strDefaultMinute;
            }
            set
            {
                m_strDefaultMinute = value;
                OnPropertyChanged("DefaultMinute");
            }
        }

        public string DefaultDayTime
        {
            get
            {
                return m_strDefaultDayTime;
            }
            set
            {
                // A value that is not a key of DayTime is silently ignored and the previous choice
                // is kept; this guards against a malformed stored schedule.
                if (DayTime.Count(x => x.Key == value) > 0)
                {
                    m_strDefaultDayTime = value;
                    OnPropertyChanged("DefaultDayTime");
                }
            }
        }

        public string DefaultOccurence
        {
            get
            {
                return m_strDefaultOccurence;
            }
            set
            {
                // Same rule as DefaultDayTime: only keys of Occurence are accepted.
                if (Occurence.Count(x => x.Key == value) > 0)
                {
                    m_strDefaultOccurence = value;
                    OnPropertyChanged("DefaultOccurence");
                }
            }
        }

        /// <summary>
        /// These three flags act as a radio group over one enum field. Each getter compares against
        /// its mode, and assigning true selects that mode; the false a radio button sends when
        /// another one is checked is ignored.
        /// </summary>
        public bool AutoUpdateCheckDisabled
        {
            get
            {
                return m_eAutomaticUpdateState == RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates;
            }
            set
            {
                if (value)
                    m_eAutomaticUpdateState = RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates;
                this.OnPropertyChanged("AutomaticDownloadStatus");
            }
        }

        public bool AutoUpdateCheckWithManualDownload
        {
            get
            {
                return m_eAutomaticUpdateState == RecoveryManagerOLUTypes.eAutoCheckWithManualDownload;
            }
            set
            {
                if (value)
                    m_eAutomaticUpdateState = RecoveryManagerOLUTypes.eAutoCheckWithManualDownload;
                this.OnPropertyChanged("AutomaticDownloadStatus");
            }
        }

        public bool AutoUpdateCheckAndDownloadUpdates
        {
            get
            {
                return m_eAutomaticUpdateState == RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload;
            }
            set
            {
                if (value)
                    m_eAutomaticUpdateState = RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload;
                this.OnPropertyChanged("AutomaticDownloadStatus");
            }
        }

        public RecoveryManagerOLUSourceType UpdateSource
        {
            get
            {
                return m_eUpdateSource;
            }
            set
            {
                // Raising the three source flags lets bindings that show or hide the FTP and share
                // fields refresh when the combo choice changes.
                m_eUpdateSource = value;
                OnPropertyChanged("UpdateSource");
                this.OnPropertyChanged("AutoUpdateSourceIs_HP");
                this.OnPropertyChanged("AutoUpdateSourceIs_FTP");
                this.OnPropertyChanged("AutoUpdateSourceIs_NetworkShare");
            }
        }

        public bool AutoUpdateSourceIs_HP
        {
            get
            {
                return this.m_eUpdateSource == RecoveryManagerOLUSourceType.eHPStoreVirtualOnline;
            }
        }
        public bool AutoUpdateSourceIs_FTP
        {
            get
            {
                return this.m_eUpdateSource == RecoveryManagerOLUSourceType.eOtherFTP;
            }
        }

        public bool AutoUpdateSourceIs_NetworkShare
        {
            get
            {
                return this.m_eUpdateSource == RecoveryManagerOLUSourceType.eNetworkShare;
            }
        }

        public string NetworkSharedUpgradesDirectoryPath
        {
            get
            {
                return m_strNetworkSharedUpgradesDirectoryPath;
            }
            set
            {
                m_strNetworkSharedUpgradesDirectoryPath = value;
                OnPropertyChanged("NetworkSharedUpgradesDirectoryPath");
            }
        }
        #endregion
        #region Private Variables

        /// <summary>
        /// Static, so this value is shared by every instance of this class and is overwritten by
        /// each constructor's registry load.
        /// </summary>
        private static string m_strDownloadDirectoryPath = string.Empty;
        private static string m_strFTPPath;
        private static string m_strFTPUsername;
        private static string m_strFTPPassword;

        private static string m_strNetworkSharedUpgradesDirectoryPath;

        /// <summary>
        /// Snapshot of the FTP values as loaded. IsTestRequiredForFTP compares against it to tell
        /// whether the user changed anything.
        /// </summary>
        private static string m_strFTPPath_Original;
        private static string m_strFTPUsername_Original;
        private static string m_strFTPPassword_Original;

        /// <summary>
        /// Defaults used when no schedule is stored: 5:30 AM, every day.
        /// </summary>
        private string m_strDefaultHour = "5";
        private string m_strDefaultOccurence = "Everyday";
        private string m_strDefaultMinute = "30";
        private string m_strDefaultDayTime;
        private string[] m_aScheduleHourOfDay = new string[12];
        private string[] m_aScheduleMinuteOfDay = new string[60];

        private bool m_bIsCredentialsTested = false;

        private RecoveryManagerOLUTypes m_eAutomaticUpdateState;
        private RecoveryManagerOLUSourceType m_eUpdateSource;

        /// <summary>
        /// The keys are culture-neutral ("AM", "PM") and are what gets saved; the values are the
        /// current culture's designators shown to the user.
        /// </summary>
        private List<KeyValuePair<string, string>> m_DayTime = new List<KeyValuePair<string, string>>() 
        { 
            new KeyValuePair<string,string>("AM",System.Globalization.DateTimeFormatInfo.CurrentInfo.AMDesignator), 
            new KeyValuePair<string,string>("PM",System.Globalization.DateTimeFormatInfo.CurrentInfo.PMDesignator) 
        };
        /// <summary>
        /// The keys are fixed English day names stored in the schedule string; the values are
        /// localized labels from resources and the current culture.
        /// </summary>
        private List<KeyValuePair<string, string>> m_Occurence = new List<KeyValuePair<string, string>>()
        {
               new KeyValuePair<string,string>("Everyday",BaseViewModel.GetResourceString("ComboTxt_OLUCheckSchedule_EveryDay")), 
               new KeyValuePair<string,string>("Sunday",System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Sunday)), 
               new KeyValuePair<string,string>("Monday",System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Monday)),
               new KeyValuePair<string,string>("Tuesday",System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Tuesday)), 
               new KeyValuePair<string,string>("Wednesday",System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Wednesday)), 
               new KeyValuePair<string,string>("Thursday",System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Thursday)), 
               new KeyValuePair<string,string>("Friday",System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Friday)), 
               new KeyValuePair<string,string>("Saturday",System.Globalization.DateTimeFormatInfo.CurrentInfo.GetDayName(DayOfWeek.Saturday)) 
        };


        /// <summary>
        /// Pairs each source enum value with its localized label for the source combo box.
        /// </summary>
        private ObservableCollectionNotify<KeyValuePair<RecoveryManagerOLUSourceType, string>> mUpgradeComboOptions = new ObservableCollectionNotify<KeyValuePair<RecoveryManagerOLUSourceType, string>>()
        {
            new KeyValuePair<RecoveryManagerOLUSourceType,string>(RecoveryManagerOLUSourceType.eHPStoreVirtualOnline,BaseViewModel.GetResourceString("LBL_FTPDetailView_HPSolteDexOnlineUpgrades")),
            new KeyValuePair<RecoveryManagerOLUSourceType,string>(RecoveryManagerOLUSourceType.eOtherFTP,BaseViewModel.GetResourceString("LBL_FTPDetailView_InternalFTPUpgrades")),
            new KeyValuePair<RecoveryManagerOLUSourceType,string>(RecoveryManagerOLUSourceType.eNetworkShare,BaseViewModel.GetResourceString("LBL_FTPDetailView_NetworkSharedUpgrades")),
        };

        private RelayCommand mStartStopServiceCommand;

        private string m_strServiceStatus = string.Empty;
        private string m_strServiceButtonText = string.Empty;
        #endregion

        #region Methods

        /// <summary>
        /// Chooses start or stop by comparing the current button text to the localized labels,
        /// ignoring case; text matching neither label does nothing.
        /// </summary>
        public void StartStopService()
        {
            if (ServiceButtonText.Equals(BaseViewModel.GetResourceString("BtnText_OLUService_StopService"), StringComparison.InvariantCultureIgnoreCase))
            {
                // Stopping requires a Yes in the warning dialog; starting has no prompt.
                MessageBoxResult eResult = BaseViewModel.ShowWarningYesNo(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrades"), BaseViewModel.GetResourceString("WarningMsg_StopOnlineUpgradeService"));
                if (eResult == MessageBoxResult.Yes)
                {
                    //Stop the Service
                    if (EVLATROUtils.StopService("HP_StoreVirtual_RecoveryManager_OLU") == true)
                    {
                        // The labels change only when the stop call reports success; otherwise
                        // they keep showing the running state.
                        this.ServiceStatus = BaseViewModel.GetResourceString("OLUServiceStatus_ServiceStopped");
                        this.ServiceButtonText = BaseViewModel.GetResourceString("BtnText_OLUService_StartService");
                    }
                }
            }
            else if (ServiceButtonText.Equals(BaseViewModel.GetResourceString("BtnText_OLUService_StartService"), StringComparison.InvariantCultureIgnoreCase))
            {
                // As with stopping, the labels switch only if the start call returns true.
                if (EVLATROUtils.StartService("HP_StoreVirtual_RecoveryManager_OLU") == true)
                {
                    this.ServiceStatus = BaseViewModel.GetResourceString("OLUServiceStatus_ServiceStarted");
                    this.ServiceButtonText = BaseViewModel.GetResourceString("BtnText_OLUService_StopService");
                }

            }
        }

        /// <summary>
        /// Writes the source first, then only the details for the chosen source, then the download
        /// folder, schedule and mode. The first exception stops the remaining writes, shows a
        /// localized error and returns false; values already written stay in the registry.
        /// </summary>
        public bool SaveDetails()
        {
            string Url;

            try
            {
                RegistrySettings.SetOLUSource(m_eUpdateSource);

                switch (m_eUpdateSource)
                {
                    case RecoveryManagerOLUSourceType.eOtherFTP:
                        // Adds the scheme if it is missing and updates the field itself, so the
                        // path keeps the prefix afterwards.
                        if (m_strFTPPath.StartsWith("ftp://") == false)
                        {
                            m_strFTPPath = "ftp://" + m_strFTPPath;
                        }
                        Url = "ftp://" + m_strFTPUsername + ":" + m_strFTPPassword + "@" + m_strFTPPath.Substring("ftp://".Length, m_strFTPPath.Length - "ftp://".Length);
                        RegistrySettings.SetOLUSource_UserFTPSiteDetails(Url);
                        break;
                    case RecoveryManagerOLUSourceType.eNetworkShare:
                        if (m_strNetworkSharedUpgradesDirectoryPath.EndsWith("\\") == false)
                        {
                            m_strNetworkSharedUpgradesDirectoryPath = m_strNetworkSharedUpgradesDirectoryPath + "\\";
                        }
                        RegistrySettings.SetOLUSource_NetworkSharedPath(m_strNetworkSharedUpgradesDirectoryPath);
                        break;
                    // The vendor source needs no extra details, so only the source type is
                    // written.
                    default:
                        break;
                }
                RegistrySettings.SetOLUDownloadDirectory(m_strDownloadDirectoryPath);
                // Saved as hour:minute:day-time key:occurrence key, for example
                // "5:30:AM:Everyday"; LoadfromRegistry splits this same layout on ':'.
                RegistrySettings.SetOLU_CheckForUpdateInterval(m_strDefaultHour + ":" + m_strDefaultMinute + ":" + m_strDefaultDayTime + ":" + m_strDefaultOccurence);
                RegistrySettings.SetOLUState(m_eAutomaticUpdateState);
                return true;
            }
            catch (Exception ex)
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("ErrorMsg_UnableConfigureOnlineUpgrade"), ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads every setting into fields and records the FTP values as the baseline for change
        /// detection; called once, from the constructor.
        /// </summary>
        private void LoadfromRegistry()
        {
            m_eUpdateSource = RegistrySettings.GetOLUSource();
            // The stored FTP details are turned by Common.GetFtpDetails into user name, password
            // and path, which are written straight into the static fields through out.
            Common.GetFtpDetails(RegistrySettings.GetOLUSource_UserFTPSiteDetails(), out m_strFTPUsername, out m_strFTPPassword, out m_strFTPPath);
            //Check for Update Interval
            string strDateAndTimeDetails = RegistrySettings.GetOLU_CheckForUpdateInterval();
            if (!string.IsNullOrEmpty(strDateAndTimeDetails))
            {
                // Expects at least four ':'-separated parts in the order SaveDetails writes. Hour
                // and minute are taken as stored, while day time and occurrence go through the
                // validating setters.
                string[] strDayAndHour = strDateAndTimeDetails.Split(':');
                m_strDefaultHour = strDayAndHour[0];
                m_strDefaultMinute = strDayAndHour[1];
                DefaultDayTime = strDayAndHour[2];
                DefaultOccurence = strDayAndHour[3];
            }
            m_strNetworkSharedUpgradesDirectoryPath = RegistrySettings.GetOLUSource_NetworkSharedPath();
            m_strDownloadDirectoryPath = RegistrySettings.GetOLUDownloadDirectory();
            m_eAutomaticUpdateState = RegistrySettings.GetOLUState();
            // The baseline is taken after all FTP fields are loaded, so a freshly opened screen
            // reports that no test is needed.
            m_strFTPPath_Original = m_strFTPPath;
            m_strFTPUsername_Original = m_strFTPUsername;
            m_strFTPPassword_Original = m_strFTPPassword;
        }

        /// <summary>
        /// Clears the tested flag first, so a thrown error leaves it false; otherwise the flag
        /// takes the API result. The confirmation box is shown whenever the call returns without
        /// throwing.
        /// </summary>
        public bool CheckFtpConnection(out string strErrorMsg)
        {
            strErrorMsg = "";
            m_bIsCredentialsTested = false;

            try
            {
                m_bIsCredentialsTested = APIOnlineUpgrades.CheckFtpConnection(m_strFTPPath, m_strFTPUsername, m_strFTPPassword);
                BaseViewModel.ShowMessage(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"), BaseViewModel.GetResourceString("TaskResult_CredentialsAreValid"));
            }
            catch (Exception ex)
            {
                // The error text is a localized heading, a line break, then the exception message;
                // the caller decides how to show it.
                strErrorMsg = BaseViewModel.GetResourceString("ErrorMsg_FailedToLoginToFTPServer") + "\r\n" + ex.Message;
            }
            return m_bIsCredentialsTested;
        }

        /// <summary>
        /// Returns true when the password, path or user name differs from the loaded values,
        /// checked in that order with ordinal, case-sensitive comparison.
        /// </summary>
        public bool IsTestRequiredForFTP()
        {
            if (!m_strFTPPassword_Original.Equals(m_strFTPPassword))
            {
                return true;
            }

            if (!m_strFTPPath_Original.Equals(m_strFTPPath))
            {
                return true;
            }

            if (!m_strFTPUsername_Original.Equals(m_strFTPUsername))
            {
                return true;
            }

            return false;
        }

        public void RestoreDefaultDownloadDirectoryPath()
        {
            // Resets the folder through the property so the bound text box updates; the change is
            // saved only by a later SaveDetails.
            DownloadDirectoryPath = "C:\\ProgramData\\HPStoreVirtualUpdates\\";
        }

        #endregion



    }
}
