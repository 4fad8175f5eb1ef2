/*
 * Lists installer versions offered for upgrading the tool and drives one button that first
 * downloads and then installs the selected version. The button's label holds the state: the click
 * handler compares it with the Download resource text to pick the view model call. Selection
 * changes and a successful download rewrite that label. An Options dialog can change the upgrade
 * settings and, when upgrades stay enabled, queues a reload of the table. The window position is
 * stored in the registry under an OLU slot.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using FenvoLio;
using RalbeRo.ViewModel;
using NorlaTor;

namespace RalbeRo.View
{
	public partial class OLUAvailableUpgradesView : ValidationBaseView
	{
		/// <summary>
		/// This is the signature used to queue OnBtnClick_UpdateTable through the dispatcher with
		/// null sender and args.
		/// </summary>
		private delegate void BtnClickDelegate(object sender, RoutedEventArgs e);

		#region Constructors
		public OLUAvailableUpgradesView()
		{
			InitializeComponent();
			m_wndBtn_Download.Content = BaseViewModel.GetResourceString("BtnText_Download");
			// The button starts labelled Download and disabled; it becomes enabled only once the
			// list selection changes.
			m_wndBtn_Download.IsEnabled = false;

			xOLUAvailableUpgradesViewModel.CleanupDownloadDirectory();
		}
		#endregion Contructors

		#region Event Handlers
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Int32 iTop=0, iLeft=0, iWidth=0, iHeight=0;

			EVLATRORegistry.RecoveryMgr_GetLastWindowPos_OLU(out iTop, out iLeft, out iWidth, out iHeight);

			Rect LastWndPos = new Rect((Double)iTop, (Double)iLeft, (Double)iWidth, (Double)iHeight);
		}

		public override void StoreWindowLastPos(Int32 iTop, Int32 iLeft, Int32 iWidth, Int32 iHeight)
		{
			EVLATRORegistry.RecoveryMgr_SetLastWindowPos_OLU(
				iTop, iLeft, iWidth, iHeight);
		}

		private void OnBtnClicked_Options(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			//Because this view is dynamically created, pass the values of the View
			OkCancelDialog dialog = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(),
					BaseViewModel.GetResourceString(@"MsgBoxTitle_OnlineUpgrades"),
					new OLUConfigurationView());

			dialog.ShowDialog();

			if (dialog.DialogResult == true)
			{
				EVLATRORegistry.RecoveryManagerOLUTypes eOLUState = RegistrySettings.GetOLUState();
        		// The reload is queued only when the dialog closed with OK and the stored upgrade
        		// state is not "do not check automatically"; otherwise the table is left as it is.
        		if (eOLUState != EVLATRORegistry.RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates)
				{
					BtnClickDelegate theDelegate = new BtnClickDelegate(OnBtnClick_UpdateTable);
					Dispatcher.BeginInvoke(theDelegate, System.Windows.Threading.DispatcherPriority.Normal, null, null);
				}
			}
		}

		private void OnBtnClick_UpdateTable(object sender, RoutedEventArgs e)
		{
			bool bRefreshFromServer = false;

			// The flag is always false here, both for the Refresh button and for the call queued
			// after Options.
			xOLUAvailableUpgradesViewModel.RefreshAvailableInstallers(bRefreshFromServer);
		}

		private void OnBtnClicked_DownloadInstall(object sender, RoutedEventArgs e)
		{
			ListView theListView = null;
			
			theListView = xListView;
			if (theListView == null)
				return;

			// Exactly one version must be selected; selecting none or more than one shows the same
			// error.
			if(theListView.SelectedItems.Count < 1 || theListView.SelectedItems.Count > 1)
			{
				BaseViewModel.ShowError(
							BaseViewModel.GetResourceString(@"MsgBoxTitle_OnlineUpgrade"),
							BaseViewModel.GetResourceString(@"ErrorMsg_SelectAlteastOneVersion"));

				return;
			}

			//Download Button was clicked
			if (m_wndBtn_Download.Content.ToString() == BaseViewModel.GetResourceString("BtnText_Download"))
			{
				// This branch runs because the label read Download. The label text, not a separate
				// flag, picks the action, so it must match the strings set by the constructor and
				// GridSelectionChanged_Click.
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

				FileDetailOnlineUpgrade theSelected = theListView.SelectedItem as FileDetailOnlineUpgrade;

				// Only a successful download flips the label to Install, so the next click on the
				// same row runs the installer; after a failed download the label stays Download.
				if (xOLUAvailableUpgradesViewModel.DownloadInstaller(theSelected))
				{
					m_wndBtn_Download.Content = BaseViewModel.GetResourceString("BtnText_Install");
					m_wndBtn_Download.IsEnabled = true;
				}

				Mouse.OverrideCursor = null;
			}
			//Install Button was clicked
			else
			{
				FileDetailOnlineUpgrade theSelected = theListView.SelectedItem as FileDetailOnlineUpgrade;

				xOLUAvailableUpgradesViewModel.InvokeRecoveryManagerInstaller(theSelected);
			}
		}

		private void OnBtnClicked_Help(object sender, RoutedEventArgs e)
		{
	 		BaseViewModel.OpenHelpFile("UpgradingRecoveryManager");
		}

		private void GridSelectionChanged_Click(object sender, RoutedEventArgs e)
		{	
			e.Handled = true;

			ListView theListView = null;

			theListView = xListView;
			if (theListView == null)
				return;

			// A null selection and a not-downloaded installer both show Download, and any other
			// status shows Install. The button is enabled in every branch.
			FileDetailOnlineUpgrade theSelected = theListView.SelectedItem as FileDetailOnlineUpgrade;

			if(theSelected == null)
			{
				m_wndBtn_Download.Content = BaseViewModel.GetResourceString("BtnText_Download");
				m_wndBtn_Download.IsEnabled = true;
			}
			else if(theSelected.Status == OLUInstallerDownloadStatus.OnWeb)
			{
				m_wndBtn_Download.Content = BaseViewModel.GetResourceString("BtnText_Download");
				m_wndBtn_Download.IsEnabled = true;
			}
			else
			{
				m_wndBtn_Download.Content = BaseViewModel.GetResourceString("BtnText_Install");
				m_wndBtn_Download.IsEnabled = true;
			}
		}
		#endregion Event Handlers
	}
}
