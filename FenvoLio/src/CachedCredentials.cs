/*
 * Holds the process-wide list of management group credentials in static fields guarded by a single
 * lock, so every member takes m_Lock before it reads or changes the list or the last used entry.
 * Refresh fills the list from API.GetCachedManagementGroupCredentials. The lookup and update
 * methods match entries by exact ManagementGroup text. SaveModifiedCredentials writes back through
 * API.CacheCredentialsReg only the entries whose StoreCredentials flag is set, and clears the flag
 * on success. The read-side members hand out copies made with CopyFrom, while the update methods
 * change the cached objects directly.
 */
#region auto uses
using System.Collections.Generic;
using NorlaTor;
#endregion

namespace FenvoLio
{
    public sealed class CachedCredentials
    {
        #region properties

        /// <summary>
        /// Returns a list of all the cached management group names
        /// </summary>
        public static List<string> CachedManagementGroupNames
        {
            get
            {
                // Builds a fresh list under the lock so callers can iterate it while other threads
                // change the cache; null slots are skipped, so the result can be shorter than the
                // cache.
                lock (m_Lock)
                {
                    var tempList = new List<string>();
                    for (int i = 0; i < m_credentialCache.Count; i++)
                    {
                        Credentials c = m_credentialCache[i];
                        if (c != null)
                        {
                            tempList.Add(c.ManagementGroup);
                        }
                    }
                    return tempList;
                }
            }
        }

        /// <summary>
        /// Returns copies of all the cached management group credentials
        /// </summary>
        public static List<Credentials> CachedManagementGroups
        {
            get
            {
                lock (m_Lock)
                {
                    var tempList = new List<Credentials>();
                    for (int i = 0; i < m_credentialCache.Count; i++)
                    {
                        Credentials c = m_credentialCache[i];
                        // This creates a copy of the credentials so any changes done outside
                        // of this class will not be saved.
                        if (c != null)
                        {
                            // CopyFrom also sets the copy's StoreCredentials to true, while the
                            // cached entry itself is left untouched.
                            Credentials copy = new Credentials();
                            copy.CopyFrom(c);
                            tempList.Add(copy);
                        }
                    }
                    return tempList;
                }
            }
        }

        /// <summary>
        /// Reloads the cache, by clearing and re-reading the
        /// cached management group credentials
        /// </summary>
        public static void Refresh()
        {
            lock (m_Lock)
            {
                try
                {
                    // The list is cleared before the call, so if the call throws before it assigns
                    // the out parameter, the cache ends up empty rather than holding stale
                    // entries; the exception is logged and not rethrown.
                    m_credentialCache.Clear();
                    API.GetCachedManagementGroupCredentials(out m_credentialCache);
                }
                catch (System.Exception ex)
                {
                    Common.LogError(ex);
                }
            }
        }

