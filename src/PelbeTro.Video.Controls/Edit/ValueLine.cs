using System.Windows.Controls;
using System.Windows.Input;
using PelbeTro.Video.Controls.Utilities;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Line from a keyframe to the next in a ParameterListControl; a click on it adds a keyframe
    /// there.
    /// </summary>
    public class ValueLine : Control
    {
        protected ParameterListControl _parent;

        public ValueLine(ParameterListControl parent)
        {
            _parent = parent;
        }

        /// <summary>Cursor telling that a click adds a keyframe; each read loads a new cursor.</summary>
        public static Cursor HandPlus
        {
            get { return new Cursor(FrameworkUtilities.LoadResourceStream(typeof(ValueLine).Assembly, "Themes/Cursors/HandPlus.cur")); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (_parent.Parameters == null)
                return;
            _parent.AddValue(e.GetPosition(_parent));
            e.Handled = true;
        }
    }
}
