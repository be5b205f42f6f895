using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Thinshell_Three {
    /// <summary>
    /// ProtocolPathDialog is to manage a list of protocol clients
    /// </summary>   
    public partial class ProtocolPathDialog : Window, INotifyPropertyChanged {
        /// <summary>
        /// Only Save assigns this. After Cancel it keeps its previous value.
        /// </summary>
        public String proExePath {
            get; 
            set;
        }

        private ObservableCollection<String> _protocolExeCollection;
        public ObservableCollection<String> protocolExeCollection
        {
            get { return _protocolExeCollection; }
            set
            {
                // This raises a notification so the ListView binding picks up a collection
                // assigned after DataContext was set.
                _protocolExeCollection = value;
                NotifyPropertyChanged("protocolExeCollection");
            }
        }

        public ProtocolPathDialog() {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// this() runs InitializeComponent and sets DataContext before the list is built.
        /// </summary>
        public ProtocolPathDialog(String protocolExe):this() {
            ExePathToList(protocolExe);
        }

        /// <summary>
        /// INotifyPropertyChanaged Interface implementation for PropertyChangedEventHandler and NotifyPropertyChanged method for PropertyChangedEventHandler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        //Transform the string of ";" delimited of ProtocolExePath in DocumentRoot into a list
        private void ExePathToList(String protocolExe) {
            // For example, "a.exe;b.exe;" splits into "a.exe", "b.exe", "" and the trailing empty
            // entry is removed. Only the last empty entry goes, so "a;;b" keeps its middle one,
            // and "" yields an empty list. protocolExe must not be null.
            protocolExeCollection = new ObservableCollection<string>(protocolExe.Split(';'));
            //the trailing ";" leaves one empty object at the end of the list after transformation
            if (protocolExeCollection.Count() > 0 && String.IsNullOrEmpty(protocolExeCollection[protocolExeCollection.Count() - 1])) {
                protocolExeCollection.RemoveAt(protocolExeCollection.Count() - 1); 
            }
        }

        /// <summary>
        /// the event handling if Save button is clicked
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e) {
            proExePath = "";
            // Every entry is followed by ';', so "a.exe", "b.exe" gives "a.exe;b.exe;", which
            // ExePathToList reads back. An empty list gives "".
            foreach (string str in _protocolExeCollection) {
                proExePath += str + ';';
            }
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// the event handling if Cancel button is clicked
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// the event handling if Delete button is clicked
        /// </summary>
        private void DeletePath_Click(object sender, RoutedEventArgs e) {
            Button proDeletButton = sender as Button;
            String proc = proDeletButton.DataContext as String;
            if(!String.IsNullOrEmpty(proc)){
                // Remove drops only the first equal string, so duplicate entries go one click at a
                // time.
                protocolExeCollection.Remove(proc);
            }
        }

        /// <summary>
        /// the event handling if Add button is clicked
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e) {
            string str =TextBoxProtocolExe.Text; 
            // There is no duplicate or whitespace check, and the text box keeps its text after the
            // add.
            if(!String.IsNullOrEmpty(str)){
                protocolExeCollection.Add(str);
            }
        }

        /// <summary>
        /// Preview event handler to pass in the input text for restricting input string
        /// </summary>
        private void TextBoxProtocolExe_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Returns true when the typed text contains ';', which would split the entry on the
            // next load. Handled = true then blocks it.
            e.Handled = IsTextAllowed(e.Text);
        }
        private static bool IsTextAllowed(string text) {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[^\\;]+$"); //regex to negate matching chars
            return !regex.IsMatch(text);
        }
    }
}
