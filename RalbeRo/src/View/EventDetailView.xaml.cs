/*
 * Shows one EventLogEntry read-only by copying its category, level, instance id, machine, message,
 * source and both timestamps into text blocks.
 */
using System.Windows.Controls;
using System.Diagnostics;

namespace RalbeRo.View
{
    /// <summary>
    /// EventDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class EventDetailView : ValidationBaseView
    {
        public EventDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent creates the named text
        /// blocks before they are filled.
        /// </summary>
        public EventDetailView(System.Diagnostics.EventLogEntry logEntry)
            : this()
        {
            xCategoryTextBox.Text = logEntry.Category;
            xLevelTextBox.Text = logEntry.EntryType.ToString();
            xEventIDTextBox.Text = logEntry.InstanceId.ToString(); ;
            xMachineNameTextBox.Text = logEntry.MachineName;
            xDescriptionTextBox.Text = logEntry.Message;
            xSourceTextBox.Text = logEntry.Source;
            xTimeGeneratedTextBox.Text = logEntry.TimeGenerated.ToString();
            xTimeWrittenTextBox.Text = logEntry.TimeWritten.ToString();

        }
    }
}
