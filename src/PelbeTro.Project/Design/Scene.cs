/*
 * Acts as the root of the design tree: a container that also holds the animations, the undo
 * history, the active container and a process-wide current scene. GetScene walks from any entity
 * up to the root, and ContainerEntity forwards collection changes there. OnChildrenChanged then
 * revalidates every animation and makes only the direct children of the active container
 * selectable. Saving writes the entity tree through the base class and then an Animations element;
 * loading reads both back in the same order while the current undo manager is switched off.
 * RestoreKeyZero chains animations by giving each one a starting keyframe taken from where the
 * previous one ends.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using Windows7.Multitouch;
using PelbeTro.Controls;
using PelbeTro.Project.Design.Animation;
using PelbeTro.Utilities;
using PelbeTro.Math;

namespace PelbeTro.Design
{
	/// <summary>
	/// Scene is the base class for the entire design area. It is basically a Canvas designed to hold all 
    /// other ContainerEntities.
	/// </summary>
    public class Scene : ContainerEntity
    {
        public Scene()
        {
            UserName = Utilities.Helpers.StringTableHelper.GetString(typeof(Scene), "scene");

            // The first Scene constructed becomes Current; the field is set directly, so the brush
            // reset and the undo manager switch in the Current setter do not run here.
            if (_current == null)
            {
                _current = this;
            }

            // The root cannot be dragged and only accepts drops onto its center.
            this.SetValue(DragTreeViewItem.IsDraggableProperty, false);
            this.SetValue(DragTreeViewItem.CanDropTopProperty, false);
            this.SetValue(DragTreeViewItem.CanDropBottomProperty, false);

            // Changes to the scene's own children reach OnChildrenChanged through this handler.
            Children.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);
        }

        /// <summary>
        /// Process-wide current scene, read and replaced through Current.
        /// </summary>
        private static Scene _current = null;
        public static Scene Current
        {
            get { return _current; }
            set
            {
                // Before switching, the animations of the outgoing scene drop their Brush
                // references.
                if (_current != null)
                {
                    foreach (PelbeTro.Project.Design.Animation.Animation animation in _current.Animations)
                    {
                        animation.Brush = null;
                    }
                }
                _current = value;
                // Changes are recorded into the undo manager of the scene shown, the one its Undo reads.
                Utilities.UndoManager.Current = value != null ? value.UndoManager : null;
            }
        }

        ~Scene()
        {
            if (_current == this)
            {
                _current = null;
            }
        }

        /// <summary>
        /// Attached flag, false by default, recomputed in OnChildrenChanged and in the
        /// ActiveContainer setter; it is true only for direct children of the active container.
        /// </summary>
        public static readonly DependencyProperty IsSelectableProperty =
                    DependencyProperty.RegisterAttached("IsSelectable", typeof(bool), typeof(Scene),
                    new UIPropertyMetadata(false));

        /// <summary>
        /// A null value means the scene itself is active; the ActiveContainer getter substitutes
        /// this.
        /// </summary>
        public static readonly DependencyProperty ActiveContainerProperty =
            DependencyProperty.Register("ActiveContainer", typeof(ContainerEntity), typeof(Scene),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnActiveContainerPropertyChanged)));

        /// <summary>
        /// Both routed events bubble up from the scene; ActiveContainerChanged carries the old and
        /// new container.
        /// </summary>
        public static readonly RoutedEvent ActiveContainerChangedEvent =
            EventManager.RegisterRoutedEvent("ActiveContainerChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<ContainerEntity>), typeof(Scene));

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged",
           RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(Scene));

        // Gesture handler
        private static GestureHandler s_gestureHandler;
        public static GestureHandler GestureHandler
        {
            get { return s_gestureHandler; }
            set 
            {
                // Write-once: after the first non-null value, later assignments, including null,
                // are ignored.
                if (s_gestureHandler == null)
                {
                    s_gestureHandler = value;
                }
            }
        }

        // Undo manager
        private Utilities.UndoManager _undoManager = new Utilities.UndoManager();

        #region ReadOnly properties

        /// <summary>
        /// Returns the actual document bounds, including the bounds of all child entities.
        /// </summary>
        public Rect Bounds
        {
            get
            {
                // Starts from the scene's own area at the origin and grows by each direct child's
                // visual bounds, so content outside the page widens it. For an 800 by 600 scene
                // and a child at x -50, y 10, size 100 by 100, the result is x -50, y 0, width
                // 850, height 600.
                Rect rect = new Rect(0.0, 0.0, Width, Height);
                foreach (Entity entity in _children)
                {
                    rect.Union(entity.VisualGeometry.Bounds);
                }

                return rect;
            }
        }

        /// <summary>
        /// Each scene owns its own history; the Current setter hands it to
        /// Utilities.UndoManager.Current.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Utilities.UndoManager UndoManager
        {
            get { return _undoManager; }
            set { _undoManager = value; }
        }

        private SelectionAdorner _adorner;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SelectionAdorner Adorner
        {
            get { return _adorner; }
            set { _adorner = value; }
        }
        #endregion

        private PelbeTro.Project.Design.Animation.AnimationCollection _clips;

        public PelbeTro.Project.Design.Animation.AnimationCollection Animations
        {
            get
            {
                // Created on first read, so the getter returns null only if null was assigned
                // through the setter.
                if (_clips == null)
                {
                    _clips = new AnimationCollection();
                }
                return _clips;
            }
            set
            {
                _clips = value;
            }
        }

        /// <summary>
        /// Recursive walk up Parent while it is a ContainerEntity; at the top the entity itself is
        /// returned cast to Scene. The result is null when the root is not a Scene, or when a
        /// detached entity is not itself a scene.
        /// </summary>
        public static Scene GetScene(Entity entity)
        {
            if ((entity.Parent as ContainerEntity) == null)
            {
                return entity as Scene;
            }
            else
            {
                return GetScene(entity.Parent as ContainerEntity);
            }
        }

        /// <summary>
        /// The starting values are each entity's current position, rotation and edit opacity, with
        /// a scale of 1. Each animation in collection order uses them as its time-0 keys, then
        /// replaces them with its envelopes evaluated at its end, so the next animation starts
        /// where the previous one ended.
        /// </summary>
        public void RestoreKeyZero()
        {
            Dictionary<Entity, double> dictionaryPosX = new Dictionary<Entity, double>();
            Dictionary<Entity, double> dictionaryPosY = new Dictionary<Entity, double>();
            Dictionary<Entity, double> dictionaryRotations = new Dictionary<Entity, double>();
            Dictionary<Entity, double> dictionnaryScaleX = new Dictionary<Entity, double>();
            Dictionary<Entity, double> dictionnaryScaleY = new Dictionary<Entity, double>();
            Dictionary<Entity, double> dictionaryOpacity = new Dictionary<Entity, double>();

            // Actors whose entity is not returned here are skipped by the ContainsKey check below.
            Entity[] entities = GetChildren();

            foreach (Entity entity in entities)
            {
                dictionaryPosX[entity] = entity.Position.X;
                dictionaryPosY[entity] = entity.Position.Y;
                dictionaryRotations[entity] = entity.Rotation;
                dictionnaryScaleX[entity] = 1.0;
                dictionnaryScaleY[entity] = 1.0;
                dictionaryOpacity[entity] = entity.EditOpacity;
            }
            foreach (Animation animation in Animations)
            {
                int totalFrames = animation.TotalFrames;

                // Casting both operands keeps the division in floating point: 30 frames at 24
                // frames per second gives 1.25 seconds, not 1.
                double animationTime = (double)totalFrames / (double)Animation.FramesPerSecond;

                foreach (Actor track in animation.GetAllActors())
                {
                    if (dictionaryRotations.ContainsKey(track.Entity))
                    {
                        KeyFrame keyframe;
                        double rotation = dictionaryRotations[track.Entity];

                        // HasKeyZero indices 0 to 5 stand for position X, position Y, rotation,
                        // scale X, scale Y and opacity. An existing key at 0 is kept only when its
                        // flag is set and the envelope really has one. Otherwise a key is added
                        // from the carried value and the flag is cleared, so the key is written
                        // again on the next call.
                        if (track.HasKeyZero[0] == false || !track.envPosX.TryGetKeyframe(0.0, out keyframe) || track.envPosX.Keyframes.Count == 0)
                        {
                            track.envPosX.AddKeyFrame(0.0, dictionaryPosX[track.Entity]);
                            track.HasKeyZero[0] = false;
                        }
                        if (track.HasKeyZero[1] == false || !track.envPosY.TryGetKeyframe(0.0, out keyframe) || track.envPosY.Keyframes.Count == 0)
                        {
                            track.envPosY.AddKeyFrame(0.0, dictionaryPosY[track.Entity]);
                            track.HasKeyZero[1] = false;
                        }
                        if (track.HasKeyZero[2] == false || !track.envRotB.TryGetKeyframe(0.0, out keyframe) || track.envRotB.Keyframes.Count == 0)
                        {
                            track.envRotB.AddKeyFrame(0.0, rotation);
                            track.HasKeyZero[2] = false;
                        }
                        if (track.HasKeyZero[3] == false || !track.envScaX.TryGetKeyframe(0.0, out keyframe) || track.envScaX.Keyframes.Count == 0)
                        {
                            track.envScaX.AddKeyFrame(0.0,dictionnaryScaleX[track.Entity]);
                            track.HasKeyZero[3] = false;
                        }
                        if (track.HasKeyZero[4] == false || !track.envScaY.TryGetKeyframe(0.0, out keyframe) || track.envScaY.Keyframes.Count == 0)
                        {
                            track.envScaY.AddKeyFrame(0.0, dictionnaryScaleY[track.Entity]);
                            track.HasKeyZero[4] = false;
                        }
                        if (track.HasKeyZero[5] == false || !track.envOpacity.TryGetKeyframe(0.0, out keyframe) || track.envOpacity.Keyframes.Count == 0)
                        {
                            track.envOpacity.AddKeyFrame(0.0, dictionaryOpacity[track.Entity]);
                            track.HasKeyZero[5] = false;
                        }
                        // Evaluated at the animation's end time; these values become the entity's
                        // time-0 keys in the next animation.
                        dictionaryPosX[track.Entity] = (double)track.envPosX.Evaluate(animationTime);
                        dictionaryPosY[track.Entity] = (double)track.envPosY.Evaluate(animationTime);
                        dictionaryRotations[track.Entity] = (double)track.envRotB.Evaluate(animationTime);
                        dictionnaryScaleX[track.Entity] = (double)track.envScaX.Evaluate(animationTime);
                        dictionnaryScaleY[track.Entity] = (double)track.envScaY.Evaluate(animationTime);
                        dictionaryOpacity[track.Entity] = (double)track.envOpacity.Evaluate(animationTime);

                    }
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ContainerEntity ActiveContainer
        {
            get
            {
                // An unset or null value falls back to the scene itself, so callers always get a
                // container.
                ContainerEntity container = (ContainerEntity)GetValue(ActiveContainerProperty);
                if (container != null)
                {
                    return container;
                }
                else
                {
                    return this;
                }
            }
            set
            {
				// Setting the dependency property runs OnActiveContainerChanged before the loop
				// below.
				SetValue(ActiveContainerProperty, value);

                // Only direct children of the new active container become selectable; the loop
                // runs even when the value did not change.
                foreach (Entity entity in GetChildren())
                {
                    Scene.SetIsSelectable(entity, ActiveContainer.Children.Contains(entity));
                }
            }
        }

        /// <summary>
        /// Entities are written by the base class first, animations after them.
        /// </summary>
        public override void Save(Package package, XmlElement element)
        {
            base.Save(package, element);

            SaveAnimation(package, element);
        }

        internal void SaveAnimation(Package package, XmlElement element)
        {
            XmlDocument document = element.OwnerDocument;

            // No Animations element is written when the collection is empty; LoadAnimation then
            // finds none.
            if (Animations.Count > 0)
            {
                XmlElement xmlAnimations = document.CreateElement("Animations");
                XmlElement animationNode;
                foreach (PelbeTro.Project.Design.Animation.Animation animation in Animations)
                {
                    animationNode = document.CreateElement("Animation");
                    animation.WriteToXml(package, animationNode);
                    xmlAnimations.AppendChild(animationNode);
                }
                element.AppendChild(xmlAnimations);
            }
        }

        public override void Load(Package package, XmlElement element)
        {
            // The shared current undo manager, which need not be this scene's own, is switched off
            // so the loading steps are not recorded, and switched back on afterwards.
            if (Utilities.UndoManager.Current != null)
            {
                Utilities.UndoManager.Current.IsEnabled = false;
            }

            base.Load(package, element);
            LoadAnimation(package, element);

            if (Utilities.UndoManager.Current != null)
            {
                Utilities.UndoManager.Current.IsEnabled = true;
            }

            // Runs after recording is back on, over every entity returned by GetChildren.
            Entity[] entities = GetChildren();
            foreach (Entity e in entities)
            {
                e.IsUndoRegistred = true;
            }
        }

        internal void LoadAnimation(Package package, XmlElement element)
        {
            XmlDocument document = element.OwnerDocument;
            // Only direct child elements named Animations are read. Each of their child elements
            // becomes an Animation bound to this scene and is appended to the existing collection,
            // which is not cleared first.
            foreach (XmlElement variables in element.ChildNodes)
            {
                if (variables.Name == "Animations")
                {
                    foreach (XmlElement animationNode in variables.ChildNodes)
                    {
                        PelbeTro.Project.Design.Animation.Animation animation = 
                            new PelbeTro.Project.Design.Animation.Animation(this);
                        animation.ReadFromXml(package, animationNode);
                        Animations.Add(animation);
                    }
                }
            }
        }

        private void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnChildrenChanged(this, e);
        }

        public static bool GetIsSelectable(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSelectableProperty);
        }

        public static void SetIsSelectable(DependencyObject obj, bool value)
        {
            obj.SetValue(IsSelectableProperty, value);
        }

        /// <summary>
        /// Called for the scene's own children and, through ContainerEntity, for changes in any
        /// nested container.
        /// </summary>
        public virtual void OnChildrenChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Entity entity = (Entity)sender;

            // _clips is checked first so that a children change does not create the collection
            // through the getter.
            if (_clips != null && Animations.Count != 0)
            {
                foreach (PelbeTro.Project.Design.Animation.Animation animation in Animations)
                {
                    animation.ValidateAnimation();
                }
            }

            // update the IsSelectable properties
            foreach (Entity e2 in GetChildren())
            {
                // Keeps selectability limited to direct children of the active container after
                // entities are added, moved or removed.
                Scene.SetIsSelectable(e2, ActiveContainer.Children.Contains(e2));
            }
        }

        /// <summary>
        /// Forwards the dependency property change to the overridable instance method.
        /// </summary>
        private static void OnActiveContainerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Scene)d).OnActiveContainerChanged((ContainerEntity)e.OldValue,
                    (ContainerEntity)e.NewValue);
        }

        /// <summary>
        /// Setting ActiveContainer to null marks no container active here, although the getter then
        /// reports the scene itself.
        /// </summary>
        protected virtual void OnActiveContainerChanged(ContainerEntity oldContainer, ContainerEntity newContainer)
        {
            if (oldContainer != null)
            {
                oldContainer.IsActiveContainer = false;
            }

            if (newContainer != null)
            {
                newContainer.IsActiveContainer = true;
            }

            // Raised after both flags are updated, so handlers see the new state.
            RaiseEvent(new RoutedPropertyChangedEventArgs<ContainerEntity>(oldContainer, newContainer, Scene.ActiveContainerChangedEvent));
        }

        public event RoutedPropertyChangedEventHandler<PelbeTro.Design.ContainerEntity> ActiveContainerChanged
        {
            add { AddHandler(Scene.ActiveContainerChangedEvent, value); }
            remove { RemoveHandler(Scene.ActiveContainerChangedEvent, value); }
        }

        protected void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            RaiseEvent(e);
        }

        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(Scene.SelectionChangedEvent, value); }
            remove { RemoveHandler(Scene.SelectionChangedEvent, value); }
        }

        #region Public Methods

        /// <summary>
        /// Works on this scene's own manager; with nothing to undo, the call does nothing.
        /// </summary>
        public void Undo()
        {
            if (_undoManager.CanUndo)
            {
                _undoManager.Undo();
            }
        }

        public void Redo()
        {
            if (_undoManager.CanRedo)
            {
                _undoManager.Redo();
            }
        }

        #endregion
    }
}
