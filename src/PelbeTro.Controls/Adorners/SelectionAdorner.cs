/*
 * Draws a translucent rectangle over an adorned element between two optional corner points, Start
 * and End, and draws nothing while either one is unset. Both are render-affecting dependency
 * properties, so assigning either one repaints the adorner. The adorner lets mouse input pass
 * through to the element beneath and clips its drawing to its arranged area.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PelbeTro.Controls.Adorners
{
    internal class SelectionAdorner : Adorner
    {
        
        /// <summary>
        /// AffectsRender makes any change to Start or End call OnRender again; the default is null,
        /// which hides the rectangle.
        /// </summary>
        public static readonly DependencyProperty StartProperty = DependencyProperty.Register("Start", typeof(Nullable<Point>), typeof(SelectionAdorner), new FrameworkPropertyMetadata(default(Point?), FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EndProperty = DependencyProperty.Register("End", typeof(Nullable<Point>), typeof(SelectionAdorner), new FrameworkPropertyMetadata(default(Point?), FrameworkPropertyMetadataOptions.AffectsRender));
        
        public Nullable<Point> Start
        {
            set
            {
                SetValue(StartProperty, value);
            }
            get
            {
                return (Nullable<Point>)GetValue(StartProperty);
            }
        }

        public Nullable<Point> End
        {
            set
            {
                SetValue(EndProperty, value);
            }
            get
            {
                return (Nullable<Point>)GetValue(EndProperty);
            }
        }
        
        public SelectionAdorner(UIElement adornerElement): base(adornerElement)
        {
            // Hit testing is off so that clicks and drags reach the adorned element rather than
            // this overlay.
            IsHitTestVisible = false;
            ClipToBounds = true;
        }
        
        protected override Size MeasureOverride(Size constraint)
        {   
            return base.MeasureOverride(constraint);
        }
        
        protected override Size ArrangeOverride(Size finalSize)
        {   
            // Clipping to the arranged size keeps a rectangle dragged past the element's edge from
            // drawing outside it.
            Clip = new RectangleGeometry(new Rect(finalSize));
            return base.ArrangeOverride(finalSize);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Start.HasValue && End.HasValue)
            {
                // A Rect built from two points takes the smaller and larger coordinates, so End
                // may lie above or to the left of Start; e.g. Start (50,40) and End (10,20) give a
                // rect at (10,20) that is 40 wide and 20 high. The fill has alpha 64 of 255 and
                // the outline is opaque.
                drawingContext.DrawRectangle(
                    new SolidColorBrush(Color.FromArgb(64, 100, 100, 255)),
                    new Pen(new SolidColorBrush(Color.FromArgb(255, 100, 100, 255)), 1.0),
                    new Rect(Start.Value, End.Value)
                    );
            }
        }
    }

}
