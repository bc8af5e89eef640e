/*
 * Records, for a set of actors, the animation envelopes chosen by a bit mask as XML snapshots,
 * together with a copy of each actor's HasKeyZero flags. The constructor captures the state at
 * that moment. Commit swaps: it captures the actors' current envelopes into new lists, restores
 * the stored snapshot, then keeps the new capture, so calling Commit again brings back the state
 * it replaced, and it ends by updating the current animation. Snapshots are matched to actors by
 * position in the items array, so that order must hold between calls.
 */
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using System.Windows.Controls;

using PelbeTro.Utilities;
using PelbeTro.Math;
using PelbeTro.Photos;
using UndoAction = PelbeTro.Utilities.UndoAction;

namespace PelbeTro.Project.Design.Animation.UndoActions
{
    public class ActorEnvelopeChangedAction : UndoAction
    {
        /// <summary>
        /// The masks of envelopes a change touches; Keyframes is all six, for edits of keys.
        /// </summary>
        public static class UpdateFlags
        {
            /// <summary>
            /// Each envelope has its own bit so masks combine by OR; for example PositionX |
            /// PositionY is 3, which the constructor names Move, and ScaleX | ScaleY is 24, named
            /// Scale.
            /// </summary>
            public const int PositionX = 1, PositionY = 2, Rotation = 4, ScaleX = 8, ScaleY = 16, Opacity = 32;
            public const int Keyframes = PositionX | PositionY | Rotation | ScaleX | ScaleY | Opacity;
        }

        #region Fields (Private)
        // ---------------
        List<XmlElement> _envPositionX;
        List<XmlElement> _envPositionY;
        List<XmlElement> _envRotation;
        List<XmlElement> _envScaleX;
        List<XmlElement> _envScaleY;
        List<XmlElement> _envOpacity;
        /// <summary>
        /// Mask fixed at construction; every capture and restore checks the same bit before
        /// touching a list, so lists for unflagged envelopes stay null and are never indexed.
        /// </summary>
        int _flags;
        /// <summary>
        /// Sum of Keyframes.Count over every stored envelope of every actor, recomputed on each
        /// capture.
        /// </summary>
        int _count;
        /// <summary>
        /// Owner document used only to create snapshot elements; the elements are filled but never
        /// appended to it.
        /// </summary>
        XmlDocument _xmlDocument = new XmlDocument();
        /// <summary>
        /// One cloned HasKeyZero array per actor, in the same order as the items.
        /// </summary>
        List<bool[]> _hasZero = new List<bool[]>();
        #endregion Fields (Private)

        #region Constructors
        // ------------

