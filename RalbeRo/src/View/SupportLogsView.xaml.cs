/*
 * Settings view for the support-log directory. Validate passes only if every contained control is
 * free of validation errors and the view model then accepts the values. The buttons pick a folder,
 * restore the default path, or delete old logs through the view model, and the window geometry is
 * written through NorlaTor.EVLATRORegistry when the hosting dialog calls StoreWindowLastPos while
 * closing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalbeRo.ViewModel;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for SupportLogsView.xaml
    /// </summary>
    public partial class SupportLogsView : ValidationBaseView
    {
        public SupportLogsView() 
        {
            InitializeComponent();
        }

        #region methods

        /// <summary>
        /// fail validation if contained controls fail
        /// </summary>
        /// <returns></returns>
        public override bool Validate()
        {
            // The && short-circuits, so PushToModel is not called when any control is invalid.
            return ((MainWindow.IsValid(this)) && xSupportLogsViewModel.PushToModel());
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // The folder browser opens at the current path.
            dialog.SelectedPath = this.xSupportLogsViewModel.SupportLogsDirectoryPath;
            dialog.Description = BaseViewModel.GetResourceString("BrowseDialogDescription_SelectSupportLogDirectory");
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A folder that is not on a local drive is rejected with an error, and the stored
                // path stays unchanged.
                if (!FenvoLio.Common.IsDriveTypeLocal(dialog.SelectedPath))
                {
                    BaseViewModel.ShowError(
                        BaseViewModel.GetResourceString("MsgBoxTitle_SupportLogsDirectory"),
                        BaseViewModel.GetResourceString("ErrorMsg_SelectLocalDrive"));
                    return;
                }
                this.xSupportLogsViewModel.SupportLogsDirectoryPath = dialog.SelectedPath;
            }
        }


        private void OnBtnClicked_DeleteOldSupportLogs(object sender, RoutedEventArgs e)
        {
            // The wait cursor overrides the pointer for the whole application while the deletion
            // runs on the UI thread.
            Mouse.OverrideCursor = Cursors.Wait;

            this.xSupportLogsViewModel.DeleteOldSupportLogs();

            Mouse.OverrideCursor = null;
        }




        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            int iTop = 0; int iLeft = 0; int iWidth = 0; int iHeight = 0;
            // Reads the values stored by the paired setter used in StoreWindowLastPos, in top,
            // left, width, height order; Rect takes left and top first.
            NorlaTor.EVLATRORegistry.RecoveryMgr_GetLastWindowPos_SupportLogs(
                out iTop, out iLeft, out iWidth, out iHeight);

            System.Windows.Rect bounds = new System.Windows.Rect(iLeft, iTop, iWidth, iHeight);
        }


        public override void StoreWindowLastPos(int iTop, int iLeft, int iWidth, int iHeight)
        {
            NorlaTor.EVLATRORegistry.RecoveryMgr_SetLastWindowPos_SupportLogs(iTop, iLeft, iWidth, iHeight);
        }

        private void RestoreDefaultDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            this.xSupportLogsViewModel.RestoreDefaultDirectoryPath();
        }

        #endregion

    }
}
