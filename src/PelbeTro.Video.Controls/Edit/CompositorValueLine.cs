/*
 * A ValueLine whose look comes from a template Line named PART_Line, whose endpoints
 * CompositorParameterListControl.ArrangeOverride sets through X1 to Y2. When the template is
 * applied, a Paste item in the line's context menu is given a click handler that adds a key where
 * the mouse is and fills it from the shared thumb clipboard.
 */
using System.Windows.Controls;
using PelbeTro.Video.Project;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Input;
using PelbeTro.Video.Core;

namespace PelbeTro.Video.Controls.Edit
{
    public class CompositorValueLine : ValueLine
    {
        Line _line;

        public CompositorValueLine(CompositorParameterListControl parent)
            : base(parent)
        {
        }

        static CompositorValueLine()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CompositorValueLine),
                new FrameworkPropertyMetadata(typeof(CompositorValueLine)));
        }

        /// <summary>
        /// The Paste item keeps its new Click handler but loses its routed command, so its
        /// IsEnabled is no longer coerced by the command's CanExecute.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _line = GetTemplateChild("PART_Line") as Line;
            Cursor = HandPlus;
            FrameworkElement thumb = GetTemplateChild("PART_Line") as FrameworkElement;

            if (thumb != null && thumb.ContextMenu != null)
            {
                foreach (var item in thumb.ContextMenu.Items)
                {
                    if (!(item is UIElement)) continue;

                    MenuItem mi = item as MenuItem;
                    if (mi == null) continue;

                    if (mi.Command == CompositorValueThumb.PasteValueCommand)
                    {
                        RoutedEventHandler pasteMenuItem_Click = delegate(object sender, RoutedEventArgs e)
                        {
                            // The position is taken relative to the parent list, so the new key
                            // lands at the clicked time with an opacity from the click height
                            // before the clipboard contents are copied in.
                            Value val = _parent.AddValue(Mouse.GetPosition(_parent));

                            if(val != null && val.Val is CompositorValue)
                            {
                                (val.Val as CompositorValue).CopyFrom(CompositorValueThumb.s_Clipboard);
                                _parent.RaiseModified();
                            }
                        };
                        mi.Click += pasteMenuItem_Click;
                        mi.IsEnabled = true;
                        mi.Command = null;
                    }
                }
            }
        }


        /// <summary>
        /// Proxies to the template Line: before the template is applied, reads give 0 and writes
        /// are dropped; the same holds for Y1, X2 and Y2.
        /// </summary>
        internal double X1
        {
            get
            {
                if (_line != null) return _line.X1; else return 0;
            }
            set
            {
                if (_line != null) _line.X1 = value;
            }
        }
        internal double Y1
        {
            get
            {
                if (_line != null) return _line.Y1; else return 0;
            }
            set
            {
                if (_line != null) _line.Y1 = value;
            }
        }
        internal double X2
        {
            get
            {
                if (_line != null) return _line.X2; else return 0;
            }
            set
            {
                if (_line != null) _line.X2 = value;
            }
        }
        internal double Y2
        {
            get
            {
                if (_line != null) return _line.Y2; else return 0;
            }
            set
            {
                if (_line != null) _line.Y2 = value;
            }
        }
    }
}
