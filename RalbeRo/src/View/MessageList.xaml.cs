/*
 * Modal list dialog: the caller supplies title, header, footer and the strings to show; Yes sets
 * DialogResult to true, and load and close register and unregister the window with BaseViewModel
 * under the same "MessageList" tag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RalbeRo.ViewModel;

namespace RalbeRo.View
{
    /// <summary>
    /// MessageList: A generic list confirmation dialog
    /// </summary>
    public partial class MessageList : Window
    {
        public MessageList(string pWindowTitle, string pHeader, string pFooter, List<string> pDisplayItems) 
        {
            InitializeComponent();
            // Owned by the application's main window, so it stays above it.
            this.Owner = Application.Current.MainWindow;
            this.Title = pWindowTitle;
            this.xListBoxMessages.DataContext = pDisplayItems;
            this.xHeaderLabel.Content = pHeader;
            this.xFooterLabel.Content = pFooter;
        }

        // yes button clicked
       void xYesButton_Click(Object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and hands true back to
            // the caller.
            this.DialogResult = true;  
        }

        // listbox: nothing should stay selected
        void xListBoxMessages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting the index to -1 raises SelectionChanged once more, which then finds
            // nothing selected.
            this.xListBoxMessages.SelectedIndex = -1;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            BaseViewModel.removeCurrentParentWindow(this, "MessageList");
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BaseViewModel.setCurrentParentWindow(this, "MessageList");   
        }

    }
}
