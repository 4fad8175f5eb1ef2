/*
 * Lets the user choose where each recovered item will be written, either one folder for all items
 * or one folder per row of the list. Each list row edits the DestinationPath of its data item
 * through a row TextBox and a row browse button. The all-items box and its browse button edit
 * DefaultDestinationPath on mViewModel. On load the view moves keyboard focus to the first TextBox
 * it finds, and after validation feedback it reselects the row that holds focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Generic;

using RalbeRo.ViewModel;
using static FenvoLio.API;
using FenvoLio;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for RecoverySpecifyDestinationsView
    /// </summary>
    public partial class RecoverySpecifyDestinationsView : RecoveryWizardScreenBaseView
    {
        /// <summary>
        /// Constructorr for the view.
        /// </summary>
        public RecoverySpecifyDestinationsView()
        {
            this.InitializeComponent();

            // Focus is set in Loaded rather than here because the visual tree that the search
            // walks is not built yet inside the constructor.
            this.Loaded += new RoutedEventHandler(RecoverySpecifyDestinationsView_Loaded);
        }
        /// <summary>
        /// Screen's Title.
        /// </summary>
        override public string Title()
        {
            return BaseViewModel.GetResourceString("MsgBoxTitle_SpecifyRecoveryDestination");
        }
        /// <summary>
        /// Routine to validate the values entered on Screen are valid. Show a error messagebox and return false to block the navigation.
        /// </summary>
        override public bool Validate()
        {
            // Base checks run first; if they fail, the destination check never runs and the wait
            // cursor is never shown.
            bool success = base.Validate();
            if (!success)
                return false;

            // OverrideCursor applies to the whole application, so it is cleared
            // straight after the check, before the result is returned.
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                success = mViewModel.ValidateDestinations();
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }

            return success;
        }
        /// <summary>
        /// Purpose of the below function is to visually highlighted (select) the listview item by leaving the inline edit TextBox
        /// on one of the item.
        /// </summary>
        override public void UpdateValidationFeedback()
        {
            // Clearing first means no row stays highlighted when focus is outside every row.
            this.xListView.UnselectAll();

            IInputElement focusedControl = Keyboard.FocusedElement;
            if (null == focusedControl)
            {
                return;
            }

            DependencyObject focusedControlParent = focusedControl as DependencyObject;
            // Walks up from the focused element, for example the TextBox inside a row, until it
            // reaches the containing ListViewItem or runs out of parents.
            while (null != focusedControlParent && !(focusedControlParent is ListViewItem) )
            {
                focusedControlParent = VisualTreeHelper.GetParent(focusedControlParent);
            }
            if (null != focusedControlParent)
            {
                ListViewItem focusedControlListViewItemParent = focusedControlParent as ListViewItem;
                focusedControlListViewItemParent.IsSelected = true;
            }
        }

        void RecoverySpecifyDestinationsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the view re-enters the visual tree, so an existing
            // selection is kept instead of being reset.
            if (xListView.SelectedItems.Count > 0)
                return;

            // Breadth-first search, so the TextBox found is the shallowest one; with the layout in
            // the XAML that is the all-items box two levels down, not a row box nested inside the
            // list's templates.
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(e.OriginalSource as UIElement);

            TextBox firstTextBox = null;

            while (queue.Count > 0)
            {
                DependencyObject dep = queue.Dequeue();
                if (dep is TextBox)
                {
                    firstTextBox = dep as TextBox;
                    break;
                }

                int count = VisualTreeHelper.GetChildrenCount(dep);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(dep, i);
                    // Only FrameworkElement children are queued, so branches under other visual
                    // types are not searched.
                    if (child is FrameworkElement)
                    {
                        queue.Enqueue(child);
                    }
                }
            }

            if(firstTextBox != null)
            {
                firstTextBox.Focus();

                // Same parent walk as UpdateValidationFeedback: a box inside a row gets that row
                // selected, while for the all-items box the walk ends at null and nothing is
                // selected.
                DependencyObject currentNode = firstTextBox;
                while (null != currentNode && !(currentNode is ListViewItem) )
                {
                    currentNode = VisualTreeHelper.GetParent(currentNode);
                }
                if (null != currentNode)
                {
                    ListViewItem currentListViewItemNode = currentNode as ListViewItem;
                    currentListViewItemNode.IsSelected = true;
                }
            }
        }

        #region Control Handlers

        /// <summary>
        /// Listview header clicked event handler.
        /// </summary>
        private void ListViewHeader_Click(object sender, RoutedEventArgs e)
        {
            // ButtonBase.Click is attached on the ListView, so a click on a GridViewColumnHeader
            // bubbles here and is passed to the shared sort handler.
            e.Handled = true;
            MainWindow.ListViewSort_Click(sender, e);
        }

        /// <summary>
        /// Button Browse clicked event handler.
        /// </summary>
        private void xBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Marking the click handled stops it from bubbling to the ListView's ButtonBase.Click
            // handler, which would otherwise treat a row button press as a header click.
            e.Handled = true;

            DependencyObject currentNode = (DependencyObject)e.OriginalSource;

            // Starts from the parent so that the clicked Button, itself a Control, is skipped; the
            // next Control up is expected to be the row's ListViewItem.
            currentNode = VisualTreeHelper.GetParent(currentNode);
            while (!(currentNode is Control))
            {
                currentNode = VisualTreeHelper.GetParent(currentNode);
            }
            // Exact type match: any other Control, including a type derived from ListViewItem,
            // makes the click do nothing.
            if (currentNode.GetType() == typeof(ListViewItem))
            {
                FileSearch fileSearchResult = (currentNode as ListViewItem).Content as FileSearch;

                System.Windows.Forms.FolderBrowserDialog browseDlg = new System.Windows.Forms.FolderBrowserDialog();
                // The dialog opens at the row's current destination; on Cancel the row keeps its
                // path.
                browseDlg.SelectedPath = fileSearchResult.DestinationPath;
                browseDlg.Description = BaseViewModel.GetResourceString("BrowseDialogDescription_SelectFileRecoverDirectory");
                if (System.Windows.Forms.DialogResult.OK != browseDlg.ShowDialog())
                {
                    return;
                }

                fileSearchResult.DestinationPath = browseDlg.SelectedPath;
            }
        }

        /// <summary>
        /// Button Browse clicked event handler.
        /// </summary>
        private void xAllItemsBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderbrowserdlg = new System.Windows.Forms.FolderBrowserDialog();
            // Opens at the default recovery directory from the registry, not at the path currently
            // in the all-items box.
            folderbrowserdlg.SelectedPath = RegistrySettings.GetDefaultRecoveryDirectory();
            System.Windows.Forms.DialogResult dresult= folderbrowserdlg.ShowDialog();
            if (dresult == System.Windows.Forms.DialogResult.OK)
            {
                mViewModel.DefaultDestinationPath = folderbrowserdlg.SelectedPath;
                // Runs only after a folder is accepted; Cancel leaves DefaultDestinationPath
                // unchanged.
                mViewModel.MakeDestinationUnique();
            }
        }
        #endregion Control Handlers
    }
}
