/*
 * Models a speech balloon: a body fitted to Rect, tails leaving its center, and rich text laid out
 * inside it. GetGeometry builds the outline by uniting the body (OuterGeometry fitted to Rect, or
 * an ellipse) with one stroked path per tail. Drawing caches a DrawingGroup of the text, which
 * UpdateDrawing rebuilds whenever Rect's size changes. The text is fitted into InnerGeometry, or
 * an ellipse, by shrinking the font and moving the start line. Both constructors give the box a
 * new one-paragraph document with fixed text and a tail thickness of 30.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PelbeTro.Controls.Text;
using PelbeTro.Graphics.Media;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Entities
{
    public class BalloonShape
    {
        private bool drawrect;

        private DrawingGroup _drawing;
        /// <summary>
        /// Size of Rect at the last UpdateDrawing; together with a null _drawing it makes the first
        /// Drawing read build the cache.
        /// </summary>
        private Rect _oldRect = Rect.Empty;
        private RichTextBox _richTextBox = new RichTextBox();
        private readonly List<PathSegment> _tails = new List<PathSegment>();

        /// <summary>
        /// Only font size, family, brush, style and weight come from reference; text, tails,
        /// geometries and Rect start fresh. A null foreground stays null, and any other brush is
        /// cloned so later changes to reference's brush don't reach this balloon.
        /// </summary>
        public BalloonShape(BalloonShape reference)
        {
            FlowDocument document = new FlowDocument();
            Paragraph paragraph = new Paragraph();
            paragraph.Inlines.Add(new Run("Lorem ipsum dolor sit amet, consectetuer adipiscing elit. Sed non risus."));
            document.Blocks.Add(paragraph);

            _richTextBox.FontSize = reference._richTextBox.FontSize;
            _richTextBox.FontFamily = reference._richTextBox.FontFamily.Clone();
            _richTextBox.Foreground = (reference._richTextBox.Foreground != null) ? reference._richTextBox.Foreground.CloneCurrentValue() : null;
            _richTextBox.FontStyle = reference._richTextBox.FontStyle;
            _richTextBox.FontWeight = reference._richTextBox.FontWeight;
            _richTextBox.Document = document;
            this.TailThickness = 30;
        }

        public BalloonShape()
        {
            FlowDocument document = new FlowDocument();
            Paragraph paragraph = new Paragraph();
            paragraph.Inlines.Add(new Run("Lorem ipsum dolor sit amet, consectetuer adipiscing elit. Sed non risus."));
            document.Blocks.Add(paragraph);

            _richTextBox.FontSize = 12;
            _richTextBox.Document = document;
            this.TailThickness = 30;
        }
        public string Text
        {
            get
            {
                TextRange _textRange = new TextRange(_richTextBox.Document.ContentStart, _richTextBox.Document.ContentEnd);
                // A FlowDocument range ends with a paragraph break, so trailing CR and LF are cut;
                // an empty document yields "", which UpdateDrawing treats as nothing to draw.
                return _textRange.Text.TrimEnd('\r', '\n');
            }
        }
        public RichTextBox RichText
        {
            get
            {
                return _richTextBox;
            }
            set
            {
                _richTextBox = value;
            }

        }
        /// <summary>
        /// Content visibility makes designer serialization write the list's items, since the list
        /// itself can't be replaced.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<PathSegment> Tails
        {
            get
            {
                return _tails;
            }
        }
        public double TailThickness { get; set; }
        public BalloonShape NextBalloon { get; set; }
        public Rect Rect { get; set; }
        public Geometry OuterGeometry { get; set; }
        public Geometry InnerGeometry { get; set; }

        /// <summary>
        /// Gets the geometry of the balloon.
        /// </summary>
        public Geometry GetGeometry(Stroke stroke, double thickness)
        {
            Geometry geometry;
            if (this.OuterGeometry != null)
            {
                geometry = this.OuterGeometry.Adjust(this.Rect, System.Windows.Media.Stretch.Fill, null, AdjustFlags.IgnoreOffsetDistance);
            }
            else
            {
                // Without OuterGeometry the body is the ellipse inscribed in Rect, including
                // Rect's position.
                geometry = new EllipseGeometry(this.Rect);
            }

            if (this.Tails.Count > 0)
            {
                foreach (var tail in this.Tails)
                {
                    var pathGeometry = new PathGeometry();
                    var pathFigure = new PathFigure();
                    pathGeometry.Figures.Add(pathFigure);
                    // Every tail starts at the center of Rect, so it overlaps the body and the
                    // union joins them into one outline.
                    pathFigure.StartPoint = this.Rect.Center();
                    pathFigure.Segments.Add(tail);
                    
                    var point2 = new Point();

                    // Control points are recomputed from the end point. Example: start (0,0),
                    // Point3 (30,0), old Point2 (20,10): the third length is 10, so Point1 becomes
                    // (10,0) and Point2 becomes Point3 plus 10 along (Point3 − old Point2), about
                    // (37.07,−7.07).
                    if (tail is BezierSegment)
                    {
                        point2 = ((BezierSegment)tail).Point2;
                        var v1 = ((BezierSegment)tail).Point3 - pathFigure.StartPoint;
                        double v1l = v1.Length / 3;
                        var v2 = ((BezierSegment)tail).Point3 - point2;
                        v1.Normalize();
                        v2.Normalize();
                        v1 *= v1l;
                        v2 *= v1l;
                        ((BezierSegment)tail).Point1 = pathFigure.StartPoint + v1;
                        ((BezierSegment)tail).Point2 = ((BezierSegment)tail).Point3 + v2;

                    }


                    // The stroke turns the tail path into an outline of the given thickness, which
                    // is merged into the running union.
                    geometry = Geometry.Combine(geometry, stroke.CreateStreamGeometry(pathGeometry, thickness, 90), GeometryCombineMode.Union, Transform.Identity);


                    // Only Point2 is restored; Point1 keeps its recomputed value on the shared
                    // segment.
                    if (tail is BezierSegment)
                    {
                        ((BezierSegment)tail).Point2 = point2;
                    }
                }
            }

            return geometry;
        }

        /// <summary>
        /// Gets or sets the <see cref="DrawingGroup"/> used to improve drawing performance.
        /// </summary>
        /// <value>The <see cref="DrawingGroup"/>.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DrawingGroup Drawing
        {
            get
            {
                // Width and height are compared with a 0.000001 tolerance; moving Rect without
                // resizing keeps the cached drawing.
                if (_drawing == null || System.Math.Abs(_oldRect.Width - this.Rect.Width) > 0.000001 || System.Math.Abs(_oldRect.Height - this.Rect.Height) > 0.000001)
                {
                    this.UpdateDrawing();
                }
                return _drawing;
            }
            set
            {
                _drawing = value;
            }
        }
        public void UpdateDrawing()
        {
            // Recorded before the early return, so balloons with empty text also count as current
            // and aren't rebuilt on every read.
            _oldRect = Rect;
            _drawing = new DrawingGroup();
            DrawingContext dc = _drawing.Open();

            if (Text.Length == 0)
                return;

            TextHelper helper = new TextHelper();
            helper.Document = _richTextBox.Document;
            var rect = new Rect(0, 0, Rect.Width, Rect.Height);

            // OuterGeometry must also be set here, since its bounds define the mapping. Example:
            // bounds (10,20,50,25) and Rect 100×50 translate by (−10,−20) and scale by 2, so inner
            // point (35,32) maps to (50,24) in local space.
            if (InnerGeometry != null)
            {
                var g = OuterGeometry.Clone();
                g.Transform = Transform.Identity;
                Matrix matrix = new Matrix();
                matrix.Translate(-g.Bounds.X, -g.Bounds.Y);
                matrix.Scale(this.Rect.Width / g.Bounds.Width, this.Rect.Height / g.Bounds.Height);
                g.Transform = new MatrixTransform(matrix);
                InnerGeometry.Transform = new MatrixTransform(matrix);

                helper.ClipGeometry = InnerGeometry;
            }
            else
            {
                // The clip uses local coordinates from (0,0), unlike the ellipse in GetGeometry,
                // which sits at Rect's position.
                helper.ClipGeometry = new EllipseGeometry(rect);
            }


            // Layout starts just below the top of the clip bounds; yup is updated by each TryDraw
            // call.
            double y = helper.ClipGeometry.Bounds.Y + 0.005;
            double yup = y;
            double step = 1;
            int tries = 0;
            bool beforeLast = false;
            // Trial layouts (fourth argument false) repeat until the font can't shrink further or
            // the start line stops improving.
            while (!beforeLast)
            {
                bool res = helper.TryDraw(dc, y, ref yup, false, this.drawrect);
                tries++;
                if (!res)
                {
                    if (helper.FontSizeMultiplier > 0.1)
                    {
                        // Each failed fit cuts the multiplier by 10%; from 1 it takes 22 cuts to
                        // drop below 0.1, after which the next failure ends the search.
                        helper.FontSizeMultiplier *= 0.9;
                    }
                    else
                    {
                        beforeLast = true;
                    }
                }
                else
                {
                    double lay = y - helper.ClipGeometry.Bounds.Y;
                    // When the start offset already equals yup within 0.001, the position is
                    // settled.
                    if (System.Math.Abs(lay - yup) < 0.001)
                    {
                        beforeLast = true;

                        continue;
                    }
                    else
                    {
                        // Moves y halfway toward yup while the ratio v keeps falling. Example:
                        // offset 0.005, yup 40 gives v ≈ 0.5, y moves to offset 20; with yup still
                        // 40, v ≈ 0.17 and y moves to 30. A v no smaller than the last ends the
                        // search.
                        double mid = (lay + yup) * 0.5;
                        double v = System.Math.Abs((lay / mid) - 0.5);

                        if (v < step)
                        {
                            step = v;
                            y += (yup - lay) * 0.5;
                        }
                        else
                        {
                            beforeLast = true;
                        }

                    }

                }

            }

            // Only this final call, with the chosen y and multiplier, draws into the group.
            helper.TryDraw(dc, y, ref yup, true, this.drawrect);
            tries++;


            dc.Close();


        }

    }

}
