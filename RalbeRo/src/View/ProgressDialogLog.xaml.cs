/*
 * Shows a live list of operation progress statuses and lets the user save it as a CSV file. The
 * constructor hands the coordinator to the view model declared in the XAML. It then starts a
 * half-second timer that asks that view model for all statuses until the window closes. Loaded
 * registers the window as the current parent window and Closed removes it again. Export uses the
 * Windows Forms save dialog and leaves the file writing to the view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using FenvoLio;
using RalbeRo.ViewModel;
using System.Windows.Threading;
using System.Windows.Forms;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for ProgressDialogLog.xaml
    /// </summary>
    public partial class ProgressDialogLog : Window
    {
        DispatcherTimer timer;

        public ProgressDialogLog(ProgressStatusCoordinator pCoordinator)
        {
            InitializeComponent();

            // The owner is read before this window registers itself in OnLoaded, so it is
            // whichever window was the current parent at construction time.
            this.Owner = BaseViewModel.getCurrentParentWindow();
            xProgressStatusViewModel.SetCoordinator(pCoordinator);

            // The list is refreshed by polling every 500 ms rather than by events; OnClosed must
            // stop the timer.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += new EventHandler(ProgressStatusListUpdated);
            timer.Start();
        }

        private void ProgressStatusListUpdated(object sender, EventArgs e)
        {
            xProgressStatusViewModel.GetAllStatus();
        }

        private void xExportButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.DefaultExt = ".csv";
            saveFile.Filter = "CSV files (*.csv)|*.csv";

            // Nothing is exported if the dialog is cancelled; the wait cursor covers only the
            // synchronous export call.
            if (saveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                xProgressStatusViewModel.ExportLogsToCSV(saveFile.FileName);
                Mouse.OverrideCursor = null;
            }
        }


        private void ListViewHeader_Click(object sender, RoutedEventArgs e)
        {
            // The click is marked handled so it does not keep bubbling, and the sort is delegated
            // to MainWindow's shared handler.
            e.Handled = true;
            MainWindow.ListViewSort_Click(sender, e);
        }

        private void xListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting the index clears every selection, so rows never stay selected.
            xListView.SelectedIndex = -1;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Stopping the timer ends the polling before the window unregisters itself as a parent
            // window.
            timer.Stop();
            BaseViewModel.removeCurrentParentWindow(this, "ProgressDialogLog");
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BaseViewModel.setCurrentParentWindow(this, "ProgressDialogLog");
        }
    }
}
