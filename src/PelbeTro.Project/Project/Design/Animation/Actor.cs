/*
 * Wraps an Entity as an animated node with six keyframed channels, held as Envelope fields and
 * mirrored into dependency properties. Actors form a tree through Children and Parent, with
 * RealParent and Target as extra links. Evaluating a time reads each envelope, builds a local
 * matrix that scales, rotates, then translates, multiplies it by the parent's matrix and writes it
 * into Entity.Model and Entity.Opacity. Update does this for one actor after its Parent and
 * Target, guarded by the Updated flag; Update2 climbs to the root and processes the subtree
 * parent-first. GetModel and GetWorldPosition recompute matrices without touching the cached
 * Model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using PelbeTro.Design;
using PelbeTro.Math;
using System.Collections.Specialized;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Project.Design.Animation
{
    /// <summary>
    /// As a DependencyObject, an actor belongs to the thread that created it, and its channel
    /// properties must be read and written there.
    /// </summary>
    public class Actor : DependencyObject
    {
        #region Entity

        public Entity Entity
        {
            get;
            set;
        }

        /// <summary>
        /// Reads through Entity, so Entity must be set.
        /// </summary>
        public string UserName
        {
            get
            {
                return Entity.UserName;
            }
        }

        #endregion

        #region Children

        /// <summary>
        /// GetSubactors and Find walk this collection, while matrix composition follows Parent, so
        /// both links must describe the same tree for Update2 to reach every actor.
        /// </summary>
        private ObservableCollection<Actor> _children = new ObservableCollection<Actor>();

        public ObservableCollection<Actor> Children
        {
            get
            {
                return _children;
            }
        }

        public Actor Parent
        {
            get;
            set;
        }

        /// <summary>
        /// GetModel consults this only when Parent is null, but GetWorldPosition dereferences it
        /// unconditionally and so needs it set.
        /// </summary>
        public Actor RealParent
        {
            get;
            set;
        }

        /// <summary>
        /// Update brings the target up to date before this actor, and Insert places it earlier in
        /// the Update2 order.
        /// </summary>
        public Actor Target
        {
            get;
            set;
        }

        #endregion

        #region IsVisible

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(
             "IsVisible",
             typeof(bool),
             typeof(Actor),
             new UIPropertyMetadata(true, new PropertyChangedCallback(OnIsVisibleChanged)));

        public bool IsVisible
        {
            get
            {
                return (bool)GetValue(IsVisibleProperty);
            }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Copies the flag to the entity, hiding it with Visibility.Hidden, which keeps its layout
        /// space, rather than Collapsed. Entity must be set before the value changes.
        /// </summary>
        private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Actor actor = d as Actor;
            actor.Entity.Visibility = ((bool)e.NewValue) ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion

        #region IsSelected

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
             "IsSelected",
             typeof(bool),
             typeof(Actor),
             new UIPropertyMetadata(false));

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        #endregion

        #region PositionX

        public static readonly DependencyProperty PositionXProperty =
            DependencyProperty.Register(
             "PositionX",
             typeof(Double),
             typeof(Actor),
             new UIPropertyMetadata(0.0));

        public double PositionX
        {
            get
            {
                return (double)GetValue(PositionXProperty);
            }
            set
            {
                SetValue(PositionXProperty, value);
            }
        }

        #endregion
        #region PositionY

        public static readonly DependencyProperty PositionYProperty =
            DependencyProperty.Register(
             "PositionY",
             typeof(Double),
             typeof(Actor),
             new UIPropertyMetadata(0.0));

        public double PositionY
        {
            get
            {
                return (double)GetValue(PositionYProperty);
            }
            set
            {
                SetValue(PositionYProperty, value);
            }
        }

        #endregion

        #region Rotation

        public static readonly DependencyProperty RotationProperty =
            DependencyProperty.Register(
             "Rotation",
             typeof(Double),
             typeof(Actor),
             new UIPropertyMetadata(0.0));

        public double Rotation
        {
            get
            {
                return (double)GetValue(RotationProperty);
            }
            set
            {
                SetValue(RotationProperty, value);
            }
        }

        #endregion

        #region ScaleX

        public static readonly DependencyProperty ScaleXProperty =
            DependencyProperty.Register(
             "ScaleX",
             typeof(Double),
             typeof(Actor),
             new UIPropertyMetadata(1.0));

        public double ScaleX
        {
            get
            {
                return (double)GetValue(ScaleXProperty);
            }
            set
            {
                SetValue(ScaleXProperty, value);
            }
        }

        #endregion
        #region ScaleY

        public static readonly DependencyProperty ScaleYProperty =
            DependencyProperty.Register(
             "ScaleY",
             typeof(Double),
             typeof(Actor),
             new UIPropertyMetadata(1.0));

        public double ScaleY
        {
            get
            {
                return (double)GetValue(ScaleYProperty);
            }
            set
            {
                SetValue(ScaleYProperty, value);
            }
        }

        #endregion

        #region Opacity

        /// <summary>
        /// Defaults to 0, but the constructor immediately overwrites it with the entity's
        /// EditOpacity.
        /// </summary>
        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register(
             "Opacity",
             typeof(Double),
             typeof(Actor),
             new UIPropertyMetadata(0.0));

        public double Opacity
        {
            get
            {
                return (double)GetValue(OpacityProperty);
            }
            set
            {
                SetValue(OpacityProperty, value);
            }
        }

        #endregion 

        #region Envelopes

        /// <summary>
        /// GetEnvelopes returns the channels in this order, and GetChannel matches the names passed
        /// here exactly.
        /// </summary>
        public Envelope envPosX = new Envelope("Position.X");
        public Envelope envPosY = new Envelope("Position.Y");
        public Envelope envRotB = new Envelope("Rotation");
        public Envelope envScaX = new Envelope("Scale.X");
        public Envelope envScaY = new Envelope("Scale.Y");
        public Envelope envOpacity = new Envelope("Opacity");

        public Envelope[] GetEnvelopes()
        {
            return new Envelope[] { envPosX, envPosY, envRotB, envScaX, envScaY, envOpacity };
        }

        /// <summary>
        /// Takes the earliest first key over all six channels and turns seconds into a frame by
        /// multiplying by FramesPerSecond and rounding; at 24 frames per second a first key at 0.5
        /// s gives frame 12. Math.Round sends halves to the even neighbour, so 2.5 frames becomes
        /// 2.
        /// </summary>
        public int GetFirstFrame()
        {
            Envelope[] envelopes = GetEnvelopes();

            if (envelopes.Length > 0)
            {
                double time = envelopes[0].FirstKeyFrame.Time;

                for (int i = 0; i < envelopes.Length; i++)
                {
                    time = System.Math.Min(time, envelopes[i].FirstKeyFrame.Time);
                }

                return (int)System.Math.Round(time * Animation.FramesPerSecond);
            }

            return 0;
        }

        /// <summary>
        /// Mirror of GetFirstFrame using each channel's last key and the maximum, giving the frame
        /// of the latest key in any channel.
        /// </summary>
        public int GetLastFrame()
        {
            Envelope[] envelopes = GetEnvelopes();

            if (envelopes.Length > 0)
            {
                double time = envelopes[0].LastKeyFrame.Time;

                for (int i = 0; i < envelopes.Length; i++)
                {
                    time = System.Math.Max(time, envelopes[i].LastKeyFrame.Time);
                }

                return (int)System.Math.Round(time * Animation.FramesPerSecond);
            }

            return 0;
        }

        /// <summary>
        /// Compares titles with ordinal, case-sensitive equality, so "Scale.X" matches but
        /// "scale.x" does not; an unknown name throws rather than returning null.
        /// </summary>
        public Envelope GetChannel(string name)
        {
            Envelope[] envelopes = GetEnvelopes();

            foreach (Envelope envelope in envelopes)
            {
                if (envelope.Title == name)
                {
                    return envelope;
                }
            }

            throw new Exception("Channel not found!");
        }

        #endregion

        public bool[] HasKeyZero = new bool[] { false, false, false, false, false, false };

        public Point Position
        {
            get
            {
                return new Point(PositionX, PositionY);
            }
        }

        public static bool DontUpdate = false;
        /// <summary>
        /// World matrix cached by Update and Update2 and read by WorldPosition, SetParentInPlace
        /// and the parent-chaining steps; it reflects only the last time passed to those methods.
        /// </summary>
        public Matrix Model = Matrix.Identity;

        /// <summary>
        /// Seeds each channel with one key at time zero holding the entity's current state, so
        /// FirstKeyFrame and LastKeyFrame exist from the start; scale starts at 1 whatever the
        /// entity shows. The entity must not be null, and the actor is marked draggable and
        /// accepting drops onto its centre in the tree view.
        /// </summary>
        public Actor(Entity entity)
        {
            this.Entity = entity;

            PositionX = Entity.Position.X;
            PositionY = Entity.Position.Y;
            Rotation = Entity.Rotation;
            ScaleX = 1;
            ScaleY = 1;
            Opacity = Entity.EditOpacity;

            // Frame 0 divided by the frame rate, i.e. 0 seconds; keys are stored in seconds, not
            // frames.
            double time = 0.0 / Animation.FramesPerSecond;
            envPosX.AddKeyFrame(time, PositionX);
            envPosY.AddKeyFrame(time, PositionY);
            envRotB.AddKeyFrame(time, Rotation);
            envScaX.AddKeyFrame(time, ScaleX);
            envScaY.AddKeyFrame(time, ScaleY);
            envOpacity.AddKeyFrame(time, Opacity);

            SetValue(PelbeTro.Controls.DragTreeViewItem.IsDraggableProperty, true);
            SetValue(PelbeTro.Controls.DragTreeViewItem.CanDropCenterProperty, true);
        }

        /// <summary>
        /// Depth-first, parent before children: a root R with children A, which holds A1, and B
        /// yields R, A, A1, B.
        /// </summary>
        private void GetSubactors(List<Actor> actors)
        {
            actors.Add(this);
            foreach (Actor child in Children)
            {
                child.GetSubactors(actors);
            }
        }

        public Actor[] GetSubactors()
        {
            List<Actor> actors = new List<Actor>();
            GetSubactors(actors);
            return actors.ToArray();
        }

        /// <summary>
        /// On an Add notification, points each new actor's Parent at this actor.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Actor actor in e.NewItems)
                        actor.Parent = this;
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (Object item in e.OldItems)
                    {
                        Actor actor = (Actor)item;
                    }
                    break;
            }
        }

        /// <summary>
        /// Descends only into ContainerActor children; other children are compared directly and
        /// their own Children are not searched. Returns null when nothing matches.
        /// </summary>
        public Actor Find(Entity entity)
        {
            if (Entity == entity)
                return this;
            else
            {
                foreach (Actor actor in Children)
                {
                    if (actor is ContainerActor)
                    {
                        Actor finded = actor.Find(entity);
                        if (finded != null)
                            return finded;
                    }
                    else
                    {
                        if (actor.Entity == entity)
                            return actor;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Update skips the actor while this is true and sets it once done, so it must be cleared
        /// on every actor before a new time can be applied through Update.
        /// </summary>
        public bool Updated
        {
            get;
            set;
        }

        /// <summary>
        /// Translation part of the cached Model, i.e. where this actor's origin lands in world
        /// space after the last update.
        /// </summary>
        public Point WorldPosition
        {
            get
            {
                return new Point(Model.OffsetX, Model.OffsetY);
            }
        }

        /// <summary>
        /// Recomputes the world matrix for any time straight from the envelopes, recursing up
        /// Parent, or RealParent when there is no Parent. WPF matrices act on row vectors, so scale
        /// applies first, then rotation in degrees, then translation, then the parent matrix: with
        /// position (10, 0), rotation 90 and scale 2, local point (1, 0) becomes (2, 0), then (0,
        /// 2), then (10, 2). A zero scale becomes 0.0001 so the matrix stays invertible.
        /// </summary>
        private Matrix GetModel(double time)
        {
            double posX = envPosX.Evaluate(time);
            double posY = envPosY.Evaluate(time);
            double rotB = envRotB.Evaluate(time);
            double scaX = envScaX.Evaluate(time);
            double scaY = envScaY.Evaluate(time);

            Matrix matrix = Matrix.Identity;
            matrix.Translate(posX, posY);
            matrix.RotatePrepend(rotB);
            if (scaX == 0.0)
                scaX = 0.0001;
            if (scaY == 0.0)
                scaY = 0.0001;
            matrix.ScalePrepend(scaX, scaY);
            if (Parent != null)
            {
                matrix *= Parent.GetModel(time);
            }
            else if (RealParent != null)
            {
                Matrix model = RealParent.GetModel(time);
                matrix *= model;
            }

            return matrix;
        }

        /// <summary>
        /// When RealParent's entity is a Scene other than exactly ContainerEntity, this is the
        /// offset of GetModel. Otherwise the local position is first shifted by RealParent's entity
        /// pivot, so a position X of 50 with PivotX 20 translates by 30, before the same rotation,
        /// scale and parent chaining.
        /// </summary>
        public Point GetWorldPosition(double time)
        {
            if ((RealParent.Entity is Scene) && (RealParent.Entity.GetType() != typeof(ContainerEntity)))
            {
                Matrix model = GetModel(time);
                return new Point(model.OffsetX, model.OffsetY);
            }
            else
            {
                double posX = envPosX.Evaluate(time) - RealParent.Entity.PivotX;
                double posY = envPosY.Evaluate(time) - RealParent.Entity.PivotY;
                double rotB = envRotB.Evaluate(time);
                double scaX = envScaX.Evaluate(time);
                double scaY = envScaY.Evaluate(time);

                Matrix matrix = Matrix.Identity;
                matrix.Translate(posX, posY);
                matrix.RotatePrepend(rotB);
                if (scaX == 0.0)
                    scaX = 0.0001;
                if (scaY == 0.0)
                    scaY = 0.0001;
                matrix.ScalePrepend(scaX, scaY);
                if (Parent != null)
                {
                    matrix *= Parent.GetModel(time);
                }
                else if (RealParent != null)
                {
                    Matrix model = RealParent.GetModel(time);
                    matrix *= model;
                }

                return new Point(matrix.OffsetX, matrix.OffsetY);
            }
        }

        /// <summary>
        /// Reparents without moving: the position goes to world space through the old Parent's
        /// cached Model, then into the new parent's space through its inverted Model; null on
        /// either side means world space. Only position is converted, not rotation or scale, and
        /// both Models must be current.
        /// </summary>
        public void SetParentInPlace(Actor parent)
        {
            Point position = Position;
            if (Parent != null)
            {
                position = Parent.Model.Transform(position);
            }

            if (parent != null)
            {
                Matrix root = parent.Model;
                root.Invert();
                position = root.Transform(position);
            }

            Parent = parent;

            PositionX = position.X;
            PositionY = position.Y;
        }

        /// <summary>
        /// Adds an actor after recursively adding its Parent and Target, so each comes before the
        /// actors that depend on it; the Contains check skips repeats. Inserting child C of P
        /// yields P, then C.
        /// </summary>
        private void Insert(Actor actor, List<Actor> actors)
        {
            if ((actor != null) && !actors.Contains(actor))
            {
                Insert(actor.Parent, actors);
                Insert(actor.Target, actors);
                actors.Add(actor);
            }
        }

        /// <summary>
        /// Writes all six channel values at the given time into the dependency properties.
        /// </summary>
        private void Evaluate(double time)
        {
            PositionX = envPosX.Evaluate(time);
            PositionY = envPosY.Evaluate(time);
            Rotation = envRotB.Evaluate(time);
            ScaleX = envScaX.Evaluate(time);
            ScaleY = envScaY.Evaluate(time);
            Opacity = envOpacity.Evaluate(time);
        }

        /// <summary>
        /// Always works from the root: climbs Parent, orders the root's subtree, plus any Parent or
        /// Target reached from it, parent-first, then evaluates each actor and builds its Model
        /// before its children need it. Unlike Update it ignores the Updated flag.
        /// </summary>
        public void Update2(double time)
        {
            if (Parent != null)
            {
                Parent.Update2(time);
                return;
            }

            List<Actor> actors = new List<Actor>();
            foreach (Actor actor in GetSubactors())
            {
                Insert(actor, actors);
            }

            foreach (Actor child in actors)
            {
                child.Evaluate(time);

                Matrix matrix = new Matrix();
                matrix.Translate(child.PositionX, child.PositionY);
                matrix.RotatePrepend(child.Rotation);
                double scaX = child.ScaleX;
                // Any scale whose magnitude is under 0.0001 becomes +0.0001, so a small negative
                // value also flips sign, whereas GetModel and Update replace only an exact zero.
                if (System.Math.Abs(scaX) < 0.0001)
                    scaX = 0.0001;
                double scaY = child.ScaleY;
                if (System.Math.Abs(scaY) < 0.0001)
                    scaY = 0.0001;
                matrix.ScalePrepend(scaX, scaY);
                if (child.Parent != null)
                {
                    // The parent's Model is already current here because Insert placed the parent
                    // earlier in this list.
                    matrix.Append(child.Parent.Model);
                }
                child.Model = matrix;

                child.Entity.Model = child.Model;
                child.Entity.Opacity = child.Opacity;
            }
        }

        /// <summary>
        /// Computes this actor once per pass: Parent and Target are updated first, unless already
        /// marked Updated, so their Models reflect this time, then the local matrix is built and
        /// combined with Parent.Model.
        /// </summary>
        public void Update(double time)
        {
            if (!Updated)
            {
                if (Parent != null)
                {
                    Parent.Update(time);
                }

                if (Target != null)
                {
                    Target.Update(time);
                }

                PositionX = envPosX.Evaluate(time);
                PositionY = envPosY.Evaluate(time);
                Rotation = envRotB.Evaluate(time);
                ScaleX = envScaX.Evaluate(time);
                ScaleY = envScaY.Evaluate(time);

                // Model persists between calls, so it is reset before the new matrix is composed.
                Model = Matrix.Identity;
                Model.Translate(PositionX, PositionY);

                if (Target != null)
                {
                    Point tpoint = Target.WorldPosition;
                    if (Parent != null)
                    {
                        Matrix upd = Parent.Model;
                        upd.Invert();
                        tpoint = upd.Transform(tpoint);
                    }

                    if (!Position.IsClose(tpoint))
                    {
                        Vector vector = tpoint - Position;
                        vector.Normalize();
                    }
                }

                Model.RotatePrepend(Rotation);
                double scaX = ScaleX;
                if (scaX == 0.0)
                    scaX = 0.0001;
                double scaY = ScaleY;
                if (scaY == 0.0)
                    scaY = 0.0001;
                Model.ScalePrepend(scaX, scaY);
                if (Parent != null)
                {
                    Model *= Parent.Model;
                }
                Entity.Model = Model;

                Entity._trackOpacity = false;
                Entity.Opacity = Opacity = envOpacity.Evaluate(time);
                Entity._trackOpacity = true;

                Updated = true;
            }
        }
    }
}
