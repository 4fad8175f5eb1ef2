/*
 * Code-behind for the list of mounted snapshots. It passes list events to static helpers on
 * MainWindow and to the view model in DataContext. Loading the list triggers a refresh when the
 * view model asks for one, collection changes resize the columns, and header clicks sort. Unmount,
 * from the button or the menu, collects the selected SnapshotInfo items and hands them to the view
 * model. A double-click or the Explore menu opens each selected snapshot's mount path in
 * explorer.exe. When DataContext is not a ManageSnapshotsMountedViewModel, these actions quietly
 * do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RalbeRo.ViewModel;
using static FenvoLio.API;
using FenvoLio;
using Microsoft.Windows.Controls;



namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for ManageSnapshotsMountedView.xaml
    /// </summary>
    public partial class ManageSnapshotsMountedView : UserControl
    {
        public ManageSnapshotsMountedView()
        {
            // InitializeComponent must run before the subscription below, because the ItemsSource
            // set in XAML is cast to INotifyCollectionChanged. The cast throws if ItemsSource is
            // missing or does not raise change notifications.
            InitializeComponent();

            ((INotifyCollectionChanged)xListView.ItemsSource).CollectionChanged += new NotifyCollectionChangedEventHandler(xListView_CollectionChanged);

        }

        #region Event Handlers

        private void xListView_Loaded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // Loaded can fire while the list is hidden, and no refresh is started then.
            if (!xListView.IsVisible)
                return;

            // call ViewModel to refresh list if Refresh is required            
            ManageSnapshotsMountedViewModel viewModel = this.DataContext as ManageSnapshotsMountedViewModel;
            if (viewModel != null)
            {
                if (viewModel.RefreshRequired)
                {
                    viewModel.RefreshCommand.Execute(null);
                }
            }

        }
        
        private void xListView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // auto-size visible columns
            MainWindow.ListViewAutoSizeSnapshotColumn(xListView);
        }
        
        private void ListViewHeader_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            MainWindow.ListViewSort_Click(sender, e);
        }

        private void UnmountButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Unmount();
        }

        /// <summary>Unmount the currently selected snapshot</summary>       
        private void Unmount()
        {
            ListView listView = xListView;
            ManageSnapshotsMountedViewModel viewModel = this.DataContext as ManageSnapshotsMountedViewModel;
            if (listView == null || viewModel == null)
            {
                return;
            }

            if (listView.SelectedItems.Count < 1)
            {
                // show error message if no items are selected
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_UnmountError"), BaseViewModel.GetResourceString("ErrorMsg_NoSnapshotsSelected"));
                return;
            }

            // The selection is copied into a typed list; items that are not SnapshotInfo become
            // null entries.
            List<SnapshotInfo> list = new List<SnapshotInfo>();
            foreach (var item in listView.SelectedItems)
            {
                list.Add(item as SnapshotInfo);
            }

            viewModel.UnmountSnapshots(list);
           
        }

        private void xListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;

            // Walks up from the clicked visual element to the nearest Control, so a click on a
            // cell's text or border counts as a click on its row.
            DependencyObject d = (DependencyObject)e.OriginalSource;
            while (!(d is Control))
                d = System.Windows.Media.VisualTreeHelper.GetParent(d);

            // Only a left double-click on a row opens Explorer; a double-click on a header or on
            // empty space does nothing.
            if ((d.GetType() == typeof(System.Windows.Controls.ListViewItem)) && (e.ChangedButton == MouseButton.Left))
            {
                RunExplorer();
            }
        }
             
        /// <summary>Run Explorer on the currently selected snapshot</summary>       
        private void RunExplorer()
        {
            // One Explorer window is started for each selected snapshot.
            foreach (var item in xListView.SelectedItems)
            {
                SnapshotInfo snapshot = item as SnapshotInfo;

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = @"explorer.exe";
                // The path is wrapped in quotes so a mount path that contains spaces reaches
                // Explorer as one argument.
                psi.Arguments = "\"" + snapshot.MountPath + "\"";
                using (Process proc = Process.Start(psi)) { }
            }
                        
        }

        private void xExploreMenu_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RunExplorer();
        }

        private void xUnmountMenu_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Unmount();
        }

        private void xBlackoutDatesCalender(object sender, RoutedEventArgs e)
        {
            Microsoft.Windows.Controls.DatePicker dp = (Microsoft.Windows.Controls.DatePicker)sender;
            // Dates from two days after now through five years after now become unselectable.
            // Because only the lower bound sets the cut-off in practice, the picker accepts today
            // and tomorrow at most.
            dp.BlackoutDates.Add(new Microsoft.Windows.Controls.CalendarDateRange(DateTime.Now.AddDays(2), DateTime.Now.AddYears(5)));

        }

        #endregion

}
}
