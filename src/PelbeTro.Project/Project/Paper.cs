using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using PelbeTro.Utilities;

namespace PelbeTro.Project
{
    /// <summary>
    /// A sheet layout: its size in its unit, orientation, whether it prints on both sides, and the
    /// zones where elements are placed. Papers are read from the XML files of Data\Papers under
    /// the working folder and from the user's own list; an A4 sheet with one full-page zone stands
    /// in for the default paper when no file holds it.
    /// </summary>
    public class Paper
    {
        /// <summary>
        /// Id of the built-in A4 sheet, the fixed fallback paper that callers load by number.
        /// </summary>
        private const int BuiltInId = 25114;

        private static int s_defaultId = BuiltInId;

        private List<Zone> _zones = new List<Zone>();

        public Paper()
        {
            Title = "";
            Reference = "";
            RefSoft = "";
            Editor = "";
            Category = "";
            Unit = "cm";
            Orientation = Orientation.Vertical;
        }

        /// <summary>
        /// Copy of the paper with copies of its zones, so edits to the copy do not reach the paper
        /// (a new paper is based on a copy of the chosen one, so cancelling leaves it untouched).
        /// </summary>
        public Paper Clone()
        {
            Paper result = new Paper();
            result.Id = Id;
            result.Title = Title;
            result.Reference = Reference;
            result.RefSoft = RefSoft;
            result.Editor = Editor;
            result.Category = Category;
            result.Unit = Unit;
            result.Size = Size;
            result.Orientation = Orientation;
            result.RectoVerso = RectoVerso;
            foreach (Zone zone in Zones)
                result.Zones.Add(zone.Clone());
            return result;
        }

        /// <summary>
        /// Id of the paper a new document starts with.
        /// </summary>
        public static int DefaultId
        {
            get { return s_defaultId; }
            set { s_defaultId = value; }
        }

        /// <summary>
        /// Folder of the papers shipped with the program.
        /// </summary>
        public static string PapersFolder
        {
            get { return System.IO.Path.Combine(Environment.CurrentDirectory, "Data\\Papers"); }
        }

        /// <summary>
        /// File of the papers the user made.
        /// </summary>
        public static string PersonalFile
        {
            get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Micro Application\\Papers\\perso.xml"); }
        }

        public int Id { get; set; }
        public string Title { get; set; }
        public string Reference { get; set; }
        public string RefSoft { get; set; }
        public string Editor { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Unit of the size, zone positions and element sizes, such as "cm".
        /// </summary>
        public string Unit { get; set; }

        public Size Size { get; set; }

        /// <summary>
        /// The sheet's natural orientation; a document turned to the other one is landscape.
        /// </summary>
        public Orientation Orientation { get; set; }

        /// <summary>
        /// Whether the sheet can be printed on both sides.
        /// </summary>
        public bool RectoVerso { get; set; }

        public List<Zone> Zones
        {
            get { return _zones; }
            set { _zones = value; }
        }

        /// <summary>
        /// Device-independent units in one unit of the paper.
        /// </summary>
        public double GetUnitCoeff()
        {
            return PelbeTro.Utilities.Unit.Convert(Unit, "idu", "idu");
        }

        public override string ToString()
        {
            return Title;
        }

        #region Load

        /// <summary>
        /// The paper with the id, or null. The built-in A4 sheet is never missing.
        /// </summary>
        public static Paper Load(int id)
        {
            foreach (Paper paper in Load())
            {
                if (paper.Id == id)
                {
                    return paper;
                }
            }
            return id == BuiltInId ? CreateDefault() : null;
        }

        /// <summary>
        /// The first paper whose reference is the text (byReference), or whose id is the number it
        /// reads as; null when none is.
        /// </summary>
        public static Paper Load(string reference, bool byReference)
        {
            foreach (Paper paper in Load())
            {
                if (byReference ? paper.Reference == reference : paper.Id.ToString() == reference)
                {
                    return paper;
                }
            }
            return null;
        }

        /// <summary>
        /// The papers of the category (all when category is null) whose title or reference holds
        /// the filter text (all when it is empty).
        /// </summary>
        public static List<Paper> Load(string filter, string category)
        {
            List<Paper> papers = new List<Paper>();
            foreach (Paper paper in Load())
            {
                if ((category == null || paper.Category == category) &&
                    (String.IsNullOrEmpty(filter) || paper.Title.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0 || paper.Reference.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0))
                {
                    papers.Add(paper);
                }
            }
            return papers;
        }

        /// <summary>
        /// Every paper: the shipped ones, then the user's own. The built-in A4 sheet is added when no
        /// file holds it.
        /// </summary>
        public static List<Paper> Load()
        {
            List<Paper> papers = new List<Paper>();
            if (Directory.Exists(PapersFolder))
            {
                string[] files = Directory.GetFiles(PapersFolder, "*.xml");
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                foreach (string file in files)
                {
                    List<Paper> list = Load(file);
                    if (list != null)
                    {
                        papers.AddRange(list);
                    }
                }
            }
            List<Paper> personal = Load(PersonalFile);
            if (personal != null)
            {
                papers.AddRange(personal);
            }
            if (!papers.Exists(delegate(Paper p) { return p.Id == BuiltInId; }))
            {
                papers.Insert(0, CreateDefault());
            }
            return papers;
        }

        /// <summary>
        /// The papers of one file, or null when the file is missing or unreadable.
        /// </summary>
        public static List<Paper> Load(string filename)
        {
            if (!File.Exists(filename))
            {
                return null;
            }
            try
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(filename, settings))
                {
                    document.Load(reader);
                }
                List<Paper> papers = new List<Paper>();
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    if (node is XmlElement && node.Name == "Paper")
                    {
                        papers.Add(Read((XmlElement)node));
                    }
                }
                return papers;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The categories of all papers, each once, in the order met.
        /// </summary>
        public static List<string> LoadCategories()
        {
            List<string> categories = new List<string>();
            foreach (Paper paper in Load())
            {
                if (!categories.Contains(paper.Category))
                {
                    categories.Add(paper.Category);
                }
            }
            return categories;
        }

