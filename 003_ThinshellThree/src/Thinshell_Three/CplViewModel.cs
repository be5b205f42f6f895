/*
 * Provides a bindable view model holding a replaceable list of control panel items and an admin
 * flag; only replacing the list is announced through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Thinshell_Three
{
    class CplViewModel : INotifyPropertyChanged
    {
        private bool isAdmin;

        /// <summary>
        /// The setter raises no PropertyChanged, so a bound view keeps whatever value it read
        /// earlier.
        /// </summary>
        public bool IsAdmin
        {
            get { return isAdmin; }
            set { isAdmin = value; }
        }
		#region List of Cpls
        private System.Collections.ObjectModel.ObservableCollection<CShellApp.ControlPanelItem> _cplList;

		/// <summary>
		/// Null until assigned. Replacing the collection notifies listeners under the name
		/// "CplList".
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<CShellApp.ControlPanelItem> CplList
        {
			get { return _cplList; }
			set { 
				_cplList = value;
				NotifyPropertyChanged("CplList");
            }
        }
        #endregion
        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
