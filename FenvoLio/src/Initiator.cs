/*
 * Describes one storage-network initiator, either iSCSI with a single name or Fibre Channel with
 * node name, port name, PID and state, and whether its transport is enabled. An instance is set up
 * once, either by a constructor or by Initialize; empty required values leave it uninitialised,
 * and Initialize refuses to run twice. CopyFrom duplicates all fields, and ToString and
 * ListToString give log-friendly text.
 */
using System;
using System.Collections.Generic;
#pragma warning disable 1591

namespace FenvoLio
{

    public class Initiator
    {
        // Can't be both - this is a check in the enabler - it shouldn't
        // appear here.
        private Transport m_eTransport;
        /// <summary>
        /// Read through TransportEnabled; AuthGroup uses it to decide which transports a server
        /// supports.
        /// </summary>
        private bool m_bIsTransportEnabled;
        /// <summary>
        /// Set only when every required value was supplied; AuthGroup refuses to add initiators
        /// without it.
        /// </summary>
        private bool m_bInitialized;

        // iSCSI initiator - if initializer/enabled 'iSCSI'
        private string m_strIQN = "";   // always present - id etc. 

        // FC initiator - if initializer/enabled 'FC'
        private string m_strWWNN = ""; // id
        private string m_strWWPN = ""; // id
        private string m_strPID = ""; // unique to them - and it's closest
                                      // thing to an ID we get out of the thing. 
        private string m_strState = "";

        public Initiator()
        {
        }

        /// <summary>
        /// An empty IQN leaves the object uninitialised instead of throwing.
        /// </summary>
        public Initiator(string strIQN, bool bEnabled)
        {
            if (String.IsNullOrEmpty(strIQN))
            {
                return;
            }

            m_eTransport = Transport.iSCSI;
            m_strIQN = strIQN;
            m_bIsTransportEnabled = bEnabled;
            m_bInitialized = true;

        }

        public Initiator(string strWWNN, string strWWPN,
                            string strPID, string strState,
                            bool bEnabled)
        {

            // All four FC values are required; any empty one leaves the object uninitialised.
            if (String.IsNullOrEmpty(strWWNN))
            {
                return;
            }

            if (String.IsNullOrEmpty(strWWPN))
            {
                return;
            }

            if (String.IsNullOrEmpty(strPID))
            {
                return;
            }

            if (String.IsNullOrEmpty(strState))
            {
                return;
            }

            m_eTransport = Transport.FC;
            m_strWWNN = strWWNN;
            m_strWWPN = strWWPN;
            m_strPID = strPID;
            m_strState = strState;

            m_bIsTransportEnabled = bEnabled;
            m_bInitialized = true;
        }

        /// <summary>
        /// Copies every field, including the initialised flag. A null source returns false, and
        /// copying from itself returns true without changes.
        /// </summary>
        public bool CopyFrom(Initiator pSrc)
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

            m_bInitialized = pSrc.m_bInitialized;

            m_eTransport = pSrc.m_eTransport;

            m_strIQN = pSrc.m_strIQN;

            m_strWWNN = pSrc.m_strWWNN;
            m_strWWPN = pSrc.m_strWWPN;
            m_strPID = pSrc.m_strPID;
            m_strState = pSrc.m_strState;

            m_bIsTransportEnabled = pSrc.m_bIsTransportEnabled;

            return true;
        }

        /// <summary>
        /// Returns false without changes if the object is already initialised or the IQN is empty.
        /// </summary>
        public bool Initialize(string strIQN, bool bEnabled)
        {
            if (m_bInitialized)
            {
                return false;
            }

            if (String.IsNullOrEmpty(strIQN))
            {
                return false;
            }

            m_eTransport = Transport.iSCSI;
            m_strIQN = strIQN;
            m_bIsTransportEnabled = bEnabled;
            m_bInitialized = true;

            return true;
        }

        
        /// <summary>
        /// Same one-time rule as the iSCSI overload, with all four FC values required.
        /// </summary>
        public bool Initialize(string strWWNN, string strWWPN,
                    string strPID, string strState,
                    bool bEnabled)
        {
            if (m_bInitialized)
            {
                return false;
            }

            if (String.IsNullOrEmpty(strWWNN))
            {
                return false;
            }

            if (String.IsNullOrEmpty(strWWPN))
            {
                return false;
            }

            if (String.IsNullOrEmpty(strPID))
            {
                return false;
            }

            if (String.IsNullOrEmpty(strState))
            {
                return false;
            }

            m_eTransport = Transport.FC;
            m_strWWNN = strWWNN;
            m_strWWPN = strWWPN;
            m_strPID = strPID;
            m_strState = strState;

            m_bIsTransportEnabled = bEnabled;
            m_bInitialized = true;

            return true;
        }

        public Boolean IsInitialized
        {
            get
            {
                return m_bInitialized;
            }
        }

        public Boolean TransportEnabled
        {
            get
            {      
                return m_bIsTransportEnabled;
            }
        }

        public Transport Transport
        {
            get
            {
                return m_eTransport;
            }
        }

        public String IQN
        {
            get
            {
                return m_strIQN;
            }

        }

        public String WWNN
        {
            get
            {
                return m_strWWNN;
            }
        }

        public String WWPN
        {
            get
            {
                return m_strWWPN;
            }
        }

        public String PID
        {
            get
            {
                return m_strPID;
            }
        }

        public String State
        {
            get
            {
                return m_strState;
            }
        }

        public override String ToString()
        {
            // Anything that is not iSCSI is formatted as FC; the state is never included in this
            // text.
            if (m_eTransport == Transport.iSCSI)
            {
                return "<iSCSI: " + m_strIQN + " | " +
                                        (m_bIsTransportEnabled ? "Enabled" : "Disabled") + ">";
            }
                                // FC.
            return "<FC: " + m_strWWNN + " | " +
                                m_strWWPN + " | " +
                                m_strPID + " | " +
                                (m_bIsTransportEnabled ? "Enabled" : "Disabled") + ">";
        }

        /// <summary>
        /// Joins entries with ", "; a null or empty list gives "".
        /// </summary>
        public static String ListToString(List<Initiator> pList)
        {
            String strResponse = "";

            if (pList == null || pList.Count == 0)
            {
                return strResponse;
            }

            foreach (Initiator i in pList)
            {
                if (strResponse.Length > 0)
                {
                    strResponse = strResponse + ", ";
                }
                strResponse = strResponse + i.ToString();
            }
            return strResponse;
        }

    }// Class Initiator 
} // Namespace
