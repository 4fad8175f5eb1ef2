/*
 * Starts the service process: Main makes sure the event-log source exists, then hands one
 * RecoveryMgrOLUService to ServiceBase.Run, which blocks until the service stops.
 * GetResourceString supplies localized text for event-log entries from an embedded resource table,
 * and EventID gives the numeric IDs written with those entries.
 */
using System;
using System.ServiceProcess;
using System.Text;
using System.Diagnostics;
using FenvoLio;
using System.Resources;
using System.Reflection;

namespace RecoveryManagerOnlineUpgradeService
{
    static class Program
    {
        /// <summary>
        /// Event Source to be added to the event viewer
        /// </summary>
        internal const string m_strEventSource = NorlaTor.EVLATRORegistry.m_strEventSource_RecoveryManager_OLUService;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // The process hosts exactly one service, so the array has a single entry.
            ServiceBase[] ServicesToRun = new ServiceBase[] { new RecoveryMgrOLUService() };

            // Ensure EventSource matches the source defined in the Installer                                
            if (!EventLog.SourceExists(m_strEventSource))
            {
                EventLog.CreateEventSource(Program.m_strEventSource, "Application");
            }
            ServiceBase.Run(ServicesToRun);
        }//main

        public static string GetResourceString(string pName)
        {
            // A null or empty name returns a marker string without touching the resource table.
            if (String.IsNullOrEmpty(pName))
            {
                return "<string table error>";
            }
            try
            {
                // The manager is built on the first call and reused afterwards; if building it
                // fails, the failure is logged and the call returns "Error".
                if (Program.m_pOnlineUpgradeResources == null)
                {
                    try
                    {
                        Program.m_pOnlineUpgradeResources = new System.Resources.ResourceManager("RecoveryManagerOnlineUpgradeService.RecoveryMgrOnlineUpgrade", System.Reflection.Assembly.GetExecutingAssembly());
                    }
                    catch (Exception ex)
                    {
                        Common.LogError("Failed to load resource manager", ex);
                    }
                }
                string strRetVal = "Error";
                if (Program.m_pOnlineUpgradeResources != null)
                {
                    // ResourceManager.GetString returns null for an unknown key, so a caller can
                    // get null back here.
                    strRetVal = Program.m_pOnlineUpgradeResources.GetString(pName);
                }
                return strRetVal;
            }
            catch (Exception ex)
            {
                // Any lookup exception is logged and the call returns an empty string.
                Common.LogError("Failed to get resource string: " + pName, ex);
            }
            return String.Empty;
        }

        /// <summary>
        /// These values are passed as the event ID in the EventLog.WriteEntry calls.
        /// </summary>
        internal enum EventID 
        { 
            TotalSuccessNotification = 1, 
            UpgradeXmlNotFound = 2, 
            FtpDetailNotConfigured = 3, 
            ReadRegistryError = 4, 
            ServiceProgressNotification = 5,
            ExceptionCaught = 6
        }
        public static ResourceManager m_pOnlineUpgradeResources = null;
    }
}
