/*
 * Holds a shared result type plus the online-upgrade plumbing for the recovery manager installer:
 * it lists installers from an upgrades manifest, pulls a chosen one into a local download folder,
 * and prunes installers older than the installed version.
 * GetAvailableInstallerVersionsFromUpgradesXmlFile turns matching manifest entries into
 * FileDetailOnlineUpgrade items, each marked by whether its file already sits in the download
 * directory. PullFileToTheDownloadDirectory reads the configured source from the registry and
 * either copies from a network share or calls APIOnlineUpgrades.DownloadFile. DownloadFile lists
 * the FTP folder through ListDirectory and fetches the entry whose name matches. After a download,
 * UpdateInstallerDownloadStatus re-checks the file so bound views see the new status, while the
 * tray notification object passes flags through static fields.
 */
namespace FenvoLio
{
	using System;
	using System.Runtime.InteropServices;
	using System.Xml;
    using System.Collections.Generic;
    using System.Net;
    using System.IO;
    using System.Text.RegularExpressions;

	/// <summary>
	/// Transport a snapshot is reached by; None is only a start value before one is selected.
	/// </summary>
	public enum Transport { iSCSI, FC, None }

	/// <summary>
	/// Whether a listed installer is still on the upgrade source or already in the download folder.
	/// </summary>
	public enum OLUInstallerDownloadStatus { OnWeb, ReadyToInstall }

	/// <summary>
	/// Event IDs the auto-mount service writes besides its own Program.EventID (1..13).
	/// </summary>
	public enum EventLogEvents { AutoMountSuicide = 14, AutoMountPolicyLoad = 15, AutomountPolicyMountFailure = 16 }

	/// <summary>
	/// Result carrier for API calls: a Code, a free-text message, and two extra fields that only
	/// matter when the code is GaucheError.
	/// </summary>
	public class ReturnInfo
	{
        /// <summary>
        /// Every member has an explicit number, so casting a code to int gives exactly the value
        /// shown beside it.
        /// </summary>
        public enum Code
        {
            Success = 0,                            // The call succeeded.
            Failed = 1,                             // Something failed - unknow reason
            InvalidParameter = 2,                   // One or more of input parameters is invalid.
            NothingFound = 3,                       // The call succeeded but nothing was found.
            NothingDone = 4,                        // The call succeeded but nothing was done.
            XmlParserError = 5,                     // Error with XML parsing.
            Exception = 6,                          // Unhandled exception.
            GaucheError = 7,                        // Processing an asynchronous message led to an error.
            MultipleConnections = 8,                // There is more than one connection detected. 
            NoServer = 9,                           // There were no iSCSI connections detected.
            NoIqn = 10,                             // No iqn is stored in the destination directory.  This may cause restore or turn off issues.
            FailedToGetCredentials = 11,            // Some CHAP information is not stored but this is respected so that it is not stored in the xml backup file.
            GroupLoginFailed = 12,                  // We failed to login with the management group username to get the virtual devices.
            DestinationPathInvalid = 13,            // The destination folder given is invalid or is not accessible.
            MsClusterServiceIsRunning = 14,         // The MS Cluster Service is running.
            ErrorToDiscoverGroup = 15,              // The management group could not be discovered due to the wrong username or password.
            ErrorInvalidIPParameter = 16,           // Invalid IP Address
            GaucheCredentialsFailed = 17,           // Invalid Credentials used for Gauche
            AccessDenied = 18,                      // Access Denied, instant restore
            FailedToFindAuthGroupsForMG = 19,       // Failed to find Authentication Groups for MG
            FileLockError = 20,                     // A lock was held; the auto-mount service does not report it.
            MountFailed_GroupSnapSetSizeTooLarge = 21, // The snapshot set is too large to mount.
            EXCEPTION_RAMMANAGER_NOT_INITIALISED = 22, // Older storage systems; callers reset it.
            SOME_DEVICES_NOT_ACCESSIBLE = 23,       // A search reached only some of the snapshots.
        } 

        /// <summary>
        /// A fresh instance reports Success with an empty message; the Gauche fields keep their
        /// field defaults, code 0 and an empty description.
        /// </summary>
        public ReturnInfo()
        {
            _message = "";
            _code = Code.Success; 
        }

        /// <summary>
        /// Sets only the code and the message; the Gauche error fields keep their defaults until
        /// they are assigned separately.
        /// </summary>
        public ReturnInfo(Code eCode, string msg)
        {
            _message = msg;
            _code = eCode;
        }

        public Code code
        {
            get { return _code;}
            set { _code = value;}
        }

        public string message
        {
            get { return _message; }
            set { _message = value; }
        }

        public String GaucheErrorDescription
        {
            get { return _gaucheErrorDescription; }
            set { _gaucheErrorDescription = value; }
        }

        public uint GaucheErrorCode
        {
            get { return _gaucheErrorCode; }
            set { _gaucheErrorCode = value; }
        }