        private static double ParseNumber(string value)
        {
            return double.Parse(value.Replace('.', ','), PelbeTro.Utilities.Unit.FrenchNumberFormat);
        }

        private static Paper Read(XmlElement element)
        {
            Paper paper = new Paper();
            paper.Id = int.Parse(element.GetAttribute("Id"));
            paper.Title = element.GetAttribute("Title");
            paper.Reference = element.GetAttribute("Reference");
            paper.RefSoft = element.GetAttribute("RefSoft");
            paper.Editor = element.GetAttribute("Editor");
            paper.Category = element.GetAttribute("Category");
            if (element.HasAttribute("Unit"))
            {
                paper.Unit = element.GetAttribute("Unit");
            }
            paper.Size = new Size(ParseNumber(element.GetAttribute("Width")), ParseNumber(element.GetAttribute("Height")));
            if (element.HasAttribute("Orientation"))
            {
                paper.Orientation = (Orientation)Enum.Parse(typeof(Orientation), element.GetAttribute("Orientation"));
            }
            if (element.HasAttribute("RectoVerso"))
            {
                paper.RectoVerso = bool.Parse(element.GetAttribute("RectoVerso"));
            }
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.Name == "Zones")
                {
                    List<Zone> zones;
                    Zone.Load(node, out zones);
                    paper.Zones = zones;
                }
            }
            return paper;
        }

        /// <summary>
        /// A4 upright, one zone covering the whole sheet.
        /// </summary>
        private static Paper CreateDefault()
        {
            Paper paper = new Paper();
            paper.Id = BuiltInId;
            paper.Title = "A4";
            paper.Reference = BuiltInId.ToString();
            paper.Category = "A4";
            paper.Size = new Size(21.0, 29.7);
            Zone zone = new Zone();
            zone.Positions.Add(new Point(0, 0));
            zone.Element.Size = new Size(21.0, 29.7);
            paper.Zones.Add(zone);
            return paper;
        }

        #endregion

        #region Save

        /// <summary>
        /// Writes the papers to the file, making its folder when needed.
        /// </summary>
        public static void Save(List<Paper> papers, string filename)
        {
            string folder = System.IO.Path.GetDirectoryName(filename);
            if (!String.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(filename, settings))
            {
                writer.WriteStartElement("Papers");
                foreach (Paper paper in papers)
                {
                    paper.Save(writer);
                }
                writer.WriteEndElement();
            }
        }

        private void Save(XmlWriter writer)
        {
            writer.WriteStartElement("Paper");
            writer.WriteAttributeString("Id", Id.ToString());
            writer.WriteAttributeString("Title", Title ?? "");
            writer.WriteAttributeString("Reference", Reference ?? "");
            writer.WriteAttributeString("RefSoft", RefSoft ?? "");
            writer.WriteAttributeString("Editor", Editor ?? "");
            writer.WriteAttributeString("Category", Category ?? "");
            writer.WriteAttributeString("Unit", Unit ?? "");
            writer.WriteAttributeString("Width", Size.Width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Height", Size.Height.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Orientation", Orientation.ToString());
            writer.WriteAttributeString("RectoVerso", RectoVerso.ToString());
            writer.WriteStartElement("Zones");
            foreach (Zone zone in Zones)
            {
                zone.Save(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        #endregion
    }
}
