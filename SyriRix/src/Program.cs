/*
 * Hosts the automount service. Main registers the event source in the Application log if it is
 * absent and then hands control to ServiceBase.Run. GetResourceString and the EventID enum supply
 * the message text and numeric IDs for every event log entry.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using FenvoLio;
using System.Reflection;

namespace SyriRix
{
    static class Program
    {
        /// <summary>
        /// IDs start at 1 and count up by one, so MountSnapshotFailed is 2 and
        /// FailedToUnassignSnapshot is 13. Inserting a member anywhere but the end shifts the IDs
        /// of every later member in the event log.
        /// </summary>
        internal enum EventID: int
        {
            TotalSuccessNotification = 1,
            MountSnapshotFailed,
            UnmountSnapshotFailed,
            CredentialsAreNotFetched,
            SnapshotListNotUpdated,
            ServiceProgressNotification,
            FailedToGetPolicy,
            FailedToGetAutomountedSnaphotList,
            FailedToGetVolumeSnapshots,
            ExceptionCaught,
            FailedToDiscoverGroupIP,
            FailedToGetMountedSnapshots,
            FailedToUnassignSnapshot,
        };

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new RecoveryManagerSnapshotAutoMountService()
			};

            /// ensure we have an event source
            if (!EventLog.SourceExists(m_strEventSource))
            {
                // The source must exist before any WriteEntry call that uses it, so it is created
                // before the service starts; creating a source needs administrative rights.
                EventLog.CreateEventSource(m_strEventSource, "Application");
            }

            // Blocks until the service stops.
            ServiceBase.Run(ServicesToRun);
        }       

        /// <summary>
        /// Used to lookup resources that are embedded in this library
        /// </summary>
        public static System.Resources.ResourceManager m_pSyriRixResources = null;

	    /// <summary>
	    /// Every event this program writes uses this source, which Main registers in the
	    /// Application log.
	    /// </summary>
	    internal const string m_strEventSource = "IXVEVO StoreVirtual Snapshot Automount";

        /// <summary>
        /// Returns the value of the string whose string was specified 
        /// </summary>
        public static string GetResourceString(string pName)
        {
            // Has three fallbacks: a null or empty name returns a fixed marker text, a resource
            // manager that could not be created returns "Error", and an exception during lookup
            // returns an empty string. A name missing from the table yields null, as
            // ResourceManager.GetString returns.
            if (String.IsNullOrEmpty(pName))
            {
                return "<string table error>";
            }

            try
            {
                // The manager is created on first use with the same base name as the generated
                // resource class and is kept in the static field for later calls.
                if (m_pSyriRixResources == null)
                {
                    try
                    {
                        m_pSyriRixResources = new System.Resources.ResourceManager("SyriRix.RecoveryManagerSnapshotAutomount", Assembly.GetExecutingAssembly());
                    }
                    catch (Exception ex)
                    {
                        Common.LogError("Failed to load resource manager", ex);
                    }
                }

                String text = "Error";

                if (m_pSyriRixResources != null)
                {
                    text = m_pSyriRixResources.GetString(pName);
                }

                return text;
            }
            catch (Exception ex)
            {
                Common.LogError("Failed to get resource string: " + pName, ex);
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the user part of a "domain\user" name; a name without a domain comes back as is.
        /// </summary>
        public static string GetUserName(string pUserName)
        {
            return pUserName.Substring(pUserName.LastIndexOf('\\') + 1);
        }
    }
}
