/*
 * Describes a zone: a page number, a list of positions, row and column settings and one Element,
 * with value-style comparison, deep copying and XML reading and writing. Save writes a Zone
 * element holding optional PageNum and Positions, then Rows, Columns and the nested Element via
 * Element.Save. The static Load builds one Zone per child node of the given node, and each zone
 * reads its children by name, delegating the Element child to Element.Load.
 */
using System;
using System.Collections.Generic;
using PelbeTro.Utilities;
using System.Xml.Serialization;
using System.Windows;
using System.Xml;
using System.Xml.XPath;

namespace PelbeTro.Project
{
    public class Zone
    {
        private int _pageNum;
        private List<Point> _positions = new List<Point>();
        private RowsAndColumns _rows = new RowsAndColumns();
        private RowsAndColumns _columns = new RowsAndColumns();
        private Element _element = new Element();

        public int PageNum
        {
            get
            {
                return _pageNum;
            }

            set
            {
                _pageNum = value;
            }
        }

        public List<Point> Positions
        {
            get
            {
                return _positions;
            }

            set
            {
                _positions = value;
            }
        }

        public RowsAndColumns Rows
        {
            get
            {
                return _rows;
            }

            set
            {
                _rows = value;
            }
        }

        public RowsAndColumns Columns
        {
            get
            {
                return _columns;
            }

            set
            {
                _columns = value;
            }
        }

        public Element Element
        {
            get
            {
                return _element;
            }

            set
            {
                _element = value;
            }
        }

        /// <summary>
        /// Positions are Point values, so copying them into the new list gives an independent list;
        /// Rows, Columns and Element are cloned.
        /// </summary>
        public Zone Clone()
        {
            Zone result = new Zone();
            result._pageNum = this._pageNum;
            foreach (Point p in this._positions)
                result.Positions.Add(p);
            result._rows = this._rows.Clone();
            result._columns = this._columns.Clone();
            result._element = this._element.Clone();
            return result;
        }

        public override bool Equals(object obj)
        {
            if (obj is Zone)
            {
                Zone z = (Zone)obj;
                // PageNum and Positions are not compared, so two zones differing only there are
                // equal.
                return (this._rows.Equals(z._rows) && 
                    this._columns.Equals(z._columns) &&
                    this._element.Equals(z._element));
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // ToString is not overridden, so every Zone hashes alike, which never contradicts
            // Equals.
            return ToString().GetHashCode();
        }

        #region XML

        internal void Save(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Zone");
            // A page number of 0 or less is left out, and Load then keeps its default of 0.
            if (PageNum > 0)
                writer.WriteAttributeString("PageNum", PageNum.ToString());

            // An empty list writes no Positions element at all.
            if (Positions.Count > 0)
            {
                writer.WriteStartElement("Positions");
                foreach (Point p in Positions)
                {
                    writer.WriteStartElement("Position");
                    writer.WriteAttributeString("X", p.X.ToString());
                    writer.WriteAttributeString("Y", p.Y.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteStartElement("Rows");
            writer.WriteAttributeString("Count", Rows.Count.ToString());
            writer.WriteAttributeString("Margin", Rows.Margin.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Columns");
            writer.WriteAttributeString("Count", Columns.Count.ToString());
            writer.WriteAttributeString("Margin", Columns.Margin.ToString());
            writer.WriteEndElement();

            this.Element.Save(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Children are matched by name, and unknown names are skipped. Rows and Columns are
        /// rebuilt, so each Count goes through the clamp to at least one, and a Margin of "2.5"
        /// reaches the parser as "2,5".
        /// </summary>
        private void Load(XmlNode xmlzone)
        {
            XmlAttribute pagenumattr = xmlzone.Attributes["PageNum"];
            if (pagenumattr != null)
            {
                this.PageNum = int.Parse(pagenumattr.Value);
            }

            foreach (XmlNode xmlzonenode in xmlzone.ChildNodes)
            {
                switch (xmlzonenode.Name)
                {
                    case "Rows":
                        this.Rows = new RowsAndColumns();
                        Rows.Count = int.Parse(xmlzonenode.Attributes["Count"].Value);
                        Rows.Margin = double.Parse(xmlzonenode.Attributes["Margin"].Value.Replace('.', ','), Unit.FrenchNumberFormat);
                        break;
                    case "Columns":
                        this.Columns = new RowsAndColumns();
                        Columns.Count = int.Parse(xmlzonenode.Attributes["Count"].Value);
                        Columns.Margin = double.Parse(xmlzonenode.Attributes["Margin"].Value.Replace('.', ','), Unit.FrenchNumberFormat);
                        break;
                    case "Positions":
                        // Each child of Positions is read as one point from its X and Y
                        // attributes, appended to the list in document order.
                        foreach (XmlNode posnode in xmlzonenode.ChildNodes)
                        {
                            Positions.Add(new Point(
                                double.Parse(posnode.Attributes["X"].Value.Replace('.', ','), PelbeTro.Utilities.Unit.FrenchNumberFormat), 
                                double.Parse(posnode.Attributes["Y"].Value.Replace('.', ','), PelbeTro.Utilities.Unit.FrenchNumberFormat)));
                        }
                        break;
                    case "Element":
                        // A fresh Element is created first, because Element.Load appends folds to
                        // whatever list it finds.
                        this.Element = new Element();
                        Element.Load(xmlzonenode);
                        break;
                }
            }
        }

        /// <summary>
        /// Each child node of xmlnode becomes one Zone, in document order; zones is always a new
        /// list, empty when there are no children.
        /// </summary>
        internal static void Load(XmlNode xmlnode, out List<Zone> zones)
        {
            zones = new List<Zone>();
            foreach (XmlNode xmlzone in xmlnode.ChildNodes)
            {
                Zone zone = new Zone();
                zone.Load(xmlzone);
                zones.Add(zone);
            }
        }

        #endregion
    }
}
