using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace PelbeTro.Video.Core.TypeInfos
{
    /// <summary>A DirectShow filter the engine has loaded into its graphs.</summary>
    public class GraphFilter
    {
        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlIgnore]
        public string Path { get; set; }

        /// <summary>Set by the options page; false for a filter the user bans.</summary>
        [XmlIgnore]
        public bool IsAllowed { get; set; }
    }
}

namespace PelbeTro.Video.Core
{
    using PelbeTro.Video.Core.TypeInfos;

    /// <summary>
    /// The DirectShow filters the engine loads, and the filters the user banned from its graphs
    /// (kept in an XML file of ID and name pairs).
    /// </summary>
    public static class GraphFilters
    {
        public delegate void FilterCreatedHandler(string guid, string name);

        /// <summary>Raised when the engine creates a filter in a graph.</summary>
        public static event FilterCreatedHandler FilterCreated;

        private static readonly ObservableCollection<GraphFilter> _filters = new ObservableCollection<GraphFilter>();
        private static List<GraphFilter> _banned = new List<GraphFilter>();

        public static ObservableCollection<GraphFilter> Filters
        {
            get { return _filters; }
        }

        /// <summary>Refreshes Filters from the filters the engine has loaded.</summary>
        public static void MapLoadedFilterNames()
        {
            _filters.Clear();
            foreach (GraphFilter filter in ModuleMain.GetLoadedFilters())
                _filters.Add(filter);
        }

        public static bool IsBannedFilter(string id)
        {
            return _banned.Any(filter => filter.ID == id);
        }

        public static void AddBannedFilter(string id, string name)
        {
            if (!IsBannedFilter(id))
                _banned.Add(new GraphFilter() { ID = id, Name = name });
            ModuleMain.SetBannedFilters(_banned.Select(filter => filter.ID).ToArray());
        }

        public static void RemoveBannedFilter(string id)
        {
            _banned.RemoveAll(filter => filter.ID == id);
            ModuleMain.SetBannedFilters(_banned.Select(filter => filter.ID).ToArray());
        }

        /// <summary>Replaces the banned list with the file's; a missing file leaves none banned.</summary>
        public static void LoadBannedFilters(string path)
        {
            _banned = new List<GraphFilter>();
            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<GraphFilter>), new XmlRootAttribute("BannedFilters"));
                using (FileStream stream = File.OpenRead(path))
                    _banned = (List<GraphFilter>)serializer.Deserialize(stream);
            }
            ModuleMain.SetBannedFilters(_banned.Select(filter => filter.ID).ToArray());
        }

        public static void SaveBannedFilters(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<GraphFilter>), new XmlRootAttribute("BannedFilters"));
            using (FileStream stream = File.Create(path))
                serializer.Serialize(stream, _banned);
        }
    }
}
