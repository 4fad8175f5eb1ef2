/*
 * Static helpers shared across the tool: wildcard filters for snapshot and volume lists, building
 * and checking destination paths, queries and clean-up through WMI and diskpart, folder copies
 * through the shell, and reading event log entries, FTP addresses and MD5 sums. Most helpers catch
 * their own exceptions, log them through one shared logger and return a neutral value such as
 * false, null, 0 or an empty list. The logging helpers do nothing once the logger is null, and
 * OpenDebugLogFile must run before messages reach a file. Memory statistics go to a separate CSV
 * file whose folder is read from the registry once and cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using NorlaTor;

namespace FenvoLio
{
    public class Common
    {
        /// <summary>
        /// Managed layout for the shell file-operation call; field order and marshalling must match
        /// what shell32 expects, since the struct is passed by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.U4)]
            public uint wFunc;
            public IntPtr pFrom;
            public IntPtr pTo;
            public ushort fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT pObj);

        /// <summary>
        /// Single logger shared by every Log* helper below; the file only receives messages between
        /// OpenDebugLogFile and CloseDebugLogFile.
        /// </summary>
        private static CSLogger dbgLogger = new CSLogger();
        /// <summary>
        /// Joins list items in ListToString with no space after the comma.
        /// </summary>
        private const string m_Separator = ",";

        // Keep track of memory trracking information
        private static String m_MemoryTrackingLogDirectory = String.Empty;
        /// <summary>
        /// Set after the first read so the registry is consulted only once per process, even when
        /// it returns an empty folder.
        /// </summary>
        private static bool m_MemoryTrackingLoaded = false;
        /// <summary>
        /// Serialises LogMemoryStats so that concurrent callers do not interleave writes to the
        /// same CSV file.
        /// </summary>
        private static Object m_lockMemTrack = new Object();
        /// <summary>
        /// Created lazily on the first GetResourceString call and then reused.
        /// </summary>
        public static ResourceManager m_pFenvoLioResources = null;

        /// <summary>
        /// Looks up a localised string in four steps: an empty name gives "&lt;string table
        /// error&gt;", a manager that cannot be created gives "Error", otherwise the result comes
        /// from GetString, which gives null for an unknown name. An exception during lookup gives
        /// String.Empty.
        /// </summary>
        public static string GetResourceString(string pName)
        {
            string strResponse = "";

            if (string.IsNullOrEmpty(pName))
            {
                return "<string table error>";
            }

            try
            {
                if (m_pFenvoLioResources == null)
                {
                    try
                    {
                        m_pFenvoLioResources = new ResourceManager("FenvoLio.BelreVel", Assembly.GetExecutingAssembly());
                    }
                    catch (Exception x)
                    {
                        LogError("FenvoLio::Common - failed to load resource manager", x);
                    }
                }

                // Preset so that a failed manager creation above still yields a visible
                // placeholder instead of null.
                strResponse = "Error";
                if (m_pFenvoLioResources != null)
                {
                    strResponse = m_pFenvoLioResources.GetString(pName);
                }
                return strResponse;

            }
            catch (Exception x)
            {
                LogError("Failed to get resource string: " + pName, x);
            }

            return String.Empty;
        }

        /// <summary>
        /// convert the filter text to a regex pattern
        /// </summary>
        internal static string ConvertToRegexPattern(string text)
        {
            string pattern = String.Empty;
            try
            {
                if (String.IsNullOrEmpty(text))
                {
                    // An empty filter becomes a pattern that accepts every name.
                    pattern = "^.*$"; // matches all
                }
                else
                {
                    // Only ? and * are translated; every other character goes into the pattern
                    // unescaped and keeps any regex meaning it has. For example "vol?-*" becomes
                    // "^vol.-.*$", anchored so the whole name must match.
                    pattern = "^" + text.Replace("?", ".").Replace("*", ".*") + "$";
                }
            }
            catch (Exception x)
            {
                LogError(x);
            }
            return pattern;
        }

        /// <summary>
        /// returns whether text substring contains wild card characters, so that
        /// text need to be evaluated as a regex pattern.
        /// </summary>
        internal static bool IsFilterPattern(string text)
        {
            // An empty filter or any wildcard means the text must be treated as a pattern rather
            // than an exact name.
            if (String.IsNullOrEmpty(text))
                return true;

            if (text.IndexOf('*') != -1)
                return true;

            if (text.IndexOf('?') != -1)
                return true;

            return false;
        }

        /// <summary>
        /// filter snapshot 
        /// </summary>
        internal static bool FilterSnapshot(FenvoLio.API.SnapshotInfo si, XmlNode snap,
            string volume, string snapshot, FenvoLio.API.AppManagedType type,
            DateTime startDate, DateTime endDate)
        {
            // Returns true when the snapshot should be left out of the list and false when it
            // should be kept. Null inputs are logged and return false. Each test that fails exits
            // at once, so later tests never run for a rejected snapshot.
            try
            {
                if (si == null)
                {
                    Common.LogMessage("Common.FilterSnapshot - null si node");
                    return false;
                }

                if (snap == null)
                {
                    Common.LogMessage("Common.FilterSnapshot - null snap xml node");
                    return false;
                }

                // Volume and snapshot filters match the whole name with case ignored; an empty
                // filter skips that test.
                if (!String.IsNullOrEmpty(volume))
                {
                    // don't add 
                    if (!Regex.IsMatch(si.m_strVolumeName, Common.ConvertToRegexPattern(volume),
                        RegexOptions.IgnoreCase))
                        return true;
                }

                if (!String.IsNullOrEmpty(snapshot))
                {
                    // don't add 
                    if (!Regex.IsMatch(si.m_strSnapshotName, Common.ConvertToRegexPattern(snapshot),
                        RegexOptions.IgnoreCase))
                        return true;
                }

                // type? 
                if (type != FenvoLio.API.AppManagedType.All)
                {
                    // Managed keeps only application-managed snapshots, PIT keeps only the others,
                    // and All skips this test.
                    if ((type == FenvoLio.API.AppManagedType.Managed &&
                        (si.m_bIsAppManaged == false)) ||
                            ((type == FenvoLio.API.AppManagedType.PIT) &&
                                (si.m_bIsAppManaged == true)))
                        return true;
                }

                // date
                if (si.m_dtTimeCreated < startDate ||
                    si.m_dtTimeCreated > endDate)
                    return true;
            }
            catch (Exception x)
            {
                LogError(x);
            }
            return false;
        }

        /// <summary>
        /// Same convention as FilterSnapshot: true means the volume is filtered out. Only the name
        /// is tested; the XML node is not used.
        /// </summary>
        internal static bool FilterVolume(API.VolumeInfo vi, XmlNode vol, string volume)
        {
            try
            {
                if (!String.IsNullOrEmpty(volume))
                {
                    // don't add 
                    if (!Regex.IsMatch(vi.m_strVolumeName, Common.ConvertToRegexPattern(volume),
                        RegexOptions.IgnoreCase))
                        return true;
                }
            }
            catch (Exception x)
            {
                LogError(x);
            }
            return false;
        }

        /// <summary>
        /// Returns null for an empty or invalid destination; otherwise appends up to two masked
        /// subfolders and always ends with a backslash. folder2 is used only when folder1 is
        /// present. For example "D:\Out", "a:b", "c" gives "D:\Out\a_b\c\".
        /// </summary>
        internal static string BuildWindowsDestinationFolder(string destination, string folder1, string folder2)
        {
            if (!IsPathValid(destination))
                return null;

            string pathName = destination;

            try
            {
                if (!String.IsNullOrEmpty(folder1))
                {
                    pathName = Path.Combine(pathName, MaskInvalidPathChars(folder1));
                    if (!String.IsNullOrEmpty(folder2))
                        pathName = Path.Combine(pathName, MaskInvalidPathChars(folder2));
                }
            }
            catch (Exception x)
            {
                LogError(x);
            }
            // Ensure trailing "\" 
            if (pathName[pathName.Length - 1] != '\\')
                pathName = pathName + '\\';

            return pathName;
        }

        /// <summary>
        /// True when pPath is pFolder or lies inside it, ignoring case and trailing backslashes;
        /// for example C:\Mnt\Snap1\sub lies inside C:\Mnt\Snap1\, while C:\Mnt\Snap10 does not.
        /// </summary>
        public static bool IsPathInFolder(string pPath, string pFolder)
        {
            return (pPath.TrimEnd('\\') + "\\").StartsWith(pFolder.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsPathValid(string path)
        {
            if (String.IsNullOrEmpty(path))
                return false;

            try
            {
                // Only the characters invalid anywhere in a path are tested; characters invalid
                // just in file names, such as '*' or '?', pass this check.
                char[] invalidPathChars = Path.GetInvalidPathChars();
                foreach (char c in invalidPathChars)
                {
                    if (path.Contains(c))
                        return false;
                }
            }
            catch (Exception x)
            {
                LogError(x);
                return false;
            }

            return true;
        }

        internal static string MaskInvalidPathChars(string path)
        {
            // Turns a name into a single path segment by replacing separators, drive colons,
            // wildcards, quotes, angle brackets, pipes and apostrophes with '_'. For example
            // "x/y:z" becomes "x_y_z".
            string p = path;
            p = p.Replace('\\', '_');
            p = p.Replace('/', '_');
            p = p.Replace(':', '_');
            p = p.Replace('*', '_');
            p = p.Replace('?', '_');
            p = p.Replace('"', '_');
            p = p.Replace('<', '_');
            p = p.Replace('>', '_');
            p = p.Replace('|', '_');
            p = p.Replace('\'', '_');

            return p;
        }

        internal static string GetVolumeFileSystem(string mountVolume)
        {
            try
            {
                if (string.IsNullOrEmpty(mountVolume))
                    return null;

                // this is what I could come up with to map the mount name to a File system
                // I feel that there must be an easier way to do this.

                ManagementScope ms = new ManagementScope(@"\\.\ROOT\cimv2");
                // Enumerates every volume and matches the caller's text against DeviceID exactly,
                // so the argument must be in the same volume-GUID form that WMI reports.
                string query = "SELECT * FROM Win32_Volume";
                ObjectQuery oq = new ObjectQuery(query);
                ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, oq);
                ManagementObjectCollection moc = mos.Get();

                foreach (ManagementObject mo in moc)
                {
                    object o = mo.GetPropertyValue("DeviceID");
                    if (o != null && o.ToString().CompareTo(mountVolume) == 0)
                    {
                        o = mo.GetPropertyValue("FileSystem");
                        // A matching volume without a file system stops the search and falls
                        // through to the null result.
                        if (o == null)
                            break;
                        return o.ToString();
                    }
                }
            }
            catch (Exception x)
            {
                LogError(x);
            }

            return null;

        }

        /// <summary>
        /// given the volume group name and volume name, try to locate it in NTFS and
        /// remove it from iscsi target list.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="snapshot"></param>
        /// <returns></returns>
        internal static bool RemoveInactiveiSCSITarget(string group, string snapshot)
        {
            // Deletes every iSCSI target whose name ends in ":<group>:<anything>:<snapshot>" and
            // returns true if at least one was deleted. Empty arguments return false without
            // querying.
            if (String.IsNullOrEmpty(group) ||
                String.IsNullOrEmpty(snapshot))
                return false;

            bool success = false;

            try
            {
                ManagementScope ms = new ManagementScope(@"\\.\ROOT\wmi");
                string query = "SELECT * FROM MSIscsiInitiator_TargetClass";
                ObjectQuery oq = new ObjectQuery(query);
                ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, oq);
                ManagementObjectCollection moc = mos.Get();

                // Underscores in the snapshot name become hyphens to match target names. For
                // example group "MG1" and snapshot "snap_01" give "*:MG1:*:snap-01", which becomes
                // the regex "^.*:MG1:.*:snap-01$".
                string pattern = "*:" + group + ":*:" + snapshot.Replace('_', '-');

                foreach (ManagementObject mo in moc)
                {
                    string targetName = mo.GetPropertyValue("TargetName").ToString();
                    if (Regex.IsMatch(targetName, Common.ConvertToRegexPattern(pattern),
                        RegexOptions.IgnoreCase))
                    {
                        // success - this item has been removed.
                        mo.Delete();
                        success = true;
                    }
                }
            }
            catch (Exception x)
            {
                LogError(x);
            }
            return success;
        }

        /// <summary>
        /// based upon a known issue, if the user un-installed the snapshot
        /// server and needed to re-install he might get that mount points 
        /// are still defined.  This method removes them.
        /// </summary>
        public static void ScrubSnapshotsMountLocation()
        {
            // Writes a one-line diskpart script to a temporary file, runs it hidden, waits up to
            // five seconds, and always tries to delete the script afterwards.
            string tempFile = String.Empty;
            StreamWriter writer = null;
            bool success = false;
            try
            {
                // get the temp file
                tempFile = Path.GetTempFileName();
                writer = new StreamWriter(tempFile);
                writer.Write("automount scrub");
            }
            catch (Exception x)
            {
                LogError(x);
                success = false;
            }
            finally
            {
                if (writer != null)
                {
                    try
                    {
                        // then write the order.
                        writer.Flush();
                        writer.Close();
                        // The script counts as written only once it has been flushed and closed,
                        // because diskpart reads the file from disk.
                        success = true;
                    }
                    catch
                    {
                    }
                }
            }

            if (success)
            {
                try
                {
                    using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                    {
                        p.StartInfo.FileName = "diskpart.exe";
                        // The path is quoted because temporary paths may contain spaces.
                        p.StartInfo.Arguments = "/s \"" + tempFile + "\"";
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.CreateNoWindow = true;
                        p.StartInfo.RedirectStandardOutput = true;
                        p.Start();

                        // On timeout the process is left running and only a message is logged; the
                        // exit code is checked only when the process has ended.
                        if (p.WaitForExit(5000))  // wait 5 seconds
                        {
                            LogMessage("ScrubSnapshotsMountLocation - process finished successfully");
                            if (p.ExitCode != 0)
                                LogError("ScrubSnapshotsMountLocation - exit code not zero" + "\r\n" +
                                    p.StandardOutput.ReadToEnd());
                        }
                        else
                        {
                            LogMessage("ScrubSnapshotsMountLocation - process timed out");
                        }
                    }
                }
                catch (System.Exception x)
                {
                    LogError("ScrubSnapshotsMountLocation - exception starting process", x);
                }
            }

            // delete the temp file in all cases

            try
            {
                // If GetTempFileName failed, tempFile is still empty, File.Exists returns false
                // and nothing is deleted.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
            catch (Exception x)
            {
                LogError("ScrubSnapshotsMountLocation - failed to delete file", x);
            }
        }


        // LOGGING 

        /// <summary>
        /// open 
        /// </summary>
        public static void OpenDebugLogFile(NorlaTor.EVLATRORegistry.SupportLogsApp appType)
        {
            // Does nothing unless support logs are enabled for this application in the registry.
            if (NorlaTor.EVLATRORegistry.IsSupportLogsEnabled(appType))
            {
                if (dbgLogger != null)
                {
                    dbgLogger.OpenLog(appType);

                    {   // build Gauche name based upon the application name
                        string targetAppName = "";
                        string appName = NorlaTor.EVLATRORegistry.TranslateSupportLogsAppToBaseFileName(appType);
                        NorlaTor.EVLATRORegistry.CreateLogFilePath(appType, out targetAppName);

                        // 'cause the recovery manager is the base of BelreVel
                        // we don't need to log those calls.
                        if (appType != NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI)
                        {
                            // Appends "-Gauche" to every occurrence of the application's base file
                            // name in the log path, so the Gauche log sits beside the main log
                            // under a separate name.
                            targetAppName = targetAppName.Replace(appName, appName + "-Gauche");
                            Gauche.StartGaucheDebugLog(targetAppName);
                        }
                    }

                    // The size limit is applied after opening, from the value stored in the
                    // registry.
                    dbgLogger.SetMaxLogSize_MB(NorlaTor.EVLATRORegistry.RecoveryMgr_GetMaxSupportLogSize_MB());
                }
            }
        }

        public static void CloseDebugLogFile()
        {
            if (dbgLogger != null)
            {
                dbgLogger.CloseLog();
                // Stops the Gauche log as well, matching the start in OpenDebugLogFile.
                Gauche.StopGaucheDebugLog();
            }
        }

        public static bool IsDebugLogFileOpen()
        {
            if (dbgLogger == null)
                return false;

            return dbgLogger.IsLogOpen();
        }

        /// <summary>
        /// Joins items with a bare comma: ["a","b"] gives "a,b"; a null list gives "".
        /// </summary>
        public static string ListToString(List<string> pList)
        {
            string strResponse = "";
            if (pList == null)
            {
                return strResponse;
            }
            foreach (string strII in pList)
            {
                if (strResponse.Length > 0)
                {
                    strResponse = strResponse + Common.m_Separator;
                }
                strResponse = strResponse + strII;
            }
            return strResponse;
        }

        public static void LogMessage(string msg)
        {
            if (dbgLogger == null)
            {
                return;
            }
            dbgLogger.LogInfoMsg(msg);
        }
        public static void LogWarning(string msg)
        {
            if (dbgLogger == null)
            {
                return;
            }
            // Warnings go through the error channel, so they share the error level in the log.
            dbgLogger.LogErrorMsg(msg);
        }
        public static void LogError(string msg)
        {
            if (dbgLogger == null)
            {
                return;
            }
            dbgLogger.LogErrorMsg(msg);
        }
        public static void LogError(Exception x)
        {
            if (dbgLogger == null)
            {
                return;
            }
            dbgLogger.Log(x);
        }
        public static void LogError(string msg, Exception x)
        {
            if (dbgLogger == null)
            {
                return;
            }
            dbgLogger.Log(msg, x);
        }
        public static void LogMessage(Exception x)
        {
            if (dbgLogger == null)
            {
                return;
            }
            // Logs the exception exactly as LogError(Exception) does.
            dbgLogger.Log(x);
        }

        // Memory - Because as this is a long running app we need to see
        // if there is any weirdness with the working set and the paged
        // set. We also need to call this every time we call a function

        public static string GetMemoryLoggingDirectory()
        {
            // load once
            if (!m_MemoryTrackingLoaded)
                m_MemoryTrackingLogDirectory = RegistrySettings.GetMemoryLoggingDirectory();

            m_MemoryTrackingLoaded = true;
            return m_MemoryTrackingLogDirectory;
        }

        /// <summary>
        /// Appends one CSV row of memory counters for the current process, tagged with the caller's
        /// activity text. An empty configured folder turns this off. The file is named after the
        /// executable, for example "&lt;folder&gt;\App_memorylog.txt".
        /// </summary>
        public static void LogMemoryStats(string strActivity)
        {
            lock (m_lockMemTrack)
            {
                string folder = GetMemoryLoggingDirectory();

                if (string.IsNullOrEmpty(folder))
                    return;

                try
                {
                    // create directory as needed
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    string executable = Application.ExecutablePath;
                    string baseTarget = Path.GetFileNameWithoutExtension(executable);
                    string target = folder + @"\" + baseTarget + "_memorylog.txt";

                    StreamWriter file = null;
                    try
                    {
                        // file
                        if (!File.Exists(target))
                        {
                            file = new StreamWriter(target);
                            file.WriteLine("TimeStamp,Working Set,Peak Working Set," +
                                "Non paged System Memory Size,Paged Memory Size, Paged System Memory Size," +
                                "Peak Paged Memory Size, Peak Virtual Memory Size,Virtual Memory Size,Activity");
                        }
                        else
                        {
                            file = new StreamWriter(target, true);
                        }

                        // get the current process
                        Process p = Process.GetCurrentProcess();

                        StringBuilder sb = new StringBuilder();
                        // Row order must match the header: timestamp, eight byte counters, then
                        // the activity.
                        sb.Append(DateTime.Now);
                        sb.Append(",");
                        sb.Append(p.WorkingSet64);
                        sb.Append(",");
                        sb.Append(p.PeakWorkingSet64);
                        sb.Append(",");
                        sb.Append(p.NonpagedSystemMemorySize64);
                        sb.Append(",");
                        sb.Append(p.PagedMemorySize64);
                        sb.Append(",");
                        sb.Append(p.PagedSystemMemorySize64);
                        sb.Append(",");
                        sb.Append(p.PeakPagedMemorySize64);
                        sb.Append(",");
                        sb.Append(p.PeakVirtualMemorySize64);
                        sb.Append(",");
                        sb.Append(p.VirtualMemorySize64);
                        sb.Append(",");
                        sb.Append(strActivity);

                        file.WriteLine(sb);
                    }
                    catch (Exception x)
                    {
                        FenvoLio.Common.LogError("Writing to memory logging file", x);
                    }
                    finally
                    {
                        // Closed in finally so the file is released even when a write fails.
                        if (file != null) file.Close();
                    }
                }
                catch (Exception x)
                {
                    FenvoLio.Common.LogError("Memory tracking - outer scope", x);
                }
            }
        }

        /// <summary>
        /// Stores the new limit in the registry and also applies it to the open logger.
        /// </summary>
        public static void SetMaxLogSize_MB(int iVal)
        {
            NorlaTor.EVLATRORegistry.RecoveryMgr_SetMaxSupportLogSize_MB(iVal);
            dbgLogger.SetMaxLogSize_MB(iVal);
        }

        public static int GetMaxLogSize_MB()
        {
            return NorlaTor.EVLATRORegistry.RecoveryMgr_GetMaxSupportLogSize_MB();
        }

        /// <summary>
        /// Creates the destination if needed (returning -1 if that fails), then copies through the
        /// shell and returns its result, where 0 means success.
        /// </summary>
        public static int CopyDirectory(string strSrc, string strDest)
        {
            if (!Directory.Exists(strDest))
            {
                try
                {
                    Directory.CreateDirectory(strDest);
                }
                catch (Exception x)
                {
                    FenvoLio.Common.LogError("Common::CopyDirectory - failed to create target directory", x);
                    return -1;
                }
            }

            // The shell reads these as lists of names ended by an empty entry; the added '\0' plus
            // the terminator from StringToHGlobalUni give the required double null.
            string srcDir = strSrc + '\0';
            string destDir = strDest + '\0';

            SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();
            fileop.hwnd = IntPtr.Zero;
            // 2 is the shell's copy operation.
            fileop.wFunc = 2;
            fileop.pFrom = Marshal.StringToHGlobalUni(srcDir);
            fileop.pTo = Marshal.StringToHGlobalUni(destDir);
            fileop.fFlags = (ushort)(0x0001 /*FOF_MULTIDESTFILES*/ | 0x0004 /*FOF_SILENT*/ | 0x0010 /*FOF_NOCONFIRMATION*/
                                    | 0x0200 /*FOF_NOCONFIRMMKDIR*/ | 0x0400 /*FOF_NOERRORUI*/);
            fileop.fAnyOperationsAborted = false;
            fileop.hNameMappings = IntPtr.Zero;
            fileop.lpszProgressTitle = null;

            int retVal = SHFileOperation(ref fileop);
            Marshal.FreeHGlobal(fileop.pFrom);
            Marshal.FreeHGlobal(fileop.pTo);
            return retVal;
        }

        /// <summary>
        /// A missing file counts as deleted and returns true; an empty path returns false.
        /// </summary>
        public static bool DeleteFile(string strFilePath)
        {
            if (String.IsNullOrEmpty(strFilePath))
            {
                return false;
            }

            // if the file doesn't exist then succeed 
            if (!File.Exists(strFilePath))
            {
                return true;
            }

            bool bRet = false;
            try
            {
                File.Delete(strFilePath);
                // Success is judged by checking again that the file is gone.
                bRet = !File.Exists(strFilePath);
            }
            catch (Exception x)
            {
                FenvoLio.Common.LogError("Failed to delete file: " + strFilePath, x);
            }

            return bRet;
        }

        public static System.IO.DriveType GetPathDriveType(string path)
        {
            return EVLATROUtils.GetPathDriveType(path);
        }

        public static bool IsDriveTypeLocal(string drivePath)
        {
            return EVLATROUtils.IsDriveTypeLocal(drivePath);
        }

        public static bool IsDriveTypeNetwork(string drivePath)
        {
            return EVLATROUtils.IsDriveTypeNetwork(drivePath);
        }

        //Logic to calculate the size of source folder for UI Progress calculations...
        public static long GetSourceDirectoryOrFileSize(string path, bool isFolder)
        {
            try
            {
                // A folder's size is the sum of every file beneath it, including subfolders; any
                // error, such as a missing path or denied access, makes the whole result 0.
                if (isFolder)
                {
                    long size = 0;
                    string[] files = System.IO.Directory.GetFiles(path, "*.*", System.IO.SearchOption.AllDirectories);
                    //foreach of the file sizes.  

                    foreach (string name in files)
                    {
                        //get the file info 
                        //add it into the total size.  
                        System.IO.FileInfo file = new System.IO.FileInfo(name);
                        size += file.Length;
                    }

                    return size;
                }
                else
                {
                    System.IO.FileInfo file = new System.IO.FileInfo(path);
                    return file.Length;
                }
                
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return 0;
        }

        /// <summary>
        /// Collects Application log entries from three fixed sources on the local machine, newest
        /// first.
        /// </summary>
        public static List<EventLogEntry> GetAllWindowsEventsForRecoveryManager()
        {
            List<EventLogEntry> allEntryList = new List<EventLogEntry>();
            string logSource = "Application";

            try
            {
                string currentHostName = System.Environment.MachineName;

                EventLog appLog = new EventLog(logSource, currentHostName);
                for (int entryIndex = 0; entryIndex < appLog.Entries.Count; entryIndex++)
                {
                    EventLogEntry entry = appLog.Entries[entryIndex];
                    string tempEventLogSource = entry.Source;

                    if(tempEventLogSource.Equals("IXVEVO StoreVirtual Snapshot Automount") ||
                        tempEventLogSource.Equals("IXVEVO StoreVirtual Recovery Manager Online Upgrade") ||
                        tempEventLogSource.Equals("IXVEVO StoreVirtual Recovery Manager Online Upgrade Notification")
                        )
                    {
                        allEntryList.Add(entry);
                    }
                }

                // Entries are read oldest first, so reversing puts the newest at the front. If an
                // exception occurs, the entries gathered so far are returned in their original
                // order.
                allEntryList.Reverse();
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return allEntryList;
        }

        public static bool GetFtpDetails(string fullurl, out string username, out string password, out string ftp)
        {
            username = string.Empty;
            password = string.Empty;
            ftp = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(fullurl))
                {
                    int length = fullurl.Length;
                    string correcturl = fullurl.Substring(6, length - 6);
                    // With no ':' or '@', IndexOf returns -1 and Substring throws, so the catch
                    // below returns false.
                    username = correcturl.Substring(0, correcturl.IndexOf(":"));

                    length = correcturl.Length;
                    correcturl = correcturl.Substring(username.Length + 1, length - (username.Length + 1));
                    password = correcturl.Substring(0, correcturl.LastIndexOf("@"));

                    correcturl = correcturl.Substring(password.Length + 1);
                    ftp = "ftp://" + correcturl;

                    return true;
                }
            }
            catch (Exception ex)
            {
                // The address is masked in the log so that credentials are not written out.
                LogError(String.Format(Common.GetResourceString("ErrorMsg_UnableFetchFtpDetails"), "ftp://***"), ex);
            }

            return false;
        }

        /// <summary>
        /// Hashes the file with MD5 and compares the hex digest with the expected value, ignoring
        /// case. A missing or unreadable file returns false.
        /// </summary>
        public static bool CompareMd5(string filename, string targetMD5)
        {
            try
            {
                string fileMD5 = string.Empty;
                using (MD5 md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(filename))
                    {
                        fileMD5 = BitConverter.ToString(md5.ComputeHash(stream))
                                                .Replace("-", string.Empty)
                                                .ToLower();
                    }

                }

                if (fileMD5.Equals(targetMD5, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }


            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return false;
        }

    } // class Common
} // namespace
