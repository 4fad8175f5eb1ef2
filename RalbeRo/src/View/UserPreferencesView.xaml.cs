/*
 * Edits the user's default folders and options through a view model that the XAML declares as this
 * view's data context. The folder pickers write the chosen path into a text box and push it
 * straight to the binding. Validate runs the view's binding checks, then the view model's, and
 * only then copies the values to the model. The window position is read from and written to the
 * registry under a Preferences slot.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using FenvoLio;
using RalbeRo.ViewModel;
using static FenvoLio.API;
using System.Text.RegularExpressions;



namespace RalbeRo.View
{
	public partial class UserPreferencesView : ValidationBaseView
	{
		public UserPreferencesView()
			: base()
		{
			InitializeComponent();
		}

		#region Methods
		public override bool Validate()
		{
			// The && chain short-circuits, so PushToModel runs only when both the view's bindings
			// and the view model report valid; a failed check leaves the model unchanged.
			return MainWindow.IsValid(this) && xUserPreferencesViewModel.Validate() && xUserPreferencesViewModel.PushToModel();
		}

		public override void UpdateValidationFeedback()
		{
			// Forcing the source update re-runs validation on the two path boxes, so their errors
			// show even when the user has not edited them.
			xTextBoxSource.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			xTextBoxDestination.GetBindingExpression(TextBox.TextProperty).UpdateSource();
		}
		#endregion Methods

		#region EventHandler
		private void BrowseButtonSourcePath_Click(object sender, RoutedEventArgs e)
		{
			BrowseButtonToTextBox(xTextBoxSource, xUserPreferencesViewModel.DefaultAutoMountDirectory);
		}

		private void BrowseButtonDestinationPath_Click(object sender, RoutedEventArgs e)
		{
			BrowseButtonToTextBox(xTextBoxDestination, xUserPreferencesViewModel.DefaultRecoveryDirectory);
		}

		private void BrowseButtonManualMountDir_Click(object sender, RoutedEventArgs e)
		{
			BrowseButtonToTextBox(xTextBoxManualMountDir, xUserPreferencesViewModel.DefaultManualMountDirectory);
		}
		
		private void BrowseButtonToTextBox(TextBox pTextBox, string pDefaultPath)
		{
			System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
				
			folderDialog.SelectedPath = pDefaultPath;

			if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Only the destination (recovery) folder may be on a non-local drive. The
				// auto-mount and manual-mount choices must pass the local-drive check, or they are
				// dropped after the error box.
				if(pTextBox.Name != xTextBoxDestination.Name)
				{
					if(!Common.IsDriveTypeLocal(folderDialog.SelectedPath))
                {
							BaseViewModel.ShowError(
										BaseViewModel.GetResourceString("MsgBoxTitle_Mount"),
										BaseViewModel.GetResourceString("ErrorMsg_DriveTypeLocal"));

						return;
					}
				}
	

				pTextBox.Text = folderDialog.SelectedPath;
				// Setting Text in code does not write through a default TextBox binding until
				// focus leaves the box, so the source is updated explicitly here.
				pTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			}
		}

		private void UserPreferenceHelpIconButton_Click(object sender, RoutedEventArgs e)
		{
	 		BaseViewModel.OpenHelpFile(@"Preferences");
		}

		private void xTextBoxDiscoverWaitTimeInSec_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			Regex regex = new Regex("[0-9]");
		  // Setting Handled to true cancels the input: typing '7' matches and gets through, while
		  // typing 'x' does not match and is swallowed.
		  e.Handled=!regex.IsMatch(e.Text);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Int32 iTop=0, iLeft=0, iWidth=0, iHeight=0;

			NorlaTor.EVLATRORegistry.RecoveryMgr_GetLastWindowPos_Preferences(out iTop, out iLeft, out iWidth, out iHeight);

			Rect LastWndPos = new Rect((Double)iLeft, (Double)iTop, (Double)iWidth, (Double)iHeight);
		}

		public override void StoreWindowLastPos(Int32 iTop, Int32 iLeft, Int32 iWidth, Int32 iHeight)
		{
			NorlaTor.EVLATRORegistry.RecoveryMgr_SetLastWindowPos_Preferences(iTop, iLeft,
				iWidth, iHeight);
		}

		private void RestoreDefaultBtn_Click(object sender, RoutedEventArgs e)
		{
			xUserPreferencesViewModel.RestoreDefaultValues();
		}
		#endregion EventHandler
	}
}
