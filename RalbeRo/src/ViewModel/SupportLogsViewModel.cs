/*
 * Backs the support-logs settings screen. The constructor loads the stored logging flag, log
 * folder and size limit into bindable properties. The screen edits them, and PushToModel writes
 * them back to the logger settings and opens or closes the debug log file. Nothing edited takes
 * effect until PushToModel runs. DeleteOldSupportLogs does not use the edited values: it reads the
 * stored folder itself and removes the files of three log kinds.
 */
using System;
using NorlaTor;
using FenvoLio;
using System.Windows.Markup;
using System.Windows;
using RalbeRo;
using System.IO;

namespace RalbeRo.ViewModel
{
    public class SupportLogsViewModel : BaseViewModel
    {
        private bool m_bEnableSupportLogs;
        private string m_SupportLogsDirectoryPath;
        /// <summary>
        /// Size limit in megabytes; stays 0 until PullFromModel reads the stored value.
        /// </summary>
        private int m_iMaxSupportLogSize_MB = 0;

        /// <summary>
        /// Choices offered to the screen, in megabytes and ascending; a value read from the model
        /// need not be one of them.
        /// </summary>
        private int[] m_aAllowedMaxSupportLogSizes = new int[] {1, 2, 5, 10, 15, 20, 50, 100, 200, 500};

        public SupportLogsViewModel()
            : base(GetResourceString("WindowTitle_SupportLogs"), "")
        {
            // Loading here means the screen opens already showing the current settings.
            PullFromModel();
        }

        public bool EnableSupportLogs
        {
            get
            {
                return m_bEnableSupportLogs;
            }
            set
            {
                m_bEnableSupportLogs = value;
                OnPropertyChanged("EnableSupportLogs");
            }
        }

        /// <summary>
        /// Reports whether the debug log file is open right now, not the edited EnableSupportLogs
        /// flag, so the two can differ until PushToModel runs.
        /// </summary>
        public bool LoggingIsActive
        {
            get
            {
                return FenvoLio.Common.IsDebugLogFileOpen();
            }
        }

        /// <summary>
        /// Inverse of LoggingIsActive.
        /// </summary>
        public bool LoggingIsNotActive
        {
            get
            {
                return !LoggingIsActive;
            }
        }

        public string SupportLogsDirectoryPath
        {
            get
            {
                return m_SupportLogsDirectoryPath;
            }
            set
            {
                m_SupportLogsDirectoryPath = value;
                OnPropertyChanged("SupportLogsDirectoryPath");
            }
        }

        public int MaxSupportLogSize_MB
        {
            get
            {
                return m_iMaxSupportLogSize_MB;
            }
            set
            {
                m_iMaxSupportLogSize_MB = value;
                OnPropertyChanged("MaxSupportLogSize_MB");
            }
        }

        public int[] AllowedSupportLogSizes
        {
            get
            {
                return m_aAllowedMaxSupportLogSizes;
            }
        }

        public void PullFromModel()
        {
            string sLogDirectory = "";
            bool bResult;
            bool bLoggingIsEnabled = NorlaTor.CSLogger.IsLoggingEnabled(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI);
            bLoggingIsEnabled = NorlaTor.CSLogger.IsLoggingEnabled(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI);
            // If the folder lookup fails, an error box is shown but loading goes on with whatever
            // folder came back, which may then be replaced by the fallback below.
            bResult = NorlaTor.CSLogger.GetLogDirectory(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI, out sLogDirectory);
            if (!bResult)
            {
                ShowLogDirectoryError();
            }
            // Make sure we have a default if the registry value has not yet been set
            if ( sLogDirectory == null || sLogDirectory.Trim().Length == 0 )
            {
                sLogDirectory = "C:\\Temp";
            }
            EnableSupportLogs = bLoggingIsEnabled == true ? true : false;
            SupportLogsDirectoryPath = sLogDirectory;
            // Set through the field rather than the property, so no change notification is raised
            // for the size.
            m_iMaxSupportLogSize_MB = FenvoLio.Common.GetMaxLogSize_MB();
        }

