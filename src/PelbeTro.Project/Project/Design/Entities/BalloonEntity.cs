/*
 * Draws one or more speech balloons as a single shape and saves them into the project package.
 * GetGeometry merges the outline of each balloon into one geometry. OnRender fills and strokes
 * that geometry, then draws the content of each balloon offset to its rectangle. Save writes one
 * child element per balloon with its geometries, tails and text as XAML, and Load rebuilds the
 * list from those elements. Saved XAML passes through ReadXaml, which checks it before it is
 * parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Entities
{
    /// <summary>
    /// A comic speech balloon: one or more balloon shapes (a body, its tails and its text) drawn as
    /// one outlined shape with the text of each balloon laid out inside it. The balloons are placed
    /// in the entity's own frame.
    /// </summary>
    public class BalloonEntity : Shape
    {
        /// <summary>
        /// Owned by the entity and never replaced; Load clears and refills this same list.
        /// </summary>
        private List<BalloonShape> _balloons = new List<BalloonShape>();

        public BalloonEntity()
        {
            UserName = StringTableHelper.GetString(typeof(BalloonEntity), "balloon");
            Background = Brushes.White;
            // Keeps the outline at least one unit thick even when the default stroke thickness is
            // smaller or zero.
            StrokeThickness = System.Math.Max(1d, DefaultStrokeThickness);
        }

        public List<BalloonShape> Balloons
        {
            get { return _balloons; }
        }

        /// <summary>
        /// The bodies and tails of all balloons. Tails are widened with the entity's stroke (or the
        /// default one); without a stroke only the bodies are drawn.
        /// </summary>
        internal override Geometry GetGeometry()
        {
            // The choice between the entity's own stroke and the default also decides, below,
            // whether tails can be built.
            Graphics.Media.Stroke stroke = Stroke ?? DefaultStroke;
            Geometry geometry = Geometry.Empty;
            // Starts from an empty geometry and unions in each balloon, so an entity with no
            // balloons yields Geometry.Empty.
            foreach (BalloonShape balloon in _balloons)
            {
                Geometry shape;
                // The two branches after this one run only when there is no stroke and the balloon
                // has at least one tail.
                if (stroke != null || balloon.Tails.Count == 0)
                {
                    shape = balloon.GetGeometry(stroke, balloon.TailThickness);
                }
                else if (balloon.OuterGeometry != null)
                {
                    // The saved outline is fitted by Fill stretch onto the balloon's rectangle, so
                    // it takes that rectangle's size and place.
                    shape = balloon.OuterGeometry.Adjust(balloon.Rect, Stretch.Fill, null, PelbeTro.Utilities.Extensions.AdjustFlags.IgnoreOffsetDistance);
                }
                else
                {
                    // With no outline stored, the body falls back to an ellipse inscribed in the
                    // balloon's rectangle.
                    shape = new EllipseGeometry(balloon.Rect);
                }
                geometry = Geometry.Combine(geometry, shape, GeometryCombineMode.Union, Transform.Identity);
            }
            return geometry;
        }

        /// <summary>
        /// Built again on every read, as the balloons move with the entity's size.
        /// </summary>
        public override Geometry RenderedGeometry
        {
            get
            {
                return GetGeometry();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Geometry geometry = GetGeometry();
            // A pen is made only when there is both a thickness and a brush; otherwise the shape
            // is filled with no outline.
            Pen pen = (StrokeThickness > 0 && StrokeBrush != null) ? new Pen(StrokeBrush, StrokeThickness) : null;
            if (!geometry.IsEmpty())
            {
                drawingContext.DrawGeometry(Background, pen, geometry);
            }
            foreach (BalloonShape balloon in _balloons)
            {
                // The content of each balloon is drawn in its own local coordinates, so it is
                // moved to the top left of the balloon's rectangle. The Pop below undoes this
                // before the next balloon.
                drawingContext.PushTransform(new TranslateTransform(balloon.Rect.X, balloon.Rect.Y));
                drawingContext.DrawDrawing(balloon.Drawing);
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Each balloon is written with its place, tail thickness, outlines, tails and text as XAML.
        /// </summary>
        public override void Save(Package package, XmlElement element)
        {
            // The base entity writes its own attributes and children first, and Load skips any
            // child that is not a balloon element.
            base.Save(package, element);
            XmlDocument document = element.OwnerDocument;
            foreach (BalloonShape balloon in _balloons)
            {
                XmlElement xmlBalloon = document.CreateElement("Entity.Balloon");
                xmlBalloon.SetAttribute("Rect", ConverterHelper.ToString(balloon.Rect));
                xmlBalloon.SetAttribute("TailThickness", ConverterHelper.ToString(balloon.TailThickness));
                AddXaml(xmlBalloon, "OuterGeometry", balloon.OuterGeometry);
                AddXaml(xmlBalloon, "InnerGeometry", balloon.InnerGeometry);
                foreach (PathSegment tail in balloon.Tails)
                {
                    AddXaml(xmlBalloon, "Tail", tail);
                }
                // Only the document of the rich text is saved, not the control that holds it.
                AddXaml(xmlBalloon, "Text", balloon.RichText.Document);
                element.AppendChild(xmlBalloon);
            }
        }

        /// <summary>
        /// A null value writes no child element at all, which is why Load has to cope with missing
        /// geometries and text.
        /// </summary>
        private static void AddXaml(XmlElement parent, string name, object value)
        {
            if (value != null)
            {
                XmlElement child = parent.OwnerDocument.CreateElement(name);
                child.InnerXml = XamlWriter.Save(value);
                parent.AppendChild(child);
            }
        }

        public override void Load(Package package, XmlElement element)
        {
            base.Load(package, element);
            // Clearing first keeps a second Load on the same entity from adding the balloons
            // twice.
            _balloons.Clear();
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.Name != "Entity.Balloon")
                {
                    continue;
                }
                XmlElement xmlBalloon = (XmlElement)node;
                BalloonShape balloon = new BalloonShape();
                balloon.Rect = ConverterHelper.ParseRect(xmlBalloon.GetAttribute("Rect"));
                balloon.TailThickness = ConverterHelper.ParseDouble(xmlBalloon.GetAttribute("TailThickness"));
                foreach (XmlNode child in xmlBalloon.ChildNodes)
                {
                    // Child names not listed here are ignored. When ReadXaml rejects the markup it
                    // returns null: for the geometries that leaves the property null, and for a
                    // tail or the text nothing is added or replaced.
                    switch (child.Name)
                    {
                        case "OuterGeometry":
                            balloon.OuterGeometry = ReadXaml(child.InnerXml) as Geometry;
                            break;
                        case "InnerGeometry":
                            balloon.InnerGeometry = ReadXaml(child.InnerXml) as Geometry;
                            break;
                        case "Tail":
                            PathSegment tail = ReadXaml(child.InnerXml) as PathSegment;
                            if (tail != null)
                            {
                                balloon.Tails.Add(tail);
                            }
                            break;
                        case "Text":
                            FlowDocument text = ReadXaml(child.InnerXml) as FlowDocument;
                            if (text != null)
                            {
                                balloon.RichText.Document = text;
                            }
                            break;
                    }
                }
                _balloons.Add(balloon);
            }
        }

        /// <summary>
        /// Reads saved XAML that holds only presentation elements and no markup extension.
        /// </summary>
        private static object ReadXaml(string xaml)
        {
            // Parses the markup twice. The first parse, into an XmlDocument with no DTD and no
            // resolver, is only for inspection; the second, from a fresh reader, is what
            // XamlReader loads. Malformed XML throws XmlException from either parse, and nothing
            // here catches it.
            const string presentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlDocument markup = new XmlDocument();
            markup.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(new StringReader(xaml), settings))
            {
                markup.Load(reader);
            }
            // Every element must be in the WPF presentation namespace and must name a type in
            // System.Windows.Media or System.Windows.Documents. A property element such as
            // PathGeometry.Figures is checked by the part before the dot, so it resolves to
            // PathGeometry.
            foreach (XmlElement node in markup.GetElementsByTagName("*"))
            {
                string typeName = node.LocalName.Split('.')[0];
                Type type = typeof(Geometry).Assembly.GetType("System.Windows.Media." + typeName, false)
                    ?? typeof(TextElement).Assembly.GetType("System.Windows.Documents." + typeName, false);
                if (node.NamespaceURI != presentationNamespace || type == null)
                {
                    return null;
                }
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    string value = attribute.Value.TrimStart();
                    // Any attribute value that opens with a brace is taken as a markup extension
                    // and rejects the whole markup. The exception is "{}", the XAML escape for a
                    // literal brace.
                    if (value.StartsWith("{") && !value.StartsWith("{}"))
                    {
                        return null;
                    }
                }
            }
            using (XmlReader reader = XmlReader.Create(new StringReader(xaml), settings))
            {
                return XamlReader.Load(reader);
            }
        }
    }
}
