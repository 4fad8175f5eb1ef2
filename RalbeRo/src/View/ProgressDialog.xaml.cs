/*
 * Shows a progress window for a worker thread that reports through a shared
 * ProgressStatusCoordinator. StartWorker passes the coordinator to the new thread as its start
 * parameter and starts a 100 ms dispatcher timer. Each tick copies the status text, elapsed and
 * estimated times and percent from the coordinator into the labels. Once the worker marks itself
 * finished, a second timer waits a registry-configured delay before the dialog closes itself; a
 * cancelled worker closes it as soon as its thread has ended. Until PrepareToClose has been
 * called, any attempt by the user to close the window becomes a cancel request.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FenvoLio;
using RalbeRo.ViewModel;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : System.Windows.Window
    {
        #region private
        /// <summary>
        /// Set only by PrepareToClose; while false, OnClosing refuses every close and requests
        /// cancellation instead.
        /// </summary>
        private bool m_bAllowClose;
        private bool m_bCanCancel = true;
        /// <summary>
        /// True while the modal log window from OnMore is open, which keeps OnTimer from closing
        /// the dialog underneath it.
        /// </summary>
        private bool m_bProgressDialogLogOpen;
        /// <summary>
        /// Shared with the worker thread and the log window; progress, status and cancellation all
        /// pass through this one object.
        /// </summary>
        private ProgressStatusCoordinator m_pCoordinator = new ProgressStatusCoordinator();
        private Thread m_pWorkerThread;
        public DispatcherTimer m_pStatusTimer;
        public DispatcherTimer m_pDelayTimer;
        /// <summary>
        /// Set by the delay timer's tick; together with the worker's finished flag it allows the
        /// automatic close.
        /// </summary>
        private bool m_bDelayTimerDone;
        private bool m_bInTimer;
        private Duration m_Duration;
        private DoubleAnimation m_pDoubleAnimation;
        #endregion

        #region public
        /// <summary>
        /// Creates the progress dialog.
        /// </summary>
        /// <param name="OwnerWindow"></param>
        /// <param name="pTitle"></param>
        /// <param name="pCanCancel"></param>
        public ProgressDialog(Window OwnerWindow, string pTitle, bool pCanCancel)
        {
            this.InitializeComponent();

            Owner = OwnerWindow;

            Title = pTitle;
            xCancelButton.IsEnabled = pCanCancel;
            m_bCanCancel = pCanCancel;
            // Length of each progress bar animation started in OnTimer.
            m_Duration = new Duration(TimeSpan.FromSeconds(.2));

            xPercentageTextBlock.Content = m_pCoordinator.GetPercentageComplete().ToString();

        }
        
        /// <summary>
        /// This method will be called after the form is initilized and loaded. 
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            // Registered here and removed in OnClosed under the same key, so the two calls must
            // stay matched.
            BaseViewModel.setCurrentParentWindow(this, "ProgressDialog");
        }

        /// <summary>
        /// Starts the worker thread and the timer that updates the GUI.
        /// </summary>
        /// <param name="pFunc"></param>
        public void StartWorker(ParameterizedThreadStart pFunc, String strThreadName)
        {
            m_pWorkerThread = new Thread(pFunc);
            m_pWorkerThread.Name = strThreadName;
            // The coordinator is the thread parameter, so pFunc must cast it back to
            // ProgressStatusCoordinator and report through it.
            m_pWorkerThread.Start((object) m_pCoordinator);

            m_pCoordinator.StartTime = DateTime.Now;
            // Start a timer that triggers the updating of the GUI
            m_pStatusTimer = new DispatcherTimer();
            // Ticks run on the UI thread, so the handler may touch controls directly while the
            // worker only writes to the coordinator.
            m_pStatusTimer.Interval = TimeSpan.FromMilliseconds(100);
            m_pStatusTimer.Tick += new EventHandler(OnTimer);
            m_pStatusTimer.Start();
        }

        /// <summary>
        /// Shows the given status message.
        /// </summary>
        /// <param name="pProgressMessage"></param>
        public void ProgressMessage(String pProgressMessage)
        {
            this.xStatusTextBlock.Content = pProgressMessage;
        }


        #endregion

        #region private methods
        private void OnTimer(Object sender, EventArgs e)
        {
            // If we haven't finished processing the last timer tick, let's
            // just drop this one.  Prevents overlapping events 
            // (no real need to queue them up)
            if (m_bInTimer)
            {
                return;
            }

            m_bInTimer = true;

            xStatusTextBlock.Content = m_pCoordinator.GetLastStatus().StatusText;
            // TimeSpan text such as 00:01:23.4560000 is cut at the first dot, giving 00:01:23.
            xElapsedTimeTextBlock.Content = m_pCoordinator.GetElapsedTime().ToString().Split('.')[0];
            xEstimatedTimeTextBlock.Content = m_pCoordinator.GetEstimatedTime().ToString().Split('.')[0];
            
            if (xProgressBar.Value != m_pCoordinator.GetPercentageComplete())
            {
                // Animates from the bar's current value to the new percent, e.g. from 40 to 90
                // over 0.2 s, while the text label jumps straight to 90.
                m_pDoubleAnimation = new DoubleAnimation(xProgressBar.Value, m_pCoordinator.GetPercentageComplete(), m_Duration);
                xProgressBar.BeginAnimation(ProgressBar.ValueProperty, m_pDoubleAnimation);                
                xPercentageTextBlock.Content = m_pCoordinator.GetPercentageComplete().ToString();
            }

            // The null check starts the delay timer only once, on the first tick that sees the
            // worker finished.
            if (m_pCoordinator.IsWorkerThreadFinished() && m_pDelayTimer == null)
            {
                // Start a timer that triggers the closing of the dialog in x seconds
                m_pDelayTimer = new DispatcherTimer();
                // The setting is in seconds, so a value of 3 gives a 3000 ms interval; until it
                // ticks, the finished dialog stays visible.
                m_pDelayTimer.Interval = TimeSpan.FromMilliseconds(1000 * RegistrySettings.GetProgressStatusCloseWaitTimeInSeconds());
                m_pDelayTimer.Tick += new EventHandler(OnDelayTimer);
                m_pDelayTimer.Start();
            }

            // A cancelled worker may return without marking itself finished, so this second branch
            // closes the dialog once its thread is no longer alive.
            if ((m_pCoordinator.IsWorkerThreadFinished() && m_bDelayTimerDone) ||
                (m_pCoordinator.IsCancelSet() && !m_pWorkerThread.IsAlive))
            {
                // Only close the dialog if the progress status log is not open. When done with the progress dialog
                // the worker thread will stop this timer once the log window closes.
                if (!m_bProgressDialogLogOpen)
                {
                    // Here means everything is done. Stop the status timer. 
                    m_pStatusTimer.Stop();

                    // When the coordinator asks for the user to close, Cancel is swapped for a
                    // Close button whose handler calls PrepareToClose and then Close.
                    if (!m_pCoordinator.ForceUserToCloseDialog())
                    {
                        PrepareToClose();
                        Close();
                    }
                    else
                    {
                        xCancelButton.Visibility = Visibility.Hidden;
                        xCloseButton.Visibility = Visibility.Visible;
                    }
                }
            }

            m_bInTimer = false;
        }

        private void OnDelayTimer(Object sender, EventArgs e)
        {
            // The delay timer is stopped here; the flag only needs to become true once.
            m_pDelayTimer.Stop();
            m_bDelayTimerDone = true;            
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Common.LogMessage("Progress Window: "+Title+" - cancel button has been clicked");
            // Only sets the flag; the worker must poll IsCancelSet and end itself, after which
            // OnTimer closes the dialog.
            m_pCoordinator.SetCancelFlag();
        }

        private void OnMore(object sender, RoutedEventArgs e)
        {
            // Set before ShowDialog blocks and cleared after it returns, so ticks during the log
            // window leave the dialog open; the status timer keeps running and closes it on a
            // later tick.
            m_bProgressDialogLogOpen = true;

            ProgressDialogLog paDialog = new ProgressDialogLog(m_pCoordinator);
            paDialog.SizeToContent = SizeToContent.Manual;
            paDialog.Height = 400;
            paDialog.Width = 600;
            paDialog.ShowDialog();
            m_bProgressDialogLogOpen = false;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            PrepareToClose();
            Close();
        }
        #endregion

        /// <summary>
        /// Allows the dialog to be closed.
        /// </summary>
        public void PrepareToClose()
        {
            m_bAllowClose = true; 
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            // The close goes ahead only after PrepareToClose, and activation is handed back to the
            // owner window.
            if (m_bAllowClose)
            {
                if (Owner != null)
                {
                    Owner.Activate();
                }
            }
            else
            {
                if (m_bCanCancel)
                {
                    //
                    // Allow user to cancel with close button
                    //
                    xCancelButton.IsEnabled = false;
                    m_pCoordinator.SetCancelFlag();
                }

                // An unprepared close, such as from the window's own close box, is always refused;
                // it becomes a cancel request, and the timer closes the window once the worker has
                // stopped.
                e.Cancel = true;
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            BaseViewModel.removeCurrentParentWindow(this, "ProgressDialog");
        }

    }
}