        public bool PushToModel()
        {
            // Both the main and the operation log kinds get the same folder, so after a save they
            // always share it.
            NorlaTor.CSLogger.UpdateLogDirectory(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI, SupportLogsDirectoryPath);
            NorlaTor.CSLogger.UpdateLogDirectory(NorlaTor.EVLATRORegistry.SupportLogsApp.RalbeRo_Operation, SupportLogsDirectoryPath);
            // Enabling marks both kinds enabled and opens the debug log file; disabling marks both
            // disabled and closes it, so LoggingIsActive follows the saved choice.
            if (EnableSupportLogs == true)
            {
                NorlaTor.CSLogger.EnableLogging(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI);
                NorlaTor.CSLogger.EnableLogging(NorlaTor.EVLATRORegistry.SupportLogsApp.RalbeRo_Operation);
                // Enable logging
                FenvoLio.Common.OpenDebugLogFile(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI);
            } else
            {
                NorlaTor.CSLogger.DisableLogging(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI);
                // Disable logging
                NorlaTor.CSLogger.DisableLogging(NorlaTor.EVLATRORegistry.SupportLogsApp.RalbeRo_Operation);
                // Disable logging
                FenvoLio.Common.CloseDebugLogFile();
            }


            // The size limit is saved whether logging is on or off, and the method always returns
            // true.
            FenvoLio.Common.SetMaxLogSize_MB(m_iMaxSupportLogSize_MB);
            return true;
        }

        private void ShowLogDirectoryError()
        {
            // Shows the directory error title with an empty message body.
            SupportLogsViewModel.ShowError(GetResourceString("MsgBoxTitle_SupportLogsDirectory"), "");
        }

        public void DeleteOldSupportLogs()
        {
            // Any exception, such as a missing folder or a locked file, ends the whole cleanup,
            // and files not yet reached stay in place.
            try
            {
                // Get log support directory
                string sSupportLogsDirectory = "";
                // Reads the stored folder rather than SupportLogsDirectoryPath, so unsaved edits
                // on the screen do not change which folder is cleaned.
                bool bResult = NorlaTor.EVLATRORegistry.GetSupportLogDirectory(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI, out sSupportLogsDirectory);
                if (bResult == false)
                {
                    FenvoLio.Common.LogError("DeleteOldSupportLogs - Failed to retrieve the support log directory - no action taken");
                    return;
                }

                // For a base name B the search pattern becomes B*.*, which matches files whose
                // names start with B in the top folder only; subfolders are not searched.
                string sBaseFileName = NorlaTor.EVLATRORegistry.TranslateSupportLogsAppToBaseFileName(NorlaTor.EVLATRORegistry.SupportLogsApp.RecoveryManagerUI);
                sBaseFileName += "*.*";
                string[] LogFileNames = System.IO.Directory.GetFiles(sSupportLogsDirectory, sBaseFileName);
                foreach (string file in LogFileNames)
                {
                    FenvoLio.Common.DeleteFile(file);
                }

                // The undelete kind is cleaned here even though PushToModel never configures it.
                sBaseFileName = NorlaTor.EVLATRORegistry.TranslateSupportLogsAppToBaseFileName(NorlaTor.EVLATRORegistry.SupportLogsApp.RalbeRo_Undelete);
                sBaseFileName += "*.*";
                LogFileNames = System.IO.Directory.GetFiles(sSupportLogsDirectory, sBaseFileName);
                foreach (string file in LogFileNames)
                {
                    FenvoLio.Common.DeleteFile(file);
                }

                sBaseFileName = NorlaTor.EVLATRORegistry.TranslateSupportLogsAppToBaseFileName(NorlaTor.EVLATRORegistry.SupportLogsApp.RalbeRo_Operation);
                sBaseFileName += "*.*";
                LogFileNames = System.IO.Directory.GetFiles(sSupportLogsDirectory, sBaseFileName);
                foreach (string file in LogFileNames)
                {
                    FenvoLio.Common.DeleteFile(file);
                }
            }
            catch (System.Exception)
            {
                // We might have some problems accessing a file that is open
            }
        }

        public void RestoreDefaultDirectoryPath()
        {
            // This only changes the edited value and differs from the fallback folder used when
            // loading; nothing is stored until PushToModel.
            SupportLogsDirectoryPath = "C:\\ProgramData\\ZalveDorSupportLogs";
        }
    }
}
