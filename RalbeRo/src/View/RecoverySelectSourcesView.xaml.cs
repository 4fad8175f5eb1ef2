/*
 * Lets the user move items from a search-result list into a selection list and back. The Add and
 * Remove buttons and left double-clicks on rows all lead into AddItemsToSelection or
 * RemoveItemsFromSelection. These gather the highlighted rows as FileSearch objects and hand them
 * to the shared view model, which changes the collections. Validate blocks leaving the screen
 * while the selection list is empty. A further button asks the view model to show more snapshots
 * to mount.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using static FenvoLio.API;
using RalbeRo.ViewModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalbeRo.View
{
   
    /// <summary>
    /// Interaction logic for RecoverySelectSourcesView.xaml
    /// </summary>
    public partial class RecoverySelectSourcesView : RecoveryWizardScreenBaseView
    {
        public RecoverySelectSourcesView()
        {
            InitializeComponent();
        }

        public override string Title()
        {
            return BaseViewModel.GetResourceString("WindowTitle_RecoveryWizardSelectFilesOrFolders");
        }

        //***************************************************************
        // validation routine
        //***************************************************************
        public override bool Validate()
        {
            // Counts the rows shown in the selection list, so the check follows whatever the view
            // model has put there.
            if (xSelectedListView.Items.Count < 1)
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("WindowTitle_RecoveryWizardSelectFilesOrFolders"),
                                        BaseViewModel.GetResourceString("ErrorMsg_NoItemsSelected"));
                return false;
            }
            else
                return true;
        }

        //***************************************************************
        // ListView header click event handling routine
        //***************************************************************
        private void ListViewHeader_Click(object sender, RoutedEventArgs e)
        {
            // The null check keeps a call without event arguments from throwing.
            if (e != null)
            {
                e.Handled = true;
            }

            // Apply wait cursor to mouse pointer
            Mouse.OverrideCursor = Cursors.Wait;

            MainWindow.ListViewSort_Click(sender, e);

            // Revert mouse pointer back
            Mouse.OverrideCursor = null;
        }

        //***************************************************************
        // Add button click event handling routine
        //***************************************************************
        private void xAddButton_Click(object sender, RoutedEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
            }

            // Apply wait cursor to mouse pointer
            Mouse.OverrideCursor = Cursors.Wait;

            AddItemsToSelection();

            // Revert mouse pointer back
            Mouse.OverrideCursor = null;
        }

        //***************************************************************
        // Remove button click event handling routine
        //***************************************************************
        private void xRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
            }

            // Apply wait cursor to mouse pointer
            Mouse.OverrideCursor = Cursors.Wait;

            RemoveItemsFromSelection();

            // Revert mouse pointer back
            Mouse.OverrideCursor = null;
        }

        //***************************************************************
        // Mouse double climk event handling routine
        //***************************************************************
        private void xSearchResultListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Get control clicked on
                DependencyObject ctrl = (DependencyObject)e.OriginalSource;

                // Walk up the tree till we get the parent control
                while (!(ctrl is Control))
                {
                    ctrl = VisualTreeHelper.GetParent(ctrl);
                }

                // If it is a List View Item
                if (ctrl.GetType() == typeof(ListViewItem))
                {
                    AddItemsToSelection();
                }
            }
        }

        //***************************************************************
        // Mouse double climk event handling routine
        //***************************************************************
        private void xSelectedListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Get control clicked on
                DependencyObject ctrl = (DependencyObject)e.OriginalSource;

                // Walk up the tree till we get the parent control
                while (!(ctrl is Control))
                {
                    ctrl = VisualTreeHelper.GetParent(ctrl);
                }

                // If it is a List View Item
                if (ctrl.GetType() == typeof(ListViewItem))
                {
                    RemoveItemsFromSelection();
                }
            }
        }

        //*************************************************************
        // Adds selected items from search result to the selection list
        //*************************************************************
        private void AddItemsToSelection()
        {
            // No items to add
            if (xSearchResultListView.Items.Count == 0) return;

            // Check to see if any items were selected
            if (xSearchResultListView.SelectedItems.Count < 1)
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ErrorAddingSelectedItems"),
                                        BaseViewModel.GetResourceString("ErrorMsg_NoItemsSelected"));
                return;
            }

            // Create list of file search elements to add
            List<FileSearch> pFileSearch = new List<FileSearch>();

            // Add all items to list
            foreach (object fileSearch in xSearchResultListView.SelectedItems)
            {
                pFileSearch.Add(fileSearch as FileSearch);
            }

            // Add items to selection
            mViewModel.SelectionAddItems(pFileSearch);
        }

        //***********************************************************************
        // Removes selected items from selection
        //***********************************************************************
        private void RemoveItemsFromSelection()
        {
            // No items to remove
            if (xSelectedListView.Items.Count == 0) return;

            // Check to see if any items were selected
            if (xSelectedListView.SelectedItems.Count < 1)
            {
                BaseViewModel.ShowError(BaseViewModel.GetResourceString("MsgBoxTitle_ErrorRemovingSelectedItems"),
                                        BaseViewModel.GetResourceString("ErrorMsg_NoItemsSelected"));
                return;
            }

            // Create list of file search elements to remove
            List<FileSearch> pFileSearch = new List<FileSearch>();

            // Add all items to list
            foreach (object fileSearch in xSelectedListView.SelectedItems)
            {
                pFileSearch.Add(fileSearch as FileSearch);
            }

            // Remove items from selection
            mViewModel.SelectionRemoveItems(pFileSearch);
        }

        private void OnBtnClick_MountMoreSnaps(object sender, RoutedEventArgs e)
        {
            // Hands the request straight to the view model, with no validation or cursor change.
            mViewModel.ShowMountAdditionalSnapshots();
        }

    }
}
