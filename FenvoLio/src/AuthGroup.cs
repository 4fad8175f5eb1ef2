/*
 * Groups the initiators of one server under a management group name and an authentication group
 * name. Two groups are equal when both names match, and initiators match by IQN for iSCSI or by
 * WWNN, WWPN and PID for FC. The initiator list is replaced wholesale on update, never merged.
 * Support for each transport, and the first active initiator, count only initiators that are
 * initialised and have their transport enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable 1591

namespace FenvoLio
{
    public class AuthGroup
    {

        /// <summary>
        /// Holds shared Initiator references; each replacement builds a new list, so an outside
        /// list passed in is not changed later.
        /// </summary>
        List<Initiator> m_initiatorList = new List<Initiator>();
        String m_strAuthGroupName = "";
        String m_strManagmentGroupName = "";

        public AuthGroup()
        {
        }

        /// <summary>
        /// Both names are required; if either is empty the group keeps its empty names and empty
        /// list.
        /// </summary>
        public AuthGroup(String strMGName, String strServerName,
                                List<Initiator> initiatorList)
        {

            if (String.IsNullOrEmpty(strMGName))
            {
                return;
            }

            if (String.IsNullOrEmpty(strServerName))
            {
                return;
            }

            m_strManagmentGroupName = strMGName;
            m_strAuthGroupName = strServerName;
            // Copies the caller's list so that later changes to it do not reach this group.
            m_initiatorList = new List<Initiator>(initiatorList);
        }

        public Boolean CopyFrom(AuthGroup pSrc)
        {
            // Lifted from MFL.
            if (pSrc == null)
            {
                return false;
            }

            if (pSrc == this)
            {
                return true;
            }

            // Takes both names and a fresh list holding the same initiator objects as the source.
            m_strManagmentGroupName = pSrc.m_strManagmentGroupName;
            m_strAuthGroupName = pSrc.m_strAuthGroupName;
            m_initiatorList = new List<Initiator>(pSrc.m_initiatorList);

            return true;
        }

        /// <summary>
        /// Sets both names and discards any current initiators; empty names return false with
        /// nothing changed.
        /// </summary>
        public Boolean Initialize(String strMGName, String strServerName)
        {
            if (String.IsNullOrEmpty(strMGName))
            {
                return false;
            }

            if (String.IsNullOrEmpty(strServerName))
            {
                return false;
            }

            m_strManagmentGroupName = strMGName;
            m_strAuthGroupName = strServerName;
            m_initiatorList = new List<Initiator>();

            return true;
        }

        public String ManagementGroupName
        {
            get
            {
                return m_strManagmentGroupName;
            }
        }

        public String AuthGroupName
        {
            get
            {
                return m_strAuthGroupName;
            }
        }

        public void ClearInitiators()
        {
            m_initiatorList.Clear();
        }

        public int GetInitiatorCount()
        {
            return m_initiatorList.Count();
        }

        /// <summary>
        /// Active means initialised and with its transport enabled; the same test is used by
        /// GetFirstActiveInitiator.
        /// </summary>
        public Boolean HasActiveInitiator()
        {
            foreach (Initiator init in m_initiatorList)
            {
                if (init.IsInitialized                          && 
                    init.TransportEnabled)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on both names with ordinal-insensitive culture comparison that still respects
        /// case; initiators are not compared.
        /// </summary>
        public Boolean IsMatchingAuthGroup(AuthGroup pAG)
        {
            // Lifted from MFL.

            if (pAG == null)
            {
                return false;
            }

            if (pAG.m_strManagmentGroupName.CompareTo(m_strManagmentGroupName) != 0)
            {
                return false;
            }
            if (pAG.m_strAuthGroupName.CompareTo(m_strAuthGroupName) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only initiators with the same transport are compared; the FC state and enabled flag take
        /// no part in the match.
        /// </summary>
        public Boolean HasMatchingInitiator(Initiator pI)
        {
            // loop through the list 
            // lifted from MFL.
            // we do match for this.

            foreach (Initiator i in m_initiatorList)
            {
                if (i.Transport == pI.Transport)
                {
                    if (i.Transport == Transport.iSCSI)
                    {
                        // iSCSI only needs the IQN
                        if (i.IQN.CompareTo(pI.IQN) == 0)
                        {
                            return true;
                        }
                        // Skips the FC comparison for iSCSI entries whose IQN differs.
                        continue;
                    }

                    // FC
                    if ((i.WWNN.CompareTo(pI.WWNN) == 0)    &&
                        (i.WWPN.CompareTo(pI.WWPN) == 0)    &&
                        (i.PID.CompareTo(pI.PID) == 0))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds only initialised initiators and does not check for duplicates.
        /// </summary>
        public Boolean AddInitiator(Initiator pI)
        {
            if (pI == null)
            {
                return false;
            }

            if (pI.IsInitialized == false)
            {
                return false;
            }

            if (m_initiatorList == null)
            {
                m_initiatorList = new List<Initiator>();
            }

            // no need to check if it's already there, it's checked when
            // the authgroup is created.
            m_initiatorList.Add(pI);

            return true;
        }

        /// <summary>
        /// Replaces the whole list with a copy of the updates; a null argument keeps the current
        /// list.
        /// </summary>
        public void UpdateInitiatorList(List<Initiator> pUpdates)
        {
            // we could run through the list and update content
            // i don't because my feeling is that initiators really just
            // die out - you don't have to build on them like you do volumes
            // or snapshots.

            if (pUpdates == null)
            {
                // well, that happens. 
                return;
            }

            m_initiatorList = new List<Initiator>(pUpdates);
            return;
        }

        /// <summary>
        /// Takes a copy of the other group's list; a null group changes nothing.
        /// </summary>
        public void UpdateInitiatorList(AuthGroup pAG)
        {
            if (pAG == null)
            {
                return;
            }

            m_initiatorList = new List<Initiator>(pAG.m_initiatorList);
        }

        /// <summary>
        /// True only if some iSCSI initiator has its transport enabled; a disabled one does not
        /// count.
        /// </summary>
        public Boolean IsISCSISupported()
        {
            if (m_initiatorList == null || m_initiatorList.Count == 0)
            {
                return false;
            }

            // MSFT targets accept both.
            foreach (Initiator init in m_initiatorList)
            {
                if (init.Transport == Transport.iSCSI)
                {
                    // iSCSI transport disabled, so Add Server dialog shows FC enabled
                    if (init.TransportEnabled)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only if some FC initiator has its transport enabled.
        /// </summary>
        public Boolean IsFibreChannelSupported()
        {
            if (m_initiatorList == null || m_initiatorList.Count == 0)
            {
                return false;
            }

            // AND also specify the transport as enabled.
            foreach (Initiator init in m_initiatorList)
            {
                if (init.Transport == Transport.FC)
                {
                    if (init.TransportEnabled)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override String ToString()
        {
            String strRET = m_strAuthGroupName            +
                                " MG: " +
                                m_strManagmentGroupName   +
                                " InitiatorList: " +
                                Initiator.ListToString(m_initiatorList);
            return strRET;
        }

        /// <summary>
        /// One group per line, separated by CRLF, each prefixed with "AuthGroup: ".
        /// </summary>
        public static String ListToString(List<AuthGroup> pList)
        {
            String strResponse = "";

            if (pList == null || pList.Count == 0)
            {
                return strResponse;
            }

            foreach (AuthGroup ag in pList)
            {
                if (strResponse.Length > 0)
                {
                    strResponse = strResponse + "\r\n";
                }
                strResponse = strResponse + "AuthGroup: " + ag.ToString();
            }

            return strResponse;
        }
        // This helps for iSCSI when we don't care that there's more than one
        // option
        public Initiator GetFirstActiveInitiator()
        {
            // Returns the first initialised initiator with its transport enabled, in list order,
            // or null if there is none.
            foreach (Initiator init in m_initiatorList)
            {
                if (init.IsInitialized && init.TransportEnabled)
                {
                    return init;
                }
            }

            return null;
        }
    } // Class 
} // Namespace
