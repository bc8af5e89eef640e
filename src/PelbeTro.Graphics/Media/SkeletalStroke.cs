/*
 * Fits a template outline (StrokePath, laid out in StrokeDefinitionBox) onto a path of any length
 * and width. CreateStreamGeometry flattens the input and splits it at joints. For each point run
 * it then builds edges, calls UpdateRenderGeometry for that run's length, bends RenderGeometry
 * along the edges, and unions the pieces. UpdateRenderGeometry either scales the whole template,
 * or scales it to the width and passes each figure to TransformFigure, which chooses repeating,
 * per-node or whole-figure anchoring. The stroke is stored either as a binary stream (Save/Load)
 * or as a package holding an XML part and a PNG thumbnail (SaveXml/LoadXml).
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;
using SWMI = System.Windows.Media.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Linq;

namespace PelbeTro.Graphics.Media
{
    public class SkeletalStroke : Stroke
    {
        /// <summary>
        /// Keyed by figure index in StrokePath, matching the loop counter in UpdateRenderGeometry.
        /// A figure without an entry gets a default AnchorFigure and is stretched to the path
        /// length.
        /// </summary>
        public Dictionary<int, AnchorFigure> AnchorFigures = new Dictionary<int, AnchorFigure>();

        private PathGeometry _renderGeometry;
        private PathGeometry _strokeGeometry;
        /// <summary>
        /// Template coordinates. Height is the natural stroke width (DefaultWidth), and Width is
        /// the natural length below which anchoring is skipped.
        /// </summary>
        private Rect _strokeDefinitionBox;

        /// <summary>
        /// Add keeps the figures as separate entries. Any other value is cast to
        /// GeometryCombineMode and passed to Geometry.Combine, so the two enums must keep matching
        /// numeric values.
        /// </summary>
        private FigureCombineMode _figureCombineMode;

        // initial _strokeDefinitionBox which corresponds to the size of
        // the current _renderGeometry;
        // required for AnchorFigure information
        private Rect _renderStrokeDefinitionBox;

        public PathGeometry StrokePath
        {
            get { return _strokeGeometry; }
            set { _strokeGeometry = value; }
        }

        public PathGeometry RenderGeometry
        {
            // Rebuilt by every UpdateRenderGeometry call. CreateStreamGeometry reads it
            // immediately after that call, once per point run.
            get { return _renderGeometry; }
        }

        public Rect StrokeDefinitionBox
        {
            get { return _strokeDefinitionBox; }
            set { _strokeDefinitionBox = value; }
        }

        public FigureCombineMode FigureCombineMode
        {
            get { return _figureCombineMode; }
            set { _figureCombineMode = value; }
        }

        #region I/O
        /// <summary>
        /// The binary layout must match Load: four floats for the box, a length-prefixed geometry
        /// string, the figure count, and then each figure's index followed by AnchorFigure.Write.
        /// The stream is left open for the caller.
        /// </summary>
        public void Save(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            // _strokeDefinitionBox, as 4-byte floats like the rest of the binary form:
            writer.Write((float)_strokeDefinitionBox.X);
            writer.Write((float)_strokeDefinitionBox.Y);
            writer.Write((float)_strokeDefinitionBox.Width);
            writer.Write((float)_strokeDefinitionBox.Height);
            //_strokeGeometry:
            string data = _strokeGeometry.ToString();
            // PathGeometry.ToString follows the current culture, which may use ',' as the decimal
            // mark and ';' as the separator. The order matters: replacing ';' first would let the
            // second step turn those new commas into dots as well.
            data = data.Replace(',', '.');
            data = data.Replace(';', ',');
            writer.Write(data);

            //AnchorFigures:
            writer.Write(AnchorFigures.Count);
            foreach (var anchorFigureInfo in AnchorFigures)
            {
                writer.Write(anchorFigureInfo.Key);
                // Load reads the repeat handles as fractions of the geometry bounds, so the
                // absolute values are written as such and then put back.
                AnchorFigure info = anchorFigureInfo.Value;
                double start = info.StartRepeatHandle, end = info.EndRepeatHandle;
                // Example with bounds X=10, Width=200 and a handle at 60: the stored value is
                // (60-10)/200 = 0.25. Load turns it back into 10+200*0.25 = 60.
                info.StartRepeatHandle = (start - _strokeGeometry.Bounds.X) / _strokeGeometry.Bounds.Width;
                info.EndRepeatHandle = (end - _strokeGeometry.Bounds.X) / _strokeGeometry.Bounds.Width;
                info.Write(writer);
                // Restores the absolute handles so that saving leaves the in-memory figures
                // unchanged.
                info.StartRepeatHandle = start;
                info.EndRepeatHandle = end;
            }
        }

        /// <summary>
        /// Replaces the stream content with an OPC package. Content.xml holds a SkeletalStroke
        /// element with Data and StrokeDefinitionBox attributes and, when present, nested
        /// AnchorFigures and AnchorPoints elements. Thumbnail.png holds Thumbnail encoded as PNG.
        /// Unlike the binary form, the repeat handles are written as absolute positions, and
        /// LoadXml reads them back unchanged.
        /// </summary>
        public void SaveXml(Stream stream)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement skeletalStrokeElement = xmlDoc.CreateElement("SkeletalStroke");
            xmlDoc.AppendChild(skeletalStrokeElement);

            // _strokeGeometry:
            PathFigureCollectionConverter pfcConverter = new PathFigureCollectionConverter();
            // The invariant-culture string keeps Data readable whatever culture loads it, so no
            // character swapping is needed as in Save(Stream).
            string data = pfcConverter.ConvertToInvariantString(_strokeGeometry);
            skeletalStrokeElement.SetAttribute("Data", data);
            // _strokeDefinitionBox:
            string strokeDefinitionBox = ConverterHelper.ToString(_strokeDefinitionBox);
            skeletalStrokeElement.SetAttribute("StrokeDefinitionBox", strokeDefinitionBox);

            //AnchorFigures:
            if (AnchorFigures.Count > 0)
            {
                XmlElement anchorFiguresElement = xmlDoc.CreateElement("AnchorFigures");
                skeletalStrokeElement.AppendChild(anchorFiguresElement);
                foreach (var anchorFigureInfo in AnchorFigures)
                {
                    XmlElement anchorFigureElement = xmlDoc.CreateElement("AnchorFigure");
                    anchorFigureElement.SetAttribute("Index", anchorFigureInfo.Key.ToString());
                    anchorFigureElement.SetAttribute("AnchorToStart", ConverterHelper.ToString(anchorFigureInfo.Value.AnchorToStart));
                    anchorFigureElement.SetAttribute("AnchorToEnd", ConverterHelper.ToString(anchorFigureInfo.Value.AnchorToEnd));
                    anchorFigureElement.SetAttribute("IsRepeating", anchorFigureInfo.Value.IsRepeating.ToString());
                    anchorFigureElement.SetAttribute("StartRepeatHandle", ConverterHelper.ToString(anchorFigureInfo.Value.StartRepeatHandle));
                    anchorFigureElement.SetAttribute("EndRepeatHandle", ConverterHelper.ToString(anchorFigureInfo.Value.EndRepeatHandle));
                    anchorFiguresElement.AppendChild(anchorFigureElement);

                    if (anchorFigureInfo.Value.AnchorPoints.Count > 0)
                    {
                        XmlElement anchorPointsElement = xmlDoc.CreateElement("AnchorPoints");
                        anchorFigureElement.AppendChild(anchorPointsElement);
                        foreach (var anchorPointInfo in anchorFigureInfo.Value.AnchorPoints)
                        {
                            XmlElement anchorPointElement = xmlDoc.CreateElement("AnchorPoint");
                            anchorPointElement.SetAttribute("Index", anchorPointInfo.Key.ToString());
                            anchorPointElement.SetAttribute("AnchorToStart", ConverterHelper.ToString(anchorPointInfo.Value.AnchorToStart));
                            anchorPointElement.SetAttribute("AnchorToEnd", ConverterHelper.ToString(anchorPointInfo.Value.AnchorToEnd));
                            anchorPointsElement.AppendChild(anchorPointElement);
                        }
                    }
                }
            }


            // FileMode.Create makes the package replace whatever the stream held.
            using (Package package = System.IO.Packaging.Package.Open(stream, FileMode.Create))
            {
                // xml part
                Uri partXmlName = PackUriHelper.CreatePartUri(new Uri("Content.xml", UriKind.Relative));
                PackagePart partXml = package.CreatePart(partXmlName, "text/xml");
                using (Stream partStream = partXml.GetStream())
                {
                    xmlDoc.Save(partStream);
                }

                //Thumbnail.png
                Uri partPngName = PackUriHelper.CreatePartUri(new Uri("Thumbnail.png", UriKind.Relative));
                PackagePart partPng = package.CreatePart(partPngName, "image/png");
                using (Stream partStream = partPng.GetStream())
                {
                    SWMI.PngBitmapEncoder png = new SWMI.PngBitmapEncoder();
                    png.Frames.Add(SWMI.BitmapFrame.Create(Thumbnail));
                    png.Save(partStream);
                }
            }
        }

        /// <summary>
        /// Despite sharing the name with the binary Save, this writes the package format through
        /// SaveXml. Files it creates must be read with LoadXml, not Load.
        /// </summary>
        public void Save(string filename)
        {
            using(FileStream stream = new FileStream(filename,FileMode.Create))
            {
                SaveXml(stream);
            }
        }

        /// <summary>
        /// Returns false only when the root element is not SkeletalStroke. Unexpected child names
        /// throw FileLoadException, and bad numbers or flags throw from int.Parse and
        /// Boolean.Parse. If Data or StrokeDefinitionBox is absent, the current value is kept.
        /// </summary>
        public bool LoadXml(Stream stream)
        {
            using (Package package = Package.Open(stream, FileMode.Open, FileAccess.Read))
            {
                // xml part
                Uri partXmlName = PackUriHelper.CreatePartUri(new Uri("Content.xml", UriKind.Relative));
                PackagePart partXml = package.GetPart(partXmlName);
                using (Stream partStream = partXml.GetStream())
                {

                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, the document does not fetch external DTDs or entities
                    // while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(partStream);
                    // The first child node is taken as the root element.
                    XmlElement skeletalStrokeElement = xmlDoc.ChildNodes[0] as XmlElement;
                    if (skeletalStrokeElement.Name != "SkeletalStroke") return false;
                    // _strokeGeometry:
                    if (skeletalStrokeElement.HasAttribute("Data"))
                    {
                        string data = skeletalStrokeElement.GetAttribute("Data");
                        _strokeGeometry = new PathGeometry();
                        _strokeGeometry.Figures = ConverterHelper.ParsePathFigures(data);
                    }
                    // _strokeDefinitionBox:
                    if (skeletalStrokeElement.HasAttribute("StrokeDefinitionBox"))
                    {
                        _strokeDefinitionBox = ConverterHelper.ParseRect(skeletalStrokeElement.GetAttribute("StrokeDefinitionBox"));
                    }

                    foreach (XmlElement anchorFigureElements in skeletalStrokeElement.ChildNodes)
                    {
                        if (anchorFigureElements.Name == "AnchorFigures")
                        {
                            foreach (XmlElement anchorFigureElement in anchorFigureElements.ChildNodes)
                            {
                                if (anchorFigureElement.Name != "AnchorFigure")
                                    throw new System.IO.FileLoadException("AnchorFigure expected!");

                                AnchorFigure anchorFigure = new AnchorFigure();
                                // Adds into the existing AnchorFigures without clearing it, so an
                                // index already present makes Add throw. The figure is registered
                                // before its attributes are parsed.
                                AnchorFigures.Add(int.Parse(anchorFigureElement.GetAttribute("Index")), anchorFigure);
                                anchorFigure.AnchorToStart = ConverterHelper.ParseDouble(anchorFigureElement.GetAttribute("AnchorToStart"));
                                anchorFigure.AnchorToEnd = ConverterHelper.ParseDouble(anchorFigureElement.GetAttribute("AnchorToEnd"));
                                anchorFigure.IsRepeating = Boolean.Parse(anchorFigureElement.GetAttribute("IsRepeating"));
                                anchorFigure.StartRepeatHandle = ConverterHelper.ParseDouble(anchorFigureElement.GetAttribute("StartRepeatHandle"));
                                anchorFigure.EndRepeatHandle = ConverterHelper.ParseDouble(anchorFigureElement.GetAttribute("EndRepeatHandle"));

                                foreach (XmlElement elem in anchorFigureElement.ChildNodes)
                                {
                                    if (elem.Name == "AnchorPoints")
                                    {
                                        foreach (XmlElement anchorPointElement in elem.ChildNodes)
                                        {
                                            if (anchorPointElement.Name != "AnchorPoint")
                                                throw new System.IO.FileLoadException("AnchorPoint expected!");

                                            // Starts from a default AnchorPoint, whose fields are
                                            // 0. Both fields are then overwritten from the
                                            // attributes.
                                            AnchorPoint pnt = new AnchorPoint();
                                            pnt.AnchorToStart = ConverterHelper.ParseDouble(anchorPointElement.GetAttribute("AnchorToStart"));
                                            pnt.AnchorToEnd = ConverterHelper.ParseDouble(anchorPointElement.GetAttribute("AnchorToEnd"));
                                            anchorFigure.AnchorPoints.Add(int.Parse(anchorPointElement.GetAttribute("Index")), pnt);
                                        }
                                    }
                                }

                            }
                        }


                    }
                }


                //Thumbnail.png
                Uri partPngName = PackUriHelper.CreatePartUri(new Uri("Thumbnail.png", UriKind.Relative));
                PackagePart partPng = package.GetPart(partPngName);
                // The thumbnail is treated as optional, and _thumbnail is assigned only when the
                // part exists.
                if (partPng != null)
                {
                    using (Stream partStream = partPng.GetStream())
                    {
                        SWMI.BitmapImage img = new SWMI.BitmapImage();
                        img.BeginInit();
                        // OnLoad decodes the whole image during EndInit. This keeps the bitmap
                        // usable after the part stream and the package are closed.
                        img.CacheOption = SWMI.BitmapCacheOption.OnLoad;
                        img.StreamSource = partStream;
                        img.EndInit();
                        _thumbnail = img;
                    }
                }
            }
                // Reached only after the root name check passes and no parse step has thrown.
                return true;
        }
        /// <summary>
        /// Mirrors Save(Stream) and replaces AnchorFigures entirely, unlike LoadXml. The geometry
        /// must be parsed before the figures, because the stored handle fractions are turned back
        /// into absolute x positions using its bounds.
        /// </summary>
        internal override void Load(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            // _strokeDefinitionBox:
            _strokeDefinitionBox.X = reader.ReadSingle();
            _strokeDefinitionBox.Y = reader.ReadSingle();
            _strokeDefinitionBox.Width = reader.ReadSingle();
            _strokeDefinitionBox.Height = reader.ReadSingle();
            //_strokeGeometry:
            _strokeGeometry = new PathGeometry();
            string data = reader.ReadString();
            _strokeGeometry.Figures = ConverterHelper.ParsePathFigures(data);

            //AnchorFigures:
            int anchorFigureCount = reader.ReadInt32();
            AnchorFigures = new Dictionary<int, AnchorFigure>(anchorFigureCount);
            for (int anchorFigureIdx = 0; anchorFigureIdx < anchorFigureCount; ++anchorFigureIdx)
            {
                int figureIdx = reader.ReadInt32();
                AnchorFigure refInfo = new AnchorFigure();
                refInfo.Read(reader);
                // compute absolute values from pixels/handle positions;
                refInfo.StartRepeatHandle = _strokeGeometry.Bounds.X + _strokeGeometry.Bounds.Width * refInfo.StartRepeatHandle;
                refInfo.EndRepeatHandle = _strokeGeometry.Bounds.X + _strokeGeometry.Bounds.Width * refInfo.EndRepeatHandle;

                AnchorFigures.Add(figureIdx, refInfo);
            }
        }
        #endregion

        /// <summary>
        /// Tiles the figure between its two handles so that a whole number of copies fills the
        /// target span, stretching each copy in x to close the gap. anchorToStart and anchorToEnd
        /// are only tested for NaN. A set value keeps that end at a fixed distance, and NaN places
        /// it in proportion to length. Example with a span of 250 and a step of 100: r=2.5, giving
        /// 3 copies at scaleX 0.833. With a span of 240, r=2.4, giving 2 copies at scaleX 1.2.
        /// </summary>
        public PathGeometry RepeatFigure(PathFigure figure, double handleStart, double handleEnd,
            double anchorToStart, double anchorToEnd, double length)
        {
            PathGeometry repeatingEventPattern = new PathGeometry();

            // Equals the ratio of the requested width to the template height, the same factor
            // UpdateRenderGeometry applied to StrokePath.
            double scale = _renderStrokeDefinitionBox.Height / _strokeDefinitionBox.Height;
            // handle positions have to be scaled as given for the _strokeDefinitionBox:
            handleStart = (handleStart - _renderStrokeDefinitionBox.X) * scale;
            handleEnd = (handleEnd - _renderStrokeDefinitionBox.X) * scale;

            double stepLength = handleEnd - handleStart;

            double start = double.IsNaN(anchorToStart) ? length * (handleStart - _renderStrokeDefinitionBox.X) / _renderStrokeDefinitionBox.Width : handleStart - _renderStrokeDefinitionBox.X;
            double end = double.IsNaN(anchorToEnd) ? length * (handleEnd - _renderStrokeDefinitionBox.X) / _renderStrokeDefinitionBox.Width : length - (_renderStrokeDefinitionBox.Right - handleEnd);
            double r = (end - start) / stepLength;

            // Adding 0.5 before truncating rounds to the nearest count. The Max call keeps at
            // least one copy when the span is shorter than half a step or negative.
            int repeats = System.Math.Max(1, (int)(r + 0.5));
            double scaleX = r / repeats;

            for (int count = 0; count < repeats; ++count)
            {
                Matrix transform = new Matrix();
                // Transforms apply in the order written. First the handle start moves to x=0 and
                // the box top to y=0, then the copy is stretched in x, then it is shifted to the
                // current start.
                transform.Translate(-handleStart, -_renderStrokeDefinitionBox.Y);
                transform.Scale(scaleX, 1);
                transform.Translate(start, 0);
                // Advancing by the stretched step makes each copy begin exactly where the previous
                // one ends.
                start += stepLength * scaleX;

                PathGeometry pg = new PathGeometry();
                pg.Figures.Add(figure);
                pg.Transform = new MatrixTransform(transform);

                // Add keeps the copies as separate figures. Other modes fold each copy into the
                // running result with Geometry.Combine.
                if (FigureCombineMode == FigureCombineMode.Add)
                    repeatingEventPattern.AddGeometry(pg);
                else
                    repeatingEventPattern = Geometry.Combine(repeatingEventPattern, pg, (GeometryCombineMode)FigureCombineMode, Transform.Identity);
            }

            return repeatingEventPattern;
        }

        /// <summary>
        /// Moves end points one at a time through TransformPoint, numbering them in walk order:
        /// StartPoint is 0, then one per point of PolyLine and PolyQuadratic segments, one per
        /// cubic end point, and two per QuadraticBezierSegment. Cubic control points are not
        /// indexed. They keep their offsets from the neighbouring end points, so the tangents
        /// survive. ArcSegment throws, and any other segment type is left as cloned.
        /// </summary>
        public PathGeometry AnchorFigureNodes(PathFigure figure, AnchorFigure figureInfo, double length)
        {
            // The deep clone gives writable copies of every segment, so the targets can be changed
            // while the source is still read.
            PathFigure targetFigure = figure.Clone();

            int pointIndex = 0;
            Point pntNew = figureInfo.TransformPoint(pointIndex++, figure.StartPoint, length, _renderStrokeDefinitionBox);
            targetFigure.StartPoint = pntNew;
            // pntAct follows the last source end point, and pntNew its transformed position. Cubic
            // segments need both values to carry their first control point across.
            Point pntAct = figure.StartPoint;

            for (int segmentIndex = 0; segmentIndex < figure.Segments.Count; ++segmentIndex)
            {
                PathSegment segment = figure.Segments[segmentIndex];
                if (segment.GetType() == typeof(PolyLineSegment))
                {
                    PolyLineSegment polyLineSegment = (PolyLineSegment)segment;
                    PolyLineSegment target = (PolyLineSegment)targetFigure.Segments[segmentIndex];
                    for (int count = 0; count < polyLineSegment.Points.Count; ++count)
                        target.Points[count] = figureInfo.TransformPoint(pointIndex++, polyLineSegment.Points[count], length, _renderStrokeDefinitionBox);
                    pntAct = polyLineSegment.Points[polyLineSegment.Points.Count - 1];
                    pntNew = target.Points[target.Points.Count - 1];
                }
                else if (segment.GetType() == typeof(PolyBezierSegment))
                {
                    PolyBezierSegment polyBezierSegment = (PolyBezierSegment)segment;
                    PolyBezierSegment target = (PolyBezierSegment)targetFigure.Segments[segmentIndex];
                    for (int count = 0; count < polyBezierSegment.Points.Count; count += 3)
                    {
                        // Example: the previous end moved from (10,0) to (50,0), so the control
                        // point (15,5) becomes (55,5).
                        target.Points[count] = pntNew + (polyBezierSegment.Points[count] - pntAct);
                        pntNew = figureInfo.TransformPoint(pointIndex++, polyBezierSegment.Points[count + 2], length, _renderStrokeDefinitionBox);
                        // The second control point keeps its offset from the segment's own end
                        // point, which has just been transformed.
                        target.Points[count + 1] = pntNew + (polyBezierSegment.Points[count + 1] - polyBezierSegment.Points[count + 2]);
                        target.Points[count + 2] = pntNew;
                        pntAct = polyBezierSegment.Points[count + 2];
                    }
                }
                else if (segment.GetType() == typeof(PolyQuadraticBezierSegment))
                {
                    PolyQuadraticBezierSegment polyQuadraticSegment = (PolyQuadraticBezierSegment)segment;
                    PolyQuadraticBezierSegment target = (PolyQuadraticBezierSegment)targetFigure.Segments[segmentIndex];
                    for (int count = 0; count < polyQuadraticSegment.Points.Count; ++count)
                        target.Points[count] = figureInfo.TransformPoint(pointIndex++, polyQuadraticSegment.Points[count], length, _renderStrokeDefinitionBox);
                    pntAct = polyQuadraticSegment.Points[polyQuadraticSegment.Points.Count - 1];
                    pntNew = target.Points[target.Points.Count - 1];
                }
                else if (segment.GetType() == typeof(LineSegment))
                {
                    LineSegment lineSegment = (LineSegment)segment;
                    LineSegment target = (LineSegment)targetFigure.Segments[segmentIndex];
                    pntNew = figureInfo.TransformPoint(pointIndex++, lineSegment.Point, length, _renderStrokeDefinitionBox);
                    target.Point = pntNew;
                    pntAct = lineSegment.Point;
                }
                else if (segment.GetType() == typeof(BezierSegment))
                {
                    BezierSegment bezierSegment = (BezierSegment)segment;
                    BezierSegment target = (BezierSegment)targetFigure.Segments[segmentIndex];
                    target.Point1 = pntNew + (bezierSegment.Point1 - pntAct);
                    pntNew = figureInfo.TransformPoint(pointIndex++, bezierSegment.Point3, length, _renderStrokeDefinitionBox);
                    target.Point2 = pntNew + (bezierSegment.Point2 - bezierSegment.Point3);
                    target.Point3 = pntNew;
                    pntAct = bezierSegment.Point3;
                }
                else if (segment.GetType() == typeof(QuadraticBezierSegment))
                {
                    QuadraticBezierSegment quadraticSegment = (QuadraticBezierSegment)segment;
                    QuadraticBezierSegment target = (QuadraticBezierSegment)targetFigure.Segments[segmentIndex];
                    target.Point1 = figureInfo.TransformPoint(pointIndex++, quadraticSegment.Point1, length, _renderStrokeDefinitionBox);
                    pntNew = figureInfo.TransformPoint(pointIndex++, quadraticSegment.Point2, length, _renderStrokeDefinitionBox);
                    target.Point2 = pntNew;
                    pntAct = quadraticSegment.Point2;
                }
                else if (segment.GetType() == typeof(ArcSegment))
                {
                    throw new ArgumentException("ArcSegments are not supported!");
                }

            }

            PathGeometry figureGeometry = new PathGeometry();
            figureGeometry.Figures.Add(targetFigure);

            return figureGeometry;
        }

        /// <summary>
        /// Places the whole figure with one transform. Start-anchored, the box's left edge lands at
        /// AnchorToStart*length. End-anchored, the box's right edge lands at AnchorToEnd*length.
        /// Otherwise the figure is stretched in x to fill length. Y is only moved so the box top
        /// sits at 0. Example with box X=0, Width=50, length=300 and AnchorToEnd=1: the shift is
        /// 300-50 = 250.
        /// </summary>
        public PathGeometry AnchorFigure(PathFigure figure, AnchorFigure figureInfo, double length)
        {
            PathGeometry figureGeometry = new PathGeometry();
            figureGeometry.Figures.Add(figure);

            // set MatrixTransform to handle the AnchorToStart/AnchorToEnd
            if (!double.IsNaN(figureInfo.AnchorToStart))
            {
                figureGeometry.Transform = new TranslateTransform(
                    figureInfo.AnchorToStart * length - _renderStrokeDefinitionBox.X,
                    -_renderStrokeDefinitionBox.Y);
            }
            else if (!double.IsNaN(figureInfo.AnchorToEnd))
            {
                figureGeometry.Transform = new TranslateTransform(
                    figureInfo.AnchorToEnd * length - _renderStrokeDefinitionBox.Width - _renderStrokeDefinitionBox.X,
                    -_renderStrokeDefinitionBox.Y);
            }
            else
            {
                Matrix transform = new Matrix();
                transform.Translate(-_renderStrokeDefinitionBox.X, -_renderStrokeDefinitionBox.Y);
                transform.Scale(length / _renderStrokeDefinitionBox.Width, 1.0);
                figureGeometry.Transform = new MatrixTransform(transform);
            }

            return figureGeometry;
        }

        /// <summary>
        /// IsRepeating takes priority over point anchors, and point anchors over whole-figure
        /// placement. Only the node path keeps curves. The other two paths flatten first with an
        /// absolute tolerance, because repeating and stretching act on plain polylines. An ID
        /// missing from AnchorFigures yields the stretched default.
        /// </summary>
        public PathGeometry TransformFigure(int figureID, PathFigure figure, double length, double tolerance)
        {
            AnchorFigure figureInfo;
            if(!AnchorFigures.TryGetValue(figureID,out figureInfo))
            {
                figureInfo = new AnchorFigure();
            }

            PathGeometry transformedFigure = null;

            // get anchoring information for the current geometry
            if (figureInfo.IsRepeating)
            {
                figure = figure.GetFlattenedPathFigure(tolerance, ToleranceType.Absolute);
                transformedFigure = RepeatFigure(figure, figureInfo.StartRepeatHandle, figureInfo.EndRepeatHandle,
                                                 figureInfo.AnchorToStart, figureInfo.AnchorToEnd, length);
            }
            else if (figureInfo.HasPointInfo)
            {
                transformedFigure = AnchorFigureNodes(figure, figureInfo, length);
            }
            else
            {
                figure = figure.GetFlattenedPathFigure(tolerance, ToleranceType.Absolute);
                transformedFigure = AnchorFigure(figure, figureInfo, length);
            }

            return transformedFigure;
        }

        public double DefaultWidth
        {
            // The template's height is the width the stroke has at scale 1.
            get { return _strokeDefinitionBox.Height; }
        }

        /// <summary>
        /// Sets StrokePath.Transform as a side effect, replacing any earlier one. A path shorter
        /// than the box width, or a stroke with no anchor data, is scaled separately in x and y to
        /// length by width. Example with box 100x20, length 50 and width 10: x and y are both
        /// scaled by 0.5.
        /// </summary>
        public void UpdateRenderGeometry(double length, double width, double tolerance)
        {
            _renderGeometry = new PathGeometry();
            // if AnchorFigures is empty, the geometry is only transformed to fit length and width!
            if (length < _strokeDefinitionBox.Width || AnchorFigures.Count == 0)
            {
                Matrix transform = Matrix.Identity;
                transform.Translate(-_strokeDefinitionBox.X, -_strokeDefinitionBox.Y);
                transform.Scale(length / _strokeDefinitionBox.Width, width / _strokeDefinitionBox.Height);

                StrokePath.Transform = new MatrixTransform(transform);
                _renderGeometry = StrokePath.GetFlattenedPathGeometry(tolerance, ToleranceType.Absolute);
            }
            else
            {
                // scale StrokePath to desired width, start changes to width are directly applied in pixels
                double scale = width / _strokeDefinitionBox.Height;
                _renderStrokeDefinitionBox = new Rect(_strokeDefinitionBox.X, _strokeDefinitionBox.Y, _strokeDefinitionBox.Width * scale, width);

                Matrix transform = Matrix.Identity;
                // A uniform scale about the box origin keeps the template's proportions. Length is
                // then applied per figure, not by this matrix.
                transform.ScaleAt(scale, scale, _strokeDefinitionBox.X, _strokeDefinitionBox.Y);

                StrokePath.Transform = new MatrixTransform(transform);

                PathGeometry sourceGeometry = new PathGeometry();
                // AddGeometry takes StrokePath together with its new transform, so the figures
                // that follow are in scaled coordinates.
                sourceGeometry.AddGeometry(StrokePath);
                for (int count = 0; count < sourceGeometry.Figures.Count; ++count)
                {
                    // The loop counter doubles as the figure ID, so AnchorFigures keys must follow
                    // the figure order of StrokePath.
                    PathGeometry figure = TransformFigure(count,
                        sourceGeometry.Figures[count], length, tolerance);
                    // the RenderGeometry shall only contain closed figures because of overlap effects and filling
                    if (FigureCombineMode == FigureCombineMode.Add)
                        _renderGeometry.AddGeometry(figure);
                    else
                        _renderGeometry = Geometry.Combine(_renderGeometry, figure, (GeometryCombineMode)FigureCombineMode, Transform.Identity);
                }
            }
        }

        /// <summary>
        /// Runs the template once per point run, because each run has its own length. The tolerance
        /// of 0.5 is used for flattening the input path here and for flattening figures in
        /// TransformFigure.
        /// </summary>
        public override PathGeometry CreateStreamGeometry(Geometry geometry, double width, double smoothingAngle)
        {
            PathGeometry outerPath = new PathGeometry();

            double tolerance = 0.5;

            PathGeometry flattenedGeometry = geometry.GetFlattenedPathGeometry(tolerance, ToleranceType.Absolute);
            PathGeometry[] atJoints = flattenedGeometry.BreakAtJoints(smoothingAngle);

            foreach (PathGeometry pg in atJoints)
            {
                List<PointCollection> pointList = CreatePoints(pg);
                foreach (PointCollection points in pointList)
                {
                    // Width is stored on the stroke before GenerateEdges runs, and it is also the
                    // width passed to UpdateRenderGeometry.
                    Width = width;
                    List<Edge> edges = GenerateEdges(points, true);
                    // The last edge's FractionEnd is taken as the run's total length.
                    double length = edges[edges.Count - 1].FractionEnd;

                    UpdateRenderGeometry(length, Width, tolerance);
                    // The base-class overload bends the freshly built RenderGeometry along the
                    // edges of this run.
                    StreamGeometry region = CreateStreamGeometry(edges, RenderGeometry);
                    // Runs and joint pieces are unioned, so the overlapping parts merge into one
                    // outline.
                    outerPath = Geometry.Combine(outerPath, region, GeometryCombineMode.Union, Transform.Identity);
                }
            }

            return outerPath;
        }
    }
}
