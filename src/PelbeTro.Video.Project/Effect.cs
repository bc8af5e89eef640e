/*
 * Project-side effects. An abstract Effect holds an ID, an index and a parameter set. VideoEffect
 * and Filter turn themselves into core timeline objects when rendered, and a generic list builds a
 * whole core effect list at once. Parameters are stored in XML as a single string attribute, and
 * copying an effect rebuilds them from that string rather than sharing the object.
 * HasConfiguration is recomputed from IsConfigurable when Params is set and when an effect is
 * inserted into a list; the subclasses decide this by looking the effect up in the available
 * content. Effects take only a Clip as parent and cannot stop later than that clip's duration.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

using PelbeTro.Video.Core;

namespace PelbeTro.Video.Project
{
    /// <summary>
    /// XmlInclude lets properties typed as Effect serialize, and read back, the three listed
    /// concrete subclasses.
    /// </summary>
    [XmlInclude(typeof(AudioEffect))]
    [XmlInclude(typeof(VideoEffect))]
    [XmlInclude(typeof(Filter))]
    public abstract class Effect : TimelineObject
    {
        #region Members
        private int _id;
        private int _index;
        /// <summary>
        /// Null until Params is first read; the getter then creates an empty set.
        /// </summary>
        private EffectParameters _params;
        #endregion

        #region Initialization
        public Effect()
        {
            TimelineType = TimelineObjectType.Effect;
        }
        #endregion

        #region Properties
        [XmlAttribute]
        public int ID 
        {
            get { return _id; }
            set { _id = value; }
        }

        [XmlIgnore]
        public int Index 
        {
            get { return _index; }
            set { _index = value; }
        }

        [XmlIgnore]
        public EffectParameters Params
        {
            get { if (_params == null)
                    _params = new EffectParameters();
                return _params; 
            }
            // Because the setter refreshes HasConfiguration, loading the Params XML attribute also
            // updates that flag.
            set { _params = value; HasConfiguration = IsConfigurable; }
        }

        /// <summary>
        /// A plain effect is never configurable. VideoEffect and Filter override this and return
        /// false while Parent is null; IsReallyConfigurable asks the same content question without
        /// the parent check.
        /// </summary>
        internal virtual bool IsConfigurable
        {
            get { return false;  }
        }

        internal virtual bool IsReallyConfigurable
        {
            get { return false;  }
        }

        [XmlAttribute("Params")]
        public string XmlParams
        {
            get { return Params.ToXmlString(); }
            set { Params = EffectParameters.FromXmlString(value); }
        }

        #endregion

        #region Static Methods
        public static string GetHash(Effect effect)
        {
            // The hash is the runtime type name, a colon and the ID, with a video effect's source
            // path appended when set. For example, a VideoEffect with ID 7 and no source gives the
            // full type name followed by ":7".
            StringBuilder str = new StringBuilder(effect.GetType().ToString() + ":");
            str.Append(effect.ID);
            if (effect is VideoEffect && !string.IsNullOrEmpty((effect as VideoEffect).SourcePath))
                str.Append(((VideoEffect)effect).SourcePath);
    
            return str.ToString();
        }
        #endregion

        public static void SetDataPath(string path)
        {
            // Forwards the path to the core dynamic effect type; nothing is stored at this level.
            TimelineDynamicEffect.SetDataPath(path);
        }

        public override bool AcceptsParent(TimelineObject parent)
        {
            return (parent is Clip);
        }
        public override bool AcceptsChild(TimelineObject child)
        {
            // Requires exactly the same runtime type. VideoEffect and Filter replace this with an
            // `is` test.
            return child.GetType() == this.GetType();
        }

        protected override bool IsNameSpecified()
        {
            // An empty name counts as not specified.
            return Name.Length > 0;
        }

        protected virtual string GetName()
        {
            return "";
        }

        public override double MaximumStop
        {
            get
            {
                // Without a parent the base limit applies. With a parent, the effect cannot run
                // past the end of its clip.
                if (Parent == null)
                    return base.MaximumStop;
                else
                    return Parent.Duration;
            }
        }

        /// <summary>
        /// Merging takes over the other effect's ID, index and name, and builds a fresh parameter
        /// object from its XML, so the two effects do not hold the same parameter instance. A child
        /// that is not an Effect is ignored.
        /// </summary>
        public override void AddChild(TimelineObject child)
        {
            if (child is Effect)
            {
                Effect effect = child as Effect;

                ID = effect.ID;
                Index = effect.Index;
                Params = EffectParameters.FromXmlString(effect.Params.ToXmlString());
                Name = child.Name;
                HasConfiguration = IsConfigurable;
            }
        }

        public override void CopyFrom(TimelineObject src)
        {
            Effect e = src as Effect;
            if (e == null)
                return;

            // Only the parameters are copied; ID, index, name and timing stay as they are.
            Params = EffectParameters.FromXmlString(e.Params.ToXmlString());
        }
    }

    /// <summary>
    /// T is the project effect type held, X is the core list type built from it, and K is the core
    /// element type created per item.
    /// </summary>
    public abstract class EffectList<T, X, K> : TimelineObjectList<T>
        where T : Effect
        where X : TimelineEffectList<K>, new()
        where K : TimelineEffect, new()
    {
        public EffectList(TimelineObject parent)
            : base(parent)
        {
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);

            // Runs after the base insert. The subclasses' IsConfigurable returns false while the
            // item has no Parent.
            item.HasConfiguration = item.IsConfigurable;
        }

        public virtual X TimelineList
        {
            get
            {
                X list = new X();

                // Builds a new core list on every read and includes muted items. VideoEffectList's
                // override skips muted items and also passes the source path.
                this.ToList().ForEach(item => list.Add(new K()
                {
                    Start = item.Start,
                    Stop = item.Stop,
                    ID = item.ID,
                    Index = item.Index,
                    Parameters = item.Params
                }));
                return list;
            }
        }
    }

    public class VideoEffect : Effect
    {
        #region Initialization
        public static readonly DependencyProperty SourcePathProperty = DependencyProperty.Register("SourcePath", typeof(string), typeof(VideoEffect));

        [XmlAttribute("Source")]
        public string SourcePath
        {
            get { return (string)GetValue(SourcePathProperty); }
            set 
            {
                // A non-empty source path forces HasConfiguration off. A null or empty one leaves
                // the flag as it was.
                SetValue(SourcePathProperty, value);
                if (!string.IsNullOrEmpty(value))
                    HasConfiguration = false;
            }
        }

        internal override bool IsConfigurable
        {
            get { if (Parent == null)
                    return false;

                // Configurable only when the content lookup finds a video effect content object
                // with at least one preset.
                VideoEffectContentObject ceffect = Content.AvailableContent.GetContentObject(this) as VideoEffectContentObject;
                return ceffect != null && ceffect.Presets != null && ceffect.Presets.Count > 0;
            }
        }

        internal override bool IsReallyConfigurable
        {
            get
            {
                VideoEffectContentObject ceffect = Content.AvailableContent.GetContentObject(this) as VideoEffectContentObject;
                return ceffect != null && ceffect.Presets != null && ceffect.Presets.Count > 0;
            }
        }
        #endregion

        #region Timeline

        public override bool AddToTimeline(PelbeTro.Video.Core.VideoTimeline timeline, object container)
        {
            if (Muted) // don't add it if "disabled"
                return false;

            // The container must be a boxed int source index. Parent must be set, because its
            // start and stop give the span the effect is inserted over; the effect's own Start and
            // Stop travel inside the core object.
            int sourceIndex = (int)container;
            timeline.InsertVideoEffect(sourceIndex, Parent.Start, Parent.Stop, new TimelineDynamicEffect()
            {
                Start = Start,
                Stop = Stop,
                ID = ID,
                Index = Index,
                Parameters = Params,
                SourcePath = SourcePath
            });
            return true;
        }
        #endregion

        public override bool AcceptsChild(TimelineObject child)
        {
            return (child is VideoEffect);
        }

        public override void AddChild(TimelineObject child)
        {
            if (child is VideoEffect)
            {
                base.AddChild(child);
                SourcePath = (child as VideoEffect).SourcePath;

                // Recomputed last because setting a non-empty SourcePath just above forced the
                // flag to false. The final value therefore always follows IsConfigurable.
                HasConfiguration = IsConfigurable;
            }
        }

        protected override string GetName()
        {
            return TimelineDynamicEffect.GetNameFromID(ID);
        }
    }

    public class VideoEffectList : EffectList<VideoEffect, TimelineDynamicEffectList, TimelineDynamicEffect>
    {
        public VideoEffectList(TimelineObject parent)
            : base(parent)
        {
        }

        public override bool AddToTimeline(VideoTimeline timeline, object container)
        {
            int sourceIndex = (int)container;
            // All of the list's effects are inserted in one call spanning the parent clip, using
            // the filtered TimelineList below.
            timeline.InsertVideoEffects(sourceIndex, Parent.Start, Parent.Stop, TimelineList);
            return true;
        }

        /// <summary>
        /// Unlike the base list, muted effects are left out, and each element carries its
        /// SourcePath.
        /// </summary>
        public override TimelineDynamicEffectList TimelineList
        {
            get
            {
                TimelineDynamicEffectList list = new TimelineDynamicEffectList();

                this.ToList().ForEach(effect => 
                {
                    if (!effect.Muted)
                        list.Add(new TimelineDynamicEffect()
                        {
                            Start = effect.Start,
                            Stop = effect.Stop,
                            ID = effect.ID,
                            Index = effect.Index,
                            Parameters = effect.Params,
                            SourcePath = effect.SourcePath
                        });
                });
                return list;
            }
        }
        
    }

    public class Filter : Effect
    {
        #region Timeline

        public override bool AddToTimeline(VideoTimeline timeline, object container)
        {
            if (Muted) // don't add it if "disabled"
                return false;

            // Same contract as VideoEffect: the container is a boxed int index, and Parent must be
            // set so its range can be used.
            int sourceIndex = (int)container;
            timeline.InsertFilter(sourceIndex, Parent.Start, Parent.Stop, new TimelineFilter()
            {
                Start = Start,
                Stop = Stop,
                ID = ID,
                Index = Index,
                Parameters = Params
            });
            return true;
        }
        #endregion

        protected override string GetName()
        {
            return TimelineFilter.GetNameFromID(ID);
        }

        public override bool AcceptsChild(TimelineObject child)
        {
            return (child is Filter);
        }

        internal override bool IsConfigurable
        {
            get
            {
                if (Parent == null)
                    return false;

                FilterContentObject cfilter = Content.AvailableContent.GetContentObject(this) as FilterContentObject;
                // Either at least one preset or a non-null Range is enough to make a filter
                // configurable.
                return cfilter != null && ((cfilter.Presets != null && cfilter.Presets.Count > 0) || cfilter.Range != null);
            }
        }

        internal override bool IsReallyConfigurable
        {
            get
            {
                FilterContentObject cfilter = Content.AvailableContent.GetContentObject(this) as FilterContentObject;
                return cfilter != null && ((cfilter.Presets != null && cfilter.Presets.Count > 0) || cfilter.Range != null);
            }
        }
    }
}
