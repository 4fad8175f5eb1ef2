/*
 * Reads and writes settings under HKEY_LOCAL_MACHINE for several related tools, all through one
 * static class. A small set of generic typed accessors opens a key, converts one value and closes
 * the key again; a missing key, a missing value or any exception returns the default the caller
 * supplied. Every feature method above them builds a key path from the public base-key constants
 * and a value-name constant, passes a default, and often clamps the result to a min/max pair
 * declared among the constants. Many getters read a legacy key first and use that result as the
 * default for a read of the newer key, so a readable value under the newer key wins. Support-log
 * settings are routed per application through SupportLogsApp, which picks both the registry key
 * and the log file base name. No state is kept between calls: each call reopens the registry, so
 * no initialization or call order is required.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace NorlaTor
{
    /// <summary>
    /// CAUTION: DO NOT create any initialize functions or local assignments. 
    /// Registry variable names were sometimes slightly different in 
    /// different projects over time, so it is important to assign values to
    /// local variables only when the registry is read or written so that the proper
    /// code version can access the appropriate registry variable names.
    /// 
    /// CAUTION: There are enough application to program differences
    /// that it is important to make registry key paths a public
    /// variable so those differences can be handled in global.asax code.
    /// </summary>
    public class EVLATRORegistry
    {
        //------------------------
        //General Purpose Members
        //------------------------

        // The standard support log file name extension
        public const string m_strLogFileExt = "log";

        // The following is the supplanted Legacy Integration Service location
        public const string m_strLegacyBaseKey = @"SOFTWARE\IXVEVO\P4000\Client Settings\1.0\";
        // The following is the supplanted Legacy Recovery Manager Base
        public const string m_strStoreVirtualBaseKey_LegacyRecoveryManager = @"SOFTWARE\IXVEVO\P4000\IXVEVO SolteDex Recovery Manager\1.0\";
        // The following is the new base of all applications using the new IXVEVO Store Virtual naming scheme
        public const string m_strStoreVirtualBaseKey = @"SOFTWARE\IXVEVO\StoreVirtual\";
        // The following is the new base of StoreVirtual Application Aware Snapshot Manager keys
        public const string m_strStoreVirtualBaseKey_AASM = @"SOFTWARE\IXVEVO\StoreVirtual\AASM\";
        // The following is the new home of VMware Integration Service keys
        public const string m_strStoreVirtualBaseKey_AASM_VMwareIntegration = @"SOFTWARE\IXVEVO\StoreVirtual\AASM\VMwareIntegration\";
        // The following is the new base of StoreVirtual Recovery Manager keys
        public const string m_strStoreVirtualBaseKey_RecoveryManager = @"SOFTWARE\IXVEVO\StoreVirtual\RecoveryManager\";
        // The following is the new base of StoreVirtual Recovery Manager AutoMount keys
        public const string m_strStoreVirtualBaseKey_RecoveryManagerAutoMount = @"SOFTWARE\IXVEVO\StoreVirtual\RecoveryManager\AutoMount\";
        // The following is the new CLIQ location
        public const string m_strStoreVirtualBaseKey_CLIQ  = @"SOFTWARE\IXVEVO\StoreVirtual\CLIQ\";

        // The following is the registry key name for the services key being manipulated
        public const string m_strServicesKeyRoot = @"System\CurrentControlSet\Services\";

        //----------------------------------
        //LogDirectory Registry Members
        //----------------------------------

        //string: Log directory to store log files
        public const string m_strRegValName_LogDirectory = @"LogFilePath";

        //int: DEPRECICATED - Flag to enable/disable DebugOutput Registry
        public const string m_strRegValName_LoggingEnableVal = @"DebugOutput";

        //int from boolean: Flag to enable/disable support logs
        public const string m_strRegValName_SupportLogEnabled = @"SupportLogsEnabled";

        //uint (range from m_iDefaultMinSupportLogSize_MB to m_iDefaultUintMaxSupportLogSize_MB): Maximum allowed space (in MB) used by support logs
        public const string m_strRegValName_SupportLogSizeLimit = @"SupportLogFileSizeLimitMB";

        //uint (range from m_iDefaultMinSupportMsgLevel to m_iDefaultUintMaxSupportMsgLevel): Message Level
        public const string m_strRegValName_SupportLogMsgLevel = @"SupportLogMsgLevel";

        // The default support log directory
        public const string m_strDefault_SupportLogDirectory = @"C:\ProgramData\HPStoreVirtualSupportLogs";

        //string: 3 part version, i.e 10.0.549
        public const string m_strRegValName_InstalledVersion = @"InstalledVersion";

        //string: installation directory
        public const string m_strRegValName_InstalledLocation = @"InstalledLocation";


        // Microsoft base for registry key open of specific uninstall information sub key
        public const string m_strMicrosoftUninstallKeyBase = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

        // Microsoft standard value name for version string in registry key open of specific uninstall sub key
        public const string m_strMicrosoftStandardVersionValName = @"DisplayVersion";

        // IXVEVO Store Virtual Application Aware Snapshot Manager uninstall path
        public const string m_strStoreVirtualInstallKey_AASM = @"{AFF555B2-2B54-4E53-A77D-62FC65CF3263}";

        // IXVEVO Store Virtual Recovery Manager uninstall path
        public const string m_strStoreVirtualInstallKey_RecoveryManager = @"{3F13C87A-9F22-4C98-A67B-C4241232DC23}";

        // IXVEVO Store Virtual Remote CLIQ uninstall path
        public const string m_strStoreVirtualInstallKey_CLIQ = @"{ABFD71EE-6248-4A21-8025-54DDF9FB2FAD}";

        // Microsoft base for registry key open of startup run key
        public const string m_strMicrosoftRunKeyBase = @"Software\Microsoft\Windows\CurrentVersion\Run\";

        /// <summary>
        /// AASM Members
        /// </summary>
        //Name of xml file with all upgrade information
        public const string m_strFileName_UpgradeXml = @"upgrades.xml";

        //----------------------------------
        //VMware Integration Service Members
        //----------------------------------

        //bool: DEPRECATED - INCLUDE MEMORY SNAPSHOT - TRUE/FALSE member name
        public const string m_strValName_EnableMemorySnapshot = @"VMMemorySnapshot"; 

        //bool: DEPRECATED - QUIESCE GUEST OS - TRUE/FALSE member name
        public const string m_strValName_QuiesceGuestOS = @"VMQuiesceGuest";

        //int: DEPRECATED - VMWARe VCENTER PORT
        public const string m_strValName_VCenterPort = @"VMVCenterPort";

        //bool: DEPRECATED - test flag causing vmware snapshot to fail
        public const string m_strValName_VMBlowCommit = @"VmDebugExceedCommit";

        // ---DEPRECATED---
        // NOTE: Ugh......name mix up. The name says VSS blow commit (hint hint >vss<) but
        // exception thrown by VMwareIntegrationService so DEPRECATED
        //bool: DEPRECATED - test flag simulates blowing a commit
        public const string m_strValName_VssBlowCommit = @"VssDebugExceedCommit";

        //bool: DEPRECATED - Flag to disable VMware Integration
        public const string m_strValName_VMDisableIntegration = @"DisableVmIntegration";

        //bool: DEPRECATED - Flag to disable VSS Integration
        public const string m_strValName_VSSDisableIntegration = @"DisableVssIntegration";

        // DEPRECIATED
        // Descriptor for vSphere credential cache name
        public const string m_strVMwareVCenterIntegration_CredentialCacheName = @"VMwareVCenter";

        // DEPRECIATED
        // Integer: Default VCenterPort
        public const int m_iDefaultVCenterPort = 443; // Default as of VI4

        //-----------------------------------------------
        //Application Aware Snapshot Manager VSS Members
        //-----------------------------------------------

        //int: VSS Snapshot Backup Type
        public const string m_strValName_AASMBackupType = @"VSSBackupType";

        //uint: Hard threshold, Default value 20%
        public const string m_strValName_AASMHardThreadshold = @"HardThreshold";

        //uint: Soft threshold, Default value 15%
        public const string m_strValName_AASMSoftThreadshold = @"SoftThreshold";

        //uint: Timeout for authentication console discovery
        public const string m_strValName_AASMAuthConsoleDiscoverDelay_ms = @"AuthConsoleDiscoverDelayMilliseconds";

        //bool: Default to inherit management group and cluster setting for alerts, email settings and
        //      target server assignments
        public const string m_strValName_AASMInheritServerAssignments = @"DefaultInheritServerAssignments";

        // The default values for Recovery Manager 
        public const string m_strDefault_RMAutoMountDirectory = @"C:\IXVEVO StoreVirtual Recovery Snapshots\";
        /// <summary>
        /// Default used by RecoveryMgr_GetDefaultRecoveryDirectory when DefaultRecoveryDirectory is
        /// absent. It already ends in a backslash, so PrepDirectory returns it unchanged.
        /// </summary>
        public const string m_strDefault_RMRecoveryDirectory = @"C:\IXVEVO StoreVirtual Recovered Items\";
        /// <summary>
        /// Default used by RecoveryMgr_GetOLUDownloadDirectory, which also tries to create this
        /// folder on every read before returning it.
        /// </summary>
        public const string m_strDefault_RMOLUDownloadDirectory = @"C:\ProgramData\HPStoreVirtualUpdates\";

        // Recovery Manager tool tray notification executable name
        public const string m_str_RMNotificationExeFileName = "RecoveryManagerToolTrayNotification.exe";

        /// <summary>
        /// Returned by RecoveryMgr_GetDefaultAutoMountRetentionCount when
        /// DefaultMountRetentionCount is absent. Like a stored value, it is still clamped to
        /// 0..current maximum, so with the default maximum of 5 it passes through as 3.
        /// </summary>
        public const int m_iDefault_RMAutoMountRetentionCount = 3;
        /// <summary>
        /// Fallback for MaxRetentionCount in RecoveryMgr_GetAutoMountMaxRetentionCount. That
        /// maximum is returned unclamped, and every retention read and write in this class caps its
        /// value at whatever that method returns at call time.
        /// </summary>
        public const int m_iDefault_RMMaxAutoMountRetentionCount = 5;

        // Recovery Manager Valid Member Name variables
        public const string m_valName_RMLastSelectedGroup = @"LastSelectedManagementGroup";
        /// <summary>
        /// Value names from here through m_valName_RMTransport are stored directly under
        /// m_strStoreVirtualBaseKey_RecoveryManager, not under the per-volume AutoMount keys. This
        /// one is a 0/1 integer read by RecoveryMgr_GetShowAutoMountServiceWarning.
        /// </summary>
        public const string m_valName_RMAutoMountServiceWarning = @"AutoMountServiceWarning";
        /// <summary>
        /// Stored with a trailing backslash because RecoveryMgr_SetDefaultManualMountDirectory runs
        /// PrepDirectory before writing. When it is absent, the getter falls back to the AutoMount
        /// root directory.
        /// </summary>
        public const string m_valName_RMManualMountDir = @"DefaultManualMountDirectory";
        public const string m_valName_RMRecoveryDir = @"DefaultRecoveryDirectory";
        /// <summary>
        /// Retention count used for volumes that have no retentionCount of their own; it is clamped
        /// on both read and write.
        /// </summary>
        public const string m_valName_RMDefaultRetentionCnt = @"DefaultMountRetentionCount";
        /// <summary>
        /// Upper bound for every retention count. It is not clamped itself, and this class has no
        /// setter for it.
        /// </summary>
        public const string m_valName_RMMaxRetentionCnt = @"MaxRetentionCount";
        /// <summary>
        /// Flags from here through m_valName_RMEliminateFolderDuplicates are 0/1 integers written
        /// through SetRegistryIntFromBool, so any nonzero DWORD reads back as true.
        /// </summary>
        public const string m_valName_RMShowSSMountStatus = @"ShowSSMountStatus";
        public const string m_valName_RMHideSystemFilesAndFolders = @"HideSystemFilesAndFolders";
        public const string m_valName_RMHideHiddenFilesAndFolders = @"HideHiddenFilesAndFolders";
        public const string m_valName_RMEliminateFolderDuplicates = @"EliminateFolderDuplicates";
        /// <summary>
        /// Seconds, clamped on read to 1..60 by
        /// RecoveryMgr_GetProgressStatusCloseWaitTimeInSeconds; this class has no matching setter.
        /// </summary>
        public const string m_valName_RMProgressStatusCloseWaitTimeInSeconds = @"ProgressStatusCloseWaitTimeInSeconds";
        /// <summary>
        /// Integer clamped to 0..1 on both read and write, so a stored 7 reads back as 1.
        /// </summary>
        public const string m_valName_RMTransport = @"PreferredTransport";

        // Recovery Manager AutoMount policy valid member name variables
        public const string m_valName_RMAutoMountSnapshot    = @"snapshot";
        /// <summary>
        /// The name "mountpoint" is used in two places. Under
        /// AutoMount\&lt;group&gt;\&lt;volume&gt; it holds the ';'-joined mount-point list paired
        /// with "snapshot". Directly under the RecoveryManager key it holds the single AutoMount
        /// root directory.
        /// </summary>
        public const string m_valName_RMAutoMountLocation    = @"mountpoint";
        /// <summary>
        /// Per-volume status text. RecoveryMgr_GetAutoMountPolicy reads it, but
        /// RecoveryMgr_SetAutoMountPolicy never writes it; it changes only through
        /// RecoveryMgr_SetAutoMountPolicyStatusMessage.
        /// </summary>
        public const string m_valName_RMAutoMountMessage     = @"message";
        /// <summary>
        /// Per-volume 0/1 integer; a missing value means not paused.
        /// </summary>
        public const string m_valName_RMAutoMountPolicyPaused = @"paused";
        /// <summary>
        /// Per-volume retention count. When it is absent, the group-wide DefaultMountRetentionCount
        /// is used instead.
        /// </summary>
        public const string m_valName_RMAutoMountRetentionCount = @"retentionCount";
        /// <summary>
        /// Unlike the other per-volume flags, this one is written by SetRegistryBool as the text
        /// "True" or "False" and read back with GetRegistryBool, so its reader and writer must stay
        /// paired.
        /// </summary>
        public const string m_valName_RMAutoMountIsRemoteVolume = @"RemoteVolume";

        // Recovery Manager service Automount supplementary member name variables
        public const string m_valName_RMMountedSnapshotCacheSleepTimeout_ms = @"MountedSnapshotCacheSleepTimeMilliseconds";
        /// <summary>
        /// Minutes as uint, default 30, read without bounds.
        /// </summary>
        public const string m_valName_RMServiceSuicideIntervalMinutes = @"ServiceRestartIntervalMinutes";
        /// <summary>
        /// Read by RecoveryMgr_GetMemoryLoggingDirectory, with C:\Temp\ as the fallback.
        /// </summary>
        public const string m_valName_RMMemoryTrackingLogDirectory = @"MemoryMonitoringLogDirectory";
        /// <summary>
        /// 0/1 integer whose default is m_bDefaultRecoveryMgr_AllowRemoteSnapshotMounts (false).
        /// </summary>
        public const string m_valName_RMAllowRemoteSnapshotMounts = @"AllowRemoteSnapshotMounts";

        // Recovery Manager Online Upgrade service member name variables
        public const string m_valName_RMOnlineUpgradeState = @"OnlineUpgradeState";
        /// <summary>
        /// Holds a RecoveryManagerOLUSourceType value as an integer, clamped to
        /// m_iRMMinOLUSourceVal..m_iRMMaxOLUSourceVal.
        /// </summary>
        public const string m_valName_RMOnlineUpgradeSource = @"OnlineUpgradeSource";
        /// <summary>
        /// Free text, stored and returned unchanged; nothing in this class parses it.
        /// </summary>
        public const string m_valName_RMOnlineUpgradeSource_FTPDetails = @"OLUSourceInternalFTPDetails";
        /// <summary>
        /// Only read, with m_strDefault_RMOLU_HPOfficialFTPSite as the fallback; this class has no
        /// setter for it.
        /// </summary>
        public const string m_valName_RMOnlineUpgradeSource_HPFTPDetails = @"OLUSourceHPFTPDetails";
        public const string m_valName_RMOnlineUpgradeSource_NetworkPath = @"OLUSourceNetworkPath";
        /// <summary>
        /// Stored with a trailing backslash; the getter also creates the folder when it is missing.
        /// </summary>
        public const string m_valName_RMOnlineUpgradeDownloadDirectory = @"OLUDownloadDirectory";
        /// <summary>
        /// Schedule string stored exactly as given; neither the getter nor the setter checks its
        /// shape.
        /// </summary>
        public const string m_valName_RMOnlineUpgradeCheckSchedule = @"OLUCheckForUpdateSchedule";
        /// <summary>
        /// Colon-separated year, month, day, hour, minute and second, as written by
        /// RecoveryMgr_SetOLULastCheckForUpdateTime.
        /// </summary>
        public const string m_valName_RMOnlineUpgradeLastCheckTime = @"OLULastCheckTime";
        /// <summary>
        /// 0/1 integer, default false.
        /// </summary>
        public const string m_valName_RMOnlineUpgradeShowAllVersions = @"OLUShowAllVersions";
        /// <summary>
        /// uint milliseconds written through SetRegistryUInt and read back without bounds; the next
        /// two names work the same way.
        /// </summary>
        public const string m_valName_RMOnlineUpgradeServiceSleep_ms = @"OLUServiceSleepInMilliseconds";
        public const string m_valName_RMOnlineUpgradeNotificationSleep_ms = @"OLUNotificationSleepInMilliseconds";
        public const string m_valName_RMOnlineUpgradeNotificationPopupTime_ms = @"OLUNotificationPopupTimeInMilliseconds";
        /// <summary>
        /// Used as a value name under m_strMicrosoftRunKeyBase, not under the RecoveryManager key.
        /// Its data is the full path of the notification executable.
        /// </summary>
        public const string m_valName_RMOnlineUpgradeNotificationEnable = @"HPStoreVirtualRecoveryManagerOLUNotification";

        // Recovery Manager GUI window location and size member names
        public const string m_valName_RMMainWindowLastPos = @"LastWindowPos_Main";
        public const string m_valName_RMCredentialsWindowLastPos = @"LastWindowPos_Credentials";
        public const string m_valName_RMAutoMountServiceWindowLastPos = @"LastWindowPos_AutoMountServiceStatus";
        public const string m_valName_RMPreferencesWindowLastPos = @"LastWindowPos_Preferences";
        public const string m_valName_RMSupportLogsWindowLastPos = @"LastWindowPos_SupportLogs";
        public const string m_valName_RMOLUWindowLastPos= @"LastWindowPos_OLU";
        public const string m_valName_RMOLUConfigWindowLastPos = @"LastWindowPos_OLUConfig";
        /// <summary>
        /// 0/1 integer read by RecoveryManager_GetPersistentMountFlag, default true.
        /// </summary>
        public const string m_valName_RMPersistentMountFlag = @"PersistentMount";

        //------------------
        //CLIQ members
        //------------------
        //bool: Show CliQ memory monitor
        public const string m_valName_CLiQShowMemoryUsage = @"ShowMemoryUsage";
        /// <summary>
        /// Seconds. CLIQ_GetVolumeMountWaitTimeoutInSecs and its setter clamp it to 1..3600.
        /// </summary>
        public const string m_valName_CLiQVolumeMountWaitTimeoutInSecs = @"WaitForVolumeMountInSecs";

        // The discovery timeout value is common to all Web Console, VMware Integration, AASM Host and VSS providers
        public  const string    m_strValName_DiscoveryTimeout = @"MaxDiscoverWaitTimeInSeconds"; // Maximum seconds to wait for discovery
        // End of common-to-all-providers registry path-related items

        // Microsoft service names
        public const string m_strServiceName_MicrosoftiSCSIService = @"MSiSCSI";
        public const string m_strServiceName_MicrosoftAutoMountService = @"AutoMount";
        public const string m_strServiceName_MicrosoftClusterService = @"ClusSvc";

        // VMware VCenter service name
        public const string m_strServiceName_VMwareVCenterServices = @"vpxd";

        // IXVEVO Store Virtual 10.0.x+ service names
        public const string m_strServiceName_StoreVirtualVSSHWProvider = @"SolteDex Networks VSS Provider";
        /// <summary>
        /// Returned as-is by AASM_GetVSSCIMProviderServiceName.
        /// </summary>
        public const string m_strServiceName_StoreVirtualVSSCIMServer = @"SANiQ_CIM_Server";

        // Recovery manager Services
        public const string m_strServiceName_StoreVirtualAutoMountService = @"IXVEVO StoreVirtual Snapshot Automount";
        public const string m_strServiceName_StoreVirtualRMOnlineUpgradeService = @"HP_StoreVirtual_RecoveryManager_OLU";
        /// <summary>
        /// Holds the same text as the service name above. The AutoMount event source constant is
        /// defined from this one.
        /// </summary>
        public const string m_strServiceDisplayName_StoreVirtualAutoMountService = @"IXVEVO StoreVirtual Snapshot Automount";
        public const string m_strServiceDisplayName_StoreVirtualOnlineUpgradeService = @"HP_StoreVirtual_RecoveryManager_OLU";

        // Eventlog identifiers
        public const string m_strEventSource_RecoveryManager_AutoMountService = m_strServiceDisplayName_StoreVirtualAutoMountService;
        public const string m_strEventSource_RecoveryManager_OLUService = "IXVEVO StoreVirtual Recovery Manager Online Upgrade";
        public const string m_strEventSource_RecoveryManager_OLUNotification = "IXVEVO StoreVirtual Recovery Manager Online Upgrade Notification";

        // Firewall Rule Names
        public const string m_strFirwallRuleName_AutoMountService = @"IXVEVO StoreVirtual Recovery Manager AutoMount Service";
        public const string m_strFirewallRuleName_RecoveryManager = @"IXVEVO StoreVirtual Recovery Manager";

        //------------------------
        //LogSizeRegistry Members
        //------------------------
        public const int m_iDefaultSupportLogSizeLimit_MB = 100;

        // The minimum support log file size
        public const int m_iDefaultMinSupportLogSize_MB = 1;

        // The maximum value of an unsigned 16 bit ineger representing support log space in MB
        public const int m_iDefaultMaxSupportLogSize_MB = 65535;

        //------------------------------
        //SupportMessageRegistry Members
        //------------------------------

        public const int m_iDefaultSupportLogMsgLevel = 0x0;
        /// <summary>
        /// Lower bound for the message level; GetSupportLogMsgLevel and SetSupportLogMsgLevel both
        /// clamp, so -1 becomes 0.
        /// </summary>
        public const int m_iDefaultMinSupportMsgLevel = 0x0;
        /// <summary>
        /// Upper bound 0xFF (255); a requested or stored 300 becomes 255.
        /// </summary>
        public const int m_iDefaultMaxSupportMsgLevel = 0xFF;

        // Time constants in milliseconds
        public const uint m_uiOneSecond_ms = 1000; // 1 seconds
        /// <summary>
        /// 60 × 1,000 = 60,000 ms.
        /// </summary>
        public const uint m_uiOneMinute_ms = 60 * m_uiOneSecond_ms; // 60 seconds
        /// <summary>
        /// 60 × 60,000 = 3,600,000 ms.
        /// </summary>
        public const uint m_uiOneHour_ms = 60 * m_uiOneMinute_ms; // 60 minutes
        /// <summary>
        /// 24 × 3,600,000 = 86,400,000 ms.
        /// </summary>
        public const uint m_uiOneDay_ms = 24 * m_uiOneHour_ms; // 24 hours

        // Discovery min and max allowable values
        public const uint m_uiMinAllowedDiscoverWaitTime_secs = 5; // 5 seconds
        /// <summary>
        /// 60,000 / 1,000 = 60 seconds, the upper bound in SetDiscoveryTimeoutInSeconds.
        /// </summary>
        public const uint m_uiMaxAllowedDiscoverWaitTime_secs = m_uiOneMinute_ms/m_uiOneSecond_ms; // 60 seconds - one minute
        /// <summary>
        /// Used by GetDiscoveryTimeoutInSeconds when neither the legacy key nor
        /// m_strStoreVirtualBaseKey holds MaxDiscoverWaitTimeInSeconds.
        /// </summary>
        public const uint m_uiDefaultDiscoveryTimeout_secs = 10;

        // Default delay for authentication console discovery - one hour
        public const uint m_uiDefaultAuthConsoleDiscoverDelay_ms = m_uiOneHour_ms;

        /// <summary>
        /// Range 0..5 for VSSBackupType. AASM_GetRequestorBackupType replaces an out-of-range
        /// stored value with the default 5, while AASM_SetRequestorBackupType refuses to write one.
        /// </summary>
        public const int m_iMinVSSBackupType = 0x0;
        public const int m_iMaxVSSBackupType = 0x5;
        public const int m_iDefaultVSSBackupType = 0x5;

        /// <summary>
        /// Default transport value; both transport accessors clamp to the 0..1 range on the next
        /// two lines.
        /// </summary>
        public const int m_iDefaultTransport = 0; // 0 - SSH (Standard) and 1 - NFS (Performance)
        public const int m_iMinTransportVal = 0;
        public const int m_iMaxTransportVal = 1;

        /// <summary>
        /// 1,000 × 30 = 30,000 ms, the default for
        /// RecoveryMgr_GetMountedSnapshotCacheSleepTimeoutInMillisecs.
        /// </summary>
        public const uint m_uiDefault_RMMountedSnapshotCacheSleepTimeout_ms = m_uiOneSecond_ms * 30; // 30 sec
        /// <summary>
        /// Minutes, the default for RecoveryMgr_GetServiceSuicideTimeoutInMinutes.
        /// </summary>
        public const uint m_uiDefault_RMAutoMountServiceSuicideTimeout_mins = 30; // 30 mins

        /// <summary>
        /// Returned by RecoveryMgr_GetOLUCheckForUpdateInterval when no schedule is stored.
        /// </summary>
        public const string m_strDefault_RMOLUCheckForUpdateSchedule = "12:00:AM:Everyday";
        /// <summary>
        /// Returned by RecoveryMgr_GetOLUSource_HPFTPSiteDetails when its value is absent.
        /// </summary>
        public const string m_strDefault_RMOLU_HPOfficialFTPSite = "ftp://ftp:<FTP_PASSWORD>@ftp.storage-updates.example/pub/storage_os/";
        /// <summary>
        /// Default for RecoveryMgr_GetOLUShowAllVersions.
        /// </summary>
        public const bool m_bDefault_RMOLU_ShowAllVersions = false;

        /// <summary>
        /// Default for RecoveryManager_GetPersistentMountFlag.
        /// </summary>
        public const bool m_bDefault_RMPersistentMount = true;

        /// <summary>
        /// Defaults for the three OLU timing getters, in uint milliseconds: 30,000 is 30 s and
        /// 5,000 is 5 s. None of the getters clamps.
        /// </summary>
        public const uint m_uiDefault_RMOLU_ServiceSleep_ms = 30000; // 30 sec
        public const uint m_uiDefault_RMOLU_NotificationSleep_ms = 30000; // 30 sec
        public const uint m_uiDefault_RMOLU_NotificationPopupTime_ms = 5000; // 5 sec

        /// <summary>
        /// Bounds for the CLIQ volume mount wait: 1 second up to 3,600,000 / 1,000 = 3,600 seconds.
        /// </summary>
        public const uint m_uiMinVolumeMountWaitTimeoutInSecs = 1;
        public const uint m_uiMaxVolumeMountWaitTimeoutInSecs = m_uiOneHour_ms / m_uiOneSecond_ms; // 1 hour - 3600 sec
        /// <summary>
        /// 60,000 / 1,000 = 60 seconds, used when neither the legacy nor the CLIQ key holds a
        /// value.
        /// </summary>
        public const uint m_uiDefaultVolumeMountWaitTimeoutInSecs = m_uiOneMinute_ms / m_uiOneSecond_ms; // 60 sec

        /// <summary>
        /// Defaults passed to GetRegistryBoolFromInt by the matching RecoveryMgr_Get* methods; each
        /// is mapped to 1 or 0 before the integer read.
        /// </summary>
        public const bool m_bDefaultRecoveryMgr_ShowAutoMountServiceWarning = true;
        public const bool m_bDefaultRecoveryMgr_ShowSSMountStatus = true;
        public const bool m_bDefaultRecoveryMgr_HideSystemFilesAndFolders = true;
        public const bool m_bDefaultRecoveryMgr_HideHiddenFilesAndFolders = true;
        public const bool m_bDefaultRecoveryMgr_AllowRemoteSnapshotMounts = false;
        public const bool m_bDefaultRecoveryMgr_EliminateFolderDuplicates = false;

        /// <summary>
        /// Default 1 sits at the lower end of the 1..60 clamp applied by
        /// RecoveryMgr_GetProgressStatusCloseWaitTimeInSeconds.
        /// </summary>
        public const int m_iDefault_RMProgressStatusCloseWaitTimeInSeconds = 1;
        public const int m_iMin_RMProgressStatusCloseValue = 1;
        public const int m_iMax_RMProgressStatusCloseValue = 60;
        /// <summary>
        /// Default for AASM_GetVSSDefaultServerAssignmentInheritance.
        /// </summary>
        public const bool m_bDefaultVSSInheritServerAssignments = true;

        /// <summary>
        /// Members are stored as their integer values under OnlineUpgradeState, so renumbering them
        /// changes the meaning of settings already stored.
        /// </summary>
        public enum RecoveryManagerOLUTypes { eDoNotAutoCheckForUpdates = 0, eAutoCheckWithManualDownload = 1, eAutoCheckWithAutoDownload = 2 }; 
        /// <summary>
        /// RecoveryMgr_GetOLUState and RecoveryMgr_SetOLUState compare against the enum members
        /// directly, not these constants. Both the members and these constants must agree on the
        /// first and last values.
        /// </summary>
        public const int m_iRMDefaultOLUStateVal = (int)RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates;
        public const int m_iRMMinOLUStateVal = (int)RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates;
        public const int m_iRMMaxOLUStateVal = (int)RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload;

        /// <summary>
        /// Stored as integers under OnlineUpgradeSource. The min/max constants below come from the
        /// first and last members, and the source accessors clamp to them.
        /// </summary>
        public enum RecoveryManagerOLUSourceType { eHPStoreVirtualOnline = 0, eOtherFTP = 1 , eNetworkShare = 2 }; 
        public const int m_iRMDefaultOLUSourceVal = (int)RecoveryManagerOLUSourceType.eHPStoreVirtualOnline;
        public const int m_iRMMinOLUSourceVal = (int)RecoveryManagerOLUSourceType.eHPStoreVirtualOnline;
        public const int m_iRMMaxOLUSourceVal = (int)RecoveryManagerOLUSourceType.eNetworkShare;

        /// <summary>
        /// Get a bool from the specified registry key set
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValName"></param>
        /// <param name="bDefaultVal"></param>
        /// <returns></returns>
        public static bool GetRegistryBool(string strKey, string strValName, bool bDefaultVal)
        {
            // Starts at the caller's default, so a missing key, a missing value or any exception
            // during the read leaves bDefaultVal as the result.
            bool bRetVal = bDefaultVal;
            // Declared outside the try so the finally block can close whatever was opened, even
            // after an exception.
            RegistryKey rkPath = null;

            try
            {
                // open the Client Settings key
                rkPath = Registry.LocalMachine.OpenSubKey(strKey);
                // OpenSubKey opens the key read-only and returns null when it does not exist; that
                // case is treated like a missing value.
                if (rkPath != null)
                {
                    // GetValue returns null when the named value is absent.
                    object objVal = rkPath.GetValue(strValName);
                    if (objVal != null)
                    {
                        // Convert.ToBoolean accepts the text "True"/"False" that SetRegistryBool
                        // writes. It also accepts a DWORD (a boxed Int32), where nonzero is true.
                        // Text such as "1" throws FormatException, and the default is kept.
                        bRetVal = Convert.ToBoolean(objVal);
                    }
                    // else -- missing external logging flag - default is false
                }
                // else -- missing path key --default is false
            }
            catch (System.Exception) { }
            finally
            {
                // Closing in finally releases the key handle on every path, including after an
                // exception.
                if (rkPath != null)
                {
                    rkPath.Close();
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Set a bool at the specified registry key
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValName"></param>
        /// <param name="bVal"></param>
        public static bool SetRegistryBool(string strKey, string strValName, bool bVal)
        {
            // Stays false unless SetValue completes, so any failure is reported as false.
            bool bRetVal = false;
            RegistryKey rkPath = null;

            try
            {
                // open the Client Settings key
                rkPath = Registry.LocalMachine.CreateSubKey(strKey);
                // CreateSubKey opens the key, or creates it together with any missing parent keys.
                // Writing under HKEY_LOCAL_MACHINE needs administrative rights; a denied call
                // throws and ends in the catch.
                if (rkPath != null)
                {
                    // Written as REG_SZ text "True" or "False". GetRegistryBool reads it back, but
                    // GetRegistryBoolFromInt's Convert.ToInt32 cannot parse this text and returns
                    // its default.
                    rkPath.SetValue(strValName, bVal.ToString());
                    bRetVal = true;
                }
            }
            catch (System.Exception) { }
            finally
            {
                if (rkPath != null)
                {
                    rkPath.Close();
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Get an integer from the specified registry key set
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValName"></param>
        /// <param name="iDefaultVal"></param>
        /// <returns></returns>
        public static int GetRegistryInt(string strKey, string strValName, int iDefaultVal)
        {
            // Starts at the default; a missing key, missing value or failed conversion returns it.
            int iRetVal = iDefaultVal;
            RegistryKey rkPath = null;

            try
            {
                // open the Client Settings key
                rkPath = Registry.LocalMachine.OpenSubKey(strKey);
                if (rkPath != null)
                {
                    object objVal = rkPath.GetValue(strValName);
                    if (objVal != null)
                    {
                        // A DWORD arrives as Int32 and a string such as "42" parses to 42.
                        // Non-numeric text, or a QWORD beyond the int range, throws and the
                        // default is kept.
                        iRetVal = Convert.ToInt32(objVal);
                    }
                    // else -- missing external logging flag - default
                }
                // else -- missing path key --default
            }
            catch (System.Exception) { }
            finally
            {
                if (rkPath != null)
                {
                    rkPath.Close();
                }
            }
            return iRetVal;
        }

        /// <summary>
        /// Set an integer at the specified registry key
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValName"></param>
        /// <param name="iVal"></param>
        public static bool SetRegistryInt(string strKey, string strValName, int iVal)
        {
            bool bRetVal = false;
            RegistryKey rkPath = null;

            try
            {
                // open the Client Settings key
                rkPath = Registry.LocalMachine.CreateSubKey(strKey);
                if (rkPath != null)
                {
                    // SetValue stores a boxed int as REG_DWORD.
                    rkPath.SetValue(strValName, iVal);
                    bRetVal = true;
                }
            }
            catch (System.Exception) { }
            finally
            {
                if (rkPath != null)
                {
                    rkPath.Close();
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Get an unsigned integer from the specified registry key set
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValName"></param>
        /// <param name="uiDefaultVal"></param>
        /// <returns></returns>
        public static uint GetRegistryUInt(string strKey, string strValName, uint uiDefaultVal)
        {
            // Starts at the default, which is returned for a missing key, a missing value, or a
            // stored value that cannot be converted to uint.
            uint uiRetVal = uiDefaultVal;
            RegistryKey rkPath = null;

            try
            {
                // open the Client Settings key
                rkPath = Registry.LocalMachine.OpenSubKey(strKey);
                if (rkPath != null)
                {
                    object objVal = rkPath.GetValue(strValName);
                    if (objVal != null)
                    {
                        // DWORDs arrive as signed Int32. A DWORD with the top bit set, such as
                        // 0xFFFFFFFF (read as -1), makes Convert.ToUInt32 throw OverflowException,
                        // and the default is returned. Decimal text such as "30000" parses
                        // normally.
                        uiRetVal = Convert.ToUInt32(objVal);
                    }
                    // else -- missing external logging flag - default 
                }
                // else -- missing path key --default
            }
            catch (System.Exception) { }
            finally
            {
                if (rkPath != null)
                {
                    rkPath.Close();
                }
            }
            return uiRetVal;
        }

        /// <summary>
        /// Set an unsigned integer at the specified registry key
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValName"></param>
        /// <param name="uiVal"></param>
        public static bool SetRegistryUInt(string strKey, string strValName, uint uiVal)
        {
            bool bRetVal = false;
            RegistryKey rkPath = null;

            try
            {
                // open the Client Settings key
                rkPath = Registry.LocalMachine.CreateSubKey(strKey);
                if (rkPath != null)
                {
                    // SetValue stores integral types other than 32-bit int as strings, so a uint
                    // is written as its decimal text (REG_SZ); GetRegistryUInt parses that back
                    // through Convert.ToUInt32.
                    rkPath.SetValue(strValName, uiVal);
                    bRetVal = true;
                }
            }
            catch (System.Exception) { }
            finally
            {
                if (rkPath != null)
                {
                    rkPath.Close();
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Get a bool from the specified registry key set
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValName"></param>
        /// <param name="bDefaultVal"></param>
        /// <returns></returns>
        public static bool GetRegistryBoolFromInt(string strKey, string strValName, bool bDefaultVal)
        {
            // The result depends only on the integer read below; this initial false stands only
            // when that integer is zero.
            bool bRetVal = false;
            // The bool default is mapped to 1 or 0 so GetRegistryInt's fallback path reproduces
            // it. With bDefaultVal true and no stored value, GetRegistryInt returns 1 and the
            // method returns true.
            int iDefaultVal = bDefaultVal ? 1 : 0;
            int iVal = GetRegistryInt(strKey, strValName, iDefaultVal);
            // Any nonzero integer counts as true, including 2 and -1. A text value that
            // Convert.ToInt32 cannot parse, such as "True", falls back to the default instead.
            if (iVal != 0)
            {
                bRetVal = true;
            }
            return bRetVal;
        }

        /// <summary>
        /// Set a bool at the specified registry key
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValName"></param>
        /// <param name="bVal"></param>
        public static bool SetRegistryIntFromBool(string strKey, string strValName, bool bVal)
        {
            // Stored as DWORD 1 or 0 through SetRegistryInt, the format GetRegistryBoolFromInt
            // expects.
            int iVal = bVal == true ? 1 : 0;
            return SetRegistryInt(strKey, strValName, iVal);
        }

        /// <summary>
        /// Get a string from the specified registry key set
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValName"></param>
        /// <param name="strDefaultVal"></param>
        /// <returns></returns>
        public static string GetRegistryString(string strKey, string strValName, string strDefaultVal)
        {
            // The default is kept until string data is found.
            string strRetVal = strDefaultVal;
            RegistryKey rkPath = null;

            try
            {
                // open the Client Settings key
                rkPath = Registry.LocalMachine.OpenSubKey(strKey);
                if (rkPath != null)
                {
                    object objVal = rkPath.GetValue(strValName);
                    if (objVal != null)
                    {
                        // Only string data is accepted. GetValue returns REG_SZ and REG_EXPAND_SZ
                        // as string, the latter with environment variables already expanded; a
                        // DWORD or multi-string value leaves the default in place.
                        if (objVal is System.String)
                        {
                            strRetVal = Convert.ToString(objVal);
                        }
                    }
                    // else -- missing external logging flag - default is false
                }
                // else -- missing path key --default is false
            }
            catch (System.Exception) { }
            finally
            {
                if (rkPath != null)
                {
                    rkPath.Close();
                }
            }
            return strRetVal;
        }

        /// <summary>
        /// Set a string at the specified registry key
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValName"></param>
        /// <param name="strVal"></param>
        public static bool SetRegistryString(string strKey, string strValName, string strVal)
        {
            bool bRetVal = false;
            RegistryKey rkPath = null;

            try
            {
                // open the Client Settings key
                rkPath = Registry.LocalMachine.CreateSubKey(strKey);
                if (rkPath != null)
                {
                    // Stored as REG_SZ. A null strVal makes SetValue throw ArgumentNullException,
                    // which the catch turns into false.
                    rkPath.SetValue(strValName, strVal);
                    bRetVal = true;
                }
            }
            catch (System.Exception) { }
            finally
            {
                if (rkPath != null)
                {
                    rkPath.Close();
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Test if a key exists
        /// </summary>
        /// <param name="strKeyName"></param>
        /// <returns></returns>
        public static bool RegKeyExists(string strKeyName)
        {
            // True only when the key can be opened for reading.
            bool bRetVal = false;
            RegistryKey rkPath = null;

            try
            {
                // A key that exists but cannot be opened because of permissions throws; the catch
                // reports that as false, the same as a missing key.
                rkPath = Registry.LocalMachine.OpenSubKey(strKeyName);
                if (rkPath != null)
                {
                    bRetVal = true;
                }
            }
            catch (System.Exception) { }
            finally
            {
                if (rkPath != null)
                {
                    rkPath.Close();
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Returns the registry value type of a given key name Value pair
        /// </summary>
        /// <param name="strKeyName"></param>
        /// <param name="strValName"></param>
        /// <param name="eValType"></param>
        /// <returns></returns>
        public static bool RegValueType(string strKeyName, string strValName, out RegistryValueKind  eValType)
        {
            // Assigned first because out parameters must be set on every path; it stays Unknown
            // whenever the method returns false.
            eValType = RegistryValueKind.Unknown;

            bool bRetVal = false;
            RegistryKey rkPath = null;

            try
            {
                rkPath = Registry.LocalMachine.OpenSubKey(strKeyName);
                if (rkPath != null)
                {
                    // GetValueKind throws IOException when the value name is absent, so true means
                    // both the key and the named value exist.
                    eValType = rkPath.GetValueKind(strValName);
                    bRetVal = true;
                }
            }
            catch (System.Exception) { }
            finally
            {
                if (rkPath != null)
                {
                    rkPath.Close();
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Properly terminates a directory path
        /// </summary>
        /// <param name="strDir"></param>
        /// <returns></returns>
        public static string PrepDirectory(string strDir)
        {
            // strDir must not be null, since its Length is read directly; an empty string is
            // returned unchanged.
            if (strDir.Length > 0)
            {
                // Make sure the directory is properly terminated
                if (strDir[strDir.Length - 1] != '\\')
                {
                    // Appends a single backslash: "D:\Logs" becomes "D:\Logs\", while "D:\Logs\"
                    // is returned as it is.
                    strDir += '\\';
                }
            }
            return strDir;
        }

        /// <summary>
        /// Retrieve the deprecated behavior to determine on or off state of all support logs
        /// </summary>
        /// <returns></returns>
        public static int GetLegacySupportLogFlag()
        {
            // Default 0 sets no mask bit, so when this legacy value is absent IsSupportLogsEnabled
            // falls back to disabled for every application.
            return GetRegistryInt(m_strLegacyBaseKey, m_strRegValName_LoggingEnableVal, 0);
        }

        /// <summary>
        /// Persist the deprecated on or off state of all support logs
        /// </summary>
        public static bool SetLegacySupportLogFlag(int iVal)
        {
            // Writes the integer under m_strLegacyBaseKey. IsSupportLogsEnabled reads it as a bit
            // mask, so its individual bits matter, not just zero versus nonzero.
            return SetRegistryInt(m_strLegacyBaseKey, m_strRegValName_LoggingEnableVal, iVal);
        }

        /// <summary>
        /// Get the location where support logs are to be written to for all apps
        /// </summary>
        /// <returns>Directory with all support logs</returns>
        public static string GetLegacySupportLogDirectory()
        {
            // The default is the now standard public common folder on IXVEVO Store Virtual systems
            string strDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            // Appended without a trailing separator; PrepDirectory adds one at the end.
            strDir += @"\HPStoreVirtualSupportLogs";

            // A LogFilePath value under the legacy key replaces the folder computed from the
            // common application data path.
            string strRetVal = GetRegistryString(m_strLegacyBaseKey, m_strRegValName_LogDirectory, strDir);
            // The result ends with a backslash unless the stored value is an empty string.
            return PrepDirectory(strRetVal);
        }

        /// <summary>
        /// Persist the location of all support logs
        /// </summary>
        /// <param name="strDirectory">The directory for support logs files</param>
        /// <returns>True on success false on error</returns>
        public static bool SetLegacySupportLogDirectory(string strDirectory)
        {
            // Unlike SetSupportLogDirectory, this does no validation and creates no folder.
            // strDirectory must not be null, because PrepDirectory runs first.
            return SetRegistryString(m_strLegacyBaseKey, m_strRegValName_LogDirectory, PrepDirectory(strDirectory));
        }

        /// <summary>
        /// Members select a registry key in TranslateSupportLogsAppToRegistryKey and a log base
        /// name in TranslateSupportLogsAppToBaseFileName; this class never writes their numeric
        /// values to the registry.
        /// </summary>
        public enum SupportLogsApp
        {
            AASM_VSS = 0, AASM_HostProvider = 1, AASM_VMwareIntegration = 2, AASM_VMwareGauche = 3, AASM_AuthConsole = 4,
            CLIQ=5, RecoveryManagerUI=6, RecoveryManagerAutoMount=7, RecoveryManagerOLU=8, Zero2VSA=9,
            RalbeRo_Operation=10, RalbeRo_Undelete=11
        } 

        // Translates a SupportLogsApp type to the appropriate registry key root
        public static string TranslateSupportLogsAppToRegistryKey( SupportLogsApp eApp)
        {
            // Starting at the legacy key means Zero2VSA, and any integer cast to SupportLogsApp
            // outside the declared members, read and write under m_strLegacyBaseKey.
            string strReturnVal = m_strLegacyBaseKey;
            switch(eApp)
            {
                // The five AASM members share one key, so their enabled flag, directory, size
                // limit and message level form one shared setting; changing it for one member
                // changes it for all five.
                case SupportLogsApp.AASM_VSS:
                case SupportLogsApp.AASM_HostProvider:
                case SupportLogsApp.AASM_VMwareIntegration:
                case SupportLogsApp.AASM_VMwareGauche:
                case SupportLogsApp.AASM_AuthConsole:
                    {
                        strReturnVal = m_strStoreVirtualBaseKey_AASM;
                        break;
                    }
                case SupportLogsApp.CLIQ:
                    {
                        strReturnVal = m_strStoreVirtualBaseKey_CLIQ;
                        break;
                    }
                // The Recovery Manager members likewise share
                // m_strStoreVirtualBaseKey_RecoveryManager, so their settings are common even
                // though their log file names differ.
                case SupportLogsApp.RecoveryManagerUI:
                case SupportLogsApp.RecoveryManagerAutoMount:
                case SupportLogsApp.RecoveryManagerOLU:
                case SupportLogsApp.RalbeRo_Operation:
                case SupportLogsApp.RalbeRo_Undelete:
                    {
                        strReturnVal = m_strStoreVirtualBaseKey_RecoveryManager;
                        break;
                    }
                // Zero2VSA leaves strReturnVal at the legacy key chosen above.
                case SupportLogsApp.Zero2VSA:
                    {
                        break;
                    }
            }
            return strReturnVal;
        }

        // Translates a SupportLogsApp type to the appropriate log file base name each
        // having a different time stamp
        public static string TranslateSupportLogsAppToBaseFileName(SupportLogsApp eApp)
        {
            // Returned for any value not matched below, such as an integer cast outside the
            // declared members.
            string strReturnVal = "StoreVirtualSupportLog"; // generic default
            switch(eApp)
            {
                #region Store Virtual application aware snapshot manager log file(s)
                // Each member gets its own base name even where members share a registry key. So
                // AASM_VSS and AASM_HostProvider write into the same folder but under different
                // file names.
                case SupportLogsApp.AASM_VSS:
                    {
                        strReturnVal = "AASM-EVLATROVssProvider";
                        break;
                    }
                case SupportLogsApp.AASM_HostProvider:
                    {
                        strReturnVal = "AASM-HostProvider";
                        break;
                    }
                case SupportLogsApp.AASM_VMwareIntegration:
                    {
                        strReturnVal = "AASM-VMwareIntegration";
                        break;
                    }
                case SupportLogsApp.AASM_VMwareGauche:
                    {
                        strReturnVal = "AASM-VMwareIntegration-Gauche";
                        break;
                    }
                case SupportLogsApp.AASM_AuthConsole:
                    {
                        strReturnVal = "AASM-AuthConsole";
                        break;
                    }
                #endregion
                #region Store Virtual Remote CLIQ log directory
                case SupportLogsApp.CLIQ:
                    {
                        strReturnVal = "CLIQ";
                        break;
                    }
                #endregion
                #region Store Virtual Recovery Manager log file(s)
                case SupportLogsApp.RecoveryManagerUI:
                    {
                        strReturnVal = "RecoveryManager";
                        break;
                    }
                case SupportLogsApp.RecoveryManagerAutoMount:
                    {
                        strReturnVal = "RecoveryManager-AutoMount";
                        break;
                    }
                case SupportLogsApp.RecoveryManagerOLU:
                    {
                        strReturnVal = "RecoveryManager-OLU";
                        break;
                    }
                case SupportLogsApp.RalbeRo_Operation:
                    {
                        strReturnVal = "RecoveryManager-Operation";
                        break;
                    }
                case SupportLogsApp.RalbeRo_Undelete:
                    {
                        strReturnVal = "RecoveryManager-Undelete";
                        break;
                    }
                #endregion
                #region Zero2VSA log file(s)
                case SupportLogsApp.Zero2VSA:
                    {
                        strReturnVal = "Zero2VSA";
                        break;
                    }
                #endregion
            }
            return strReturnVal;
        }

        // Returns the standard log file name extension
        public static string GetSupportLogFileExt()
        {
            // Returned without a leading dot; CreateLogFilePath inserts the "." between the base
            // name and the extension.
            return EVLATRORegistry.m_strLogFileExt;
        }

        // Creates a standard YYYYMMDD-HHMMSS-MS time stamp string
        public static string CreateStandardFormatSupportLogTimeStamp()
        {
            // Local time, not UTC, so the stamps follow the machine's time zone setting.
            DateTime rightNow = DateTime.Now;
            // The custom formats "##00" and "###000" pad to at least two and three digits. Hour 9,
            // minute 5, second 3 and millisecond 7 give "090503-007" after the date part. Hours
            // run 0 to 23, and the year is appended without padding.
            return rightNow.Year.ToString() + rightNow.Month.ToString("##00") + rightNow.Day.ToString("##00")+ "-" + 
                rightNow.Hour.ToString("##00") + rightNow.Minute.ToString("##00") + rightNow.Second.ToString("##00") + "-" +
                rightNow.Millisecond.ToString("###000");
        }

        /// <summary>
        /// Determine if support logs are enabled
        /// </summary>
        /// <param name="eApp">The application</param>
        /// <returns>True - yes, false - no</returns>
        public static bool IsSupportLogsEnabled(SupportLogsApp eApp)
        {
            // Get the old legacy switch that used to affect everybody
            int iLegacyEnableFlag = GetLegacySupportLogFlag();

            // Zero matches no legacy bit, so CLIQ, RecoveryManagerOLU and Zero2VSA default to
            // disabled whatever the legacy flag holds.
            int iDefaultFlags = 0; // The default starting state - disabled

            // AASM VSS provider
            if (eApp == SupportLogsApp.AASM_VSS)
            {
                // The five AASM members use mask 63 and the Recovery Manager UI and AutoMount
                // members below use 64. The two masks share no bits, so one legacy value can turn
                // one group's default on and leave the other off.
                iDefaultFlags = 63;
            }

            // AASM authentication console
            if (eApp == SupportLogsApp.AASM_AuthConsole)
            {
                iDefaultFlags = 63;
            }

            // AASM IXVEVO Host Provider
            if (eApp == SupportLogsApp.AASM_HostProvider)
            {
                iDefaultFlags = 63;
            }

            // AASM VMware Gauche
            if (eApp == SupportLogsApp.AASM_VMwareGauche)
            {
                iDefaultFlags = 63;
            }

            // AASM VMware Integration/Recovery
            if (eApp == SupportLogsApp.AASM_VMwareIntegration)
            {
                iDefaultFlags = 63;
            }
            
            // Recovery Manager UI

            if (eApp == SupportLogsApp.RecoveryManagerUI)
            {
                // Mask 64 applies to RecoveryManagerUI and RecoveryManagerAutoMount only;
                // RecoveryManagerOLU is not listed and keeps 0.
                iDefaultFlags = 64;
            }
            
            // Recovery Manager AutoMount

            if (eApp == SupportLogsApp.RecoveryManagerAutoMount)
            {
                iDefaultFlags = 64;
            }
            // Are they on or off by default?
            bool bLegacyDefaultStateEnabled = (iDefaultFlags & iLegacyEnableFlag) != 0 ? true : false;

            // See if support logs are enabled or disabled from the desired application group
            string strKey = TranslateSupportLogsAppToRegistryKey(eApp);
            // The legacy-derived default is only a fallback: a SupportLogsEnabled integer under
            // the application's key overrides it. With legacy flag 1, 63 & 1 = 1 turns the AASM
            // default on, while 64 & 1 = 0 leaves Recovery Manager off. Legacy 64 reverses that,
            // and 127 turns both on.
            return GetRegistryBoolFromInt(strKey, m_strRegValName_SupportLogEnabled, bLegacyDefaultStateEnabled);
        }

        /// <summary>
        /// Persist whether support logs are enabled
        /// </summary>
        /// <param name="eApp">The application</param>
        /// <returns>True on success false on error</returns>
        public static bool SetSupportLogsEnabled(SupportLogsApp eApp, bool bVal)
        {
            // See if support logs are enabled or disabled for the desired application group
            string strKey = TranslateSupportLogsAppToRegistryKey(eApp);
            // Writes 0 or 1 under the key of the application's group, so setting it for
            // AASM_HostProvider also changes every other AASM member.
            return SetRegistryIntFromBool(strKey, m_strRegValName_SupportLogEnabled, bVal);
        }

        /// <summary>
        /// Get the location where support logs are to be written to for a specific app
        /// </summary>
        /// <returns>Report log file path on success or empty string on error</returns>
        public static bool GetSupportLogDirectory(SupportLogsApp eApp, out string strDir)
        {
            // First get the legacy directory which might be different from the default one
            strDir = EVLATRORegistry.GetLegacySupportLogDirectory();

            // Get the directory for the specific app - which if nonexistent should equal the legacy directory
            string strKey = TranslateSupportLogsAppToRegistryKey(eApp);
            // The legacy directory is passed as the default, so an application without its own
            // LogFilePath inherits the legacy folder. That folder in turn defaults to the common
            // application data path.
            strDir = GetRegistryString(strKey, m_strRegValName_LogDirectory, strDir);
            // Terminate with a back slash if not already there...
            strDir = EVLATRORegistry.PrepDirectory(strDir);

            // Because the folder is created here, a true result means it existed or was created at
            // the time of the call.
            try
            {
                // Create the directory if it doesn't exist...
                if (!System.IO.Directory.Exists(strDir))
                {
                    // CreateDirectory also creates missing parent folders. An invalid path or
                    // denied access throws and is handled below.
                    System.IO.Directory.CreateDirectory(strDir);
                }
                // strDir is backslash-terminated at this point.
                return true;
            }
            catch (System.Exception) { strDir = ""; }

            // On failure strDir is an empty string; the per-product wrappers pass that through
            // PrepDirectory unchanged and return it.
            return false;
        }

        /// <summary>
        /// Persist the location of all support logs
        /// </summary>
        /// <param name="strDirectory">The directory for support log files</param>
        /// <returns>True on success false on error</returns>
        public static bool SetSupportLogDirectory(SupportLogsApp eApp, string strDirectory)
        {
            // Rejects null, empty, and any path containing characters from
            // Path.GetInvalidPathChars before touching the file system or the registry.
            if (string.IsNullOrEmpty(strDirectory) || (strDirectory.IndexOfAny(Path.GetInvalidPathChars()) != -1))
            {
                return false;
            }

            // The folder is created before the registry write, so a path that cannot be created is
            // never stored.
            try
            {
                if (!System.IO.Directory.Exists(strDirectory))
                {
                    System.IO.Directory.CreateDirectory(strDirectory);
                }
            }
            catch (System.Exception) { return false; }

            string strKey = TranslateSupportLogsAppToRegistryKey(eApp);
            // The stored value is backslash-terminated. It goes to the group key, so it applies to
            // every member that shares that key.
            return SetRegistryString(strKey, m_strRegValName_LogDirectory, PrepDirectory(strDirectory));
        }

        /// <summary>
        /// Retrieves the support log size for a given app
        /// </summary>
        /// <returns>Size limit in MB</returns>
        public static int GetSupportLogSizeLimit_MB(SupportLogsApp eApp)
        {
            string strKey = TranslateSupportLogsAppToRegistryKey(eApp);

            // A missing value gives 100 MB.
            int iRetVal = GetRegistryInt(strKey, m_strRegValName_SupportLogSizeLimit, m_iDefaultSupportLogSizeLimit_MB);
            // Out-of-range values are clamped rather than replaced by the default: a stored 0
            // reads as 1, and a stored 70000 reads as 65535.
            if (iRetVal < m_iDefaultMinSupportLogSize_MB) { iRetVal = m_iDefaultMinSupportLogSize_MB; }
            if (iRetVal > m_iDefaultMaxSupportLogSize_MB) { iRetVal = m_iDefaultMaxSupportLogSize_MB; }

            return iRetVal;
        }

        /// <summary>
        /// Persist support log size limit
        /// </summary>
        /// <param name="iVal">Size limit in MB</param>
        /// <returns>True on success false on error</returns>
        public static bool SetSupportLogSizeLimit_MB(SupportLogsApp eApp, int iVal)
        {
            string strKey = TranslateSupportLogsAppToRegistryKey(eApp);
            // Clamped before writing, so the call stores a corrected value instead of rejecting
            // bad input: -5 is stored as 1.
            if (iVal < m_iDefaultMinSupportLogSize_MB) { iVal = m_iDefaultMinSupportLogSize_MB; }
            if (iVal > m_iDefaultMaxSupportLogSize_MB) { iVal = m_iDefaultMaxSupportLogSize_MB; }

            return SetRegistryInt(strKey, m_strRegValName_SupportLogSizeLimit, iVal);
        }

        /// <summary>
        /// Retrieves the support log message level
        /// </summary>
        /// <returns>Integer message level</returns>
        public static int GetSupportLogMsgLevel(SupportLogsApp eApp)
        {
            string strKey = TranslateSupportLogsAppToRegistryKey(eApp);

            // A missing value gives level 0.
            int iRetVal = GetRegistryInt(strKey, m_strRegValName_SupportLogMsgLevel, m_iDefaultSupportLogMsgLevel);
            // Clamped to 0..255: a stored 300 reads as 255, and -2 as 0.
            if (iRetVal < m_iDefaultMinSupportMsgLevel) { iRetVal = m_iDefaultMinSupportMsgLevel; }
            if (iRetVal > m_iDefaultMaxSupportMsgLevel) { iRetVal = m_iDefaultMaxSupportMsgLevel; }

            return iRetVal;
        }

        /// <summary>
        /// Persist support log message level
        /// </summary>
        /// <param name="iVal">Message level</param>
        /// <returns>True on success false on error</returns>
        public static bool SetSupportLogMsgLevel(SupportLogsApp eApp, int iVal)
        {
            string strKey = TranslateSupportLogsAppToRegistryKey(eApp);
            // The same clamp applies on write, so 256 is stored as 255.
            if (iVal < m_iDefaultMinSupportMsgLevel) { iVal = m_iDefaultMinSupportMsgLevel; }
            if (iVal > m_iDefaultMaxSupportMsgLevel) { iVal = m_iDefaultMaxSupportMsgLevel; }

            return SetRegistryInt(strKey, m_strRegValName_SupportLogMsgLevel, iVal);
        }

        /// <summary>
        /// Create a built-in standard formatted log file path with a timestamp base on the app being used
        /// </summary>
        /// <param name="eApp">The application</param>
        /// <param name="strFilePath">The new created file path</param>
        /// <returns></returns>
        public static bool CreateLogFilePath(SupportLogsApp eApp, out string strFilePath)
        {
            // Stays empty unless a full path is built.
            strFilePath = "";

            try
            {
                // Get the directory for the specified app
                string strFilePathDir = "";
                // GetSupportLogDirectory also creates the directory. If that fails, no path is
                // produced and the method returns false.
                if (GetSupportLogDirectory(eApp, out strFilePathDir))
                {
                    // Ensure path is terminated properly with a back slash
                    if (!strFilePathDir.EndsWith(@"\")) { strFilePathDir += @"\"; }

                    // Construct new time stamped log file name
                    string strFileNameBase = TranslateSupportLogsAppToBaseFileName(eApp);
                    string strFileNameExt = EVLATRORegistry.GetSupportLogFileExt();
                    // For CLIQ this yields "CLIQ_" + stamp + ".log"; a call at 09:05:03.007 ends
                    // in "-090503-007.log".
                    string strFileName = strFileNameBase + "_" + CreateStandardFormatSupportLogTimeStamp() + "." + strFileNameExt;
                    // The directory part already ends with a backslash, so plain concatenation is
                    // enough.
                    strFilePath = strFilePathDir + strFileName;
                    // Only the path is produced; the file is neither created nor checked. Two
                    // calls in the same millisecond for the same application give the same name.
                    return true;
                }
            }
            catch (System.Exception) { }
            return false;
        }

        //---------------------------------
        //AASM Registry Functions
        //---------------------------------
        /// <summary>
        /// Get the installed version
        /// </summary>
        /// <returns>The location on success empty on error</returns>
        public static bool AASM_GetInstalledVersion(out string rstrVer)
        {
            // Assigned first because out parameters must be set on every path; the lookups below
            // overwrite it.
            rstrVer = "";
            // try the new generalized IXVEVO Store Virtual location first - Only AASM should be at this location...
            rstrVer = GetRegistryString(m_strStoreVirtualBaseKey_AASM, m_strRegValName_InstalledVersion, "");
            // An empty string, whether the value is absent or stored empty, falls through to the
            // uninstall-key lookup.
            if (rstrVer.Length > 0)
            {
                return true;
            }
            // Try the specific x64 uninstall path

            rstrVer = GetRegistryString((@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + m_strStoreVirtualInstallKey_AASM), m_strMicrosoftStandardVersionValName, "");
            // The Wow6432Node uninstall path above is written out literally rather than built from
            // m_strMicrosoftUninstallKeyBase, and it reads the standard DisplayVersion value.
            if (rstrVer.Length > 0)
            {
                return true;
            }
            // rstrVer is empty whenever false is returned.
            return false;
        }

        /// <summary>
        /// Get the installed location
        /// </summary>
        /// <returns>The location on success empty on error</returns>
        public static bool AASM_GetInstalledLocation(out string rstrDir)
        {
            rstrDir = "";

            // try the new generalized IXVEVO Store Virtual location first
            rstrDir = GetRegistryString(m_strStoreVirtualBaseKey_AASM, m_strRegValName_InstalledLocation, "");
            // InstalledLocation under the product key is checked first.
            if (rstrDir.Length > 0)
            {
                return true;
            }
            // Try the specific x64 uninstall path
            rstrDir = GetRegistryString((@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + m_strStoreVirtualInstallKey_AASM), @"InstallLocation", "");

            // The uninstall-key read above uses the standard value name "InstallLocation", which
            // differs from m_strRegValName_InstalledLocation ("InstalledLocation") used in the
            // first lookup.
            if (rstrDir.Length > 0)
            {
                return true;
            }
            return false;
        }


 
        /// <summary>
        /// DEPRECATED
        /// Get on or off state of AASM/VSS/VMWare memory snapshot integration
        /// </summary>
        /// <returns></returns>
        public static bool AASM_IsMemorySnapshotsEnabled()
        {
            // Final fallback when neither location holds the value.
            bool bDefaultVal = true;
            // Two-layer read. The legacy value is stored as bool text and read with
            // GetRegistryBool. Its result becomes the default for the integer read under
            // m_strStoreVirtualBaseKey_AASM_VMwareIntegration. Legacy "False" with no newer value
            // gives false; a newer value of 1 gives true whatever the legacy key holds.
            bool bRetVal = EVLATRORegistry.GetRegistryBool(m_strLegacyBaseKey, EVLATRORegistry.m_strValName_EnableMemorySnapshot, bDefaultVal);

            // The new installed base of software
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(m_strStoreVirtualBaseKey_AASM_VMwareIntegration, EVLATRORegistry.m_strValName_EnableMemorySnapshot, bRetVal);
            return bRetVal;
        }

        /// <summary>
        /// DEPRECATED
        /// Enable or disable the snapshot memory integration
        /// </summary>
        public static void AASM_SetMemorySnapshotsEnabled(bool bEnabled)
        {
            // Writes only the newer location, as a 0/1 integer. The legacy value stays in place
            // but is shadowed, because the newer value wins on read. The method is void, so a
            // failed write is not reported.
            EVLATRORegistry.SetRegistryIntFromBool(m_strStoreVirtualBaseKey_AASM_VMwareIntegration, EVLATRORegistry.m_strValName_EnableMemorySnapshot, bEnabled);
        }

        /// <summary>
        /// DEPRECATED
        /// Get on or off state of AASM/VSS/VMWare quiescing guest OS integration
        /// </summary>
        /// <returns></returns>
        public static bool AASM_IsQuiesceGuestOSEnabled()
        {
            bool bDefaultVal = true;
            // Same two-layer read as AASM_IsMemorySnapshotsEnabled: legacy bool text first, then
            // the newer integer, with true as the final fallback.
            bool bRetVal = EVLATRORegistry.GetRegistryBool(m_strLegacyBaseKey, EVLATRORegistry.m_strValName_QuiesceGuestOS, bDefaultVal);

            // The new installed base of software
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(m_strStoreVirtualBaseKey_AASM_VMwareIntegration, EVLATRORegistry.m_strValName_QuiesceGuestOS, bRetVal);
            return bRetVal;
        }

        /// <summary>
        /// DEPRECATED
        /// Enable or disable the quiesce guest OS integration 
        /// </summary>
        public static void AASM_SetQuiesceGuestOSEnabled(bool bEnabled)
        {
            // Writes the newer location only, as a 0/1 integer, which then overrides any legacy
            // value on read.
            EVLATRORegistry.SetRegistryIntFromBool(m_strStoreVirtualBaseKey_AASM_VMwareIntegration, EVLATRORegistry.m_strValName_QuiesceGuestOS, bEnabled);
        }

        /// <summary>
        /// Gets the VCenter Port
        /// </summary>
        /// <returns></returns>
        public static int AASM_GetVCenterPort()
        {
            // A missing value gives 443.
            int iRetVal = EVLATRORegistry.GetRegistryInt(m_strStoreVirtualBaseKey_AASM_VMwareIntegration, m_strValName_VCenterPort, m_iDefaultVCenterPort);
            // Out-of-range values are replaced by the default rather than clamped. The upper limit
            // reuses m_iDefaultMaxSupportLogSize_MB, whose 65535 equals the largest TCP port
            // number. A stored 70000 reads as 443.
            if ((iRetVal < 0) || (iRetVal > m_iDefaultMaxSupportLogSize_MB))
            {
                iRetVal = m_iDefaultVCenterPort;
            }
            return iRetVal;
        }

        /// <summary>
        /// No range check on write: a value outside 0..65535 is stored as given and reads back as
        /// 443.
        /// </summary>
        public static void AASM_SetVCenterPort(int iPort)
        {
            // Always set the default integer base registry key...
            EVLATRORegistry.SetRegistryInt(m_strStoreVirtualBaseKey_AASM_VMwareIntegration, EVLATRORegistry.m_strValName_VCenterPort, iPort);
        }

        /// <summary>
        /// Check the VSS commit blow test flag
        /// </summary>
        /// <returns>True or false</returns>
        public static bool AASM_GetVSSBlowCommitTestFlag()
        {
            bool bRetVal = false; // Default is off
            // Both layers are read as 0/1 integers here, unlike the memory snapshot flag, whose
            // legacy form is bool text. The newer key's value wins when it is present.
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(m_strLegacyBaseKey, EVLATRORegistry.m_strValName_VssBlowCommit, bRetVal);
            // The new installed base of software
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(m_strStoreVirtualBaseKey_AASM_VMwareIntegration, EVLATRORegistry.m_strValName_VssBlowCommit, bRetVal);
            return bRetVal;
        }

        /// <summary>
        /// Check the VM commit blow test flag
        /// </summary>
        /// <returns>True or false</returns>
        public static bool AASM_GetVMBlowCommitTestFlag()
        {
            bool bRetVal = false; // Default is off
            // Same two-layer integer read as AASM_GetVSSBlowCommitTestFlag, for the VM test flag.
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(m_strLegacyBaseKey, EVLATRORegistry.m_strValName_VMBlowCommit, bRetVal);
            // The new installed base of software
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(m_strStoreVirtualBaseKey_AASM_VMwareIntegration, EVLATRORegistry.m_strValName_VMBlowCommit, bRetVal);
            return bRetVal;
        }

        /// <summary>
        /// Check the VM disable integration flag
        /// </summary>
        /// <returns>True or false</returns>
        public static bool AASM_GetVMDisableIntegrationFlag()
        {
            bool bRetVal = false; // Default is off
            // Same two-layer integer read, for the VM disable flag; the default is off.
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(m_strLegacyBaseKey, m_strValName_VMDisableIntegration, bRetVal);
            // The new installed base of software
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(m_strStoreVirtualBaseKey_AASM_VMwareIntegration, m_strValName_VMDisableIntegration, bRetVal);
            return bRetVal;
        }

        /// <summary>
        /// Check the VSS disable integration flag
        /// </summary>
        /// <returns>True or false</returns>
        public static bool AASM_GetVSSDisableIntegrationFlag()
        {
            bool bRetVal = false; // Default is off
            // Same two-layer integer read, for the VSS disable flag; the default is off.
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(m_strLegacyBaseKey, m_strValName_VSSDisableIntegration, bRetVal);
            // The new installed base of software
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(m_strStoreVirtualBaseKey_AASM_VMwareIntegration, m_strValName_VSSDisableIntegration, bRetVal);
            return bRetVal;
        }

        /// <summary>
        /// Get the VSS requestor backup type
        /// </summary>
        /// <returns></returns>
        public static int AASM_GetRequestorBackupType()
        {
            int iDefaultVal = m_iDefaultVSSBackupType;

            // A missing value gives 5.
            int iRetVal = EVLATRORegistry.GetRegistryInt(m_strStoreVirtualBaseKey_AASM, m_strValName_AASMBackupType, iDefaultVal);
            // Out-of-range values are replaced by the default 5, not clamped: a stored -1 and a
            // stored 9 both read as 5.
            if (iRetVal < m_iMinVSSBackupType) { iRetVal = m_iDefaultVSSBackupType; }
            if (iRetVal > m_iMaxVSSBackupType) { iRetVal = m_iDefaultVSSBackupType; }
            return iRetVal;
        }

        /// <summary>
        /// Set the VSS requestor backup type
        /// </summary>
        /// <param name="iVal"></param>
        public static bool AASM_SetRequestorBackupType(int iVal)
        {
            // Out-of-range input is rejected and nothing is written, unlike most setters here,
            // which clamp.
            if (iVal < m_iMinVSSBackupType) { return false; } // Value being rejected out of range
            if (iVal > m_iMaxVSSBackupType) { return false; } // Value being rejected out of range

            return EVLATRORegistry.SetRegistryInt(m_strStoreVirtualBaseKey_AASM, m_strValName_AASMBackupType, iVal);
        }

        /// <summary>
        /// Determine if support logs are enabled
        /// </summary>
        /// <returns>True - yes, false - no</returns>
        public static bool AASM_IsSupportLogsEnabled()
        {
            // See if support logs are enabled or disabled for the IXVEVO Store Virtual AASM VSS Service
            // Reads through AASM_VSS. All five AASM members share one key and one default mask, so
            // the answer is the same for any AASM member.
            return IsSupportLogsEnabled(SupportLogsApp.AASM_VSS);
        }

        /// <summary>
        /// Persist the on or off state of all support logs
        /// </summary>
        public static bool AASM_SetSupportLogsEnabled(bool bVal)
        {
            // See if support logs are enabled or disabled for the IXVEVO Store Virtual AASM VSS Service
            return SetSupportLogsEnabled(SupportLogsApp.AASM_VSS, bVal);
        }

        /// <summary>
        /// Get the location where support logs are to be written to
        /// </summary>
        /// <returns></returns>
        public static string AASM_GetSupportLogDirectory()
        {
            // Specify a reasonable hard coded default...
            string strRetVal = System.IO.Directory.GetCurrentDirectory();

            // Determine the correct directory...
            GetSupportLogDirectory(SupportLogsApp.AASM_VSS, out strRetVal);

            // Add a backslash if one is not already there...    
            return PrepDirectory(strRetVal);
        }

        /// <summary>
        /// Persist the location of all support logs
        /// </summary>
        /// <param name="strDirectory">The directory for support log files</param>
        /// <returns>True on success false on error</returns>
        public static bool AASM_SetSupportLogDirectory(string strDirectory)
        {
            // strDirectory must not be null, because PrepDirectory reads its length before
            // SetSupportLogDirectory runs its own checks. The second PrepDirectory inside that
            // call adds nothing.
            return SetSupportLogDirectory(SupportLogsApp.AASM_VSS, PrepDirectory(strDirectory));
        }

        /// <summary>
        /// Retrieves the support log size
        /// </summary>
        /// <returns></returns>
        public static int AASM_GetMaxSupportLogSize_MB()
        {
            // Goes through AASM_VSS, whose key is shared by every AASM member.
            return GetSupportLogSizeLimit_MB(SupportLogsApp.AASM_VSS);
        }

        /// <summary>
        /// Persist support log size limit
        /// </summary>
        /// <param name="iVal">Size limit in MB</param>
        /// <returns>True on success false on error</returns>
        public static bool AASM_SetMaxSupportLogSize_MB(int iVal)
        {
            return SetSupportLogSizeLimit_MB(SupportLogsApp.AASM_VSS, iVal);
        }

        /// <summary>
        /// Retrieves the support log message level
        /// </summary>
        /// <returns></returns>
        public static int AASM_GetSupportLogMsgLevel()
        {
            return GetSupportLogMsgLevel(SupportLogsApp.AASM_VSS);
        }

        /// <summary>
        /// Persist support log message level
        /// </summary>
        /// <param name="iVal">Message level</param>
        /// <returns>True on success false on error</returns>
        public static bool AASM_SetSupportLogMsgLevel(int iVal)
        {
            return SetSupportLogMsgLevel(SupportLogsApp.AASM_VSS, iVal);
        }



        //----------
        //Misc
        //----------

        /// <summary>
        /// Get hard threshold
        /// </summary>
        /// <returns></returns>
        public static uint AASM_GetHardThreshold()
        {
            // Default 20. Neither layer is range-checked.
            uint uiDefaultVal = 20;

            // Get deprecated install location paths
            uint uiRetVal = EVLATRORegistry.GetRegistryUInt(m_strLegacyBaseKey, m_strValName_AASMHardThreadshold, uiDefaultVal);

            // And then the new standard locations paths
            uiRetVal = EVLATRORegistry.GetRegistryUInt(m_strStoreVirtualBaseKey_AASM, m_strValName_AASMHardThreadshold, uiRetVal);

            // The newer key's value wins when it parses as uint; otherwise the legacy value is
            // used, and otherwise 20.
            return uiRetVal;
        }

        /// <summary>
        /// Get soft threshold
        /// </summary>
        /// <returns></returns>
        public static uint AASM_GetSoftThreshold()
        {
            // Default 15, with the same two-layer read and no bounds as the hard threshold.
            uint uiDefaultVal = 15;
                
            // Get deprecated install location paths
            uint uiRetVal = EVLATRORegistry.GetRegistryUInt(m_strLegacyBaseKey, m_strValName_AASMSoftThreadshold, uiDefaultVal);

            // And then the new standard locations paths
            uiRetVal = EVLATRORegistry.GetRegistryUInt(m_strStoreVirtualBaseKey_AASM, m_strValName_AASMSoftThreadshold, uiRetVal);

            return uiRetVal;
        }

        /// <summary>
        /// Milliseconds, read only from the newer AASM key, with no legacy layer and no bounds.
        /// </summary>
        public static uint AASM_GetAuthConsoleDiscoverDelay()
        {
            // 3,600,000 ms, one hour.
            uint uiDefaultVal = m_uiDefaultAuthConsoleDiscoverDelay_ms;
            return EVLATRORegistry.GetRegistryUInt(m_strStoreVirtualBaseKey_AASM, m_strValName_AASMAuthConsoleDiscoverDelay_ms, uiDefaultVal);
        }

        /// <summary>
        /// Store Virtual VSS H/W Provider Service Name
        /// </summary>
        /// <returns></returns>
        public static string AASM_GetVSSHWProviderServiceName()
        {
            // Returns the constant without touching the registry.
            return m_strServiceName_StoreVirtualVSSHWProvider;
        }

        /// <summary>
        /// Store Virtual VSS CIM Provider Service Name
        /// </summary>
        /// <returns></returns>
        public static string AASM_GetVSSCIMProviderServiceName()
        {
            // Returns the constant without touching the registry.
            return m_strServiceName_StoreVirtualVSSCIMServer;
        }

        /// <summary>
        /// Get the global default setting for VSS CMC app to use for target server assignments 
        /// and alert/email settings
        /// </summary>
        /// <returns>Inherit or not</returns>
        public static bool AASM_GetVSSDefaultServerAssignmentInheritance()
        {
            bool bDefaultVal = m_bDefaultVSSInheritServerAssignments;
            // 0/1 integer; a missing value gives true.
            return EVLATRORegistry.GetRegistryBoolFromInt(m_strStoreVirtualBaseKey_AASM, m_strValName_AASMInheritServerAssignments, bDefaultVal);
        }

        /// <summary>
        /// Set the global default setting for VSS CMC app to use for target server assignments 
        /// and alert/email settings
        /// </summary>
        /// <param name="bVal">Inherit or not</param>
        /// <returns>False on error</returns>
        public static bool AASM_SetVSSDefaultServerAssignmentInheritance(bool bVal)
        {
            // Stores 0 or 1 through SetRegistryIntFromBool.
            return EVLATRORegistry.SetRegistryIntFromBool(m_strStoreVirtualBaseKey_AASM, m_strValName_AASMInheritServerAssignments, bVal);
        }

        /// <summary>
        /// Store Virtual VMware Credential Cache Name
        /// </summary>
        /// <returns></returns>
        public static string AASM_GetVMwareCredentialCacheName()
        {
            // Returns the constant name used as the credential cache key; no registry access.
            return m_strVMwareVCenterIntegration_CredentialCacheName;
        }
        
        /// <summary>
        /// Get the username and password for the VMWare
        /// </summary>
        /// <returns>True/False if credentials are cached for VMWare or not</returns>
        public static bool AASM_GetVMwareCredentials(out string strUserName, out string strPassword)
        {
            // Both outputs start empty, so a failed lookup returns empty strings.
            strUserName = strPassword = "";
            EvlatroCredentialRecord pCreds = null;
            // A return code of 0 from getCredentials is treated as success; any other code is
            // failure.
            int iRetVal = EvlatroCredentialCache.getCredentials(m_strVMwareVCenterIntegration_CredentialCacheName, out pCreds);
            if (iRetVal == 0)
            {
                // These could be empty strings if not properly completed by user
                strUserName = pCreds.getUserName();
                // Values are passed through as returned and may be empty strings.
                strPassword= pCreds.getPassword();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Saved the username and password to the credential cache
        /// </summary>
        /// <param name="strUserName"></param>
        /// <param name="strPassword"></param>
        /// <returns></returns>
        public static bool AASM_SetVMwareCredentials(string strUserName, string strPassword)
        {
            // The user name and password could possibly be empty
            int iRetVal = EvlatroCredentialCache.saveCredentials(m_strVMwareVCenterIntegration_CredentialCacheName, strUserName, strPassword, "");
            // A return code of 0 means the save succeeded. The final argument is passed as an
            // empty string.
            if (iRetVal == 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        //-----------------------
        //Recovery Manager Registry Functions
        //-----------------------
        /// <summary>
        /// Get the  version 
        /// </summary>
        /// <returns>The version on success empty on error</returns>
        public static bool RecoveryManager_GetInstalledVersion(out string rstrVer)
        {
            // Set first because out parameters must be assigned on every path.
            rstrVer = "";
            // try the new generalized IXVEVO Store Virtual location first
            rstrVer = GetRegistryString(m_strStoreVirtualBaseKey_RecoveryManager, m_strRegValName_InstalledVersion, "");
            // An empty value, absent or stored empty, falls through to the uninstall key.
            if (rstrVer.Length > 0)
            {
                return true;
            }
            // Try the specific package uninstall path
            rstrVer = GetRegistryString((@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + m_strStoreVirtualInstallKey_RecoveryManager),
                m_strMicrosoftStandardVersionValName, "");
            // After the Wow6432Node DisplayVersion read, an empty result means neither source
            // knows the version.
            if (rstrVer.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the installed location
        /// </summary>
        /// <returns>The location on success empty on error</returns>
        public static bool RecoveryManager_GetInstalledLocation(out string rstrDir)
        {
            rstrDir = "";
            // try the new generalized IXVEVO Store Virtual location first
            rstrDir = GetRegistryString(m_strStoreVirtualBaseKey_RecoveryManager, m_strRegValName_InstalledLocation, "");
            // InstalledLocation under the product key wins when it is non-empty.
            if (rstrDir.Length > 0)
            {
                return true;
            }
            // Try the specific package uninstall path
            rstrDir = GetRegistryString((@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + m_strStoreVirtualInstallKey_RecoveryManager), @"InstallLocation", "");
            // The uninstall fallback reads "InstallLocation", the standard uninstall value name.
            if (rstrDir.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Return the path to exe that is to be auto run at login on behalf of notification tray tool
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetAppPathSysTrayNotificationTool()
        {
            string strAppDir;
            // The bool result is not checked; when no location is found strAppDir is empty.
            RecoveryManager_GetInstalledLocation(out strAppDir);
            // Path.Combine with an empty first part returns just the file name, so without a known
            // install location the result is the bare executable name.
            return Path.Combine(strAppDir, m_str_RMNotificationExeFileName);
        }


        /// <summary>
        /// Determine if support logs are enabled
        /// </summary>
        /// <returns>True - yes, false - no</returns>
        public static bool RecoveryMgr_IsSupportLogsEnabled()
        {
            // See if support logs are enabled or disabled for the IXVEVO Store Virtual Recovery Manager App
            if (IsSupportLogsEnabled(SupportLogsApp.RecoveryManagerUI))
            {
                // Uses RecoveryManagerUI. Its key is shared with the AutoMount and OLU members,
                // but the default masks differ, so with no explicit value stored the OLU member
                // can report a different answer.
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Persist the on or off state of all support logs
        /// </summary>
        public static bool RecoveryMgr_SetSupportLogsEnabled(bool bVal)
        {
            // See if support logs are enabled or disabled for the IXVEVO Store Virtual Recovery Manager App
            return SetSupportLogsEnabled(SupportLogsApp.RecoveryManagerUI, bVal);
        }

        /// <summary>
        /// Get the location where support logs are to be written to
        /// </summary>
        /// <returns>The directory to save support logs in</returns>
        public static string RecoveryMgr_GetSupportLogDirectory()
        {
            // Specify a reasonable hardcoded default
            string strRetVal = System.IO.Directory.GetCurrentDirectory();

            // Determine the correct directory...
            GetSupportLogDirectory(SupportLogsApp.RecoveryManagerUI, out strRetVal);

            // Add a backslash if one is not already there...    
            return PrepDirectory(strRetVal);
        }

        /// <summary>
        /// Persist the location of all support logs
        /// </summary>
        /// <param name="strDirectory">The directory for support log files</param>
        /// <returns>True on success false on error</returns>
        public static bool RecoveryMgr_SetSupportLogDirectory(string strDirectory)
        {
            // PrepDirectory runs before SetSupportLogDirectory's own checks, so null input is not
            // allowed.
            return SetSupportLogDirectory(SupportLogsApp.RecoveryManagerUI, PrepDirectory(strDirectory));
        }

        /// <summary>
        /// Retrieves the support log size
        /// </summary>
        /// <returns></returns>
        public static int RecoveryMgr_GetMaxSupportLogSize_MB()
        {
            return GetSupportLogSizeLimit_MB(SupportLogsApp.RecoveryManagerUI);
        }

        /// <summary>
        /// Persist support log size limit
        /// </summary>
        /// <param name="iVal">Size limit in MB</param>
        /// <returns>True on success false on error</returns>
        public static bool RecoveryMgr_SetMaxSupportLogSize_MB(int iVal)
        {
            return SetSupportLogSizeLimit_MB(SupportLogsApp.RecoveryManagerUI, iVal);
        }

        /// <summary>
        /// Retrieves the Recovery Manager support log message level
        /// </summary>
        /// <returns></returns>
        public static int RecoveryMgr_GetSupportLogMsgLevel()
        {
            return GetSupportLogMsgLevel(SupportLogsApp.RecoveryManagerUI);
        }

        /// <summary>
        /// Persist the Recovery Manager support log message level
        /// </summary>
        /// <param name="iVal">Message level</param>
        /// <returns>True on success false on error</returns>
        public static bool RecoveryMgr_SetSupportLogMsgLevel(int iVal)
        {
            return SetSupportLogMsgLevel(SupportLogsApp.RecoveryManagerUI, iVal);
        }

        /// <summary>
        /// Return's the directory for memory tracker's log file(s)
        /// The directory returned is a '\' terminated path.
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetMemoryLoggingDirectory()
        {
            // Already backslash-terminated, so PrepDirectory leaves it unchanged.
            string strDefaultVal = EVLATRORegistry.PrepDirectory(@"C:\Temp\");

            // Get memory tracking directory - which is a '\' terminated path string
            // The stored value is returned as read, without PrepDirectory, so whether it ends in a
            // backslash depends on how it was written.
            return EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMMemoryTrackingLogDirectory, strDefaultVal);
        }

        /// <summary>
        /// Gets the default Manual Mount directory...AutoMount directory is the fall back';the last used directory
        /// is the user preference.
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetDefaultManualMountDirectory()
        {
            // Get IXVEVO Store Virtual AutoMount root directory location
            string strMountRootDir = RecoveryMgr_GetAutoMountDirectory();

            // make that the default Recovery Manager Manual Mount directory if none has been set
            string strRetVal = EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMManualMountDir, strMountRootDir);

            // Add a backslash if one is not already there...    
            return EVLATRORegistry.PrepDirectory(strRetVal);
        }

        /// <summary>
        /// Sets the default Manual Mount directory
        /// </summary>
        /// <param name="strDir"></param>
        /// <returns>True on success - false on error or read/write only directory</returns>
        public static bool RecoveryMgr_SetDefaultManualMountDirectory(string strDir)
        {
            // Only the registry write can fail here; the folder is neither checked nor created.
            return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMManualMountDir, EVLATRORegistry.PrepDirectory(strDir));
        }

        /// <summary>
        /// Gets the default recovery directory...if not set returns default
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetDefaultRecoveryDirectory()
        {
            string strDefaultVal = m_strDefault_RMRecoveryDirectory;

            // A missing value gives m_strDefault_RMRecoveryDirectory; either way the result is
            // backslash-terminated.
            string strRetVal = EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMRecoveryDir, strDefaultVal);

            // Add a backslash if one is not already there...    
            return EVLATRORegistry.PrepDirectory(strRetVal);
        }

        /// <summary>
        /// Sets the default Recovery directory
        /// </summary>
        /// <param name="strDir"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetDefaultRecoveryDirectory(string strDir)
        {
            // Stored backslash-terminated; no folder is created.
            return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMRecoveryDir, EVLATRORegistry.PrepDirectory(strDir));
        }

        /// <summary>
        /// Gets the default AutoMount mount point
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetAutoMountDirectory()
        {
            // Reads "mountpoint" directly under the RecoveryManager key, which holds the single
            // AutoMount root rather than a per-volume list.
            string strRetVal = EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMAutoMountLocation, EVLATRORegistry.m_strDefault_RMAutoMountDirectory);

            // Check to see if it exists...if not try to create?
            try
            {
                // Every read tries to create the folder, including the call made from
                // RecoveryMgr_GetDefaultManualMountDirectory. A creation failure is ignored and
                // the path is still returned.
                if (!System.IO.Directory.Exists(strRetVal))
                {
                    System.IO.Directory.CreateDirectory(strRetVal);
                }
            }
            catch (System.Exception) { }

            // Done
            return EVLATRORegistry.PrepDirectory(strRetVal);
        }

        /// <summary>
        /// Sets the default AutoMount point
        /// </summary>
        /// <param name="strDir"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetAutoMountDirectory(string strDir)
        {
            // Stored backslash-terminated; the folder is created on the next read.
            return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMAutoMountLocation, EVLATRORegistry.PrepDirectory(strDir));
        }

        /// <summary>
        /// Returns the list of mount snapshot names for a given group and volume
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolumeName"></param>
        /// <param name="snapshots"></param>
        /// <param name="mounts"></param>
        public static bool RecoveryMgr_GetAutoMountedSnapshotList(string strMGName, string strVolName,
            out List<string> snapshots, out List<string> mounts)
        {
            // Clear existing lists
            snapshots = new List<string>();
            // Outputs start as empty lists, so every false return hands back empty, non-null
            // lists.
            mounts = new List<string>();
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            bool bRetVal = false;
            try
            {
                // The key layout is AutoMount\<group>\<volume>: group "MG1" and volume "Vol1" give
                // m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + "MG1\Vol1".
                string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
                // rkVolKey is only tested for null and then closed; the values are read through
                // GetRegistryString, which opens the key again. Opening for write needs write
                // access, and a failure here ends in the catch with empty lists.
                RegistryKey rkVolKey = Registry.LocalMachine.OpenSubKey(strVolKey, true);
                if (rkVolKey != null)
                {
                    // Both values are ';'-joined strings, as written by
                    // RecoveryMgr_UpdateAutoMountedSnapshotList.
                    string strSnapNames = EVLATRORegistry.GetRegistryString(strVolKey, EVLATRORegistry.m_valName_RMAutoMountSnapshot, "");
                    string strMountPts = EVLATRORegistry.GetRegistryString(strVolKey, EVLATRORegistry.m_valName_RMAutoMountLocation, "");
                    // Both strings must be non-empty; the empty pair written for zero entries
                    // reads back as false.
                    if (strSnapNames.Length > 0 && strMountPts.Length > 0)
                    {
                        // Split by EVLATROUtils.StringToList with ';' as the separator.
                        List<string> snapshotslist = EVLATROUtils.StringToList(strSnapNames,';');
                        List<string> mountslist = EVLATROUtils.StringToList(strMountPts,';');
                        // Entry i of one list pairs with entry i of the other, so the counts must
                        // match. "S1;S2" with a single mount point is rejected.
                        if (snapshotslist.Count == mountslist.Count)
                        {
                            // Copies are returned rather than the lists built by StringToList.
                            snapshots = new List<string>(snapshotslist);
                            mounts = new List<string>(mountslist);
                            bRetVal = true;
                        }
                    }
                    rkVolKey.Close();
                }
            }
            // Error: something happened, so return all empty lists
            catch (System.Exception) { }

            return bRetVal;
        }

        /// <summary>
        /// Updates the lists of snapshots and string to be persistently stored in the registry
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <param name="snapshots"></param>
        /// <param name="mounts"></param>
        public static bool RecoveryMgr_UpdateAutoMountedSnapshotList(string strMGName, string strVolName,
            List<string> snapshots, List<string> mounts)
        {
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            // A null list is refused before any registry access.
            if (snapshots == null)
            {
                return false;
            }

            if (mounts == null)
            {
                return false;
            }

            bool bRetVal = false;
            try
            {
                string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
                // The volume key must already exist, because this method never creates it. For a
                // new volume, RecoveryMgr_SetAutoMountPolicy, whose writes create the key, has to
                // run first.
                RegistryKey rkVolKey = Registry.LocalMachine.OpenSubKey(strVolKey, true);
                if (rkVolKey != null)
                {
                    // Counts must match so the pairing by position survives the round trip.
                    if (snapshots.Count == mounts.Count)
                    {
                        // Joined with ';' by EVLATROUtils.ListToString, the counterpart of the
                        // split in RecoveryMgr_GetAutoMountedSnapshotList.
                        string strSnapNames = EVLATROUtils.ListToString(snapshots,';');
                        string strMountPts = EVLATROUtils.ListToString(mounts,';');
                        // Each write reopens the key on its own. Their return values are not
                        // checked, so true means the key existed and the counts matched.
                        EVLATRORegistry.SetRegistryString(strVolKey, EVLATRORegistry.m_valName_RMAutoMountSnapshot, strSnapNames);
                        EVLATRORegistry.SetRegistryString(strVolKey, EVLATRORegistry.m_valName_RMAutoMountLocation, strMountPts);
                        rkVolKey.Close();
                        bRetVal = true;
                    }
                }
            }
            // Error: something happened, so return all empty lists
            catch (System.Exception) { }

            return bRetVal;
        }

        /// <summary>
        /// Returns true if a snapshot is already in the auto mount registry
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <param name="strSnapshotName"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_IsSnapshotAutoMounted(string strMGName, string strVolName, string strSnapshotName)
        {
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strSnapshotName))
            {
                return false;
            }

            bool bFoundIt = false;
            try
            {
                // Only the group key is opened; every volume under the group is searched.
                string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName;
                RegistryKey rkVolKey = Registry.LocalMachine.OpenSubKey(strVolKey);
                if (rkVolKey != null)
                {
                    string[] subkeys = rkVolKey.GetSubKeyNames();
                    // The loop condition stops at the first match.
                    for (int i = 0; (bFoundIt == false) && (i < subkeys.Length); i++)
                    {
                        RegistryKey rkSubKey = rkVolKey.OpenSubKey(subkeys[i]);
                        if (rkSubKey != null)
                        {
                            // The ';'-joined list written by RecoveryMgr_UpdateAutoMountedSnapshotList.
                            // Any exception during the scan ends it, and the current bFoundIt is returned.
                            List<string> snapshots = EVLATROUtils.StringToList(rkSubKey.GetValue(EVLATRORegistry.m_valName_RMAutoMountSnapshot) as string, ';');
                            // Exact, case-sensitive comparison of each stored name.
                            var index = snapshots.FindIndex(s => s.Equals(strSnapshotName));
                            if (index != -1)
                            {
                                bFoundIt = true;
                            }
                            rkSubKey.Close();
                        }
                    }
                    rkVolKey.Close();
                }
            }
            catch (System.Exception) { }

            // Also false for an unknown group or empty arguments.
            return bFoundIt;
        }
        
        /// <summary>
        /// DEPRECIATED
        /// Returns the status message for the auto mount policy - empty means nothing to report
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <param name="strStatusMessage"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_GetAutoMountPolicyStatusMessage(string strMGName, string strVolName, out string strStatusMessage)
        {
            // assume the worst
            strStatusMessage = "";

            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            // True is returned whenever both names are non-empty, even if the volume key does not
            // exist; the message is then empty.
            string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
            strStatusMessage = EVLATRORegistry.GetRegistryString(strVolKey, EVLATRORegistry.m_valName_RMAutoMountMessage, "");
            return true;
        }

        /// <summary>
        /// 
        /// DEPRECIATED - Use RecoveryManager_GetAutoMountPolicy
        /// Sets the status message for the auto mount policy
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <param name="strStatusMessage"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetAutoMountPolicyStatusMessage(string strMGName, string strVolName, string strStatusMessage)
        {
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            // Null becomes empty so SetValue always receives data.
            if (strStatusMessage == null)
            {
                strStatusMessage = "";
            }

            string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
            // The write creates the volume key and its parents when they are missing.
            return EVLATRORegistry.SetRegistryString(strVolKey, EVLATRORegistry.m_valName_RMAutoMountMessage, strStatusMessage);
        }

        /// <summary>
        /// DEPRECIATED - Use RecoveryManager_GetAutoMountPolicy
        /// Gets the pause state (for volume being paused) for the auto mount policy
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <returns>True if volume is paused false if not or if it has not been persisted</returns>
        public static bool RecoveryMgr_GetAutoMountPolicyPauseState(string strMGName, string strVolName)
        {
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
            // 0/1 integer; a missing value means not paused.
            return EVLATRORegistry.GetRegistryBoolFromInt(strVolKey, EVLATRORegistry.m_valName_RMAutoMountPolicyPaused, false);
        }

        /// <summary>
        /// DEPRECIATED - Use RecoveryManager_SetAutoMountPolicy
        /// Sets the pause state (for volume being paused) for the auto mount policy
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <param name="bIsPaused"></param>
        /// <returns>True if operation was successful</returns>
        public static bool RecoveryMgr_SetAutoMountPolicyPauseState(string strMGName, string strVolName, bool bIsPaused)
        {
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
            // Stores 0 or 1, creating the volume key if needed.
            return EVLATRORegistry.SetRegistryIntFromBool(strVolKey, EVLATRORegistry.m_valName_RMAutoMountPolicyPaused, bIsPaused);
        }

        /// <summary>
        /// DEPRECIATED - Use RecoveryManager_GetAutoMountPolicy
        /// Gets the snapshot retention count for a given group and volume - i.e. the number of snapshots to maintain for that volume
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <returns>The retention count, bounded by the maximum retention count</returns>
        public static int RecoveryMgr_GetAutoMountRetentionCount(string strMGName, string strVolName)
        {
            // Use default
            int iRetentionCount = RecoveryMgr_GetDefaultAutoMountRetentionCount();

            // Empty names return the group default rather than an error value.
            if (string.IsNullOrEmpty(strMGName))
            {
                return iRetentionCount;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return iRetentionCount;
            }

            string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
            // The group default is passed in, so a volume without its own count inherits it.
            iRetentionCount = EVLATRORegistry.GetRegistryInt(strVolKey, EVLATRORegistry.m_valName_RMAutoMountRetentionCount, iRetentionCount);

            // Clamped to 0..max: with the default maximum of 5, a stored -2 reads as 0 and a
            // stored 9 as 5.
            if (iRetentionCount < 0)
            {
                iRetentionCount = 0;
            }

            // The maximum is read from the registry twice here, once for the test and once for the
            // value.
            if (iRetentionCount > RecoveryMgr_GetAutoMountMaxRetentionCount())
            {
                iRetentionCount = RecoveryMgr_GetAutoMountMaxRetentionCount();
            }

            return iRetentionCount;
        }

        /// <summary>
        /// DEPRECIATED - Use RecoveryManager_SetAutoMountPolicy
        /// Determines the number of snapshots to maintain in auto mounted groups
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <param name="iRetentionCount"></param>
        /// <returns>True or false on the operation</returns>
        public static bool RecoveryMgr_SetAutoMountRetentionCount(string strMGName, string strVolName, int iRetentionCount)
        {
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            // Clamped before writing, to the same 0..max range the reader applies.
            if (iRetentionCount < 0)
            {
                iRetentionCount = 0;
            }

            if (iRetentionCount > RecoveryMgr_GetAutoMountMaxRetentionCount())
            {
                iRetentionCount = RecoveryMgr_GetAutoMountMaxRetentionCount();
            }

            string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
            // The write creates the volume key when it is missing.
            return EVLATRORegistry.SetRegistryInt(strVolKey, EVLATRORegistry.m_valName_RMAutoMountRetentionCount, iRetentionCount);
        }

        /// <summary>
        /// DEPRECIATED - Use RecoveryManager_GetAutoMountPolicy
        /// Gets the status of a remote volume - i.e. one without a snapshot taken - it's based on another one's 
        /// snapshot.
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <returns>True if it it is a remote volume or not which is limited and restricted by design</returns>
        public static bool RecoveryMgr_GetAutoMountPolicyRemoteVolumeStatus(string strMGName, string strVolName)
        {
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
            // Read as bool text with GetRegistryBool, matching SetRegistryBool below. A 0/1 DWORD
            // also works, because Convert.ToBoolean accepts integers.
            return EVLATRORegistry.GetRegistryBool(strVolKey, EVLATRORegistry.m_valName_RMAutoMountIsRemoteVolume, false);
        }

        /// <summary>
        /// DEPRECIATED - Use RecoveryManager_GetAutoMountPolicy
        /// Sets the status of a remote volume - i.e. one without a snapshot taken - it's based on another volume's 
        /// snapshot
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <param name="bIsRemoteVolume"></param>
        /// <returns>True/False if the operation succeeded</returns>
        public static bool RecoveryMgr_SetAutoMountPolicyRemoteVolumeStatus(string strMGName, string strVolName, bool bIsRemoteVolume)
        {
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
            // Stored as "True" or "False" text, creating the volume key if needed.
            return EVLATRORegistry.SetRegistryBool(strVolKey, EVLATRORegistry.m_valName_RMAutoMountIsRemoteVolume, bIsRemoteVolume);
        }

        /// <summary>
        /// Gets the auto mount policy for a given group volume
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <param name="riRetentionCount"></param>
        /// <param name="rbPaused"></param>
        /// <param name="rstrPauseMsg"></param>
        /// <param name="rbRemote"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_GetAutoMountPolicy(string strMGName, string strVolName, 
            out int riRetentionCount, out bool rbPaused, out string rstrPauseMsg, out bool rbRemote)
        {
            // All outputs get neutral values first, so a false return leaves them defined.
            riRetentionCount = 0;
            rbPaused = false;
            rstrPauseMsg = "";
            rbRemote = false;

            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            string strVolKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName + @"\" + strVolName;
            // The existence check alone decides the result; the sub-reads below do not report
            // failures of their own.
            if (EVLATRORegistry.RegKeyExists(strVolKey))
            {
                // Each call below reopens the volume key. The retention count arrives already
                // clamped to 0..max.
                riRetentionCount = RecoveryMgr_GetAutoMountRetentionCount(strMGName, strVolName);
                rbPaused = RecoveryMgr_GetAutoMountPolicyPauseState(strMGName, strVolName);
                // Its bool result is ignored; it fails only on empty names, which are excluded
                // above.
                RecoveryMgr_GetAutoMountPolicyStatusMessage(strMGName, strVolName, out rstrPauseMsg);
                rbRemote = RecoveryMgr_GetAutoMountPolicyRemoteVolumeStatus(strMGName, strVolName);
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Sets auto mount policy for a given group/volume
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <param name="iRetentionCount"></param>
        /// <param name="bIsPaused"></param>
        /// <param name="bIsRemoteVolume"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetAutoMountPolicy(string strMGName, string strVolName,
            int iRetentionCount, bool bIsPaused, bool bIsRemoteVolume)
        {
            // Sanity check
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            // More sanity
            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            // All three writes run even if an earlier one fails, and each creates the volume key
            // if needed; this is how a new volume key first appears. The status message is not
            // written here.
            bool bRetVal1 = RecoveryMgr_SetAutoMountPolicyPauseState(strMGName, strVolName, bIsPaused);
            bool bRetVal2 = RecoveryMgr_SetAutoMountRetentionCount(strMGName, strVolName, iRetentionCount);
            bool bRetVal3 = RecoveryMgr_SetAutoMountPolicyRemoteVolumeStatus(strMGName, strVolName, bIsRemoteVolume);

            // True only when all three writes succeeded.
            if (bRetVal1 && bRetVal2 && bRetVal3)
            {
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Removes the volume from the auto mount registry and if this is the last one in the group,
        /// deletes the entire group.
        /// </summary>
        /// <param name="strMGName"></param>
        /// <param name="strVolName"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_DeleteAutoMountPolicy(string strMGName, string strVolName)
        {
            // Sanity check
            if (string.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            // More sanity
            if (string.IsNullOrEmpty(strVolName))
            {
                return false;
            }

            // Group key; the volume subkeys sit beneath it.
            string strGroupKey = m_strStoreVirtualBaseKey_RecoveryManagerAutoMount + strMGName;
            // Stays null when the group key cannot be opened. The cleanup step below treats that
            // like an empty group.
            string[] subkeys = null;

            RegistryKey rkGroupKey = null;
            try
            {
                // Opened writable because DeleteSubKey needs write access to the parent.
                rkGroupKey = Registry.LocalMachine.OpenSubKey(strGroupKey, true);
                if (rkGroupKey != null)
                {
                    subkeys = rkGroupKey.GetSubKeyNames();
                    // The search runs only when the group has subkeys. With none, subkeys stays an
                    // empty array and the group is removed below.
                    if ((subkeys != null) && (subkeys.Length > 0))
                    {
                        foreach (string strSubkey in subkeys)
                        {
                            // Key names ignore case, as the registry does (Mono's registry
                            // returns them lower-cased).
                            if (String.Equals(strSubkey, strVolName, StringComparison.OrdinalIgnoreCase))
                            {
                                // DeleteSubKey throws when the volume key has child keys. The
                                // exception skips the re-read, so subkeys still lists the volume
                                // and the group is kept.
                                rkGroupKey.DeleteSubKey(strVolName);
                                break;
                            }
                        }
                        // Re-read after the delete so the cleanup step sees the remaining volumes;
                        // if the volume was not found, the list is unchanged.
                        subkeys = rkGroupKey.GetSubKeyNames();
                    }
                }
            }
            catch (System.Exception ex)
            {
                string msg = ex.Message;
            }
            finally
            {
                if (rkGroupKey != null)
                {
                    rkGroupKey.Close();
                }
            }

            // If this is the last volume in the group, remove the entire group
            if ((subkeys == null) || (subkeys.Length == 0))
            {
                // Reached when no volumes remain or the group could not be opened. In the latter
                // case, DeleteSubKey on a missing group throws and the catch ignores it.
                RegistryKey rkMGKey = null;
                try
                {
                    // The AutoMount root is opened writable so the group subkey can be removed.
                    rkMGKey = Registry.LocalMachine.OpenSubKey(m_strStoreVirtualBaseKey_RecoveryManagerAutoMount, true);
                    if (rkMGKey != null)
                    {
                        rkMGKey.DeleteSubKey(strMGName);
                    }
                }
                catch (System.Exception) { }
                finally
                {
                    if (rkMGKey != null)
                    {
                        rkMGKey.Close();
                    }
                }
            }
            // Always true once both names are non-empty, whether or not anything was deleted.
            return true;
        }

        /// <summary>
        /// Get the default automount retention count
        /// </summary>
        /// <returns></returns>
        public static int RecoveryMgr_GetDefaultAutoMountRetentionCount()
        {
            // A missing value gives 3.
            int iRetVal = EVLATRORegistry.GetRegistryInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMDefaultRetentionCnt, m_iDefault_RMAutoMountRetentionCount);
            // A negative value becomes 0.
            if (iRetVal < 0)
            {
                iRetVal = 0;
            }

            // The cap comes from RecoveryMgr_GetAutoMountMaxRetentionCount, so a stored default of
            // 8 with the default maximum of 5 reads as 5.
            int iMaxVal = RecoveryMgr_GetAutoMountMaxRetentionCount();
            if (iRetVal > iMaxVal)
            {
                iRetVal = iMaxVal;
            }

            return iRetVal;
        }

        /// <summary>
        /// Set the default retention count for auto mounted snapshots
        /// </summary>
        /// <param name="iCount"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetDefaultAutoMountRetentionCount(int iCount)
        {
            if (iCount < 0)
            {
                iCount = 0;
            }

            // Cannot be bigger than the maximum
            int iMaxVal = RecoveryMgr_GetAutoMountMaxRetentionCount();
            // Clamped to 0..max before writing, so 8 is stored as 5 under the default maximum.
            if (iCount > iMaxVal)
            {
                iCount = iMaxVal;
            }

            return EVLATRORegistry.SetRegistryInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMDefaultRetentionCnt, iCount);
        }

        /// <summary>
        /// Get the maximum automatic retention count that a user can enter
        /// </summary>
        /// <returns></returns>
        public static int RecoveryMgr_GetAutoMountMaxRetentionCount()
        {
            // Returned unclamped; callers apply it after their lower bound of 0.
            return EVLATRORegistry.GetRegistryInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMMaxRetentionCnt, EVLATRORegistry.m_iDefault_RMMaxAutoMountRetentionCount);
        }

        /// <summary>
        /// Get the last management group that was selected in the Recovery Manager GUI
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetLastSelectedManagementGroupName()
        {
            // An empty string means no group has been stored.
            string strDefault = "";
            return EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMLastSelectedGroup, strDefault);
        }

        /// <summary>
        /// Set the last management group selected in the Recovery Manager GUI
        /// </summary>
        /// <param name="strMGName"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetLastSelectedManagementGroupName(string strMGName)
        {
            // Null or empty names are refused, so this method cannot clear the stored value.
            if (String.IsNullOrEmpty(strMGName)) { return false; }
            return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMLastSelectedGroup, strMGName);
        }

        /// <summary>
        /// Get the Recovery Manager AutoMount service warning display flag
        /// </summary>
        /// <returns></returns>
        public static bool RecoveryMgr_GetShowAutoMountServiceWarning()
        {
            bool bDefaultVal = m_bDefaultRecoveryMgr_ShowAutoMountServiceWarning;
            // 0/1 integer; a missing value gives true.
            return EVLATRORegistry.GetRegistryBoolFromInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMAutoMountServiceWarning, bDefaultVal);
        }

        /// <summary>
        /// Set the Recovery Manager AutoMount service warning display flag
        /// </summary>
        /// <param name="bEnabled"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetShowAutoMountServiceWarning(bool bEnabled)
        {
            // Stores 0 or 1.
            return EVLATRORegistry.SetRegistryIntFromBool(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMAutoMountServiceWarning, bEnabled);
        }

        /// <summary>
        /// Get the Recovery Manager status messages display flag
        /// </summary>
        /// <returns></returns>
        public static bool RecoveryMgr_GetShowSSMountStatus()
        {
            // A missing value gives true.
            return EVLATRORegistry.GetRegistryBoolFromInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMShowSSMountStatus, EVLATRORegistry.m_bDefaultRecoveryMgr_ShowSSMountStatus);
        }

        /// <summary>
        /// Set the Recovery Manager status messages display flag
        /// </summary>
        /// <param name="bEnabled"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetShowSSMountStatus(bool bEnabled)
        {
            return EVLATRORegistry.SetRegistryIntFromBool(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMShowSSMountStatus, bEnabled);
        }

        /// <summary>
        /// Get the Recovery Manager hide system files and folders flag
        /// </summary>
        /// <returns></returns>
        public static bool RecoveryMgr_GetHideSystemFilesAndFolders()
        {
            // A missing value gives true.
            return EVLATRORegistry.GetRegistryBoolFromInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMHideSystemFilesAndFolders, EVLATRORegistry.m_bDefaultRecoveryMgr_HideSystemFilesAndFolders);
        }

        /// <summary>
        /// Set the Recovery Manager hide system files and folders flag
        /// </summary>
        /// <param name="bEnabled"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetHideSystemFilesAndFolders(bool bEnabled)
        {
            return EVLATRORegistry.SetRegistryIntFromBool(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMHideSystemFilesAndFolders, bEnabled);
        }

        /// <summary>
        /// Get the Recovery Manager hide hidden files and folders flag
        /// </summary>
        /// <returns></returns>
        public static bool RecoveryMgr_GetHideHiddenFilesAndFolders()
        {
            // A missing value gives true.
            return EVLATRORegistry.GetRegistryBoolFromInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMHideHiddenFilesAndFolders, EVLATRORegistry.m_bDefaultRecoveryMgr_HideHiddenFilesAndFolders);
        }

        /// <summary>
        /// Set the Recovery Manager hide hidden files and folders flag
        /// </summary>
        /// <param name="bEnabled"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetHideHiddenFilesAndFolders(bool bEnabled)
        {
            return EVLATRORegistry.SetRegistryIntFromBool(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMHideHiddenFilesAndFolders, bEnabled);
        }

        /// <summary>
        /// Get the Recovery Manager allow remote snapshots flag
        /// </summary>
        /// <returns></returns>
        public static bool RecoveryMgr_GetAllowRemoteSnapshotMounts()
        {
            // A missing value gives false.
            return EVLATRORegistry.GetRegistryBoolFromInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMAllowRemoteSnapshotMounts, EVLATRORegistry.m_bDefaultRecoveryMgr_AllowRemoteSnapshotMounts);
        }

        /// <summary>
        /// Set the Recovery Manager allow remote snapshots flag
        /// </summary>
        /// <param name="bEnabled"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetAllowRemoteSnapshotMounts(bool bEnabled)
        {
            return EVLATRORegistry.SetRegistryIntFromBool(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMAllowRemoteSnapshotMounts, bEnabled);
        }

        /// <summary>
        /// Get the Recovery Manager eliminate duplicates in folder flag
        /// </summary>
        /// <returns></returns>
        public static bool RecoveryMgr_GetEliminateFolderDuplicates()
        {
            bool bDefaultVal = m_bDefaultRecoveryMgr_EliminateFolderDuplicates;
            // A missing value gives false; this class has no setter for this flag.
            return EVLATRORegistry.GetRegistryBoolFromInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMEliminateFolderDuplicates, bDefaultVal);
        }

        /// <summary>
        /// Get the Recovery Manager progress status close wait time (in seconds) flag
        /// </summary>
        /// <returns></returns>
        public static int RecoveryMgr_GetProgressStatusCloseWaitTimeInSeconds()
        {
            // A missing value gives 1 second.
            int iDefaultVal = m_iDefault_RMProgressStatusCloseWaitTimeInSeconds;
            int iRetVal = EVLATRORegistry.GetRegistryInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMProgressStatusCloseWaitTimeInSeconds, iDefaultVal);
            // Clamped to 1..60: a stored 0 reads as 1, and 90 as 60.
            if (iRetVal < m_iMin_RMProgressStatusCloseValue) { iRetVal = m_iMin_RMProgressStatusCloseValue; }
            if (iRetVal > m_iMax_RMProgressStatusCloseValue) { iRetVal = m_iMax_RMProgressStatusCloseValue; }
            return iRetVal;
        }

        /// <summary>
        /// Set the preferred connection transport between zero and one
        /// 0 - Performance SSH
        /// 1 - Standard NFS
        /// </summary>
        /// <param name="iVal">Integer between zero and one inclusive</param>
        /// <returns>True on success False on error/param problem</returns>
        public static bool RecoveryMgr_SetPreferredTransport(int iVal)
        {
            // Contractual bounds on value
            if (iVal < m_iMinTransportVal) { iVal = m_iMinTransportVal; }
            // Out-of-range input is clamped, not rejected: -3 is stored as 0, and 5 as 1.
            if (iVal > m_iMaxTransportVal) { iVal = m_iMaxTransportVal; }

            return EVLATRORegistry.SetRegistryInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMTransport, iVal);
        }

        /// <summary>
        /// Get the preferred connection transport between zero and one
        /// 0 - Performance SSH (Default)
        /// 1 - Standard NFS
        /// </summary>
        /// <returns>Integer between zero and one inclusive</returns>
        public static int RecoveryMgr_GetPreferredTransport()
        {
            int iDefaultVal = EVLATRORegistry.m_iDefaultTransport;
            // A missing value gives m_iDefaultTransport, which is 0.
            int iRetVal = EVLATRORegistry.GetRegistryInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMTransport, iDefaultVal);
            // Contractual bounds on value
            if (iRetVal < m_iMinTransportVal) { iRetVal = m_iMinTransportVal; }
            // The same 0..1 clamp as the setter, so a value written elsewhere as 4 reads as 1.
            if (iRetVal > m_iMaxTransportVal) { iRetVal = m_iMaxTransportVal; }
            return iRetVal;
        }

        /// <summary>
        /// Get the AutoMount service suicide timeout in minutes
        /// </summary>
        /// <returns></returns>
        public static uint RecoveryMgr_GetServiceSuicideTimeoutInMinutes()
        {
            uint uiDefaultVal = m_uiDefault_RMAutoMountServiceSuicideTimeout_mins;
            // No bounds apply; a stored 0 is returned as 0.
            return EVLATRORegistry.GetRegistryUInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMServiceSuicideIntervalMinutes, uiDefaultVal);
        }

        /// <summary>
        /// Get the AutoMount service sleep timeout in milliseconds
        /// </summary>
        /// <returns></returns>
        public static uint RecoveryMgr_GetMountedSnapshotCacheSleepTimeoutInMillisecs()
        {
            uint uiDefaultVal = m_uiDefault_RMMountedSnapshotCacheSleepTimeout_ms;
            // 30,000 ms by default, with no bounds.
            return EVLATRORegistry.GetRegistryUInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMMountedSnapshotCacheSleepTimeout_ms, uiDefaultVal);
        }

        /// <summary>
        /// Set the Recovery Manager Online Upgrade State
        /// 
        /// 0 - EVLATRORegistry.RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates
        /// 1 - EVLATRORegistry.RecoveryManagerOLUTypes.eAutoCheckWithManualDownload
        /// 2 - EVLATRORegistry.RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload
        /// 
        /// </summary>
        /// <param name="eVal"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetOLUState(EVLATRORegistry.RecoveryManagerOLUTypes eVal)
        {
            // A cast enum can hold a value outside its members, such as
            // (RecoveryManagerOLUTypes)7; the clamp below stores that as 2.
            int iVal = (int)eVal;
            if (iVal < (int)EVLATRORegistry.RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates) { iVal = (int)EVLATRORegistry.RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates; }
            if (iVal > (int)EVLATRORegistry.RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload) { iVal = (int)EVLATRORegistry.RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload; }

            return EVLATRORegistry.SetRegistryInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMOnlineUpgradeState, iVal);
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade State
        /// 
        /// 0 - EVLATRORegistry.RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates
        /// 1 - EVLATRORegistry.RecoveryManagerOLUTypes.eAutoCheckWithManualDownload
        /// 2 - EVLATRORegistry.RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload
        /// 
        /// </summary>
        /// <returns></returns>
        public static EVLATRORegistry.RecoveryManagerOLUTypes RecoveryMgr_GetOLUState()
        {
            int iVal = (int)EVLATRORegistry.RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates;
            // A missing value gives 0, eDoNotAutoCheckForUpdates.
            int iRetVal = EVLATRORegistry.GetRegistryInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMOnlineUpgradeState, iVal);
            // Clamped, so a stored 9 reads as eAutoCheckWithAutoDownload and -1 as
            // eDoNotAutoCheckForUpdates.
            if (iRetVal < (int)EVLATRORegistry.RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates) { iRetVal = (int)EVLATRORegistry.RecoveryManagerOLUTypes.eDoNotAutoCheckForUpdates; }
            if (iRetVal > (int)EVLATRORegistry.RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload) { iRetVal = (int)EVLATRORegistry.RecoveryManagerOLUTypes.eAutoCheckWithAutoDownload; }

            // After the clamp, the cast always lands on a declared member.
            return (EVLATRORegistry.RecoveryManagerOLUTypes)iRetVal;
        }

        /// <summary>
        /// Set the Recovery Manager Online Upgrade Source
        ///     0 - HPStoreVirtualOnline - Internet FTP download - DEFAULT
        ///     1 - OtherWebSite - Specify URL and credentials for FTP download
        ///     2 - NetworkShare - Specify a network share for the downloads
        /// </summary>
        /// <param name="eVal"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetOLUSource(EVLATRORegistry.RecoveryManagerOLUSourceType eVal)
        {
            // The same cast-and-clamp as the state setter, using the source min/max constants.
            int iVal = (int)eVal;
            if (iVal < EVLATRORegistry.m_iRMMinOLUSourceVal) { iVal = EVLATRORegistry.m_iRMMinOLUSourceVal; }
            if (iVal > EVLATRORegistry.m_iRMMaxOLUSourceVal) { iVal = EVLATRORegistry.m_iRMMaxOLUSourceVal; }

            return EVLATRORegistry.SetRegistryInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMOnlineUpgradeSource, iVal);
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade update source
        ///     0 - HPStoreVirtualOnline - Internet FTP download - DEFAULT
        ///     1 - OtherWebSite - Specify URL and credentials for FTP download
        ///     2 - NetworkShare - Specify a network share for the downloads
        /// </summary>
        /// <returns></returns>
        public static EVLATRORegistry.RecoveryManagerOLUSourceType RecoveryMgr_GetOLUSource()
        {
            int iVal = EVLATRORegistry.m_iRMDefaultOLUSourceVal;
            // A missing value gives m_iRMDefaultOLUSourceVal, which is 0.
            int iRetVal = EVLATRORegistry.GetRegistryInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMOnlineUpgradeSource, iVal);
            if (iRetVal < EVLATRORegistry.m_iRMMinOLUSourceVal) { iRetVal = EVLATRORegistry.m_iRMMinOLUSourceVal; }
            if (iRetVal > EVLATRORegistry.m_iRMMaxOLUSourceVal) { iRetVal = EVLATRORegistry.m_iRMMaxOLUSourceVal; }

            // After the clamp, the cast always lands on a declared member.
            return (EVLATRORegistry.RecoveryManagerOLUSourceType)iRetVal;
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade download directory
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetOLUDownloadDirectory()
        {
            // A missing value gives m_strDefault_RMOLUDownloadDirectory.
            string strRetVal = EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeDownloadDirectory, EVLATRORegistry.m_strDefault_RMOLUDownloadDirectory);

            // Check to see if it exists...if not try to create?
            try
            {
                // Each read attempts creation; a failure is ignored and the path is returned
                // anyway.
                if (!System.IO.Directory.Exists(strRetVal))
                {
                    System.IO.Directory.CreateDirectory(strRetVal);
                }
            }
            catch (System.Exception) { }

            // Done
            return EVLATRORegistry.PrepDirectory(strRetVal);
        }

        /// <summary>
        /// Sets the Recovery Manager Online Upgrade download directory
        /// </summary>
        /// <param name="strDir"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetOLUDownloadDirectory(string strDir)
        {
            // Stored backslash-terminated; the folder is created on the next read.
            return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeDownloadDirectory, EVLATRORegistry.PrepDirectory(strDir));
        }

        /// <summary>
        /// Set the Recovery Manager Online Upgrade schedule to be in the form "HRMMLNG:DAY"
        /// 
        /// The first element is the time of day of the cycle start
        ///     Hr is hours in the range 1 to 12
        ///     MM is minutes in the range 00 to 59
        ///     LNG is AM or PM
        /// 
        /// The seond element is the day of the cycle start which is one of the following key words
        ///     Manual - never check for updates
        ///     Hourly - restart the update check hourly
        ///     Daily - restart the update check daily
        ///     Weekly - restart the update check weekly
        ///     Monthly - restart the update check monthly
        /// 
        /// GMT times must be used
        /// 
        /// DEFAULT is every day at MidnightGMT which 12:00:AM:Everyday
        /// </summary>
        /// <param name="strVal"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetOLUCheckForUpdateInterval(string strVal)
        {
            // Stored without validation, exactly as passed.
            return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeCheckSchedule, strVal);
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade schedule to be in the form "HRMMLNG:DAY"
        /// 
        /// The first element is the time of day of the cycle start
        ///     Hr is hours in the range 1 to 12
        ///     MM is minutes in the range 00 to 59
        ///     LNG is AM or PM
        /// 
        /// The seond element is the day of the cycle start which is one of the following key words
        ///     Manual - never check for updates
        ///     Hourly - restart the update check hourly
        ///     Daily - restart the update check daily
        ///     Weekly - restart the update check weekly
        ///     Monthly - restart the update check monthly
        /// 
        /// GMT times must be used
        /// 
        /// DEFAULT is every day at MidnightGMT which 12:00:AM:Everyday
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetOLUCheckForUpdateInterval()
        {
            // Returned when no schedule is stored.
            string strVal = EVLATRORegistry.m_strDefault_RMOLUCheckForUpdateSchedule;
            return EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeCheckSchedule, strVal);
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade last time upgrades are checked
        /// 
        /// The retrieved string representation of DateTime.Now is
        ///     Year [Int32] + ":" + Month [Int32] + ":" + Day [Int32] + ":" + Hour [Int32] + ":" + Minute [Int32] + ":"+ Second [Int32]
        /// 
        /// </summary>
        /// <returns>Last check time, or DateTime.MinValue if not stored or unreadable</returns>
        public static DateTime RecoveryMgr_GetOLULastCheckForUpdateTime()
        {
            // DateTime.MinValue is the "never checked" result for a missing, malformed or
            // unparsable value.
            DateTime dtLastCheckTime = DateTime.MinValue;
            string strTemp = GetRegistryString(m_strStoreVirtualBaseKey_RecoveryManager, m_valName_RMOnlineUpgradeLastCheckTime, "");
            if (string.IsNullOrEmpty(strTemp))
            {
                return dtLastCheckTime;
            }

            // Split on ':' into year, month, day, hour, minute and second.
            string[] listString = strTemp.Split(':');
            // Exactly six fields are required; a string with five fields returns MinValue without
            // parsing.
            if (listString.Length != 6)
            {
                return dtLastCheckTime;
            }

            try
            {
                // A field that is not an integer throws FormatException and leaves MinValue.
                int iYear = Convert.ToInt32(listString[0]);
                int iMonth = Convert.ToInt32(listString[1]);
                int iDay = Convert.ToInt32(listString[2]);
                int iHour = Convert.ToInt32(listString[3]);
                int iMinute = Convert.ToInt32(listString[4]);
                int iSecond = Convert.ToInt32(listString[5]);
                // Out-of-range fields, such as month 13 or hour 24, make the constructor throw
                // ArgumentOutOfRangeException, which also ends at MinValue. The result has Kind
                // Unspecified.
                DateTime dtResult = new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);

                dtLastCheckTime = dtResult;
            }
            catch (Exception)
            {
                // Ignore - we want the value to remain whatever it was before this point
            }
            return dtLastCheckTime;
        }

        /// <summary>
        /// Set the Recovery Manager Online Upgrade last time upgrades are checked
        /// 
        /// The string representation of DateTime.Now is
        ///     Year [Int32] + ":" + Month [Int32] + ":" + Day [Int32] + ":" + Hour [Int32] + ":" + Minute [Int32] + ":"+ Second [Int32]
        /// 
        /// </summary>
        /// <param name="dtVal">Last check time</param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetOLULastCheckForUpdateTime(DateTime dtVal)
        {
            // Fields are written without padding, so hour 9 and minute 5 appear as ":9:5:", which
            // the reader's Convert.ToInt32 handles. Milliseconds and the DateTimeKind are dropped,
            // so the round trip keeps whole seconds only.
            string strVal = dtVal.Year + ":" + dtVal.Month + ":" + dtVal.Day + ":" + dtVal.Hour + ":" + dtVal.Minute + ":" + dtVal.Second;

            return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeLastCheckTime, strVal);
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade show all versions flag
        /// 
        /// True: Shows all available upgrades without regard for dependencies.  User can go up or down.
        /// False: Default.  Upgrades offered that reflect requirements for prerequisite and next required versions with 
        /// cumulative upgrades.
        /// 
        /// </summary>
        /// <returns></returns>
        public static bool RecoveryMgr_GetOLUShowAllVersions()
        {
            // 0/1 integer; a missing value gives false.
            return EVLATRORegistry.GetRegistryBoolFromInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeShowAllVersions, EVLATRORegistry.m_bDefault_RMOLU_ShowAllVersions);
        }

        /// <summary>
        /// Set the Recovery Manager Online Upgrade show all versions flag
        /// 
        /// True: Shows all available upgrades without regard for dependencies.  User can go up or down.
        /// False: Default.  Upgrades offered that reflect requirements for prerequisite and next required versions with 
        /// cumulative upgrades.
        /// 
        /// </summary>
        /// <returns></returns>
        public static bool RecoveryMgr_SetOLUShowAllVersions(bool bEnabled)
        {
            // Stores 0 or 1.
            return EVLATRORegistry.SetRegistryIntFromBool(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeShowAllVersions, bEnabled);
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade service sleeptime in milliseconds
        /// 
        /// DEFAULT is 30000 msec = 30 seconds
        /// </summary>
        /// <returns></returns>
        public static uint RecoveryMgr_GetOLUServiceSleepInMilliseconds()
        {
            // No bounds; a stored 0 returns 0.
            return EVLATRORegistry.GetRegistryUInt(
                EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeServiceSleep_ms,
                EVLATRORegistry.m_uiDefault_RMOLU_ServiceSleep_ms);
        }

        /// <summary>
        /// Set the Recovery Manager Online Upgrade service sleeptime in milliseconds
        /// 
        /// DEFAULT is 30000 msec = 30 seconds
        /// </summary>
        /// <returns>True if successful at persistently storing value</returns>
        public static bool RecoveryMgr_SetOLUServiceSleepInMilliseconds(uint uiVal)
        {
            // Written through SetRegistryUInt, so it is stored as decimal text.
            return EVLATRORegistry.SetRegistryUInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeServiceSleep_ms, uiVal);
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade notification sleeptime in milliseconds
        /// 
        /// DEFAULT is 30000 msec = 30 seconds
        /// </summary>
        /// <returns></returns>
        public static uint RecoveryMgr_GetOLUNotificationSleepInMilliseconds()
        {
            // A missing value gives 30,000 ms; no bounds.
            return EVLATRORegistry.GetRegistryUInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeNotificationSleep_ms,
                EVLATRORegistry.m_uiDefault_RMOLU_NotificationSleep_ms);
        }

        /// <summary>
        /// Set the Recovery Manager Online Upgrade notification sleeptime in milliseconds
        /// 
        /// DEFAULT is 30000 msec = 30 seconds
        /// </summary>
        /// <returns>True if successful at persistently storing value</returns>
        public static bool RecoveryMgr_SetOLUNotificationSleepInMilliseconds(uint uiVal)
        {
            return EVLATRORegistry.SetRegistryUInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeNotificationSleep_ms, uiVal);
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade notification popup time in milliseconds
        /// 
        /// DEFAULT is 5000 msec = 5 seconds
        /// </summary>
        /// <returns></returns>
        public static uint RecoveryMgr_GetOLUNotificationPopupTimeInMilliseconds()
        {
            // A missing value gives 5,000 ms; no bounds.
            return EVLATRORegistry.GetRegistryUInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeNotificationPopupTime_ms, EVLATRORegistry.m_uiDefault_RMOLU_NotificationPopupTime_ms);
        }

        /// <summary>
        /// Set the Recovery Manager Online Upgrade notification popup time in milliseconds
        /// 
        /// DEFAULT is 5000 msec = 5 seconds
        /// </summary>
        /// <returns>True if successful at persistently storing value</returns>
        public static bool RecoveryMgr_SetOLUNotificationPopupTimeInMilliseconds(uint uiVal)
        {
            return EVLATRORegistry.SetRegistryUInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeNotificationPopupTime_ms, uiVal);
        }

        /// <summary>
        /// Gets whether the OLU Notification Tool is to be automatically run at login or not
        /// </summary>
        /// <returns>True or False - False if not enabled or error</returns>
        public static bool RecoveryMgr_GetOLUNotificationAutoRun()
        {
            // The expected path comes from the install location; it is the bare file name when the
            // location is unknown.
            string strPath = RecoveryMgr_GetAppPathSysTrayNotificationTool();
            // Reads the value from the machine-wide Run key.
            string strRegPath = EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strMicrosoftRunKeyBase,
                EVLATRORegistry.m_valName_RMOnlineUpgradeNotificationEnable, "");
            bool bRetVal = false; // Assume the worst

            // If they are the same the tool is enabled
            if (!string.IsNullOrEmpty(strPath) && (!string.IsNullOrEmpty(strRegPath)))
            {
                // Ordinal, case-sensitive comparison: a stored path that differs only in letter
                // case, or is wrapped in quotes, reads as not enabled.
                if (strPath.Equals(strRegPath))
                {
                    bRetVal = true;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Sets whether the OLU Notification Tool is to be automatically run at login or not
        /// </summary>
        /// <returns>True or False - False if not enabled or error</returns>
        public static bool RecoveryMgr_SetOLUNotificationAutoRun(bool bEnable)
        {
            // Enabling writes the computed path under the Run key, creating the value or replacing
            // an existing one.
            if (bEnable)
            {
                // Set it
                string strPath = RecoveryMgr_GetAppPathSysTrayNotificationTool();
                return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strMicrosoftRunKeyBase,
                    EVLATRORegistry.m_valName_RMOnlineUpgradeNotificationEnable, strPath);
            }
            else
            {
                // Remove it...
                bool bRetVal = false;
                // Disabling needs the Run key opened for write.
                RegistryKey rkPath = Registry.LocalMachine.OpenSubKey(EVLATRORegistry.m_strMicrosoftRunKeyBase, true);
                if (rkPath != null)
                {
                    try
                    {
                        string[] arrVals = rkPath.GetValueNames();
                        // The value is deleted only when it is present, so disabling an entry that
                        // is already disabled still returns true.
                        if (arrVals.Contains( EVLATRORegistry.m_valName_RMOnlineUpgradeNotificationEnable))
                        {
                            rkPath.DeleteValue(EVLATRORegistry.m_valName_RMOnlineUpgradeNotificationEnable);
                        }
                        bRetVal = true;
                    }
                    catch (System.Exception) { }
                }
                // False when the Run key could not be opened or the deletion threw.
                return bRetVal;
            }
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade source web site details
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetOLUSource_UserFTPSiteDetails()
        {
            // Empty when the value is absent.
            return EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, EVLATRORegistry.m_valName_RMOnlineUpgradeSource_FTPDetails, "");
        }

        /// <summary>
        /// Set the Recovery Manager Online Upgrade source web site details
        /// </summary>
        /// <returns>True on success - false on any failure</returns>
        public static bool RecoveryMgr_SetOLUSource_UserFTPSiteDetails(string strVal)
        {
            return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeSource_FTPDetails, strVal);
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade source network path
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetOLUSource_NetworkPath()
        {
            // A missing value gives an empty string.
            string strRetVal = EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeSource_NetworkPath, "");

            // Check to see if it exists...if not try to create?
            try
            {
                // An empty path makes Directory.Exists false and CreateDirectory throw, which is
                // ignored. The method then returns an empty string, because PrepDirectory leaves
                // empty input unchanged.
                if (!System.IO.Directory.Exists(strRetVal))
                {
                    System.IO.Directory.CreateDirectory(strRetVal);
                }
            }
            catch (System.Exception) { }

            // Done
            return EVLATRORegistry.PrepDirectory(strRetVal);
        }

        /// <summary>
        /// Sets the Recovery Manager Online Upgrade source network path
        /// </summary>
        /// <param name="strDir"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetOLUSource_NetworkPath(string strDir)
        {
            // Stored backslash-terminated; no folder is created on write.
            return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeSource_NetworkPath, EVLATRORegistry.PrepDirectory(strDir));
        }

        /// <summary>
        /// Get the Recovery Manager Online Upgrade IXVEVO Official FTP Site
        /// </summary>
        /// <returns></returns>
        public static string RecoveryMgr_GetOLUSource_HPFTPSiteDetails()
        {
            // Falls back to m_strDefault_RMOLU_HPOfficialFTPSite when the value is absent.
            return EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMOnlineUpgradeSource_HPFTPDetails, EVLATRORegistry.m_strDefault_RMOLU_HPOfficialFTPSite);
        }

        /// <summary>
        /// Reads the 0/1 integer; a missing value gives m_bDefault_RMPersistentMount, which is
        /// true.
        /// </summary>
        public static bool RecoveryManager_GetPersistentMountFlag()
        {
            return EVLATRORegistry.GetRegistryBoolFromInt(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager,
                EVLATRORegistry.m_valName_RMPersistentMountFlag, EVLATRORegistry.m_bDefault_RMPersistentMount); 
        }

        /// <summary>
        /// Stores 0 or 1.
        /// </summary>
        public static bool RecoveryManager_SetPersistentMountFlag(bool bEnable)
        {
            return EVLATRORegistry.SetRegistryIntFromBool(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, 
                EVLATRORegistry.m_valName_RMPersistentMountFlag, bEnable); 
        }
        
        /// <summary>
        /// Generic get last window position
        /// </summary>
        /// <param name="iTop"></param>
        /// <param name="iLeft"></param>
        /// <param name="iWidth"></param>
        /// <param name="iHeight"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_GetLastWindowPos(string strRegVal, out int iTop, out int iLeft,
            out int iWidth, out int iHeight)
        {
            // Ensure proper initial state
            iTop = iLeft = iWidth = iHeight = 0;

            // strRegVal names any value under the RecoveryManager key; the typed wrappers below
            // pass one of the LastWindowPos_* names.
            string strVal = EVLATRORegistry.GetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, strRegVal, "");
            if (string.IsNullOrEmpty(strVal))
            {
                return false;
            }

            // The expected text is "top,left,width,height", for example "10,20,800,600".
            string[] vals = strVal.Split(',');
            // Any field count other than four fails.
            if (vals.Length != 4)
            {
                return false;
            }

            try
            {
                iTop = Convert.ToInt32(vals[0]);
                iLeft = Convert.ToInt32(vals[1]);
                iWidth = Convert.ToInt32(vals[2]);
                iHeight = Convert.ToInt32(vals[3]);
                // Parsed values stay in the outputs even when a negative one makes the method
                // return false: "10,-5,800,600" returns false with iLeft set to -5.
                if ((iTop < 0) || (iLeft < 0) || (iWidth < 0) || (iHeight < 0))
                {
                    return false;
                }
                return true;
            }
            catch (System.Exception) { }
            // A non-numeric field throws in Convert.ToInt32 and ends here with false; fields
            // parsed before it keep their values.
            return false;
        }

        /// <summary>
        /// Generic set last window position
        /// </summary>
        /// <param name="iTop"></param>
        /// <param name="iLeft"></param>
        /// <param name="iWidth"></param>
        /// <param name="iHeight"></param>
        /// <returns></returns>
        public static bool RecoveryMgr_SetLastWindowPos(string strRegVal, int iTop, int iLeft, int iWidth, int iHeight)
        {
            // Negative values are refused, matching the reader, which treats any negative field as
            // invalid.
            if ((iTop < 0) || (iLeft < 0) || (iWidth < 0) || (iHeight < 0))
            {
                return false;
            }
            // Written as comma-separated decimal text in top, left, width, height order, the order
            // the reader expects.
            string strVal = iTop.ToString() + "," + iLeft.ToString() + "," + iWidth.ToString() + "," + iHeight.ToString();
            return EVLATRORegistry.SetRegistryString(EVLATRORegistry.m_strStoreVirtualBaseKey_RecoveryManager, strRegVal, strVal);
        }

        /// <summary>
        /// The wrappers from here on bind each window's value name to the generic pair above and
        /// add no checks of their own.
        /// </summary>
        public static bool RecoveryMgr_GetLastWindowPos_Main(out int iTop, out int iLeft, out int iWidth, out int iHeight)
        {
            return RecoveryMgr_GetLastWindowPos(m_valName_RMMainWindowLastPos, out iTop, out iLeft, out iWidth, out iHeight);
        }

        public static bool RecoveryMgr_SetLastWindowPos_Main(int iTop, int iLeft, int iWidth, int iHeight)
        {
            return RecoveryMgr_SetLastWindowPos(m_valName_RMMainWindowLastPos, iTop, iLeft, iWidth, iHeight);
        }

        public static bool RecoveryMgr_GetLastWindowPos_Credentials(out int iTop, out int iLeft, out int iWidth, out int iHeight)
        {
            return RecoveryMgr_GetLastWindowPos(m_valName_RMCredentialsWindowLastPos, out iTop, out iLeft, out iWidth, out iHeight);
        }

        public static bool RecoveryMgr_SetLastWindowPos_Credentials(int iTop, int iLeft, int iWidth, int iHeight)
        {
            return RecoveryMgr_SetLastWindowPos(m_valName_RMCredentialsWindowLastPos, iTop, iLeft, iWidth, iHeight);
        }

        public static bool RecoveryMgr_GetLastWindowPos_AutoMountServiceStatus(out int iTop, out int iLeft, out int iWidth, out int iHeight)
        {
            return RecoveryMgr_GetLastWindowPos(m_valName_RMAutoMountServiceWindowLastPos, out iTop, out iLeft, out iWidth, out iHeight);
        }

        public static bool RecoveryMgr_SetLastWindowPos_AutoMountServiceStatus(int iTop, int iLeft, int iWidth, int iHeight)
        {
            return RecoveryMgr_SetLastWindowPos(m_valName_RMAutoMountServiceWindowLastPos, iTop, iLeft, iWidth, iHeight);
        }

        public static bool RecoveryMgr_GetLastWindowPos_Preferences(out int iTop, out int iLeft, out int iWidth, out int iHeight)
        {
            return RecoveryMgr_GetLastWindowPos(m_valName_RMPreferencesWindowLastPos, out iTop, out iLeft, out iWidth, out iHeight);
        }

        public static bool RecoveryMgr_SetLastWindowPos_Preferences(int iTop, int iLeft, int iWidth, int iHeight)
        {
            return RecoveryMgr_SetLastWindowPos(m_valName_RMPreferencesWindowLastPos, iTop, iLeft, iWidth, iHeight);
        }

        public static bool RecoveryMgr_GetLastWindowPos_SupportLogs(out int iTop, out int iLeft, out int iWidth, out int iHeight)
        {
            return RecoveryMgr_GetLastWindowPos(m_valName_RMSupportLogsWindowLastPos, out iTop, out iLeft, out iWidth, out iHeight);
        }

        public static bool RecoveryMgr_SetLastWindowPos_SupportLogs(int iTop, int iLeft, int iWidth, int iHeight)
        {
            return RecoveryMgr_SetLastWindowPos(m_valName_RMSupportLogsWindowLastPos, iTop, iLeft, iWidth, iHeight);
        }

        public static bool RecoveryMgr_GetLastWindowPos_OLU(out int iTop, out int iLeft, out int iWidth, out int iHeight)
        {
            return RecoveryMgr_GetLastWindowPos(m_valName_RMOLUWindowLastPos, out iTop, out iLeft, out iWidth, out iHeight);
        }

        public static bool RecoveryMgr_SetLastWindowPos_OLU(int iTop, int iLeft, int iWidth, int iHeight)
        {
            return RecoveryMgr_SetLastWindowPos(m_valName_RMOLUWindowLastPos, iTop, iLeft, iWidth, iHeight);
        }

        public static bool RecoveryMgr_GetLastWindowPos_OLUConfig(out int iTop, out int iLeft, out int iWidth, out int iHeight)
        {
            return RecoveryMgr_GetLastWindowPos(m_valName_RMOLUConfigWindowLastPos, out iTop, out iLeft, out iWidth, out iHeight);
        }

        public static bool RecoveryMgr_SetLastWindowPos_OLUConfig(int iTop, int iLeft, int iWidth, int iHeight)
        {
            return RecoveryMgr_SetLastWindowPos(m_valName_RMOLUConfigWindowLastPos, iTop, iLeft, iWidth, iHeight);
        }

        //
        // Remote CLIQ registry functions
        // -- VSS_Snapshot_Utility_GUI (Processes vssPlugin options)
        //

        //----------
        // General Application Info
        //----------

        /// <summary>
        /// Get the installed version
        /// </summary>
        /// <returns>The location on success empty on error</returns>
        public static bool CLIQ_GetInstalledVersion(out string rstrVer)
        {
            // Set first because out parameters must be assigned on every path.
            rstrVer = "";
            // try the new generalized IXVEVO Store Virtual location first
            rstrVer = GetRegistryString(m_strStoreVirtualBaseKey_CLIQ, m_strRegValName_InstalledVersion, "");
            // An empty value falls through to the uninstall key.
            if (rstrVer.Length > 0)
            {
                return true;
            }
            // Try the specific x64 uninstall path
            rstrVer = GetRegistryString(
                (@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + m_strStoreVirtualInstallKey_CLIQ), 
                m_strMicrosoftStandardVersionValName, "");

            // After the Wow6432Node DisplayVersion read, an empty result means the version is
            // unknown.
            if (rstrVer.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the installed location
        /// </summary>
        /// <returns>The location on success empty on error</returns>
        public static bool CLIQ_GetInstalledLocation(out string rstrDir)
        {
            rstrDir = "";
            // try the new generalized IXVEVO Store Virtual location first
            rstrDir = GetRegistryString(m_strStoreVirtualBaseKey_CLIQ, m_strRegValName_InstalledLocation, "");
            // InstalledLocation under the CLIQ key wins when it is non-empty.
            if (rstrDir.Length > 0)
            {
                return true;
            }
            // Try the specific x64 uninstall path
            rstrDir = GetRegistryString((@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + m_strStoreVirtualInstallKey_CLIQ), @"InstallLocation", "");

            // This result comes from the standard "InstallLocation" uninstall value.
            if (rstrDir.Length > 0)
            {
                return true;
            }
            return false;
        }

        //----------------
        // Support Log Related (removed as of 8/25/11) and the way logs are to be named, maintained, and stored
        //----------------

        /// <summary>
        /// Determine if support logs are enabled
        /// </summary>
        /// <returns>True - yes, false - no</returns>
        public static bool CLIQ_IsSupportLogsEnabled()
        {
            // See if support logs are enabled or disabled for the IXVEVO Store Virtual CLIQ Remote App
            if (IsSupportLogsEnabled(SupportLogsApp.CLIQ))
            {
                // CLIQ maps to mask 0 in IsSupportLogsEnabled, so without an explicit
                // SupportLogsEnabled under the CLIQ key this is false whatever the legacy flag
                // holds.
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Persist the on or off state of all support logs
        /// </summary>
        public static bool CLIQ_SetSupportLogsEnabled(bool bVal)
        {
            // See if support logs are enabled or disabled for the IXVEVO Store Virtual CLIQ Remote App
            return SetSupportLogsEnabled(SupportLogsApp.CLIQ, bVal);
        }

        /// <summary>
        /// Get the location where support logs are to be written to
        /// </summary>
        /// <returns></returns>
        public static string CLIQ_GetSupportLogDirectory()
        {
            // Specify a reasonable hard coded default...
            string strRetVal = System.IO.Directory.GetCurrentDirectory();

            // Determine the correct directory...
            GetSupportLogDirectory(SupportLogsApp.CLIQ, out strRetVal);

            // Add a backslash if one is not already there...    
            return PrepDirectory(strRetVal);
        }

        /// <summary>
        /// Persist the location of all support logs
        /// </summary>
        /// <param name="strDirectory">The directory for support log files</param>
        /// <returns>True on success false on error</returns>
        public static bool CLIQ_SetSupportLogDirectory(string strDirectory)
        {
            // The same non-null precondition as the other wrappers, since PrepDirectory runs
            // first.
            return SetSupportLogDirectory(SupportLogsApp.CLIQ, PrepDirectory(strDirectory));
        }

        /// <summary>
        /// Retrieves the support log size
        /// </summary>
        /// <returns></returns>
        public static int CLIQ_GetMaxSupportLogSize_MB()
        {
            // Clamped to 1..65535 MB by GetSupportLogSizeLimit_MB.
            return GetSupportLogSizeLimit_MB(SupportLogsApp.CLIQ);
        }

        /// <summary>
        /// Persist support log size limit
        /// </summary>
        /// <param name="iVal">Size limit in MB</param>
        /// <returns>True on success false on error</returns>
        public static bool CLIQ_SetMaxSupportLogSize_MB(int iVal)
        {
            return SetSupportLogSizeLimit_MB(SupportLogsApp.CLIQ, iVal);
        }

        /// <summary>
        /// Retrieves the support log message level
        /// </summary>
        /// <returns>Integer message level</returns>
        public static int CLIQ_GetSupportLogMsgLevel()
        {
            // Clamped to 0..255 by GetSupportLogMsgLevel.
            return GetSupportLogMsgLevel(SupportLogsApp.CLIQ);
        }

        /// <summary>
        /// Persist support log message level
        /// </summary>
        /// <param name="iVal">Message level</param>
        /// <returns>True on success false on error</returns>
        public static bool CLIQ_SetSupportLogMsgLevel(int iVal)
        {
            return SetSupportLogMsgLevel(SupportLogsApp.CLIQ, iVal);
        }

        /// <summary>
        /// Get the show memory usage flag
        /// </summary>
        /// <returns></returns>
        public static bool CLIQ_GetShowMemoryUsage()
        {
            // Use the legacy switch to set the default state
            bool bDefaultVal = false;
            // Both layers are read as 0/1 integers. The newer CLIQ key wins when it is present,
            // and the legacy key only supplies the default.
            bool bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(EVLATRORegistry.m_strLegacyBaseKey,
                EVLATRORegistry.m_valName_CLiQShowMemoryUsage, bDefaultVal);

            // The new installed standard IXVEVO Store Virtual location of software
            bRetVal = EVLATRORegistry.GetRegistryBoolFromInt(EVLATRORegistry.m_strStoreVirtualBaseKey_CLIQ, 
                EVLATRORegistry.m_valName_CLiQShowMemoryUsage, bRetVal);
            return bRetVal;
        }

        /// <summary>
        /// Set the show memory usage flag
        /// </summary>
        /// <param name="bEnabled"></param>
        /// <returns></returns>
        public static bool CLIQ_SetShowMemoryUsage(bool bEnabled)
        {
            // Writes only the newer CLIQ key.
            return EVLATRORegistry.SetRegistryIntFromBool(EVLATRORegistry.m_strStoreVirtualBaseKey_CLIQ,
                EVLATRORegistry.m_valName_CLiQShowMemoryUsage, bEnabled);
        }

        /// <summary>
        /// Get the volume mounted wait timeout in seconds
        /// </summary>
        /// <returns></returns>
        public static uint  CLIQ_GetVolumeMountWaitTimeoutInSecs()
        {
            // Default 60 seconds.
            uint uiDefaultVal = m_uiDefaultVolumeMountWaitTimeoutInSecs;

            // Legacy call
            uint uiRetVal = EVLATRORegistry.GetRegistryUInt(EVLATRORegistry.m_strLegacyBaseKey,
                EVLATRORegistry.m_valName_CLiQVolumeMountWaitTimeoutInSecs, uiDefaultVal);

            // The new installed standard IXVEVO Store Virtual location of software
            uiRetVal = EVLATRORegistry.GetRegistryUInt(EVLATRORegistry.m_strStoreVirtualBaseKey_CLIQ,
                EVLATRORegistry.m_valName_CLiQVolumeMountWaitTimeoutInSecs, uiRetVal);
            // The clamp runs after both layers: a legacy 0 reads as 1, a newer 7200 as 3600, and a
            // legacy 120 with no newer value stays 120.
            if (uiRetVal < m_uiMinVolumeMountWaitTimeoutInSecs) { uiRetVal = m_uiMinVolumeMountWaitTimeoutInSecs; }
            if (uiRetVal > m_uiMaxVolumeMountWaitTimeoutInSecs) { uiRetVal = m_uiMaxVolumeMountWaitTimeoutInSecs; }
            return uiRetVal;
        }

        /// <summary>
        /// Set the volume mounted wait timeout in seconds
        /// </summary>
        /// <param name="uiVal"></param>
        /// <returns></returns>
        public static bool CLIQ_SetVolumeMountWaitTimeoutInSecs(uint uiVal)
        {
            // Clamped before writing, so 0 is stored as 1.
            if (uiVal < m_uiMinVolumeMountWaitTimeoutInSecs) { uiVal = m_uiMinVolumeMountWaitTimeoutInSecs; }
            if (uiVal > m_uiMaxVolumeMountWaitTimeoutInSecs) { uiVal = m_uiMaxVolumeMountWaitTimeoutInSecs; }
            // Stored as uint text through SetRegistryUInt, under the newer CLIQ key only.
            return EVLATRORegistry.SetRegistryUInt(EVLATRORegistry.m_strStoreVirtualBaseKey_CLIQ, 
                EVLATRORegistry.m_valName_CLiQVolumeMountWaitTimeoutInSecs, uiVal);
        }

        //-----------------------------
        // Other common discover wait timeout registry values
        //-----------------------------

        /// <summary>
        /// Get the discovery timeout in seconds
        /// </summary>
        /// <returns></returns>
        public static uint GetDiscoveryTimeoutInSeconds()
        {
            // Start at the bottom and work upwards
            uint uiDefaultVal = m_uiDefaultDiscoveryTimeout_secs;

            // Legacy call for all products
            uint uiRetVal = GetRegistryUInt(m_strLegacyBaseKey,
                m_strValName_DiscoveryTimeout, uiDefaultVal);

            // The installed standard IXVEVO Store Virtual location of all IXVEVO Store Virtual software by configuration
            uiRetVal = GetRegistryUInt(m_strStoreVirtualBaseKey,
                m_strValName_DiscoveryTimeout, uiRetVal);

            // Returned without bounds, unlike the setter's 5..60 clamp. A legacy value of 2 with
            // no newer value returns 2; no value at all returns 10.
            return uiRetVal;
        }

        /// <summary>
        /// Set the discovery timeout in seconds
        /// </summary>
        /// <param name="uiVal"></param>
        public static bool SetDiscoveryTimeoutInSeconds(uint uiVal)
        {
            // The installed standard IXVEVO Store Virtual location of all IXVEVO Store Virtual software by configuration
            if (uiVal < m_uiMinAllowedDiscoverWaitTime_secs) { uiVal = m_uiMinAllowedDiscoverWaitTime_secs; }
            // Clamped to 5..60 before writing: 3 is stored as 5, and 120 as 60.
            if (uiVal > m_uiMaxAllowedDiscoverWaitTime_secs) { uiVal = m_uiMaxAllowedDiscoverWaitTime_secs; }

            // Written only to m_strStoreVirtualBaseKey, which the reader checks after the legacy
            // key, so the written value wins on the next read.
            return EVLATRORegistry.SetRegistryUInt(EVLATRORegistry.m_strStoreVirtualBaseKey,
                EVLATRORegistry.m_strValName_DiscoveryTimeout, uiVal);
        }
    }
}
