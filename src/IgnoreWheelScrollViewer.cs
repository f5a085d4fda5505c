/*
 * Passes mouse-wheel input up to the parent by raising a new wheel event on it whenever the parent
 * is a UIElement, instead of scrolling here.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;


namespace DORDARIO.DzIMAGE.DzImageViewer
{
    public class IgnoreWheelScrollViewer : ScrollViewer
    {
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            //親に対してMouseWheelイベントを発生させる
            if (this.Parent is UIElement parent)
            {
                // Marking the original handled stops it bubbling on, so the parent sees only the
                // copy.
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                parent.RaiseEvent(eventArg);
            }
            base.OnMouseWheel(e);
        }
    }
}
