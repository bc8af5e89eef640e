using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;

namespace PelbeTro.Video.Core
{
    /// <summary>
    /// An effect of the engine, chosen by ID, applied from Start to Stop seconds (relative to the
    /// source it is placed on) with its parameters.
    /// </summary>
    public class TimelineEffect : DependencyObject
    {
        private static string _dataPath;

        [XmlAttribute]
        public double Start { get; set; }

        [XmlAttribute]
        public double Stop { get; set; }

        [XmlAttribute]
        public int ID { get; set; }

        [XmlAttribute]
        public int Index { get; set; }

        public EffectParameters Parameters { get; set; }

        /// <summary>Folder the engine loads effect data from.</summary>
        public static string DataPath
        {
            get { return _dataPath; }
        }

        public static void SetDataPath(string path)
        {
            _dataPath = path;
            ModuleMain.SetEffectsDataPath(path);
        }

        /// <summary>The engine's name of the effect with this ID.</summary>
        public static string GetNameFromID(int id)
        {
            return ModuleMain.GetEffectName(id);
        }
    }

    /// <summary>The effects of one kind placed on a source.</summary>
    public class TimelineEffectList<T> : ObservableCollection<T> where T : TimelineEffect
    {
    }
}
