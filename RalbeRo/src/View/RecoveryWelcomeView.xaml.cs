/*
 * Supplies the recovery wizard's welcome screen, whose only logic is its localized title.
 */
using System.Windows;
using System.Windows.Controls;
using RalbeRo.ViewModel;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for RecoveryWelcomeView.xaml
    /// </summary>
    public partial class RecoveryWelcomeView : RecoveryWizardScreenBaseView
    {
        public RecoveryWelcomeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Looks the title up by a fixed resource key, so the text follows the loaded resource
        /// strings.
        /// </summary>
        public override string Title()
        {
            return BaseViewModel.GetResourceString("WindowTitle_WelcomeToRecoveryWizard");
        }
    }
}
