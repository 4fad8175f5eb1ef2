/*
 * Backs the preferences dialog: the auto-mount root, the default manual-mount and recovery
 * folders, the default auto-mount retention count, the discovery wait time and four display and
 * mount options. PullFromModel loads them through RegistrySettings and Validate checks the edited
 * values. PushToModel stores them and raises sUserPreferencesChanged, so the screens that use
 * them reload. RestoreDefaultValues puts the registry defaults back into the dialog without
 * storing them.
 */
using System;
using FenvoLio;
using NorlaTor;

namespace RalbeRo.ViewModel
{
    /// <summary>
    /// Each setter stores the value and raises OnPropertyChanged with the property name, so bound
    /// controls refresh; nothing reaches the registry until PushToModel runs.
    /// </summary>
    public class UserPreferencesViewModel : BaseViewModel
    {
        private string m_strDefaultAutoMountDirectory;
        private string m_strDefaultManualMountDirectory;
        private string m_strDefaultRecoveryDirectory;
        /// <summary>
        /// Holds whichever retention count is selected; no code here checks it against
        /// RetentionCountList.
        /// </summary>
        private int m_iDefaultMountRetentionCount;
        /// <summary>
        /// Unsigned, so it can't hold a negative value; Validate still bounds it from both sides.
        /// </summary>
        private uint m_uiDiscoverWaitTimeInSec;
        private bool m_bShowSSMountStatus;
        private bool m_bHideSystemFilesAndFolders;
        private bool m_bHideHiddenFilesAndFolders;
        private bool m_bAllowRemoteSnapshotMounts;

        /// <summary>
        /// Filled once per instance from AutoMountPolicyAddViewModel.GetRetentionCountList, so the
        /// dialog offers the counts that method returns; the property exposes it with no setter.
        /// </summary>
        private int[] m_RetentionCountList = AutoMountPolicyAddViewModel.GetRetentionCountList();

        //
        // Constructor
        //
        public UserPreferencesViewModel() : base(GetResourceString("WindowTitle_Preferences"), "")
        {
        }

        //
        // Bindings
        //
        public string DefaultAutoMountDirectory
        {
            get { return m_strDefaultAutoMountDirectory; }
            // The change notification fires on every assignment, even when the new value equals
            // the old one.
            set { m_strDefaultAutoMountDirectory = value; OnPropertyChanged("DefaultAutoMountDirectory"); }
        }

        public string DefaultManualMountDirectory
        {
            get { return m_strDefaultManualMountDirectory; }
            set { m_strDefaultManualMountDirectory = value; OnPropertyChanged("DefaultManualMountDirectory"); }
        }

        public string DefaultRecoveryDirectory
        {
            get { return m_strDefaultRecoveryDirectory; }
            set { m_strDefaultRecoveryDirectory = value; OnPropertyChanged("DefaultRecoveryDirectory"); }
        }

        public int[] RetentionCountList
        {
            get { return m_RetentionCountList; }
        }

        public int DefaultMountRetentionCount
        {
            get { return m_iDefaultMountRetentionCount; }
            set { m_iDefaultMountRetentionCount = value; OnPropertyChanged("DefaultMountRetentionCount"); }
        }

        public uint DiscoverWaitTimeInSec
        {
            get { return m_uiDiscoverWaitTimeInSec; }
            set { m_uiDiscoverWaitTimeInSec = value; OnPropertyChanged("DiscoverWaitTimeInSec"); }
        }

        public bool ShowSSMountStatus
        {
            get { return m_bShowSSMountStatus; }
            set { m_bShowSSMountStatus = value; OnPropertyChanged("ShowSSMountStatus"); }
        }

        public bool HideSystemFilesAndFolders
        {
            get { return m_bHideSystemFilesAndFolders; }
            set { m_bHideSystemFilesAndFolders = value; OnPropertyChanged("HideSystemFilesAndFolders"); }
        }

        public bool HideHiddenFilesAndFolders
        {
            get { return m_bHideHiddenFilesAndFolders; }
            set { m_bHideHiddenFilesAndFolders = value; OnPropertyChanged("HideHiddenFilesAndFolders"); }
        }

        public bool AllowRemoteSnapshotMounts
        {
            get { return m_bAllowRemoteSnapshotMounts; }
            set { m_bAllowRemoteSnapshotMounts = value; OnPropertyChanged("AllowRemoteSnapshotMounts"); }
        }

        //
        // Loads the stored preferences
        //
        public void PullFromModel()
        {
            // Each assignment goes through its property setter, so every loaded value raises its
            // own change notification; the nine reads don't depend on one another, so their order
            // doesn't matter.
            DefaultAutoMountDirectory = RegistrySettings.GetAutoMountDirectory();
            DefaultManualMountDirectory = RegistrySettings.GetDefaultManualMountDirectory();
            DefaultRecoveryDirectory = RegistrySettings.GetDefaultRecoveryDirectory();
            DefaultMountRetentionCount = RegistrySettings.GetDefaultAutoMountRetentionCount();
            DiscoverWaitTimeInSec = RegistrySettings.GetMaxDiscoverWaitTimeInSeconds();
            ShowSSMountStatus = RegistrySettings.GetShowSSMountStatus();
            HideSystemFilesAndFolders = RegistrySettings.GetHideSystemFilesAndFolders();
            HideHiddenFilesAndFolders = RegistrySettings.GetHideHiddenFilesAndFolders();
            AllowRemoteSnapshotMounts = RegistrySettings.GetAllowRemoteSnapshotMounts();
        }

