using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Windows.Media;
using System.Xml;
using PelbeTro.Design;
using PelbeTro.Math;
using PelbeTro.Utilities;

namespace PelbeTro.Project.Design.Animation
{
    /// <summary>
    /// The animation of a container: one actor per entity, built to match the entity tree, whose
    /// envelopes move the entities over time. Time is in seconds; frames run at FramesPerSecond.
    /// </summary>
    public class Animation
    {
        /// <summary>
        /// The animation being edited, or null.
        /// </summary>
        public static Animation Current { get; set; }

        public static int FramesPerSecond
        {
            get { return 25; }
        }

        private ContainerActor _rootActor;
        private int _totalFrames;

        public Animation(ContainerEntity container)
        {
            _rootActor = new ContainerActor(container);
        }

        /// <summary>
        /// The actor of the animated container, parent of all others.
        /// </summary>
        public ContainerActor RootActor
        {
            get { return _rootActor; }
        }

        /// <summary>
        /// Brush showing the animated container, while a view uses one.
        /// </summary>
        public Brush Brush { get; set; }

        /// <summary>
        /// The time shown, in seconds.
        /// </summary>
        public double Time { get; set; }

        /// <summary>
        /// Length in frames; unless set, the last key of any actor.
        /// </summary>
        public int TotalFrames
        {
            get
            {
                if (_totalFrames > 0)
                {
                    return _totalFrames;
                }
                int frames = 0;
                foreach (Actor actor in GetAllActors())
                {
                    frames = System.Math.Max(frames, actor.GetLastFrame());
                }
                return frames;
            }
            set { _totalFrames = value; }
        }

        /// <summary>
        /// The undo manager of the animated container's scene, else the current one.
        /// </summary>
        public UndoManager UndoManager
        {
            get
            {
                Scene scene = Scene.GetScene(_rootActor.Entity);
                return scene != null ? scene.UndoManager : UndoManager.Current;
            }
        }

        /// <summary>
        /// The root actor and all actors below it, parents first.
        /// </summary>
        public Actor[] GetAllActors()
        {
            return _rootActor.GetSubactors();
        }

        public Actor[] GetSelectedActors()
        {
            List<Actor> actors = new List<Actor>();
            foreach (Actor actor in GetAllActors())
            {
                if (actor.IsSelected)
                {
                    actors.Add(actor);
                }
            }
            return actors.ToArray();
        }

        /// <summary>
        /// Shows every entity as it is at Time.
        /// </summary>
        public void Update()
        {
            Actor[] actors = GetAllActors();
            foreach (Actor actor in actors)
            {
                actor.Updated = false;
            }
            foreach (Actor actor in actors)
            {
                // The animated container keeps its own place.
                if (actor != _rootActor)
                {
                    actor.Update(Time);
                }
            }
        }

        /// <summary>
        /// Brings the actors in line with the entities after children were added or removed:
        /// new entities get an actor, actors of removed entities go, keys of kept ones stay.
        /// </summary>
        public void ValidateAnimation()
        {
            Validate(_rootActor);
        }

        private static void Validate(Actor parent)
        {
            ContainerEntity container = parent.Entity as ContainerEntity;
            if (container == null)
            {
                return;
            }
            for (int i = parent.Children.Count - 1; i >= 0; i--)
            {
                if (!container.Children.Contains(parent.Children[i].Entity))
                {
                    parent.Children.RemoveAt(i);
                }
            }
            foreach (Entity entity in container.Children)
            {
                Actor actor = null;
                foreach (Actor child in parent.Children)
                {
                    if (child.Entity == entity)
                    {
                        actor = child;
                        break;
                    }
                }
                if (actor == null)
                {
                    actor = entity is ContainerEntity ? new ContainerActor((ContainerEntity)entity) : new Actor(entity);
                    actor.RealParent = parent;
                    parent.Children.Add(actor);
                }
                else
                {
                    Validate(actor);
                }
            }
        }

