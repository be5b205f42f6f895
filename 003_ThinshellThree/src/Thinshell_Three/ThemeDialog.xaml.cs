/*
 * Lets the user pick a colour theme from seven named presets plus one editable "Custom" entry. The
 * constructor builds the custom entry from the application resources bgColor1, bgColor2, fgColor1
 * and fgColor2, lists it last after the presets, and makes it current before the XAML is loaded.
 * When the window has loaded, the current theme is matched against the list by its four colour
 * strings. Editing any colour through the picker switches the selection to the custom entry. OK
 * and Cancel close the window with a true or false DialogResult.
 */
namespace Thinshell_Three
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ThinShellColorPicker;

    /// <summary>
    /// Interaction logic for ThemeDialog.xaml
    /// </summary>
    public partial class ThemeDialog : Window, INotifyPropertyChanged
    {
        // Events
        public event PropertyChangedEventHandler PropertyChanged;

        // Constructor
        public ThemeDialog()
        {
            // Create 'Custom' theme collection
            customColor = new ThinShell_Color("Custom", Application.Current.Resources["bgColor1"].ToString(),
                                                        Application.Current.Resources["bgColor2"].ToString(),
                                                        Application.Current.Resources["fgColor1"].ToString(),
                                                        Application.Current.Resources["fgColor2"].ToString());

            // Add Theme collections
            theme_collections = new System.Collections.ObjectModel.ObservableCollection<ThinShell_Color>();
            // Each preset takes a display name from the resource strings and four colour strings
            // in the order bgColor1, bgColor2, fgColor1, fgColor2. The order here sets the search
            // order used when the window loads.
            theme_collections.Add(new ThinShell_Color(Properties.Resources.Themes_Default,
                                                                     "#FF183C77", "#FF0096D6", "#FFFFFFFF", "#FF00FF00"));
            theme_collections.Add(new ThinShell_Color(Properties.Resources.Themes_Blue,
                                                                      "#FF0071AC", "#FF248FC5", "#FFFFFFFF", "#FF00FF00"));
            theme_collections.Add(new ThinShell_Color(Properties.Resources.Themes_Green,
                                                                      "#FF004E1D", "#FF2F812B", "#FFFFFFFF", "#FF00FF00"));
            theme_collections.Add(new ThinShell_Color(Properties.Resources.Themes_Red,
                                                                      "#FF6B1B3F", "#FFA02059", "#FFFFFFFF", "#FF00FF00"));
            theme_collections.Add(new ThinShell_Color(Properties.Resources.Themes_Purple,
                                                                      "#FF61005D", "#FF984995", "#FFFFFFFF", "#FF00FF00"));
            theme_collections.Add(new ThinShell_Color(Properties.Resources.Themes_HighContrastLight,
                                                                      "#FFEEEEEE", "#FFFFFFFF", "#FF000000", "#FF00FF00"));
            theme_collections.Add(new ThinShell_Color(Properties.Resources.Themes_HighContrastDark,
                                                                      "#FF191919", "#FF000000", "#FFFFFFFF", "#FF00FF00"));
            // The custom entry stays last, so on load any preset with the same four colours is
            // found before it.
            theme_collections.Add(customColor);
            // The backing field is set directly because no binding is attached yet, so no change
            // event is needed.
            _currentColor = customColor;

            this.InitializeComponent();
            // The window is its own binding source, so the XAML binds straight to
            // theme_collections and currentColor.
            this.DataContext = this;
        }//ThemeDialog

        // Properties
        public System.Collections.ObjectModel.ObservableCollection<ThinShell_Color> theme_collections
        {
            get;
            set;
        }//theme_collections

        /// <summary>
        /// The selected theme. Its setter raises PropertyChanged, so bound controls follow every
        /// switch between preset and custom.
        /// </summary>
        public ThinShell_Color currentColor
        {
            get
            {
                return _currentColor;
            }
            set
            {
                _currentColor = value;
                NotifyPropertyChanged("currentColor");
            }
        }//currentColor

        // Private Methods
        private void Color_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button senderbutton = sender as Button;
                // White is the colour the picker starts from when the sender is not a Button or
                // has no background.
                string senderbutton_color = "#FFFFFFFF";
                if (senderbutton != null && senderbutton.Background != null)
                    senderbutton_color = senderbutton.Background.ToString();

                ColorPickerDialog d = new ColorPickerDialog(senderbutton_color);
                bool? result = d.ShowDialog();
                // ShowDialog returns a nullable bool, and only an explicit true counts as
                // accepting the picked colour.
                if (result.HasValue && result.Value==true)
                {
                    // The name check ignores case and a result of 0 means equal. For example, if
                    // Blue is selected, its four colours are copied into the custom entry, which
                    // then becomes current, so changing one colour keeps the other three from
                    // Blue.
                    if (String.Compare(_currentColor.ThemeName, "Custom", true) != 0)
                    {
                        customColor.bgColor1 = currentColor.bgColor1;
                        customColor.bgColor2 = currentColor.bgColor2;
                        customColor.fgColor1 = currentColor.fgColor1;
                        customColor.fgColor2 = currentColor.fgColor2;
                        currentColor = customColor;
                    }

                    // This runs after the switch to the custom entry, so the new colour is applied
                    // on top of the copied preset values.
                    senderbutton.Background = new System.Windows.Media.SolidColorBrush(d.SelectedColor);
                }
            }
            catch { }
        }//Color_Click

        /// <summary>
        /// Errors from setting DialogResult or closing are swallowed here, but CancelButton_Click
        /// lets them through.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
                Close();
            }
            catch { }
        }//OKButton_Click

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window also ends ShowDialog, which returns this
            // value to the caller.
            DialogResult = false;
            Close();
        }//CancelButton_Click

        // Protected Methods
        protected void NotifyPropertyChanged(String propertyName)
        {
            // With no subscriber the event field is null, so the check avoids invoking an empty
            // delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }//NotifyPropertyChanged

        // Private Variables
        private ThinShell_Color _currentColor;
        /// <summary>
        /// Built once in the constructor and only changed through its colour properties, so it
        /// always refers to the same object that sits in theme_collections.
        /// </summary>
        private ThinShell_Color customColor;

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // This takes the first entry whose four colour strings match the current ones,
                // ignoring case. For example, if the resources hold "#FF004E1D", "#FF2F812B",
                // "#FFFFFFFF", "#FF00FF00", the Green preset is chosen ahead of the identical
                // custom entry.
                this.currentColor = this.theme_collections.First(col => { return String.Compare(col.bgColor1, currentColor.bgColor1, true) == 0 &&
                                                                                 String.Compare(col.bgColor2, currentColor.bgColor2, true) == 0 &&
                                                                                 String.Compare(col.fgColor1, currentColor.fgColor1, true) == 0 &&
                                                                                 String.Compare(col.fgColor2, currentColor.fgColor2, true) == 0; });
            }
            catch
            {
                // If the search throws, the selection falls back to the custom entry.
                currentColor = customColor;
            }

            // This also falls back to the custom entry, which is always a non-null object, when
            // the search yields null.
            if (currentColor == null)
            {
                currentColor = customColor;
            }
        }
    }//ThemeDialog
}//Thinshell_Three
