/*
 * Describes one theme as read from Content.xml. Its attributes hold file names relative to the
 * EasyMode data folder, and the properties marked XmlIgnore turn them into full paths or images
 * for display. Transitions are read from the Theme.transitions element, and Content adjusts them
 * after loading.
 */
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Xml.Serialization;
using System.IO;
using MovieCreator;
using PelbeTro.Video.Project;

namespace EasyMovieCreator.Models
{
	public class Theme
	{
		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlAttribute("TransitionsPackName")]
		public string TransitionsPackName { get; set; }

		[XmlAttribute("Thumb")]
		public string Thumb { get; set; }

		[XmlAttribute("Thumb2")]
		public string Thumb2 { get; set; }

		[XmlAttribute("Start")]
		public string Start { get; set; }

		[XmlAttribute("End")]
		public string End { get; set; }

		/// <summary>
		/// Returns null when Start is unset. Otherwise Start = intro.wmv gives
		/// AppDataPath\EasyMode\Data\intro.wmv.
		/// </summary>
		[XmlIgnore]
		public string StartPath
		{
			get
			{
				if (Start != null)
					return ( AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + "EasyMode\\Data" + Path.DirectorySeparatorChar + Start);
				else
					return null;

			}
		}

		[XmlIgnore]
		public string EndPath
		{
			get
			{
				if (End != null)
					return (AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + "EasyMode\\Data" + Path.DirectorySeparatorChar + End);
				else
					return null;
			}
		}

		/// <summary>
		/// Built from Thumb2, not Thumb. A new BitmapImage is created on each read, so callers
		/// never share a cached image.
		/// </summary>
		[XmlIgnore]
		public ImageSource Thumbnail
		{
			get
			{
				string background = (Thumb2 != null) ? AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + "EasyMode\\Data" + Path.DirectorySeparatorChar + Thumb2 : null;
				return (background != null) ? new BitmapImage(new System.Uri(background))  : null;
			}
		}

		/// <summary>
		/// Uses Thumb and resolves it one level deeper, in the Transitions subfolder of the data
		/// folder.
		/// </summary>
		[XmlIgnore]
		public ImageSource TransitionsPackThumbnail
		{
			get
			{
				string background = (Thumb != null) ? AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + "EasyMode\\Data\\Transitions" + Path.DirectorySeparatorChar + Thumb : null;
				return (background != null) ? new BitmapImage(new System.Uri(background)) : null;
			}
		}

		[XmlArray("Theme.transitions")]
		[XmlArrayItem("Transition")]
		public ObservableCollection<Transition> Transitions { get; set; }
	}
}
