/*
 * Keeps a single instance running by holding a named system mutex from startup to exit, and makes
 * the UI use the thread's current culture. It also turns unhandled exceptions into message boxes.
 * Exceptions raised on the dispatcher are marked handled, so the application keeps running.
 * Exceptions that reach the application domain show a closing note and then kill the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using RalbeRo.ViewModel;
using System.Threading;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Threading;

namespace RalbeRo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Owned by this process only when OnStartup created it; null otherwise, so OnExit knows
        /// whether to release it.
        /// </summary>
        private Mutex mMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool userMutexOwnership = false;

            try
            {
                // Because initiallyOwned is true, the out flag becomes true only if this call
                // created the named mutex. If the constructor throws, the flag stays false and
                // this instance exits as though another were running.
                mMutex = new Mutex(true, "RecoveryManager", out userMutexOwnership);
            }
            catch
            {
            }

            if (userMutexOwnership == false)
            {
                MessageBox.Show(BaseViewModel.GetResourceString("ErrorMsg_AnotherInstanceRunning"),
                                BaseViewModel.GetResourceString("LBL_ProductName"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);

                // Cleared so that OnExit does not try to release a mutex this process never owned,
                // which would throw.
                mMutex = null;
                Application.Current.Shutdown();
                return;
            }

            // The UI culture is copied from the formatting culture so that both follow the same
            // setting on this thread.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            // WPF elements format bound values in en-US by default. This metadata override makes
            // bindings follow the current culture, and it can run only once per type, before any
            // element is created.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Both handlers are attached only after the single-instance check passes, so a second
            // instance exits without them.
            Application.Current.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (mMutex != null)
            {
                mMutex.ReleaseMutex();
            }

            base.OnExit(e);
        }

        void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher loop alive, so errors on the UI
            // thread are reported and the application continues.
            e.Handled = true;
            ShowError(e.Exception, false);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ShowError(e.ExceptionObject as Exception, true);
            // An application-domain exception cannot be recovered, so the process is killed once
            // the user closes the message box.
            Process.GetCurrentProcess().Kill();
        }

        private void ShowError(Exception pException, bool pCloseMessage)
        {
            String messageSource = BaseViewModel.GetResourceString("LBL_ProductName");
            String messageText = BaseViewModel.GetResourceString("LBL_Error");
            if (pException.InnerException != null)
            {
                // When there is an inner exception, its source and message are shown in place of
                // the wrapper's.
                messageSource = pException.InnerException.Source;
                messageText = pException.InnerException.Message;
            }
            else if (pException != null)
            {
                messageSource = pException.Source;
                messageText = pException.Message;
            }

            String caption = String.Format("{0} {1}", messageSource, BaseViewModel.GetResourceString("LBL_Error")); ; 

            if (pCloseMessage)
            {
                // The closing note is appended only on the application-domain path, where the
                // process is about to be killed.
                messageText += "\n\n" + BaseViewModel.GetResourceString("ErrorMsg_ExceptionApplicationWillClose");
            }

            MessageBox.Show(messageText, 
                            caption,
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);

        }
    }
}
