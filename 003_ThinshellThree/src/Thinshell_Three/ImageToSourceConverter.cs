using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace Thinshell_Three
{
    /// <summary>
    /// Value Converter class used to convert an Image to a BitmapImage
    /// </summary>
    public class ImageToSourceConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Convert function used to convert Image to BitmapImage
        /// </summary>
        /// <param name="value">The value to be converted</param>
        /// <param name="targetType">The Type to convert the value to</param>
        /// <param name="parameter">The additional parameters of the process</param>
        /// <param name="culture">The selected culture of the system</param>
        /// <returns>The System BitmapImage</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a System.Drawing.Image, including null, converts to null, so
            // the bound image shows nothing.
            System.Drawing.Image gdiImg = value as System.Drawing.Image;
            if (gdiImg != null)
            {
                try
                {
                    // The stream is left open. With the default cache option, BitmapImage may read
                    // StreamSource after EndInit.
                    MemoryStream ms = new MemoryStream();
                    // Re-encoding as PNG gives the WPF decoder one known format, whatever format
                    // the source image had.
                    gdiImg.Save(ms, ImageFormat.Png);
                    // Save leaves the position at the end. Without rewinding, BitmapImage would
                    // read no data.
                    ms.Seek(0, SeekOrigin.Begin);
                    System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = ms;
                    bi.EndInit();

                    return bi;
                }
                catch
                {
                    // Any failure while encoding or decoding yields null rather than an exception
                    // inside the binding.
                    return null;
                }

            }
            else { return null; }

        }

        /// <summary>
        /// Converting back is not supported
        /// </summary>
        /// <param name="value">The value that is to be converted</param>
        /// <param name="targetType">The Type to convert the value to</param>
        /// <param name="parameter">The additional parameters of the process</param>
        /// <param name="culture">The selected culture of the system</param>
        /// <returns>Nothing, always throws</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Image to source is one-way only.
            throw new NotSupportedException();
        }
    }
}
