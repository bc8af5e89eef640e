/*
 * Describes a menu as an object graph that XmlSerializer reads and writes: Menu holds the
 * background, title, border, ordered entries, next and previous buttons, highlight colours,
 * background music and introductory video. WPF values such as Rect, Color, FontFamily and
 * FontWeight are marked XmlIgnore and travel through paired string or int properties, whose
 * getters format the value and whose setters parse it. Read-only properties ending in Specified
 * follow the XmlSerializer convention and decide whether an optional attribute or element is
 * written at all. Copying a Menu goes through a XAML round trip instead of these attributes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;

namespace PelbeTro.Video.Project
{
	public class Menu : ICloneable, IMenuId
	{
		public const double MenuPageDuration = 30.0;
		public const double MenuEntryVideoDuration = 5.0;
		public const double MenuWidth = 704.0;
		public const double MenuHeight = 576.0;

		[XmlAttribute("Id")]
		public string Id { get; set; }

		[XmlElement("Background")]
		public MenuBackground Background { get; set; }

		[XmlElement("Title")]
		public MenuTitle Title { get; set; }

		[XmlElement("Border")]
		public MenuBorder Border { get; set; }

		[XmlArray("Entries"), XmlArrayItem(Type = typeof(MenuEntry), ElementName = "Entry")]
		public MenuEntries Entries { get; set; }

		[XmlElement("NextBtn")]
		public MenuButton NextButton { get; set; }

		[XmlElement("PrevBtn")]
		public MenuButton PrevButton { get; set; }

		private MenuStates _states;
		[XmlElement("States")]
		public MenuStates States
		{
			get
			{
				// Never returns null. With no states assigned it hands out the shared static
				// MenuStates.Default, so a States element is always written, and changing the
				// returned object's colours changes them for every menu still on the default.
				return (_states == null) ? MenuStates.Default : _states;
			}
			set
			{
				_states = value;
			}
		}

		[XmlElement("BackgroundMusic")]
		public string BackgroundMusic { get; set; }

		[XmlElement("IntroductoryVideo")]
		public string IntroductoryVideo { get; set; }

		// Clone method, used to duplicate current menu
		public object Clone()
		{
			object obj = null;

			// Writes this menu to a XAML string with XamlWriter and parses it back with
			// XamlReader, giving a separate object graph of whatever XamlWriter captures; the
			// caller receives object and has to cast it to Menu.
			using (XmlReader xr = XmlReader.Create(new StringReader(XamlWriter.Save(this))))
			{
				obj = XamlReader.Load(xr);
			}

			return obj;
		}
	}

	public class MenuBackground : IMenuId
	{
		private string _sourcePath;

		[XmlAttribute("Id")]
		public string Id { get; set; }

		[XmlAttribute("Src")]
		public string SourcePath
		{
			get
			{
				return _sourcePath;
			}
			set
			{
				// Setting an image path that exists on disk clears VideoSourcePath, so the still
				// image takes over from a video; a path that does not exist, or null, leaves the
				// video path as it was. When loading, the result therefore depends on whether the
				// file is present on that machine.
				if (File.Exists(value))
				{
					VideoSourcePath = null;
				}

				_sourcePath = value;
			}
		}

		[XmlAttribute("VideoSrc")]
		public string VideoSourcePath { get; set; }
	}

	public class MenuTitle
	{
		[XmlIgnore]
		public Rect Position { get; set; }

		[XmlAttribute("Position")]
		public string PositionString
		{
			get
			{
				// Formats with the invariant culture, and Rect.Parse also reads the invariant
				// form, so a rectangle at 10,20 sized 100 by 50 is stored as "10,20,100,50"
				// whatever the user's locale.
				return new RectConverter().ConvertToInvariantString(Position);
			}
			set
			{
				Position = Rect.Parse(value);
			}
		}

		[XmlElement("Font")]
		public MenuFont Font { get; set; }
	}

	public class MenuBorder : IMenuId
	{
		[XmlAttribute("Id")]
		public string Id { get; set; }

		[XmlAttribute("Src")]
		public string SourcePath { get; set; }

		[XmlIgnore]
		public Rect ThumbnailPosition { get; set; }

		[XmlAttribute("ThumbnailPosition")]
		public string ThumbnailPositionString
		{
			get
			{
				return new RectConverter().ConvertToInvariantString(ThumbnailPosition);
			}
			set
			{
				ThumbnailPosition = Rect.Parse(value);
			}
		}

		[XmlIgnore]
		public Rect NumberPosition { get; set; }

		[XmlAttribute("NumberPosition")]
		public string NumberPositionString
		{
			get
			{
				return new RectConverter().ConvertToInvariantString(NumberPosition);
			}
			set
			{
				NumberPosition = Rect.Parse(value);
			}
		}
	}

	public class MenuEntry
	{
		private double _opacity = 1.0;

		// Feature: Entry thumbnail
		[XmlIgnore]
		public Rect Position { get; set; }

		[XmlAttribute("Position")]
		public string PositionString
		{
			get
			{
				return new RectConverter().ConvertToInvariantString(Position);
			}
			set
			{
				Position = Rect.Parse(value);
			}
		}

		// Feature: Entry text
		[XmlIgnore]
		public Rect TextPosition { get; set; }

		[XmlAttribute("TextPosition")]
		public string TextPositionString
		{
			get
			{
				return new RectConverter().ConvertToInvariantString(TextPosition);
			}
			set
			{
				TextPosition = Rect.Parse(value);
			}
		}

		[XmlAttribute("Opacity")]
		public double Opacity
		{
			get
			{
				return _opacity;
			}
			set
			{
				_opacity = value;
			}
		}

		/// <summary>
		/// Opacity is written only when it differs from 1, so fully opaque entries omit the
		/// attribute and read back as 1.0 from the field initializer, while 0.5 is written as
		/// Opacity="0.5".
		/// </summary>
		public bool OpacitySpecified
		{
			get
			{
				return (Opacity != 1);
			}
		}

		[XmlElement("Font")]
		public MenuFont Font { get; set; }

		// Feature: Entry animation
		[XmlElement("Animation")]
		public MenuEntryAnimation Animation { get; set; }

		/// <summary>
		/// The Animation element is written only when it exists and has a positive Duration; an
		/// entry saved without it reads back with Animation null.
		/// </summary>
		public bool AnimationSpecified
		{
			get
			{
				return ((Animation != null) && (Animation.Duration > 0));
			}
		}
	}

	public class MenuEntries : System.Collections.Generic.List<MenuEntry>
	{
	}

	public class MenuFont
	{
		[XmlIgnore]
		public FontFamily Family { get; set; }

		[XmlAttribute("Family")]
		public string FamilyString
		{
			get
			{
				// Dereferences Family, so Family must be set before the font is serialized.
				return Family.ToString();
			}
			set
			{
				Family = new FontFamily(value);
			}
		}

		[XmlIgnore]
		public FontWeight Weight { get; set; }

		[XmlAttribute("Weight")]
		public int WeightInt
		{
			get
			{
				// Stored as the OpenType weight number, for example 400 for FontWeights.Normal and
				// 700 for Bold; FromOpenTypeWeight rejects numbers outside 1 to 999.
				return Weight.ToOpenTypeWeight();
			}
			set
			{
				Weight = FontWeight.FromOpenTypeWeight(value);
			}
		}

		[XmlAttribute("Height")]
		public double Height { get; set; }

		[XmlIgnore]
		public Color Foreground { get; set; }

		[XmlAttribute("Foreground")]
		public string ForegroundString
		{
			get
			{
				// Color.ToString yields the #AARRGGBB form, so Colors.Black is stored as
				// #FF000000, which ColorConverter parses back, as it does named colours.
				return Foreground.ToString();
			}
			set
			{
				Foreground = (Color)ColorConverter.ConvertFromString(value);
			}
		}

		[XmlAttribute("Italic")]
		public bool Italic { get; set; }

		/// <summary>
		/// Italic, Underline and Strikeout are each written only when true; a missing attribute
		/// leaves the flag false.
		/// </summary>
		public bool ItalicSpecified
		{
			get
			{
				return Italic;
			}
		}

		[XmlAttribute("Underline")]
		public bool Underline { get; set; }

		public bool UnderlineSpecified
		{
			get
			{
				return Underline;
			}
		}

		[XmlAttribute("Strikeout")]
		public bool Strikeout { get; set; }

		public bool StrikeoutSpecified
		{
			get
			{
				return Strikeout;
			}
		}

		/// <summary>
		/// Shared static instance; the initializer goes through FamilyString, so the setter builds
		/// the FontFamily from the name.
		/// </summary>
		internal static MenuFont DefaultFont = new MenuFont()
		{
			FamilyString = "Arial",
			Foreground = Colors.Black,
			Weight = FontWeights.Normal,
			Height = 14
		};
	}

	public class MenuEntryAnimation
	{
		[XmlIgnore]
		public Rect Position { get; set; }

		[XmlAttribute("Position")]
		public string PositionString
		{
			get
			{
				return new RectConverter().ConvertToInvariantString(Position);
			}
			set
			{
				Position = Rect.Parse(value);
			}
		}

		[XmlAttribute("Opacity")]
		public double Opacity { get; set; }

		[XmlAttribute("Duration")]
		public double Duration { get; set; }

		[XmlAttribute("TextAnimation")]
		public int TextAnimation { get; set; }
	}

	public class MenuButton : IMenuId
	{
		[XmlAttribute("Id")]
		public string Id { get; set; }

		[XmlAttribute("Src")]
		public string SourcePath { get; set; }

		[XmlIgnore]
		public Rect Position { get; set; }

		[XmlAttribute("Position")]
		public string PositionString
		{
			get
			{
				return new RectConverter().ConvertToInvariantString(Position);
			}
			set
			{
				Position = Rect.Parse(value);
			}
		}
	}

	public class MenuStates
	{
		/// <summary>
		/// Shared, mutable fallback that Menu.States returns when a menu has none of its own; both
		/// colours carry a partial alpha, so the highlight tints what lies beneath rather than
		/// hiding it.
		/// </summary>
		public static MenuStates Default = new MenuStates()
		{
			Hover = Color.FromArgb(0x7D, 0x00, 0x00, 0xFF),
			Selected = Color.FromArgb(0x7D, 0xFF, 0xFF, 0x00)
		};

		[XmlIgnore]
		public Color Hover { get; set; }

		[XmlAttribute("Hover")]
		public string HoverString
		{
			get
			{
				return Hover.ToString();
			}
			set
			{
				Hover = (Color)ColorConverter.ConvertFromString(value);
			}
		}

		[XmlIgnore]
		public Color Selected { get; set; }

		[XmlAttribute("Selected")]
		public string SelectedString
		{
			get
			{
				return Selected.ToString();
			}
			set
			{
				Selected = (Color)ColorConverter.ConvertFromString(value);
			}
		}
	}
}
