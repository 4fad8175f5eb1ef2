/*
 * Dialog frame that places a caller's UserControl in its dock panel under the given owner and
 * title. OK is accepted only when validation passes: a ValidationBaseView content refreshes its
 * feedback and validates itself, while any other control falls back to MainWindow.IsValid over the
 * whole dialog. The extra constructors chain to the three-argument one, then adjust button
 * visibility or the Cancel label; on closing, a ValidationBaseView content receives the window's
 * position and size to store.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalbeRo.ViewModel;
using System.ComponentModel;


// OKCancelDialog DialogWindow
namespace RalbeRo.View
{
    public partial class OkCancelDialog : Window
    {
        /// <summary>
        /// Null when the content is not a ValidationBaseView.
        /// </summary>
        private ValidationBaseView mValidationBaseView = null;

        public OkCancelDialog(Window OwnerWindow, string pTitle, UserControl pUserControl, bool pOKVisible, string pCancelButtonText) 
            : this(OwnerWindow, pTitle, pUserControl)
        {
            // Hidden, not Collapsed, so the button keeps its layout space.
            this.xOkButton.Visibility = pOKVisible ? Visibility.Visible : Visibility.Hidden;
            // A null or whitespace-only label keeps the Cancel text from the markup.
            if ((pCancelButtonText != null) && (pCancelButtonText.Trim().Length > 0))
            {
                xCancelButton.Content = pCancelButtonText;
            }
        }

        public OkCancelDialog(Window OwnerWindow, string pTitle, UserControl pUserControl, bool pCancelVisible)
            : this(OwnerWindow, pTitle, pUserControl)
        {
            if (!pCancelVisible)
            {
                // Inside this branch pCancelVisible is false, so OK moves to grid column 1 and the
                // expression below always yields Hidden.
                Grid.SetColumn(xOkButton, 1);
                this.xCancelButton.Visibility = pCancelVisible ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public OkCancelDialog(Window OwnerWindow, string pTitle, UserControl pUserControl) 
        {
            InitializeComponent();
            Owner = OwnerWindow;
            Title = pTitle;
            xDockPanel.Children.Add(pUserControl);
            mValidationBaseView = pUserControl as ValidationBaseView;

        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BaseViewModel.setCurrentParentWindow(this, "OkCancelDialog: " + this.Title);   
        }

        /// <summary>
        /// Adds another child beside any existing one and retargets validation at the new control,
        /// which may set the field back to null.
        /// </summary>
        public void SetUserControl(UserControl pUserControl)
        {
            xDockPanel.Children.Add(pUserControl);
            mValidationBaseView = pUserControl as ValidationBaseView;
        }

        private void xOkButton_Click(object sender, RoutedEventArgs e)
        {
            if (mValidationBaseView == null)
            {
                if (MainWindow.IsValid(this)) // walk all children and return true/false if anything has a validation error
                    this.DialogResult = true;   
            }
            else
            {
                mValidationBaseView.UpdateValidationFeedback();
                if (mValidationBaseView.Validate())
                    this.DialogResult = true;   
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            BaseViewModel.removeCurrentParentWindow(this, "OkCancelDialog: " + this.Title);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Top, Left, Width and Height are truncated to whole numbers; any exception is
                // shown in a message box and the close still proceeds.
                if (mValidationBaseView != null)
                    mValidationBaseView.StoreWindowLastPos(
                        (int)this.Top,
                        (int)this.Left,
                        (int)this.Width,
                        (int)this.Height);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error closing main window: " + ex.Message + ex.StackTrace);
            }
        }
    }
}