        /// <summary>
        /// Maps the code to localized text from the resource table and leaves the message out of
        /// the result.
        /// </summary>
        public override String ToString()
        {
            String strErrorCode;
            switch (_code)
            {
                case Code.Success: strErrorCode = Common.GetResourceString("ReturnCode_ErrorSuccess"); break;
                case Code.Failed: strErrorCode = Common.GetResourceString("ReturnCode_ErrorFailed"); break;
                case Code.InvalidParameter: strErrorCode = Common.GetResourceString("ReturnCode_ErrorInvalidParameter"); break;
                case Code.NothingFound: strErrorCode = Common.GetResourceString("ReturnCode_ErrorNothingFound"); break;
                case Code.NothingDone: strErrorCode = Common.GetResourceString("ReturnCode_ErrorNothingDone"); break;
                case Code.XmlParserError: strErrorCode = Common.GetResourceString("ReturnCode_ErrorXmlParserError"); break;
                case Code.Exception: strErrorCode = Common.GetResourceString("ReturnCode_ErrorException"); break;
                // Only the GaucheError case adds detail, putting the stored Gauche code and
                // description on their own lines after the general text, e.g. code 42 gives a
                // second line ending in " 42".
                case Code.GaucheError: strErrorCode = Common.GetResourceString("ReturnCode_ErrorGauche") + "\r\n" + Common.GetResourceString("GaucheErrorCode") + " " + _gaucheErrorCode + "\r\n" + Common.GetResourceString("GaucheErrorDescription") + " " + _gaucheErrorDescription; break;
                case Code.MultipleConnections: strErrorCode = Common.GetResourceString("ReturnCode_ErrorMultipleConnections"); break;
                case Code.NoServer: strErrorCode = Common.GetResourceString("ReturnCode_ErrorNoServer"); break;
                case Code.NoIqn: strErrorCode = Common.GetResourceString("ReturnCode_ErrorNoIqn"); break;
                case Code.FailedToGetCredentials: strErrorCode = Common.GetResourceString("ReturnCode_ErrorFailedToGetCredentials"); break;
                case Code.GroupLoginFailed: strErrorCode = Common.GetResourceString("ReturnCode_GroupLoginFailed"); break;
                case Code.DestinationPathInvalid: strErrorCode = Common.GetResourceString("ReturnCode_DestinationPathInvalid"); break;
                case Code.MsClusterServiceIsRunning: strErrorCode = Common.GetResourceString("ReturnCode_MsClusterServiceIsRunning"); break;
                case Code.ErrorToDiscoverGroup: strErrorCode = Common.GetResourceString("ReturnCode_ErrorToDiscoverGroup"); break;
                case Code.ErrorInvalidIPParameter: strErrorCode = Common.GetResourceString("ReturnCode_ErrorInvalidIPParameter"); break;
                case Code.GaucheCredentialsFailed: strErrorCode = Common.GetResourceString("ReturnCode_GaucheCredentialsFailed"); break;
                case Code.AccessDenied: strErrorCode = Common.GetResourceString("ReturnCode_AccessDenied"); break;
                // Codes with no case of their own, FailedToFindAuthGroupsForMG through
                // SOME_DEVICES_NOT_ACCESSIBLE (19..23), land here and show the same text as
                // Failed.
                default: strErrorCode = Common.GetResourceString("ReturnCode_ErrorFailed"); break;
            }

            return strErrorCode;
        }

        /// <summary>
        /// True only for Code.Success; NothingFound and NothingDone also return false here even
        /// though their comments describe successful calls.
        /// </summary>
        public Boolean Success()
        {
            if(_code != Code.Success)
                return false;
            return true;
        }

        /// <summary>
        /// Strict negation of Success, so any code other than Success, including NothingFound and
        /// NothingDone, counts as a failure.
        /// </summary>
        public Boolean Failure()
        {
            if (Success())
                return false;
            return true;
        }

        public Boolean NothingFound()
        {
            if (_code != Code.NothingFound)
                return false;
            return true;
        }

        /// <summary>
        /// Restores all four fields to their start values, so one instance can be reused across
        /// calls without an old Gauche description leaking into ToString.
        /// </summary>
        public void Reset()
        {
            _message = "";
            _code = Code.Success;
            _gaucheErrorDescription = "";
            _gaucheErrorCode = 0;
        }

        /// <summary>
        /// Message and code are internal, so code outside the assembly reaches them only through
        /// the code and message properties, while the Gauche fields below are public.
        /// </summary>
        internal String _message;
        internal Code   _code;
        public UInt32 _gaucheErrorCode;
        public String _gaucheErrorDescription = "";
	};

    /// <summary>
    /// Static helpers for the installer upgrade flow: fetching an installer file, reading the
    /// manifest, reporting whether a file is already local, and removing older installers.
    /// </summary>
    public class RecoveryManagerOLUSupport
    {
        /* text a manifest Description holds for this product, and the prefix of its installer file names */
        public const string m_strManifestProductDescription = "IXVEVO SolteDex Recovery Manager";
        /// <summary>
        /// CleanupOLUDownloadDirectory treats any file whose name without extension starts with
        /// this prefix as an installer and reads its version from the text after the last
        /// underscore.
        /// </summary>
        public const string m_strInstallerFilePrefix = "HP_Recovery_Manager_Installer";

