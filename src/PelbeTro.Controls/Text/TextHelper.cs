/*
 * Lays out text held in a TextStore inside an arbitrary clip Geometry, one centred line at a time,
 * narrowing each line to the part of the shape it crosses. TryDraw either draws the lines or, with
 * ok false, only measures whether the text fits. It reports the room left below the last placed
 * line through its ref argument. Document and ClipGeometry must be set before TryDraw, and
 * FontSizeMultiplier reads and writes the store's FontSizeOffset.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace PelbeTro.Controls.Text
{
    public class TextHelper
    {
        private TextFormatter _formatter = TextFormatter.Create();
        private TextStore _textStore = new TextStore();
 
        private Geometry _clipGeometry;

        #region FontSize Multiplier
        public double FontSizeMultiplier
        {
            get { return _textStore.FontSizeOffset; }
            set { _textStore.FontSizeOffset = value; }
        }
        #endregion

        #region ClipTextGeometry
        public Geometry ClipGeometry
        {
            get { return _clipGeometry; }
            set {_clipGeometry = value;}
        }
        #endregion

        #region FlowDocument Methods
        public FlowDocument Document
        {
            set { _textStore.Document = value; }
        }
        #endregion


        public TextHelper()
        {

        }

        public bool TryDraw(DrawingContext dc, double top, ref double bottom, bool ok, bool drawrect)
        {
            Pen drawPen = new Pen(Brushes.Black, 1);
            CustomTextParagraphProperties textParagraphProperties = new CustomTextParagraphProperties(TextAlignment.Center);
            
            double ypos = top;

            // If the y start pos is above the top of the text clip rect
            // Set the height to the top of the clip zone
            if (_clipGeometry != null && ypos <= ClipGeometry.Bounds.Top)
                ypos = ClipGeometry.Bounds.Top + 0.005;

            Point origin = new Point(0, ypos);
            // Format each line of text from the text store and draw it.
            for (int numChars = 0; numChars < _textStore.Text.Length; )
            {
                double lineheight = 0;
                double prevLineHeight = 0;
                // Format a line of text.
                using (TextLine myTextLine = _formatter.FormatLine(_textStore, numChars, 1, textParagraphProperties, null))
                {
                    lineheight = myTextLine.Height;
                }

                //Grow the line height
                while (lineheight > prevLineHeight)
                {
                    prevLineHeight = lineheight;
                    Geometry rectGeo = new RectangleGeometry(new Rect(_clipGeometry.Bounds.X, origin.Y, _clipGeometry.Bounds.Width, prevLineHeight));
                    Geometry rectGeo2 = Geometry.Combine(rectGeo, _clipGeometry, GeometryCombineMode.Intersect, Transform.Identity);

                    // Returns false once the band misses the shape or runs past its bottom; lines
                    // already drawn stay drawn and bottom keeps its last value.
                    if (rectGeo2.IsEmpty() || origin.Y + prevLineHeight > _clipGeometry.Bounds.Bottom)
                        return false;

                    Geometry b_rect = new RectangleGeometry(new Rect(_clipGeometry.Bounds.X, origin.Y - prevLineHeight, _clipGeometry.Bounds.Width, prevLineHeight));
                    Geometry b_rectGeom = Geometry.Combine(b_rect, _clipGeometry, GeometryCombineMode.Intersect, Transform.Identity);

                    Geometry a_rect = new RectangleGeometry(new Rect(_clipGeometry.Bounds.X, origin.Y + prevLineHeight, _clipGeometry.Bounds.Width, prevLineHeight));
                    Geometry a_rectGeom = Geometry.Combine(a_rect, _clipGeometry, GeometryCombineMode.Intersect, Transform.Identity);

                    // The bands one line above and below are intersected too, and the largest left
                    // edge and smallest width among the three are kept, so the line also stays
                    // within the shape's span at the neighbouring heights. Edge and width are
                    // reduced separately, not as one interval.
                    double XPos = rectGeo2.Bounds.X;
                    double Width = rectGeo2.Bounds.Width;
                    if (!b_rectGeom.IsEmpty())
                    {
                        XPos = System.Math.Max(XPos, b_rectGeom.Bounds.X);
                        Width = System.Math.Min(Width, b_rectGeom.Bounds.Width);
                    }
                    if (!a_rectGeom.IsEmpty())
                    {
                        XPos = System.Math.Max(XPos, a_rectGeom.Bounds.X);
                        Width = System.Math.Min(Width, a_rectGeom.Bounds.Width);
                    }

                    // Keeps FormatLine's width positive even when the intersections are slivers.
                    Width = System.Math.Max(Width, 1);

                    using (TextLine myTextLine = _formatter.FormatLine(_textStore, numChars, Width, textParagraphProperties, null))
                    {
                        if (!(myTextLine.Height > prevLineHeight))
                        {
                            if (ok)
                            {
                                // Draw the line for testing
                                if (drawrect)
                                    dc.DrawRectangle(Brushes.Yellow, drawPen, new Rect(XPos, origin.Y, Width, myTextLine.Height));

                                // Draw a formatted line of text.
                                myTextLine.Draw(dc, new Point(origin.X + XPos, origin.Y), InvertAxes.None);
                            }
                            // Update the index position in the text store.
                            origin.Y += myTextLine.Height;
                            numChars += myTextLine.Length;
                            // bottom is the room left under the placed lines: a clip bottom of 300
                            // with origin.Y at 180 gives 120.
                            bottom = _clipGeometry.Bounds.Bottom - origin.Y;
                        }
                        else
                        {
                            lineheight = myTextLine.Height;
                            // Retries the while loop with the taller height; the break below is
                            // reached only after a line is placed.
                            continue;
                        }
                    }
                    break;
                }
            }

            // Reached only when every character of the store has been placed.
            return true;
        }
    }
}
