using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using FenvoLio;
using NorlaTor;
using System.Windows;
using System.Diagnostics;
using System.IO;

namespace RalbeRo.ViewModel
{
    public class OLUAvailableUpgradesViewModel : BaseViewModel
    {
        private string m_strCurrentVersion;
        public bool m_bEnableSystemTrayNotificationForUpdates;

        private ObservableCollectionNotify<FileDetailOnlineUpgrade> m_AvailableVersionCollection;

        public OLUAvailableUpgradesViewModel()
            : base(BaseViewModel.GetResourceString("WindowTitle_OLUUpgrades"), "")
        {
            EVLATRORegistry.RecoveryManager_GetInstalledVersion(out this.m_strCurrentVersion);
            Version ver = new Version(this.m_strCurrentVersion);

            m_AvailableVersionCollection = new ObservableCollectionNotify<FileDetailOnlineUpgrade>();
            GetAvailableVersions();

            // system tray notification
            m_bEnableSystemTrayNotificationForUpdates = EVLATRORegistry.RecoveryMgr_GetOLUNotificationAutoRun();

        }

        #region methods

        public string CurrentVersion
        {
            get { 
                return m_strCurrentVersion; 
            }
            set
            {
                m_strCurrentVersion = value;
                OnPropertyChanged("CurrentVersion");
            }
        }

        public string TimeLastUpdateText
        {
            get
            {
                string strLastUpdate = "------";
                try
                {
                    string strFileName = "upgrades.xml";
                    string strDownloadPath = RegistrySettings.GetOLUDownloadDirectory();
                    string strUpgradesFileName = Path.Combine(strDownloadPath, strFileName);

                    FileInfo oFileInfo = new FileInfo(strUpgradesFileName);
                    if (oFileInfo.Exists)
                    {
                        DateTime dtUpdateDateTime = oFileInfo.LastWriteTime;
                        strLastUpdate = dtUpdateDateTime.ToShortDateString() + " " + dtUpdateDateTime.ToLongTimeString();
                    }

                }
                catch (Exception)
                { }
                return strLastUpdate;
            }
        }

        public string AreNoUpdatesAvailableText
        {
            get
            {
                string strNoUpdates = "";
                if (this.m_AvailableVersionCollection.Count == 0)
                {
                    strNoUpdates = BaseViewModel.GetResourceString("LBL_OLUAvailUpdates_NoUpdatesFound");
                }
                return strNoUpdates;
            }
        }

        public ObservableCollection<FileDetailOnlineUpgrade> Items
        {
            get
            {
                return m_AvailableVersionCollection;
            }
        }

        public string SystemTrayNotificationCheckBoxToolTip
        {
            get
            {
                string strTT = BaseViewModel.GetResourceString("TT_OLU_EnableSystemTrayNotification");
                if (EVLATRORegistry.RecoveryMgr_GetOLUNotificationAutoRun())
                {
                    // tool tip - prereq: checkbox is checked!
                    string strAppPathSysTrayNotificationTool = EVLATRORegistry.RecoveryMgr_GetAppPathSysTrayNotificationTool();
                    if (
                        (File.Exists(strAppPathSysTrayNotificationTool)) &&
                        (EVLATROUtils.IsProcessOpenByPath(strAppPathSysTrayNotificationTool))
                        )
                    {
                        strTT = BaseViewModel.GetResourceString("TT_OLU_SystemTrayNotificationEnabledAndRunning");
                    }
                    else
                    {
                        strTT = BaseViewModel.GetResourceString("TT_OLU_SystemTrayNotificationEnabledNotRunning");
                    }
                }
                return strTT;
            }
        }


