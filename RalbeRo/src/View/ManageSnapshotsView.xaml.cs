/*
 * View with a help button that opens the ManageSnapshots help topic; the view model comes from
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using RalbeRo.ViewModel;


namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for ManageSnapshotsView.xaml
    /// </summary>
    public partial class ManageSnapshotsView : UserControl
    {
        public ManageSnapshotsView()
        {
            InitializeComponent();
        }

        private void OnHelpIconClick(object sender, RoutedEventArgs e)
        {
            BaseViewModel.OpenHelpFile("ManageSnapshots");
        }
    }
}
