/*
 * Shows the automatic mount service's event log list, with its data and commands owned by the
 * xWindowsEventsAutoMountViewModel declared as the DataContext in XAML. Loading queues a first
 * table refresh at application-idle priority, and the Update button repeats that refresh. A
 * double-click opens the selected EventLogEntry in a modal detail dialog, and Export writes the
 * current view to a CSV file the user names. Both date pickers block dates from two days ahead
 * onward each time their calendar opens, and the window position is written to the registry when
 * the base view asks for it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using RalbeRo.ViewModel;
using System.Windows.Forms;
using NorlaTor;

namespace RalbeRo.View
{
    /// <summary>
    /// Summary description for WindowsEventAutoMountService.xaml
    /// </summary>
    public partial class WindowsEventAutoMountService : ValidationBaseView
    {
        /// <summary>
        /// Matches the RoutedEventArgs handler signature so OnBtnClick_UpdateTable can be queued
        /// through Dispatcher.BeginInvoke with two null arguments.
        /// </summary>
        private delegate void BtnClickDelegate(object sender, RoutedEventArgs e);

        public WindowsEventAutoMountService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Window loaded event for RMUI "Window".
        /// </summary>
        /// <param name="sender">Object of WindowsEventAutoMountService.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            int top, left, width, height;
            int state = 0;
            // Reads from the same window-specific registry entry that StoreWindowLastPos writes.
            EVLATRORegistry.RecoveryMgr_GetLastWindowPos_AutoMountServiceStatus(out top, out left, out width, out height);
            Rect lastWindowPos = new Rect(left, top, width, height);

            // Delegate to OnBtnClick event of button click.
            BtnClickDelegate mydelegate = new BtnClickDelegate(OnBtnClick_UpdateTable);

            // After completing loading UI, I have to call update list to show list correctly.
            this.Dispatcher.BeginInvoke(mydelegate, System.Windows.Threading.DispatcherPriority.ApplicationIdle, new object[] { null, null });
        }

        /// <summary>
        /// Double click event on the event log list.
        /// </summary>
        /// <param name="sender">XmlList view item of event log.</param>
        /// <param name="e">Mouse button event handler.</param>
        private void OnSelectedEvent_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marks the double-click handled so it does not bubble on to parent elements.
            e.Handled = true;
            if (xListView.SelectedItem != null)
            {
                // The detail view expects the list items to be EventLogEntry objects.
                EventLogEntry selItem = xListView.SelectedItem as EventLogEntry;
                
                // Open the detail dialog of the selected event.
                OkCancelDialog detailDialog = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(),
                    BaseViewModel.GetResourceString("WindowTitle_WindowsEventsAutoMountService"), new EventDetailView(selItem), false);
                // ShowDialog is modal, so this window cannot be used until the detail dialog
                // closes.
                detailDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Help button event handler. Call to open Help content programatically
        /// </summary>
        /// <param name="sender">Help Button object.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void OnBtnClicked_Help(object sender, RoutedEventArgs e)
        {
            BaseViewModel.OpenHelpFile("MonitorAutoMountService");
        }

        /// <summary>
        /// Update Button clicked event handler. Call UpdateTable function in WindowsEventsAutoMountServiceViewModel.
        /// </summary>
        /// <param name="sender">Update Button object.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void OnBtnClick_UpdateTable(object sender, RoutedEventArgs e)
        {
            // Runs both from the Update button and from the idle-priority callback queued in
            // OnLoaded, where sender and e are null; neither argument is read.
            xWindowsEventsAutoMountViewModel.UpdateTable();
        }

        /// <summary>
        /// Export button clicked event handler. It will open SaveFile dialog and 
        /// user selects location, recoery manager writes file as CSV with current view data.
        /// Application creates new file as user specified file name.
        /// </summary>
        /// <param name="sender">Export Button object.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void OnBtnClicked_Export(object sender, RoutedEventArgs e)
        {
            // SaveFileDialog
            System.Windows.Forms.SaveFileDialog saveFileDlg = new System.Windows.Forms.SaveFileDialog();
            // The filter limits the dialog to .csv files, and DefaultExt adds .csv when the typed
            // name has no extension.
            saveFileDlg.DefaultExt = ".csv";
            saveFileDlg.Filter = "CSV files (*.csv)|*.csv";
            // Cancelling leaves everything as it was; only OK starts the export to the chosen
            // path.
            if (saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                xWindowsEventsAutoMountViewModel.ExportLogsToCSV(saveFileDlg.FileName);
            }
        }

        /// <summary>
        /// Date picker calender opened event handler. It disables future dates.
        /// </summary>
        /// <param name="sender">Start"Date/End"Date picker.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void xBlackoutDate_CalendarOpened(object sender, RoutedEventArgs e)
        {
            (sender as DatePicker).BlackoutDates.Add(new CalendarDateRange(DateTime.Now.AddDays(2), DateTime.Now.AddYears(5)));
        }

        /// <summary>
        /// Store the last window position to Registry.
        /// It's used when open the window next time, then move to last position.
        /// </summary>
        /// <param name="iTop">Top position of the RMUI window.</param>
        /// <param name="iLeft">Left position of the RMUI window.</param>
        /// <param name="iWidth">Width of RMUI window.</param>
        /// <param name="iHeight">Height of RMUI window.</param>
        public override void StoreWindowLastPos(int iTop, int iLeft, int iWidth, int iHeight)
        {
            EVLATRORegistry.RecoveryMgr_SetLastWindowPos_AutoMountServiceStatus(iTop, iLeft, iWidth, iHeight);
        }
    }
}
