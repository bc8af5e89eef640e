/*
 * Defines a timeline object whose measured size comes from its template part named PART_TickLine,
 * not from the layout constraint. The template must apply before measuring, because
 * OnApplyTemplate looks up that part and MeasureOverride reads its size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Timers;

using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using GongSolutions.Wpf.DragDrop.DragAdorners;

namespace PelbeTro.Video.Controls.Edit
{
    public class TickControl : TimelineObjectControl
    {
        private FrameworkElement _tickLine = null;

        static TickControl()
        {
            // Makes WPF look up the default style keyed by TickControl rather than by the base
            // class, so the template with PART_TickLine is used.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
               typeof(TickControl), new FrameworkPropertyMetadata(typeof(TickControl)));
        }
        public TickControl(double time)
            : base()
        {           
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // get parts
            _tickLine = Template.FindName("PART_TickLine", this) as FrameworkElement;
            // A template without PART_TickLine fails right away rather than later in
            // MeasureOverride.
            if (_tickLine == null)
                throw new InvalidOperationException("Could not find PART_TickLine in TickControl");
           }

        /// <summary>
        /// Ignores the constraint and returns the tick line's own Width and Height, so the part
        /// must set both values.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(_tickLine.Width, _tickLine.Height);
        }
    }
}
