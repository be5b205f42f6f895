using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Resources;

namespace Thinshell_Three
{
    /// <summary>
    /// The icon of a tile, loaded the way the protocol buttons load theirs.
    /// </summary>
    static class TileIcon
    {
        /// <summary>
        /// An Images/*.xaml resource or a XAML file holds a Canvas; any other path is an image file or a program,
        /// whose own icon is shown. Null when there is nothing to show.
        /// </summary>
        public static UIElement Load(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            path = path.Trim();
            try
            {
                if (path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    StreamResourceInfo resource = null;
                    try
                    {
                        resource = Application.GetResourceStream(new Uri(path, UriKind.Relative));
                    }
                    catch
                    {
                    }
                    using (Stream stream = resource != null ? resource.Stream : File.OpenRead(path))
                    {
                        return (Canvas)XamlReader.Load(stream);
                    }
                }
                System.Drawing.Image image = path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                    ? System.Drawing.Icon.ExtractAssociatedIcon(path).ToBitmap()
                    : System.Drawing.Image.FromFile(path);
                return FromImage(image);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// An icon held as image bytes, such as a published Citrix resource's.
        /// </summary>
        public static UIElement Load(byte[] data)
        {
            try
            {
                return data == null ? null : FromImage(System.Drawing.Image.FromStream(new MemoryStream(data)));
            }
            catch
            {
                return null;
            }
        }

        private static UIElement FromImage(System.Drawing.Image image)
        {
            return new Image { Source = (ImageSource)new ImageToSourceConverter().Convert(image, typeof(ImageSource), null, CultureInfo.CurrentCulture) };
        }
    }
}
