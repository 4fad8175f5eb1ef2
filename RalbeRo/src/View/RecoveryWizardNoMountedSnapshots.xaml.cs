/*
 * Supplies the wizard screen registered for the NoMountedSnapshots step, whose title is read from
 * the WindowTitle_RecoveryWizardNoMountedSnapshotsTitle resource string.
 */
using RalbeRo.ViewModel;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for RecoveryWizardNoMountedSnapshots.xaml
    /// </summary>
    public partial class RecoveryWizardNoMountedSnapshots : RecoveryWizardScreenBaseView
    {
        public RecoveryWizardNoMountedSnapshots()
        {
            InitializeComponent();
        }

        public override string Title()
        {
            return BaseViewModel.GetResourceString("WindowTitle_RecoveryWizardNoMountedSnapshotsTitle");
        }
    }
}
