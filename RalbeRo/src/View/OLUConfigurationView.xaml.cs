/*
 * Edits the automatic update settings held by the OLUConfigurationViewModel instance that the XAML
 * creates as a resource and uses as the data context. Most fields reach that view model through
 * two-way bindings. The password box, the source combo box and the folder dialogs write to it from
 * the handlers here. Validate checks the chosen source, then the download directory, and only then
 * asks the view model to save, so saving happens only after every check passes. The Test button
 * runs the same FTP field checks before it tries the connection. An FTP source whose test is
 * required is refused until the credential is marked as tested.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using FenvoLio;
using RalbeRo.ViewModel;
using NorlaTor;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for OLUConfigurationView
    /// </summary>
    public partial class OLUConfigurationView : ValidationBaseView
    {
        /// <summary>
        /// True only while InitializeComponent runs, so password events raised while the XAML loads
        /// are not written into the view model.
        /// </summary>
        bool m_bInitializationActive = false;
        /// <summary>
        /// Constructor for the view.
        /// </summary>
        public OLUConfigurationView()
        {
            m_bInitializationActive = true;
            this.InitializeComponent();
            m_bInitializationActive = false;
        }
        #region Control Handlers
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            int w = 0, h = 0;
            int t = 0, l = 0;
            // Reads the stored position for this screen from the registry through out parameters
            // in the order top, left, width, height; Rect takes left as X and top as Y.
            EVLATRORegistry.RecoveryMgr_GetLastWindowPos_OLUConfig(out t, out l, out w, out h);
            Rect lastPosition = new Rect(l, t, w, h);

            string pwd = xOnlineUpgradeViewModel.FTPPassword;
            // The password box has no binding, so it is only cleared here when the view model
            // holds no password; a stored password is never copied into the box.
            if (String.IsNullOrEmpty(pwd))
            {
                xFTPPasswordTextBox.Password = "";
            }
        }
        private void OnBtnClicked_SetDownloadDirectory(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog browseDlg = new System.Windows.Forms.FolderBrowserDialog();
            browseDlg.ShowNewFolderButton = true;
            browseDlg.SelectedPath = xOnlineUpgradeViewModel.DownloadDirectoryPath;
            browseDlg.Description = BaseViewModel.GetResourceString("BrowseDialogDescription_SelectDownloadDirectory");
            if (System.Windows.Forms.DialogResult.OK == browseDlg.ShowDialog())
            {
                string selectedPath = browseDlg.SelectedPath;

                // A folder on a mapped network drive is stored as its UNC path, so the saved value
                // names the share itself rather than a drive letter that exists only where it is
                // mapped.
                if (Common.IsDriveTypeNetwork(browseDlg.SelectedPath))
                {
                    // convert the mapped drive in to UNCPath
                    selectedPath = EVLATROUtils.GetUNCPath(selectedPath);
                }

                xOnlineUpgradeViewModel.DownloadDirectoryPath = selectedPath;
            }
        }

        private void OnBtnClicked_SetNetworkSourcePath(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog browseDlg = new System.Windows.Forms.FolderBrowserDialog();
            browseDlg.SelectedPath = xOnlineUpgradeViewModel.NetworkSharedUpgradesDirectoryPath;
            browseDlg.Description = BaseViewModel.GetResourceString("BrowseDialogDescription_SelectNetworkSourceDirectory");
            if (System.Windows.Forms.DialogResult.OK == browseDlg.ShowDialog())
            {
                string selectedPath = browseDlg.SelectedPath;

                // Same mapped-drive to UNC conversion as for the download directory; Validate
                // later checks only that this path is not empty.
                if (Common.IsDriveTypeNetwork(browseDlg.SelectedPath))
                {
                    // convert the mapped drive in to UNCPath
                    selectedPath = EVLATROUtils.GetUNCPath(selectedPath);
                }

                xOnlineUpgradeViewModel.NetworkSharedUpgradesDirectoryPath = selectedPath;
            }
        }
        private void OnSelectionChanged_SourceType(object sender, SelectionChangedEventArgs e)
        {
            // The null check lets this handler also be called directly without event arguments.
            if (e != null)
            {
                e.Handled = true;
            }

            // Items are pairs of source type and display text, and the XAML shows the Value part;
            // only the Key is stored, and Validate branches on it.
            KeyValuePair<EVLATRORegistry.RecoveryManagerOLUSourceType, string> oSelected = (KeyValuePair<EVLATRORegistry.RecoveryManagerOLUSourceType, string>)(xSelectUgradeOption.SelectedItem);
            xOnlineUpgradeViewModel.UpdateSource = oSelected.Key;
        }
        private void TestBtn_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // A blank URL, user name or password stops the test with an error before any
            // connection is attempted.
            if (ValidateFTP())
            {
                bool success = false;
                string errorMessage = "";

                // The wait cursor covers only the connection check and is disposed before any
                // error box appears.
                WaitCursor waitCursor = new WaitCursor();
                success = xOnlineUpgradeViewModel.CheckFtpConnection(out errorMessage);
                waitCursor.Dispose();
                if (!success)
                {
                    // Only failure is reported; a successful test shows no message.
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"), errorMessage);
                }
            }
        }
        private void xFTPPasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            string pPassword = xFTPPasswordTextBox.Password;

            // PasswordBox.Password cannot be bound, so every change is copied into the view model
            // by hand, except during initialization.
            if (m_bInitializationActive)
            { // Avoid overriding during initialization
                return;
            }
            xOnlineUpgradeViewModel.FTPPassword = pPassword;
        }
        #endregion Control Handlers
        #region Validate
        public override bool Validate()
        {
            // Source-specific checks come first; any failure returns before the download directory
            // is checked or anything is saved.
            if (xOnlineUpgradeViewModel.UpdateSource == EVLATRORegistry.RecoveryManagerOLUSourceType.eOtherFTP)
            {
                if (ValidateFTP())
                {
                    // Passing the field checks is not enough when the view model requires a test:
                    // the credential must also be marked as tested.
                    if (xOnlineUpgradeViewModel.IsTestRequiredForFTP())
                    {
                        if (!xOnlineUpgradeViewModel.IsCredentialTested)
                        {
                            BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"), BaseViewModel.GetResourceString("ErrorMsg_TestCredentails"));
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (xOnlineUpgradeViewModel.UpdateSource == EVLATRORegistry.RecoveryManagerOLUSourceType.eNetworkShare)
            {
                if (String.IsNullOrEmpty(xOnlineUpgradeViewModel.NetworkSharedUpgradesDirectoryPath))
                {
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"), BaseViewModel.GetResourceString("ErrorMsg_DriveTypeLocalOrNetwork"));
                    return false;
                }
                else if (!EVLATROUtils.IsInDomain())
                {
                    // Not being in a domain only warns; validation goes on to the download
                    // directory check.
                    BaseViewModel.ShowWarning(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"), BaseViewModel.GetResourceString("WarningMsg_NetworkShareSource_NotInDomain"));
                }
            }
            else if (xOnlineUpgradeViewModel.UpdateSource == EVLATRORegistry.RecoveryManagerOLUSourceType.eHPStoreVirtualOnline)
            {
                // nothing to validate for the online source
            }

            // Required for every source type, including the online source, which has no checks of
            // its own.
            if (String.IsNullOrEmpty(xOnlineUpgradeViewModel.DownloadDirectoryPath))
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"), BaseViewModel.GetResourceString("ErrorMsg_DownloadDirectory"));
                return false;
            }
            // The save result becomes the validation result, so a failed save also fails
            // validation.
            return xOnlineUpgradeViewModel.SaveDetails();
        }
        public bool ValidateFTP()
        {
            // Fields are checked in the order URL, user name, password, and only the first blank
            // one is reported; for example, a filled URL with blank user name and password shows
            // only the user name error.
            if (String.IsNullOrEmpty(xOnlineUpgradeViewModel.FTPUrl))
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"), BaseViewModel.GetResourceString("ErrorMsg_FTPUrlBlank"));
                return false;
            }
            else if (string.IsNullOrEmpty(xOnlineUpgradeViewModel.FTPUsername))
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"), BaseViewModel.GetResourceString("ErrorMsg_FTPUsername"));
                return false;
            }
            else if (string.IsNullOrEmpty(xOnlineUpgradeViewModel.FTPPassword))
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_OnlineUpgrade"), BaseViewModel.GetResourceString("ErrorMsg_FTPPassword"));
                return false;
            }
            return true;
        }
        #endregion Validate

        public override void StoreWindowLastPos(int iTop, int iLeft, int iWidth, int iHeight)
        {
            EVLATRORegistry.RecoveryMgr_SetLastWindowPos_OLUConfig(iTop, iLeft, iWidth, iHeight);
        }

        private void RestoreDefaultDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            xOnlineUpgradeViewModel.RestoreDefaultDownloadDirectoryPath();
        }

    }
}
