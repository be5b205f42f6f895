/*
 * Holds two smart-card behavior settings and stores them under a Behaviors subkey of rootPath in
 * the local-machine registry. The rp constructor loads the stored values at once, while the
 * parameterless one only sets defaults and never touches the registry. Each property setter raises
 * PropertyChanged and then BehaviorsNotifyEvent, but LoadFromRegistry writes the backing fields
 * directly and raises neither. WriteToRegistry stores both values as strings, which
 * LoadFromRegistry converts back.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows;

namespace Thinshell_Three

{
    public class Behaviors : INotifyPropertyChanged

    {
        public string rootPath;

        private int _onSmartCardRemoval;
        public int onSmartCardRemoval
        {
            get { return _onSmartCardRemoval; }
            // Both events fire on every assignment, even when the value is unchanged.
            set { _onSmartCardRemoval = value; NotifyPropertyChanged("onSmartCardRemoval"); OnBehaviorsNotifyEvent(EventArgs.Empty); }
        }

        private bool _enableSmartCardActions;
        public bool enableSmartCardActions
        {
            get { return _enableSmartCardActions; }
            set { _enableSmartCardActions = value; NotifyPropertyChanged("enableSmartCardActions"); OnBehaviorsNotifyEvent(EventArgs.Empty); }
        }

        private int _waitForNetworkTime;
        public int waitForNetworkTime
        {
            get { return _waitForNetworkTime; }
        }
        public event EventHandler BehaviorsNotifyEvent;

        public Behaviors()
        {
            
            rootPath = "";
            _onSmartCardRemoval = 1;
            _enableSmartCardActions = false;
        }

        public Behaviors(string rp)
        {
            rootPath = rp;
            LoadFromRegistry();
        }

        protected virtual void OnBehaviorsNotifyEvent(EventArgs e)
        {
            if (BehaviorsNotifyEvent != null)
                BehaviorsNotifyEvent(this, e);
        }

        public void LoadFromRegistry()
        {
            RegistryKey rk = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default);
            // OpenSubKey returns null when the subkey is absent, so the GetValue calls below throw
            // inside their try blocks and each setting falls back to its default.
            rk = rk.OpenSubKey((rootPath + "\\Behaviors"));

            try
            {
                // Values are stored as strings, so "2" converts to 2, and a value that can't be
                // converted lands in the catch and resets to 1.
                _onSmartCardRemoval = Convert.ToInt32(rk.GetValue("OnSmartCardRemoval", 1));
            }
            catch
            {
                _onSmartCardRemoval = 1;
            }

       
            try
            {
                // Convert.ToBoolean ignores case, so it reads back the "True" or "False" that
                // bool.ToString writes.
                _enableSmartCardActions = Convert.ToBoolean(rk.GetValue("EnableSmartCardActions", "false"));
            }
            catch
            {
                _enableSmartCardActions = false;
            }
            rk?.Close();
        }

        public void WriteToRegistry()
        {
            RegistryKey rk = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default);

            try
            {
                if (rootPath != null)
                {
                    // CreateSubKey opens the key if it exists and creates it otherwise.
                    rk = rk.CreateSubKey(rootPath + "\\Behaviors");
                }
                else
                {
                    // Only a null rootPath selects this fixed path; the empty string set by the
                    // parameterless constructor takes the branch above.
                    rk = rk.CreateSubKey("SOFTWARE\\HP\\HP Easy Shell\\Behaviors");
                }

                rk.SetValue("OnSmartCardRemoval", _onSmartCardRemoval.ToString());
                rk.SetValue("EnableSmartCardActions", _enableSmartCardActions.ToString());
                rk.Close();
            }
            catch
            {
                // The caller logs and reports a failed write.
                throw;
            }

        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
