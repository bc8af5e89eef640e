/*
 * Holds the model for a zone's element and for its row and column settings, and turns an element
 * into XML and back. RowsAndColumns keeps a count of at least one and a margin, raising
 * PropertyChanged on each set. Element keeps a size, fold positions with their orientation, a Clip
 * and an Image. Save writes the first four as attributes and the clip as a nested Clip/Path pair
 * produced by XamlWriter; Load reads them back, handing clip markup to XamlReader only after
 * IsClipMarkup accepts it. Clone and Equals work field by field, and Zone builds its own on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PelbeTro.Utilities;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Windows.Media;
using PelbeTro.Utilities.Extensions;
using System.Windows.Controls;
using PelbeTro.Controls;
using PelbeTro.Graphics;
using System.Windows.Markup;
using System.Windows.Shapes;

namespace PelbeTro.Project
{
    public class RowsAndColumns : INotifyPropertyChanged
    {
        private int _count = 1;
        private double _margin;

        public int Count
        {
            get
            {
                return _count;
            }

            set
            {
                // Values below one are raised to one, so 0 or -3 store 1.
                _count = System.Math.Max(value, 1);
                OnPropertyChanged("Count");
            }
        }

        public double Margin
        {
            get
            {
                return _margin;
            }

            set
            {
                _margin = value;
                OnPropertyChanged("Margin");
            }
        }

        public RowsAndColumns Clone()
        {
            // Fields are copied directly, so no PropertyChanged is raised and the clamp is not
            // applied again.
            RowsAndColumns result = new RowsAndColumns();
            result._count = this._count;
            result._margin = this._margin;
            return result;
        }

        public override bool Equals(object obj)
        {
            // obj is cast without a type check, so it must be a non-null RowsAndColumns.
            if (this._count == ((RowsAndColumns)obj)._count &&
                this._margin == ((RowsAndColumns)obj)._margin)
                return true;
            else
                return false;
        }

        public override int GetHashCode()
        {
            // ToString is not overridden, so every instance hashes alike, which keeps the hash
            // consistent with Equals.
            return ToString().GetHashCode();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

    public class Element : INotifyPropertyChanged
    {
        #region ATTRIBUTES

        private Size _size = new Size();
        private Orientation _foldsorientation = Orientation.Vertical;
        private List<double> _folds = new List<double>();
        private Clip _clip = new Clip();

        /// <summary>
        /// Not written by Save, compared by Equals or copied by Clone.
        /// </summary>
        private System.Windows.Controls.Image _image;

        #endregion

        #region PROPERTIES

        public Size Size
        {
            get
            {
                return _size;
            }

            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        public Orientation FoldsOrientation
        {
            get
            {
                return _foldsorientation;
            }

            // Unlike Size, this setter raises no PropertyChanged, and neither do the Folds and
            // Clip setters.
            set
            {
                _foldsorientation = value;
            }
        }

        public List<double> Folds
        {
            get
            {
                return _folds;
            }

            set
            {
                _folds = value;
            }
        }

        public Clip Clip
        {
            get
            {
                return _clip;
            }

            set
            {
                _clip = value;
            }
        }

        public System.Windows.Controls.Image Image
        {
            get
            {
                return _image;
            }

            set
            {
                _image = value;
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj is Element)
            {
                Element element = (Element)obj;
                // Folds are compared element by element after the counts match, so the same values
                // in a different order are unequal; Image is ignored.
                if (element.Size == this.Size &&
                    element.FoldsOrientation == this.FoldsOrientation &&
                    element.Clip.Equals(this.Clip) &&
                    element.Folds.Count == _folds.Count)
                {
                    for (int i = 0; i < element.Folds.Count; i++)
                    {
                        if (element.Folds[i] != this.Folds[i])
                            return false;
                    }
                    return true;
                }
            }

            // Reached by a non-Element or by any mismatch in size, orientation, clip or fold
            // count; it compares references.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        internal void Save(System.Xml.XmlWriter writer)
        {
            CollectionToStringConverter c = new CollectionToStringConverter();

            writer.WriteStartElement("Element");

            // Numbers are written with the current culture's ToString; Load turns any point into a
            // comma before parsing.
            writer.WriteAttributeString("Width", Size.Width.ToString());
            writer.WriteAttributeString("Height", Size.Height.ToString());
            writer.WriteAttributeString("FoldsOrientation", FoldsOrientation.ToString());
            writer.WriteAttributeString("Folds", (string)c.Convert(Folds, null, ',', null));

            if (Clip.Geometry != null)
            {
                writer.WriteStartElement("Clip");

                writer.WriteAttributeString("ClipToBounds", Clip.ClipToBounds.ToString());
                writer.WriteStartElement("Path");
                // XamlWriter writes a whole Path element around the geometry inside the Path
                // wrapper element, which is the markup Load later hands to XamlReader.
                XamlWriter.Save(new System.Windows.Shapes.Path() { Data = Clip.Geometry }, writer);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        internal void Load(System.Xml.XmlNode xmlelement)
        {
            double width = 0, height = 0;
            foreach (XmlAttribute attr in xmlelement.Attributes)
            {
                switch (attr.Name)
                {
                    // A missing Width or Height stays 0, and "12.5" reaches the parser as "12,5".
                    case "Width": width = double.Parse(attr.Value.Replace('.', ','), Unit.FrenchNumberFormat); break;
                    case "Height": height = double.Parse(attr.Value.Replace('.', ','), Unit.FrenchNumberFormat); break;
                    case "FoldsOrientation": FoldsOrientation = (Orientation)Enum.Parse(typeof(Orientation), attr.Value); break;
                    // Fold values are appended to the existing list, split on commas; an empty
                    // attribute adds nothing.
                    case "Folds":
                        if (attr.Value.Length > 0)
                        {
                            string[] vs = attr.Value.Split(',');
                            foreach (string v in vs)
                            {
                                Folds.Add(double.Parse(v.Replace('.', ','), Unit.FrenchNumberFormat));
                            }
                        }
                        break;
                }
            }
            // System.Windows.Size rejects negative values, so a negative width or height throws
            // here.
            Size = new Size(width, height);
            // The clip is read only when Clip is the element's single child node; otherwise the
            // current Clip is kept.
            if (xmlelement.ChildNodes.Count == 1 && xmlelement.ChildNodes[0].Name == "Clip")
            {
                XmlNode clipnode = xmlelement.ChildNodes[0];
                Clip = new PelbeTro.Project.Clip();
                // ClipToBounds is taken from the first attribute only when it is the Clip
                // element's sole attribute.
                if (clipnode.Attributes.Count == 1)
                {
                    Clip.ClipToBounds = bool.Parse(clipnode.Attributes[0].Value);
                }
                if (clipnode.ChildNodes.Count == 1 && clipnode.ChildNodes[0].Name == "Path" && IsClipMarkup(clipnode.ChildNodes[0]))
                {
                    StringReader stringReader = new StringReader(clipnode.ChildNodes[0].InnerXml);
                    using (XmlReader xmlReader = XmlReader.Create(stringReader))
                    {
                        object obj = XamlReader.Load(xmlReader);
                        if (obj is System.Windows.Media.Geometry)
                            this.Clip.Geometry = (System.Windows.Media.Geometry)obj;
                        else if (obj is System.Windows.Shapes.Path)
                        {
                            // Data is cloned and then shifted by the negated origin of its render
                            // bounds, so bounds starting at (30,40) get
                            // TranslateTransform(-30,-40) and start at the origin, before being
                            // wrapped in a new PathGeometry.
                            System.Windows.Media.Geometry g = ((System.Windows.Shapes.Path)obj).Data.Clone();
                            Rect originalbounds = g.GetRenderBounds(new Pen());
                            g.Transform = new TranslateTransform(-originalbounds.X, -originalbounds.Y);
                            this.Clip.Geometry = new PathGeometry();
                            ((PathGeometry)this.Clip.Geometry).AddGeometry(g);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the markup under node recursively and accepts it only if every element is in the
        /// WPF presentation namespace and names Path or a System.Windows.Media type derived from
        /// one of the listed geometry-related types, and no attribute is namespaced or starts with
        /// a brace. Text, whitespace and comments are passed over; any other node kind rejects the
        /// whole tree.
        /// </summary>
        private static bool IsClipMarkup(XmlNode node)
        {
            const string presentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            Type[] geometryTypes = { typeof(Geometry), typeof(PathFigure), typeof(PathSegment), typeof(Transform), typeof(GeometryCollection), typeof(PathFigureCollection), typeof(PathSegmentCollection), typeof(TransformCollection), typeof(PointCollection) };
            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.NodeType)
                {
                    case XmlNodeType.Element:
                        if (child.NamespaceURI != presentationNamespace)
                            return false;
                        // Property elements are checked by their owner: "PathGeometry.Figures" is
                        // looked up as "PathGeometry", while "Path.Data" skips the type lookup; a
                        // type such as SolidColorBrush exists but derives from none of the listed
                        // types, so it is rejected.
                        string typeName = child.LocalName.Split('.')[0];
                        if (typeName != "Path")
                        {
                            Type type = typeof(Geometry).Assembly.GetType("System.Windows.Media." + typeName, false);
                            if (type == null || !geometryTypes.Any(t => t.IsAssignableFrom(type)))
                                return false;
                        }
                        foreach (XmlAttribute attr in child.Attributes)
                        {
                            // Namespace declarations are skipped first, because they carry the
                            // xmlns namespace URI and would otherwise fail the next test.
                            if (attr.Prefix == "xmlns" || (attr.Prefix.Length == 0 && attr.LocalName == "xmlns"))
                                continue;
                            if (attr.NamespaceURI.Length > 0 || attr.Value.TrimStart().StartsWith("{"))
                                return false;
                        }
                        if (!IsClipMarkup(child))
                            return false;
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.Comment:
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }

        public Element Clone()
        {
            Element result = new Element();
            result._size = this._size;
            result._foldsorientation = this._foldsorientation;
            // Every fold value is copied into the new list, so folds edited on the copy leave the
            // original alone; the clip is cloned too, but Image is left unset.
            foreach (double d in this._folds)
            {
                double _d = d;
                result._folds.Add(_d);
            }
            result._clip = this._clip.Clone();
            return result;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
