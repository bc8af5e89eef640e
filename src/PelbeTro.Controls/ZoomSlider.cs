using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls
{
    /// <summary>
    /// The thumbnail size slider of the browser popup: a slider that snaps to its ticks.
    /// </summary>
    public class ZoomSlider : Slider
    {
        public ZoomSlider()
        {
            IsSnapToTickEnabled = true;
            TickFrequency = 10;
            MinWidth = 100;
        }
    }
}
