/*
 * Draws a textured stroke along a path by stretching a bitmap over a flat triangle mesh. The image
 * is split along its width into a head, a body and a tail, and the body may be repeated or varied
 * along the path. Load reads the image and the section lengths from a binary stream or a file.
 * Update2 flattens the path into contour points and walks them in three passes (head, body, tail),
 * calling AddSegment for each piece; AddSegment reads the uvoffsets array, which each pass sets
 * first. It then fills a Viewport3D with a camera over the mesh bounds, and Update renders that
 * viewport to a bitmap drawn into a DrawingContext.
 */
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace PelbeTro.Graphics.Media
{
    public class BitmapStroke : Stroke
    {
        /// <summary>
        /// Width, in image units, of the left part of the bitmap drawn once at the start of the
        /// path; the tail field is the matching right part.
        /// </summary>
        private int _headSectionLength;
        /// <summary>
        /// Values below 2 use the body as one piece; larger values split it into that many
        /// side-by-side variants (see Body).
        /// </summary>
        private BodySectionRepeatMode _bodySection;
        private int _tailSectionLength;
        private double _defaultWidth = 10;
        private ImageSource _imageSource;
        /// <summary>
        /// Horizontal texture offsets per repeat, indexed by AddSegment's num; Update2 replaces
        /// this array before each of its three passes.
        /// </summary>
        private double[] uvoffsets;

        public ImageSource ImageSource
        {
            get { return _imageSource; }
            set { _imageSource = value; }
        }

        public double DefaultWidth
        {
            get { return _defaultWidth; }
            set { _defaultWidth = value; }
        }

        public int HeadSectionLength
        {
            get { return _headSectionLength; }
            set { _headSectionLength = value; }
        }

        public BodySectionRepeatMode BodySection
        {
            get { return _bodySection; }
            set { _bodySection = value; }
        }

        public int TailSectionLength
        {
            get { return _tailSectionLength; }
            set { _tailSectionLength = value; }
        }

        public BitmapStroke()
        {
        }

        public BitmapStroke(ImageSource image, int headSectionLength, int tailSectionLength, BodySectionRepeatMode bodySection)
        {
            _imageSource = image;
            _headSectionLength = headSectionLength;
            _tailSectionLength = tailSectionLength;
            _bodySection = bodySection;
        }

        /// <summary>
        /// Reads, in order: an Int32 PNG byte count, the PNG bytes, a Single width that is
        /// discarded, then head length, body mode and tail length as Int32 values.
        /// </summary>
        internal override void Load(Stream stream)
        {
            if (stream == null) { throw new ArgumentNullException("stream"); }

            BinaryReader br = new BinaryReader(stream);
            int pngSize = br.ReadInt32();
            using (MemoryStream ms = new MemoryStream(br.ReadBytes(pngSize))) {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the image during EndInit, so the MemoryStream can be disposed
                // when the using block ends.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                _imageSource = image;
            }
            br.ReadSingle(); // default width

            HeadSectionLength = br.ReadInt32();
            BodySection = (BodySectionRepeatMode)br.ReadInt32();
            TailSectionLength = br.ReadInt32();
        }

        #region Update()
        /// <summary>
        /// Appends one quad between two centre points whose normals are already scaled to half the
        /// stroke width. startUV and endUV count repeats and are mapped into the texture range from
        /// startUVFraction to endUVFraction, then shifted by uvoffsets[num].
        /// </summary>
        private void AddSegment(MeshGeometry3D mesh, Point startPosition, Vector startNormal, double startUV, Point endPosition, Vector endNormal, double endUV, double startUVFraction, double endUVFraction, int num)
        {
            int offset;
            // Moves a span that lies past its first repeat back into 0..1 and advances the repeat
            // index; e.g. 2.3 to 2.8 becomes 0.3 to 0.8 with num increased by 2.
            if (startUV > 1) {
                offset = (int)startUV;
                endUV -= offset;
                startUV -= offset;
                num += offset;
            }

            // Splits at the repeat boundary so each repeat gets its own offset; e.g. 0.6 to 1.4
            // gives t = 0.4 / 0.8 = 0.5, drawing 0.6 to 1 with num and 0 to 0.4 with num + 1.
            if (endUV > 1) {
                double t = (1 - startUV) / (endUV - startUV);
                Point p = PointHelper.Lerp(startPosition, endPosition, t);
                // The normal at the split comes from interpolating the two offset edge points and
                // subtracting p, so it keeps the interpolated length.
                Vector n = PointHelper.Lerp(startPosition + startNormal, endPosition + endNormal, t) - p;
                AddSegment(mesh, startPosition, startNormal, startUV, p, n, 1, startUVFraction, endUVFraction, num);
                AddSegment(mesh, p, n, 0, endPosition, endNormal, endUV - 1, startUVFraction, endUVFraction, num + 1);
            }
            else {
                int baseIndex = mesh.Positions.Count;
                // When the previous quad ended at the same texture U, its right and left end
                // vertices are reused instead of adding new start vertices, so the strip stays
                // joined.
                bool rejoin = (baseIndex != 0);
                startUV = startUVFraction + startUV * (endUVFraction - startUVFraction);
                endUV = startUVFraction + endUV * (endUVFraction - startUVFraction);

                startUV += uvoffsets[num];
                endUV += uvoffsets[num];

                if (rejoin) {
                    // A U mismatch, as at a repeat boundary with a different offset, forces fresh
                    // start vertices so the texture can jump there.
                    if (System.Math.Abs(startUV - mesh.TextureCoordinates[(int)baseIndex - 1].X) > 0.000001) {
                        rejoin = false;
                    }
                    else {
                        // Points baseIndex at the previous right end and left end, so they serve
                        // as this quad's indices 0 and 1.
                        baseIndex -= 2;
                    }
                }

                Point rightStart = startPosition + startNormal;
                Point leftStart = startPosition - startNormal;
                Point rightEnd = endPosition + endNormal;
                Point leftEnd = endPosition - endNormal;
                // Centre vertex of the quad; V is 0 on the right edge, 1 on the left edge and 0.5
                // here.
                Point avgPoint = new Point((rightStart.X + leftStart.X + rightEnd.X + leftEnd.X) * 0.25, (rightStart.Y + leftStart.Y + rightEnd.Y + leftEnd.Y) * 0.25);

                if (!rejoin) {
                    mesh.Positions.Add(new Point3D(rightStart.X, rightStart.Y, 0));
                    mesh.Positions.Add(new Point3D(leftStart.X, leftStart.Y, 0));
                    mesh.TextureCoordinates.Add(new Point(startUV, 0));
                    mesh.TextureCoordinates.Add(new Point(startUV, 1));
                }

                mesh.Positions.Add(new Point3D(avgPoint.X, avgPoint.Y, 0));
                mesh.Positions.Add(new Point3D(rightEnd.X, rightEnd.Y, 0));
                mesh.Positions.Add(new Point3D(leftEnd.X, leftEnd.Y, 0));
                mesh.TextureCoordinates.Add(new Point((startUV + endUV) * 0.5, 0.5));
                mesh.TextureCoordinates.Add(new Point(endUV, 0));
                mesh.TextureCoordinates.Add(new Point(endUV, 1));
                // Four triangles fan around the centre (index 2): left start to right start, right
                // start to right end, right end to left end, and left end to left start.
                mesh.TriangleIndices.Add(baseIndex + 1);
                mesh.TriangleIndices.Add(baseIndex + 2);
                mesh.TriangleIndices.Add(baseIndex + 0);
                mesh.TriangleIndices.Add(baseIndex + 0);
                mesh.TriangleIndices.Add(baseIndex + 2);
                mesh.TriangleIndices.Add(baseIndex + 3);
                mesh.TriangleIndices.Add(baseIndex + 3);
                mesh.TriangleIndices.Add(baseIndex + 2);
                mesh.TriangleIndices.Add(baseIndex + 4);
                mesh.TriangleIndices.Add(baseIndex + 4);
                mesh.TriangleIndices.Add(baseIndex + 2);
                mesh.TriangleIndices.Add(baseIndex + 1);
            }
        }
        #endregion

        #region Load

        public BitmapStroke(Uri uriSource)
        {
            this.Load(uriSource);
        }

        /// <summary>
        /// 指定ストリームからブラシを読み込みます。
        /// </summary>
        /// <param name="uriSource">ブラシデータのURIソース</param>
        public void Load(Uri uriSource)
        {
            if (uriSource == null) { throw new ArgumentNullException("uriSource"); }

            // ファイル 読み込み
            using (FileStream stream = new FileStream(uriSource.LocalPath, FileMode.Open, FileAccess.Read)) {
                BinaryReader br = new BinaryReader(stream);
                // This layout differs from the stream form: a length-prefixed string and a
                // discarded Single width come first, then head, body mode and tail, then the PNG
                // size and bytes.
                br.ReadString();
                br.ReadSingle(); // default width
                HeadSectionLength = br.ReadInt32();
                BodySection = (BodySectionRepeatMode)br.ReadInt32();
                TailSectionLength = br.ReadInt32();
                int pngSize = br.ReadInt32();
                byte[] pngBytes = br.ReadBytes(pngSize);
                using (MemoryStream ms = new MemoryStream(pngBytes)) {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = ms;
                    image.EndInit();
                    _imageSource = image;
                }
            }
        }
        #endregion

        /// <summary>
        /// Image width and height in WPF units; the section lengths are measured along the width.
        /// </summary>
        public double Length { get { return ImageSource.Width; } }
        public double Height { get { return ImageSource.Height; } }

        public double Body
        {
            get
            {
                double bodyLength = Length - _headSectionLength - _tailSectionLength;
                // Values below 2 use the whole middle span; otherwise it is divided into that many
                // variants, e.g. Length 300, head 50, tail 50 and mode 4 give 200 / 4 = 50.
                if ((int)BodySection<2)
                {
                    return bodyLength;
                }
                return bodyLength / (int)BodySection;
            }
        }




        /// <summary>
        /// Builds the stroke mesh for path at the given width, appends a light and the textured
        /// model to vp's existing children, and returns the mesh bounds in rect.
        /// </summary>
        public void Update2(PathGeometry path, double width, ref Viewport3D vp, out Rect rect)
        {
            // Scale from image units to path units, chosen so the image height spans the stroke
            // width.
            double dh = width / Height;

            Contour c = new Contour(path);
            c.UpdatePoints(path.GetFlattenedPathGeometry());

            // Caps the scale at path length over image length so the sections fit on the path; the
            // mesh width still uses width, so in that case the texture is squeezed along the path.
            // E.g. path 100, Length 200, width 20, Height 10 give min(0.5, 2) = 0.5.
            dh = System.Math.Min(c.Length / Length, dh);

            int iSegment = 1;

            MeshGeometry3D mesh = new MeshGeometry3D();
            double dhw = width * 0.5;
            
            
            // Path positions where the head ends and the tail starts; contour Fraction values are
            // compared against these.
            double BeginNewStroke = _headSectionLength * dh;
            double BeginTailStroke = c.Length - _tailSectionLength * dh;
            

            //
            // HeadSection
            //
            uvoffsets = new double[]{0};
            // The head pass draws segments up to BeginNewStroke with a single zero offset.
            if (_headSectionLength > 0) {
                while (iSegment < c.Points.Count) {
                    ContourPoint start = c.Points[iSegment - 1];
                    ContourPoint end = c.Points[iSegment];

                    Point startPosition = start.Position;
                    Point endPosition = end.Position;
                    Vector startVertical = start.Normal;
                    Vector endVertical = end.Normal;

                    double endFraction = end.Fraction;
                    if (start.Fraction > BeginNewStroke) {
                        iSegment--;
                        break;
                    }
                    // Clips a segment that crosses the head end so it finishes exactly at
                    // BeginNewStroke, interpolating position and normal.
                    if (end.Fraction > BeginNewStroke) {
                        double interpolation = (BeginNewStroke - start.Fraction) / (end.Fraction - start.Fraction);
                        endPosition = PointHelper.Lerp(startPosition, endPosition, interpolation);
                        endVertical = VectorHelper.Lerp(startVertical, endVertical, interpolation);
                        endVertical.Normalize();
                        endFraction = start.Fraction + interpolation * (endFraction - start.Fraction);
                    }

                    // HeadSectionのUV0からtexreshape分を描画するよう計算
                    double vt1 = start.Fraction / (double)BeginNewStroke;
                    // Position within the head as a share of BeginNewStroke, clamped at 1.
                    double vt2 = endFraction / (double)BeginNewStroke;
                    vt1 = System.Math.Min(vt1, 1);
                    vt2 = System.Math.Min(vt2, 1);

                    // Maps that share into texture U from 0 to head/Length with repeat index 0.
                    AddSegment(mesh, startPosition, startVertical * dhw, vt1, endPosition, endVertical * dhw, vt2, 0, _headSectionLength / (double)Length, 0);

                    // Stays on a segment that crossed the head end, so the body loop draws its
                    // remainder.
                    if (endFraction < end.Fraction) {
                        break;
                    }
                    iSegment++;
                }
            }

            // BodySection
            int repeatTimes = 1;
            // DoNotRepeat keeps the single zero offset set for the head.
            switch (BodySection)
            {
                case BodySectionRepeatMode.DoNotRepeat:
                    break;
                case BodySectionRepeatMode.SimpleRepeat:
                    {
                        // Number of body copies that fit between head and tail, rounded to the
                        // nearest and at least 1; e.g. a 400 unit span with Body 50 and dh 2 gives
                        // 4.
                        double bodyNum = (BeginTailStroke - BeginNewStroke) / (Body * dh);
                        repeatTimes = System.Math.Max(1, (int)(bodyNum + 0.5));
                        uvoffsets = new double[repeatTimes];
                        for (int i = 0; i < repeatTimes; i++)
                        {
                            uvoffsets[i] = 0;
                        }
                    }
                    break;
                default:
                    {
                        // Variant count; each repeat is shifted by a whole number of Body widths,
                        // picked with sfmt.Next, to show one of the side-by-side variants.
                        int BodySectionSeparateNum = (int)BodySection;
                        double bodyNum = (BeginTailStroke - BeginNewStroke) / (Body * dh);
                        repeatTimes = System.Math.Max(1, (int)(bodyNum + 0.5));
                        uvoffsets = new double[repeatTimes];

                        SFMT sfmt = new SFMT();

                        for (int i = 0; i < repeatTimes; i++) {
                            uvoffsets[i] = Body / Length * sfmt.Next((uint)BodySectionSeparateNum);
                        }
                    }
                    break;
            }

            while (iSegment < c.Points.Count) {
                ContourPoint start = c.Points[iSegment - 1];
                ContourPoint end = c.Points[iSegment];

                Point startPosition = start.Position;
                Point endPosition = end.Position;
                Vector startVertical = start.Normal;
                Vector endVertical = end.Normal;

                double startFraction = start.Fraction;
                double endFraction = end.Fraction;
                if (startFraction > BeginTailStroke) {
                    iSegment--;
                    break;
                }

                // Clips the segment's end at the tail start.
                if (end.Fraction > BeginTailStroke) {
                    double interpolation = (BeginTailStroke - start.Fraction) / (end.Fraction - start.Fraction);
                    endPosition = PointHelper.Lerp(startPosition, endPosition, interpolation);
                    endVertical = VectorHelper.Lerp(startVertical, endVertical, interpolation);
                    endVertical.Normalize();
                    endFraction = start.Fraction + interpolation * (end.Fraction - start.Fraction);
                }

                // Clips the start of the segment the head pass stopped on, so the body begins at
                // BeginNewStroke.
                if (start.Fraction < BeginNewStroke) {
                    double interpolation = (BeginNewStroke - start.Fraction) / (endFraction - start.Fraction);
                    startPosition = PointHelper.Lerp(startPosition, endPosition, interpolation);
                    startVertical = VectorHelper.Lerp(startVertical, endVertical, interpolation);
                    startVertical.Normalize();
                    startFraction = start.Fraction + interpolation * (endFraction - start.Fraction);
                }

                // Body position in repeat units, so inside AddSegment the integer part selects the
                // repeat and its uvoffsets entry; clamped to repeatTimes below.
                double u1 = (startFraction - BeginNewStroke) / (BeginTailStroke - BeginNewStroke);
                double u2 = (endFraction - BeginNewStroke) / (BeginTailStroke - BeginNewStroke);
                u1 *= repeatTimes;
                u2 *= repeatTimes;
                u1 = System.Math.Min(u1, repeatTimes);
                u2 = System.Math.Min(u2, repeatTimes);
                // Texture range of the first body variant, e.g. Length 300, head 50 and Body 50
                // give 0.1667 to 0.3333.
                double uv1 = _headSectionLength / (double)Length;
                double uv2 = uv1 + Body / (double)Length;

                AddSegment(mesh, startPosition, startVertical * dhw, u1, endPosition, endVertical * dhw, u2, uv1, uv2, 0);

                // Stays on a segment that crossed the tail start, so the tail loop draws its
                // remainder.
                if (endFraction < end.Fraction) {
                    break;
                }
                iSegment++;
            }




            // TailSection
            uvoffsets = new double[] { 0 };
            // The tail pass takes each point at or beyond the tail start together with its
            // predecessor, clips the first such segment to begin at BeginTailStroke, and maps it
            // into texture U from (Length - tail)/Length to 1 with a zero offset.
            if (_tailSectionLength > 0) {
                while (iSegment < c.Points.Count) {
                    ContourPoint start = c.Points[iSegment];
                    
                    if (start.Fraction >= BeginTailStroke) {
                        
                        ContourPoint end = c.Points[iSegment - 1];

                        Point startPosition = end.Position;
                        Point endPosition = start.Position;
      
                        Vector startVertical = end.Normal;
                        Vector endVertical = start.Normal;

                        double startFraction = end.Fraction;

                        if (end.Fraction < BeginTailStroke) {
                            double interpolation = (BeginTailStroke - end.Fraction) / (start.Fraction - end.Fraction);
                            startPosition = PointHelper.Lerp(startPosition, endPosition, interpolation);
                            startVertical = VectorHelper.Lerp(startVertical, endVertical, interpolation);
                            startVertical.Normalize();
                            startFraction = end.Fraction + interpolation * (start.Fraction - end.Fraction);
                        }

                        // Skips zero-length pieces, such as a point lying exactly on the tail
                        // start.
                        if (start.Fraction > startFraction) {
                            double u1 = (startFraction - BeginTailStroke) / (_tailSectionLength * dh);
                            double u2 = (start.Fraction - BeginTailStroke) / (_tailSectionLength * dh);
                            u1 = System.Math.Min(u1, 1);
                            u2 = System.Math.Min(u2, 1);

                            AddSegment(mesh, startPosition, startVertical * dhw, u1, endPosition, endVertical * dhw, u2, (Length - _tailSectionLength) / (double)Length, 1, 0);
                        }
                    }
                    iSegment++;
                }
            }

            // ImageBrush
            int width2 = (int)System.Math.Ceiling(mesh.Bounds.SizeX);
            // Viewport size is the mesh bounds rounded up to whole units.
            int height = (int)System.Math.Ceiling(mesh.Bounds.SizeY);

            vp.Width = width2;
            vp.Height = height;
            // The camera's projection is built by OrthoRH from the mesh bounds with depth 0 to 1,
            // and the mesh lies at Z 0.
            vp.Camera = new MatrixCamera(Matrix3D.Identity, Matrix3DHelper.OrthoRH(mesh.Bounds.X, mesh.Bounds.X + mesh.Bounds.SizeX, mesh.Bounds.Y, mesh.Bounds.Y + mesh.Bounds.SizeY, 0, 1));

            ModelVisual3D visualLight = new ModelVisual3D();
            // A white ambient light lets the diffuse image show without shading.
            visualLight.Content = new AmbientLight(Colors.White);
            vp.Children.Add(visualLight);

            ModelVisual3D visual = new ModelVisual3D();
            ImageBrush brush = new ImageBrush(ImageSource);
            // Absolute units keep texture coordinates addressing the image directly instead of
            // stretching them to the bounds of the coordinates used, so partial U ranges sample
            // the intended part of the bitmap.
            brush.ViewportUnits = BrushMappingMode.Absolute;
            visual.Content = new GeometryModel3D(mesh, new DiffuseMaterial(brush));
            vp.Children.Add(visual);

            // rect is in path coordinates, so callers can place the rendered image where the path
            // lies.
            rect = new Rect(mesh.Bounds.X, mesh.Bounds.Y, mesh.Bounds.SizeX, mesh.Bounds.SizeY);
        }

        /// <summary>
        /// Renders the stroke through a temporary viewport into a bitmap and draws it at the mesh
        /// bounds.
        /// </summary>
        public void Update(PathGeometry path, double width, DrawingContext dc)
        {
            Viewport3D vp = new Viewport3D();
            Rect rect;
            Update2(path, width, ref vp, out rect);

            int width2 = (int)System.Math.Ceiling(rect.Width);
            int height2 = (int)System.Math.Ceiling(rect.Height);
            // The viewport is not in a visual tree, so it is measured and arranged here before
            // RenderTargetBitmap renders it.
            vp.Measure(new Size(width2, height2));
            vp.Arrange(new Rect(0, 0, width2, height2));
            // At 96 DPI one bitmap pixel equals one WPF unit, matching the rounded-up size of
            // rect.
            RenderTargetBitmap bmp = new RenderTargetBitmap(width2, height2, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(vp);
            dc.DrawImage(bmp, rect);
        }


    }
}