        public ActorEnvelopeChangedAction(object[] items, int flags) : base(items)
        {
            // The loops cast every item to Actor, so a non-Actor item throws InvalidCastException.
            _flags = flags;

            // Prepare Lists
            if ((flags & 1) == 1) _envPositionX = new List<XmlElement>();
            if ((flags & 2) == 2) _envPositionY = new List<XmlElement>();
            if ((flags & 4) == 4) _envRotation = new List<XmlElement>();
            if ((flags & 8) == 8) _envScaleX = new List<XmlElement>();
            if ((flags & 16) == 16) _envScaleY = new List<XmlElement>();
            if ((flags & 32) == 32) _envOpacity = new List<XmlElement>();

            // Only these exact masks get a name here; any other combination, such as 5 for
            // PositionX and Rotation, leaves Name unset by this constructor.
            if (flags == 1) Name = "MoveX";
            else if (flags == 2) Name = "MoveY";
            else if (flags == 4) Name = "Rotation";
            else if (flags == 8) Name = "ScaleX";
            else if (flags == 16) Name = "ScaleY";
            else if (flags == 32) Name = "Opacity";
            else if (flags == 3) Name = "Move";
            else if (flags == 24) Name = "Scale";
            else if (flags == 63) Name = "All";

            // Prepare Lists
            if ((flags & 1) == 1) _envPositionX = new List<XmlElement>();
            if ((flags & 2) == 2) _envPositionY = new List<XmlElement>();
            if ((flags & 4) == 4) _envRotation = new List<XmlElement>();
            if ((flags & 8) == 8) _envScaleX = new List<XmlElement>();
            if ((flags & 16) == 16) _envScaleY = new List<XmlElement>();
            if ((flags & 32) == 32) _envOpacity = new List<XmlElement>();

            // Read out initial envelopes
            foreach (Actor actor in items)
            {
                // Each envelope writes itself into a new element; every flagged list gains one
                // entry per actor, so entry i belongs to items[i].
                if ((_flags & 1) == 1)
                {
                    XmlElement element = _xmlDocument.CreateElement("PositionX");
                    actor.envPosX.WriteToXml(element);
                    _envPositionX.Add(element);
                    // For example, two actors with 3 and 4 PositionX keyframes under mask 1 give a
                    // count of 7.
                    _count += actor.envPosX.Keyframes.Count;
                }

                if ((_flags & 2) == 2)
                {
                    XmlElement element = _xmlDocument.CreateElement("PositionY");
                    actor.envPosY.WriteToXml(element);
                    _envPositionY.Add(element);
                    _count += actor.envPosY.Keyframes.Count;
                }
                
                if ((_flags & 4) == 4)
                {
                    XmlElement element = _xmlDocument.CreateElement("Rotation");
                    actor.envRotB.WriteToXml(element);
                    _envRotation.Add(element);
                    _count += actor.envRotB.Keyframes.Count;
                }
                
                if ((_flags & 8) == 8)
                {
                    XmlElement element = _xmlDocument.CreateElement("ScaleX");
                    actor.envScaX.WriteToXml(element);
                    _envScaleX.Add(element);
                    _count += actor.envScaX.Keyframes.Count;
                }
                
                if ((_flags & 16) == 16)
                {
                    XmlElement element = _xmlDocument.CreateElement("ScaleY");
                    actor.envScaY.WriteToXml(element);
                    _envScaleY.Add(element);
                    _count += actor.envScaY.Keyframes.Count;
                }
                
                if ((_flags & 32) == 32)
                {
                    XmlElement element = _xmlDocument.CreateElement("Opacity");
                    actor.envOpacity.WriteToXml(element);
                    _envOpacity.Add(element);
                    _count += actor.envOpacity.Keyframes.Count;
                }
                
                // Cloned so later changes to the actor's array do not alter the snapshot.
                _hasZero.Add((bool[])actor.HasKeyZero.Clone());
            }
        }
        #endregion Constructors

        /// <summary>
        /// No earlier action is ever merged into this one, so each envelope change stays a separate
        /// action.
        /// </summary>
        public override bool CanMerge(UndoAction previousAction)
        {
            return false;
        }

