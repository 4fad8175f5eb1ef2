/*
 * Backs the dialog for finding storage management groups and keeping their cached credentials. The
 * constructor fills the group list from the credential cache and builds the option list, whose
 * keys SetSelectedMethod turns into a ManageCredentialsOption. Verify, save and delete all act on
 * the Credentials object the view has selected, and save is refused until that object is marked
 * tested; save and delete tell listeners that the group list changed. DiscoverGroups runs
 * discovery on a worker thread under a progress dialog, reports through its coordinator, and
 * rebuilds the list on the UI thread, merging each discovered group with any cached credentials.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FenvoLio;
using RalbeRo.Properties;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Security.Principal;
using System.Windows;
using System.Threading;

namespace RalbeRo.ViewModel
{
    /// <summary>
    /// This class can support Add and Edit credentials for a new management group or existing management group
    /// cached in user profile.
    /// </summary>
    public class AddManagementGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// The four ways of handling group credentials; SetSelectedMethod maps the DiscoverMethod
        /// keys onto these values.
        /// </summary>
        public enum ManageCredentialsOption
        {
            discoverByIP,
            discoverByName,
            editCredentials,
            deleteCredentials
        }

        #region Private
        private ManageCredentialsOption mSelectedOption;
        /// <summary>
        /// The currently selected credentials; VerifyCredentials, SaveCredentials and
        /// DeleteCredentials all act on this object.
        /// </summary>
        private Credentials mCredentials = new Credentials();
        /// <summary>
        /// Groups shown to the user. It is filled from the cache at construction and by
        /// LoadCachedManagementGroupsCredentials, replaced by discovery results and extended by a
        /// successful verification.
        /// </summary>
        private ObservableCollectionNotify<Credentials> m_CredentialsCollection = new ObservableCollectionNotify<Credentials>();
        private ObservableCollectionNotify<KeyValuePair<string, string>> m_DiscoverMethod = new ObservableCollectionNotify<KeyValuePair<string, string>>();

        #endregion

        #region Constructor
        public AddManagementGroupViewModel()
            :
            base(GetResourceString("WindowTitle_ManageGroupCredentials"), "")
        {
            // Runs before the cache is read; SaveCredentials refuses any credentials whose
            // TestedCredentials is false.
            FenvoLio.CachedCredentials.ClearTestedFlags();

            // Unlike LoadCachedManagementGroupsCredentials, this first fill keeps each entry's
            // Password as read from the cache.
            List<Credentials> credentialsCached = FenvoLio.CachedCredentials.CachedManagementGroups;
            foreach (Credentials cre in credentialsCached)
            {
                m_CredentialsCollection.Add(cre);
            }

            // These keys must match the literals checked in SetSelectedMethod; the values are the
            // localized texts shown to the user.
            m_DiscoverMethod.Add(new KeyValuePair<string, string>("DiscoverByIP", GetResourceString("ComboTxt_AddManagementGroup_ByIP")));
            m_DiscoverMethod.Add(new KeyValuePair<string, string>("DiscoverByGroupName", GetResourceString("ComboTxt_AddManagementGroup_ByName")));
            m_DiscoverMethod.Add(new KeyValuePair<string, string>("EditCachedGroupCredentials", GetResourceString("ComboTxt_EditCachedManagementGroupCredentials")));
            m_DiscoverMethod.Add(new KeyValuePair<string, string>("DeleteManagementGroupCredentials", GetResourceString("ComobTxt_DeleteManagementGroupCredentials")));
        }
        #endregion

        #region Public   
        /// <summary>
        /// The available methods for managing group credentials.
        /// </summary>
        public ObservableCollectionNotify<KeyValuePair<string, string>> DiscoverMethod
        {
            get { return m_DiscoverMethod; }
        }
        /// <summary>
        /// The known management groups with their credentials.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Credentials> ManagementGroupNames
        {
            get { return m_CredentialsCollection; }
        }

        /// <summary>
        /// Credentials of the selected item in the Credentials combo box
        /// </summary>
        public Credentials Credentials
        {
            get { return mCredentials; }
            set { mCredentials = value; }
        }

        /// <summary>
        /// Sets the selected option from the key of the chosen method.
        /// </summary>
        /// <param name="keyvalue"></param>
        public void SetSelectedMethod(KeyValuePair<string, string> keyvalue)
        {
            // An unknown key leaves SelectedOption unchanged; the two if chains are separate, but
            // each key matches at most one branch.
            if (keyvalue.Key.Equals("DiscoverByIP") )
            {
                SelectedOption = ManageCredentialsOption.discoverByIP;
            }
            else if (keyvalue.Key.Equals("DiscoverByGroupName") )
            {
                SelectedOption = ManageCredentialsOption.discoverByName;
            }

            if (keyvalue.Key.Equals("EditCachedGroupCredentials") )
            {
                SelectedOption = ManageCredentialsOption.editCredentials;
            }
            else if (keyvalue.Key.Equals("DeleteManagementGroupCredentials") )
            {
                SelectedOption = ManageCredentialsOption.deleteCredentials;
            }
            
            return;
        }

        public ManageCredentialsOption SelectedOption
        {
            get { return mSelectedOption; }
            set
            {
                mSelectedOption = value;                

                // Only the two discovery options raise PropertyChanged, named after their
                // DiscoverMethod keys; choosing edit or delete raises nothing.
                if( mSelectedOption == ManageCredentialsOption.discoverByIP )
                {                    
                    OnPropertyChanged("DiscoverByIP");
                }
                else if (mSelectedOption == ManageCredentialsOption.discoverByName)
                {
                    OnPropertyChanged("DiscoverByGroupName");
                }                
            }
        }

        /// <summary>
        /// Reloads the cached management group credentials.
        /// </summary>
        public void LoadCachedManagementGroupsCredentials()
        {
            List<Credentials> credentialsCached = FenvoLio.CachedCredentials.CachedManagementGroups;
            // Notify is off during the Clear and the adds, and NotifyReset is called once after
            // them.
            m_CredentialsCollection.Notify = false;

            m_CredentialsCollection.Clear();
            foreach (Credentials cre in credentialsCached)
            {
                // Don't assign the cached password back to the credentials because
                // all the input fields will be filled with the cached password. 
                // Since the password is encryped. Once hover the combobox of credentials  
                // user will see weird passwords. 
                cre.Password = string.Empty;  
                m_CredentialsCollection.Add(cre);
            }
            m_CredentialsCollection.NotifyReset();

        }

        /// <summary>
        /// Verify credentials
        /// </summary>
        /// <returns></returns>
        public bool VerifyCredentials(out bool pNotAdminUser)
        {
			// The API call blocks the UI thread, so a wait cursor is shown until it returns.
			Mouse.OverrideCursor = Cursors.Wait;

            pNotAdminUser = false;

			ReturnInfo ri = API.VerifyCredentials(mCredentials);

			Mouse.OverrideCursor = null;

			if ( ri.Success() == false )
			{
				string strMessage = string.Format("{0}\n{1}:\n{2}", GetResourceString("ErrorMsg_FailedToVerifyCredentials"), GetResourceString("LBL_Details"), ri.message);
				ShowError(GetResourceString("MsgBoxTitle_CredentialVerification"), strMessage);

                // Only an exact match with this localized message marks the user as not a full
                // administrator; any other failure leaves pNotAdminUser false.
                if (ri.message == GetResourceString("ErrorMsg_CredentialsAreNotFullSANAdmin"))
                {
                    pNotAdminUser = true;
                }
			}
			else
			{
                ShowMessage(GetResourceString("MsgBoxTitle_CredentialVerification"), GetResourceString("TaskResult_CredentialsAreValid"));

                bool bFound = false;
                // Groups are matched by ManagementGroup using String.CompareTo, which is
                // culture-sensitive and case-sensitive; the loop stops at the first match and
                // copies the new values into that entry.
                for (int i = 0; (i < m_CredentialsCollection.Count) && !bFound; i++)
                {
                    if (mCredentials.ManagementGroup.CompareTo(m_CredentialsCollection[i].ManagementGroup) == 0)
                    {
                        m_CredentialsCollection[i].CopyFrom(mCredentials);
                        bFound = true;
                    }
                }
                if (!bFound)
                {
				    // A group not yet listed is added as the mCredentials object itself, so later
				    // edits to Credentials also change this list item.
				    m_CredentialsCollection.Add(mCredentials);
                }
			}

            return (ri.Success());
		}
        
        /// <summary>
		/// Save credentials to local cache. This can be called once the credentials are tested.
		/// </summary>
		/// <returns></returns>
		public bool SaveCredentials()
        {
			// Credentials not marked as tested are never saved, and no message is shown.
			if (mCredentials.TestedCredentials == false)
			{
                return false;
			}

			// Save credentials
            // This saves user name and password for the given group. 
			CachedCredentials.LastUsedCredentials = mCredentials;

            // LastUsedCredentials has already been assigned at this point, whether or not the
            // cache write below succeeds.
            ReturnInfo ri = FenvoLio.CachedCredentials.AddOrUpdateCredentialsInCache(mCredentials, true);

			if ( ri.Success() == false )
			{
				ShowError(GetResourceString("MsgBoxTitle_ErrorWithCredentials"), GetResourceString("ErrorMsg_FailedToSaveCredentials"), ri.message);
			}

            //
            // raise the event for any listener. This is to update the table view cache.
            Application.Current.Dispatcher.Invoke(
                new System.Action(
                    delegate()
                    {
                        // Raised on the UI dispatcher even when the save failed.
                        OnStateChanged(null, sStateChangedCachedManagementGroups); // null means management group has been changed.
                    }
                    ));


            return (ri.Success());
		}

		/// <summary>
		/// Delete credentials from local cache
		/// </summary>
		public bool DeleteCredentials()
		{
			ReturnInfo ri = FenvoLio.CachedCredentials.DeleteCredentials(mCredentials);
			// Unlike SaveCredentials, listeners are notified only when the delete succeeded.
			if ( ri.Success() == false )
			{
				ShowError(GetResourceString("MsgBoxTitle_ErrorWithCredentials"), GetResourceString("ErrorMsg_FailedToDeleteCredentials"), ri.message);
			}
			else
			{
                // raise the event for any listener also
                OnStateChanged(null, sStateChangedCachedManagementGroups); // null means to tell the listener the management group name has been changed.
			}
			return (ri.Success());
		}


        /// <summary>
        /// Discovers the management groups while showing a progress dialog.
        /// </summary>
        public void DiscoverGroups()
        {
            // The list is emptied on the UI thread before the worker starts, so it stays empty if
            // discovery fails or is cancelled.
            m_CredentialsCollection.Clear();

            // The actual discovery occurs in the thread.  
            // This call and the m_pCoordinator object created within it exist solely to display the progress dialog.           	
            string strMsg = GetResourceString("MsgBoxTitle_DiscoverGroups");
            // DiscoverGroupsDoWorkThread casts its parameter to ProgressStatusCoordinator, so it
            // must be started with the dialog's coordinator, as ProgressDialog.StartWorker does.
            ShowProgressDialog(strMsg, true, new ParameterizedThreadStart(DiscoverGroupsDoWorkThread), "AddMG-DiscoverGroups");
        }

        /// <summary>
        /// Runs on a background thread; every change to the bound collection and every message box
        /// goes through the UI dispatcher.
        /// </summary>
        private void DiscoverGroupsDoWorkThread(Object pCoordinator)
        {
            ProgressStatusCoordinator mCoordinator = pCoordinator as ProgressStatusCoordinator;

            mCoordinator.AddStatus(GetResourceString("ProgressReport_AddMG_DiscoveringGroups"));
            // Discovery is one blocking call, so progress jumps from 10 to 90 around it.
            mCoordinator.SetPercentageComplete(10);

            SortedDictionary<string, string> groups = new SortedDictionary<string, string>();

            ReturnInfo result = API.DiscoverGroups(ref groups);

            mCoordinator.SetPercentageComplete(90);
            mCoordinator.AddStatus(GetResourceString("ProgressReport_AddMG_PopulatingList"));

            // Cancellation is checked only after discovery returns, so the call itself always runs
            // to the end. Returning here skips SetWorkerThreadFinished, and the progress dialog
            // then closes through its cancel branch once this thread has ended.
            if (mCoordinator.IsCancelSet())
            {
                Common.LogMessage("AddManagementGroupViewModel:: DiscoverGroupsDoWorkThread - cancellation detected");
                return;
            }

            // Invoke is synchronous, so the list is filled before 100 percent and the finished
            // flag are reported below.
            Application.Current.Dispatcher.Invoke(
                new System.Action(
                    delegate()
                    {
                        if (result.Success())
                        {
                            m_CredentialsCollection.Notify = false;
                            m_CredentialsCollection.Clear(); // Fill again with all of the group combined with user name and password

                            Credentials cred = null;

                            // SortedDictionary yields groups in key order, so the list comes out
                            // sorted by group name; each value is the discovered IP address.
                            foreach (KeyValuePair<string, string> groupMap in groups)
                            {
                                cred = new Credentials();
                                cred.ManagementGroup = groupMap.Key;
                                cred.IpAddress = groupMap.Value;

                                // A known group takes its cached user name and password; if the
                                // cached entry holds an older IP than the one just discovered, the
                                // cache entry is changed to the new IP.
                                Credentials cachedCred = FenvoLio.CachedCredentials.GetManagementGroupCredentialsByName(cred.ManagementGroup);
                                if (cachedCred != null)
                                {
                                    cred.UserName = cachedCred.UserName;
                                    cred.Password = cachedCred.Password;
                                    // When cached credential IP is different than discoved one, also needs to update the IP.
                                    if( cachedCred.IpAddress.CompareTo(cred.IpAddress) != 0 )
                                    {
                                        FenvoLio.CachedCredentials.UpdateCredentialIP(cred.ManagementGroup, cred.IpAddress);
                                    }
                                }
                                m_CredentialsCollection.Add(cred);
                            }
                            m_CredentialsCollection.NotifyReset();
                        }
                        else
                        {
                            // On failure the list stays empty, and the error is both shown and
                            // added to the progress log.
                            ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_DiscoverGroups"), result.message);
                            mCoordinator.AddStatus(result.message);
                        }
                    }
                    )
               );

            mCoordinator.AddStatus(GetResourceString("ProgressReport_TaskComplete"));
            mCoordinator.SetPercentageComplete(100);

            // Must come last, because it lets the progress dialog start its close delay; it is set
            // even when discovery failed.
            mCoordinator.SetWorkerThreadFinished();
        }

        #endregion
    }
}