        /// <summary>
        /// Returns true when the file is in the download directory afterwards, including when it
        /// already existed and overwrite was off; on false, strError holds text to show the user.
        /// </summary>
        public static bool PullFileToTheDownloadDirectory( NorlaTor.EVLATRORegistry.RecoveryManagerOLUSourceType eUpdateSource, /* IXVEVO Support, User, Network */
                                                           string strDownloadDir,                                         /* destination directory where the content will be saved */                                        
                                                           string strFileName,                                            /* name of the file to get */                                  
                                                           bool   bOverWriteIfExists,                                     /* over write if the file already exists in the destination directory */
                                                           out string strError )                                    /* returns an error to show the user if the download failed */
        {
            // Cleared first so that any return path that sets no error leaves an empty string
            // rather than an unassigned out value.
            strError = "";

            /* check the input parameters */
            if (string.IsNullOrEmpty(strDownloadDir) || !Directory.Exists(strDownloadDir))
            {
                Common.LogMessage("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - failed, the download directory does not exist");
                strError = "NULL or empty download directory";
                return false;
            }
            if (string.IsNullOrEmpty(strFileName))
            {
                Common.LogMessage("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - failed, the input filename is empty or null");
                strError = "NULL or empty download filename";
                return false;
            }
            // Rejecting anything that is not a bare file name keeps Path.Combine below from
            // producing a path outside the download directory, such as one built from "..\x" or a
            // rooted name.
            if (!IsPlainFileName(strFileName))
            {
                Common.LogMessage("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - failed, the input filename is not a plain file name: " + strFileName);
                strError = "Invalid download filename";
                return false;
            }

            Common.LogMessage("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - enter:" +
                              "\r\n\tSource: " + eUpdateSource.ToString() +
                              "\r\n\tDownoadDir: " + strDownloadDir +
                              "\r\n\tFile: " + strFileName +
                              "\r\n\tOverwrite: " + bOverWriteIfExists.ToString());

            // The target path is the download directory plus the bare name, e.g. "C:\Dl" and
            // "Setup_1.2.exe" give "C:\Dl\Setup_1.2.exe"; the network-share branch copies to this
            // path.
            string strDownloadFilePath = Path.Combine(strDownloadDir, strFileName);
            // An existing file with overwrite off counts as success without contacting any source,
            // so a partial or stale file of that name is kept as it is.
            if (File.Exists(strDownloadFilePath) && bOverWriteIfExists == false)
            {
                Common.LogMessage("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - skipping - the file already exists in the downloads directory");
                return true;
            }

            // Stays false for a source value none of the three branches matches, and strError then
            // stays empty.
            Boolean bSuccess = false;
            try
            {
                // Get file from IXVEVO Website
                if (eUpdateSource == NorlaTor.EVLATRORegistry.RecoveryManagerOLUSourceType.eHPStoreVirtualOnline)
                {
                    string strUserName;
                    string strPassword;
                    string strFtpUrl = string.Empty;
                    // The site string from the registry is split by Common.GetFtpDetails into user
                    // name, password and URL; when that fails, the error text names the configured
                    // site string instead of attempting a download.
                    string strHPUpgradeFTPSite = RegistrySettings.GetOLUSource_HPUpgradeFTPSiteDetails();
                    if (Common.GetFtpDetails(strHPUpgradeFTPSite, out strUserName, out strPassword, out strFtpUrl))
                    {
                        // DownloadFile lists the remote folder and downloads only an entry whose
                        // name matches exactly, so a missing remote file comes back as false here.
                        bSuccess = APIOnlineUpgrades.DownloadFile(strFtpUrl, strDownloadDir, strUserName, strPassword, strFileName, strDownloadFilePath);
                        if (!bSuccess)
                        {
                            Common.LogMessage("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - failed to download file: " + strFileName + " from the ftp site: " + strFtpUrl);
                            strError = Common.GetResourceString("ErrorMsg_FailedToDownloadFile") + "\r\n" + strFileName;
                        }
                    }
                    else
                    {
                        Common.LogMessage("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - failed to find the IXVEVO Update FTP site configuration information");
                        strError = string.Format(Common.GetResourceString("ErrorMsg_HPSolteDexFTPDetailsNotConfigured"), strHPUpgradeFTPSite);
                    }
                }
                
                // Get File from User FTP site
                else if (eUpdateSource == NorlaTor.EVLATRORegistry.RecoveryManagerOLUSourceType.eOtherFTP)
                {
                    string strUserName;
                    string strPassword;
                    string strFtpURL = string.Empty;
                    string strUserFTPSite = RegistrySettings.GetOLUSource_UserFTPSiteDetails();
                    if(Common.GetFtpDetails(strUserFTPSite, out strUserName, out strPassword, out strFtpURL))
                    {
                        bSuccess = APIOnlineUpgrades.DownloadFile(strFtpURL, strDownloadDir, strUserName, strPassword, strFileName, strDownloadFilePath);
                        if (!bSuccess)
                        {
                            Common.LogMessage("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - failed to download file: " + strFileName + " from the ftp site: " + strFtpURL);
                            strError = Common.GetResourceString("ErrorMsg_FailedToDownloadFile") + "\r\n" + strFileName;
                        }
                    }
                    else
                    {
                        Common.LogMessage("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - failed to find the Internal Update FTP site configuration information");
                        strError = string.Format(Common.GetResourceString("ErrorMsg_UnableFetchFtpDetails"), strUserFTPSite);
                    }
                }

                // Get File from Network shared path
                else if (eUpdateSource == NorlaTor.EVLATRORegistry.RecoveryManagerOLUSourceType.eNetworkShare)
                {
                    try
                    {
                        // The share path comes from the registry at call time, so a change to that
                        // setting takes effect on the next pull.
                        string strNetworkSharedPath = RegistrySettings.GetOLUSource_NetworkSharedPath();
                        string strNetworkFileName = Path.Combine(strNetworkSharedPath, strFileName);
                        // Overwrite is always true for the copy; by this point the file is either
                        // absent or overwrite was requested, because the early return above
                        // handles the other case.
                        File.Copy(strNetworkFileName, strDownloadFilePath, true);
                        if (File.Exists(strDownloadFilePath))
                        {
                            bSuccess = true;
                        }
                        else
                        {
                            Common.LogMessage("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - failed to download file: " + strFileName + " from the network share: " + strNetworkSharedPath);
                            strError = Common.GetResourceString("ErrorMsg_FailedToDownloadFile") + "\r\n" + strFileName;
                        }
                    }
                    catch (Exception e)
                    {
                        Common.LogError("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - failed to copy file: " + strFileName + " from network share",e);
                        strError = "Failed to copy file from network share\r\n" + e.Message;
                        bSuccess = false;
                    }
                }

                // Both outcomes are written through LogError, so success and failure end up in the
                // same log stream.
                if (bSuccess)
                {
                    Common.LogError("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - successfully downloaded file");
                }
                else
                {
                    Common.LogError("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - failed to downloaded file");
                }

            }
            catch (Exception e)
            {
                // Catches anything the branches let through, such as registry or FTP helper
                // exceptions, and turns it into a false result with the exception text in
                // strError.
                Common.LogError("RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - unexpected exception", e);
                strError = "RecoveryManagerOLUSupport::PullFileToTheDownloadDirectory - unexpected exception\r\n" + e.Message;
                bSuccess = false;
            }


            return bSuccess;
        }

