/*
 * Draws a string as filled glyph outlines laid along the shape of another Path element. Measuring
 * turns each non-space character into its own geometry and records a running distance for it.
 * Arranging flattens and rescales the target path to the control's size, then rotates and moves
 * each glyph to the point at its distance along that path. Rendering fills the combined glyphs
 * with Foreground, so arrange and render rely on the glyph list and distances that measure built.
 */
namespace PelbeTro.Controls.Text
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Collections.Generic;
    using PelbeTro.Utilities.Helpers;
    using System.ComponentModel;

    using RectangleD = System.Windows.Rect;
    using ColorNET = System.Drawing.Color;
    using Point = System.Windows.Point;
    using Color = System.Windows.Media.Color;
    using PermissionSet = System.Security.PermissionSet;
    using SecurityPermission = System.Security.Permissions.SecurityPermission;
    using System.Globalization;

    [ContentProperty("Text")]
    public class TextPath : Control
    {
        /// <summary>
        /// Static, so it switches the alignment formula for every TextPath at once: when true,
        /// Center and Right place text relative to the path's length; when false, they only shift
        /// the start back by half or all of the text's length.
        /// </summary>
        public static bool AlignmentModeV2;

        /// <summary>
        /// Changing Text invalidates measure, which rebuilds the glyphs and distances; the
        /// properties below only invalidate arrange, which reuses them.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text", typeof(string), typeof(TextPath),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsMeasure
                | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register(
            "Path", typeof(Path), typeof(TextPath),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange
                | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TextOffsetProperty =
            DependencyProperty.Register(
            "TextOffset", typeof(double), typeof(TextPath),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange
                | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TextOffsetAlignementProperty =
            DependencyProperty.Register(
            "TextOffsetAlignement", typeof(TextAlignment), typeof(TextPath),
            new FrameworkPropertyMetadata(TextAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange
                | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// One child per non-space character in text order; measure creates them, arrange rewrites
        /// their transforms, render draws them all.
        /// </summary>
        private GeometryGroup _geometry;
        /// <summary>
        /// Distance of each glyph, parallel to _geometry's children, plus one extra final entry
        /// holding the total text length.
        /// </summary>
        private List<double> _positions = new List<double>();

        [Category("Common Properties")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        [Category("Common Properties")]
        public Path Path
        {
            get { return (Path)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        [Category("Layout")]
        public double TextOffset
        {
            get { return (double)GetValue(TextOffsetProperty); }
            set { SetValue(TextOffsetProperty, value); }
        }

        [Category("Layout")]
        public TextAlignment TextOffsetAlignement
        {
            get { return (TextAlignment)GetValue(TextOffsetAlignementProperty); }
            set { SetValue(TextOffsetAlignementProperty, value); }
        }

        private FormattedText GetFormatedText(string text)
        {
            return new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                this.FlowDirection,
                new Typeface(
                    this.FontFamily,
                    this.FontStyle,
                    this.FontWeight,
                    this.FontStretch),
                this.FontSize,
                this.Foreground) { TextAlignment = TextAlignment.Center };
        }

        /// <summary>
        /// Measure calls this with a length of 1 to get one character at a time.
        /// </summary>
        private FormattedText GetFormatedText(int start, int length)
        {
            return GetFormatedText(Text.Substring(start, length));
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // This sample's height serves as the line height for wrapping and as the glyph height
            // in arrange.
            FormattedText dummyText = GetFormatedText("fp");
            var totalLetterHeight = dummyText.Height;

            this._geometry = new GeometryGroup();
            this._positions.Clear();

            double totalOffset = 0.0;
            double offset = 0.0;
            double yoffset = 0.0;

            for (int i = 0; i < Text.Length; i++)
            {
                var t = this.GetFormatedText(i, 1);
                if (t != null)
                {
                    if (t.Text == " ")
                    {
                        // Spaces add half the font size of advance but no geometry and no position
                        // entry.
                        offset += FontSize / 2;
                    }
                    else
                    {
                        // Wraps when the glyph's double advance would pass the available width, so
                        // an infinite width never wraps; the finished line's length moves into
                        // totalOffset so distances keep growing across lines.
                        if (offset + 2 * t.Width> constraint.Width)
                        {
                            yoffset += totalLetterHeight;
                            totalOffset += offset;
                            offset = 0.0;
                        }

                        // Each glyph advances twice its width, once before its position is
                        // recorded and once after. Example: widths 6 then 4 from zero give
                        // positions 6 and 16 and a final offset of 20.
                        offset += t.Width;

                        // Drawing the geometry to adjust on the path
                        Geometry textgeometry = t.BuildGeometry(new System.Windows.Point(0, 0));

                        Geometry clonedGeometry = textgeometry.Clone();
                        // This row layout stays in effect only while no Path is set, because
                        // arrange replaces each child's transform.
                        clonedGeometry.Transform = new TranslateTransform(offset, yoffset);

                        this._geometry.Children.Add(clonedGeometry);
                        this._positions.Add(totalOffset + offset);

                        offset += t.Width;
                    }
                }
            }

            this._positions.Add(totalOffset + offset);

            return constraint;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (Path != null && Path.Data != null)
            {
                FormattedText dummyText = GetFormatedText("fp");
                var totalLetterHeight = dummyText.Height;

                int i = 0;

                var geometry = Path.Data.GetFlattenedPathGeometry();
                // A pen as thick as one line of text pads the bounds by half that height on each
                // side.
                var bounds = geometry.GetRenderBounds(new System.Windows.Media.Pen(this.Foreground, totalLetterHeight));
                var _transformGroup = new TransformGroup();
                _transformGroup.Children.Add(new TranslateTransform(-bounds.X, -bounds.Y));
                // Moves the path to the origin and stretches X and Y separately to fill the
                // arranged size.
                _transformGroup.Children.Add(new ScaleTransform(arrangeBounds.Width / bounds.Width, arrangeBounds.Height / bounds.Height));
                
                geometry.Transform = _transformGroup;
                
                var pathLength = PathGeometryHelper.GetLength(geometry);

                double offset = TextOffset;

                if (TextOffsetAlignement == TextAlignment.Center)
                {
                    // Example with pathLength 200 and total 80: V2 adds 60, centering the text on
                    // the path; the other mode subtracts 40, centering it on TextOffset.
                    if (AlignmentModeV2)
                        offset += (pathLength - (_positions.Count > 0 ? _positions[_positions.Count - 1] : 0.0))/2;
                    else
                        offset -= (_positions.Count > 0 ? _positions[_positions.Count - 1] / 2 : 0.0);
                }
                else if (TextOffsetAlignement == TextAlignment.Right)
                {
                    if (AlignmentModeV2)
                        offset += pathLength - (_positions.Count > 0 ? _positions[_positions.Count - 1] : 0.0);
                    else
                        offset -= (_positions.Count > 0 ? _positions[_positions.Count - 1] : 0.0);
                }

                foreach (var children in _geometry.Children)
                {
                    // C# % keeps the dividend's sign, so a negative offset can leave this
                    // negative.
                    var currentOffset = (_positions[i] + offset) % pathLength;
                    // Fractions run from the path's end toward its start: with length 200,
                    // distance 50 gives 0.75 and distance -50 gives 0.25.
                    var fractionOnPath = currentOffset < 0 ? (1 - (pathLength + currentOffset) / pathLength) : 1 - currentOffset / pathLength;

                    Point position;
                    Point directionPoint;

                    geometry.GetPointAtFractionLength(fractionOnPath, out position, out directionPoint);

                    var currentNormal = new Vector(directionPoint.X, directionPoint.Y);
                    var xAxis = new Vector(100, 0);

                    // Applying rotation and translation to the geometry
                    _transformGroup = new TransformGroup();
                    // The glyph is raised by half the line height to center it on the path, then
                    // rotated, then moved to the path point; the order matters.
                    _transformGroup.Children.Add(new TranslateTransform(0, -totalLetterHeight / 2));
                    // Adds 180 degrees to the tangent's angle because glyphs are placed walking
                    // the path backwards.
                    _transformGroup.Children.Add(new RotateTransform(Vector.AngleBetween(xAxis, currentNormal) + 180));
                    _transformGroup.Children.Add(new TranslateTransform(position.X, position.Y));
                    children.Transform = _transformGroup;

                    i++;
                }
            }

            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_geometry != null)
            {
                // Only the left border thickness sets the outline width; with no brush or zero
                // thickness the glyphs are filled but not stroked.
                var pen = BorderBrush != null && BorderThickness.Left > 0 ? new System.Windows.Media.Pen(BorderBrush, BorderThickness.Left) : null;

                drawingContext.DrawGeometry(Foreground, pen, _geometry);
            }

            base.OnRender(drawingContext);
        }
    }
}
