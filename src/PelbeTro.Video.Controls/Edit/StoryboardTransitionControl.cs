/*
 * Makes a storyboard transition item selectable and draggable. A mouse press raises a
 * SelectionChanged event that reports this control as newly added, marks it selected and consumes
 * the press. Applying the template flags the control as a drag source for the drag-and-drop
 * helper.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using PelbeTro.Video.Wrapper;
using PelbeTro.Video.Controls.DragAndDrop;

namespace PelbeTro.Video.Controls.Edit
{
    public class StoryboardTransitionControl : ObjectControl
    {
        static StoryboardTransitionControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StoryboardTransitionControl),
                                                     new FrameworkPropertyMetadata(typeof(StoryboardTransitionControl)));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            var list = new List<UIElement>();
            list.Add(this);

            // The removed list is empty and the added list holds only this control, so listeners
            // see a pure addition.
            SelectionChangedEventArgs args = new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new List<UIElement>(), list);
            RaiseEvent(args);

            IsSelected = true;
            // Marking the press handled keeps parent elements from acting on the same click.
            e.Handled = true;
        }

        public override void OnApplyTemplate()
        {
            this.SetValue(DragDropHelper.IsDragSourceProperty, true);
        }
    }
}
