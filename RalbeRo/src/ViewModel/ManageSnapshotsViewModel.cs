/*
 * Gives the snapshot management window its title and icon.
 */
namespace RalbeRo.ViewModel
{
    public class ManageSnapshotsViewModel : BaseViewModel
    {
        public ManageSnapshotsViewModel() : base(GetResourceString("WindowTitle_ManageSnapshots"), "Manage_Snapshots.png")
        {
        }
    }
}