        /* check the upgrades.xml file for any HPStorageworks recovery manager installers */
        public static bool GetAvailableInstallerVersionsFromUpgradesXmlFile(string strUpgradeXmlFilePath, out List<FileDetailOnlineUpgrade> installerFileList, out string strError)
        {
            // Reads the manifest and returns true with a possibly empty list when parsing
            // succeeds; it returns false only for a missing path, a missing file or an exception
            // thrown inside the parsing block.
            Common.LogMessage("RecoveryManagerOLUSupport::GetAvailableInstallerVersionsFromUpgradesXmlFile - enter xml upgrade file: " + strUpgradeXmlFilePath);
            strError = "";
            installerFileList = new List<FileDetailOnlineUpgrade>();

            if (string.IsNullOrEmpty(strUpgradeXmlFilePath))
            {
                Common.LogMessage("RecoveryManagerOLUSupport::GetAvailableInstallerVersionsFromUpgradesXmlFile - failed, the input xml file is null or empty");
                strError = "NULL or empty path to upgrades.xml file";
                return false;
            }

            if (!File.Exists(strUpgradeXmlFilePath))
            {
                Common.LogMessage("RecoveryManagerOLUSupport::GetAvailableInstallerVersionsFromUpgradesXmlFile - failed, the input xml file does not exist");
                strError = "Cannot find the upgrades.xml file: " + strUpgradeXmlFilePath;
                return false;
            }

            string strCurrentVersion = "";
            NorlaTor.EVLATRORegistry.RecoveryManager_GetInstalledVersion(out strCurrentVersion);
            System.Version pVerCurrent = new System.Version(strCurrentVersion);
            string strDownloadDir = RegistrySettings.GetOLUDownloadDirectory();

            /* parse the upgrade xml file */ 
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, the loader does not fetch external resources referenced by the
                // manifest, such as a DTD or external entities.
                xmldoc.XmlResolver = null;
                xmldoc.Load(strUpgradeXmlFilePath);
                // Only Description elements under /Packages/NonNSMPackages/NonNSM are examined;
                // the product is found by substring, so a description that contains the product
                // text plus more still matches.
                XmlNodeList nodes = xmldoc.SelectNodes("/Packages/NonNSMPackages/NonNSM/Description");
                foreach (XmlNode node in nodes)
                {
                    /* check the node */
                    if (node.InnerText.Contains(m_strManifestProductDescription))
                    {
                        string strVersion = string.Empty;
                        string strFilename = string.Empty;
                        string strMD5 = string.Empty;
                       
                        // The Version, Filename and MD5 values are siblings of the matching
                        // Description, so the loop walks the parent NonNSM element's children in
                        // document order.
                        XmlNode installerNode = node.ParentNode;
                        foreach (XmlNode child in installerNode.ChildNodes)
                        {
                            if (child.Name == "Version")
                                strVersion = child.InnerText;
                            if (child.Name == "Filename")
                                strFilename = child.InnerText;
                            if (child.Name == "MD5")
                                strMD5 = child.InnerText;

                            // This runs after each child, so the entry is handled once all three
                            // values have been seen, in any order; an element missing any one of
                            // them adds nothing.
                            if (!string.IsNullOrEmpty(strVersion) && !string.IsNullOrEmpty(strFilename) && !string.IsNullOrEmpty(strMD5))
                            {
                                // The file name from the manifest is later joined to the download
                                // directory and to the remote URL, so a name with path characters
                                // drops the whole entry.
                                if (!IsPlainFileName(strFilename))
                                {
                                    Common.LogMessage("RecoveryManagerOLUSupport::GetAvailableInstallerVersionsFromUpgradesXmlFile - skipping installer with invalid file name: " + strFilename);
                                    // Break ends the child walk for this NonNSM element, so a
                                    // rejected name is not retried with later siblings.
                                    break;
                                }
                                System.Version pVerInstaller = new System.Version(strVersion);
                                if (NorlaTor.EVLATRORegistry.RecoveryMgr_GetOLUShowAllVersions() || pVerInstaller > pVerCurrent)
                                {
                                    string strDownloadedInstallerFilePath = Path.Combine(strDownloadDir, strFilename);
                                    /* save info */
                                    OLUInstallerDownloadStatus eStatus = GetOLUInstallerDownloadStatus(strDownloadedInstallerFilePath);
                                    installerFileList.Add(new FileDetailOnlineUpgrade(pVerInstaller, eStatus, strFilename, strMD5));
                                }
                                // Each NonNSM element yields at most one entry, because the walk
                                // stops as soon as all three values are present.
                                break;
                            }

                        }
                    }

                }
            }
            catch (Exception e)
            {
                Common.LogError("RecoveryManagerOLUSupport::GetAvailableInstallerVersionsFromUpgradesXmlFile - exception", e);
                strError = "RecoveryManagerOLUSupport::GetAvailableInstallerVersionsFromUpgradesXmlFile - unexpected exception\r\n" + e.Message;
                return false;
            }


