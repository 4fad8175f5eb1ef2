/*
 * Builds the three main views once and shows one at a time in the content area, following the view
 * model's CurrentItem; the menu opens modal dialogs. After the window renders, a deferred routine
 * checks privileges, services, firewall rules and cluster membership, loads the credential and
 * initiator caches, and starts the mounted-snapshot cache. Closing stops that cache, saves the
 * last management group and the window position, closes the debug log and ends the process. Static
 * helpers for other views validate a visual tree, sort ListView columns with header adorners and
 * auto-size the snapshot column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using FenvoLio;
using RalbeRo.ViewModel;
using RalbeRo.View;

namespace RalbeRo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Matches the signature of PerformStartupChecks, so that method can be queued on the
        /// dispatcher with null arguments.
        /// </summary>
        private delegate void BtnClickDelegate(object sender, RoutedEventArgs e);

        /// <summary>
        /// Created once and reused, so each view keeps its state while the user switches between
        /// navigation items.
        /// </summary>
        private RecoveryWizardView mRecoveryWizardView;
        private ManageSnapshotsView mManageSnapshotsView;
        private AutoMountPolicyView mAutoMountPolicyView;

        #region ListViewSort
        /// <summary>
        /// The previously sorted column for each ListView
        /// key: ListView value: GridViewColumnHeader of sorted column
        /// </summary>
        private static readonly IDictionary<ListView, GridViewColumnHeader> mSortColumns = new Dictionary<ListView, GridViewColumnHeader>();
        /// <summary>
        /// The previously added column adorner
        /// key: ListView value: current SortAdorner
        /// </summary>
        private static readonly IDictionary<ListView, SortAdorner> mSortAdorners = new Dictionary<ListView, SortAdorner>();
        #endregion

        public MainWindow()
        {
            this.InitializeComponent();
            // Opened here and closed in OnClosing.
            Common.OpenDebugLogFile(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI);
            mRecoveryWizardView = new RecoveryWizardView();
            mManageSnapshotsView = new ManageSnapshotsView();
            mAutoMountPolicyView = new AutoMountPolicyView();

            // The view model gets the same instances that viewModel_PropertyChanged later places
            // in xContentControl; the wizard is shown first.
            xMainWindowViewModel.LoadViews(mRecoveryWizardView, mManageSnapshotsView, mAutoMountPolicyView);
            xContentControl.Content = mRecoveryWizardView;

            // StateChanged is static, so this subscription lasts as long as the process and brings
            // status-bar messages from any view model to this window.
            BaseViewModel.StateChanged += new PropertyChangedEventHandler(BaseViewModelStateChangedHandler);
            // DataContext is the MainWindowViewModel declared in XAML, the same object as
            // xMainWindowViewModel; the null check only guards the cast.
            MainWindowViewModel l_ViewModel = this.DataContext as MainWindowViewModel;
            if (l_ViewModel != null)
            {
                l_ViewModel.PropertyChanged += new PropertyChangedEventHandler(viewModel_PropertyChanged);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BaseViewModel.setCurrentParentWindow(this, "Main Window");
            int left = 0;
            int top = 0;
            int width = 0;
            int height = 0;
            // The saved bounds are applied only when the registry read reports success; otherwise
            // the XAML size of 900 by 650 and default placement remain.
            if (NorlaTor.EVLATRORegistry.RecoveryMgr_GetLastWindowPos_Main(out top, out left, out width, out height) == true)
            {
                this.Top = top;
                this.Left = left;
                this.Width = width;
                this.Height = height;
            }

            // let the window fully render first because any errors
            // might cause a window that can't handle its parent
            // this is the delayed call to this callback
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new BtnClickDelegate(PerformStartupChecks), null, null);
        }

        private void OnMenu_File_ManageCredentials(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Each dialog handler passes a new view to OkCancelDialog, owned by the current parent
            // window; ShowDialog blocks until the dialog closes.
            OkCancelDialog dialog = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(), BaseViewModel.GetResourceString("WindowTitle_ManageGroupCredentials"), new AddManagementGroupView());
            dialog.ShowDialog();
        }

        private void OnMenu_File_AutoMountService(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            OkCancelDialog dialog = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(), BaseViewModel.GetResourceString("WindowTitle_WindowsEventsAutoMountService"), new WindowsEventAutoMountService(), false, BaseViewModel.GetResourceString("BtnText_Close"));
            dialog.ShowDialog();
        }

        private void OnMenu_File_Preferences(object sender, RoutedEventArgs e)
        {
            UserPreferencesView l_UserPreferencesView = new UserPreferencesView();
            UserPreferencesViewModel l_UserPreferencesViewModel = l_UserPreferencesView.DataContext as UserPreferencesViewModel;
            // If the view's DataContext is not a UserPreferencesViewModel, no dialog is shown.
            if (l_UserPreferencesViewModel == null)
                return;
            // Loads the view model from the stored preferences before the dialog opens.
            l_UserPreferencesViewModel.PullFromModel();

            OkCancelDialog dialog = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(), BaseViewModel.GetResourceString("WindowTitle_Preferences"), l_UserPreferencesView);
            dialog.ShowDialog();

            // Runs after the dialog closes, whichever button was pressed, so the views refresh
            // against the current preferences.
            BaseViewModel.OnUpdateView(this);
        }

        private void OnMenu_File_Exit(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void OnMenu_Help_Help(object sender, RoutedEventArgs e)
        {
            BaseViewModel.OpenHelpFile(string.Empty);
        }
        private void OnMenu_Help_SupportLogs(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            OkCancelDialog dialog = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(), BaseViewModel.GetResourceString("WindowTitle_SupportLogs"), new SupportLogsView(), true);
            dialog.ShowDialog();

        }

        private void OnMenu_Help_OnlineUpdates(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            OLUAvailableUpgradesView l_Upgrades = new OLUAvailableUpgradesView();
            OkCancelDialog dialog = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(), BaseViewModel.GetResourceString("WindowTitle_CheckForUpdates"), l_Upgrades, false);
            // Replaces the OK button text with the localized Close caption.
            dialog.xOkButton.Content = BaseViewModel.GetResourceString("BtnText_Close");
            dialog.ShowDialog();
        }

        private void OnMenu_Help_About(object sender, RoutedEventArgs e)
        {
            string caption = BaseViewModel.GetResourceString("WindowTitle_AboutApplication");
            string versionText = this.GetType().Assembly.GetName().Version.ToString();
            string text = string.Format("{0}\n{4}\n{1}: {2}\n\n{3}",
                                        BaseViewModel.GetResourceString("LBL_ProductName"),
                                        BaseViewModel.GetResourceString("LBL_Version"), versionText,
                                        BaseViewModel.GetResourceString("LBL_Copyright"),
                                        BaseViewModel.GetResourceString("LBL_Website"));
            UserControl l_UserControl = new UserControl();
            Label l_Label = new Label();
            l_Label.Content = text;
            l_UserControl.Content = l_Label;
            OkCancelDialog dialog = new OkCancelDialog(BaseViewModel.getCurrentParentWindow(), caption, l_UserControl, false);
            dialog.ShowDialog();
        }


        void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CurrentItem changes swap the content. The type of the selected view model picks
            // one of the three cached views, and the wizard covers every other type.
            if (e.PropertyName == "CurrentItem")
            {
                MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;
                if (viewModel != null)
                {
                    if (viewModel.CurrentItem is AutoMountPolicyViewModel)
                    {
                        xContentControl.Content = mAutoMountPolicyView;
                    }
                    else if (viewModel.CurrentItem is ManageSnapshotsViewModel)
                    {
                        xContentControl.Content = mManageSnapshotsView;
                    }
                    else
                    {
                        // If the wizard was left on the NoMountedSnapshots screen, one Back step
                        // runs before it is shown again, so returning to the wizard does not land
                        // on that screen.
                        if (mRecoveryWizardView.xViewModel.CurrentScreen == RecoveryWizardViewModel.WizardScreens.NoMountedSnapshots)
                            mRecoveryWizardView.xViewModel.BackCommand.Execute(null);

                        xContentControl.Content = mRecoveryWizardView;
                    }
                }
            }
        }

        void BaseViewModelStateChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Other state keys raised through the static event are ignored here.
            if (e.PropertyName == BaseViewModel.sStateChangedStatusBarMessage)
                this.xStatusBar.Content = BaseViewModel.StatusBarMessage;
        }

        /// <summary>
        /// Walks the visual tree depth first and stops at the first node with a validation error,
        /// giving it keyboard focus when it is an input element. Only FrameworkElement children are
        /// searched; true means none of them has an error.
        /// </summary>
        public static bool IsValid(DependencyObject node)
        {
            if (node != null)
            {
                bool isValid = !Validation.GetHasError(node);
                if (!isValid)
                {
                    if (node is IInputElement) Keyboard.Focus((IInputElement)node);
                    return false;
                }
            }
            int childrenCount = VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(node, i);
                if (child is FrameworkElement)
                {
                    if (!IsValid(child)) { return false; }
                }
            }
            return true;
        }
        public static void ListViewAutoSizeSnapshotColumn(ListView pListView)
        {
            GridView gridView = pListView.View as GridView;
            if (gridView != null)
            {
                foreach (var column in gridView.Columns)
                {
                    string header = column.Header as string;
                    // Compares each column with the localized Snapshot header text, and only the
                    // first column whose string header matches is resized.
                    if (header == BaseViewModel.GetResourceString("Snapshot"))
                    {
                        // Setting NaN on a width that is already NaN changes nothing, so an
                        // auto-sized column is first pinned to its ActualWidth. The NaN assignment
                        // that follows then makes the column measure its content again.
                        if (double.IsNaN(column.Width))
                        {
                            column.Width = column.ActualWidth;
                        }
                        column.Width = double.NaN;
                        return;
                    }
                }
            }
        }
        private void NaviButton_Loaded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Button btn = sender as Button;
            // Adds 0.6 per character of the content text to the rendered width: a 16-character
            // title on an 80-wide button gives a MinWidth of 89.6.
            btn.MinWidth = btn.ActualWidth + (btn.Content.ToString().Length)*0.6;
        }

        public static void ListViewSort_Click(object sender, RoutedEventArgs e)
        {
            // Shared by every ListView that routes header clicks here. The two static dictionaries
            // keep each list's last sorted column and adorner separately.
            e.Handled = true;
            ListView view = sender as ListView;
            var headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (view != null && headerClicked != null && headerClicked.Column != null)
            {
                // The sort property comes from the header Tag, or from the column's
                // DisplayMemberBinding path when the column has one; a column with neither is
                // ignored.
                string header = headerClicked.Tag as string;
                if (headerClicked.Column.DisplayMemberBinding != null)
                {
                    header = ((Binding)headerClicked.Column.DisplayMemberBinding).Path.Path;
                }

                if (string.IsNullOrEmpty(header) == false)
                {
                    // The first click on a list seeds null entries, so the dictionary lookups
                    // below never miss.
                    if (mSortColumns.ContainsKey(view) == false)
                        mSortColumns.Add(view, null);
                    if (mSortAdorners.ContainsKey(view) == false)
                        mSortAdorners.Add(view, null);

                    // The old adorner and sort are removed before the new ones are added, so at
                    // most one column shows an arrow and one SortDescription applies.
                    if (mSortColumns[view] != null)
                    {
                        AdornerLayer.GetAdornerLayer(mSortColumns[view]).Remove(mSortAdorners[view]);
                        view.Items.SortDescriptions.Clear();
                    }

                    ListSortDirection newDir = ListSortDirection.Ascending;
                    // A second click on the same ascending header sorts descending. A third click,
                    // or a click on another column, sorts ascending again.
                    if (mSortColumns[view] == headerClicked && mSortAdorners[view].Direction == newDir)
                        newDir = ListSortDirection.Descending;

                    mSortColumns[view] = headerClicked;
                    mSortAdorners[view] = new SortAdorner(mSortColumns[view], newDir);

                    AdornerLayer.GetAdornerLayer(mSortColumns[view]).Add(mSortAdorners[view]);
                    view.Items.SortDescriptions.Add(new SortDescription(header, newDir));
                }
            }
        }

        private void winMain_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens help with an empty topic, the same call the Help menu makes.
            if (e.Key.Equals(Key.F1))
                BaseViewModel.OpenHelpFile(string.Empty);
        }

        /// <summary>
        /// Runs once, after the window has rendered. Without administrator rights or a running
        /// iSCSI service, a message is shown and the window closes; every later check only warns
        /// and lets startup continue.
        /// </summary>
        private void PerformStartupChecks(object sender, RoutedEventArgs e)
        {
            try
            {
                Common.LogMessage("Performing startup checks...");
                // Read from the downloaded upgrade XML before any other check, so the upgrades
                // button binding is set even if a later check closes the window.
                xMainWindowViewModel.UpgradesAvailable = xMainWindowViewModel.AreUpgradesAvailable(RegistrySettings.GetOLUDownloadDirectory() + xMainWindowViewModel.m_UpgradeXmlName);

                if (NorlaTor.EVLATROUtils.IsAdministrator() == false)
                {
                    MessageBox.Show(this, BaseViewModel.GetResourceString("ErrorMsg_AdministratorPriviledgesRequired"),
                                          BaseViewModel.GetResourceString("MsgBoxTitle_ErrorInsufficientPriviledges"),
                                          MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Close();
                    // Returning here also skips the mounted-snapshot cache start at the end of the
                    // method.
                    return;
                }

                if (NorlaTor.EVLATROUtils.IsMicrosoft_iSCSI_ServiceRunning() == false)
                {
                    MessageBox.Show(this, BaseViewModel.GetResourceString("ErrorMsg_Microsoft_iSCSI_ServiceMustBeRunning"),
                                          BaseViewModel.GetResourceString("MsgBoxTitle_ErrorRequiredServiceNotRunning"),
                                          MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Close();
                    return;
                }
                if (NorlaTor.EVLATROUtils.IsRecoveryManagerAutoMountServiceRunning() == false)
                {
                    MessageBox.Show(this, BaseViewModel.GetResourceString("ErrorMsg_SolteDexAutoMountServiceMustBeRunning"),
                                          BaseViewModel.GetResourceString("MsgBoxTitle_ErrorRequiredServiceNotRunning"),
                                          MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                if (NorlaTor.EvlatroFirewall.IsFireWallRuleSet_StoreVirtualRecoveryManager() == false)
                {
                    MessageBox.Show(BaseViewModel.GetResourceString("ErrorMsg_SolteDexHPRecoveryManagerFireWallSetting"),
                                          BaseViewModel.GetResourceString("MsgBoxTitle_ErrorFirewallConfiguration"),
                                          MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                if (NorlaTor.EvlatroFirewall.IsFireWallRuleSet_StoreVirtualAutoMountService() == false)
                {
                    MessageBox.Show(this, BaseViewModel.GetResourceString("ErrorMsg_SolteDexAutoMountServiceFireWallSetting"),
                                          BaseViewModel.GetResourceString("MsgBoxTitle_ErrorFirewallConfiguration"),
                                          MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                if (NorlaTor.EVLATROUtils.IsComputerInMicrosoftServerCluster() == true)
                {
                    MessageBox.Show(this, BaseViewModel.GetResourceString("ErrorMsg_MSClusterNotFullySupported"),
                                          BaseViewModel.GetResourceString("MsgBoxTitle_MSClusterSupportWarning"),
                                          MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                string l_CLIQVersion = "";
                // Warns only when a version was read and starts with "10.": "10.2" matches, while
                // "11.0" and "110.0" do not.
                if (NorlaTor.EVLATRORegistry.CLIQ_GetInstalledVersion(out l_CLIQVersion) == true && string.IsNullOrEmpty(l_CLIQVersion) == false && l_CLIQVersion.IndexOf("10.") == 0)
                {
                    MessageBox.Show(this, BaseViewModel.GetResourceString("ErrorMsg_DownlevelCLIQInstalled"),
                                          BaseViewModel.GetResourceString("MsgBoxTitle_DownlevelCLIQ"),
                                          MessageBoxButton.OK, MessageBoxImage.Warning);
                }


                Common.LogMessage("\tStartup checks - loading credential cache...");
                // Credentials are reloaded before the state change is raised, so listeners of the
                // cached-management-groups key see the new list; the last group selected in the
                // registry is applied after that.
                CachedCredentials.Refresh();
                BaseViewModel.OnStateChanged(null, BaseViewModel.sStateChangedCachedManagementGroups);
                CachedCredentials.SetLastSelectedManagementGroupByName(RegistrySettings.GetLastSelectedManagementGroupName());

                Common.LogMessage("\tStartup checks - loading initiator cache...");
                ReturnInfo ret = API.LoadLocalInitiatorCache();
                // A failed initiator load is only reported, with the result text appended, and
                // startup continues.
                if (ret.Success() == false)
                {
                    MessageBox.Show(this,
                        string.Concat(BaseViewModel.GetResourceString("ErrorMsg_FailedToLoadLocalInitiators"), "\r\n",
                        ret.ToString()),
                        BaseViewModel.GetResourceString("MsgBoxTitle_FailedToLoadLocalInitiators"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }

                Common.LogMessage("\tStartup checks - scrubbing snapshots mount location...");
                Common.ScrubSnapshotsMountLocation();
            }
            catch(Exception ex)
            {
                // An exception ends the remaining checks and is logged, but the cache below is
                // still started.
                Common.LogError(ex);
            }

            Common.LogMessage("\tStartup checks - starting mounted snapshot cache...");
            API.MountedSnapshotCache.StartCache();
        }

        /// <summary>
        /// Stops the snapshot cache, writes the last management group and the window bounds to the
        /// registry, closes the debug log, then kills the process, which ends it at once without
        /// the normal shutdown. If a step throws, the steps after it, the kill included, are
        /// skipped and the error is shown.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                API.MountedSnapshotCache.KillCache();
                string l_LastSelectedManagementGroupName = CachedCredentials.GetLastSelectedManagementGroupName();
                RegistrySettings.SetLastSelectedManagementGroupName(l_LastSelectedManagementGroupName);
                // Bounds are cast to int, which drops any fraction; OnLoaded reads these values
                // back on the next start.
                NorlaTor.EVLATRORegistry.RecoveryMgr_SetLastWindowPos_Main((int)this.Top, (int)this.Left, (int)this.Width, (int)this.Height);
                Common.CloseDebugLogFile();
                Process me = Process.GetCurrentProcess();
                me.Kill();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error closing main window: " + ex.Message + ex.StackTrace);
            }
        }
    }
}
