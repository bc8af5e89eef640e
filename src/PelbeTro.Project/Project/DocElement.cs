/*
 * Holds one repeatable document element: an element id, a repeat count, page bounds and a list of
 * scene entities, with XML save and load into a package and deep cloning. Static properties carry
 * print and repeat state shared by every instance. Load rebuilds each scene by invoking the
 * parameterless constructor of a given entity type, loading it from XML when it implements
 * ISerialize and clipping it to the paper zone chosen by ElementId.
 */
using System.Collections.Generic;
using System.IO.Packaging;
using System.Xml;
using System.Windows;
using System.Windows.Media;
using PelbeTro.Design;
using System;

namespace PelbeTro.Project
{
    public class DocElement : DependencyObject
    {
        /// <summary>
        /// Backing field for PrintIndexCount, whose setter keeps it at least 1: setting 0 or -3
        /// stores 1.
        /// </summary>
        private static int _printIndexCount = 1;

        /// <summary>
        /// -1 until assigned or loaded; Load uses it as the key into paper.Zones.
        /// </summary>
        private int _elementId = -1;
        private int _repeat = 1;
        private List<IEntity> _entities = new List<IEntity>();

        public DocElement()
        {
            // Marks the element as draggable and accepting drops above and below, in both tree
            // views and list boxes.
            base.SetValue(PelbeTro.Controls.DragTreeViewItem.IsDraggableProperty, true);
            base.SetValue(PelbeTro.Controls.DragTreeViewItem.CanDropTopProperty, true);
            base.SetValue(PelbeTro.Controls.DragTreeViewItem.CanDropBottomProperty, true);
            base.SetValue(PelbeTro.Controls.DragListBoxItem.IsDraggableProperty, true);
            base.SetValue(PelbeTro.Controls.DragListBoxItem.CanDropTopProperty, true);
            base.SetValue(PelbeTro.Controls.DragListBoxItem.CanDropBottomProperty, true);
        }

        /// <summary>
        /// Static, so one value is shared by all elements.
        /// </summary>
        static public int RepeatIndex
        {
            get;
            set;
        }

        static public int PrintIndex
        {
            get;
            set;
        }

        static public bool NeedRepeatUpdate
        {
            get;
            set;
        }

        static public int PrintIndexCount
        {
            get
            {
                return _printIndexCount;
            }
            set
            {
                _printIndexCount = System.Math.Max(1, value);
            }
        }

        public int ElementId
        {
            get
            {
                return _elementId;
            }
            set
            {
                _elementId = value;
            }
        }

        public int FirstPage
        {
            get;
            set;
        }

        public int LastPage
        {
            get;
            set;
        }

        public int Repeat
        {
            get
            {
                return _repeat;
            }
            set
            {
                _repeat = value;
            }
        }

        public List<IEntity> Entities
        {
            get
            {
                return _entities;
            }
        }

        /// <summary>
        /// Copies Repeat and ElementId and clones each entity, forcing a measure, arrange and
        /// layout pass on every copy; FirstPage and LastPage are not copied. The loop casts each
        /// IEntity to Entity, so any other entity type throws InvalidCastException.
        /// </summary>
        public DocElement Clone()
        {
            DocElement elem = new DocElement();
            elem.Repeat = Repeat;
            elem.ElementId = _elementId;

            foreach (Entity entity in Entities)
            {
                Entity scene = entity.Clone() as Entity;
                scene.InvalidateMeasure();
                scene.InvalidateArrange();
                scene.UpdateLayout();
                elem.Entities.Add(scene);
            }

            return elem;
        }

        /// <summary>
        /// Writes ElementId and Repeat as attributes and a Scenes child holding one Scene element
        /// per entity that implements ISerialize; other entities are skipped and do not come back
        /// on Load.
        /// </summary>
        public void Save(Package package, XmlElement element)
        {
            XmlDocument doc = element.OwnerDocument;
            XmlAttribute att = doc.CreateAttribute("ElementId");
            att.Value = ElementId.ToString();
            element.Attributes.Append(att);

            XmlAttribute att2 = doc.CreateAttribute("Repeat");
            att2.Value = Repeat.ToString();
            element.Attributes.Append(att2);

            XmlElement ele = doc.CreateElement("Scenes");

            foreach (IEntity entity in Entities)
            {
                if (entity is ISerialize)
                {
                    XmlElement ele2 = doc.CreateElement("Scene");
                    (entity as ISerialize).Save(package, ele2);
                    ele.AppendChild(ele2);
                }
            }

            element.AppendChild(ele);
        }

        /// <summary>
        /// Reads the attributes, then creates one entity of the given type per child of the first
        /// Scenes element. Without a parameterless constructor only the attributes are read; a
        /// missing attribute or Scenes element fails.
        /// </summary>
        public void Load(Package package, Paper paper, XmlElement element, Type type)
        {
            try
            {
                ElementId = int.Parse(element.Attributes["ElementId"].Value);
                Repeat = int.Parse(element.Attributes["Repeat"].Value);

                System.Reflection.ConstructorInfo info = type.GetConstructor(new Type[] { });
                if (info != null)
                {
                    XmlNodeList Scenes = element.GetElementsByTagName("Scenes");

                    foreach (XmlElement ele in Scenes[0].ChildNodes)
                    {
                        IEntity scene = info.Invoke(null) as IEntity;

                        if (scene is ISerialize)
                        {
                            (scene as ISerialize).Load(package, ele);
                        }

                        // Assumes the constructed object is an IEntity and a UIElement; otherwise
                        // these calls fail with a null reference.
                        scene.UpdateContent();
                        
                        (scene as UIElement).ClipToBounds = true;
                        
                        try
                        {
                            // Any failure fetching the zone clip, such as an ElementId with no
                            // zone, is ignored and the scene keeps its own geometry.
                            scene.Geometry = paper.Zones[ElementId].Element.Clip.Geometry;
                        }
                        catch (Exception)
                        {
                        }
                        
                        Entities.Add(scene);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a plain Exception carrying only the original
                // message.
                throw new Exception(ex.Message);
            }
        }
    }
}
