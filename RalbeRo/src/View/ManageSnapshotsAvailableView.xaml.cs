/*
 * Lets the user pick a cached management group, filter snapshots by date, refresh the list, and
 * mount the selected snapshots either to the bound mount location or to a local folder chosen on
 * the spot. The code-behind validates input first: date order, that a group exists and is
 * selected, the mount-location binding, and that the folder is local. Only then does it hand off
 * to UpdateTable and MountSnapshots on the ManageSnapshotsAvailableViewModel. A group change while
 * the view is hidden only sets RefreshRequired, and xListView_Loaded performs that deferred
 * refresh once the list is visible. The mount-status column is kept in a field so it can be
 * removed and reinserted to follow the registry setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using FenvoLio;
using static FenvoLio.API;
using RalbeRo.Model;
using RalbeRo.ViewModel;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for ManageSnapshotsAvailableView.xaml
    /// </summary>
    public partial class ManageSnapshotsAvailableView : UserControl
    {
        /// <summary>
        /// Matches UpdateTableButton_Click so it can be queued on the Dispatcher; the null sender
        /// passed that way marks a programmatic refresh.
        /// </summary>
        private delegate void BtnClickDelegate(object sender, RoutedEventArgs e);

        /// <summary>
        /// Keeps the column object alive after it is removed from xGridView, so the same instance
        /// can be reinserted at index 0.
        /// </summary>
        GridViewColumn MountStatusColumn;
        public ManageSnapshotsAvailableView()
        {
            InitializeComponent();

            // Gives the group combo keyboard focus every time the control is loaded.
            this.Loaded += (a, b) =>
            {
                xCachedManagementGroupCombo.Focus();
            };

            ((INotifyCollectionChanged)xListView.ItemsSource).CollectionChanged +=
                new NotifyCollectionChangedEventHandler(xListView_CollectionChanged);

            // This relies on the XAML declaring the mount-status column first, and it must be
            // captured before any removal.
            MountStatusColumn = xGridView.Columns[0];
            // Each UpdateView notification re-checks the registry setting for the mount-status
            // column.
            BaseViewModel.UpdateView += new EventHandler(ShowHideMountStatusColumn);
        }

        /// <summary>
        /// Reloads the table only when the list is loaded and the column was actually added or
        /// removed, so notifications that change nothing cause no reload.
        /// </summary>
        private void ShowHideMountStatusColumn(object sender, EventArgs e)
        {
            if (xListView.IsLoaded && ChangeGridViewColumnVisibility())
            {
                xManageSnapshotsAvailableViewModel.UpdateTable();
            }
        }

        /// <summary>
        /// Brings the column in line with RegistrySettings.GetShowSSMountStatus and returns true
        /// only when it changed the grid. If the column is present and the setting is off, it is
        /// removed; if it is absent and the setting is on, it is reinserted. In the other two cases
        /// nothing changes and the result is false.
        /// </summary>
        private bool ChangeGridViewColumnVisibility()
        {
            // The column is looked up by comparing its header text with the localized resource
            // string, because after a removal it is no longer in Columns.
            GridViewColumn column = xGridView.Columns.Where(x => x.Header.ToString() == BaseViewModel.GetResourceString("MountStatus")).FirstOrDefault();
            bool bColumnChanged = false;
            bool ShowMountStatus = RegistrySettings.GetShowSSMountStatus();
            if (column != null && !ShowMountStatus)
            {
                xGridView.Columns.Remove(column);
                bColumnChanged = true;
            }
            else if (column == null)
            {
                if (ShowMountStatus)
                {
                    xGridView.Columns.Insert(0, MountStatusColumn);
                    // Setting Width to 0 and then to NaN forces a real property change, so the
                    // reinserted column is measured and auto-sized again even if its width was
                    // already NaN.
                    MountStatusColumn.Width = 0;
                    MountStatusColumn.Width = double.NaN;
                    bColumnChanged = true;
                }
            }

            return bColumnChanged;
        }

        private void xListView_Loaded(object sender, RoutedEventArgs e)
        {
            // The null check lets this method be called directly with a null e.
            if (e != null)
            {
                e.Handled = true;
            }

            if (!xListView.IsVisible)
            {
                return;
            }

            if (!MainWindow.IsValid(this))
            {
                return;
            }

            ManageSnapshotsAvailableViewModel viewModel = this.DataContext as ManageSnapshotsAvailableViewModel;
            // The column check runs first on every pass, and the table reloads if the column
            // changed or RefreshRequired is already true.
            if (ChangeGridViewColumnVisibility() || (viewModel != null && viewModel.RefreshRequired))
            {
                xManageSnapshotsAvailableViewModel.UpdateTable();
            }
        }

        private void xListView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Resizes columns whenever the item collection changes, so widths follow freshly
            // loaded snapshots.
            MainWindow.ListViewAutoSizeSnapshotColumn(xListView);
        }

        private void ListViewHeader_Click(object sender, RoutedEventArgs e)
        {
            // Handles the header click here so it stops bubbling, then leaves the sorting to
            // MainWindow.ListViewSort_Click.
            e.Handled = true;
            MainWindow.ListViewSort_Click(sender, e);
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void UpdateValidationFeedback()
        {
            // A TextBox binding normally updates its source only when focus is lost. Forcing it
            // here lets validation on MountLocation run against the current text before
            // MainWindow.IsValid is checked.
            xMountLocationTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void UpdateTableButton_Click(object sender, RoutedEventArgs e)
        {
            // The e null check allows the Dispatcher call from the group selection handler, which
            // passes null for both sender and e.
            if (e != null)
            {
                e.Handled = true;
            }

            if (!MainWindow.IsValid(this))
            {
                return;
            }
            
            // A start date later than the end date shows an error and refreshes nothing; equal
            // dates pass.
            if (xManageSnapshotsAvailableViewModel.Filter.DateStartFilter >
                xManageSnapshotsAvailableViewModel.Filter.DateEndFilter)
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ApplyFilter"),
                    BaseViewModel.GetResourceString("DateValidation"));

                return;
            }
            // When sender is null (a queued refresh), this prompt and the selection check below
            // are skipped, so the refresh goes ahead as is. With no cached groups, the user is
            // offered the add-group dialog, and the method returns without refreshing whichever
            // button is chosen.
            if (xManageSnapshotsAvailableViewModel.CachedManagementGroupNames.Count < 1 && sender != null)
            {
                System.Windows.MessageBoxResult result = BaseViewModel.ShowInformation(
                    BaseViewModel.GetResourceString("WindowTitle_ManageGroupCredentials"),
                    BaseViewModel.GetResourceString("MustAddManagementGroup"));

                if (result == System.Windows.MessageBoxResult.OK)
                {
                    ShowAddManagementScreen();
                    if (xManageSnapshotsAvailableViewModel.CachedManagementGroupNames.Count > 0)
                    {
                        // Moving from -1 to 0 raises SelectionChanged, and that handler queues the
                        // refresh when the view is visible.
                        xCachedManagementGroupCombo.SelectedIndex = 0;
                    }
                }

                return;
            }

            if (xCachedManagementGroupCombo.SelectedIndex == -1 && sender != null)
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("WindowTitle_AvailableSnapshots"),
                    BaseViewModel.GetResourceString("ErrorMsg_ManagementGroupNotSelected"));

                return;
            }

            // The mount location is pushed to its source before the refresh, just as the other
            // handlers do.
            UpdateValidationFeedback();
            xManageSnapshotsAvailableViewModel.UpdateTable();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            // The dialog opens at the default manual mount directory from the registry. Cancelling
            // changes nothing.
            folderDialog.SelectedPath = RegistrySettings.GetDefaultManualMountDirectory();
            folderDialog.Description = BaseViewModel.GetResourceString("BrowseDialogDescription_SelectDefaultMountDirectory");
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A folder that is not on a local drive is rejected with an error, and
                // MountLocation keeps its old value.
                if (!Common.IsDriveTypeLocal(folderDialog.SelectedPath))
                {
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_Mount"),
                        BaseViewModel.GetResourceString("ErrorMsg_DriveTypeLocal"));
                    
                    return;
                }
                // Setting the view-model property updates xMountLocationTextBox through its
                // binding.
                xManageSnapshotsAvailableViewModel.MountLocation = folderDialog.SelectedPath;
            }
        }

        private void MountButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            List<SnapshotInfo> mountList;
            // GetSnapshotListToMount never returns null, so checking Count is enough. No path is
            // passed here, so the view model's own mount location is used.
            GetSnapshotListToMount(out mountList);

            if (mountList.Count > 0)
            {
                xManageSnapshotsAvailableViewModel.MountSnapshots(mountList);
            }
        }

        private void GetSnapshotListToMount(out List<SnapshotInfo> mountList)
        {
            // The list is assigned before any check, so every early return yields an empty list,
            // not null.
            mountList = new List<SnapshotInfo>();

            // gets the mount location and validates it if a snapshot will be mounted
            UpdateValidationFeedback();
            if (!MainWindow.IsValid(this))
            {
                return;
            }

            ListView tmpListView = xListView;
            if (tmpListView == null || xManageSnapshotsAvailableViewModel == null)
            {
                return;
            }

            if (tmpListView.SelectedItems.Count < 1)
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_MountError"),
                    BaseViewModel.GetResourceString("ErrorMsg_NoSnapshotsSelected"));
                return;
            }
            foreach (object item in tmpListView.SelectedItems)
            {
                SnapshotInfo tempItem = item as SnapshotInfo;
                // Snapshots marked AllDriveLettersInUse are silently left out. For example, if
                // three are selected and one is marked, two are mounted; if all are marked, the
                // list is empty and nothing happens, with no message.
                if (tempItem.MountStatus != ServerMountStatus.AllDriveLettersInUse)
                    // cannot mount or direct user if all drive letter host in use
                {
                    mountList.Add(tempItem);
                }
            }
        }

        private void xCachedManagementGroupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            int index = xCachedManagementGroupCombo.SelectedIndex;
            // The index is stored even when it is -1, that is, when nothing is selected.
            CachedCredentials.SetLastSelectedManagementGroupByIndex(index);
            UpdateValidationFeedback();
            ManageSnapshotsAvailableViewModel tmp = this.DataContext as ManageSnapshotsAvailableViewModel;
            // If a deferred refresh is already pending, xListView_Loaded will perform it, so
            // nothing more is queued here.
            if (tmp.RefreshRequired)
            { 
                return;
            }

            if (this.IsVisible)
            {
                // Queued at ApplicationIdle so the refresh runs after the selection has settled.
                // The null sender skips the group prompts in UpdateTableButton_Click.
                Dispatcher.BeginInvoke(new BtnClickDelegate(UpdateTableButton_Click), DispatcherPriority.ApplicationIdle, new object[] { null, null });
            }
            else
            {
                // While hidden, the refresh is only flagged, and xListView_Loaded runs it once the
                // list is shown.
                tmp.RefreshRequired = true;
            }
        }

        private void xAddButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ShowAddManagementScreen();
        }

        private void ShowAddManagementScreen()
        {
            OkCancelDialog login = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(),
                BaseViewModel.GetResourceString("WindowTitle_ManageGroupCredentials"), new AddManagementGroupView());

            // ShowDialog blocks until the dialog closes, so the index read next reflects any group
            // added or chosen in it.
            login.ShowDialog();

            int index = xManageSnapshotsAvailableViewModel.GetSelectedManagementGroupIndex();

            // Changing the index raises SelectionChanged, which saves the choice and may queue a
            // refresh; an unchanged index triggers neither.
            if (xCachedManagementGroupCombo.SelectedIndex != index)
            {
                xCachedManagementGroupCombo.SelectedIndex = index;
            }
        }

        private void xListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            DependencyObject clickedObject = (DependencyObject)e.OriginalSource;
            // Climbs from the clicked visual to its nearest Control, so a click on text inside a
            // row resolves to its ListViewItem. Clicks that land on other controls are ignored by
            // the type check below.
            while (!(clickedObject is Control))
            {
                clickedObject = VisualTreeHelper.GetParent(clickedObject);
            }

            // The type check must match ListViewItem exactly, and only the left button mounts.
            if (clickedObject.GetType() == typeof(ListViewItem)
                && e.ChangedButton == MouseButton.Left)
            {
                UpdateValidationFeedback();
                if (!MainWindow.IsValid(this))
                {
                    return;
                }

                if (xListView.SelectedItem != null)
                {
                    // Only the single SelectedItem is mounted here, to the bound location, and the
                    // same AllDriveLettersInUse exclusion applies.
                    SnapshotInfo selItem = xListView.SelectedItem as SnapshotInfo;
                    if (selItem.MountStatus != ServerMountStatus.AllDriveLettersInUse)
                    {
                        List<SnapshotInfo> mountList = new List<SnapshotInfo>();
                        mountList.Add(selItem);
                        xManageSnapshotsAvailableViewModel.MountSnapshots(mountList);
                    }
                }
            }
        }

        private void xMountMenu_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            List<SnapshotInfo> mountList;
            // Does the same as MountButton_Click, mounting the valid selected snapshots to the
            // bound mount location.
            GetSnapshotListToMount(out mountList);

            if (mountList.Count > 0)
            {
                xManageSnapshotsAvailableViewModel.MountSnapshots(mountList);
            }
        }

        private void xMountToMenu_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.SelectedPath = RegistrySettings.GetDefaultManualMountDirectory();
            folderDialog.Description = BaseViewModel.GetResourceString("BrowseDialogDescription_SelectDefaultMountDirectory");
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen folder must be on a local drive before the selection is even
                // gathered.
                if (!Common.IsDriveTypeLocal(folderDialog.SelectedPath))
                {
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_Mount"),
                        BaseViewModel.GetResourceString("ErrorMsg_DriveTypeLocal"));

                    return;
                }
                List<SnapshotInfo> mountList;
                // The mount-location validation inside GetSnapshotListToMount still runs, even
                // though the explicit path below replaces that location for this mount.
                GetSnapshotListToMount(out mountList);
                if (mountList.Count > 0)
                {
                    // The chosen folder is passed only to this mount and is not written to
                    // MountLocation.
                    xManageSnapshotsAvailableViewModel.MountSnapshots(mountList, folderDialog.SelectedPath);
                }
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Restores the saved group choice; if it differs from the current index,
            // SelectionChanged runs and may queue a refresh.
            int index = xManageSnapshotsAvailableViewModel.GetSelectedManagementGroupIndex();
            xCachedManagementGroupCombo.SelectedIndex = index;
        }

        private void xDateStartTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so this runs before the DatePicker sees the key. Delete
            // resets the bound start filter to Global.sSelectAllFilter, and because the event is
            // not marked handled the key still reaches the control.
            if (e.Key == Key.Delete)
            {
                xManageSnapshotsAvailableViewModel.FilterDateStart = Global.sSelectAllFilter;
            }
        }

        private void xDateEndTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Resets the end filter the same way the start filter is reset.
            if (e.Key == Key.Delete)
            {
                xManageSnapshotsAvailableViewModel.FilterDateEnd = Global.sSelectAllFilter;
            }
        }

        /// <summary>
        /// Each time a calendar opens, dates from two days after now through five years ahead are
        /// blacked out, so today and tomorrow stay selectable.
        /// </summary>
        private void xBlackoutDate_CalenderOpened(object sender, RoutedEventArgs e)
        {
            (sender as DatePicker).BlackoutDates.Add(new CalendarDateRange(DateTime.Now.AddDays(2), DateTime.Now.AddYears(5)));
        }
    }
}