        /// <summary>
        /// Get/Set the last used credentials
        /// </summary>
        public static Credentials LastUsedCredentials
        {
            get
            {
                lock (m_Lock)
                {
                    // Returns a copy, so callers cannot change the stored last used entry; before
                    // any group is chosen, the copy comes from the initial empty Credentials and
                    // has an empty group name.
                    var credentialsCopy = new Credentials();
                    credentialsCopy.CopyFrom(m_lastUsedCredentials);
                    return credentialsCopy;
                }
            }
            set
            {
                lock (m_Lock)
                {
                    // The setter keeps its own copy; a null value leaves a new empty Credentials
                    // in place, because CopyFrom returns early on null.
                    m_lastUsedCredentials = new Credentials();
                    m_lastUsedCredentials.CopyFrom(value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the index in the cache of the last used
        /// management group.
        /// </summary>
        /// <returns>
        /// -1 if there is no last used management group or it is not
        /// in the cache, its index otherwise.
        /// </returns>
        public static int GetSelectedManagementGroupIndex()
        {
            lock (m_Lock)
            {
                // An empty last used entry means no group is chosen. Example: with cache entries
                // for groups A and B and B last used, the loop returns 1; a name not in the cache
                // gives -1.
                if (m_lastUsedCredentials == null || m_lastUsedCredentials.IsEmpty())
                    return -1;
                string groupName = m_lastUsedCredentials.ManagementGroup;

                if (string.IsNullOrEmpty(groupName))
                    return -1;

                for (int i = 0; i < m_credentialCache.Count; i++)
                {
                    Credentials credentials = m_credentialCache[i];
                    string grpName = credentials.ManagementGroup;
                    // CompareTo uses a culture-aware, case-sensitive comparison, so names that
                    // differ only in case do not match.
                    if (groupName.CompareTo(grpName) == 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public static bool SetLastSelectedManagementGroupByName(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return false;
            }
            lock (m_Lock)
            {
                for (int i = 0; i < m_credentialCache.Count; i++)
                {
                    Credentials credentials = m_credentialCache[i];
                    if (credentials.ManagementGroup.CompareTo(groupName) == 0)
                    {
                        // Stores the cache entry itself rather than a copy, so later in-place
                        // updates to that entry are also seen through the last used credentials.
                        m_lastUsedCredentials = credentials;
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool SetLastSelectedManagementGroupByIndex(int idx)
        {
            // An index outside 0 to Count-1 returns false and leaves the last used entry
            // unchanged.
            lock(m_Lock)
            {
                if(idx < 0 || idx >= m_credentialCache.Count)
                {
                    return false;
                }
                m_lastUsedCredentials = m_credentialCache[idx];
            }
            return true;
        }

        /// <summary>
        /// Returns a copy of the first entry whose group name matches exactly, or null for an empty
        /// name or no match; changes to the copy reach the cache only if it is passed to
        /// AddOrUpdateCredentialsInCache.
        /// </summary>
        public static Credentials GetManagementGroupCredentialsByName(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return null;
            }
            lock (m_Lock)
            {
                for (int i = 0; i < m_credentialCache.Count; i++)
                {
                    Credentials credentials = m_credentialCache[i];
                    if (credentials.ManagementGroup.CompareTo(groupName) == 0)
                    {
                        Credentials copy = new Credentials();
                        copy.CopyFrom(credentials);
                        return copy;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the group name of the last used entry, or an empty string when that entry is
        /// null; after DeleteCredentials has cleared it, the name is also empty.
        /// </summary>
        public static string GetLastSelectedManagementGroupName()
        {
            lock(m_Lock)
                if (m_lastUsedCredentials != null)
                    return m_lastUsedCredentials.ManagementGroup;
            return "";
        }

        /// <summary>
        /// A matching entry gets the new fields in place through CopyFrom, which marks it for
        /// storing; otherwise the caller's own object is appended, so later changes the caller
        /// makes to it reach the cache. When saveCache is true, the save runs inside the same lock;
        /// the lock is re-entrant for the same thread, so the nested lock in
        /// SaveModifiedCredentials does not block. Without a save the result is a new ReturnInfo.
        /// </summary>
        public static ReturnInfo AddOrUpdateCredentialsInCache(Credentials pNewCreds, bool saveCache)
        {
            ReturnInfo pOut = new ReturnInfo();
            lock (m_Lock)
            {
                bool found = false;
                if (m_credentialCache != null)
                {
                    for (int i = 0; i < m_credentialCache.Count; i++)
                    {
                        Credentials cred = m_credentialCache[i];
                        string mgmtGroup = cred.ManagementGroup;
                        if (mgmtGroup.CompareTo(pNewCreds.ManagementGroup) == 0)
                        {
                            cred.CopyFrom(pNewCreds);
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    m_credentialCache.Add(pNewCreds);
                }
                if (saveCache)
                {
                    pOut = SaveModifiedCredentials();
                }
            }
            return pOut;
        }

        /// <summary>
        /// Writes each entry flagged StoreCredentials through API.CacheCredentialsReg in list order
        /// and stops at the first failure, returning that result. Entries saved before it have
        /// their flag cleared, while the failed entry and those after it stay flagged and are tried
        /// again on the next call. With nothing flagged the result is a new ReturnInfo.
        /// </summary>
        public static ReturnInfo SaveModifiedCredentials()
        {
            ReturnInfo pOut = new ReturnInfo();
            lock (m_Lock)
            {
                for (int i = 0; i < m_credentialCache.Count; i++)
                {
                    Credentials cred = m_credentialCache[i];
                    if (cred != null && cred.StoreCredentials)
                    {
                        pOut = API.CacheCredentialsReg(cred.IpAddress, cred.ManagementGroup, cred.UserName, cred.Password);
                        if (!pOut.Success())
                        {
                            return pOut;
                        }
                        cred.StoreCredentials = false;
                    }
                }
            }
            return pOut;
        }

        /// <summary>
        /// Only the group name of the argument is used. The stored credentials are cleared through
        /// API.ClearCredentialsReg first, and the entry leaves the cache only when that succeeds,
        /// so a failure leaves the cache as it was and returns the failure. A group not in the
        /// cache returns a new ReturnInfo without any call.
        /// </summary>
        public static ReturnInfo DeleteCredentials(Credentials pCreds)
        {
            ReturnInfo pRet = new ReturnInfo();
            lock (m_Lock)
            {
                for (int i = 0; i < m_credentialCache.Count; i++)
                {
                    Credentials cred = m_credentialCache[i];
                    string mgmtGrp = cred.ManagementGroup;
                    if (mgmtGrp.CompareTo(pCreds.ManagementGroup) == 0)
                    {
                        pRet = API.ClearCredentialsReg(mgmtGrp);
                        if (!pRet.Success())
                        {
                            break;
                        }
                        m_credentialCache.RemoveAt(i);
                        // When the deleted group was the last used one, the last used entry is
                        // emptied, so GetSelectedManagementGroupIndex returns -1 and the name
                        // getter returns an empty string.
                        if (m_lastUsedCredentials.ManagementGroup.CompareTo(mgmtGrp) == 0)
                        {
                            m_lastUsedCredentials.Clear();
                        }
                        break;
                    }
                }
            }
            return pRet;
        }

        public static bool UpdateCredentialIP(string groupName, string ip)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return false;
            }
            // The address is checked with EVLATROUtils.IsIPAddress before the lock is taken; an
            // unknown group or an address that fails the check returns false and changes nothing.
            if (!EVLATROUtils.IsIPAddress(ip))
            {
                return false;
            }
            lock (m_Lock)
            {
                for (int i = 0; i < m_credentialCache.Count; i++)
                {
                    Credentials credentials = m_credentialCache[i];
                    if (credentials.ManagementGroup.CompareTo(groupName) == 0)
                    {
                        credentials.IpAddress = ip;
                        // Flagging the entry makes the next SaveModifiedCredentials call write the
                        // new address.
                        credentials.StoreCredentials = true;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets TestedCredentials on the matching entry in place; the flag is not passed to
        /// CacheCredentialsReg, so it lasts only until Refresh replaces the list.
        /// </summary>
        public static bool UpdateCredentialTestedStatus(string groupName, bool tested)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return false;
            }
            lock (m_Lock)
            {
                for (int i = 0; i < m_credentialCache.Count; i++)
                {
                    Credentials credentials = m_credentialCache[i];
                    if (credentials.ManagementGroup.CompareTo(groupName) == 0)
                    {
                        credentials.TestedCredentials = tested;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resets the tested flag on every cached entry without marking any of them for storing.
        /// </summary>
        public static void ClearTestedFlags()
        {
            lock (m_Lock)
            {
                for (int i = 0; i < m_credentialCache.Count; i++)
                {
                    Credentials credentials = m_credentialCache[i];
                    credentials.TestedCredentials = false;
                }
            }
        }

        /// <summary>
        /// Single lock object for all static state; members that call other members while holding
        /// it rely on the lock being re-entrant.
        /// </summary>
        private static object m_Lock = new object();
        private static List<Credentials> m_credentialCache = new List<Credentials>();
        /// <summary>
        /// Starts as an empty entry rather than null, so the getter and
        /// GetSelectedManagementGroupIndex work before any group is chosen; the selection methods
        /// may later make it refer to a cache entry itself.
        /// </summary>
        private static Credentials m_lastUsedCredentials = new Credentials();
    }
}
