/*
 * Shared constants: placeholder strings for selection lists, the date range and short date format
 * used by filters, and the topic ids passed to BaseViewModel.OpenHelpFile to open a help page.
 */
using System;

namespace RalbeRo.Model
{
  public static class Global {
    public const string sSelectBlank = " ";
    public const string sSelectFake = "*****";
    public static readonly string sSelectAllFilter = "*";
    /// <summary>
    /// "d" is the .NET standard short date pattern, so the output follows the current culture.
    /// </summary>
    public const string sDateFormat = "d";
    /// <summary>
    /// With the end value, this runs from the first DateTime day to late in year 9999, so a filter
    /// between the two accepts practically any recorded date.
    /// </summary>
    public static readonly DateTime sSelectAllFilterDateStart = new DateTime(1, 1, 1);
    public static readonly DateTime sSelectAllFilterDateEnd = new DateTime(9999, 9, 9, 23, 59, 59);

        public const string m_strHelpHTMLId_AddCredentials = "AddCredentials";
        public const string m_strHelpHTMLId_AddPolicy = "AddPolicy";
        public const string m_strHelpHTMLId_AutoUpgrade = "AutomaticallyUpgrade";
        public const string m_strHelpHTMLId_AutoMount = "AutoMount";
        public const string m_strHelpHTMLId_DeleteCredentials = "DeleteCredentials";
        public const string m_strHelpHTMLId_EditCredentials = "EditCredentials";
        public const string m_strHelpHTMLId_EditPolicy = "EditPolicy";
        public const string m_strHelpHTMLId_ManageSnapshots = "ManageSnapshots";
        public const string m_strHelpHTMLId_MonitorAutoMountService = "MonitorAutoMountService";
        public const string m_strHelpHTMLId_PauseStartPolicy = "PauseStartPolicy";
        public const string m_strHelpHTMLId_Preferences = "Preferences";
        public const string m_strHelpHTMLId_RecoveryWizard = "RecoveryWizard";
        public const string m_strHelpHTMLId_RemovePolicy = "RemovePolicy";
        public const string m_strHelpHTMLId_AvailableUpgrades = "UpgradingRecoveryManager";
  }
}
