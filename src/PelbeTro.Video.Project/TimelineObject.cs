/*
 * Defines the abstract base for items placed on a video timeline, keeping their start, stop,
 * duration and flags as WPF dependency properties so they can be bound, and as XML attributes so
 * XmlSerializer can save them. Start and Stop pass through virtual get/set hooks, and each change
 * runs one shared callback that refreshes the stored Duration and raises PropertyChanged. The
 * Specified properties decide which attributes are written, and Clone depends on that by
 * round-tripping the object through XML, then copying Parent and Name by hand. Subclasses decide
 * which parents and children they accept and how they attach to a VideoTimeline, while the base
 * AddChild only fits a child's times inside this object's duration.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

using PelbeTro.Video.Core;
using PelbeTro.Video.Utilities;

#endregion

namespace PelbeTro.Video.Project
{
/// <summary>
/// Lets XmlSerializer read and write TimelineTrack instances wherever a TimelineObject is declared.
/// </summary>
[XmlInclude(typeof(TimelineTrack))]
public abstract class TimelineObject
  : DependencyObject, ICloneable, IGetTimelineObject, INotifyPropertyChanged {
  /// <summary>
  /// Smallest gap kept between Start and Stop by the MaximumStart and MinimumStop bounds below.
  /// </summary>
  public const double MinimumDuration = 0.02;

  #region ITimelineObject
  public enum TimelineObjectType {
    Track,
    Source,
    Transition,
    Effect,
    Text,
    Title
  }

  [XmlIgnore]
  public TimelineObjectType TimelineType {
    get { return (TimelineObjectType)GetValue(ObjectTypeProperty); }
    // The setter writes both the field and the dependency property, while the getter reads only
    // the dependency property, registered as "ObjectType" with Track as default.
    set { _type = value; SetValue(ObjectTypeProperty, value); }
  }
  TimelineObjectType _type;
  #endregion
  #region IObjectWithParent
  [XmlIgnore]
  public TimelineObject  Parent { get { return _parent; } set { _parent = value; } }
  TimelineObject         _parent;
  #endregion
  #region Static Members
  /// <summary>
  /// Static, so one queue is shared by every instance.
  /// </summary>
  internal static CalloutQueue _calloutQueue = new CalloutQueue();
  #endregion

  #region Construction
  public TimelineObject() {
  }

  public abstract Boolean AcceptsParent(TimelineObject parent);

  public abstract Boolean AcceptsChild(TimelineObject child);

  public abstract Boolean AddToTimeline(VideoTimeline timeline, 
                                        Object container);
  #endregion

  #region Dependency Properties

  public static readonly DependencyProperty ObjectTypeProperty =
    DependencyProperty.Register(
        "ObjectType",
      typeof(TimelineObjectType),
        typeof(TimelineObject),
      new PropertyMetadata(TimelineObjectType.Track)
    );

  /// <summary>
  /// Start and Stop share OnStartStopChangedCallback, which tells them apart by the registered
  /// name, so "Start" must keep this exact spelling.
  /// </summary>
  public static readonly DependencyProperty StartProperty =
    DependencyProperty.Register(
      "Start",
      typeof(double),
      typeof(TimelineObject),
      new FrameworkPropertyMetadata(0.0, OnStartStopChangedCallback)
    );

  public static readonly DependencyProperty StopProperty =
    DependencyProperty.Register(
      "Stop",
      typeof(double),
      typeof(TimelineObject),
      new FrameworkPropertyMetadata(0.0, OnStartStopChangedCallback)
    );

  /// <summary>
  /// Holds whatever the Duration setter last wrote; the Duration getter ignores it and computes
  /// from Start and Stop.
  /// </summary>
  public static readonly DependencyProperty DurationProperty =
    DependencyProperty.Register(
      "Duration",
      typeof(double),
      typeof(TimelineObject),
      new PropertyMetadata(0.0)
    );

  public static readonly DependencyProperty MutedProperty =
    DependencyProperty.Register(
      "Muted",
      typeof(bool),
      typeof(TimelineObject),
      new PropertyMetadata(false)
    );

  public static readonly DependencyProperty LockedProperty =
    DependencyProperty.Register(
      "Locked",
      typeof(bool),
      typeof(TimelineObject),
      new PropertyMetadata(false)
    );

  public static readonly DependencyProperty SelectedProperty =
    DependencyProperty.Register(
      "Selected",
      typeof(bool),
      typeof(TimelineObject),
      new FrameworkPropertyMetadata(false,
        delegate(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
        })
    );

  public static readonly DependencyProperty NameProperty =
    DependencyProperty.Register(
      "Name",
      typeof(string),
      typeof(TimelineObject),
      new PropertyMetadata("")
    );

  public static readonly DependencyProperty HasConfigurationProperty =
    DependencyProperty.Register(
      "HasConfiguration",
      typeof(bool),
      typeof(TimelineObject),
      new PropertyMetadata(true)
    );

  #endregion
  #region Serializable properties (Start, Stop, Muted)

  [XmlAttribute("Start")]
  public double Start {
    get { return GetStart(); }
    set { SetStart(value); }
  }
  /// <summary>
  /// XmlSerializer checks this to decide whether to write Start; the base IsStartSpecified returns
  /// true, and a subclass can override it to drop the attribute.
  /// </summary>
  [XmlIgnore] 
  public bool  StartSpecified { get { return IsStartSpecified(); } }

  [XmlAttribute("Stop")]
  public double Stop {
    get { return GetStop(); }
    set { SetStop(value); }
  }
  [XmlIgnore]
  public bool StopSpecified { get { return IsStopSpecified(); } }

  //---------------------------------------------------------------------------
  [XmlIgnore]
  public virtual double Duration {
    // Example: Start 2 and Stop 5 give 3; a Stop below Start gives 0 instead of a negative span.
    get {  return Math.Max(Stop - Start, 0.0); }
    // Only stores into DurationProperty; it moves neither Start nor Stop, so the getter's result
    // is unchanged.
    set { SetValue(DurationProperty, value); }
  }

  [XmlIgnore]
  public object ObjectControl { get; set; }

  private static void OnStartStopChangedCallback(DependencyObject obj,
    DependencyPropertyChangedEventArgs args)
  {
    TimelineObject it = obj as TimelineObject;

    if (it != null)
    {
      // Rebuilds the duration from before this change: Stop minus old Start when Start changed,
      // else old Stop minus Start. Example: Start 2, Stop 10, Start set to 4 gives delta 8 against
      // a new Duration of 6.
      double delta = (args.Property.Name.CompareTo("Start") == 0)
        ? it.Stop - (double)args.OldValue
        : (double)args.OldValue - it.Start;
      if (delta != it.Duration)
      {
        // Writes the newly computed Duration through the virtual setter so DurationProperty
        // follows Start and Stop.
        it.Duration = it.Duration;
      }
      // Raised under the changed property's registered name, "Start" or "Stop".
      if (it._propertyChanged != null)
        it._propertyChanged(it,
          new PropertyChangedEventArgs(args.Property.Name));
    }
  }
  //---------------------------------------------------------------------------
  [XmlAttribute("Muted")]
  public bool Muted {
    get { return (bool)GetValue(MutedProperty); }
    set { SetValue(MutedProperty, value); }
  }
  /// <summary>
  /// Muted is written only when true; a missing attribute reads back as the default false. Locked
  /// below works the same way.
  /// </summary>
  [XmlIgnore]
  public bool  MutedSpecified { get { return Muted;} }

  [XmlAttribute("Locked")]
  public bool Locked {
    get { return (bool)GetValue(LockedProperty); }
    set { SetValue(LockedProperty, value); }
  }
  [XmlIgnore]
  public bool  LockedSpecified { get { return Locked; } }

  [XmlIgnore]
  public bool Selected {
    get { return (bool)GetValue(SelectedProperty); }
    set { SetValue(SelectedProperty, value); }
  }

  [XmlAttribute]
  public string Name {
    get { return (string)GetValue(NameProperty); }
    set {
      SetValue(NameProperty, value);
      // DisplayName is derived from Name, so listeners are told under that name; no "Name"
      // notification is raised here.
      if (_propertyChanged != null)
        _propertyChanged(this, new PropertyChangedEventArgs("DisplayName"));
    }
  }

  [XmlIgnore]
  public virtual string DisplayName {
    get { return Name; }
  }

  /// <summary>
  /// The base IsNameSpecified returns false, so Name is not written unless a subclass overrides it,
  /// which is why Clone copies Name by hand.
  /// </summary>
  [XmlIgnore]
  public bool NameSpecified { get { return IsNameSpecified(); } }

  [XmlIgnore]
  public bool HasConfiguration {
    get { return (bool)GetValue(HasConfigurationProperty); }
    set { SetValue(HasConfigurationProperty, value); }
  }

  [XmlIgnore]
  public virtual double MinimumStart { get { return 0; } }

  /// <summary>
  /// Example: with Start 5 and Stop 12, MaximumStart is 11.98, MinimumStop 5.02 and MaximumStop
  /// 3605.
  /// </summary>
  public virtual double MaximumStart { get { return Stop - MinimumDuration; } }

  [XmlIgnore]
  public virtual double MaximumStop  { get { return Start + MaximumDuration; } }

  [XmlIgnore]
  public virtual double MinimumStop  { get { return Start + MinimumDuration; } }

  [XmlIgnore]
  public virtual double MaximumDuration { get {  return 3600; } }

  /// <summary>True only if newly created and no default duration</summary>
  [XmlIgnore]
  public bool ShowConfigOnCreate { get; set; }

  [XmlIgnore]
  public TimelineObject ConfigShadow { get; set; }
  #endregion

  #region Serialization helpers
  protected virtual bool IsNameSpecified() { return false; }

  /// <summary>
  /// The Start and Stop properties route through these virtual hooks, so a subclass can change
  /// where the values are kept while the XML attribute names stay the same.
  /// </summary>
  protected virtual double GetStart() { return (double)GetValue(StartProperty); }
  protected virtual void   SetStart(double value) { SetValue(StartProperty, value); }
  protected virtual bool   IsStartSpecified() { return true; }

  protected virtual double GetStop () { return (double)GetValue(StopProperty); }
  protected virtual void   SetStop(double value) { SetValue(StopProperty, value); }
  protected virtual bool   IsStopSpecified() { return true; }

  protected virtual bool GetMuted() { return (bool)GetValue(MutedProperty); }
  protected virtual void SetMuted(bool value) { SetValue(MutedProperty, value); }
  #endregion
  #region INotifyPropertyChanged implementation
  /// <summary>
  /// Backing delegate invoked directly by the static start/stop callback and the Name setter; it is
  /// null with no subscribers, hence their null checks.
  /// </summary>
  private PropertyChangedEventHandler _propertyChanged;
  public event PropertyChangedEventHandler PropertyChanged {
    add    { _propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(_propertyChanged, value); }
    remove { _propertyChanged = (PropertyChangedEventHandler)Delegate.Remove (_propertyChanged, value); }
  }
  #endregion

  #region Methods

  #region Cloning implementation (ICloneable)
  Object ICloneable.Clone() { return Clone(); }
  /// <summary>
  /// Copies by serializing this object with an XmlSerializer for its runtime type into a string and
  /// deserializing that string, so only serialized properties carry over; exceptions in this step
  /// are discarded.
  /// </summary>
  public virtual TimelineObject Clone() {
    TimelineObject result = null;
    try {
      var xs = new System.Xml.Serialization.XmlSerializer(GetType());
      var sb = new StringBuilder();
      using (System.IO.StringWriter  sw = new StringWriter(sb))    { xs.Serialize(sw, this); }
      using (System.IO.StringReader  sr = new StringReader(sb.ToString())) {
        result = xs.Deserialize(sr) as TimelineObject;
      }
    } catch (Exception) { }
    // Parent is XmlIgnore and Name is skipped by default, so neither survives the round trip;
    // other ignored values such as Selected, HasConfiguration and ObjectControl are left as the
    // clone's constructor sets them.
    result.Parent = Parent;
    result.Name   = Name;
    return result;
  }
  #endregion

  #region  manage child objects
  /// <summary>
  /// Only adjusts the child's times to fit within this object's Duration; it neither stores the
  /// child nor sets its Parent.
  /// </summary>
  public virtual void AddChild   (TimelineObject child) {
    // A child with no length is stretched to cover this whole object, from 0 to Duration.
    if (child.Duration == 0) { 
      child.Start = 0;
      child.Stop  = Duration;
    } 
    // A child starting past the end is slid left so it ends at Duration, keeping its length but
    // not below 0. Example: Duration 10, child 12 to 15 gives delta 5, so the child becomes 7 to
    // 10.
    if (child.Start > Duration) {
      var delta = child.Stop - Duration;
      var dur   = child.Duration;
      child.Start = Math.Max(0, child.Start - delta);
      child.Stop  = child.Start + dur;
    }
    // Trims whatever still runs past the end. Example: Duration 10, child 8 to 14 becomes 8 to 10;
    // a child 12 to 25 first moves to 0 to 13, then ends at 10.
    if (child.Stop > Duration) { child.Stop = Duration; }
  }
  public virtual  void AddChild  (TimelineObject child, Int32 index) { }
  public virtual   void AddChildren(List<TimelineObject> children) {
    children.ForEach( child => { AddChild(child); });
  }
  public virtual   void AddChildren (List<TimelineObject> children, Int32 index) {
    // Each child gets the next position in turn; the base AddChild with an index does nothing, so
    // only subclass overrides have an effect.
    children.ForEach( child => { AddChild(child, index++); });
  }
  //---------------------------------------------------------------------------
  public virtual  void RemoveChild  (TimelineObject child) { }
  public virtual   void RemoveChildren(List<TimelineObject> children) {
    children.ForEach( child => { RemoveChild(child); });
  }
  public virtual void RemoveChildAndShift(TimelineObject child) {
    // The base treats remove-and-shift as a plain remove.
    RemoveChild(child); }
  public virtual   void RemoveChildrenAndShift(List<TimelineObject> children) {
    children.ForEach( child => { RemoveChildAndShift(child); });
  }

  #endregion

  /// <summary>
  /// Moves the whole span so Start equals value, keeping its length. Example: Start 2, Stop 5,
  /// value 7 shifts by 5 to 7 to 12.
  /// </summary>
  public virtual void ModifyStart(double value) { ShiftBy(value - Start); }

  /// <summary>
  /// Start moves before Stop, so shifting right past Stop briefly gives Duration 0, and the change
  /// callback fires once for each.
  /// </summary>
  public virtual void ShiftBy(double value) { Start += value; Stop += value; }

  public virtual bool IsAtTime(double time, TimeSearchFlags flags) {
    switch (flags) {
      // Half-open range: with Start 2 and Stop 5, time 5 is not inside.
      case TimeSearchFlags.Bounding:  return (time >= Start) && (time <  Stop);
      // Exact double equality, so a time differing only by rounding does not match.
      case TimeSearchFlags.ExactlyAt: return  time == Start;
      case TimeSearchFlags.Forward:   return (Start >= time);
      case TimeSearchFlags.Backward:  return (Start <= time);
    }
    // Reached only for a value outside the four named flags.
    return false;
  }
  public virtual bool IsAtTime(double time) { 
    return IsAtTime(time, TimeSearchFlags.Bounding); 
  }

  /// <summary>Remove the clip from the timeline but keep in project</summary>
  public virtual void Clear()  { }

  /// <summary>Release any memory resources associated with this clip</summary>
  public virtual void Unload() { }
  /// <summary>Restore function after an unload call </summary>
  public virtual void Reload() { }
  /// <summary>Copy from another, using only current timeline </summary>
  public virtual void CopyFrom(TimelineObject src) { }
  public virtual void CopyFromWithTime(TimelineObject src, Boolean shiftOthers) { }
  #endregion

  public enum TimeSearchFlags { Bounding, ExactlyAt, Forward, Backward }

  #region IGetTimelineObject members
  /// <summary>
  /// Returns the object itself.
  /// </summary>
  public TimelineObject Object { get { return this; } }
  #endregion
}
}
