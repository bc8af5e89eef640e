/*
 * Describes library entries such as compositions, transitions, filters, video, audio and text
 * effects, menu templates and encoding profiles, which XmlSerializer reads from and writes to XML.
 * Each entry wraps a Content payload. Subclasses turn that payload into a fresh timeline object by
 * deep-copying it through an XML round trip, and build a short preview timeline that places the
 * object on sample media. Groups own lists that write the group name onto each inserted entry, and
 * a list of groups gathers the entries whose CheckContent passes. MenuTemplatesPath must be
 * assigned before external menu entries are checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using PelbeTro.Video.Core;
using System.Collections.ObjectModel;
using System.Reflection;

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// The XmlInclude attributes let the serializer recognise these derived types wherever a value
    /// is declared as ContentObject, writing and reading their type information.
    /// </summary>
    [XmlInclude(typeof(FilterContentObject))]
    [XmlInclude(typeof(TransitionContentObject))]
    [XmlInclude(typeof(AudioEffectContentObject))]
    [XmlInclude(typeof(VideoEffectContentObject))]
    [XmlInclude(typeof(TextEffectContentObject))]
    public class ContentObject : IGetTimelineObject
    {
        bool _externalFile;
        /// <summary>
        /// Holds the bare thumbnail name as it appears in the XML; the getter adds the folder
        /// prefix.
        /// </summary>
        string _thumbnail2;
        string _category;


        /// <summary>
        /// Every instance, including each one the deserializer creates, gets its own WPF
        /// ContentControl. Because the control is not hit-test visible, mouse input passes to
        /// whatever lies beneath it. Creating WPF controls means deserialization has to run on a
        /// thread that is allowed to create them.
        /// </summary>
        public ContentObject()
        {
            ContentControl = new ContentControl();
            ContentControl.IsHitTestVisible = false;
        }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string Thumbnail2
        {
            // A null name stays null. Any other name is appended to the entry assembly's folder
            // plus Data\Images\Thumbnails\, so a stored name of fade.png yields that program
            // folder followed by Data\Images\Thumbnails\fade.png. An empty name yields just the
            // folder with its trailing separator.
            get
            {
                if (_thumbnail2 == null)
                    return _thumbnail2;
                return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Data\\Images\\Thumbnails\\" + _thumbnail2;
            }
            set
            {
                _thumbnail2 = value;
            }
        }

        [XmlAttribute]
        public bool DefaultProject { get; set; }

        [XmlAttribute]
        public bool ExternalFile
        {
            get
            {
                return _externalFile;
            }
            set
            {
                _externalFile = value;
            }
        }
        /// <summary>
        /// True exactly when ExternalFile is true; XmlIgnore keeps it out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool IsExternalFileSpecified
        {
            get { return ExternalFile; }
        }


        [XmlAttribute]
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }
        /// <summary>
        /// True whenever a category was set, including an empty string; it is not itself written to
        /// the XML.
        /// </summary>
        [XmlIgnore]
        public bool IsCategorySpecified
        {
            get { return Category != null; }
        }

        /// <summary>
        /// The element name picks the runtime type on read, so an Effect element becomes a
        /// VideoEffect and a Smpte element a SmpteTransition. On write, the runtime type picks the
        /// element name. A Content value whose type is not in this list cannot be serialized.
        /// </summary>
        [XmlElement(typeof(Mp4EncodingProfile), ElementName = "Mp4EncodingProfile")]
        [XmlElement(typeof(WmvEncodingProfile), ElementName = "WmvEncodingProfile")]
        [XmlElement(typeof(AviEncodingProfile), ElementName = "AviEncodingProfile")]
        [XmlElement(typeof(MpegEncodingProfile), ElementName = "MpegEncodingProfile")]
        [XmlElement(typeof(Anim), ElementName = "Anim")]
        [XmlElement(typeof(Menu), ElementName = "Menu")]
        [XmlElement(typeof(VideoEffect), ElementName = "Effect")]
        [XmlElement(typeof(Filter), ElementName = "Filter")]
        [XmlElement(typeof(TimelineTextEffect), ElementName = "Text")]
        [XmlElement(typeof(AudioEffect), ElementName = "Fx")]
        [XmlElement(typeof(MaTransition), ElementName = "Ma2d")]
        [XmlElement(typeof(DivxEncodingProfile), ElementName = "DivxEncodingProfile")]
        [XmlElement(typeof(Ma3DTransition), ElementName = "Ma3d")]
        [XmlElement(typeof(SmpteTransition), ElementName = "Smpte")]
        [XmlElement(typeof(FlvEncodingProfile), ElementName = "FlvEncodingProfile")]
        public object Content { get; set; }

        /// <summary>
        /// Every read makes a new deep copy by serializing Content with a serializer for its
        /// runtime type and deserializing the text. Only members XmlSerializer handles survive the
        /// copy. Any failure is swallowed and yields null, including a null Content, where GetType
        /// throws. Two reads return two distinct objects, so edits to one copy never reach Content
        /// or the other copy.
        /// </summary>
        [XmlIgnore]
        public object ContentClone
        {
            get
            {
                object content = null;

                try
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(Content.GetType());
                    StringBuilder sb = new StringBuilder();
                    using (StringWriter sw = new StringWriter(sb))
                    {
                        xmlSerializer.Serialize(sw, Content);
                    }
                    using (StringReader sr = new StringReader(sb.ToString()))
                    {
                        content = xmlSerializer.Deserialize(sr);
                    }
                }
                catch (Exception)
                {
                }

                return content;
            }
        }

        [XmlAttribute]
        public string GroupName { get; set; }

        [XmlIgnore]
        public ContentControl ContentControl { get; set; }

        /// <summary>
        /// The default preview is a 5 second timeline with one composition and track 1, holding a
        /// single opaque green colour source from 0 to 5. The colour is alpha 255, red 0, green
        /// 255, blue 0.
        /// </summary>
        public virtual VideoTimeline Preview
        {
            get
            {
                VideoTimeline timeline = new VideoTimeline();
                timeline.AddVideoComposition();
                timeline.AddVideoTrack(1);
                TimelineColorSource cs = new TimelineColorSource();
                cs.Colors.Add(System.Windows.Media.Color.FromArgb(255, 0, 255, 0));
                timeline.InsertVideoSource(1, 0.0, 5.0, cs);
                timeline.Duration = 5;

                return timeline;
            }
        }

        /// <summary>
        /// The base accepts every entry. Overrides check that an external entry's files exist, and
        /// GetContentObjects drops entries that fail.
        /// </summary>
        public virtual bool CheckContent()
        {
            return true;
        }

        /// <summary>
        /// The base throws, so only subclasses that override this can supply a timeline object.
        /// Menu templates and encoding profiles do not override it.
        /// </summary>
        [XmlIgnore]
        public virtual TimelineObject Object
        {
            get { throw new NotSupportedException(); }
        }
    }

    public class ContentGroup
    {
        protected ContentObjectList _objects;

        public ContentGroup()
        {
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int Priority { get; set; }

        /// <summary>
        /// Objects has no setter, so on read XmlSerializer adds the parsed elements to the list
        /// that the getter returns. Attributes are read before child elements, so Name is already
        /// set when items are inserted and each one receives the group name.
        /// </summary>
        [XmlElement(typeof(AnimContentObject), ElementName = "Composition")]
        [XmlElement(typeof(Mp4ProfileContentObject), ElementName = "Mp4Profile")]
        [XmlElement(typeof(AviProfileContentObject), ElementName = "AviProfile")]
        [XmlElement(typeof(WmvProfileContentObject), ElementName = "WmvProfile")]
        [XmlElement(typeof(MpegProfileContentObject), ElementName = "MpegProfile")]
        [XmlElement(typeof(FlvProfileContentObject), ElementName = "FlvProfile")]
        [XmlElement(typeof(DivxProfileContentObject), ElementName = "DivxProfile")]
        [XmlElement(typeof(TransitionContentObject), ElementName = "Transition")]
        [XmlElement(typeof(FilterContentObject), ElementName = "VideoFilter")]
        [XmlElement(typeof(VideoEffectContentObject), ElementName = "VideoEffect")]
        [XmlElement(typeof(AudioEffectContentObject), ElementName = "AudioEffect")]
        [XmlElement(typeof(TextEffectContentObject), ElementName = "TextEffect")]
        public ContentObjectList Objects
        {
            get
            {
                InitializeObjects();
                return _objects;
            }
        }

        /// <summary>
        /// Creates the list lazily on first access and binds it to this group so that inserts are
        /// stamped. Subclasses may override it to create the list differently.
        /// </summary>
        protected virtual void InitializeObjects()
        {
            if (_objects == null)
            {
                _objects = new ContentObjectList(this);
            }
        }
    }

    /// <summary>
    /// Add and Insert both go through InsertItem, so every item added to a list bound to a group
    /// has its GroupName overwritten, even with null if the group has no name. Replacing an item
    /// through the indexer bypasses this. A list built without a group leaves GroupName untouched.
    /// </summary>
    public class ContentObjectList : ObservableCollection<ContentObject>
    {
        protected ContentGroup _group;
        public ContentObjectList()
        {
        }

        public ContentObjectList(ContentGroup group)
        {
            _group = group;
        }

        protected override void InsertItem(int index, ContentObject item)
        {
            if (_group != null)
                item.GroupName = _group.Name;
            base.InsertItem(index, item);
        }
    }

    public class ContentGroupList : ObservableCollection<ContentGroup>
    {
        public ContentGroupList()
        {
        }

        /// <summary>
        /// Walks the groups in collection order, then each group's objects, and keeps those whose
        /// CheckContent returns true. The cast uses as, so an entry that passes but is not a T is
        /// added as null. For a group holding a transition and then a filter,
        /// GetContentObjects&lt;FilterContentObject&gt;() returns null followed by the filter.
        /// </summary>
        public List<T> GetContentObjects<T>() where T : class
        {
            List<T> objs = new List<T>();
            this.ToList().ForEach(group =>
            {
                group.Objects.ToList().ForEach(obj =>
                {
                    if (obj.CheckContent())
                        objs.Add(obj as T);
                });
            });

            return objs;
        }
    }

    #region AnimContentObject

    public class AnimContentObject : ContentObject
    {
        public AnimContentObject() : base()
        {
        }

        [XmlIgnore]
        public override TimelineObject Object
        {
            // Builds a new Anim whose SourcePath comes from the cloned content and whose Stop is
            // the duration reported for that path, starting at 0. ContentClone is read twice,
            // which costs two serialization round trips. A null clone throws
            // NullReferenceException here.
            get
            {
                return new Anim
                {
                    SourcePath = (ContentClone as Anim).SourcePath,
                    Start = 0,
                    Stop = TimelineAnimSource.GetDuration((ContentClone as Anim).SourcePath),
                    Name = this.Description
                };
            }
        }

        /// <summary>
        /// Adds the four sample images, in order, to the fresh Anim, places it on a single video
        /// track of a new Title, and builds the Title into a new timeline.
        /// </summary>
        public override VideoTimeline Preview
        {
            get
            {
                Title title = new Title();
                TimelineTrack track1 = title.Tracks.AddNew(TimelineTrack.TimelineTrackType.Video, title);
                Anim anim = Object as Anim;
                anim.Images.Add(Project.ImageSample1Path);
                anim.Images.Add(Project.ImageSample2Path);
                anim.Images.Add(Project.ImageSample3Path);
                anim.Images.Add(Project.ImageSample4Path);
                track1.Sources.Add(anim);
                VideoTimeline tl = new VideoTimeline(false);
                title.BuildTimeline(tl);
                return tl;
            }
        }

        /// <summary>
        /// An external entry passes only if the file named by the Anim's SourcePath exists under
        /// the scenes folder. Path.Combine returns SourcePath unchanged when it is rooted. Content
        /// itself is read here, not a clone.
        /// </summary>
        public override bool CheckContent()
        {
            if (ExternalFile)
                return File.Exists(Path.Combine(PelbeTro.Video.Project.Content.ScenesFolderPath, (Content as Anim).SourcePath));
            else
                return true;
        }
    }

    #endregion

    #region TransitionContentObject

    public class TransitionContentObject : ContentObject
    {
        public TransitionContentObject()
            : base()
        {
        }

        /// <summary>
        /// This is static and mutable, so a change affects every transition object built
        /// afterwards, but not those already made.
        /// </summary>
        public static double DefaultTransitionDuration = 2;

        [XmlIgnore]
        public override TimelineObject Object
        {
            get
            {
                // Info is null when the cloned content is not a TimelineTransition or the clone
                // fails.
                return new Transition
                {
                    Start = 0,
                    Stop = DefaultTransitionDuration,
                    Info = ContentClone as TimelineTransition,
                    Name = Description
                };
            }
        }

        /// <summary>
        /// The first image runs from 0 to 3 and the second from 1 to 4, so they overlap from 1 to
        /// 3. That two-second overlap has the same length as the 0 to 2 span set on the second
        /// image's incoming transition, which holds the transition object.
        /// </summary>
        public override VideoTimeline Preview
        {
            get
            {
                Title title = new Title();
                TimelineTrack track1 = title.Tracks.AddNew(TimelineTrack.TimelineTrackType.Video, title);
                Image image1 = new Image
                {
                    Start = 0,
                    Stop = 3,
                    SourcePath = Project.ImageSample1Path
                };

                track1.Sources.Add(image1);

                Image image2 = new Image
                {
                    Start = 1,
                    Stop = 4,
                    SourcePath = Project.ImageSample2Path
                };

                image2.TransitionIn.Start = 0;
                image2.TransitionIn.Stop = 2;
                image2.TransitionIn.AddChild(Object);

                track1.Sources.Add(image2);

                VideoTimeline tl = new VideoTimeline(false);

                title.BuildTimeline(tl);
                return tl;
            }
        }
    }

    #endregion

    #region VideoEffectContentObject

    public class VideoEffectContentObject : ContentObject
    {
        public VideoEffectContentObject()
            : base()
        {
        }

        [XmlArrayItem(typeof(VideoEffectContentObject), ElementName = "VideoEffect")]
        [XmlArray("Presets")]
        public List<VideoEffectContentObject> Presets { get; set; }

        [XmlIgnore]
        public override TimelineObject Object
        {
            get
            {
                // The effect returned is the clone itself, renamed with Description, so each read
                // gives an independent copy. A null clone throws here.
                VideoEffect fx = ContentClone as VideoEffect;
                fx.Name = this.Description;
                return fx;
            }
        }

        /// <summary>
        /// The preview shows sample image 3 for 6 seconds with the effect attached.
        /// </summary>
        public override VideoTimeline Preview
        {
            get
            {
                Title title = new Title();
                TimelineTrack track1 = title.Tracks.AddNew(TimelineTrack.TimelineTrackType.Video, title);
                Image image = new Image
                {
                    Start = 0,
                    Stop = 6,
                    SourcePath = Project.ImageSample3Path
                };

                image.AddChild(Object as VideoEffect);
                track1.Sources.Add(image);
                VideoTimeline tl = new VideoTimeline(false);
                title.BuildTimeline(tl);
                return tl;
            }
        }

        /// <summary>
        /// An external entry passes when its content is not a VideoEffect, when SourcePath is null
        /// or empty, or when the file exists under the scenes folder. For example, an external
        /// effect with SourcePath wave.fx fails unless wave.fx is present in that folder.
        /// </summary>
        public override bool CheckContent()
        {
            if (ExternalFile)
                return (!(Content is VideoEffect) || string.IsNullOrEmpty((Content as VideoEffect).SourcePath) || File.Exists(Path.Combine(PelbeTro.Video.Project.Content.ScenesFolderPath, (Content as VideoEffect).SourcePath)));
            else
                return true;
        }
    }

    #endregion

    #region FilterContentObject

    /// <summary>
    /// Carries a parameter index and 64-bit Min and Max bounds, all stored as XML attributes.
    /// </summary>
    public class FilterRange
    {
        [XmlAttribute]
        public int ParamIndex { get; set; }

        [XmlAttribute]
        public long Min { get; set; }

        [XmlAttribute]
        public long Max { get; set; }

        public FilterRange()
        {
        }
    }

    public class FilterContentObject : ContentObject
    {
        public FilterContentObject()
            : base()
        {
        }

        [XmlArrayItem(typeof(FilterContentObject), ElementName = "VideoFilter")]
        [XmlArray("Presets")]
        public List<FilterContentObject> Presets { get; set; }

        [XmlElement("Range")]
        public FilterRange Range { get; set; }

        [XmlIgnore]
        public override TimelineObject Object
        {
            get
            {
                // Like the video effect, this returns the renamed clone itself, and a null clone
                // throws.
                Filter filter = this.ContentClone as Filter;
                filter.Name = this.Description;
                return filter;
            }
        }

        /// <summary>
        /// The preview shows sample image 3 for 5 seconds with the filter attached.
        /// </summary>
        public override VideoTimeline Preview
        {
            get
            {
                Title title = new Title();
                TimelineTrack track1 = title.Tracks.AddNew(TimelineTrack.TimelineTrackType.Video, title);
                Image image = new Image
                {
                    Start = 0,
                    Stop = 5,
                    SourcePath = Project.ImageSample3Path
                };

                image.AddChild(Object as Filter);
                track1.Sources.Add(image);
                VideoTimeline tl = new VideoTimeline(false);
                title.BuildTimeline(tl);
                return tl;
            }
        }
    }

    #endregion

    #region TextEffectContentObject

    public class TextEffectContentObject : ContentObject
    {
        public TextEffectContentObject()
            : base()
        {
        }

        [XmlIgnore]
        public override TimelineObject Object
        {
            get
            {
                // Unlike the other effect kinds, this wraps the clone in a new TextEffect as its
                // Params, so a failed clone leaves Params null instead of throwing.
                TextEffect fx = new TextEffect();
                fx.Params = ContentClone as TimelineTextEffect;
                fx.Name = this.Description;
                return fx;
            }
        }

        public override VideoTimeline Preview
        {
            get
            {
                Title title = new Title();
                TimelineTrack track1 = title.Tracks.AddNew(TimelineTrack.TimelineTrackType.Video, title);
                Image image = new Image
                {
                    Start = 0,
                    Stop = 5,
                    SourcePath = Project.ImageSample4Path
                };

                // AddChild receives the TextEffect wrapper, not the TimelineTextEffect.
                image.AddChild(Object);
                track1.Sources.Add(image);
                VideoTimeline tl = new VideoTimeline(false);
                title.BuildTimeline(tl);
                return tl;
            }
        }
    }

    #endregion

    #region AudioEffectContentObject : ContentObject

    public class AudioEffectContentObject : ContentObject
    {
        public AudioEffectContentObject()
            : base()
        {
        }

        [XmlIgnore]
        public override TimelineObject Object
        {
            get
            {
                AudioEffect fx = this.ContentClone as AudioEffect;
                fx.Name = this.Description;
                return fx;
            }
        }

        /// <summary>
        /// The preview uses an audio track in place of the video track and plays 60 seconds of the
        /// audio sample with the effect attached.
        /// </summary>
        public override VideoTimeline Preview
        {
            get
            {
                Title title = new Title();
                TimelineTrack track1 = title.Tracks.AddNew(TimelineTrack.TimelineTrackType.Audio, title);
                Audio audio = new Audio
                {
                    Start = 0,
                    Stop = 60,
                    SourcePath = Project.AudioSamplePath
                };

                audio.AddChild(Object as AudioEffect);
                track1.Sources.Add(audio);
                VideoTimeline tl = new VideoTimeline(false);
                title.BuildTimeline(tl);
                return tl;
            }
        }
    }

    #endregion

    #region MenuTemplateContentObject

    /// <summary>
    /// Menu entries check for a folder rather than a file. They do not override Object, so reading
    /// Object throws.
    /// </summary>
    public class MenuTemplateContentObject : ContentObject
    {
        public static string MenuTemplatesPath;

        public override bool CheckContent()
        {
            if (ExternalFile)
            {
                // The folder name is the Menu's Id, combined under the static MenuTemplatesPath.
                // Path.Combine throws ArgumentNullException while either value is null.
                string path = System.IO.Path.Combine(MenuTemplatesPath, (Content as Menu).Id);
                bool check = Directory.Exists(path);
                return check;
            }
            else
                return true;
        }
    }

    #endregion

    #region  EncodingProfileContentObject : ContentObject
    /// <summary>
    /// Icon is runtime-only and is not written to the XML, while Name and Ref are stored as
    /// attributes. Profiles do not override Object, so reading it throws.
    /// </summary>
    public class EncodingProfileContentObject : ContentObject
    {
        public EncodingProfileContentObject()
            : base()
        {
        }

        [XmlIgnore]
        public BitmapSource Icon { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Ref { get; set; }
    }
    #endregion

    #region  MpegProfileContentObject : EncodingProfileContentObject
    /// <summary>
    /// The profile subclasses add nothing. They exist so that each element name in
    /// ContentGroup.Objects maps to its own type.
    /// </summary>
    public class MpegProfileContentObject : EncodingProfileContentObject
    {
        public MpegProfileContentObject()
            : base()
        {
        }
    }
    #endregion

    #region  WmvProfileContentObject : EncodingProfileContentObject
    public class WmvProfileContentObject : EncodingProfileContentObject
    {
        public static string ProfilesFolderPath;
        public WmvProfileContentObject()
            : base()
        {
        }
    }
    #endregion

    #region AviProfileContentObject : EncodingProfileContentObject
    public class AviProfileContentObject : EncodingProfileContentObject
    {
        public AviProfileContentObject()
            : base()
        {
        }
    }
    #endregion

    #region  Mp4ProfileContentObject : EncodingProfileContentObject
    public class Mp4ProfileContentObject : EncodingProfileContentObject
    {
        public Mp4ProfileContentObject()
            : base()
        {
        }
    }
    #endregion

    #region FlvProfileContentObject : EncodingProfileContentObject
    public class FlvProfileContentObject : EncodingProfileContentObject
    {
        public FlvProfileContentObject()
            : base()
        {
        }
    }
    #endregion

    #region  DivxProfileContentObject : EncodingProfileContentObject
    public class DivxProfileContentObject : EncodingProfileContentObject
    {
        public DivxProfileContentObject()
            : base()
        {
        }
    }
    #endregion
}
