/*
 * Timeline model types for clips and their effects, plus a catalog of installable content, each of
 * which writes itself into a core VideoTimeline through AddToTimeline. The container argument is
 * unboxed to an int track index, and an audio clip passes that same index on to its effect list,
 * which hands it to each effect in turn. An audio clip can be attached to a video parent, after
 * which its Start, Stop and MediaStart follow the parent through one-way bindings. Content is
 * loaded once from the project's content file into a static instance, and it maps timeline objects
 * back to catalog entries by hash through a lookup table that is built on first use.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;

namespace PelbeTro.Video.Project
{
  /// <summary>
  /// Effect list for filters; unlike the audio list, it inserts the whole list in one call rather
  /// than effect by effect.
  /// </summary>
  public class FilterList : EffectList<Filter, PelbeTro.Video.Core.TimelineFilterList, PelbeTro.Video.Core.TimelineFilter >
  {
    public FilterList( TimelineObject parent ) : base( parent ) {
    }

    /// <summary>
    /// Unboxing throws if container is null or is not a boxed int. The filters span the parent's
    /// full Start to Stop range, whatever the list holds.
    /// </summary>
    public override bool AddToTimeline(PelbeTro.Video.Core.VideoTimeline timeline, object container) {
      int index = ( int ) container;
      timeline.InsertFilters( index, Parent.Start, Parent.Stop, TimelineList );
      return true;
    }
  }

	public class AudioEffect : Effect
  {
    /// <summary>
    /// Returns false without touching the timeline when muted. The insert span runs from the
    /// parent's Start for this effect's Duration, while the effect's own Start and Stop travel
    /// inside the TimelineAudioEffect object.
    /// </summary>
    public override bool AddToTimeline(PelbeTro.Video.Core.VideoTimeline timeline, object container) {
      if ( Muted )
        return false;

      timeline.InsertAudioEffect( ( int ) container, Parent.Start, Parent.Start + Duration, new PelbeTro.Video.Core.TimelineAudioEffect() {
                                                                             Start = Start,
                                                                             Stop = Stop,
                                                                             ID = ID,
                                                                             Index = Index,
                                                                             Parameters = Params
                                                                           } );

      return true;
    }

    protected override string GetName() {
      return PelbeTro.Video.Core.TimelineAudioEffect.GetNameFromID(ID);
    }

    /// <summary>
    /// Only another AudioEffect can be dropped onto an audio effect.
    /// </summary>
    public override bool AcceptsChild( TimelineObject child ) {
      return child is AudioEffect;
    }

    /// <summary>
    /// Audio effects always report that they cannot be configured.
    /// </summary>
    internal override bool IsConfigurable {
      get {
        return false;
      }
    }
	}

  public class AudioEffectList : EffectList<AudioEffect, PelbeTro.Video.Core.TimelineAudioEffectList, PelbeTro.Video.Core.TimelineAudioEffect>
  {
    public AudioEffectList( TimelineObject parent ) : base( parent ) {
    }

    /// <summary>
    /// Iterates over a ToList snapshot and ignores each effect's result, so it returns true even
    /// when every effect is muted and skipped.
    /// </summary>
    public override bool AddToTimeline(PelbeTro.Video.Core.VideoTimeline timeline, object container) {
      this.ToList().ForEach( effect => effect.AddToTimeline( timeline, container ) );
      return true;
    }
  }

  /// <summary>
  /// Chroma key settings stored as dependency properties, so they can be bound, with defaults of
  /// green, similarity 20 and disabled; ToEffect turns them into a video effect.
  /// </summary>
  public class ChromaKey : DependencyObject
  {
    public static readonly DependencyProperty KeyColorProperty = DependencyProperty.Register( "KeyColor", typeof( System.Windows.Media.Color ), typeof( ChromaKey ), new PropertyMetadata( System.Windows.Media.Colors.Green ) );
    public static readonly DependencyProperty SimilarityProperty = DependencyProperty.Register( "Similarity", typeof( byte ), typeof( ChromaKey ), new PropertyMetadata( ( byte ) 20 ) );
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register( "IsEnabled", typeof( bool ), typeof( ChromaKey ), new PropertyMetadata( false ) );

    /// <summary>
    /// Excluded from XML; the color is persisted through XmlKeyColor as a string instead.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public System.Windows.Media.Color KeyColor {
      get {
        return ( System.Windows.Media.Color ) GetValue( KeyColorProperty );
      }
      set {
        SetValue( KeyColorProperty, value );
      }
    }

    /// <summary>
    /// Serialized as the "Key" attribute using the WPF ColorConverter string form, for example
    /// "#FF008000" for the default green.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute( "Key" )]
    public string XmlKeyColor {
      get {
        System.Windows.Media.ColorConverter converter = new System.Windows.Media.ColorConverter();
        return converter.ConvertToString( KeyColor );
      }
      // A string that cannot be parsed is swallowed, so KeyColor keeps its previous value rather
      // than the load failing.
      set {
        System.Windows.Media.ColorConverter converter = new System.Windows.Media.ColorConverter();
        try {
           KeyColor = ( System.Windows.Media.Color ) System.Windows.Media.ColorConverter.ConvertFromString( value );
        } catch( Exception ) {
        }
      }
    }

    [System.Xml.Serialization.XmlAttribute]
    public byte Similarity {
      get {
        return ( byte ) GetValue( SimilarityProperty );
      }
      set {
        SetValue( SimilarityProperty, value );
      }
    }

    /// <summary>
    /// Not serialized and not read by ToEffect, so it never reaches the effect parameters.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool IsEnabled {
      get {
        return ( bool ) GetValue( IsEnabledProperty );
      }
      set {
        SetValue( IsEnabledProperty, value );
      }
    }

    /// <summary>
    /// Packs R into the low byte, G into the next and B into the third, dropping alpha; for example
    /// R=0, G=128, B=0 gives 128 &lt;&lt; 8 = 32768.
    /// </summary>
    private static int ColorToInt( System.Windows.Media.Color clr ) {
      return clr.R | ( clr.G << 8 ) | ( clr.B << 16 );
    }

    /// <summary>
    /// Builds an effect spanning the whole parent clip, from 0 to parent.Duration. Its parameters
    /// are positional: the packed key color first, then the similarity.
    /// </summary>
    public VideoEffect ToEffect( VideoClip parent ) {
      VideoEffect effect = new VideoEffect();

      effect.Parent = parent;
      effect.Start = 0;
      effect.Stop = parent.Duration;
      effect.ID = 15;
      effect.Params = new PelbeTro.Video.Core.EffectParameters();
      effect.Params.Add( ColorToInt( KeyColor ) );
      effect.Params.Add( Similarity );

      return effect;
    }
  }

  /// <summary>
  /// Audio clip with a volume envelope and a lazily created list of audio effects. Its
  /// HasAudioEffects dependency property is kept in step with that list through a CollectionChanged
  /// handler.
  /// </summary>
  public class Audio : Clip
  {
    AudioEffectList _effects;
    PelbeTro.Video.Core.AudioVolume _volume = new PelbeTro.Video.Core.AudioVolume( 1.0 );

    public static readonly DependencyProperty HasAudioEffectsProperty = DependencyProperty.Register("HasAudioEffects", typeof(bool), typeof(Audio));
    public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register( "Volume", typeof( PelbeTro.Video.Core.AudioVolume ), typeof( Audio ) );
    public static readonly DependencyProperty StartVolumeProperty = DependencyProperty.Register("StartVolume", typeof(PelbeTro.Video.Core.Value), typeof(Audio));
    public static readonly DependencyProperty StopVolumeProperty = DependencyProperty.Register("StopVolume", typeof(PelbeTro.Video.Core.Value), typeof(Audio));
    public static readonly DependencyProperty ClipToDurationProperty = DependencyProperty.Register( "ClipToDuration", typeof( bool ), typeof( Audio ), new PropertyMetadata( false ) );

    /// <summary>
    /// Reading Effects here creates the list, so the handler is attached before any effect can be
    /// added. Both default volume points are 1.0; the start uses linear interpolation and the stop
    /// uses none.
    /// </summary>
    public Audio() : base( Clip.ClipSrcType.Audio ) {
      Effects.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler( Effects_CollectionChanged );
      StartVolume = new PelbeTro.Video.Core.Value( 0, 1.0, PelbeTro.Video.Core.InterpolationModeEnum.Linear );
      StopVolume = new PelbeTro.Video.Core.Value(0, 1.0, PelbeTro.Video.Core.InterpolationModeEnum.None);
      Volume = new PelbeTro.Video.Core.AudioVolume();
      HasConfiguration = true;
      ClipToDuration = false;
    }

    public PelbeTro.Video.Core.AudioVolume Volume {
      get {
        return ( PelbeTro.Video.Core.AudioVolume ) GetValue( VolumeProperty );
      }
      set {
        SetValue( VolumeProperty, value );
      }
    }

    public PelbeTro.Video.Core.Value StartVolume
    {
    get
    {
    return (PelbeTro.Video.Core.Value)GetValue(StartVolumeProperty);
    }
    set
    {
    SetValue(StartVolumeProperty, value);
    }
    }

    public PelbeTro.Video.Core.Value StopVolume
    {
    get
    {
    return (PelbeTro.Video.Core.Value)GetValue(StopVolumeProperty);
    }
    set
    {
    SetValue(StopVolumeProperty, value);
    }
    }

    [System.Xml.Serialization.XmlAttribute("ClipToDuration")]
    public bool ClipToDuration {
      get {
        return ( bool ) GetValue( ClipToDurationProperty );
      }
      set {
        SetValue( ClipToDurationProperty, value );
      }
    }

    /// <summary>
    /// Created on first read with this clip as parent; the property has no setter, so every effect
    /// goes into this single instance.
    /// </summary>
    [System.Xml.Serialization.XmlArray( "Effects" )]
    [System.Xml.Serialization.XmlArrayItem("Effect")]
    public AudioEffectList Effects {
      get {
        if ( _effects == null )
          _effects = new AudioEffectList( this );

        return _effects;
      }
    }

    /// <summary>
    /// The getter computes the value from Effects.Count; the private setter only pushes it into the
    /// dependency property so that bindings get notified.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool HasAudioEffects
    {
      get
      {
			return Effects.Count > 0;
      }
      private set
      {
        SetValue(HasAudioEffectsProperty, value);
      }
    }

    /// <summary>
    /// Uses the cached media length for SourcePath when the cache has an entry, and otherwise falls
    /// back to the base limit.
    /// </summary>
    public override double MaximumDuration {
      get {
        CachedItem item = MediaCache.Cache[ SourcePath ];
        if ( item != null )
          return item.Duration;
        else
          return base.MaximumDuration;
      }
    }

    /// <summary>
    /// The latest end allowed by the unused media after MediaStart; for example, Start 5, media
    /// length 30 and MediaStart 10 give 25.
    /// </summary>
    public override double MaximumStop {
      get {
        return Start + MaximumDuration - MediaStart;
      }
    }

    /// <summary>
    /// Clamped at 0; for example, Stop 20 with media length 30 gives max(0, -10) = 0.
    /// </summary>
    public override double MinimumStart {
      get {
        return Math.Max( 0, Stop - MaximumDuration );
      }
    }

    public override bool AcceptsChild(TimelineObject child) {
      return child is AudioEffect;
    }
    /// <summary>
    /// Registers the child with the base class first, then adds it to Effects only if it is an
    /// audio effect.
    /// </summary>
    public override void AddChild( TimelineObject child ) {
      base.AddChild( child );

      if ( child is AudioEffect )
        Effects.Add( child as AudioEffect );
    }
    public override void AddChild( TimelineObject child, int index ) {
      base.AddChild( child );

      if ( child is AudioEffect )
        Effects.Insert( index, child as AudioEffect );
    }
    /// <summary>
    /// Only audio effects are removed, and only from Effects; any other child is ignored.
    /// </summary>
    public override void RemoveChild( TimelineObject child ) {
      if ( child is AudioEffect )
        Effects.Remove( child as AudioEffect );
    }
    /// <summary>
    /// Returns false when no track index is given or the clip is muted.
    /// </summary>
    public override bool AddToTimeline(PelbeTro.Video.Core.VideoTimeline timeline, object container) {
      if ( container == null || Muted )
        return false;

      int index = ( int ) container;

      // Builds a new envelope rather than passing Volume through. It starts with a point at time 0
      // holding StartVolume, takes the Volume points that lie strictly inside (0, Duration) in
      // their existing order, and ends with a point at Duration holding StopVolume. For example,
      // with Duration 10 and Volume points at 0, 4 and 12, only the point at 4 is kept, giving
      // points at 0, 4 and 10.
      PelbeTro.Video.Core.AudioVolume vol = new PelbeTro.Video.Core.AudioVolume();
      vol.Values.Add( new PelbeTro.Video.Core.Value( 0, StartVolume.Val, PelbeTro.Video.Core.InterpolationModeEnum.Linear ) );
      Volume.Values.Where( v => v.Time > 0 && v.Time < Duration ).ToList().ForEach( v => vol.Values.Add( v ) );
      vol.Values.Add( new PelbeTro.Video.Core.Value( Duration, StopVolume.Val, PelbeTro.Video.Core.InterpolationModeEnum.None ) );
      PelbeTro.Video.Core.TimelineAudioSource timelineSource = new PelbeTro.Video.Core.TimelineAudioSource() {
        Path = SourcePath, MediaStart = MediaStart, Volume = vol
      };
      // The source goes in first, and the effects are then added on the same track index.
      timeline.InsertAudioSource( index, Start, Stop, timelineSource );
      Effects.AddToTimeline(timeline, index);
      return true;
    }

    protected override void SetStop(double value) {
      base.SetStop( value );
    }

    /// <summary>
    /// Under a Video parent, Start, Stop, MediaStart and SourcePath report themselves as
    /// unspecified because they come from the parent. Without a parent, or under any other parent,
    /// the base rule applies.
    /// </summary>
    protected override bool IsStartSpecified() {
      return Parent == null || !( Parent is Video ) ? base.IsStartSpecified() : false;
    }

    protected override bool IsStopSpecified() {
      return Parent == null || !( Parent is Video ) ? base.IsStopSpecified() : false;
    }

    protected override bool IsMediaStartSpecified() {
      return Parent == null || !( Parent is Video ) ? base.IsMediaStartSpecified() : false;
    }

    protected override bool IsSourcePathSpecified() {
      return Parent == null || !( Parent is Video ) ? base.IsSourcePathSpecified() : false;
    }

    /// <summary>
    /// Copies only ClipToDuration, and only from another Audio; any other source is ignored.
    /// </summary>
    public override void CopyFrom( TimelineObject src ) {
      if ( !( src is Audio ) )
        return;

      this.ClipToDuration = ( src as Audio ).ClipToDuration;
    }

    /// <summary>
    /// Sets the parent, then binds Start, Stop and MediaStart one-way to the parent's matching
    /// properties. Changes on the parent flow into this clip, and, as with any WPF binding, setting
    /// one of these properties locally replaces its binding.
    /// </summary>
    internal void AttachToVideoParent( Video parent ) {
      Parent = parent;

      Binding bindingStart = new Binding() { Source = Parent, Mode = BindingMode.OneWay };
      bindingStart.Path = new PropertyPath( "Start" );
      BindingOperations.SetBinding( this, TimelineObject.StartProperty, bindingStart );

      Binding bindingStop = new Binding() { Source = Parent, Mode = BindingMode.OneWay };
      bindingStop.Path = new PropertyPath( "Stop" );
      BindingOperations.SetBinding( this, TimelineObject.StopProperty, bindingStop );

      Binding bindingMediaStart = new Binding() { Source = Parent, Mode = BindingMode.OneWay };
      bindingMediaStart.Path = new PropertyPath( "MediaStart" );
      BindingOperations.SetBinding( this, Clip.MediaStartProperty, bindingMediaStart );
    }

    /// <summary>
    /// Keeps the HasAudioEffects dependency property in step with every add or remove on Effects.
    /// </summary>
    void Effects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
		HasAudioEffects = (Effects.Count > 0);
    }
  }

  /// <summary>
  /// Catalog of available content, serialized from XML as groups for menus, export profiles,
  /// transitions, compositions and effects. Each typed list property flattens its group list
  /// through GetContentObjects.
  /// </summary>
  public class Content
  {
    /// <summary>
    /// Lookup from content hash to catalog entry, filled on the first GetContentObject call and
    /// never rebuilt afterwards.
    /// </summary>
    System.Collections.Hashtable _allContent;
    public static string ScenesFolderPath;

    [System.Xml.Serialization.XmlArrayItem( ElementName="Template", Type=typeof( MenuTemplateContentObject ) )]
    [System.Xml.Serialization.XmlArray( "MenuTemplates" )]
    public List<MenuTemplateContentObject> Menus { get; set; }
    /// <summary>
    /// Returns a new list on each read holding only the menus whose CheckContent passes; it is
    /// empty when Menus is null.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public List<MenuTemplateContentObject> MenuTemplates {
      get {
        List<MenuTemplateContentObject> templates = new List<MenuTemplateContentObject>();
        if ( Menus != null ) {
          templates.AddRange( Menus.Where( menu => menu.CheckContent() ) );
        }

        return templates;
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "MpegProfiles" )]
    public ContentGroupList MpegProfileGroups { get; set; }
    /// <summary>
    /// Like the other typed lists below, it needs its group list to be set. The AvailableContent
    /// fallback sets every group list.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public List<MpegProfileContentObject> MpegProfiles {
      get {
        return MpegProfileGroups.GetContentObjects<MpegProfileContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "Mp4Profiles" )]
    public ContentGroupList Mp4ProfileGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<Mp4ProfileContentObject> Mp4Profiles {
      get {
        return Mp4ProfileGroups.GetContentObjects<Mp4ProfileContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "FlvProfiles" )]
    public ContentGroupList FlvProfileGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<FlvProfileContentObject> FlvProfiles {
      get {
        return FlvProfileGroups.GetContentObjects<FlvProfileContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "DivxProfiles" )]
    public ContentGroupList DivxProfileGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<DivxProfileContentObject> DivxProfiles {
      get {
        return DivxProfileGroups.GetContentObjects<DivxProfileContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "AviProfiles" )]
    public ContentGroupList AviProfileGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<AviProfileContentObject> AviProfiles {
      get {
        return AviProfileGroups.GetContentObjects<AviProfileContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "WmvProfiles" )]
    public ContentGroupList WmvProfileGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<WmvProfileContentObject> WmvProfiles {
      get {
        return WmvProfileGroups.GetContentObjects<WmvProfileContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "WebProfiles" )]
    public ContentGroupList WebProfileGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<WmvProfileContentObject> WebProfiles {
      get {
        return WebProfileGroups.GetContentObjects<WmvProfileContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "Transitions" )]
    public ContentGroupList TransitionGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<TransitionContentObject> Transitions {
      get {
        return TransitionGroups.GetContentObjects<TransitionContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "Compositions" )]
    public ContentGroupList CompositionGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<AnimContentObject> Compositions {
      get {
        return CompositionGroups.GetContentObjects<AnimContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "VideoEffects" )]
    public ContentGroupList VideoEffectGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<VideoEffectContentObject> VideoEffects {
      get {
        return VideoEffectGroups.GetContentObjects<VideoEffectContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "Filters" )]
    public ContentGroupList FilterGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<FilterContentObject> Filters {
      get {
        return FilterGroups.GetContentObjects<FilterContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "TextEffects" )]
    public ContentGroupList TextEffectGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<TextEffectContentObject> TextEffects {
      get {
        return TextEffectGroups.GetContentObjects<TextEffectContentObject>();
      }
    }

    [System.Xml.Serialization.XmlArrayItem("Group")]
    [System.Xml.Serialization.XmlArray( "AudioEffects" )]
    public ContentGroupList AudioEffectGroups { get; set; }
    [System.Xml.Serialization.XmlIgnore]
    public List<AudioEffectContentObject> AudioEffects {
      get {
        return AudioEffectGroups.GetContentObjects<AudioEffectContentObject>();
      }
    }

    /// <summary>
    /// Finds the catalog entry whose hash matches the given timeline object. It returns null for an
    /// unsupported object type or for an unknown hash, since the Hashtable indexer yields null for
    /// a missing key.
    /// </summary>
    public ContentObject GetContentObject( TimelineObject obj ) {
      // pick up un-initialized content
      if (_allContent == null)
      {
		  // The summed count is only the table's starting capacity.
		  int sz = Transitions.Count + TextEffects.Count + VideoEffects.Count + Filters.Count + AudioEffects.Count;
		  _allContent = new System.Collections.Hashtable(sz);
		  // Hashtable.Add throws on a duplicate key; each failure is caught and traced per entry,
		  // so the first entry with a given hash wins and the others are skipped.
		  Transitions.ForEach(transition => {try { _allContent.Add(Transition.GetHash(transition.Content as PelbeTro.Video.Core.TimelineTransition), transition);}catch (Exception) {System.Diagnostics.Trace.WriteLine("Failed to add transition to description table :" + transition.Description);}});
		  TextEffects.ForEach(effect => { try { _allContent.Add(TextEffect.GetHash(effect.Content as PelbeTro.Video.Core.TimelineTextEffect), effect); } catch (Exception) { System.Diagnostics.Trace.WriteLine("Failed to add text effect to description table :" + effect.Description); } });
		  VideoEffects.ForEach(effect => { try { _allContent.Add(Effect.GetHash(effect.Content as Effect), effect); } catch (Exception) { System.Diagnostics.Trace.WriteLine("Failed to add video effect to description table :" + effect.Description); } });
		  Filters.ForEach(filter => { try { _allContent.Add(Effect.GetHash(filter.Content as Effect), filter); } catch (Exception) { System.Diagnostics.Trace.WriteLine("Failed to add filter to description table :" + filter.Description); } });
		  AudioEffects.ForEach(effect => { try { _allContent.Add(Effect.GetHash(effect.Content as Effect), effect); } catch (Exception) { System.Diagnostics.Trace.WriteLine("Failed to add audio effect to description table :" + effect.Description); } });
      }

      String hash = null;
      
      // Transitions hash their Info and text effects their Params, while video effects, filters
      // and audio effects all use the shared Effect hash, so all three share one key space.
      if ( obj is Transition )
        hash = Transition.GetHash( ( obj as Transition ).Info );
      else
      if ( obj is TextEffect )
        hash = TextEffect.GetHash( ( obj as TextEffect ).Params );
      else
      if ((obj is VideoEffect) || (obj is Filter) || (obj is AudioEffect))
        hash = Effect.GetHash( obj as Effect );

      if (hash != null)
	  return _allContent[hash] as ContentObject;

      return null;
    }

    /// <summary>
    /// Returns an empty string rather than null when no catalog entry matches.
    /// </summary>
    public string GetDescription( TimelineObject obj ) {
      ContentObject contentObj = GetContentObject( obj );
      if ( contentObj != null )
        return contentObj.Description;

      return "";
    }

    private static Content _content = null;
    /// <summary>
    /// Read only while the content loads, so it has to be set before the first access to
    /// AvailableContent.
    /// </summary>
    public static bool AdvancedEffects = true;

    /// <summary>
    /// Loads the catalog once, on first access, from Project.ContentFile and caches it for later
    /// reads.
    /// </summary>
    public static Content AvailableContent {
      get {
        if ( _content == null ) {
          string contentPath = Project.ContentFile;
          try {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer( typeof( Content ) );
            using ( System.Xml.XmlReader reader = System.Xml.XmlReader.Create( contentPath ) ) {
              try {
                _content = serializer.Deserialize( reader ) as Content;
              }
              catch ( InvalidOperationException except ) {
                System.Diagnostics.Trace.WriteLine( "Failed to load content " + contentPath + " : " + except.Message );
              }
            }

            // With advanced effects off, removes every filter and video effect whose content is an
            // Effect that is really configurable. The matches are first copied into a list so the
            // group is not changed while the Where query still enumerates it.
            if ( !AdvancedEffects ) {
              foreach ( ContentGroup group in _content.FilterGroups ) {
                List<ContentObject> configurableObjects = group.Objects.Where( contentObject => contentObject.Content is Effect && ((Effect)contentObject.Content).IsReallyConfigurable ).ToList();
                for ( int i = 0; i < configurableObjects.Count; i++ )
                  group.Objects.Remove( configurableObjects[ i ] );
              }

              foreach ( ContentGroup group in _content.VideoEffectGroups ) {
                List<ContentObject> configurableObjects = group.Objects.Where( contentObject => contentObject.Content is Effect && ((Effect)contentObject.Content).IsReallyConfigurable ).ToList();
                for ( int i = 0; i < configurableObjects.Count; i++ )
                  group.Objects.Remove( configurableObjects[ i ] );
              }
            }
          }
          catch ( Exception except ) {
            System.Diagnostics.Trace.WriteLine( "Failed to load content " + contentPath + " : " + except.Message );
          }
        }

        // Whenever loading did not yield a catalog, an empty one is built with every group list
        // and the menu list set, so the typed list getters can run on it.
        if ( _content == null ) {
          _content = new Content();
          _content.TransitionGroups = new ContentGroupList();
          _content.CompositionGroups = new ContentGroupList();
          _content.VideoEffectGroups = new ContentGroupList();
          _content.FilterGroups = new ContentGroupList();
          _content.TextEffectGroups = new ContentGroupList();
          _content.AudioEffectGroups = new ContentGroupList();
          _content.Menus = new List<MenuTemplateContentObject>();
          _content.MpegProfileGroups = new ContentGroupList();
          _content.WmvProfileGroups = new ContentGroupList();
          _content.WebProfileGroups = new ContentGroupList();
          _content.AviProfileGroups = new ContentGroupList();
          _content.FlvProfileGroups = new ContentGroupList();
          _content.Mp4ProfileGroups = new ContentGroupList();
          _content.DivxProfileGroups = new ContentGroupList();
        }

        return _content;
      }
    }
  }
}