        public bool EnableSystemTrayNotificationForUpdates
        {
            get
            {
                return m_bEnableSystemTrayNotificationForUpdates;
            }
            set
            {
                bool value1 = value;
                m_bEnableSystemTrayNotificationForUpdates = EVLATRORegistry.RecoveryMgr_SetOLUNotificationAutoRun(value1);
                OnPropertyChanged("EnableSystemTrayNotificationForUpdates");
                if (value1)
                {
                    // information pop-up: let the user know the notifier will be started at login
                    if (EVLATROUtils.IsServiceRunning("HP_StoreVirtual_RecoveryManager_OLU")) // service name
                    {
                        // tray notification tool - if service is running, then start the notifier
                        string strAppPathSysTrayNotificationTool = EVLATRORegistry.RecoveryMgr_GetAppPathSysTrayNotificationTool();
                        if (
                            (File.Exists(strAppPathSysTrayNotificationTool)) &&
                            (!EVLATROUtils.IsProcessOpenByPath(strAppPathSysTrayNotificationTool))
                            )
                        {
                            try
                            {
                                // launch the executable, and let it terminate; it will remain in the system tray
                                Process process = new Process();
                                process.StartInfo.FileName = strAppPathSysTrayNotificationTool;
                                process.Start();
                                BaseViewModel.ShowInformation(
                                    BaseViewModel.GetResourceString("MsgBoxTitle_OLUSysTrayNotification"), 
                                    BaseViewModel.GetResourceString("InfoMsg_OLUNotificationStarted")
                                    );
                            }
                            catch (Exception )
                            {
                            }
                        }

                    }
                    else
                    {
                        BaseViewModel.ShowInformation(
                            BaseViewModel.GetResourceString("MsgBoxTitle_OLUSysTrayNotification"),
                            BaseViewModel.GetResourceString("WarningMsg_OLUNotification_OLUServiceNotRunning")
                            );
                    }
                }
            }
        }


        public void RefreshAvailableInstallers(bool bShowPopUpMsg)
        {
            // download upgrades.xml file to the APP_DATA folder for parsing
            // parse the xml file and show the list of 'later' available INSTALLERS to be downloaded
            //    and given the option to invoke

            Mouse.OverrideCursor = Cursors.Wait;

            bool bDownloaded = GetLatestUpgradeXml();
            GetAvailableVersions();

            Mouse.OverrideCursor = null;

            // show a pop-up message if there are no updates available and 'bShowPopUpMsg' is true (generally will
            // be the case for manual 'check for updates', but not for system-timer initiated refreshes
            if (bShowPopUpMsg)
            {
                if ((bDownloaded) && (this.m_AvailableVersionCollection.Count == 0))
                {
                    BaseViewModel.ShowInformation(
                        BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"),
                        BaseViewModel.GetResourceString("InfoMsg_NoUpdatesAreAvailable"));
                }
            }
            OnStateChanged(this, sUpgradesAvailableChanged);

            OnPropertyChanged("CurrentVersion");
            OnPropertyChanged("AreNoUpdatesAvailableText");

        }

        public void GetAvailableVersions()
        {
            this.m_AvailableVersionCollection.Notify = false;
            this.m_AvailableVersionCollection.Clear();

            string strErrMsg = "";
            List<FileDetailOnlineUpgrade> AvailableInstallers;
            string strFileName = "upgrades.xml";
            string strDownloadPath = RegistrySettings.GetOLUDownloadDirectory();
            string strUpgradesFileName = Path.Combine(strDownloadPath, strFileName);

            bool bRet = RecoveryManagerOLUSupport.GetAvailableInstallerVersionsFromUpgradesXmlFile(
                strUpgradesFileName, // e.g.  <OLU download directory>/upgrades.xml
                out AvailableInstallers, // e.g.  (1.8.* / 1.8.126), (1.9.161 / 1.9.161), etc...
                out strErrMsg);

            if (bRet)
            {
                foreach (FileDetailOnlineUpgrade file in AvailableInstallers)
                {
                    m_AvailableVersionCollection.Add(file);
                }
            }
            

            this.m_AvailableVersionCollection.NotifyReset();
        }



        public bool GetLatestUpgradeXml()
        {
            /// 1. remove any existing 'upgrades.xml' file
            /// 2. download the latest upgrades.xml file from the download destination
            
            string strFileName = "upgrades.xml";
            bool bSuccess = PullFileToTheDownloadDirectory(strFileName, true); // true: overwrite the upgrades.xml file
            if (bSuccess)
            {
                // internal prop notify of a file's timestamp -
                OnPropertyChanged("TimeLastUpdateText");
            }

            OnPropertyChanged("AreNoUpdatesAvailableText");

            return bSuccess;
        }

