/*
 * Base class and static helpers shared by the recovery view models. Each instance holds a display
 * name, an icon path and a current-screen flag that notifies bindings. The static side looks up
 * localized strings from a lazily created ResourceManager and keeps a stack of parent windows that
 * own dialogs. It also raises the UpdateView and StateChanged events and shows message boxes,
 * progress dialogs and the help file. Every message box goes through PopMessageBox, which takes
 * its owner from the parent-window stack and runs on the UI thread.
 */
using System;
using FenvoLio;
using RalbeRo.View;
using System.Windows;
using System.Resources;
using System.Windows.Forms;

namespace RalbeRo.ViewModel
{
    public class BaseViewModel : NotifyPropertyChanged
    {  
        // Stack of parent windows
        static private System.Collections.Generic.List<System.Windows.Window> m_ListParentWindows = new System.Collections.Generic.List<System.Windows.Window>();

        /// <summary>
        /// Retrieves the localized string with the specified key.
        /// </summary>
        /// <param name="strResId">Specifies the Resource Id to Query.</param>
        /// <returns>String value keyed by the specified string.  Empty string if the lookup fails.</returns>
        public static string GetResourceString(string strResId)
        {
            // A null or empty key returns a visible marker text and never reaches the lookup.
            if (string.IsNullOrEmpty(strResId))
            {
                return "<string table error>";
            }

            try
            {
                // The manager is created on first use and kept in the static field, so later
                // lookups reuse it.
                if (m_pRecoveryManagerUIResources == null)
                {
                    // Get result from app manager resource file
                    // base name
                    // assembly

                    m_pRecoveryManagerUIResources = new System.Resources.ResourceManager("RalbeRo.Resources.RecoveryManager",
                        System.Reflection.Assembly.GetExecutingAssembly());
                }

                String strResourceString = "Error";

                if (m_pRecoveryManagerUIResources != null)
                {
                    // ResourceManager.GetString returns null when the key is missing, so callers
                    // can get null here rather than the empty string.
                    strResourceString = m_pRecoveryManagerUIResources.GetString(strResId);

                }

                return strResourceString;
            }
            catch (Exception ex)
            {
                Common.LogError("Failed to get resource string: " + strResId, ex);
            }

            // Reached only after a logged exception: the caller gets an empty string, so a failed
            // lookup shows blank text instead of throwing.
            return string.Empty;
        }

        //#######################################################################
        // Raises the view update event 
        // pSender - sender of the event 
        public static void OnUpdateView(object pSender)
        {
            // The event is static, so every subscriber in the application is called with the given
            // sender and empty arguments; the null check skips the call when nobody has
            // subscribed.
            if (UpdateView != null)
            {
                UpdateView(pSender, new System.EventArgs());
            }
        }

        //#############################################
        // return the current window to be a parent
        // of a dialog window
        //#############################################
        public static Window getCurrentParentWindow()
        {
            // The top of the stack wins. An empty stack or a null top entry falls back to the
            // application's main window, so with nothing pushed, dialogs are owned by the main
            // window.
            if (m_ListParentWindows.Count > 0 && m_ListParentWindows[0] != null)
            {
                return m_ListParentWindows[0];
            }
            else
            {
                return System.Windows.Application.Current.MainWindow;
            }
        }

        // Sets the current window to be the parent of a dialog window
        public static void setCurrentParentWindow(Window owner, string who)
        {
            Common.LogMessage("Parent window push: " + who);
            // Inserting at index 0 makes this window the owner of later dialogs until it is
            // popped.
            m_ListParentWindows.Insert(0, owner);
        }

        // Unset current window as parent
        public static void removeCurrentParentWindow(Window owner, string who)
        {
            Common.LogMessage("Parent window pop: " + who);
            // Pops the top entry by position, so each call must pair with an earlier
            // setCurrentParentWindow in reverse order; on an empty stack RemoveAt throws.
            m_ListParentWindows.RemoveAt(0);
        }

        //
        // Constructor
        //
        public BaseViewModel(string pDisplayName, string pDisplayIconName)
        {
            m_strDisplayName = pDisplayName;
            m_strDisplayIconName = pDisplayIconName;
        }

        // Display Name Display Getter
        public virtual string DisplayName
        {
            get
            {
                return m_strDisplayName;
            }
        }
        