            return true;
        }

        /// <summary>
        /// A plain name is non-empty, has none of the platform's invalid file name characters, and
        /// is not "." or ".."; on Windows that set includes '\', '/' and ':', so rooted or nested
        /// names fail.
        /// </summary>
        private static bool IsPlainFileName(string strName)
        {
            return !string.IsNullOrEmpty(strName) &&
                   strName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 &&
                   strName != "." && strName != "..";
        }

        /// <summary>
        /// Status is based on existence alone: a file of the right name counts as ready to install
        /// whatever its size or contents.
        /// </summary>
        public static OLUInstallerDownloadStatus GetOLUInstallerDownloadStatus(string strInstallerFilePath)
        {
            /* if the file does not exists, it needs to be downloaded */
            if (!File.Exists(strInstallerFilePath))
            {
                return OLUInstallerDownloadStatus.OnWeb;
            }
            return OLUInstallerDownloadStatus.ReadyToInstall;
        }

        /// <summary>
        /// Returns "?" for a value that matches neither status; the other two texts come from the
        /// resource table.
        /// </summary>
        public static string ToString(OLUInstallerDownloadStatus eStatus)
        {
            string strStatus = "?";
            if (eStatus == OLUInstallerDownloadStatus.OnWeb)
                strStatus = Common.GetResourceString("DownloadStatus_OnWeb");
            else if(eStatus == OLUInstallerDownloadStatus.ReadyToInstall)
                strStatus = Common.GetResourceString("DownloadStatus_ReadyToInstall");
            
            return strStatus;
        }

        /// <summary>
        /// Returns silently on an empty or missing directory, an empty version, or a version string
        /// that System.Version cannot parse, so a caller with bad input gets no error.
        /// </summary>
        public static void CleanupOLUDownloadDirectory(string strDownloadDir, string strCurrentVersion)
        {
            /* check if this parameters are valid */
            if(string.IsNullOrEmpty(strDownloadDir) || !Directory.Exists(strDownloadDir))return;
            if(string.IsNullOrEmpty(strCurrentVersion)) return;

            // TryParse keeps text such as "abc" from throwing here; only parsed versions reach the
            // overload that deletes files.
            System.Version pVersion;
            if (!System.Version.TryParse(strCurrentVersion, out pVersion)) return;
            CleanupOLUDownloadDirectory(strDownloadDir,pVersion);
        }

