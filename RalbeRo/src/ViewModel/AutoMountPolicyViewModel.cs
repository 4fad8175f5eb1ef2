/*
 * Backs the auto-mount screen: the root folder under which the auto-mount service mounts
 * snapshots, and the list of auto-mount policies with their status. The folder is read and
 * written through API's auto-mount calls, which keep it in the registry, and is read again when
 * the preferences change. The list comes from API.GetAllAutoMountPolicies. Removing deletes the
 * given policies and reloads the list; starting or pausing writes each policy's pause state, with
 * the paused-by-user message when pausing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using FenvoLio;
using RalbeRo.View;
using AutoMountPolicy = FenvoLio.API.AutoMountPolicy;

namespace RalbeRo.ViewModel
{
    public class AutoMountPolicyViewModel : BaseViewModel
    {
        private ObservableCollectionNotify<AutoMountPolicy> m_AutoMountPolicyCollection = new ObservableCollectionNotify<AutoMountPolicy>();
        private string m_strMountLocation = string.Empty;

        //
        // Constructor
        //
        public AutoMountPolicyViewModel() : base(GetResourceString("WindowTitle_AutoMountPolicies"), "")
        {
            StateChanged += BaseViewModelStateChangedHandler;
        }

        private void BaseViewModelStateChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // The preferences dialog can change the auto-mount root.
            if (e.PropertyName == sUserPreferencesChanged)
            {
                UpdateMountLocation();
            }
            // Each policy's Status follows the auto-mount service's state.
            else if (e.PropertyName == m_strAutoMountServiceStatusChanged)
            {
                UpdatePolicies();
            }
        }

        //
        // Bindings
        //
        public ObservableCollection<AutoMountPolicy> Items
        {
            get { return m_AutoMountPolicyCollection; }
        }

        public string MountLocation
        {
            get { return m_strMountLocation; }
            set { m_strMountLocation = value; OnPropertyChanged("MountLocation"); }
        }

        //
        // Stores a new auto-mount root, then shows the stored value.
        //
        public void SetMountLocation(string pPath)
        {
            if (!API.SetAutoMountDirectory(pPath))
            {
                ShowError(GetResourceString("MsgBoxTitle_AutoMountPolicies"), GetResourceString("ErrorMsg_FailedToSaveAutoMountDir"));
            }
            UpdateMountLocation();
        }

        public void UpdateMountLocation()
        {
            string strDirectory = string.Empty;
            API.GetAutoMountDirectory(ref strDirectory);
            MountLocation = strDirectory;
        }

        //
        // Reloads the policy list. No policy at all is not an error, and a cluster node returns
        // MsClusterServiceIsRunning with the list filled (the main window already warns about it).
        //
        public void UpdatePolicies()
        {
            List<AutoMountPolicy> list = new List<AutoMountPolicy>();
            ReturnInfo result = API.GetAllAutoMountPolicies(ref list);
            if (result.NothingFound() || result.code == ReturnInfo.Code.MsClusterServiceIsRunning)
            {
                result.Reset();
            }
            if (!result.Success())
            {
                ShowError(GetResourceString("MsgBoxTitle_ErrorUpdateAutoMountPolicies"), result.message);
            }

            m_AutoMountPolicyCollection.Notify = false;
            m_AutoMountPolicyCollection.Clear();
            list.ForEach(x => m_AutoMountPolicyCollection.Add(x));
            m_AutoMountPolicyCollection.NotifyReset();
        }

        //
        // Deletes the policies after the user confirms them in a list, stopping at the first
        // failure, and reloads the list.
        //
        public void RemovePolicies(List<AutoMountPolicy> pList)
        {
            string strTitle = GetResourceString("MsgBoxTitle_RemovePolicy");
            MessageList dialog = new MessageList(strTitle, GetResourceString("InfoMsg_RemovePolicyVolume"), GetResourceString("InfoMsg_RemovePolicyWarning"),
                pList.ConvertAll(x => x.ManagementGroupName + " - " + x.VolumeName));
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            foreach (AutoMountPolicy item in pList)
            {
                if (!API.DeleteAutoMountPolicy(item.ManagementGroupName, item.VolumeName))
                {
                    ShowError(strTitle, GetResourceString("ColHeader_Volume"), item.ManagementGroupName + " - " + item.VolumeName, "");
                    break;
                }
            }
            UpdatePolicies();
        }

        //
        // Starts (pPause false) or pauses (pPause true) each policy, stopping at the first failure.
        // The caller reloads the list.
        //
        public void StartStopPolicies(List<AutoMountPolicy> pList, bool pPause)
        {
            string strMessage = pPause ? GetResourceString("PolicyPauseByUser") : string.Empty;
            foreach (AutoMountPolicy item in pList)
            {
                if (!API.PauseAutoMountPolicy(item.ManagementGroupName, item.VolumeName, pPause, strMessage))
                {
                    ShowError(GetResourceString(pPause ? "MsgBoxTitle_PausePolicy" : "MsgBoxTitle_StartPolicy"),
                        GetResourceString("ColHeader_Volume"), item.ManagementGroupName + " - " + item.VolumeName, "");
                    return;
                }
            }
        }
    }
}
