/*
 * Code-behind for the page that builds an automatic mount policy. After a management group is
 * chosen, the volume table is filled. The user then moves volumes between a search-result list and
 * a selected list, and Validate asks the view model to create the policy. Table updates are queued
 * on the dispatcher with null arguments. The null sender tells UpdateTableButton_Click to skip its
 * message boxes, while a real button click shows them. If no group is cached, the user is offered
 * the add-management-group dialog, and the combo box is re-synced with the view model's selected
 * group afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RalbeRo.ViewModel;
using System.Windows.Threading;
using static FenvoLio.API;
using FenvoLio;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for AutoMountPolicyAddView.xaml
    /// </summary>
    public partial class AutoMountPolicyAddView : ValidationBaseView
    {
        /// <summary>
        /// Dispatcher.BeginInvoke takes a Delegate, so a named delegate type with the handler's
        /// signature is needed to queue the method group.
        /// </summary>
        private delegate void BtnClickDelegate(object sender, RoutedEventArgs e);

        public AutoMountPolicyAddView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            xCachedManagementGroupCombo.Focus();

            // The table is loaded automatically only when a group is cached and one is already
            // selected; otherwise it waits for the user.
            if ((xViewModel.CachedManagementGroupNames.Count > 0) && (xCachedManagementGroupCombo.SelectedIndex != -1))
            {
                // queue UpdateTableButton_Click on the dispatcher in order to force main window to display while the list is still loading
                BtnClickDelegate updateDelegate = UpdateTableButton_Click;
                // Passing null for both sender and e runs the handler in its silent mode.
                Dispatcher.BeginInvoke(updateDelegate, DispatcherPriority.Normal, new object[] { null, null });
            }

        }

        /// <summary>
        /// Control validation runs first, and CreateAutoMountPolicy is called only when it passes.
        /// The page's result is the view model's result.
        /// </summary>
        public override bool Validate()
        {
            bool isValid = ValidateControls();
            if (!isValid)
                return false;
            else
                return xViewModel.CreateAutoMountPolicy();
        }

        private bool ValidateControls()
        {
            return base.Validate();
        }

        /// <summary>
        /// Left empty, so no extra feedback is shown beyond what the base validation provides.
        /// </summary>
        public override void UpdateValidationFeedback()
        {
        }

        #region UI functions

        private void ListViewHeader_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            MainWindow.ListViewSort_Click(sender, e);
        }

        private void xCachedManagementGroupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e != null)
                e.Handled = true;

            // SelectionChanged can fire while the page is hidden, for example during loading;
            // nothing is stored or refreshed then.
            if (!IsVisible)
                return;

            // The selected index, which can be -1, is saved as the last selected group for later
            // sessions of this page.
            CachedCredentials.SetLastSelectedManagementGroupByIndex(xCachedManagementGroupCombo.SelectedIndex);

            // queue UpdateTableButton_Click on the dispatcher in order to force main window to display while the list is still loading
            BtnClickDelegate updateDelegate = UpdateTableButton_Click;
             Dispatcher.BeginInvoke(updateDelegate, DispatcherPriority.Normal, new object[] { null, null });
        }

        private void UpdateTableButton_Click(object sender, RoutedEventArgs e)
        {
            if (e != null)
                e.Handled = true;

            // Table refreshes are blocked while any bound control fails validation.
            if (!ValidateControls())
                return;

            // This prompt appears only for a real click. On the queued path, with a null sender,
            // it is skipped and UpdateTable still runs.
            if ((xViewModel.CachedManagementGroupNames.Count < 1) && (sender != null))
            {
                // no management groups are cached, ask user if he/she wants to add a management group?
                MessageBoxResult result = BaseViewModel.ShowInformation(BaseViewModel.GetResourceString("WindowTitle_ManageGroupCredentials"),
                                                                    BaseViewModel.GetResourceString("MustAddManagementGroup"));

                if (result == MessageBoxResult.OK)
                {
                    // The dialog may add a group. If the list is no longer empty, the first group
                    // is selected, which fires SelectionChanged and queues another table update.
                    ShowAddManagementScreen();
                    if (xViewModel.CachedManagementGroupNames.Count > 0)
                    {
                        xCachedManagementGroupCombo.SelectedIndex = 0;
                        xUpdateTableButton.Focus();

                        this.Focus();
                    }
                }
                return;
            }

            // Like the check above, this error appears only for a real click.
            if ((xCachedManagementGroupCombo.SelectedIndex == -1) && (sender != null))
            {
                // no management groups are selected, show error
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_AutoMountPolicies"),
                                                BaseViewModel.GetResourceString("ErrorMsg_ManagementGroupNotSelected"));

                return;
            }

            xViewModel.UpdateTable();

        }

        private void xAddButton_Click(object sender, RoutedEventArgs e)
        {
            if (e != null)
                e.Handled = true;

            AddItemsToSelection();
        }

        private void xRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (e != null)
                e.Handled = true;

            RemoveItemsFromSelection();
        }

        private void xAddManagementGroupGButton_Click(object sender, RoutedEventArgs e)
        {
            if (e != null)
                e.Handled = true;

            ShowAddManagementScreen();
        }

        private void xSearchResultListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // A double-click on a row in the search results moves the selected items into the
            // selection; clicks on headers or empty space are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                DependencyObject d = (DependencyObject)e.OriginalSource;
                while (!(d is Control))
                    d = System.Windows.Media.VisualTreeHelper.GetParent(d);

                if (d.GetType() == typeof(System.Windows.Controls.ListViewItem))
                {
                    AddItemsToSelection();
                }
            }
        }

        private void xSelectedListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            if (e.ChangedButton == MouseButton.Left)
            {
                DependencyObject d = (DependencyObject)e.OriginalSource;
                while (!(d is Control))
                    d = System.Windows.Media.VisualTreeHelper.GetParent(d);

                if (d.GetType() == typeof(System.Windows.Controls.ListViewItem))
                {
                    RemoveItemsFromSelection();
                }
            }

        }

        private void xAddPolicyHelpIconButton_Click(object sender, RoutedEventArgs e)
        {
            BaseViewModel.OpenHelpFile("AddPolicy");
        }

        private void AddItemsToSelection()
        {
            // An empty list returns without a message. A list with items but no selection shows an
            // error.
            if (xSearchResultListView.Items.Count == 0)
                return;

            if (xSearchResultListView.SelectedItems.Count < 1)
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ErrorAddingSelectedItems"), BaseViewModel.GetResourceString("ErrorMsg_NoItemsSelected"));
                return;
            }

            // The selection is copied into a typed list for the view model; items that are not
            // VolumeInfo become null entries.
            List<VolumeInfo> list = new List<VolumeInfo>();
            foreach (var item in xSearchResultListView.SelectedItems)
            {
                list.Add(item as VolumeInfo);
            }

            xViewModel.SelectionAddItems(list);
        }

        private void RemoveItemsFromSelection()
        {
            // Works the same way as AddItemsToSelection, but on the selected list, and it removes
            // items.
            if (xSelectedListView.Items.Count == 0)
                return;

            if (xSelectedListView.SelectedItems.Count < 1)
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ErrorRemovingSelectedItems"), BaseViewModel.GetResourceString("ErrorMsg_NoItemsSelected"));
                return;
            }

            List<VolumeInfo> list = new List<VolumeInfo>();
            foreach (var item in xSelectedListView.SelectedItems)
            {
                list.Add(item as VolumeInfo);
            }

            xViewModel.SelectionRemoveItems(list);
        }

        private void ShowAddManagementScreen()
        {
            // add management group page as a dialog, bring up the management group page
            OkCancelDialog dlg = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(), BaseViewModel.GetResourceString("WindowTitle_ManageGroupCredentials"), new AddManagementGroupView());
            dlg.ShowDialog();

            // After the dialog the view model may point at a different group. The combo box is set
            // to match it.
            int index = xViewModel.GetSelectedManagementGroupIndex();
            // Setting the same index again raises no SelectionChanged, so the guard only skips a
            // redundant assignment.
            if (xCachedManagementGroupCombo.SelectedIndex != index)
            {
                xCachedManagementGroupCombo.SelectedIndex = index;
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }
                
        #endregion
                
    }
}
