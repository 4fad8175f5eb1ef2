/*
 * Edit view for a list of auto-mount policies: the constructor hands the list to the view model,
 * OK validation runs the WPF checks before the view model applies the edit, and header clicks go
 * to the shared sort handler.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RalbeRo.ViewModel;
using static FenvoLio.API;

namespace RalbeRo.View
{
    /// <summary>
    /// Interaction logic for AutoMountPolicyEditView.xaml
    /// </summary>
    public partial class AutoMountPolicyEditView : ValidationBaseView
    {
        public AutoMountPolicyEditView(List<AutoMountPolicy> pList)
        {
            InitializeComponent();
            this.xViewModel.SetSelectedEditItems(pList);
            // Clearing the selection on every change keeps the list display-only; the nested
            // SelectionChanged this raises finds nothing left to clear.
            this.xListView.SelectionChanged += new SelectionChangedEventHandler(
                delegate(object sender, SelectionChangedEventArgs e)
                {
                    ((ListView)sender).SelectedItem = null;
                }
            );
        }

        /// <summary>
        /// base.validate example:  fail validation if WPF-validation fails
        /// </summary>
        /// <returns></returns>
        public override bool Validate()
        {
            bool bValid = base.Validate();
            if (!bValid)
                return false;

            return this.xViewModel.EditAutoMountPolicy();
        }

        private void ListViewHeader_Click(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops the click from bubbling further before the shared
            // sorter runs.
            e.Handled = true;
            MainWindow.ListViewSort_Click(sender, e);
        }

    }
}
