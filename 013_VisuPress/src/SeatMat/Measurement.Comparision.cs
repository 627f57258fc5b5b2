using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Comparison mode on the seat-mat page: the page's data the other instance asks for is
    /// answered through VisuPressAppPage, and the page follows the other instance's tara switch.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        /// <summary>
        /// The other instance switched its tara: SwitchTaraButton_Click called without sender takes
        /// the new state from e.Handled and sends this record's overall values back.
        /// </summary>
        protected override Task<bool> PressVisCmdMenuButtonForComparision(string btnName, bool newState)
        {
            if (btnName != SwitchTaraButton.Name)
                return Task.FromResult(false);
            SwitchTaraButton_Click(null, new RoutedEventArgs(Button.ClickEvent) { Handled = newState });
            return Task.FromResult(true);
        }
    }
}
