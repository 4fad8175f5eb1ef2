/*
 * Code-behind for the credentials dialog, working against the view model declared as a resource in
 * its markup. The method combo picks one of four modes (edit, discover by IP, discover by name,
 * delete) and enables the matching controls. The group combo, bound to the view model's
 * ManagementGroupNames, copies the chosen Credentials into the boxes. Test validates the fields,
 * copies them into the view model's Credentials and verifies them. Validate saves only credentials
 * that passed a test and were not edited since, or deletes the selected group after confirmation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;


using System.Net.NetworkInformation;
using FenvoLio;
using RalbeRo.ViewModel;
using RalbeRo.Model;

using NorlaTor;


namespace RalbeRo.View {
    /// <summary>
    /// Interaction logic for AddManagementGroupView.xaml
    /// </summary>
    public partial class AddManagementGroupView : ValidationBaseView
    {
        public AddManagementGroupView() {

            InitializeComponent();

            // Selecting the first method raises xSelectDiscoveryMethodCombo_SelectionChanged,
            // which passes the mode to the view model and sets which controls are enabled, so the
            // dialog opens in the first mode's layout.
            xSelectDiscoveryMethod.SelectedIndex = 0;

            this.Loaded += delegate {
                this.xIpAddressTextBox.Focus();
            };
        }

        /// <summary>
        /// Returns true only when a save or a delete succeeded, so a failed check, a shown error or
        /// a declined confirmation all give false.
        /// </summary>
        public override bool Validate() {
            if (!ValidateControls()) {
                return (false);
            }
            
            string username = this.xUsernameTextBox.Text;
            string password = this.xPasswordBox.Password;
            string ip = this.xIpAddressTextBox.Text;
            string mgmtGrp = this.xCachedManagementGroupCombo.Text;
            
            Credentials currentCredentials = xAddManagementGroupViewModel.Credentials;
            bool bAddManagementGroupSucceeded = false;

            if (xAddManagementGroupViewModel.SelectedOption != AddManagementGroupViewModel.ManageCredentialsOption.deleteCredentials) {
                // In every mode but delete, the boxes must still hold exactly the values of the
                // view model's Credentials, and its TestedCredentials flag must be set;
                // string.CompareTo is nonzero against a null field, so unset credentials count as
                // untested. Example: a test passes, then the password is retyped; the comparison
                // differs, the error is shown, and false is returned until Test runs again.
                if (username.CompareTo(currentCredentials.UserName) != 0 ||
                    password.CompareTo(currentCredentials.Password) != 0 ||
                    ip.CompareTo(currentCredentials.IpAddress) != 0 ||
                    mgmtGrp.CompareTo(currentCredentials.ManagementGroup) != 0 ||
                    !currentCredentials.TestedCredentials) {

                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_CredentialVerification"),
                                            BaseViewModel.GetResourceString("ErrorMsg_CredentialsNotTested"));
                }
                else {
                    bAddManagementGroupSucceeded = xAddManagementGroupViewModel.SaveCredentials();
                }
            }
            else {
                
                string ConfirmationCaption = BaseViewModel.GetResourceString("MsgBoxTitle_ConfirmDelete");
                string ConfirmationMessage = string.Format("{0}: {1}?\n{2}", BaseViewModel.GetResourceString("WarningMsg_ConfirmDeleteManagementGroup"), mgmtGrp, BaseViewModel.GetResourceString("PleaseConfirm"));
                // Delete asks first; any answer but Yes leaves the cache as it is and returns
                // false.
                MessageBoxResult result = BaseViewModel.ShowQuestion(ConfirmationCaption, ConfirmationMessage);
                if (result == MessageBoxResult.Yes) {
                    
                    currentCredentials = CachedCredentials.GetManagementGroupCredentialsByName(mgmtGrp);
                    bAddManagementGroupSucceeded = xAddManagementGroupViewModel.DeleteCredentials();
                }
            }
 
            return (bAddManagementGroupSucceeded);      
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure, showing one message
        /// and focusing the control at fault. The mode sets the first check: discover by IP needs a
        /// well-formed address, while discover by name and delete need a selected group; edit has
        /// no case here. Except in delete mode, the user name, password and confirmation are then
        /// checked.
        /// </summary>
        private bool ValidateControls() {
            string username = this.xUsernameTextBox.Text;
            string password = this.xPasswordBox.Password;
            string confirmpassword = this.xConfirmPasswordBox.Password;

            AddManagementGroupViewModel.ManageCredentialsOption option = xAddManagementGroupViewModel.SelectedOption;
            switch (option) {
                case AddManagementGroupViewModel.ManageCredentialsOption.discoverByIP:
                    if (string.IsNullOrEmpty(this.xIpAddressTextBox.Text) || !EVLATROUtils.IsIPAddress(this.xIpAddressTextBox.Text)) {
                        BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_InvalidIPAddress"), BaseViewModel.GetResourceString("ErrorMsg_PleaseEnterValidIPAddress"));
                        this.xIpAddressTextBox.Focus();
                        return false;
                    }
                    break;
                case AddManagementGroupViewModel.ManageCredentialsOption.discoverByName:
                    if (this.xCachedManagementGroupCombo.SelectedItem == null) {
                        BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_InvalidGroup"), BaseViewModel.GetResourceString("ErrorMsg_ManagementGroupNotSelected"));
                        this.xCachedManagementGroupCombo.Focus();
                        return false;
                    }
                    break;
                case AddManagementGroupViewModel.ManageCredentialsOption.deleteCredentials:
                    if (this.xCachedManagementGroupCombo.SelectedItem == null) {
                        BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_InvalidGroup"), BaseViewModel.GetResourceString("ErrorMsg_ManagementGroupNotSelected"));
                        this.xCachedManagementGroupCombo.Focus();
                        return false;
                    }
                    break;
            }

            if (option != AddManagementGroupViewModel.ManageCredentialsOption.deleteCredentials) {
                if (string.IsNullOrEmpty(username) || !EVLATROUtils.IsValidUserName(username)) {
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_InvalidCredentials"), BaseViewModel.GetResourceString("ErrorMsg_EnterUsername"));
                    this.xUsernameTextBox.Focus();
                    return false;
                }

                // A rejected password clears both password boxes, so the user retypes the pair
                // rather than one of them.
                if (string.IsNullOrEmpty(password) || !EVLATROUtils.IsValidPassword(password)) {
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_InvalidCredentials"), BaseViewModel.GetResourceString("ErrorMsg_EnterPassword"));
                    this.xPasswordBox.Password = String.Empty;
                    this.xConfirmPasswordBox.Password = String.Empty;
                    this.xPasswordBox.Focus();                  
                    return false;
                }

                // An empty confirmation only moves focus; the typed password is kept.
                if (string.IsNullOrEmpty(confirmpassword)) {
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_InvalidCredentials"), BaseViewModel.GetResourceString("ErrorMsg_EnterConfirmPassword"));
                    this.xConfirmPasswordBox.Focus();                                        
                    return false;
                }

                // Equals is an ordinal, case-sensitive match, so "Secret" and "secret" count as a
                // mismatch.
                if (!password.Equals(confirmpassword)) {
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_InvalidCredentials"), BaseViewModel.GetResourceString("ErrorMsg_PasswordMismatch"));
                    this.xPasswordBox.Password = String.Empty;
                    this.xConfirmPasswordBox.Password = String.Empty;
                    this.xPasswordBox.Focus();                    
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the fields, asks the view model to discover groups, then selects the first
        /// result. That selection raises xCachedManagementGroupCombo_SelectionChanged, which fills
        /// the user name and password from the found entry. With no results, the selection is reset
        /// to -1 and the fields stay empty.
        /// </summary>
        private void DiscoverButton_Click(object sender, RoutedEventArgs e) {
            
            if (e != null) {
                e.Handled = true;
            }

            xIpAddressTextBox.Text = string.Empty;
            xUsernameTextBox.Text = string.Empty;
            xPasswordBox.Password = string.Empty;
            xConfirmPasswordBox.Password = string.Empty;

            xAddManagementGroupViewModel.DiscoverGroups();

            if (xCachedManagementGroupCombo.Items.Count > 0) {
                xCachedManagementGroupCombo.SelectedIndex = 0;
            }
            else {
                xCachedManagementGroupCombo.SelectedIndex = -1; 
            }
        }

        /// <summary>
        /// Validates, then overwrites the view model's Credentials with the typed values and asks
        /// the view model to verify them; Validate later relies on this object matching the boxes.
        /// </summary>
        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
           if (e != null) {
               e.Handled = true;
            }

            if (!ValidateControls()) {
                return;
            }

            // get the fields (make these local to allow for faster reference)
            string username = this.xUsernameTextBox.Text;
            string password = this.xPasswordBox.Password;
            string ip = this.xIpAddressTextBox.Text;
            string mgmtGrp = this.xCachedManagementGroupCombo.Text;

            Credentials creds = xAddManagementGroupViewModel.Credentials;
            creds.Clear();

            creds.UserName = this.xUsernameTextBox.Text;
            creds.Password = this.xPasswordBox.Password;
            
            AddManagementGroupViewModel.ManageCredentialsOption option = xAddManagementGroupViewModel.SelectedOption;

            // Delete mode ends here before any verification; that mode also disables this button.
            if (option == AddManagementGroupViewModel.ManageCredentialsOption.deleteCredentials) {
                return;
            }

            creds.ManagementGroup = mgmtGrp;
            creds.IpAddress = ip;
 
            bool bBadUsername;
            // On failure the password boxes are always emptied, and the user name only when the
            // view model flags it as the bad part.
            if (!xAddManagementGroupViewModel.VerifyCredentials(out bBadUsername))
            {
                if (bBadUsername) {
                    xUsernameTextBox.Text = string.Empty;
                }

                xPasswordBox.Password = string.Empty;
                xConfirmPasswordBox.Password = string.Empty;
                
                return;
            }

            // After a successful test by IP, the combo item whose ManagementGroup equals the one
            // now in the view model's Credentials is selected. That raises the combo's
            // SelectionChanged handler, which makes the item the view model's Credentials and
            // refills the boxes from it.
            if (option == AddManagementGroupViewModel.ManageCredentialsOption.discoverByIP) {
                
                foreach (Credentials c in xCachedManagementGroupCombo.Items)  {
                   if (c.ManagementGroup.Equals(xAddManagementGroupViewModel.Credentials.ManagementGroup)) {
                        xCachedManagementGroupCombo.SelectedItem = c;
                        break;
                    }
                }
            }
        }

        private void HelpIconButton_Click(object sender, RoutedEventArgs e)
        {
            BaseViewModel.OpenHelpFile(Global.m_strHelpHTMLId_AddCredentials);
        }

        /// <summary>
        /// F1 opens the same help topic as the ? button.
        /// </summary>
        private void OnWindowKey_Down(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.F1))
            {
                BaseViewModel.OpenHelpFile(Global.m_strHelpHTMLId_AddCredentials);
            }
        }

        /// <summary>
        /// Runs on every selection, including those set from code. The picked item becomes the view
        /// model's Credentials and its password goes into both boxes, so the confirmation check in
        /// ValidateControls passes for a stored entry without retyping.
        /// </summary>
        private void xCachedManagementGroupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
            }

            if (xCachedManagementGroupCombo.SelectedIndex > -1)
            {
                xAddManagementGroupViewModel.Credentials = xCachedManagementGroupCombo.SelectedItem as Credentials;
                xUsernameTextBox.Text = xAddManagementGroupViewModel.Credentials.UserName;
                xIpAddressTextBox.Text = xAddManagementGroupViewModel.Credentials.IpAddress;
                xPasswordBox.Password = xAddManagementGroupViewModel.Credentials.Password;
                xConfirmPasswordBox.Password = xAddManagementGroupViewModel.Credentials.Password;
            }
        }

        /// <summary>
        /// Every method change starts from empty boxes. The chosen KeyValuePair is then passed to
        /// the view model, whose SelectedOption decides which controls are enabled.
        /// </summary>
        private void xSelectDiscoveryMethodCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            if (e != null) {
                e.Handled = true;
            }
            
            xUsernameTextBox.Text = String.Empty;
            xPasswordBox.Password = String.Empty;
            xConfirmPasswordBox.Password = String.Empty;
            xIpAddressTextBox.Text = String.Empty;

            KeyValuePair<string, string> selValue = (KeyValuePair<string, string>)xSelectDiscoveryMethod.SelectedItem;
            xAddManagementGroupViewModel.SetSelectedMethod(selValue);
            AddManagementGroupViewModel.ManageCredentialsOption option = xAddManagementGroupViewModel.SelectedOption;
            
            switch (option) {
                
                case AddManagementGroupViewModel.ManageCredentialsOption.editCredentials:
                    xAddManagementGroupViewModel.LoadCachedManagementGroupsCredentials();
                    // Edit needs at least one cached group. With none, an error is shown and the
                    // method combo is set back to the first entry, which runs this handler again
                    // for that method.
                    if (xAddManagementGroupViewModel.ManagementGroupNames.Count < 1) {
                        BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_NoCachedGroups"), BaseViewModel.GetResourceString("ErrorMsg_NoCachedGroupCredentialsToEdit"));
                        xSelectDiscoveryMethod.SelectedIndex = 0;
                        return;
                    }
                    xDiscoverButton.IsEnabled = false;
                    xTestButton.IsEnabled = true;
                    xIpAddressTextBox.IsEnabled = true;
                    xUsernameTextBox.IsEnabled = true;
                    xPasswordBox.IsEnabled = true;
                    xConfirmPasswordBox.IsEnabled = true;
                    // Selecting the first cached group refills the boxes emptied above, through
                    // the group combo's SelectionChanged handler.
                    xCachedManagementGroupCombo.SelectedIndex = 0;
                    xCachedManagementGroupCombo.IsEnabled = true;
                    break;
                
                case AddManagementGroupViewModel.ManageCredentialsOption.discoverByIP:
                    xDiscoverButton.IsEnabled = false;
                    xTestButton.IsEnabled = true;
                    xIpAddressTextBox.IsEnabled = true;
                    xUsernameTextBox.IsEnabled = true;
                    xPasswordBox.IsEnabled = true;
                    xConfirmPasswordBox.IsEnabled = true;
                    // Both discovery modes empty the group list, so groups from an earlier mode
                    // can't be picked; by IP the combo is disabled, so the group is selected by
                    // Test rather than by the user.
                    xAddManagementGroupViewModel.ManagementGroupNames.Clear();
                    xCachedManagementGroupCombo.SelectedIndex = -1;
                    xCachedManagementGroupCombo.IsEnabled = false;
                    break;
                
                case AddManagementGroupViewModel.ManageCredentialsOption.discoverByName:
                    // By name, the group comes from Discover, so the address box is disabled and
                    // emptied.
                    xDiscoverButton.IsEnabled = true;
                    xTestButton.IsEnabled = true;
                    xIpAddressTextBox.IsEnabled = false;
                    xIpAddressTextBox.Text = String.Empty;
                    xUsernameTextBox.IsEnabled = true;
                    xPasswordBox.IsEnabled = true;
                    xConfirmPasswordBox.IsEnabled = true;
                    xAddManagementGroupViewModel.ManagementGroupNames.Clear();
                    xCachedManagementGroupCombo.SelectedIndex = -1;
                    xCachedManagementGroupCombo.IsEnabled = true;
                    break;
                
                case AddManagementGroupViewModel.ManageCredentialsOption.deleteCredentials:
                    xAddManagementGroupViewModel.LoadCachedManagementGroupsCredentials();
                    if (xAddManagementGroupViewModel.ManagementGroupNames.Count < 1) {
                        BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_NoCachedGroups"), BaseViewModel.GetResourceString("ErrorMsg_NoCachedGroupCredentialsToDelete"));
                        xSelectDiscoveryMethod.SelectedIndex = 0;
                        return;
                    }
                    // Delete only needs the group, so every other input and the Test button are
                    // disabled.
                    xDiscoverButton.IsEnabled = false;
                    xTestButton.IsEnabled = false;
                    xIpAddressTextBox.IsEnabled = false;
                    xUsernameTextBox.IsEnabled = false;
                    xPasswordBox.IsEnabled = false;
                    xConfirmPasswordBox.IsEnabled = false;
                    xCachedManagementGroupCombo.SelectedIndex = 0;
                    xCachedManagementGroupCombo.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Reads the last stored position and size for this dialog from the registry through out
        /// parameters, each preset to 0.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            int iLeft, iTop, iWidth, iHeight;
            iTop = 0;
            iLeft = 0;
            iWidth = 0;
            iHeight = 0;

            EVLATRORegistry.RecoveryMgr_GetLastWindowPos_Credentials(
                out iTop, out iLeft, out iWidth, out iHeight);

            Rect rectWindow = new Rect(iLeft, iTop, iWidth, iHeight);
        }

        /// <summary>
        /// Stores the given position and size of the dialog.
        /// </summary>
        public override void StoreWindowLastPos(int iTop, int iLeft, int iWidth, int iHeight)
        {
            EVLATRORegistry.RecoveryMgr_SetLastWindowPos_Credentials(
                iTop, iLeft, iWidth, iHeight);
        }
    }
}
