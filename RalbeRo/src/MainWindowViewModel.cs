/*
 * Holds the main window's screens and tracks which one is shown. LoadViews takes the view models
 * of the recovery wizard, snapshot and auto-mount views, registers each by its DisplayName and
 * makes the wizard current. Show, called directly or through ShowCommand, moves the
 * IsCurrentScreen flag to the named screen and raises CurrentItem. Separately, a shared
 * StateChanged notification makes it re-read the downloaded package list and set UpgradesAvailable
 * when a listed package is newer than this assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RalbeRo.ViewModel;
using FenvoLio;


using System.Collections.ObjectModel;
using RalbeRo.View;
using RalbeRo.Model;
using System.ComponentModel;
using System.Xml;
using System.IO;


namespace RalbeRo
{
    class MainWindowViewModel : BaseViewModel
    {
        private RelayCommand<string> mShowCommand;
        /// <summary>
        /// Keyed by DisplayName; Add throws on a repeated name, so the three screens must have
        /// distinct display names.
        /// </summary>
        private Dictionary<string, BaseViewModel> mScreenMap = new Dictionary<string, BaseViewModel>();
        private ObservableCollection<BaseViewModel> mScreenCollection = new ObservableCollection<BaseViewModel>();
        BaseViewModel mCurrentScreenObject;
        string mCurrentScreenName;
        bool mUpgradesAvailable = false;
        public string m_UpgradeXmlName = "upgrades.xml";

        public MainWindowViewModel() : base(GetResourceString("LBL_ProductName"), "")
        {
            // StateChanged is static on BaseViewModel, so an upgrade notification from any view
            // model reaches this instance, and the subscription keeps it referenced.
            BaseViewModel.StateChanged += new PropertyChangedEventHandler(BaseViewModelStateChangedHandler);
        }

        private void BaseViewModelStateChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == BaseViewModel.sUpgradesAvailableChanged)
            {
                // The directory and the file name are joined with no separator, so the stored
                // download directory must already end with one.
                this.UpgradesAvailable = this.AreUpgradesAvailable(FenvoLio.RegistrySettings.GetOLUDownloadDirectory() + m_UpgradeXmlName);
            }
        }
                
        public bool UpgradesAvailable
        {
            get { return mUpgradesAvailable; }
            set { mUpgradesAvailable = value; OnPropertyChanged("UpgradesAvailable"); }
        }

        public void LoadViews(RecoveryWizardView pRWV, ManageSnapshotsView pMSV, AutoMountPolicyView pAMPV)
        {
            if (pRWV == null || pMSV == null || pAMPV == null)
            {
                Common.LogError("Either of three views found to be null, RecoveryWizard, " +
                                       "Managesnapshot Or AutomountPolicy");
                return;
            }
            BaseViewModel viewModel = pRWV.xViewModel; 
            mScreenCollection.Add(viewModel);
            mScreenMap.Add(viewModel.DisplayName, viewModel);

            mCurrentScreenName = viewModel.DisplayName;
            mCurrentScreenObject = viewModel;

            // Show reads mCurrentScreenObject, which is why it is set just above before the first
            // Show; only the wizard is in the map at this point, and the other two are added
            // after.
            this.Show(mCurrentScreenName);

            viewModel = pMSV.xViewModel;
            mScreenCollection.Add(viewModel);
            mScreenMap.Add(viewModel.DisplayName, viewModel);

            viewModel = pAMPV.xAutoMountPolicyViewModel;
            mScreenCollection.Add(viewModel);
            mScreenMap.Add(viewModel.DisplayName, viewModel);

        }
        
        public RelayCommand<string> ShowCommand
        {
            get
            {
                if (mShowCommand == null)
                {
                    mShowCommand = new RelayCommand<string>((param) => this.Show(param));
                }
                return mShowCommand;
            }
        }

        public void Show(string pScreenName)
        {
            // Reads the previous screen, so Show must not run before LoadViews; a name not in
            // mScreenMap throws KeyNotFoundException after the old screen's flag was already
            // cleared.
            mCurrentScreenObject.IsCurrentScreen = false;
            mCurrentScreenName = pScreenName;
            mCurrentScreenObject = mScreenMap[pScreenName];
            mCurrentScreenObject.IsCurrentScreen = true;

            OnPropertyChanged("CurrentItem");
        }

        public ObservableCollection<BaseViewModel> Items
        {
            get
            {
                return this.mScreenCollection;
            }
        }

        public BaseViewModel CurrentItem
        {
            get
            {
                return this.mCurrentScreenObject;
            }
        }

        public bool AreUpgradesAvailable(string UpgradeXmlpath)
        {
            bool isUpgradeAvailable = false;
            if (File.Exists(UpgradeXmlpath))
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                xdoc.Load(UpgradeXmlpath);

                XmlNodeList xnl = xdoc.SelectNodes("/Packages/NonNSMPackages/NonNSM/Description");
                Version assemblyVersion = this.GetType().Assembly.GetName().Version;
                string strServerVersion = string.Empty;
                string strFileName = string.Empty;
                Version serverVersion = new Version();
                XmlNode lastnode = null;
                // Only Description nodes containing the product name count; for each one, the
                // sibling Version and Filename are read from its parent, and the first entry whose
                // version exceeds this assembly's version ends the search with true.
                foreach (XmlNode xn in xnl)
                {
                    strServerVersion = string.Empty;
                    strFileName = string.Empty;
                    if (xn.InnerText.Contains(RecoveryManagerOLUSupport.m_strManifestProductDescription))
                    {
                        lastnode = xn.ParentNode;
                        foreach (XmlNode node in lastnode.ChildNodes)
                        {
                            if (node.Name == "Version")
                            {
                                strServerVersion = node.InnerText;
                            }
                            else if (node.Name == "Filename")
                            {
                                strFileName = node.InnerText;
                            }
                            if (!String.IsNullOrEmpty(strServerVersion) && !String.IsNullOrEmpty(strFileName))
                            {
                                serverVersion = new Version(strServerVersion);
                                if (serverVersion > assemblyVersion)
                                {
                                    isUpgradeAvailable = true;
                                    return isUpgradeAvailable;
                                }

                            }
                        }
                    }
                }
            }
            return isUpgradeAvailable;
        }
    }
}