        /// <summary>
        /// Removes installer files older than the installed version, but only when the show-all
        /// setting is off; with it on, the directory is left untouched.
        /// </summary>
        public static void CleanupOLUDownloadDirectory(string strDownloadDir, System.Version pVerCurrentlyInstalled)
        {
            /* check if this parameters are valid */
            if (string.IsNullOrEmpty(strDownloadDir) || !Directory.Exists(strDownloadDir)) return;
            if (pVerCurrentlyInstalled == null) return;

            /* get all the installer files in the download directory */
            string[] strFiles = Directory.GetFiles(strDownloadDir);
            // Every file in the top level of the directory is checked; subfolders are not
            // searched.
            foreach(string strFile in strFiles)
            {
                /* get file info */
                string strFilename = Path.GetFileNameWithoutExtension(strFile);
                if (strFilename.StartsWith(m_strInstallerFilePrefix))
                {
                    /* version info */
                    string strVersion = strFilename.Substring(strFilename.LastIndexOf("_") + 1, strFilename.Length - (strFilename.LastIndexOf("_") + 1));
                    System.Version pVerFile = new System.Version(strVersion);

                    /* check if this installer is lower then the installed version and we only want the latest version */
                    if(NorlaTor.EVLATRORegistry.RecoveryMgr_GetOLUShowAllVersions() == false)
                    {    
                        if (pVerCurrentlyInstalled > pVerFile)
                        {
                            try
                            {
                                Common.LogError("RecoveryMaangerAPI::CleanupOLUDownloadDirectory - deleting file: " + strFile);
                                File.Delete(strFile);
                            }
                            catch (Exception e)
                            {
                                Common.LogError("RecoveryMaangerAPI::CleanupOLUDownloadDirectory - failed to remove downlevel installer: " + strFile, e);
                            }
                        }
                    }
               }
            }
        }



    }


    /// <summary>
    /// This class is to read the details from FTP
    /// </summary>
    public class APIOnlineUpgrades
    {

        // browse the ftp directories
        static Regex m_UnixListingRegex = new Regex(@"^(?<dir>[-dl])(?<ownper>[-r][-w][-x])(?<groupper>[-r][-w][-x])(?<allper>[-r][-w][-x])\s+\d+\s+(?<owner>\S+)\s+(?<group>\S+)\s+(?<size>\d+)\s+(?<month>\w+)\s+(?<day>\d+)\s+(?<yearorhour>\d+):?(?<min>\d+)?\s+(?<name>\S+)", RegexOptions.IgnoreCase);
        /// <summary>
        /// In DOS-style lines the &lt;dir&gt; marker is optional and the name group takes the rest
        /// of the line, while in Unix-style lines above the first character ('d', 'l' or '-') marks
        /// the entry type and the name stops at the first whitespace.
        /// </summary>
        static Regex m_DosListingRegex = new Regex(@"^(?<month>\d{1,2})-(?<day>\d{1,2})-(?<year>\d{1,2})\s+(?<hour>\d{1,2}):(?<minutes>\d{1,2})(?<ampm>am|pm)\s+(?<dir>[<]dir[>])?\s+(?<size>\d+)?\s+(?<name>.*)$", RegexOptions.IgnoreCase);  // example - 06-09-09  04:31PM

        /// <summary>
        /// Returns the list of Directories or files in the given directory
        /// </summary>
        /// <param name="FtpPath"></param>
        /// <param name="Username"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static List<FtpFileInfo> ListDirectory(string FtpPath, string Username, string Password)
        {
            // The user name must be non-empty, but the password only needs to be non-null, so an
            // empty password is allowed.
            if (string.IsNullOrEmpty(FtpPath) || string.IsNullOrEmpty(Username) || (Password == null))
            {
                throw new Exception(Common.GetResourceString("ErrorMsg_IncorrectFtpDetails"));
            }

            // validate the FTP URL
            string strFTPString = FtpPath;
            if (!strFTPString.ToLower().StartsWith("ftp://"))
            {
                strFTPString = "ftp://" + strFTPString;
            }
            // A local named Uri shadows the type; C# still resolves Uri.TryCreate and
            // Uri.UriSchemeFtp to the type's static members, while Uri.Scheme reads this instance.
            Uri Uri = null;
            if (!Uri.TryCreate(strFTPString, UriKind.RelativeOrAbsolute, out Uri))
            {
                throw new Exception(Common.GetResourceString("ErrorMsg_FtpPathInvalid"));
            }
            if (Uri.Scheme != Uri.UriSchemeFtp)
            {
                throw new Exception(Common.GetResourceString("ErrorMsg_FtpPathInvalid"));
            }

            WebResponse Response = null;
            // The scheme check above guarantees an ftp URI, so WebRequest.Create returns an
            // FtpWebRequest and the cast holds.
            FtpWebRequest Request = (FtpWebRequest)WebRequest.Create(Uri);
            Request.Proxy = null; //No Proxy
            Request.KeepAlive = false; //No need to keep alive the connection
            Request.Credentials = new System.Net.NetworkCredential(Username, Password);
            Request.Method = WebRequestMethods.Ftp.ListDirectoryDetails; // Browse a Directory
            Response = null;
            try
            {
                Response = Request.GetResponse();
            }
            catch (WebException e)
            {
                throw new Exception(String.Format(Common.GetResourceString("ErrorMsg_InvalidHeaderResponse"), FtpPath) + e.Message);
            }

            // Created after GetResponse succeeds, so the finally block below only runs once both
            // the reader and the response exist.
            StreamReader Reader = new StreamReader(Response.GetResponseStream());

            List<FtpFileInfo> list = new List<FtpFileInfo>();
            try
            {
                string strLine = null;
                Match match = null;
                FtpFileInfo FtpObj = null;
                // Each listing line is tried against the Unix pattern first, then the DOS pattern.
                while ((strLine = Reader.ReadLine()) != null)
                {
                    match = null;
                    FtpObj = new FtpFileInfo();
                    // Assigning match inside the condition lets the branch body read the groups of
                    // whichever pattern matched.
                    if ((match = m_UnixListingRegex.Match(strLine)).Success)
                    {
                        FtpObj.Name = match.Groups["name"].Value;                                               // File Name
                        // Only 'd' marks a directory, so symbolic links ('l') and plain files
                        // ('-') are both reported as files.
                        FtpObj.IsDirectory = match.Groups["dir"].Value.Equals("d", StringComparison.InvariantCultureIgnoreCase);     // IsDirectory
                    }
                    else if ((match = m_DosListingRegex.Match(strLine)).Success)
                    {
                        FtpObj.Name = match.Groups["name"].Value;                                               // File Name
                        // The dir group is empty when the <DIR> marker is absent, which makes the
                        // entry a file.
                        if (match.Groups["dir"].Value.Equals("<dir>", StringComparison.InvariantCultureIgnoreCase))
                            FtpObj.IsDirectory = true;
                        else
                            FtpObj.IsDirectory = false;
                    }
                    else
                    {
                        // Lines that fit neither format, such as a "total" header, are dropped
                        // without an entry.
                        continue;
                    }

                    // Add the directory / file in the list
                    list.Add(FtpObj);
                }
            }
            finally
            {
                // close the connection
                Reader.Close();
                // Closing the response ends the control connection; KeepAlive is false, so it is
                // not reused for a later request.
                Response.Close();
            }

            // returns the entries
            return list;
        }

        /// <summary>
        /// This function returns true if we have successfully validated a connection to an FTP site with the given username and password.
        /// </summary>
        /// <param name="ftp"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        /// <exception cref="Exception">
        /// We throw an exception listing the error and failure code if we cannot establish an FTP connection with the given credentials.
        /// </exception>
        public static bool CheckFtpConnection(string ftp, string username, string password)
        {
            // validate the FTP URL
            string strFTPString = ftp;
            if (!strFTPString.ToLower().StartsWith("ftp://"))
            {
                strFTPString = "ftp://" + strFTPString;
            }
            Uri Uri = null;
            if (!Uri.TryCreate(strFTPString, UriKind.RelativeOrAbsolute, out Uri))
            {
                throw new Exception(Common.GetResourceString("ErrorMsg_FtpPathInvalid"));
            }
            if (Uri.Scheme != Uri.UriSchemeFtp)
            {
                throw new Exception(Common.GetResourceString("ErrorMsg_FtpPathInvalid"));
            }

            // Sends the same directory-listing request as ListDirectory but never reads the reply;
            // getting a response at all is the check.
            FtpWebRequest Request = (FtpWebRequest)WebRequest.Create(Uri);
            Request.Proxy = null; //No Proxy
            Request.KeepAlive = false; //No need to keep alive the connection
            Request.Credentials = new System.Net.NetworkCredential(username, password);
            Request.Method = WebRequestMethods.Ftp.ListDirectoryDetails; // Browse a Directory
            WebResponse Response = null;
            try
            {
                Response = Request.GetResponse();
            }
            catch (WebException e)
            {
                throw new Exception(Common.GetResourceString("ErrorMsg_InvalidFTPConnection") + e.Message);
            }

            // The method either returns true or throws, so callers must catch the exception to
            // learn that the connection failed.
            if (Response != null)
                Response.Close();

            return true;
        }

        /// <summary>
        /// Download a file from FTP
        /// </summary>
        /// <param name="strFtpURL">example: ftp://203.0.113.7/relativebrickpath</param>
        /// <param name="strUsername">FTP username</param>
        /// <param name="strPassword">FTP password</param>
        /// <param name="strFilename">The name of the file to fetch</param>
        /// <param name="strDestinationFilePath">Where to save the file (local machine)</param>
        /// <returns></returns>
        public static bool DownloadFile(string strFtpURL, string strDownloadDir, string strUsername, string strPassword, string strFilename, string strDestinationFilePath )
        {
            /* check input parameters */
            if(string.IsNullOrEmpty(strFtpURL) || string.IsNullOrEmpty(strUsername) || (strPassword == null)  || string.IsNullOrEmpty(strFilename))
            {
                Common.LogError("RecoveryManagerFtp::GetFileFtp - one or more inputs are invalid");
                return false;
            }
            // Same plain-name test as IsPlainFileName, repeated here because this class does not
            // share that private helper.
            if (strFilename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || strFilename == "." || strFilename == "..")
            {
                Common.LogError("RecoveryManagerFtp::GetFileFtp - the file name is not a plain file name: " + strFilename);
                return false;
            }

            Common.LogError("RecoveryManagerFtp::GetFileFtp - enter:" +
                            "\r\n\tFTP: " + strFtpURL +
                            "\r\n\tUsername: " + strUsername +
                            "\r\n\tPassword: " + "********" +
                            "\r\n\tSrc File Name: " + strFilename +
                            "\r\n\tTarget: " + strDestinationFilePath);

            /* make sure our destination directory exists */
            DirectoryInfo localTargetDir = new DirectoryInfo(strDownloadDir);
            // Creates the download directory if it is missing, so callers other than
            // PullFileToTheDownloadDirectory can pass a folder that does not yet exist.
            if (!localTargetDir.Exists)
            {
                try
                {
                    localTargetDir.Create();
                }
                catch (Exception e)
                {
                    Common.LogError("RecoveryManagerFtp::GetFileFtp - unable to create the download directory", e);
                    return false;
                }
            }

            /* walk the entries finding the one we want */
            List<FtpFileInfo> entries = null;
            try
            {
                // Any listing failure, including bad URL or credentials, is logged and turned into
                // false rather than thrown.
                entries = ListDirectory(strFtpURL, strUsername, strPassword);
            }
            catch (Exception e)
            {
                Common.LogError("RecoveryManagerFtp::GetFileFtp - failed to get file list from FTP site", e);
                return false;
            }

            /* find the entry we are searching for */
            foreach (FtpFileInfo entry in entries)
            {
                /* check if this is the file we want to download  */
                if (entry.IsDirectory == false && entry.Name.Equals(strFilename))
                {
                    /* valid the source URL */
                    string strFtpUrl = strFtpURL + "/" + entry.Name;
                    if (!strFtpUrl.ToLower().StartsWith("ftp://"))
                    {
                        strFtpUrl = "ftp://" + strFtpUrl;
                    }

                    /* make sure the source URL is in the correct form - otherwise the WebClient library will throw an exception */
                    Uri sourceFtp = null;
                    if (!Uri.TryCreate(strFtpUrl, UriKind.RelativeOrAbsolute, out sourceFtp))
                    {
                        Common.LogError("RecoveryManagerFtp::GetFileFtp - skipping entry (failed to create Uri): " + entry.ToString());
                        continue;
                    }
                    if (sourceFtp.Scheme != Uri.UriSchemeFtp)
                    {
                        Common.LogError("RecoveryManagerFtp::GetFileFtp - skipping entry (invalid scheme): " + entry.ToString());
                        continue;
                    }

                    /* build the destination file path */
                    strDestinationFilePath = Path.Combine(strDownloadDir, entry.Name);

                    /* retrieve this file */
                    WebClient request = new WebClient();
                    // The WebClient gets its own credentials because it opens a new connection
                    // separate from the listing request.
                    request.Credentials = new NetworkCredential(strUsername, strPassword);
                    try
                    {
                        Common.LogError("RecoveryManagerFtp::GetFileFtp - attempting to download file: " + entry.Name);
                        // The destination path is recomputed from the entry name just above; since
                        // the name equals strFilename, it matches the path the caller built.
                        request.DownloadFile(sourceFtp, strDestinationFilePath);
                    }
                    catch (WebException e)
                    {
                        Common.LogError("RecoveryManagerFtp::GetFileFtp - failed to download file: " + entry.ToString(), e);
                        return false;
                    }
                    catch(Exception e)
                    {
                        Common.LogError("RecoveryManagerFtp::GetFileFtp - failed to download file: " + entry.ToString(), e);
                        return false;
                    }

                    /* success */
                    return true;
                }
            }

            // Reached when no file entry has exactly that name; names are compared
            // case-sensitively, so "setup.exe" does not match "Setup.exe".
            return false;
        }          

    }



    /// <summary>
    /// One entry from an FTP directory listing: its name and whether the listing marked it as a
    /// directory.
    /// </summary>
    public class FtpFileInfo
    {
        public String Name;
        public Boolean IsDirectory;
        /// <summary>
        /// Returns the bare name, which is what the download log lines show when an entry is
        /// skipped or fails.
        /// </summary>
        public override String ToString()
        {
            return Name;
        }
    }



    /// <summary>
    /// We use this class to notify back the installer status to the Tray notification object so that the process can be kept alive.
    /// </summary>
	public class RecoveryMgrOLUToolTrayNotificationObject : MarshalByRefObject
	{
        /// <summary>
        /// Every field here is static while the accessors are instance methods, so all instances in
        /// the same application domain share one download flag, version and shutdown flag.
        /// </summary>
        public static bool m_bFileDownloaded = false;
        /// <summary>
        /// Sets the flag and stores the version together, so a reader that sees the flag set can
        /// then read the matching version.
        /// </summary>
        public void SetDownloadFlag(string strVersion)
        {
            m_bFileDownloaded = true;
            m_strAvailableVersion = strVersion;
        }
        public bool GetDownloadFlag()
        {
            return m_bFileDownloaded;
        }


        /// <summary>
        /// Keeps the last version passed to SetDownloadFlag; ResetDownloadFlag leaves it in place.
        /// </summary>
        public static string m_strAvailableVersion = "";
        public string GetDownloadVersion()
        {
            return m_strAvailableVersion;
        }

        /// <summary>
        /// Clears only the flag; GetDownloadVersion still returns the earlier version until the
        /// next SetDownloadFlag.
        /// </summary>
        public void ResetDownloadFlag()
        {
            m_bFileDownloaded = false;
        }

        /// <summary>
        /// Set once by SetShutdownFlag, and nothing in this class clears it again.
        /// </summary>
        public static bool m_bShutDownNotification = false;
        public void SetShutdownFlag()
        {
            m_bShutDownNotification = true;
        }
        public bool GetShutdownFlag()
        {
            return m_bShutDownNotification;
        }

    }



    // OnlineUpgrades

    public class FileDetailOnlineUpgrade : NotifyPropertyChanged
    {
        /// <summary>
        /// Holds one manifest entry; version, file name and MD5 are fixed after construction, and
        /// only the download status can change later.
        /// </summary>
        public FileDetailOnlineUpgrade(System.Version pVersion, OLUInstallerDownloadStatus eStatus, string strFileName , string md5Value)
        {
            m_eStatus = eStatus;
            m_pVersion = pVersion;
            m_strFileName = strFileName;
            m_strMD5 = md5Value;
        }

        System.Version m_pVersion;
        OLUInstallerDownloadStatus m_eStatus;
        string m_strFileName = string.Empty;

        public string Filename
        {
            get { return m_strFileName; }
        }
        public System.Version Version
        {
            get { return m_pVersion; }
        }
        public string VersionText
        {
            get 
            {
                
                if (m_pVersion != null)
                {
                    return m_pVersion.ToString();
                }
                return "0.0.0.0";
            }
        }

        string m_strMD5 = string.Empty;
        public string MD5
        {
            get { return m_strMD5; }
        }

        public string StatusText
        {
            get
            {
                return RecoveryManagerOLUSupport.ToString(m_eStatus);
            }
        }

        public OLUInstallerDownloadStatus Status
        {
            get { return m_eStatus; }
        }

        public void UpdateInstallerDownloadStatus(string strDownloadDir)
        {
            /* the only status we can change is the download status */
            string strFile = Path.Combine(strDownloadDir, m_strFileName);
            // Re-checks whether the file exists in the given directory, e.g. after a download, and
            // replaces the stored status with the result.
            m_eStatus = RecoveryManagerOLUSupport.GetOLUInstallerDownloadStatus(strFile);
            // Only the StatusText name is passed in the change notice, so views bound to Status
            // are not told about the new value.
            OnPropertyChanged("StatusText");
        }


    }
}
