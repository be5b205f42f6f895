using System.Windows;
using System.Windows.Controls;

namespace ZalveVo
{
    /// <summary>
    /// The tile of one connection.
    /// </summary>
    public partial class Tile : UserControl
    {
        /// <summary>
        /// Asks for the client program of a protocol; the same event as the protocol button's.
        /// </summary>
        public static readonly RoutedEvent AddProtocolExeEvent = ProtocolButton.AddProtocolExeEvent.AddOwner(typeof(Tile));

        public Tile()
        {
            InitializeComponent();
        }
    }
}