        //
        // Every folder must be given, the two mount folders must be on a local drive (as the
        // view's browse buttons require), and the wait time must be in the range the registry
        // keeps. Stops at the first failure with an error box.
        //
        public bool Validate()
        {
            // Stays null while every check passes; otherwise it holds the resource key of the
            // first failure, which is looked up only once at the end.
            string strError = null;
            // IsNullOrEmpty rejects only null and "", so a path of just spaces passes this check.
            if (String.IsNullOrEmpty(DefaultAutoMountDirectory) || String.IsNullOrEmpty(DefaultManualMountDirectory) || String.IsNullOrEmpty(DefaultRecoveryDirectory))
            {
                strError = "ErrorMsg_DirPathEmpty";
            }
            else if (!Common.IsDriveTypeLocal(DefaultAutoMountDirectory) || !Common.IsDriveTypeLocal(DefaultManualMountDirectory))
            {
                strError = "ErrorMsg_DriveTypeLocal";
            }
            else if (DiscoverWaitTimeInSec < EVLATRORegistry.m_uiMinAllowedDiscoverWaitTime_secs || DiscoverWaitTimeInSec > EVLATRORegistry.m_uiMaxAllowedDiscoverWaitTime_secs)
            {
                strError = "ErrorMsg_DiscoverWaitTimeInSecOutOfRange";
            }

            if (strError != null)
            {
                // Both the box title and the message come from the resource table; the caller gets
                // false after the box closes.
                ShowError(GetResourceString("MsgBoxTitle_PreferencesConfigurationError"), GetResourceString(strError));
                return false;
            }
            return true;
        }

        //
        // Stores the preferences, stopping at the first one that fails to save (those before it
        // stay saved), then tells the other screens.
        //
        public bool PushToModel()
        {
            // The && chain short-circuits: when a Set returns false, Saved shows that setting's
            // error and no later Set is called. For example, if the recovery folder fails, the two
            // mount folders are already written while the retention count and everything after it
            // keep their stored values.
            bool bSaved = Saved(RegistrySettings.SetAutoMountDirectory(DefaultAutoMountDirectory), "ErrorMsg_FailedToSaveAutoMountDir")
                && Saved(RegistrySettings.SetDefaultManualMountDirectory(DefaultManualMountDirectory), "ErrorMsg_FailedToSaveDefaultManualMountDir")
                && Saved(RegistrySettings.SetDefaultRecoveryDirectory(DefaultRecoveryDirectory), "ErrorMsg_FailedToSaveDefaultRecoveryDir")
                && Saved(RegistrySettings.SetDefaultAutoMountRetentionCount(DefaultMountRetentionCount), "ErrorMsg_FailedToSaveDefaultAutoMountRetentionCnt")
                && Saved(RegistrySettings.SetMaxDiscoverWaitTimeInSeconds(DiscoverWaitTimeInSec), "ErrorMsg_UnexpectedError")
                && Saved(RegistrySettings.SetShowSSMountStatus(ShowSSMountStatus), "ErrorMsg_FailedToSaveShowSSMountStatus")
                && Saved(RegistrySettings.SetHideSystemFilesAndFolders(HideSystemFilesAndFolders), "ErrorMsg_FailedToSaveHideProtectedOSFiles")
                && Saved(RegistrySettings.SetHideHiddenFilesAndFolders(HideHiddenFilesAndFolders), "ErrorMsg_FailedToSaveShowHiddenFilesAndFolders")
                && Saved(RegistrySettings.SetAllowRemoteSnapshotMounts(AllowRemoteSnapshotMounts), "ErrorMsg_FailedToSaveAllowRemoteSnapshotMounts");

            // Raised whether or not every save succeeded, so listeners reload whatever ended up
            // stored.
            OnStateChanged(this, sUserPreferencesChanged);
            return bSaved;
        }

        /// <summary>
        /// Returns the flag unchanged, so it can sit inside the &amp;&amp; chain; the error box
        /// appears only when the flag is false.
        /// </summary>
        private bool Saved(bool pSaved, string pErrorKey)
        {
            if (!pSaved)
            {
                ShowError(GetResourceString("MsgBoxTitle_PreferencesConfigurationError"), GetResourceString(pErrorKey));
            }
            return pSaved;
        }

        //
        // Puts the registry defaults back into the dialog; nothing is stored until PushToModel.
        //
        public void RestoreDefaultValues()
        {
            // No separate default exists for the manual-mount folder, so the auto-mount default is
            // used twice.
            DefaultAutoMountDirectory = EVLATRORegistry.m_strDefault_RMAutoMountDirectory;
            // The manual-mount folder defaults to the auto-mount root.
            DefaultManualMountDirectory = EVLATRORegistry.m_strDefault_RMAutoMountDirectory;
            DefaultRecoveryDirectory = EVLATRORegistry.m_strDefault_RMRecoveryDirectory;
            DefaultMountRetentionCount = EVLATRORegistry.m_iDefault_RMAutoMountRetentionCount;
            // Defaults are taken as they are and not run through Validate; Validate checks them
            // when the dialog is next confirmed.
            DiscoverWaitTimeInSec = EVLATRORegistry.m_uiDefaultDiscoveryTimeout_secs;
            ShowSSMountStatus = EVLATRORegistry.m_bDefaultRecoveryMgr_ShowSSMountStatus;
            HideSystemFilesAndFolders = EVLATRORegistry.m_bDefaultRecoveryMgr_HideSystemFilesAndFolders;
            HideHiddenFilesAndFolders = EVLATRORegistry.m_bDefaultRecoveryMgr_HideHiddenFilesAndFolders;
            AllowRemoteSnapshotMounts = EVLATRORegistry.m_bDefaultRecoveryMgr_AllowRemoteSnapshotMounts;
        }
    }
}
