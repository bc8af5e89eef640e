/*
 * Loads the easy-mode theme catalogue from a Content.xml file once, caches it in a static field,
 * and hands it out through AvailableContent. It looks for the file in three places, in order: the
 * current UI culture folder under the application path, the folder for the entry assembly's
 * neutral resources culture, and the application data path. A failed load is only traced, and an
 * empty Content is cached in its place.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System;
using System.Diagnostics;
using System.Reflection;
using MovieCreator;
using System.Resources;
using System.Globalization;

namespace EasyMovieCreator.Models
{
	public class Content
	{
		static Content _content;
		/// <summary>
		/// Every call, not only the first, resets each theme transition's Stop to the
		/// DefaultTransitionDuration setting, so a changed setting takes effect on the next access.
		/// </summary>
		public static Content AvailableContent
		{
			get
			{
				if (_content == null)
				{
					string contentfilepath = AppEnvironment.AppPath + Path.DirectorySeparatorChar + CultureInfo.CurrentUICulture + Path.DirectorySeparatorChar + "EasyMode\\Content.xml";

					if (!File.Exists(contentfilepath))
					{
						NeutralResourcesLanguageAttribute langAttr = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(NeutralResourcesLanguageAttribute)) as NeutralResourcesLanguageAttribute;
						if (langAttr != null)
							contentfilepath = AppEnvironment.AppPath + Path.DirectorySeparatorChar + langAttr.CultureName + Path.DirectorySeparatorChar + "EasyMode\\Content.xml";
					}

					if (!File.Exists(contentfilepath))
					{
						// try data folder
						contentfilepath = AppEnvironment.AppDataPath + Path.DirectorySeparatorChar + "EasyMode\\Content.xml";
					}

					try
					{
						XmlSerializer serializer = new XmlSerializer(typeof(Content));

						using (XmlReader reader = XmlReader.Create(contentfilepath))
						{
							try
							{
								// Deserialize reports malformed XML as InvalidOperationException.
								// The outer catch handles other failures, such as a missing file
								// in XmlReader.Create.
								_content = serializer.Deserialize(reader) as Content;
							}
							catch (InvalidOperationException e)
							{
								System.Diagnostics.Trace.WriteLine("Failed to load themes " + contentfilepath + " : " + e.Message);
							}
						}
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine("Failed to load content " + contentfilepath + " : " + e.Message);
					}
				}

				// apply default preferences

				if (_content != null && _content.Themes != null)
				{
					foreach (Theme theme in _content.Themes)
					{
						foreach (PelbeTro.Video.Project.Transition trans in theme.Transitions)
						{
							trans.Stop = (double)MovieCreator.Properties.Settings.Default.DefaultTransitionDuration;
						}
					}
				}

				// Because an empty Content is cached, a failed load is not retried, and its Themes
				// stays null.
				if (_content == null)
					_content = new Content();

				return _content;
			}
		}

		[XmlArray("Themes")]
		[XmlArrayItem("Theme")]
		public ObservableCollection<Theme> Themes { get; set; }
	}
}
