/*
 * Lays out children centred at equal fractions of a path's length, then shifts every rect so none
 * starts at a negative coordinate. MeasureOverride fills _pathGeo and _rects; ArrangeOverride and
 * OnRender only read them, so arranging depends on a prior measure with the same number of
 * children. When PathAlignement is set, the flattened geometry of its Data is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelbeTro.Controls.List
{
    /// <summary>
    /// Lays children out centred on evenly spaced points along a path; with no path set they sit
    /// along a horizontal line as wide as the available size, or as the children together when
    /// the available width is unbounded.
    /// </summary>
    public class ccPathPanel : Panel
    {

        /// <summary>
        /// Only the Data geometry of this Path is read; the Path element itself is not displayed by
        /// the panel.
        /// </summary>
        public static readonly DependencyProperty PathAlignementProperty = DependencyProperty.Register("PathAlignement",
            typeof(Path),
            typeof(ccPathPanel));

        public Path PathAlignement
        {
            get { return (Path)GetValue(PathAlignementProperty); }
            set { SetValue(PathAlignementProperty, value); }
        }

        /// <summary>
        /// When true, OnRender outlines the layout geometry with a 1-pixel red pen.
        /// </summary>
        public static readonly DependencyProperty DrawPathProperty = DependencyProperty.Register("DrawPath",
            typeof(bool),
            typeof(ccPathPanel),
            new UIPropertyMetadata(false));

        public bool DrawPath
        {
            get { return (bool)GetValue(DrawPathProperty); }
            set { SetValue(DrawPathProperty, value); }
        }

        /// <summary>
        /// Both fields are written in MeasureOverride and reused by ArrangeOverride and OnRender.
        /// </summary>
        PathGeometry _pathGeo;
        Rect[] _rects;

        protected override Size MeasureOverride(Size availableSize)
        {
            // Children are measured without constraint, so each reports its full desired size.
            Size measureSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            // Starts at the origin so that only negative positions lead to a shift.
            Point minRect = new Point(0, 0);
            Size maxSize = new Size(0, 0);

            // Reset all computed rects
            _rects = new Rect[Children.Count];

            // Get the path's geometry
            if (PathAlignement == null)
            {
                _pathGeo = new PathGeometry();
                // The fallback line runs from x = 0 to the available width; an infinite
                // available width is replaced by the children's total desired width.
                double lineWidth = availableSize.Width;
                if (Double.IsInfinity(lineWidth))
                {
                    lineWidth = 0;
                    foreach (UIElement child in Children)
                    {
                        child.Measure(measureSize);
                        lineWidth += child.DesiredSize.Width;
                    }
                }
                // The fallback line lies on y = 0, so children on it are centred vertically around
                // the top edge before the shift.
                _pathGeo.AddGeometry(new LineGeometry(new Point(0, 0), new Point(lineWidth, 0)));
            }
            else
            {
                // Flattening turns curves into line segments before points are sampled by length
                // fraction.
                _pathGeo = PathAlignement.Data.GetFlattenedPathGeometry();
            }

            double currentLength = 0;
            // Example: 5 children give a step of 0.25, placing centres at fractions 0, 0.25, 0.5,
            // 0.75 and 1. A single child gives an infinite step but stays at fraction 0; with none
            // the loop does not run.
            double currentDelta = 1.0 / (this.Children.Count - 1);

            // Compute the rects surroundig the path
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].Measure(measureSize);
                Point point;
                Point tagentPoint;
                _pathGeo.GetPointAtFractionLength(currentLength, out point, out tagentPoint);
                // Example: point (100, 0) and size 40x20 give the rect (80, -10, 40, 20).
                _rects[i] = GetRectItem(point, Children[i].DesiredSize);
                minRect.X = System.Math.Min(minRect.X, _rects[i].X);
                minRect.Y = System.Math.Min(minRect.Y, _rects[i].Y);

                // The desired size grows to reach the furthest right and bottom edges of all
                // rects.
                maxSize.Width = System.Math.Max(maxSize.Width, _rects[i].Width + _rects[i].X);
                maxSize.Height = System.Math.Max(maxSize.Height, _rects[i].Height + _rects[i].Y);
                currentLength += currentDelta;
            }

            // Example: a 40-wide child at x = 0 starts at -20, so the width grows by 20 and every
            // rect moves right by 20.
            if (minRect.X < 0)
            {
                maxSize.Width = maxSize.Width - minRect.X;
            }

            if (minRect.Y < 0)
            {
                maxSize.Height = maxSize.Height - minRect.Y;
            }

            for (int i = 0; i < Children.Count; i++)
            {
                if (minRect.X < 0)
                {
                    _rects[i].X = _rects[i].X - minRect.X;
                }
                if (minRect.Y < 0)
                {
                    _rects[i].Y = _rects[i].Y - minRect.Y;
                }
            }

            return maxSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                // Positions come only from the measure pass; finalSize does not alter them.
                Children[i].Arrange(_rects[i]);
            }
            return finalSize;
        }

        Rect GetRectItem(Point point, Size size)
        {
            return new Rect(point.X - size.Width / 2, point.Y - size.Height / 2, size.Width, size.Height);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (DrawPath)
                dc.DrawGeometry(Brushes.Transparent, new Pen(Brushes.Red, 1), _pathGeo);
        }
    }
}
