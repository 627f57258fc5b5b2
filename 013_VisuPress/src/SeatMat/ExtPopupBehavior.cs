using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Behavior of the page's flyouts: a flyout with a header is placed lower by the header's
    /// height, so that the header does not cover the button it belongs to.
    /// </summary>
    public class ExtPopupBehavior : Behavior<Popup>
    {
        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register(nameof(HeaderHeight), typeof(double), typeof(ExtPopupBehavior), new PropertyMetadata(0.0));

        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }
    }
}
