/*
 * The credential cache: user name, password and group addresses stored per name under
 * HKEY_LOCAL_MACHINE\<m_strStoreVirtualBaseKey>CredentialCache\<name>, as the REG_SZ values
 * UserName, Password and GroupIPs (a ';'-separated address list). Every call reopens the
 * registry. The value Name keeps the name as given, since Mono's registry lower-cases key names.
 * Results are 0 on success and m_iCacheFailed otherwise (unknown name, no rights,
 * registry error); nothing throws except getAllCredentials.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace NorlaTor
{
    public static class EvlatroCredentialCache
    {
        public const string m_strCredentialCacheKey = EVLATRORegistry.m_strStoreVirtualBaseKey + @"CredentialCache\";
        private const string m_strValName_UserName = @"UserName";
        private const string m_strValName_Password = @"Password";
        private const string m_strValName_GroupIPs = @"GroupIPs";
        private const string m_strValName_Name = @"Name";

        private const int m_iCacheSuccess = 0;
        private const int m_iCacheFailed = 1;

        /// <summary>
        /// Reads the entry cached under strName; an unknown name gives m_iCacheFailed and a null
        /// record. A missing value reads as "".
        /// </summary>
        public static int getCredentials(string strName, out EvlatroCredentialRecord pRecord)
        {
            pRecord = null;
            try
            {
                using (RegistryKey rkEntry = Registry.LocalMachine.OpenSubKey(m_strCredentialCacheKey + strName))
                {
                    if (rkEntry != null)
                    {
                        pRecord = new EvlatroCredentialRecord((string)rkEntry.GetValue(m_strValName_Name, strName), (string)rkEntry.GetValue(m_strValName_UserName, ""), (string)rkEntry.GetValue(m_strValName_Password, ""));
                        return m_iCacheSuccess;
                    }
                }
            }
            catch (System.Exception) { }
            return m_iCacheFailed;
        }

        /// <summary>
        /// Creates or overwrites the entry strName with all three values.
        /// </summary>
        public static int saveCredentials(string strName, string strUserName, string strPassword, string strGroupIPs)
        {
            try
            {
                using (RegistryKey rkEntry = Registry.LocalMachine.CreateSubKey(m_strCredentialCacheKey + strName))
                {
                    rkEntry.SetValue(m_strValName_Name, strName);
                    rkEntry.SetValue(m_strValName_UserName, strUserName);
                    rkEntry.SetValue(m_strValName_Password, strPassword);
                    rkEntry.SetValue(m_strValName_GroupIPs, strGroupIPs);
                    return m_iCacheSuccess;
                }
            }
            catch (System.Exception) { }
            return m_iCacheFailed;
        }

        /// <summary>
        /// Stores the address list of a group, creating its entry when it has none yet.
        /// </summary>
        public static int setCredentialCacheGroupIPs(string strGroup, string strIPs)
        {
            try
            {
                using (RegistryKey rkEntry = Registry.LocalMachine.CreateSubKey(m_strCredentialCacheKey + strGroup))
                {
                    rkEntry.SetValue(m_strValName_Name, strGroup);
                    rkEntry.SetValue(m_strValName_GroupIPs, strIPs);
                    return m_iCacheSuccess;
                }
            }
            catch (System.Exception) { }
            return m_iCacheFailed;
        }

        /// <summary>
        /// Sets strIPs to the address list of a known group; an unknown group leaves it unchanged.
        /// </summary>
        public static int getCredentialCacheGroupIPs(string strGroup, ref string strIPs)
        {
            try
            {
                using (RegistryKey rkEntry = Registry.LocalMachine.OpenSubKey(m_strCredentialCacheKey + strGroup))
                {
                    if (rkEntry != null)
                    {
                        strIPs = (string)rkEntry.GetValue(m_strValName_GroupIPs, "");
                        return m_iCacheSuccess;
                    }
                }
            }
            catch (System.Exception) { }
            return m_iCacheFailed;
        }

        /// <summary>
        /// One record per cached name; an empty list when nothing is cached.
        /// </summary>
        public static List<EvlatroCredentialRecord> getAllCredentials()
        {
            List<EvlatroCredentialRecord> pList = new List<EvlatroCredentialRecord>();
            using (RegistryKey rkCache = Registry.LocalMachine.OpenSubKey(m_strCredentialCacheKey))
            {
                if (rkCache != null)
                {
                    foreach (string strName in rkCache.GetSubKeyNames())
                    {
                        EvlatroCredentialRecord pRecord;
                        if (getCredentials(strName, out pRecord) == m_iCacheSuccess)
                        {
                            pList.Add(pRecord);
                        }
                    }
                }
            }
            return pList;
        }
    }
}
