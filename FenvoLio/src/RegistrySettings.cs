/*
 * Gives the program one static entry point for its settings. Nearly every method forwards to a
 * matching NorlaTor.EVLATRORegistry or EvlatroCredentialCache call and returns its result
 * unchanged, so stored formats and defaults live there. The few methods with logic of their own
 * cover three things: the mount manager value read and written directly under HKEY_LOCAL_MACHINE,
 * group-to-address lookup built on the credential cache, and the preferred transport. The
 * transport is held in a static field that is loaded once and written through on change. Failures
 * are logged and passed back as a bool, captured into a ReturnInfo, or swallowed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace FenvoLio
{
	public class RegistrySettings
	{
		// SYSTEM\\CurrentControlSet\\Services\\MountMgr\\
		//  NoAutoMount - DWORD:  0 = Auto mount enabled, 1 = Auto mount disabled
		private const string regKeyWinAutomountService = "SYSTEM\\CurrentControlSet\\Services\\MountMgr\\";
		private const string regValueName_NoAutoMount = "NoAutoMount";

		/// <summary>
		/// Nothing in this method sets the ReturnInfo, so it is returned exactly as constructed
		/// whatever the cache call did.
		/// </summary>
		public static ReturnInfo CacheGroupIPReg(string group, string ip)
		{
			var rInfo = new ReturnInfo();
			NorlaTor.EvlatroCredentialCache.setCredentialCacheGroupIPs(group, ip);
			return rInfo;
		}

		/// <summary>
		/// ip starts empty before the cache fills it by reference, so a caller sees an empty string
		/// if the lookup leaves it untouched.
		/// </summary>
		public static ReturnInfo FetchGroupIPReg(string group, out string ip)
		{
			var rInfo = new ReturnInfo();
			ip = "";
			NorlaTor.EvlatroCredentialCache.getCredentialCacheGroupIPs(group, ref ip);
			return rInfo;
		}

		/// <summary>
		/// Appends one management group name per cached credential without clearing the caller's
		/// list or removing duplicates. If the cache throws, the exception is logged and its
		/// message and the Exception code go into the returned ReturnInfo, while names added before
		/// the failure stay in the list.
		/// </summary>
		public static ReturnInfo GetCredentialCacheManagementGroups(ref List<string> groups)
		{
			var rInfo = new ReturnInfo();
			try
			{
                List<NorlaTor.EvlatroCredentialRecord> credentials = NorlaTor.EvlatroCredentialCache.getAllCredentials();
				foreach (NorlaTor.EvlatroCredentialRecord credential in credentials)
				{
					groups.Add(credential.getManagementGroupName());
				}
			}
			catch (System.Exception ex)
			{
				rInfo.message = ex.Message;
				rInfo.code = ReturnInfo.Code.Exception;
				Common.LogMessage(ex);
			}
			return rInfo;
		}

		/// <summary>
		/// A missing key yields false. A value that is absent is read as 0. Any exception is
		/// swallowed and yields false, such as being denied the writable open or the value not
		/// being a DWORD, which makes the int cast throw.
		/// </summary>
		public static bool IsWindowsAutoMountEnabled()
		{
			bool bEnabled = false;
			try
			{
                var regKey = Registry.LocalMachine.OpenSubKey(regKeyWinAutomountService, true);
				if (regKey != null)
				{
					int iVal = (int)regKey.GetValue(regValueName_NoAutoMount, 0);
					if (iVal == 0)
					{
						bEnabled = true;
					}
					regKey.Close();
				}
			}
			catch
			{
				// Ignore Error
			}

			return bEnabled;
		}

		/// <summary>
		/// Writes the flag as DWORD 1 or 0; a missing key or a throwing write leaves the value
		/// unchanged and reports nothing to the caller.
		/// </summary>
		public static void SetWindowsAutoMountState(bool bEnabled)
		{
			try
			{
                var regKey = Registry.LocalMachine.OpenSubKey(regKeyWinAutomountService, true);
				if (regKey != null)
				{
                    int iVal = bEnabled ? 0 : 1;
					regKey.SetValue(regValueName_NoAutoMount, iVal);
					regKey.Close();
				}
			}
			catch
			{
				// Ignore Error
			}

			return;
		}
		
		/// <summary>
		/// These getters return EVLATRORegistry's values as read, with no range checks or defaults
		/// applied here.
		/// </summary>
		public static string GetMemoryLoggingDirectory()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetMemoryLoggingDirectory());
		}

		public static uint GetServiceSuicideTimeoutInMinutes()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetServiceSuicideTimeoutInMinutes());
		}

		public static uint GetMountedSnapshotCacheSleepTimeoutInMillisecs()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetMountedSnapshotCacheSleepTimeoutInMillisecs());
		}

		/// <summary>
		/// A false result is logged here and then handed back unchanged.
		/// </summary>
		public static bool UpdateAutoMountedSnapshotList(string group, string primVolume, List<string> snapshots, List<string> mounts)
		{
			bool bVal = NorlaTor.EVLATRORegistry.RecoveryMgr_UpdateAutoMountedSnapshotList(group, primVolume, snapshots, mounts);
			if (bVal == false)
			{
				Common.LogError("UpdateAutoMountedSnapshotList - failed");
			}
			return (bVal);
		}

		/// <summary>
		/// Both lists come back through out parameters set by EVLATRORegistry, so check the bool
		/// before trusting their contents.
		/// </summary>
		public static bool GetAutoMountedSnapshotList(string group, string primVolume, out List<string> snapshots, out List<string> mounts)
		{
			bool bVal = NorlaTor.EVLATRORegistry.RecoveryMgr_GetAutoMountedSnapshotList(group, primVolume, out snapshots, out mounts);
			if (bVal == false)
			{
				Common.LogError("GetAutoMountedSnapshotList - failed");
			}
			return (bVal);
		}

        public static bool IsSnapshotAutoMounted(string group, string volume, string snapshot)
        {
            return (NorlaTor.EVLATRORegistry.RecoveryMgr_IsSnapshotAutoMounted( group, volume, snapshot));
        }

		public static bool GetAutoMountPolicyMessage(string group, string volume, out string message)
		{
			bool bVal = NorlaTor.EVLATRORegistry.RecoveryMgr_GetAutoMountPolicyStatusMessage(group, volume, out message);
			if (bVal == false)
			{
				Common.LogError("GetAutoMountedSnapshotList - failed");
			}
			return (bVal);
		}

		/// <summary>
		/// Unlike the getter above, a failed write is returned without logging.
		/// </summary>
		public static bool SetAutoMountPolicyMessage(string group, string volume, string message)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetAutoMountPolicyStatusMessage(group, volume, message));
		}

		/// <summary>
		/// Succeeds only when the cached value passes EVLATROUtils.IsIPAddress; the ReturnInfo from
		/// FetchGroupIPReg is ignored. An empty or malformed entry returns false while ipAddress
		/// still holds that text.
		/// </summary>
		public static bool GetIPFromGroupName(string groupName, out string ipAddress)
		{
			ipAddress = "";
			FetchGroupIPReg(groupName, out ipAddress);

			return (NorlaTor.EVLATROUtils.IsIPAddress(ipAddress));
		}

        /// <summary>
        /// The directory setters return EVLATRORegistry's success flag and the getters its stored
        /// string; no path validation or existence check happens in this class.
        /// </summary>
        public static bool SetDefaultManualMountDirectory(string val)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetDefaultManualMountDirectory(val));
		}

        public static string GetDefaultManualMountDirectory()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetDefaultManualMountDirectory());
		}

        public static bool SetDefaultRecoveryDirectory(string val)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetDefaultRecoveryDirectory(val));
		}

        public static string GetDefaultRecoveryDirectory()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetDefaultRecoveryDirectory());
		}


        public static bool SetAutoMountDirectory(string val)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetAutoMountDirectory(val));
		}

        public static string GetAutoMountDirectory()
		{
            return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetAutoMountDirectory());
		}


		/// <summary>
		/// Nothing here compares a new default against the maximum returned by
		/// GetMaxAutoMountRetentionCount.
		/// </summary>
		public static bool SetDefaultAutoMountRetentionCount(int val)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetDefaultAutoMountRetentionCount(val));
		}

		public static int GetDefaultAutoMountRetentionCount()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetDefaultAutoMountRetentionCount());
		}

		public static int GetMaxAutoMountRetentionCount()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetAutoMountMaxRetentionCount());
		}


        public static bool SetShowAutoMountServiceWarning(bool val)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetShowAutoMountServiceWarning(val));
		}

        public static bool GetShowAutoMountServiceWarning()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetShowAutoMountServiceWarning());
		}

		public static bool SetLastSelectedManagementGroupName(string strName)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetLastSelectedManagementGroupName(strName));
		}

        public static string GetLastSelectedManagementGroupName()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetLastSelectedManagementGroupName());
		}

		/// <summary>
		/// The discovery wait uses EVLATRORegistry's general discovery timeout rather than a
		/// RecoveryMgr value.
		/// </summary>
		public static uint GetMaxDiscoverWaitTimeInSeconds()
		{
			return (NorlaTor.EVLATRORegistry.GetDiscoveryTimeoutInSeconds());
		}

        public static bool SetMaxDiscoverWaitTimeInSeconds(uint val)
		{
			return (NorlaTor.EVLATRORegistry.SetDiscoveryTimeoutInSeconds(val));
		}

		public static bool GetShowSSMountStatus()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetShowSSMountStatus());
		}

		public static bool SetShowSSMountStatus(bool bshow)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetShowSSMountStatus(bshow));
		}

		public static bool SetHideSystemFilesAndFolders(bool bHide)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetHideSystemFilesAndFolders(bHide));
		}

		public static bool GetHideSystemFilesAndFolders()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetHideSystemFilesAndFolders());
		}

		public static bool SetHideHiddenFilesAndFolders(bool bHide)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetHideHiddenFilesAndFolders(bHide));
		}

		public static bool GetHideHiddenFilesAndFolders()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetHideHiddenFilesAndFolders());
		}

		public static bool SetAllowRemoteSnapshotMounts(bool bAllow)
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_SetAllowRemoteSnapshotMounts(bAllow));
		}

		public static bool GetAllowRemoteSnapshotMounts()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetAllowRemoteSnapshotMounts());
		}

		public static bool GetEliminateFolderDuplicates()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetEliminateFolderDuplicates());
		}

		public static int GetProgressStatusCloseWaitTimeInSeconds()
		{
			return (NorlaTor.EVLATRORegistry.RecoveryMgr_GetProgressStatusCloseWaitTimeInSeconds());
		}

		/// <summary>
		/// Encodes iSCSI as 0 and every other transport as 1. The cached field is updated before
		/// the write, so GetPreferredTransport reports the new choice for the rest of the process
		/// even when the registry write fails.
		/// </summary>
		public static bool SetPreferredTransport(Transport eTransport)
		{
			m_iPreferredTransportType = (eTransport == Transport.iSCSI ? 0 : 1);
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_SetPreferredTransport(m_iPreferredTransportType));
		}

		/// <summary>
		/// Answers from the static field only, never rereading the registry. 0 maps to iSCSI and
		/// any other number to FC, so a stored 2 also reads back as FC.
		/// </summary>
		public static Transport GetPreferredTransport()
		{
			if (m_iPreferredTransportType == 0)
			{
				return(Transport.iSCSI);
			}
			return(Transport.FC);
		}

		// Static Settings
		static int m_iPreferredTransportType = NorlaTor.EVLATRORegistry.RecoveryMgr_GetPreferredTransport();

		public static bool SetOLUState(NorlaTor.EVLATRORegistry.RecoveryManagerOLUTypes eVal)
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_SetOLUState( eVal ));
		}

		public static NorlaTor.EVLATRORegistry.RecoveryManagerOLUTypes GetOLUState()
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_GetOLUState());
		}


		public static bool SetOLUSource(NorlaTor.EVLATRORegistry.RecoveryManagerOLUSourceType eVal)
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_SetOLUSource( eVal ));
		}

		public static NorlaTor.EVLATRORegistry.RecoveryManagerOLUSourceType GetOLUSource()
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_GetOLUSource());
		}

		public static bool SetOLUDownloadDirectory(string strVal)
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_SetOLUDownloadDirectory( strVal ));
		}

		public static string GetOLUDownloadDirectory()
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_GetOLUDownloadDirectory());
		}

		/// <summary>
		/// The interval is kept as text; this class neither parses nor checks it.
		/// </summary>
		public static bool SetOLU_CheckForUpdateInterval(string strVal)
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_SetOLUCheckForUpdateInterval( strVal ));
		}

		public static string GetOLU_CheckForUpdateInterval()
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_GetOLUCheckForUpdateInterval());
		}


		/// <summary>
		/// Site details and network path are single strings that this class neither splits nor
		/// validates.
		/// </summary>
		public static string GetOLUSource_UserFTPSiteDetails()
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_GetOLUSource_UserFTPSiteDetails());
		}

		public static bool SetOLUSource_UserFTPSiteDetails(string strVal)
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_SetOLUSource_UserFTPSiteDetails( strVal ));
		}

		public static string GetOLUSource_NetworkSharedPath()
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_GetOLUSource_NetworkPath());
		}

		public static bool SetOLUSource_NetworkSharedPath(string strVal)
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_SetOLUSource_NetworkPath( strVal ));
		}

		public static string GetOLUSource_HPUpgradeFTPSiteDetails()
		{
			return(NorlaTor.EVLATRORegistry.RecoveryMgr_GetOLUSource_HPFTPSiteDetails());
		}

	} // End of Class
}
