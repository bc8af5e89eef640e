/*
 * Project is the root of a saved project: a DependencyObject with a name, type, titles, optional
 * menu, aspect ratio and an output format whose runtime type must be one of the XmlInclude profile
 * classes for XmlSerializer to handle it. Save and Load persist the whole graph with
 * XmlSerializer, Save writing through a temporary file and Load falling back to a fresh project on
 * any error. Loading the XML restores only the descriptions; media is loaded afterwards through
 * LoadMedias and released by Unload.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Windows;
using System.ComponentModel;
using System.Resources;
using System.Linq;

namespace PelbeTro.Video.Project
{
	[XmlInclude(typeof(Mp4ProfileContentObject))]
	[XmlInclude(typeof(WmvProfileContentObject))]
	[XmlInclude(typeof(FlvProfileContentObject))]
	[XmlInclude(typeof(DivxProfileContentObject))]
	[XmlInclude(typeof(AviProfileContentObject))]
	[XmlInclude(typeof(MpegProfileContentObject))]
	public class Project : DependencyObject
	{
		/// <summary>
		/// These static strings are shared by every project and writable from anywhere; the
		/// constructor names a new project from Unnamed, and NewProject and the Load fallback set
		/// Type from DefaultType.
		/// </summary>
		public static string VideoString = "";

		public static string AudioString = "";

		public static string Unnamed = "";

		public static string ContentFile = "";

		public static string DefaultType = "";

		public static string ImageSample1Path = "";

		public static string ImageSample2Path = "";

		public static string ImageSample3Path = "";

		public static string ImageSample4Path = "";

		public static string AudioSamplePath = "";

		public static string DataPath = "";

		private Titles _titles;

		private Menu _menu;

		private string _filename;

		public static readonly DependencyProperty NameProperty =
				DependencyProperty.Register("Name", typeof(string), typeof(Project));
		static Project()
		{
			PhotoMode = false;
		}

		public Project()
		{
			Name = Unnamed;
		}

		[XmlIgnore]
		public string FileName
		{
			get
			{
				return _filename;
			}
			set
			{
				if (_filename != value)
				{
					_filename = value;
				}
			}
		}
	
		[XmlIgnore]
		public string DirectoryName
		{
			get
			{
				// Returns null while FileName is null. The setter places Name inside the given
				// folder without adding an extension, so folder dir and name Demo give dir\Demo.
				return Path.GetDirectoryName(FileName);
			}
			set
			{
				FileName = Path.Combine(value, Name);
			}
		}

		[XmlAttribute]
		public string Name
		{
			get
			{
				return (string)GetValue(NameProperty);
			}
			set
			{
				SetValue(NameProperty, value);
			}
		}

		[XmlAttribute]
		public string Type { get; set; }

		/// <summary>
		/// Getter-only and created on first access; when loading, XmlSerializer fills this existing
		/// collection through the getter, so no setter is needed.
		/// </summary>
		[XmlArray("Titles"), XmlArrayItem("Title")]
		public Titles Titles
		{
			get
			{
				if (_titles == null)
				{
					_titles = new Titles();
				}

				return _titles;
			}
		}

		[XmlElement("Menu")]
		public Menu Menu
		{
			get
			{
				return _menu;
			}
			set
			{
				_menu = value;
			}
		}

		[XmlIgnore]
		public bool IsModified
		{
			get
			{
				// True when at least one title is modified. Assigning false clears the flag on
				// every title, and assigning true is ignored.
				return (Titles.Count(title => title.IsModified) > 0);
			}

			set
			{
				if (!value)
				{
					Titles.ToList().ForEach(title => title.IsModified = false);
				}
			}
		}

		[XmlIgnore]
		public double Duration
		{
			get
			{
				double duration = 0;

				Titles.ToList().ForEach(title => duration += title.Duration);

				return duration;
			}
		}

		private EventHandler _outputFormatChanged;
		public event EventHandler OutputFormatChanged
		{
			add
			{
				_outputFormatChanged += value;
			}
			remove
			{
				_outputFormatChanged -= value;
			}
		}

		private object _outputFormat;
		[XmlElement("OutputFormat")]
		public object OutputFormat
		{
			get
			{
				return _outputFormat;
			}
			set
			{
				// Compares references, so assigning the current instance again raises nothing,
				// while an equal but different object raises OutputFormatChanged after the field
				// is updated.
				if (_outputFormat != value)
				{
					_outputFormat = value;

					if (_outputFormatChanged != null)
					{
						_outputFormatChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public static string OverlayPath
		{
			get;
			set;
		}

		/// <summary>
		/// Static and shared by all projects; SourceList.MoveItems checks it and adds no transition
		/// to an overlapping drop while it is set.
		/// </summary>
		public static bool PhotoMode;

		// Project auto life-cycle management
		[XmlAttribute]
		public AspectRatio AspectRatio
		{
			get
			{
				return GetAspectRatio(this);
			}

			set
			{
				SetAspectRatio(this, value);
			}
		}

		public static readonly DependencyProperty AspectRatioProperty =
			DependencyProperty.RegisterAttached("AspectRatio", typeof(AspectRatio), typeof(Project), new PropertyMetadata(AspectRatio.Aspect4x3));

		public static void SetAspectRatio(DependencyObject obj, AspectRatio value)
		{
			obj.SetValue(AspectRatioProperty, value);
		}

		public static AspectRatio GetAspectRatio(DependencyObject obj)
		{
			return (AspectRatio)obj.GetValue(AspectRatioProperty);
		}

		public void New()
		{
			// Empties Titles before calling AddNew and clears FileName; Name and Type are kept.
			Titles.Clear();
			Titles.AddNew();
			FileName = null;
		}

		public static Project NewProject()
		{
			Project project = new Project();

			project.Type = DefaultType;
			project.New();

			return project;
		}

		public static void Save(Project project, string file)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(Project));
			bool saveSucceeded = false;
			// Serializing into file plus ".temporary" and only then moving it over the target
			// means a failure during serialization leaves an existing file untouched, and the
			// temporary file is then deleted.
			string tempFile = file + ".temporary";

			if (File.Exists(file) && ((File.GetAttributes(file) & FileAttributes.ReadOnly) != 0))
			{
				throw new UnauthorizedAccessException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "DocumentIsReadOnly", file));
			}

			try
			{
				System.IO.DirectoryInfo directoryInfo = new FileInfo(tempFile).Directory;

				if (!Directory.Exists(Path.GetDirectoryName(tempFile)))
				{
					directoryInfo.Create();
				}

				XmlWriter xw = XmlWriter.Create(tempFile);

				using (xw)
				{
					xmlSerializer.Serialize(xw, project);

					saveSucceeded = true;
				}
			}
			finally
			{
				try
				{
					if (saveSucceeded)
					{
						bool oldPathWasRemoved = false;
						System.DateTime creationTime = System.DateTime.Now;

						// An IOException while removing the old file is swallowed; File.Move then
						// fails because the destination still exists.
						try
						{
							if (File.Exists(file))
							{
								creationTime = File.GetCreationTime(file);
								oldPathWasRemoved = true;
								File.SetAttributes(file, FileAttributes.Normal);
								File.Delete(file);
							}
						}
						catch (IOException)
						{
						}

						// An exception from here on is traced below and rethrown, so the caller
						// learns the file was not written.
						File.Move(tempFile, file);

						if (oldPathWasRemoved)
						{
							File.SetCreationTime(file, creationTime);
						}

						project.FileName = file;

						try
						{
							// The name follows the saved file without its extension, so saving to
							// dir\Demo.prj renames the project to Demo.
							project.Name = Path.GetFileNameWithoutExtension(new FileInfo(file).FullName);
						}
						catch (Exception) { }

						project.IsModified = false;
					}
					else
					{
						if (File.Exists(tempFile))
						{
							File.Delete(tempFile);
						}
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Failed to save project " + file + " : " + ex.Message);

					// After a completed serialization any failure here is rethrown. On the failure
					// path cleanup errors are only traced, and the exception from serialization
					// keeps propagating.
					if (saveSucceeded)
					{
						throw;
					}
				}
			}
		}


		public static Project Load(string file)
		{
			Project project;

			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(Project));

				using (XmlReader xr = XmlReader.Create(file))
				{
					// A document whose root is not a Project yields null here, and the null
					// reference on the next line lands in the catch below like any other error.
					project = xs.Deserialize(xr) as Project;
				}

				project.FileName = file;

				try
				{
					project.Name = Path.GetFileNameWithoutExtension(new FileInfo(file).FullName);
				}
				catch (Exception) { }

				project.Titles.ToList().ForEach(title => title.NewUndo());
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Failed to load project " + file + " : " + ex.Message);

				// Any failure returns a new project instead of throwing; its FileName is null,
				// which tells a caller that the file was not loaded.
				project = new Project();
				project.Type = DefaultType;
				project.New();
			}

			return project;
		}

		#region Medias management from XML project deserialization

		public int MultimediaCount
		{
			get
			{
				int count = 0;

				Titles.ToList().ForEach(t => count += t.MultimediaCount);

				return count;
			}
		}

		public void LoadMedias(Action pulse)
		{
			Titles.ToList().ForEach(t => t.Load(pulse));
		}

		public void Unload()
		{
			foreach (Title t in Titles)
			{
				t.Unload();
			}

			// Forces a collection once every title has unloaded.
			GC.Collect();
		}

		#endregion
	}
}
