/*
 * Keeps a local, bindable copy of task status updates pulled from a ProgressStatusCoordinator, and
 * can write that copy to a CSV file with a localized header row. SetCoordinator must be called
 * before GetAllStatus, which dereferences the stored coordinator. ExportLogsToCSV reads only the
 * local collection, so it writes whatever the last GetAllStatus call pulled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.IO;
using FenvoLio;
using RalbeRo.View;

namespace RalbeRo.ViewModel
{
    class ProgressStatusViewModel : BaseViewModel
    {
        private FenvoLio.ProgressStatusCoordinator m_pStatusCoordinator = null;
        private ObservableCollectionNotify<FenvoLio.CStatusUpdate> m_CollectionAllStatusUpdate = new ObservableCollectionNotify<CStatusUpdate>();

        public ProgressStatusViewModel()
            : base(GetResourceString("WindowTitle_TaskProgressAndStatus"), "")
        {
        }

        public void SetCoordinator(FenvoLio.ProgressStatusCoordinator pCoordinator)
        {
            m_pStatusCoordinator = pCoordinator;
        }

        public ObservableCollection<FenvoLio.CStatusUpdate> AllStatusUpdate
        {
            get { return m_CollectionAllStatusUpdate; }
        }

        public void GetAllStatus()
        {
            // Notify is switched off while items are added, and NotifyReset is called once after
            // the loop.
            m_CollectionAllStatusUpdate.Notify = false;
            List<FenvoLio.CStatusUpdate> CollectionAllStatusUpdate = m_pStatusCoordinator.GetAllStatus();
            // Starts at the local count, so only entries past those already held are appended.
            // With 5 held and 8 returned, indexes 5 to 7 are added; if the coordinator returns
            // fewer than are held, nothing changes.
            for (int i = m_CollectionAllStatusUpdate.Count; i < CollectionAllStatusUpdate.Count; i++)
            {
                m_CollectionAllStatusUpdate.Add(CollectionAllStatusUpdate[i]);
            }
            m_CollectionAllStatusUpdate.NotifyReset();
        }

        public void ExportLogsToCSV(string pFilePath)
        {
            StreamWriter l_Writer = null;
            try
            {
                StringBuilder l_SB = new StringBuilder();
                l_SB.Append(GetResourceString("ProgDiaLog_DateTime"));
                l_SB.Append(",");
                l_SB.AppendLine(GetResourceString("ProgDiaLog_Status"));
                List<FenvoLio.CStatusUpdate> l_AllStatus = m_CollectionAllStatusUpdate.ToList();

                foreach (FenvoLio.CStatusUpdate l_StatusUpdate in l_AllStatus)
                {
                    // Each row is the update time in the current culture's general date/time
                    // format, a comma, then the status text as a quoted field with inner quotes doubled.
                    l_SB.Append(l_StatusUpdate.TimeOfUpdate.ToString("G"));
                    l_SB.Append(",");
                    l_SB.AppendLine("\"" + (l_StatusUpdate.StatusText ?? "").Replace("\"", "\"\"") + "\"");
                }
                FileInfo l_FileInfo = new FileInfo(pFilePath);
                // CreateText creates the file or overwrites an existing one.
                l_Writer = l_FileInfo.CreateText();
                l_Writer.Write(l_SB);
                l_Writer.Close();
            }
            catch (Exception ex)
            {
                // Failures are logged and shown to the user, not rethrown, so the caller gets no
                // result back.
                Common.LogError(ex);
                ShowError(GetResourceString("ProgDiaLog_Title"),
                          GetResourceString("ErrorMsg_ProgDiaLog_FailedToExportStatusLog"));
            }
            finally
            {
                // Closing again here covers an exception thrown after the writer was opened;
                // errors from this second close are ignored.
                if (l_Writer != null)
                {
                    try
                    {
                        l_Writer.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
