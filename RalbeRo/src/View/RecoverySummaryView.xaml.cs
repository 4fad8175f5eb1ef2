/*
 * Base classes for the wizard's screens, plus the summary screen. ValidationBaseView supplies
 * overridable validation, feedback and window-position hooks; the only default with a body hands
 * Validate to MainWindow.IsValid. RecoveryWizardScreenBaseView adds a localized title and stores
 * one shared RecoveryWizardViewModel, which it also uses as the DataContext. The summary view only
 * overrides the title and passes column-header clicks to the shared sort routine.
 */
using System.Windows;
using System.Windows.Controls;
using RalbeRo.ViewModel;

namespace RalbeRo.View
{
    public class ValidationBaseView : UserControl
    {
        virtual public bool Validate()
        {
            return MainWindow.IsValid(this);
        }

        virtual public void UpdateValidationFeedback()
        {

        }

        virtual public void StoreWindowLastPos(int iTop, int iLeft, int Width, int Height)
        {

        }
    }

    public class RecoveryWizardScreenBaseView : ValidationBaseView
    {
        virtual public string Title()
        {
            return BaseViewModel.GetResourceString("WindowTitle_RecoverFilesAndFolders");
        }

        virtual public void SetDataContext(RecoveryWizardViewModel pViewModel)
        {
            // SetDataContext must run before any subclass handler touches mViewModel; afterwards
            // the field and the binding context always refer to the same object.
            mViewModel = pViewModel;
            this.DataContext = mViewModel;
        }

        
        protected RecoveryWizardViewModel mViewModel;
    }

    /// <summary>
    /// Interaction logic for RecoverySummaryView.xaml
    /// </summary>
    public partial class RecoverySummaryView : RecoveryWizardScreenBaseView
    {
        public RecoverySummaryView()
        {
            InitializeComponent();
        }

        public override string Title()
        {
            return BaseViewModel.GetResourceString("WindowTitle_RecoveryWizardSummary");
        }

        //***************************************************************
        // ListView header click event handling routine
        //***************************************************************
        private void ListViewHeader_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            MainWindow.ListViewSort_Click(sender, e);
        }

    }
}