        // Mounted image icon getter
        public virtual string DisplayIconName
        {
            get
            {
                // The prefix turns a bare file name into a resource-relative path, e.g.
                // "mount.png" becomes "Resources/mount.png".
                return "Resources/" + m_strDisplayIconName; //we add the prefix for solution explorer readability
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public virtual bool IsCurrentScreen { get { return m_bIsCurrentScreen; } set { m_bIsCurrentScreen = value; OnPropertyChanged("IsCurrentScreen"); } }

        // member variables
        private string m_strDisplayName;
        private string m_strDisplayIconName;
        private bool m_bIsCurrentScreen;

        // view changed event
        public static event EventHandler UpdateView;

        //###########################################################################
        // public state changed strings
        //###########################################################################
        static public string sStateChangedMounted = "sStateChangedMounted";
        static public string sStateChangedUnmounted = "sStateChangedUnmounted";
        static public string sStateChangedStatusBarMessage = "sStateChangedStatusBarMessage";
        static public string sStateChangedCachedManagementGroups = "sStateChangedCachedManagementGroups";
        static public string sUserPreferencesChanged = "sUserPreferencesChanged";
        static public string sUpgradesAvailableChanged = "sUpgradesAvailableChanged";

        //###########################################################################
        // public state changed event handlers
        //###########################################################################
        public static event System.ComponentModel.PropertyChangedEventHandler StateChanged;


        public static void OnStateChanged(object pSender, string pStateName)
        {
            // Copying the delegate to a local means a subscriber leaving between the null check
            // and the call cannot cause a null invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = StateChanged;


            if (handler != null)
            {
                System.ComponentModel.PropertyChangedEventArgs args = new System.ComponentModel.PropertyChangedEventArgs(pStateName);

                // The state name travels in PropertyName, so listeners compare it with the state
                // strings declared above.
                handler(pSender, args);
            }
        }

        #region STATIC MEMBER VARIABLES
        public static System.Resources.ResourceManager m_pRecoveryManagerUIResources = null;

        public static string m_strAutoMountServiceStatusChanged = "AutoMountServiceStatusChanged";

        #endregion //STATIC MEMBER VARIABLES

        private static string sStatusBarMessage = "";
        public static string StatusBarMessage
        {
            get
            {
                return sStatusBarMessage;
            }
            set
            {
                
                sStatusBarMessage = value;
                // A fresh object is passed as the sender, so listeners must tell what changed by
                // the state name, not by the sender.
                OnStateChanged(new object(),sStateChangedStatusBarMessage);//raise the PropertyChanged event when we change the sStatusBarMessage string
            }
        }
        //################################################
        // Are you sure dialog
        //################################################
        public static System.Windows.MessageBoxResult PopMessageBox(string msg, string title, System.Windows.MessageBoxButton btn, System.Windows.MessageBoxImage icon)
        {
            System.Windows.MessageBoxResult result = System.Windows.MessageBoxResult.None;
            // Invoke runs the box synchronously on the UI thread, so worker threads such as
            // progress-dialog workers can call this and still wait for the user's answer. The
            // closure writes the choice back into result.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
                {
                    result = System.Windows.MessageBox.Show(getCurrentParentWindow(), msg, title, btn, icon);
                }), new object[0]);
            return result;
        }

        // continue prompt
        public static System.Windows.MessageBoxResult ShowQuestion(string title, string pMessage)
        {
            return PopMessageBox(pMessage, title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
        }


        // error dialog
        public static void ShowError(string title, string pMessage)
        {
            PopMessageBox(pMessage, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }

        // error dialog
        public static void ShowError(string title, string pContext, string pMessage)
        {
            
            // Context "Copy" with message "Disk full" gives "Copy:" on the first line and "Disk
            // full" on the next.
            String s = String.Format("{0}:\n{1}", pContext, pMessage);
            PopMessageBox(s, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }

        // error dialog
        public static void ShowError(string title, string pContextItemCategory, string pContextItem, string pMessage)
        {
            
            // Category and item share the first line: "File" and "a.txt" with message "Locked"
            // give "File a.txt:" followed by "Locked".
            String s = String.Format("{0} {1}:\n{2}", pContextItemCategory, pContextItem, pMessage);
            PopMessageBox(s, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }

        // error dialog
        public static System.Windows.MessageBoxResult ShowErrorMessage(string title, string pContextItemCategory, string pContextItem,string pMessage)
        {
            
            // Adds the localized continue prompt as the last line and offers Yes and No, so the
            // return value tells the caller whether to go on.
            String s = String.Format("{0} {1}:\n{2}\n{3}", pContextItemCategory, pContextItem, pMessage, GetResourceString("ErrorMsg_ContinueExecutionPrompt"));
            return PopMessageBox(s, title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Hand);
        }

        // warning dialog
        public static System.Windows.MessageBoxResult ShowWarning(string title, string pMessage)
        {
            return PopMessageBox(pMessage, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
        }

        // warning dialog
        public static System.Windows.MessageBoxResult ShowWarningYesNo(string title, string pMessage)
        {
            return PopMessageBox(pMessage, title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);
        }

        // message dialog
        public static void ShowMessage(string title, string pMessage)
        {
            PopMessageBox(pMessage, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        // info dialog
        public static System.Windows.MessageBoxResult ShowInformation(string title, string pMessage)
        {
            return PopMessageBox(pMessage, title, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk);
        }

        // Show progress dialog
        public static void ShowProgressDialog(string strWindowTitle, bool pCanCancel, 
                                              System.Threading.ParameterizedThreadStart pFunc, string strThreadName)
        {
            // The worker starts before ShowDialog, which blocks this caller until the dialog
            // closes; the dialog is owned by the current parent window.
            ProgressDialog progressDialog = new ProgressDialog(getCurrentParentWindow(), strWindowTitle, pCanCancel);
            progressDialog.StartWorker(pFunc, strThreadName);
            progressDialog.ShowDialog();
        }

        //############################################################
        public static void OpenHelpFile(string strHelpId)
        {
            try
            {
                string sExeFilename = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // The help path is built from the assembly path by changing its extension, e.g.
                // "Tool.exe" becomes "Tool.chm" in the same folder.
                string sHelpFilename = System.IO.Path.ChangeExtension(sExeFilename, ".chm");

                if (System.IO.File.Exists(sHelpFilename))
                {
                    if (!string.IsNullOrEmpty(strHelpId))
                    {
                        // A topic id such as "restore" opens the page "chmoutput/restore.html"
                        // inside the help file; an empty id opens the file at its default page.
                        string strHelpUrl = "chmoutput/" + strHelpId + ".html";
                        System.Windows.Forms.Help.ShowHelp(null, sHelpFilename, HelpNavigator.Topic, strHelpUrl);
                    }
                    else
                        System.Windows.Forms.Help.ShowHelp(null, sHelpFilename);

                    // Returning here skips the not-found error; a missing file or any exception
                    // falls through to it.
                    return;
                }
            }
            catch (Exception ex)
            {
                Common.LogError(ex);
            }

            //did not get help file open so display message
            ShowError(GetResourceString("HelpNotFound"), GetResourceString("HelpNotFound"));

        }



    }
}