        public override void Commit()
        {
            // Position in items, used to pick each actor's stored snapshot during restore.
            int index = 0;

            // These locals shadow the fields: in this method bare names hold the new capture,
            // while this._ names hold the stored snapshot being restored.
            List<XmlElement> _envPositionX = null;
            List<XmlElement> _envPositionY = null;
            List<XmlElement> _envRotation = null;
            List<XmlElement> _envScaleX = null;
            List<XmlElement> _envScaleY = null;
            List<XmlElement> _envOpacity = null;

            // New lists for the flagged envelopes only, mirroring the constructor.
            if ((this._flags & 1) == 1) _envPositionX = new List<XmlElement>();
            if ((this._flags & 2) == 2) _envPositionY = new List<XmlElement>();
            if ((this._flags & 4) == 4) _envRotation = new List<XmlElement>();
            if ((this._flags & 8) == 8) _envScaleX = new List<XmlElement>();
            if ((this._flags & 16) == 16) _envScaleY = new List<XmlElement>();
            if ((this._flags & 32) == 32) _envOpacity = new List<XmlElement>();

            List<bool[]> _hasZero = new List<bool[]>();
            int count = 0;

            // Capture must come first, because ReadFromXml below overwrites the very envelopes
            // being saved.
            foreach (Actor actor in _items)
            {
                if ((this._flags & 1) == 1)
                {
                    XmlElement element = _xmlDocument.CreateElement("PositionX");
                    actor.envPosX.WriteToXml(element);
                    _envPositionX.Add(element);
                    count += actor.envPosX.Keyframes.Count;
                }

                if ((this._flags & 2) == 2)
                {
                    XmlElement element = _xmlDocument.CreateElement("PositionY");
                    actor.envPosY.WriteToXml(element);
                    _envPositionY.Add(element);
                    count += actor.envPosY.Keyframes.Count;
                }
                
                if ((this._flags & 4) == 4)
                {
                    XmlElement element = _xmlDocument.CreateElement("Rotation");
                    actor.envRotB.WriteToXml(element);
                    _envRotation.Add(element);
                    count += actor.envRotB.Keyframes.Count;
                }
                
                if ((this._flags & 8) == 8)
                {
                    XmlElement element = _xmlDocument.CreateElement("ScaleX");
                    actor.envScaX.WriteToXml(element);
                    _envScaleX.Add(element);
                    count += actor.envScaX.Keyframes.Count;
                }
                
                if ((this._flags & 16) == 16)
                {
                    XmlElement element = _xmlDocument.CreateElement("ScaleY");
                    actor.envScaY.WriteToXml(element);
                    _envScaleY.Add(element);
                    count += actor.envScaY.Keyframes.Count;
                }
                
                if ((this._flags & 32) == 32)
                {
                    XmlElement element = _xmlDocument.CreateElement("Opacity");
                    actor.envOpacity.WriteToXml(element);
                    _envOpacity.Add(element);
                    count += actor.envOpacity.Keyframes.Count;
                }
                
                _hasZero.Add((bool[])actor.HasKeyZero.Clone());
            }

            // Restore the stored snapshot actor by actor, using the same order in which it was
            // captured.
            foreach (Actor actor in _items)
            {
                if ((this._flags & 1) == 1)
                {
                    // Each ReadFromXml replaces the envelope with the element stored for this
                    // actor at construction or at the last Commit.
                    actor.envPosX.ReadFromXml(this._envPositionX[index]);
                }

                if ((this._flags & 2) == 2)
                {
                    actor.envPosY.ReadFromXml(this._envPositionY[index]);
                }
                
                if ((this._flags & 4) == 4)
                {
                    actor.envRotB.ReadFromXml(this._envRotation[index]);
                }
                
                if ((this._flags & 8) == 8)
                {
                    actor.envScaX.ReadFromXml(this._envScaleX[index]);
                }
                
                if ((this._flags & 16) == 16)
                {
                    actor.envScaY.ReadFromXml(this._envScaleY[index]);
                }
                
                if ((this._flags & 32) == 32)
                {
                    actor.envOpacity.ReadFromXml(this._envOpacity[index]);
                }
                
                // The stored array is handed to the actor itself; it was cloned at capture, and
                // the field is replaced below, so the action keeps no reference to it.
                actor.HasKeyZero = this._hasZero[index];
                index += 1;
            }

            // Swap in the fresh capture. If the snapshot held state A and the actors held B, this
            // Commit restores A and stores B; the next Commit captures A and restores B.
            this._count = count;
            this._envPositionX = _envPositionX;
            this._envPositionY = _envPositionY;
            this._envRotation = _envRotation;
            this._envScaleX = _envScaleX;
            this._envScaleY = _envScaleY;
            this._envOpacity = _envOpacity;
            this._hasZero = _hasZero;

            // Update
            Animation.Current.Update();
        }
    }
}
