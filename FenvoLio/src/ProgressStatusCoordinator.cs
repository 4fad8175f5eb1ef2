/*
 * Tracks one long task shared by a worker and a progress display. The worker appends timestamped
 * status lines, sets a percentage and marks itself finished, while the display polls the latest
 * status, the cancel flag and the timings. Cancel, status appends and the last-status read share
 * one lock; the other fields are plain reads and writes. StartTime must be set before the timing
 * methods give meaningful spans, and each CStatusUpdate raises change notices for bound views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaTor;


namespace FenvoLio
{
	public class ProgressStatusCoordinator
	{
		private bool m_bIsCancelSet;
		private bool m_bIsWorkerThreadFinished;
		private bool m_bForceUserToCloseDialog;
		private int m_iPctComplete;
		private List<CStatusUpdate> m_listStatusUpdates = new List<CStatusUpdate>();

		private DateTime m_dtStartTime;
		private DateTime m_dtStopTime;

		object m_lock = new object();

		public ProgressStatusCoordinator()
		{
			// Constructor
		}

		public void SetForceUserToCloseDialog(bool bVal)
		{
			m_bForceUserToCloseDialog = bVal;
		}

		public bool ForceUserToCloseDialog()
		{
			return(m_bForceUserToCloseDialog);
		}

		public DateTime StartTime
		{
			get { return m_dtStartTime; }
			set { m_dtStartTime = value; }
		}

		public DateTime StopTime
		{
			get { return m_dtStopTime; }
			set { m_dtStopTime = value; }
		}

		/// <summary>
		/// The stop time is set and the localized cancel line is appended under one lock. AddStatus
		/// takes the same lock again, which works because lock is reentrant on the owning thread.
		/// </summary>
		public void SetCancelFlag()
		{
			lock (m_lock)
			{
				m_bIsCancelSet = true;
				m_dtStopTime = DateTime.Now;
				// Log 'cancel' text so user knows something happened
				this.AddStatus(Common.GetResourceString("ProgressReport_Canceled"));
			}
		}

		public bool IsCancelSet()
		{
			bool bVal = false;
			lock (m_lock)
			{
				bVal = m_bIsCancelSet;
			}
			return(bVal);
		}


		public void AddStatus(string pStatus)
		{
			CStatusUpdate status;
			lock (m_lock)
			{
				status = new CStatusUpdate();
				status.StatusText = pStatus;
				status.TimeOfUpdate = DateTime.Now;
				m_listStatusUpdates.Add(status);
			}
		}

		/// <summary>
		/// With no updates yet, this returns a new, unstored CStatusUpdate with null text and a
		/// default time, so the result is never null.
		/// </summary>
		public CStatusUpdate GetLastStatus()
		{
			CStatusUpdate status = new CStatusUpdate();
			lock (m_lock)
			{
				if ( m_listStatusUpdates.Count > 0 )
				{
					status = m_listStatusUpdates[m_listStatusUpdates.Count - 1];
				}
			}
			return(status);
		}

		public List<CStatusUpdate> GetAllStatus()
		{
			lock (m_lock)
			{
				return(new List<CStatusUpdate>(m_listStatusUpdates));
			}
		}


		// PERCENTAGE ============================================================
		public void SetPercentageComplete(int pPercentage)
		{
			m_iPctComplete = pPercentage;
		}

		public int GetPercentageComplete()
		{
			return(m_iPctComplete);
		}


		public bool IsWorkerThreadFinished()
		{
			return(m_bIsWorkerThreadFinished);
		}

		public void SetWorkerThreadFinished()
		{
			m_bIsWorkerThreadFinished = true;
			m_dtStopTime = DateTime.Now;
		}


		/// <summary>
		/// Once cancel or finish records a stop time later than the start, the span is frozen;
		/// until then it grows with the clock.
		/// </summary>
		public TimeSpan GetElapsedTime()
		{
			if ( m_dtStopTime > m_dtStartTime )
			{
				return( StopTime - StartTime );
			}
			// Use clock to estimate completion time
			return( DateTime.Now - StartTime );
		}

		public TimeSpan GetEstimatedTime()
		{
			// avoid divide by zero
			if (m_iPctComplete == 0)
			{
				return(new TimeSpan(0));
			}
			// Remaining time is elapsed × (100 − pct) / pct, always measured up to now. For
			// example, 25% done after 60 s gives 75 × 60 / 25 = 180 s left.
			return(new TimeSpan( ((100 - m_iPctComplete) * (DateTime.Now - StartTime).Ticks) / m_iPctComplete ));
		}

		// Given percentage of sub-task completed, Min value, and Max value
		// Calculate the percentage for the entire task.
		public static int CalculatePercentageComplete(int pActualCompletion, int pMinPercentage, int pMaxPercentage)
		{
			// The Actual Completion percentage goes from 0 to 100
			// it's really a scale value from 0.0 -> 1.0 which needs to be 
			// scaled to range between (max - min)
			if ( pActualCompletion > 0 )
			{
				// Maps the sub-task's 0–100 onto the min–max band, truncating toward zero. For
				// example, 50 in a band of 20 to 60 gives 20 + 0.5 × 40 = 40. Zero or negative
				// input returns the minimum.
				return((int)(pMinPercentage + ((pActualCompletion / 100.0) * ( pMaxPercentage - pMinPercentage))));
			}
			return(pMinPercentage);
		}
		
	} // End Class
	

    public class CStatusUpdate : NotifyPropertyChanged
    {
        private string m_strStatusText;

        public string StatusText
        {
            get { return m_strStatusText; }
            set {
                    m_strStatusText = value;
                    OnPropertyChanged("StatusText");
                }
        }

        private DateTime m_dtTimeOfUpdate;
        public DateTime TimeOfUpdate
        {
            get { return m_dtTimeOfUpdate; }
            set {
                    m_dtTimeOfUpdate = value;
                    OnPropertyChanged("TimeOfUpdate");
                }
        }
    }
	

}
