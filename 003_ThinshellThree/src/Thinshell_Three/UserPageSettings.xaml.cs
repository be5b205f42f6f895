/*
 * Fills one tile container with the cpl entries from a CShellApp.settings DataContext. The view
 * model is created once and bound in the constructor. Each settings assignment or UpdateUI call
 * replaces its CplList with a fresh copy of the settings' list and points ItemsSource at it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using CShellApp;

namespace Thinshell_Three
{
    public partial class UserPageSettings : Page
    {
        private CShellApp.settings cShellSettings;
        private CplViewModel cplViewModel;

        public bool hasItems
        {
            get
            {
                return xTileCplContainer.hasItems;
            }
        }

        public UserPageSettings()
        {
            InitializeComponent();

            try
            {
                cplViewModel = new CplViewModel();
                xTileCplContainer.tileContainerControl.DataContext = cplViewModel;
            }
            catch { }
        }

        public void UpdateUI()
        {
            SetUpTiles();
        }

        private void SetUpTiles()
        {
            try
            {
                // Until a settings DataContext arrives, UpdateUI leaves the tiles untouched.
                if (cShellSettings != null)
                {
                    // A null cpls list makes the constructor throw, and the failure is logged
                    // through the same settings.
                    cplViewModel.CplList = new ObservableCollection<cpl>(cShellSettings.cpls);
                    xTileCplContainer.tileContainerControl.ItemsSource = cplViewModel.CplList;
                }
            }
            catch (Exception e)
            {
                //write to SettingsPageLog
                cShellSettings.log.Log("Failed to setup user page settings tiles.", Util.LogLevel.SEVERE);
            }
        }

        #region Event Handlers
        private void UserPageSettings_DataContext_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is CShellApp.settings)
            {
                cShellSettings = (CShellApp.settings)e.NewValue;
                SetUpTiles();
            }
        }
        #endregion
    }
}
