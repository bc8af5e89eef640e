/*
 * Models the sources and effect lists that feed a timeline, and converts sources into native
 * source_info blocks. TimelineSource gives every source lazily created filter and effect lists
 * plus two virtual hooks. The video, color and animation sources override both hooks: ToSourceInfo
 * allocates and zeroes a 3152-byte block and fills a type code and source fields at fixed byte
 * offsets, and FreeSourceInfo deletes that block and nulls the caller's pointer. Each block from
 * ToSourceInfo is owned by the caller until handed back to FreeSourceInfo. TimelineAudioSource
 * stands outside this hierarchy and frees its native audio_source_info through a static method.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using PelbeTro.Video.Core;
using PelbeTro.Video.Wrapper;
namespace PelbeTro.Video.Core
{
    /// <summary>Sets a TimelineFilter object.</summary>
    public class TimelineFilter : TimelineEffect
    {
        public TimelineFilter() {}
    }
    
    /// <summary>Sets a list of TimelineFilter objects.</summary>
    [System.Reflection.DefaultMember("Item")]
    public class TimelineFilterList : TimelineEffectList<TimelineFilter>
    {
        public TimelineFilterList() {}
    }
    
    /// <summary>Sets a TimelineDynamicEffect object.</summary>
    public class TimelineDynamicEffect : TimelineEffect
    {
        /// <summary>DependencyProperty - represents the <see cref="SourcePath" /> property.</summary>
        public static System.Windows.DependencyProperty SourcePathProperty = System.Windows.DependencyProperty.Register("SourcePath", typeof(System.String), typeof(TimelineDynamicEffect));
        
        /// <summary>Gets or sets the source path of this dynamic effect.</summary>
        [System.Xml.Serialization.XmlAttribute("Source")]
        public System.String SourcePath
        {
            get
            {
                // Null until set; serialized under the attribute name Source.
                System.String val = ((System.String)(GetValue(TimelineDynamicEffect.SourcePathProperty)));
                return val;
            }
            set
            {
                SetValue(TimelineDynamicEffect.SourcePathProperty, value);
            }
        }
        
        /// <summary>Determines whether <see cref="SourcePath" /> was specified.</summary>
        /// <returns>True if <see cref="SourcePath" /> was specified; otherwise, false.</returns>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public System.Boolean IsSourcePathSpecified()
        {
            // Builds the result as 1 or 0 and then compares it with 0, so the method returns true
            // only when SourcePath has at least one character; null and zero-length both give
            // false.
            System.Int32 outSystemInt32Methods = 0;
            
            if ((SourcePath != null && SourcePath.Length > 0))
            {
                outSystemInt32Methods = 1;
            }
            else
            {
                outSystemInt32Methods = 0;
            }
            
            System.Boolean outSystemBooleanMethods = outSystemInt32Methods != 0;
            return outSystemBooleanMethods;
        }
        
        public TimelineDynamicEffect() {}
    }
    
    /// <summary>Sets a list of TimelineDynamicEffect objects.</summary>
    [System.Reflection.DefaultMember("Item")]
    public class TimelineDynamicEffectList : TimelineEffectList<TimelineDynamicEffect>
    {
        public TimelineDynamicEffectList() {}
    }
    
    /// <summary>Sets a TimelineAudioEffect object.</summary>
    public class TimelineAudioEffect : TimelineEffect
    {
        public TimelineAudioEffect() {}
    }
    
    /// <summary>Sets a list of TimelineAudioEffect objects.</summary>
    [System.Reflection.DefaultMember("Item")]
    public class TimelineAudioEffectList : TimelineEffectList<TimelineAudioEffect>
    {
        public TimelineAudioEffectList() {}
    }
    
    /// <summary>Sets the abstract base class for video/image/audio/transition source types.</summary>
    public abstract class TimelineSource
    {
        private TimelineFilterList _filters;
        private TimelineDynamicEffectList _effects;
        
        /// <summary>
        /// Base hooks return null and free nothing; the subtypes in this file that allocate a
        /// native block override both, so the block each creates is released by its own code.
        /// </summary>
        internal virtual unsafe source_info* ToSourceInfo() { return null; }
        
        internal virtual unsafe void FreeSourceInfo(source_info** Info) { }
        
        /// <summary>Gets or sets a list of filters to be applied to this source.</summary>
        public TimelineFilterList Filters
        {
            get
            {
                // Created on first read, so Filters never returns null; assigning null just yields
                // a fresh empty list on the next read.
                if ((_filters == null))
                {
                    _filters = new TimelineFilterList();
                }
                
                TimelineFilterList outTimelineFilterList = _filters;
                return outTimelineFilterList;
            }
            set
            {
                _filters = value;
            }
        }
        
        /// <summary>Gets or sets a list of effects to be applied to this source.</summary>
        public TimelineDynamicEffectList Effects
        {
            get
            {
                // Same lazy creation as Filters, so Effects is never null when read.
                if ((_effects == null))
                {
                    _effects = new TimelineDynamicEffectList();
                }
                
                TimelineDynamicEffectList outTimelineDynamicEffectList = _effects;
                return outTimelineDynamicEffectList;
            }
            set
            {
                _effects = value;
            }
        }
        
        public TimelineSource() {}
    }
    
    /// <summary>Defines a timeline video source.</summary>
    public class TimelineVideoSource : TimelineSource
    {
        private System.String _path;
        private System.Double _mediaStart;
        private ResizeFlagEnum _resizeFlag;
        
        /// <summary>Creates a new instance of <see cref="TimelineVideoSource" />.</summary>
        public TimelineVideoSource()
        {
            // Defaults: no path, Stretch resizing and a media start of 0.
            _path = null;
            _resizeFlag = ResizeFlagEnum.Stretch;
            _mediaStart = 0f;
        }
        
        /// <summary>Gets or sets the source of the video to be available from the timeline.</summary>
        public System.String Path
        {
            get
            {
                // Plain field, copied into the native block by ToSourceInfo only when non-null.
                System.String outString = _path;
                return outString;
            }
            set
            {
                _path = value;
            }
        }
        
        /// <summary>Gets or sets the start time for the external video.</summary>
        public System.Double MediaStart
        {
            get
            {
                System.Double outDouble = _mediaStart;
                return outDouble;
            }
            set
            {
                _mediaStart = value;
            }
        }
        
        /// <summary>Gets or sets the resize method to be used.</summary>
        public ResizeFlagEnum ResizeFlag
        {
            get
            {
                ResizeFlagEnum outResizeFlagEnum = _resizeFlag;
                return outResizeFlagEnum;
            }
            set
            {
                _resizeFlag = value;
            }
        }
        
        internal override unsafe source_info* ToSourceInfo()
        {
            // Allocates 3152 bytes and zeroes them, so every field not written below reads as 0,
            // including the path buffer when Path is null.
            source_info* sourceInfo = ((source_info*)(Module1.@new(3152)));
            Module1.memset(sourceInfo, 0, 3152);
            sourceInfo->Type = 0;
            if ((this.Path != null))
            {
                // Writes Path into the buffer at byte offset 8, passing a limit of 260 to the
                // converter.
                Utilities.StringToAnsiUnicode(this.Path, ((System.Char*)((((System.Byte*)(sourceInfo)) + 8))), 260);
            }
            
            // Maps the enum to native codes: Stretch 0, Crop 1, PreserveAspectRatioNoLetterBox 3,
            // and any other value, PreserveAspectRatio included, 2.
            switch (ResizeFlag)
            {
                case ResizeFlagEnum.Stretch:
                    sourceInfo->ResizeFlat = 0;
                    break;
                case ResizeFlagEnum.Crop:
                    sourceInfo->ResizeFlat = 1;
                    break;
                case ResizeFlagEnum.PreserveAspectRatioNoLetterBox:
                    sourceInfo->ResizeFlat = 3;
                    break;
                default:
                    sourceInfo->ResizeFlat = 2;
                    break;
            }
            
            // Multiplies by 10,000,000 and truncates toward zero when casting to Int64; for
            // example 1.5 gives 15000000 and 0.00000005 gives 0.
            sourceInfo->MediaStart = ((System.Int64)((MediaStart * 10000000)));
            source_info* outSourceInfo = sourceInfo;
            return outSourceInfo;
        }
        
        internal override unsafe void FreeSourceInfo(source_info** Info)
        {
            // Deletes only a non-null block and then clears the slot, so freeing twice is
            // harmless; Info itself has to point at a valid slot.
            if ((*Info != ((source_info*)(0))))
            {
                Module1.delete(*Info);
                *Info = ((source_info*)(0));
            }
        }
    }
    
    /// <summary>Defines a timeline color source.</summary>
    public class TimelineColorSource : TimelineSource
    {
        private ObservableCollection<System.Windows.Media.Color> _colors;
        
        /// <summary>Creates a new instance of <see cref="TimelineColorSource" />.</summary>
        public TimelineColorSource()
        {
            // Starts as an empty collection, so a new color source converts with zero colors.
            _colors = new ObservableCollection<System.Windows.Media.Color>();
        }
        
        /// <summary>Gets or sets the list of colors.</summary>
        public ObservableCollection<System.Windows.Media.Color> Colors
        {
            get
            {
                ObservableCollection<System.Windows.Media.Color> outObservableCollectionSystemWindowsMediaColor = _colors;
                return outObservableCollectionSystemWindowsMediaColor;
            }
            set
            {
                _colors = value;
            }
        }
        
        internal override unsafe source_info* ToSourceInfo()
        {
            source_info* sourceInfo = ((source_info*)(Module1.@new(3152)));
            Module1.memset(sourceInfo, 0, 3152);
            // Writes type code 3 and the collection's full Count.
            sourceInfo->Type = 3;
            sourceInfo->ColorSource.NumColors = Colors.Count;
            System.Int32 i = 0;
            
            // Copies at most the first 16 colors; with 3 colors, for example, entries 3 to 15 keep
            // the zero fill.
            while ((i < System.Math.Min(Colors.Count, 16)))
            {
                // Packs R into the low byte, then G, B and A into the high byte; for example
                // R=0x11, G=0x22, B=0x33, A=0xFF gives 0xFF332211.
                sourceInfo->ColorSource.Colors[i] = (((Colors[i].R | (Colors[i].G << 8)) | (Colors[i].B << 16)) | (Colors[i].A << 24));
                i = (i + 1);
                
            }
            
            source_info* outSourceInfo = sourceInfo;
            return outSourceInfo;
        }
        
        /// <summary>
        /// Same release pattern as the video source: delete when present, then null the slot.
        /// </summary>
        internal override unsafe void FreeSourceInfo(source_info** Info)
        {
            if ((*Info != ((source_info*)(0))))
            {
                Module1.delete(*Info);
                *Info = ((source_info*)(0));
            }
        }
    }
    
    /// <summary>Defines a timeline image source.</summary>
    public class TimelineImageSource : TimelineSource
    {
        private System.String _path;
        private ResizeFlagEnum _resizeFlag;
        /// <summary>
        /// Held as ValueType, so any boxed struct is accepted; no type check happens on assignment.
        /// </summary>
        private System.ValueType _background;
        private System.Int32 _angle;
        
        /// <summary>Gets or sets the source of the image to be available from the timeline.</summary>
        public System.String Path
        {
            get
            {
                System.String outString = _path;
                return outString;
            }
            set
            {
                _path = value;
            }
        }
        
        /// <summary>Gets or sets the resize method to be used.</summary>
        public ResizeFlagEnum ResizeFlag
        {
            get
            {
                ResizeFlagEnum outResizeFlagEnum = _resizeFlag;
                return outResizeFlagEnum;
            }
            set
            {
                _resizeFlag = value;
            }
        }
        
        /// <summary>Gets or sets the backgound color.</summary>
        public ValueType Background
        {
            get
            {
                System.ValueType outValueType = _background;
                return outValueType;
            }
            set
            {
                _background = value;
            }
        }
        
        /// <summary>Gets or sets the angle the image was rotated.</summary>
        public System.Int32 Angle
        {
            get
            {
                // Stored as given; no range normalization happens in this class.
                System.Int32 outSystemInt32Methods = _angle;
                return outSystemInt32Methods;
            }
            set
            {
                _angle = value;
            }
        }
    }
    
    /// <summary>Defines a timeline animation source.</summary>
    public partial class TimelineAnimSource : TimelineSource
    {
        private System.String _path;
        private System.String[] _images;
        private ResizeFlagEnum _resizeFlag;
        
        /// <summary>Creates a new instance of <see cref="TimelineAnimSource" />.</summary>
        public TimelineAnimSource()
        {
            // Unlike TimelineVideoSource, which starts at Stretch, this starts at
            // PreserveAspectRatio, which ToSourceInfo maps to native code 2.
            ResizeFlag = ResizeFlagEnum.PreserveAspectRatio;
        }
        
        /// <summary>Gets or sets the source of the animation to be available from the timeline.</summary>
        public System.String Path
        {
            get
            {
                System.String outString = _path;
                return outString;
            }
            set
            {
                _path = value;
            }
        }
        
        /// <summary>Gets or sets the resize method to be used.</summary>
        public ResizeFlagEnum ResizeFlag
        {
            get
            {
                ResizeFlagEnum outResizeFlagEnum = _resizeFlag;
                return outResizeFlagEnum;
            }
            set
            {
                _resizeFlag = value;
            }
        }
        
        /// <summary>Gets or sets a list of image names to be animated.</summary>
        public System.String[] Images
        {
            get
            {
                // Returns the array itself, so changes a caller later makes to its elements show
                // up in the next ToSourceInfo.
                System.String[] outSystemStringArray = _images;
                return outSystemStringArray;
            }
            set
            {
                _images = value;
            }
        }
        
        internal override unsafe source_info* ToSourceInfo()
        {
            source_info* sourceInfo = ((source_info*)(Module1.@new(3152)));
            Module1.memset(sourceInfo, 0, 3152);
            // Writes type code 4; the path goes into the same offset-8 buffer used by the video
            // source.
            sourceInfo->Type = 4;
            if ((this.Path != null))
            {
                Utilities.StringToAnsiUnicode(this.Path, ((System.Char*)((((System.Byte*)(sourceInfo)) + 8))), 260);
            }
            
            // The resize code is written through a raw pointer at byte offset 3132 rather than
            // through a named field.
            System.Int32* resizeFlag = ((System.Int32*)((((System.Byte*)(sourceInfo)) + 3132)));
            // Stretch 0, Crop 1, anything else 2; with no code 3 in this mapping,
            // PreserveAspectRatioNoLetterBox also becomes 2.
            switch (ResizeFlag)
            {
                case ResizeFlagEnum.Stretch:
                    *resizeFlag = 0;
                    break;
                case ResizeFlagEnum.Crop:
                    *resizeFlag = 1;
                    break;
                default:
                    *resizeFlag = 2;
                    break;
            }
            
            // A null Images array counts as zero names, and longer arrays are capped at 5; with 8
            // names, only the first 5 are stored.
            sourceInfo->AnimationInfo.NumImages = ((_images == null)? 0: _images.Length);
            if ((sourceInfo->AnimationInfo.NumImages > 5))
            {
                sourceInfo->AnimationInfo.NumImages = 5;
            }
            
            System.Int32 i = 0;
            while ((i < sourceInfo->AnimationInfo.NumImages))
            {
                // Each name goes into a 520-byte slot starting at byte offset 528, so index 2
                // starts at 528 + 2 × 520 = 1568; the converter gets a limit of 260.
                Utilities.StringToAnsiUnicode(_images[i], ((System.Char*)((((((System.Byte*)(sourceInfo)) + 528) + (i * 520))))), 260);
                i = (i + 1);
                
            }
            
            source_info* outSourceInfo = sourceInfo;
            return outSourceInfo;
        }
        
        /// <summary>
        /// Deletes a non-null block and clears the slot, so a second call does nothing.
        /// </summary>
        internal override unsafe void FreeSourceInfo(source_info** Info)
        {
            if ((*Info != ((source_info*)(0))))
            {
                Module1.delete(*Info);
                *Info = ((source_info*)(0));
            }
        }
    }
    
    /// <summary>Defines a source for an individual audio file.</summary>
    public class TimelineAudioSource
    {
        private System.String _path;
        private AudioVolume _volume;
        private System.Double _mediaStart;
        
        /// <summary>Creates an instance of <see cref="TimelineAudioSource" />.</summary>
        public TimelineAudioSource()
        {
            // Volume starts as a fresh AudioVolume, so it is non-null until a caller assigns
            // otherwise; Path starts null and MediaStart at 0.
            _volume = new AudioVolume();
        }
        
        /// <summary>Gets or sets the path of this audio source.</summary>
        public System.String Path
        {
            get
            {
                System.String outString = _path;
                return outString;
            }
            set
            {
                _path = value;
            }
        }
        
        /// <summary>Gets or sets the volume settings for this audio source.</summary>
        public AudioVolume Volume
        {
            get
            {
                AudioVolume outAudioVolume = _volume;
                return outAudioVolume;
            }
            set
            {
                _volume = value;
            }
        }
        
        /// <summary>Gets or sets the start time of the audio.</summary>
        public System.Double MediaStart
        {
            get
            {
                System.Double outDouble = _mediaStart;
                return outDouble;
            }
            set
            {
                _mediaStart = value;
            }
        }
        
        /// <summary>
        /// Static and takes the pointer slot directly; returns at once when the slot holds null.
        /// </summary>
        internal static unsafe void FreeAudioSourceInfo(audio_source_info** Info)
        {
            if ((*Info == null))
            {
                return;
            }
            
            // Frees the value data at byte offset 520 before deleting the block that contains it;
            // the opposite order would read freed memory.
            ValueList.FreeDexterValues((((System.Byte*)(*Info)) + 520));
            
            // Clearing the slot after deletion makes a second call return early.
            Module1.delete(*Info);
            *Info = ((audio_source_info*)(0));
        }
    }
}
