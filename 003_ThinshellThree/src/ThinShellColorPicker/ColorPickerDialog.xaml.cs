using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ThinShellColorPicker
{
    /// <summary>
    /// Asks for a colour as #AARRGGBB text and previews it; OK is enabled only while the text is a colour.
    /// </summary>
    public partial class ColorPickerDialog : Window
    {
        public Color SelectedColor { get; private set; }

        public ColorPickerDialog(string initialColor)
        {
            InitializeComponent();
            ColorText.Text = initialColor;
        }

        private void ColorText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                SelectedColor = (Color)ColorConverter.ConvertFromString(ColorText.Text);
                Preview.Background = new SolidColorBrush(SelectedColor);
                OKButton.IsEnabled = true;
            }
            catch (Exception)
            {
                OKButton.IsEnabled = false;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
