/*
 * View model exposing one observable collection of AppItem entries for binding. Replacing the
 * whole collection is announced through PropertyChanged.
 */
using CShellApp;
using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace Thinshell_Three
{
    class ApplicationViewModel : INotifyPropertyChanged
    {
        
		private ObservableCollection<AppItem> _appList;

        public event PropertyChangedEventHandler PropertyChanged;

        public ApplicationViewModel()
        {

        }

		public ObservableCollection<AppItem> AppList
		{
			get { return _appList; }
			// Raises AppList on every assignment, even for the same instance or null. Additions
			// and removals inside the collection are reported by the collection itself.
			set
			{
					_appList = value;
					NotifyPropertyChanged("AppList");
			}
		}

        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
