/*
 * Search screen where the user enters a file or folder name filter and a date range. On load,
 * keyboard focus goes to the filter text box. Before the wizard moves on, Validate runs the base
 * check and then tests the filter text held in the shared view model: it must not be empty, must
 * not end in double periods, and must not contain invalid path characters. It stops at the first
 * failure with a localized error box. Each time a date picker's calendar opens, it blacks out
 * dates from two days ahead onward.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalbeRo.ViewModel;
using System.IO;
using System;
using Microsoft.Windows.Controls;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for RecoverySearchView.xaml
    /// </summary>
    public partial class RecoverySearchView : RecoveryWizardScreenBaseView
    {
        public RecoverySearchView()
        {
            InitializeComponent();

            // Focus is set on Loaded because the text box cannot take focus before it is part of
            // the visual tree.
            Loaded += delegate
            {
                // Set focus to file/folder text box
                xFileFolderTextBox.Focus();
            };
            
        }

        public override string Title()
        {
            return BaseViewModel.GetResourceString("WindowTitle_RecoveryWizardFindFilesOrFolders");
        }

        //***************************************************************
        // validation routine
        //***************************************************************
        public override bool Validate()
        {
            if (base.Validate())
            {
                // Validate if file name is empty
                if (string.IsNullOrEmpty(mViewModel.Filter.File))
                {
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ErrorWithFileFilter"),
                                            BaseViewModel.GetResourceString("ErrorMsg_EnterFileFilter"));
                    return false;
                }

                // The select-all filter skips every text check below. The date range is compared
                // after them for every filter, so a start after the end is always rejected.
                if(mViewModel.Filter.File != Model.Global.sSelectAllFilter)//don't do validation if using select all filter
                {

                    // A filter such as "report.." is rejected here.
                    if (mViewModel.Filter.File.EndsWith(".."))
                    {
                        BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ErrorWithFileFilter"),
                            BaseViewModel.GetResourceString("ErrorMsg_ValidationFileFolderTextTwoPeriods"));
                        return false;
                    }

                    // Only the text before the first backslash is checked. "data..\x" fails
                    // because "data.." ends in two periods, while "a\b..\c" passes because the
                    // prefix is "a".
                    if (mViewModel.Filter.File.IndexOf(Path.DirectorySeparatorChar) > -1)
                    {
                        //check file/folder filter before backslash
                        string firstSegment = mViewModel.Filter.File.Substring(0
                            , mViewModel.Filter.File.IndexOf(Path.DirectorySeparatorChar));
                        if (firstSegment.EndsWith(".."))
                        {
                            BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ErrorWithFileFilter"),
                                BaseViewModel.GetResourceString("ErrorMsg_ValidationFileFolderTextDirSeparatorTwoPeriods") + " " + Path.DirectorySeparatorChar);
                            return false;

                        }

                    }

                    // Runs the same check on the first forward slash, and the error names the
                    // separator that was found.
                    if (mViewModel.Filter.File.IndexOf(Path.AltDirectorySeparatorChar) > -1)
                    {
                        //check file/folder filter before forward slash

                        string firstSegment = mViewModel.Filter.File.Substring(0
                            , mViewModel.Filter.File.IndexOf(Path.AltDirectorySeparatorChar));

                        if (firstSegment.EndsWith(".."))
                        {
                            BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ErrorWithFileFilter"),
                                BaseViewModel.GetResourceString("ErrorMsg_ValidationFileFolderTextDirSeparatorTwoPeriods") + " " + Path.AltDirectorySeparatorChar);
                            return false;
                        }

                    }

                    // Each invalid path character present is gathered once, in the order
                    // GetInvalidPathChars returns them, so the error lists all of them together
                    // rather than only the first.
                    string invalidPathChars = string.Empty;

                    char[] ipc = Path.GetInvalidPathChars();
                    for (int i = 0; i < ipc.Length; i++)
                    {
                        if (mViewModel.Filter.File.Contains(ipc[i]))
                        {
                            invalidPathChars += ipc[i];
                        }
                    }

                    if (!string.IsNullOrEmpty(invalidPathChars))
                    {
                        BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ErrorWithFileFilter"),
                            BaseViewModel.GetResourceString("ErrorMsg_ValidationFileFolderTextInvalidPathChars") + " " + invalidPathChars);
                        return false;
                    }

                }

                if (mViewModel.Filter.DateStart > mViewModel.Filter.DateEnd)
                {
                    BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ApplyFilter"),
                                            BaseViewModel.GetResourceString("DateValidation"));

                    return false;
                }


                return true;
            }
            else
                return false;
        }

        public override void UpdateValidationFeedback()
        {
            // Pushes the current text to the bound source so the view model holds exactly what was
            // typed before it is checked.
            xFileFolderTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Marks the click handled so it goes no further; this handler does no clearing itself.
            e.Handled = true;
        }

        private void xBlackoutDate_CalenderOpened(object sender, RoutedEventArgs e)
        {
            ((Microsoft.Windows.Controls.DatePicker)sender).BlackoutDates.Add(new Microsoft.Windows.Controls.CalendarDateRange(System.DateTime.Now.AddDays(2), System.DateTime.Now.AddYears(5)));
        }
    }
}
