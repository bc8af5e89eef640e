using System.Collections.Generic;
using System.Windows;
using PelbeTro.Design;
using PelbeTro.Project.Design.Animation.Controls;
using PelbeTro.Project.Design.Animation.UndoActions;
using PelbeTro.Utilities;

namespace PelbeTro.Project.Design.Animation.Adorners
{
    /// <summary>
    /// Selection frame of the animation view. Moving or turning the selected entities sets keys on
    /// their actors at the frame shown by the timeline, and the edits are undone on the actors'
    /// envelopes.
    /// </summary>
    public class AnimationSelection : Selection
    {
        private AnimationPlacementAction _moveAction;

        /// <summary>
        /// The timeline whose current frame the keys are set at.
        /// </summary>
        public TimelineControl Timeline { get; set; }

        private double Time
        {
            get { return Timeline != null ? Timeline.CurrentFrame / (double)Animation.FramesPerSecond : 0.0; }
        }

        private Actor[] SelectedActors
        {
            get { return Animation.Current != null ? Animation.Current.GetSelectedActors() : new Actor[0]; }
        }

        private UndoManager UndoManager
        {
            get { return Animation.Current != null ? Animation.Current.UndoManager : null; }
        }

        internal override void BeginRegisterMoveAction()
        {
            _moveAction = new AnimationMoveAction(SelectedActors);
        }

        internal override void EndRegisterMoveAction(bool cancel)
        {
            if (!cancel && UndoManager != null)
            {
                UndoManager.Register(_moveAction);
            }
            _moveAction = null;
        }

        internal override void RegisterMoveAction()
        {
            if (UndoManager != null)
            {
                UndoManager.Register(new AnimationMoveAction(SelectedActors));
            }
        }

        internal override void RegisterRotateAction()
        {
            if (UndoManager != null)
            {
                UndoManager.Register(new AnimationRotateAction(SelectedActors));
            }
        }

        internal override void RegisterScaleAction()
        {
            if (UndoManager != null)
            {
                UndoManager.Register(new AnimationScaleAction(SelectedActors));
            }
        }

        public override void Translate(Vector offset)
        {
            base.Translate(offset);
            SetKeys();
        }

        public override void Rotate(double angle)
        {
            base.Rotate(angle);
            SetKeys();
        }

        public override void ScaleAt(double scaleX, double scaleY, double centerX, double centerY)
        {
            base.ScaleAt(scaleX, scaleY, centerX, centerY);
            SetKeys();
        }

        /// <summary>
        /// Keys the position and rotation each selected entity now has, then shows the animation
        /// again.
        /// </summary>
        private void SetKeys()
        {
            double time = Time;
            foreach (Actor actor in SelectedActors)
            {
                actor.envPosX.AddKeyFrame(time, actor.Entity.Position.X);
                actor.envPosY.AddKeyFrame(time, actor.Entity.Position.Y);
                actor.envRotB.AddKeyFrame(time, actor.Entity.Rotation);
            }
            if (Animation.Current != null)
            {
                Animation.Current.Time = time;
                Animation.Current.Update();
            }
        }
    }
}
