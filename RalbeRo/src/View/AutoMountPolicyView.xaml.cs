/*
 * Lists automatic mount policies and turns button clicks into calls on the view model that is this
 * control's data context. Each action first checks the list selection and, when nothing usable is
 * chosen, shows an error box built from resource text and returns. Otherwise it calls the view
 * model and then UpdatePolicies, so the list reflects the change. Add and Edit open a modal
 * OkCancelDialog holding a separate view and refresh only when it closes with OK. On load the
 * control queues a refresh of the mount location and then the policy list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using FenvoLio;
using RalbeRo.ViewModel;
using static FenvoLio.API;
using NorlaTor;
using System.ComponentModel;

namespace RalbeRo.View
{
	public partial class AutoMountPolicyView : UserControl
	{
		/// <summary>
		/// Matches OnBtnClick_UpdateDisplayedPolicies so it can be queued on the Dispatcher.
		/// </summary>
		private delegate void BtnClickDelegate(object sender, RoutedEventArgs e);

		#region Constructors
		public AutoMountPolicyView()
			: base()
		{
			InitializeComponent();

			this.Loaded += AutoMountPolicyView_Loaded;
		}
		#endregion Contructors

		#region Event Handlers
		void AutoMountPolicyView_Loaded(object sender, RoutedEventArgs e)
		{
			e.Handled = true;   //Preventing multiple event triggering

			// The refresh is queued through the dispatcher with null sender and args rather than
			// run inline, which is why the handler it calls tests e for null.
			if (this.IsVisible)
				Dispatcher.BeginInvoke(new BtnClickDelegate(OnBtnClick_UpdateDisplayedPolicies), System.Windows.Threading.DispatcherPriority.Normal, null, null);
		}

		private void ListViewHeader_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			MainWindow.ListViewSort_Click(sender, e);
		}

		private void BrowseButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();

			// The dialog opens on the auto-mount folder stored in the registry. A folder on a
			// non-local drive is rejected with an error, and the mount location is left unchanged.
			folderDialog.SelectedPath = RegistrySettings.GetAutoMountDirectory();
			folderDialog.Description = BaseViewModel.GetResourceString(@"BrowseDialogDescription_AutoMountView");

			if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				if (!Common.IsDriveTypeLocal(folderDialog.SelectedPath))
				{
					BaseViewModel.ShowError(
								BaseViewModel.GetResourceString("MsgBoxTitle_Mount"),
								BaseViewModel.GetResourceString("ErrorMsg_DriveTypeLocal"));

					return;
				}

				xAutoMountPolicyViewModel.SetMountLocation(folderDialog.SelectedPath);
			}
		}

		private void xRemovePolicyButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			if (xListView.SelectedItems.Count < 1)
			{
				BaseViewModel.ShowError(
									BaseViewModel.GetResourceString(@"MsgBoxTitle_RemovePolicy"),
									BaseViewModel.GetResourceString(@"ErrorMsg_NoItemsSelected"));

				return;
			}

			//Create a list of policies for removal
			List<AutoMountPolicy> lPolicies = new List<AutoMountPolicy>();

			foreach (object amp in xListView.SelectedItems)
			{
				// The as cast adds null for any selected item that is not an AutoMountPolicy.
				lPolicies.Add(amp as AutoMountPolicy);
			}

			xAutoMountPolicyViewModel.RemovePolicies(lPolicies);
		}

		private void OnBtnClick_UpdateDisplayedPolicies(object sender, RoutedEventArgs e)
		{
			if (e != null)
			{
				e.Handled = true;
			}
			xAutoMountPolicyViewModel.UpdateMountLocation();
			xAutoMountPolicyViewModel.UpdatePolicies();
		}

		private void xAddPolicyButton_Click(object sender, RoutedEventArgs e)
		{
			// Adding is refused outright on a machine in a Microsoft server cluster, before any
			// dialog opens; the edit, start and pause handlers have no such check.
			if (EVLATROUtils.IsComputerInMicrosoftServerCluster())
			{
				BaseViewModel.ShowError(
							BaseViewModel.GetResourceString("MsgBoxTitle_MSClusterSupportWarning"),
							BaseViewModel.GetResourceString("ErrorMsg_MSClusterNotFullySupported"));

				return;
			}
			
			//Because this view is dynamically created, pass the values of the View
			OkCancelDialog dialog = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(),
					BaseViewModel.GetResourceString("MsgBoxTitle_AddPolicy"),
					new AutoMountPolicyAddView());
			
			// In WPF any sizing mode other than Manual overrides explicit Height and Width, so
			// SizeToContent is switched first for the 600 by 600 size to hold.
			dialog.SizeToContent = SizeToContent.Manual;
			dialog.Height = 600;
			dialog.Width = 600;

			dialog.ShowDialog();

			// DialogResult is a nullable bool, so only an explicit OK (true) reloads the list;
			// Cancel or closing the window leaves it as it was.
			if (dialog.DialogResult == true)
			{
				xAutoMountPolicyViewModel.UpdatePolicies();
			}
		}

		private void xEditPolicyButton_Click(object sender, RoutedEventArgs e)
		{
			if (xListView.SelectedItems.Count < 1)
			{
				RalbeRo.ViewModel.BaseViewModel.ShowError(
						BaseViewModel.GetResourceString(@"MsgBoxTitle_EditPolicy"),
						BaseViewModel.GetResourceString(@"ErrorMsg_NoItemsSelected"));
				return;
			}

			//Because this view is dynamically created, pass the values of the View
			OkCancelDialog dialog = 
				new OkCancelDialog(
					BaseViewModel.getCurrentParentWindow(), 
					BaseViewModel.GetResourceString("MsgBoxTitle_EditPolicy"), 
					new AutoMountPolicyEditView(
						xListView.SelectedItems.Cast<AutoMountPolicy>().ToList<AutoMountPolicy>()));
			
			// The edit view receives every selected policy as one list, and Cast throws if any
			// selected item is not an AutoMountPolicy. The dialog is fixed at 400 by 300 for the
			// same sizing reason as in Add.
			dialog.SizeToContent = SizeToContent.Manual;
			dialog.Height = 300;
			dialog.Width = 400;

			dialog.ShowDialog();

			if (dialog.DialogResult == true)
			{
				xAutoMountPolicyViewModel.UpdatePolicies();
			}
		}

		private void xStartPolicyButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			if(xListView.SelectedItems.Count < 1)
			{
				BaseViewModel.ShowError(
									BaseViewModel.GetResourceString(@"MsgBoxTitle_StartPolicy"),
									BaseViewModel.GetResourceString(@"ErrorMsg_NoItemsSelected"));

				return;
			}

			List<AutoMountPolicy> lPolicies = new List<AutoMountPolicy>();

			// Typing the loop variable casts each selected item. Only paused policies are kept, so
			// a mixed selection starts just the paused ones.
			foreach (AutoMountPolicy amp in xListView.SelectedItems)
			{
				if (amp.Paused)
					lPolicies.Add(amp);
			}

			// If every selected policy is already running, there is nothing to start, and the
			// error says so without calling the view model.
			if (lPolicies.Count < 1)
			{
				BaseViewModel.ShowError(
							BaseViewModel.GetResourceString(@"MsgBoxTitle_StartPolicy"),
							BaseViewModel.GetResourceString(@"ErrorMsg_PolicyAlreadyRunning"));

				return;
			}

			// The second argument is false here and true in the pause handler. The list is
			// reloaded afterwards so the Paused state it shows matches.
			xAutoMountPolicyViewModel.StartStopPolicies(lPolicies, false);
			xAutoMountPolicyViewModel.UpdatePolicies();
		}

		private void xStopPolicyButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			if (xListView.SelectedItems.Count < 1)
			{
				BaseViewModel.ShowError(
									BaseViewModel.GetResourceString(@"MsgBoxTitle_PausePolicy"),
									BaseViewModel.GetResourceString(@"ErrorMsg_NoItemsSelected"));

				return;
			}

			List<AutoMountPolicy> lPolicies = new List<AutoMountPolicy>();

			foreach (AutoMountPolicy amp in xListView.SelectedItems)
			{
				// This mirrors the start handler: only running policies are collected, and paused
				// ones in the selection are ignored.
				if(!amp.Paused)
					lPolicies.Add(amp);	
			}

			if (lPolicies.Count < 1)
			{
				BaseViewModel.ShowError(
							BaseViewModel.GetResourceString(@"MsgBoxTitle_PausePolicy"),
							BaseViewModel.GetResourceString(@"ErrorMsg_PolicyAlreadyPaused"));

				return;
			}

			xAutoMountPolicyViewModel.StartStopPolicies(lPolicies, true);
			xAutoMountPolicyViewModel.UpdatePolicies();
		}

		private void xAutoMountHelpIconButton_Click(object sender, RoutedEventArgs e)
		{
	 		BaseViewModel.OpenHelpFile(@"AutoMount");
		}
		#endregion Event Handlers
	}
}