        public bool DownloadInstaller(FileDetailOnlineUpgrade pFile)
        {
            // Download the installer specified from the download destination into a preset directory.  If download
            // fails, return false.
            // 
            // *** notice ***: you won't know if the file downloaded successfully until after the file downloads,
            //  only after the file downloads will you know the size and if you can further upgrade to the downloaded
            //  file.

            if (pFile == null) return false;

            string strFileName = pFile.Filename;

            if (!IsPathInsideDirectory(RegistrySettings.GetOLUDownloadDirectory(), strFileName))
            {
                Common.LogMessage("OLUAvailableUpgradesViewModel::DownloadInstaller - file name resolves outside the download directory: " +
                    strFileName);
                return false;
            }

            bool bSuccess = PullFileToTheDownloadDirectory(strFileName, false); // false: keep an already downloaded installer
            if (bSuccess)
            {
                // update pFile download status
                string strDownloadPath = RegistrySettings.GetOLUDownloadDirectory();
                pFile.UpdateInstallerDownloadStatus(strDownloadPath);
            }
            return bSuccess;
        }

        public bool PullFileToTheDownloadDirectory(string strFileName, bool bOverWriteIfExists)
        {
            /// 1. remove any existing file if overwriting
            /// 2. download a specific file from the defined File Download Destination into a preset download directory.
            /// 3. if can't - display an error and return false

            EVLATRORegistry.RecoveryManagerOLUSourceType eType = RegistrySettings.GetOLUSource();
            string strDownloadPath = RegistrySettings.GetOLUDownloadDirectory();


            string strErrDetails = "";
            bool bRetVal = RecoveryManagerOLUSupport.PullFileToTheDownloadDirectory(
                eType, strDownloadPath, strFileName, bOverWriteIfExists, out strErrDetails);
            if (!bRetVal)
            {
                Common.LogMessage("OLUAvailableUpgradesViewModel::PullFileToTheDownloadDirectory - failed to download file: " +
                    strFileName + "\r\n" +
                    "Error: " + strErrDetails);
                BaseViewModel.ShowError(
                    BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"),
                    strErrDetails);
            }

            return bRetVal;
        }

        public void CleanupDownloadDirectory()
        {
            // ALL files in the Download directory that aren't upgrades.xml file nor a "later-version" file.
            // NOTICE: should ALWAYS be able to remove any partial downloads, but needs to be able to PRESERVE
            //  the already downloaded files beyond the currently installed version

            string strDownloadPath = RegistrySettings.GetOLUDownloadDirectory();
            RecoveryManagerOLUSupport.CleanupOLUDownloadDirectory(
                strDownloadPath,
                this.m_strCurrentVersion  // Currently applied version - this version.
                );
        }


        public void InvokeRecoveryManagerInstaller(FileDetailOnlineUpgrade pFile)
        {
            // An installer for the selected version has been downloaded into the download destination directory;
            // verify its checksum, start it and shut down.

            // notice: product files already DOWNLOAD-ed
            string strDownloadPath = RegistrySettings.GetOLUDownloadDirectory();
            string strInstallerFileAndPath = Path.Combine(strDownloadPath, pFile.Filename);

            try
            {
                if (!IsPathInsideDirectory(strDownloadPath, pFile.Filename))
                {
                    Common.LogError(
                        "OLUAvailableUpgradesViewModel::InvokeRecoveryManagerInstaller - installer path resolves outside the download directory: " + strInstallerFileAndPath);
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"),
                        "Failed to start the installer: " + strInstallerFileAndPath);
                    return;
                }

                if (!Common.CompareMd5(strInstallerFileAndPath, pFile.MD5))
                {
                    BaseViewModel.ShowError(
                        BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"),
                        BaseViewModel.GetResourceString("ErrorMsg_MD5Mismatch"));
                    return;
                }

                System.Diagnostics.Process.Start(strInstallerFileAndPath);
                Common.LogError(
                    "OLUAvailableUpgradesViewModel::InvokeRecoveryManagerInstaller - started installer, shutting down: " + strInstallerFileAndPath);
                Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                Common.LogError(
                    "OLUAvailableUpgradesViewModel::InvokeRecoveryManagerInstaller - failed to start the installer: " + strInstallerFileAndPath, e);
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"),
                    "Failed to start the installer: " + strInstallerFileAndPath + "\r\n" + e.Message);
            }

        }

        private static bool IsPathInsideDirectory(string strDirectory, string strFileName)
        {
            if (string.IsNullOrEmpty(strFileName))
                return false;
            try
            {
                string strDir = strDirectory ?? "";
                string strBase = Path.GetFullPath(strDir.Length == 0 ? "." : strDir)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string strFull = Path.GetFullPath(Path.Combine(strDir, strFileName));
                return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

    }
}