        /// <summary>
        /// A copy on the same entities with copies of every envelope.
        /// </summary>
        public Animation Clone()
        {
            Animation clone = new Animation((ContainerEntity)_rootActor.Entity);
            clone._totalFrames = _totalFrames;
            clone.Time = Time;
            Actor[] source = GetAllActors();
            Actor[] target = clone.GetAllActors();
            for (int i = 0; i < source.Length && i < target.Length; i++)
            {
                CopyEnvelopes(source[i], target[i]);
                target[i].HasKeyZero = (bool[])source[i].HasKeyZero.Clone();
                target[i].IsVisible = source[i].IsVisible;
            }
            return clone;
        }

        private static void CopyEnvelopes(Actor source, Actor target)
        {
            Envelope[] from = source.GetEnvelopes();
            Envelope[] to = target.GetEnvelopes();
            XmlDocument document = new XmlDocument();
            for (int i = 0; i < from.Length; i++)
            {
                XmlElement element = document.CreateElement("Envelope");
                from[i].WriteToXml(element);
                to[i].ReadFromXml(element);
            }
        }

        /// <summary>
        /// Writes the length and, for each actor, its place among all actors (parents first, the
        /// order the entities are saved in) with its six envelopes.
        /// </summary>
        public void WriteToXml(Package package, XmlElement element)
        {
            XmlDocument document = element.OwnerDocument;
            if (_totalFrames > 0)
            {
                element.SetAttribute("TotalFrames", _totalFrames.ToString());
            }
            Actor[] actors = GetAllActors();
            for (int i = 0; i < actors.Length; i++)
            {
                XmlElement xmlActor = document.CreateElement("Actor");
                xmlActor.SetAttribute("Index", i.ToString());
                xmlActor.SetAttribute("IsVisible", actors[i].IsVisible.ToString());
                for (int k = 0; k < actors[i].HasKeyZero.Length; k++)
                {
                    if (actors[i].HasKeyZero[k])
                    {
                        xmlActor.SetAttribute("HasKeyZero" + k, "True");
                    }
                }
                foreach (Envelope envelope in actors[i].GetEnvelopes())
                {
                    XmlElement xmlEnvelope = document.CreateElement("Envelope");
                    envelope.WriteToXml(xmlEnvelope);
                    xmlActor.AppendChild(xmlEnvelope);
                }
                element.AppendChild(xmlActor);
            }
        }

        /// <summary>
        /// Reads what WriteToXml wrote into the actors of the same places; an actor whose place is
        /// past the entities now present is skipped.
        /// </summary>
        public void ReadFromXml(Package package, XmlElement element)
        {
            if (element.HasAttribute("TotalFrames"))
            {
                _totalFrames = int.Parse(element.GetAttribute("TotalFrames"));
            }
            Actor[] actors = GetAllActors();
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement xmlActor = node as XmlElement;
                if (xmlActor == null || xmlActor.Name != "Actor")
                {
                    continue;
                }
                int index = int.Parse(xmlActor.GetAttribute("Index"));
                if (index < 0 || index >= actors.Length)
                {
                    continue;
                }
                Actor actor = actors[index];
                if (xmlActor.HasAttribute("IsVisible"))
                {
                    actor.IsVisible = bool.Parse(xmlActor.GetAttribute("IsVisible"));
                }
                for (int k = 0; k < actor.HasKeyZero.Length; k++)
                {
                    actor.HasKeyZero[k] = xmlActor.GetAttribute("HasKeyZero" + k) == "True";
                }
                Envelope[] envelopes = actor.GetEnvelopes();
                int e = 0;
                foreach (XmlNode child in xmlActor.ChildNodes)
                {
                    XmlElement xmlEnvelope = child as XmlElement;
                    if (xmlEnvelope != null && xmlEnvelope.Name == "Envelope" && e < envelopes.Length)
                    {
                        envelopes[e++].ReadFromXml(xmlEnvelope);
                    }
                }
            }
        }
    }
}
