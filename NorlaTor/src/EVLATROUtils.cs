/*
 * Static helpers shared by every part: ';'-separated list conversion, number, hex and IPv4
 * address checks, user, password and management group name checks, drive type and free space of
 * a path, Windows service and process checks, service start and stop, and administrator,
 * cluster and domain checks. A check that cannot be made (no such service, drive or WMI) answers
 * false, Unknown or the input unchanged rather than throwing, except GetAvailableFreeSpace, whose
 * caller handles the exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Security.Principal;
using System.Collections.Generic;

namespace NorlaTor
{
    public static class EVLATROUtils
    {
        // Seconds StartService and StopService wait for the service to reach the new state.
        private const int m_iServiceWaitTimeoutInSeconds = 30;

        /// <summary>
        /// Splits a list stored as text; empty text gives an empty list.
        /// </summary>
        public static List<string> StringToList(string strList, char cSeparator)
        {
            if (String.IsNullOrEmpty(strList))
            {
                return new List<string>();
            }
            return strList.Split(cSeparator).ToList();
        }

        /// <summary>
        /// Joins a list into text with the separator, the reverse of StringToList.
        /// </summary>
        public static string ListToString(List<string> pList, char cSeparator)
        {
            return String.Join(cSeparator.ToString(), pList);
        }

        /// <summary>
        /// True for one dotted IPv4 address ("10.0.0.1") or a ';'-separated list of them, as the
        /// credential cache stores a group's node addresses; anything else, null or empty is false.
        /// </summary>
        public static bool IsIPAddress(string strAddress)
        {
            if (String.IsNullOrEmpty(strAddress))
            {
                return false;
            }
            foreach (string strOne in strAddress.Split(';'))
            {
                IPAddress pAddr;
                // IPAddress.TryParse also takes short forms such as "10.1", so four parts are required.
                if (strOne.Split('.').Length != 4 || !strOne.All(c => c == '.' || (c >= '0' && c <= '9')) ||
                    !IPAddress.TryParse(strOne, out pAddr) || pAddr.AddressFamily != AddressFamily.InterNetwork)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A user name must hold at least one non-blank character.
        /// </summary>
        public static bool IsValidUserName(string strUserName)
        {
            return !String.IsNullOrWhiteSpace(strUserName);
        }

        /// <summary>
        /// A password must not be empty; blanks are allowed in it.
        /// </summary>
        public static bool IsValidPassword(string strPassword)
        {
            return !String.IsNullOrEmpty(strPassword);
        }

        /// <summary>
        /// A management group name must hold at least one non-blank character.
        /// </summary>
        public static bool IsValidManagementGroupName(string strName)
        {
            return !String.IsNullOrWhiteSpace(strName);
        }

        /// <summary>
        /// True for hex digits with or without a "0x" prefix, for example "80001013" or "0x1F".
        /// </summary>
        public static bool IsAHexNumber(string strValue)
        {
            string strDigits = StripHexPrefix(strValue);
            return !String.IsNullOrEmpty(strDigits) && strDigits.All(Uri.IsHexDigit);
        }

        /// <summary>
        /// Converts hex text (optional "0x" prefix) into uiValue; false leaves uiValue unchanged.
        /// </summary>
        public static bool HexToUInt32(string strValue, ref uint uiValue)
        {
            uint uiResult;
            if (UInt32.TryParse(StripHexPrefix(strValue), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uiResult))
            {
                uiValue = uiResult;
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for decimal digits only, without sign or blanks.
        /// </summary>
        public static bool IsANumber(string strValue)
        {
            return !String.IsNullOrEmpty(strValue) && strValue.All(c => c >= '0' && c <= '9');
        }

        private static string StripHexPrefix(string strValue)
        {
            if (strValue != null && strValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return strValue.Substring(2);
            }
            return strValue;
        }

        /// <summary>
        /// Drive type of the drive holding the path; a UNC path is Network, and a path whose drive
        /// cannot be read is Unknown.
        /// </summary>
        public static DriveType GetPathDriveType(string strPath)
        {
            try
            {
                if (strPath.StartsWith(@"\\"))
                {
                    return DriveType.Network;
                }
                return new DriveInfo(Path.GetPathRoot(strPath)).DriveType;
            }
            catch (System.Exception) { }
            return DriveType.Unknown;
        }

        public static bool IsDriveTypeLocal(string strPath)
        {
            return GetPathDriveType(strPath) == DriveType.Fixed;
        }

        public static bool IsDriveTypeNetwork(string strPath)
        {
            return GetPathDriveType(strPath) == DriveType.Network;
        }

        /// <summary>
        /// Bytes free for the current user on the drive holding the path; throws when the drive
        /// cannot be read.
        /// </summary>
        public static long GetAvailableFreeSpace(string strPath)
        {
            return new DriveInfo(Path.GetPathRoot(strPath)).AvailableFreeSpace;
        }

        /// <summary>
        /// Turns a path on a mapped network drive ("Z:\dir") into its UNC form
        /// ("\\server\share\dir") from the drive's provider name; any other path, or one whose
        /// mapping cannot be read, is returned unchanged.
        /// </summary>
        public static string GetUNCPath(string strPath)
        {
            try
            {
                string strDrive = Path.GetPathRoot(strPath).TrimEnd('\\');
                using (ManagementObject pDisk = new ManagementObject("Win32_LogicalDisk.DeviceID='" + strDrive + "'"))
                {
                    string strProvider = pDisk["ProviderName"] as string;
                    if (!String.IsNullOrEmpty(strProvider))
                    {
                        return strProvider.TrimEnd('\\') + strPath.Substring(strDrive.Length);
                    }
                }
            }
            catch (System.Exception) { }
            return strPath;
        }

        /// <summary>
        /// True when this computer is joined to a domain; false when it is not or WMI cannot tell.
        /// </summary>
        public static bool IsInDomain()
        {
            try
            {
                using (ManagementObjectSearcher pSearcher = new ManagementObjectSearcher("SELECT PartOfDomain FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementBaseObject pSystem in pSearcher.Get())
                    {
                        return (bool)pSystem["PartOfDomain"];
                    }
                }
            }
            catch (System.Exception) { }
            return false;
        }

        /// <summary>
        /// True when the current Windows user is in the Administrators role.
        /// </summary>
        public static bool IsAdministrator()
        {
            try
            {
                return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (System.Exception) { }
            return false;
        }

        /// <summary>
        /// True when the named service exists and is running; false otherwise.
        /// </summary>
        public static bool IsServiceRunning(string strServiceName)
        {
            try
            {
                using (ServiceController pService = new ServiceController(strServiceName))
                {
                    return pService.Status == ServiceControllerStatus.Running;
                }
            }
            catch (System.Exception) { }
            return false;
        }

        /// <summary>
        /// True when the named service exists and its start type (the Start value of its
        /// services key) is Disabled; read from the registry, which Mono's ServiceController lacks.
        /// </summary>
        public static bool IsServiceDisabled(string strServiceName)
        {
            return EVLATRORegistry.GetRegistryInt(EVLATRORegistry.m_strServicesKeyRoot + strServiceName, "Start", 0) == (int)ServiceStartMode.Disabled;
        }

        /// <summary>
        /// Starts the named service and waits for it to run; true once it runs.
        /// </summary>
        public static bool StartService(string strServiceName)
        {
            try
            {
                using (ServiceController pService = new ServiceController(strServiceName))
                {
                    if (pService.Status != ServiceControllerStatus.Running)
                    {
                        pService.Start();
                        pService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(m_iServiceWaitTimeoutInSeconds));
                    }
                    return true;
                }
            }
            catch (System.Exception) { }
            return false;
        }

        /// <summary>
        /// Stops the named service and waits for it to stop; true once it is stopped.
        /// </summary>
        public static bool StopService(string strServiceName)
        {
            try
            {
                using (ServiceController pService = new ServiceController(strServiceName))
                {
                    if (pService.Status != ServiceControllerStatus.Stopped)
                    {
                        pService.Stop();
                        pService.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(m_iServiceWaitTimeoutInSeconds));
                    }
                    return true;
                }
            }
            catch (System.Exception) { }
            return false;
        }

        public static bool IsMicrosoft_iSCSI_ServiceRunning()
        {
            return IsServiceRunning(EVLATRORegistry.m_strServiceName_MicrosoftiSCSIService);
        }

        public static bool IsRecoveryManagerAutoMountServiceRunning()
        {
            return IsServiceRunning(EVLATRORegistry.m_strServiceName_StoreVirtualAutoMountService);
        }

        /// <summary>
        /// A computer is taken to be a cluster node when the cluster service runs on it.
        /// </summary>
        public static bool IsComputerInMicrosoftServerCluster()
        {
            return IsServiceRunning(EVLATRORegistry.m_strServiceName_MicrosoftClusterService);
        }

        /// <summary>
        /// True when a running process was started from the given executable path (case ignored).
        /// </summary>
        public static bool IsProcessOpenByPath(string strExePath)
        {
            foreach (Process pProcess in Process.GetProcesses())
            {
                try
                {
                    if (String.Equals(pProcess.MainModule.FileName, strExePath, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                catch (System.Exception) { }
            }
            return false;
        }
    }
}
