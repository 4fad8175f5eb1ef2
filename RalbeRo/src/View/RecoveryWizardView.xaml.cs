/*
 * Hosts the recovery wizard. One screen view per wizard step is built up front, all sharing the
 * wizard view model as data context, and the content area shows whichever screen the view model's
 * CurrentScreen names. A CurrentScreen change swaps the title, the content and the button states.
 * The Next button asks the current screen to validate before running the view model's NextCommand,
 * and shows that screen's validation feedback otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using RalbeRo.Model;
using RalbeRo.ViewModel;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for RecoveryWizardView.xaml
    /// </summary>
    public partial class RecoveryWizardView
    {
        /// <summary>
        /// Every WizardScreens value the view model can switch to needs an entry here, or the
        /// dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<RecoveryWizardViewModel.WizardScreens, RecoveryWizardScreenBaseView> mScreens =
            new Dictionary<RecoveryWizardViewModel.WizardScreens, RecoveryWizardScreenBaseView>();

        public RecoveryWizardView()
        {
            InitializeComponent();

            // Subscribed before the first screen is shown, so no later CurrentScreen change is
            // missed.
            xViewModel.PropertyChanged += viewModel_PropertyChanged;

            mScreens[RecoveryWizardViewModel.WizardScreens.Welcome] = new RecoveryWelcomeView();
            mScreens[RecoveryWizardViewModel.WizardScreens.NoMountedSnapshots] = new RecoveryWizardNoMountedSnapshots();
            mScreens[RecoveryWizardViewModel.WizardScreens.Search] = new RecoverySearchView();
            mScreens[RecoveryWizardViewModel.WizardScreens.SelectSources] = new RecoverySelectSourcesView();
            mScreens[RecoveryWizardViewModel.WizardScreens.SpecifyDestinations] = new RecoverySpecifyDestinationsView();
            mScreens[RecoveryWizardViewModel.WizardScreens.Summary] = new RecoverySummaryView();

            foreach(RecoveryWizardScreenBaseView screen in mScreens.Values)
            {
                screen.SetDataContext(xViewModel);
            }

            // The starting screen is shown here directly because no change notification arrives
            // for the initial value.
            xLabel.Content = mScreens[xViewModel.CurrentScreen].Title();
            xContentControl.Content = mScreens[xViewModel.CurrentScreen];
            //enables and disables buttons
            UpdateButtons();
        }

        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored; only a screen change touches the title, content
            // and buttons.
            if (e.PropertyName == "CurrentScreen")
            {
                xLabel.Content = mScreens[xViewModel.CurrentScreen].Title();
                xContentControl.Content = mScreens[xViewModel.CurrentScreen];
                //enables and disables buttons
                UpdateButtons();
            }
        }

        private void UpdateButtons()
        {
            xBackButton.IsEnabled = xViewModel.EnableBackButton();
            xNextButton.IsEnabled = xViewModel.EnableNextButton();
            xCancelButton.IsEnabled = xViewModel.EnableCancelButton();

            // On the last screen the Cancel button is relabelled Done.
            xCancelButton.Content = xViewModel.IsLastScreen()
                                        ? BaseViewModel.GetResourceString("BtnText_Done")
                                        : BaseViewModel.GetResourceString("BtnText_Cancel");
        }

        private void xNextButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true; //don't propagate the event, else we're going to get two validations

            // Validation is left to the screen being left, not to the view model.
            RecoveryWizardScreenBaseView currentScreen = mScreens[xViewModel.CurrentScreen];
            if (currentScreen.Validate())
            {
                // All OK, go execute next screen
                xViewModel.NextCommand.Execute(null);
            }
            else
            {
                // Signal error 
                currentScreen.UpdateValidationFeedback();
            }
        }

        private delegate void BtnClickDelegate(Object a, System.Windows.RoutedEventArgs b);

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void OnHelpIconClick(object sender, System.Windows.RoutedEventArgs e)
        {
            BaseViewModel.OpenHelpFile("RecoveryWizard");
        }
    }
}
