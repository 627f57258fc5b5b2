using System.Windows.Input;

namespace Direct2D.Controls
{
    /// <summary>
    /// A control that can be dragged with the mouse. The page forwards the pointer events of the
    /// canvas to these handlers.
    /// </summary>
    public interface IMouseDragable
    {
        void OnPointerPressed(object sender, MouseButtonEventArgs e);
        void OnPointerReleased(object sender, MouseButtonEventArgs e);
        void OnPointerEntered(object sender, MouseEventArgs e);
        void OnPointerExited(object sender, MouseEventArgs e);
        void OnPointerMove(object sender, MouseEventArgs e);
    }
}
