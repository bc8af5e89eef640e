/*
 * Defines a design-canvas entity that owns a collection of child entities and manages their
 * selection and lock state. Selection and locking are WPF attached properties: a locked object is
 * kept unselected by the setter, by the coercion callback and by the lock change callback. Changes
 * to the children collection and removals of selected visuals are passed up to the root Scene,
 * which holds the shared selection list and reacts to structural changes. Save and Load recurse
 * through the tree, writing each child into an Entities element named by its type and recreating
 * children by reflection from those names.
 */
using System;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Xml;
using PelbeTro.Controls;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Design
{
	/// <summary>
	/// ContainerEntity is the base class for the Scene class. It represents generic design canvas that can contain 
	/// any number of child elements.
	/// </summary>
	[System.Windows.Markup.ContentProperty("Children")]
    public class ContainerEntity : Entity
	{
        /// <summary>
        /// UpdateSelectedItems writes into the root scene's instance of this list, not into the
        /// list of the container it is called on.
        /// </summary>
        protected List<Entity> _selectedItems = new List<Entity>();
			
		public ContainerEntity()
		{
            UserName = Utilities.Helpers.StringTableHelper.GetString(typeof(ContainerEntity), "ContainerEntity");

            // All three drop positions (top, center, bottom) are allowed on containers; Scene
            // turns top and bottom off again after this constructor runs.
            this.SetValue(DragTreeViewItem.CanDropTopProperty, true);
            this.SetValue(DragTreeViewItem.CanDropCenterProperty, true);
            this.SetValue(DragTreeViewItem.CanDropBottomProperty, true);

            // Collection changes are forwarded only when Children is the backing _children
            // collection.
            if (Children == _children)
            {
                Children.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(_children_CollectionChanged);
            }
		}

        /// <summary>
        /// The flag is ignored; this overload sets the same name and drop flags but never
        /// subscribes to collection changes, so changes to its children are not forwarded to the
        /// scene.
        /// </summary>
        public ContainerEntity(bool dummy)
        {
            UserName = Utilities.Helpers.StringTableHelper.GetString(typeof(ContainerEntity), "ContainerEntity");

            this.SetValue(DragTreeViewItem.CanDropTopProperty, true);
            this.SetValue(DragTreeViewItem.CanDropCenterProperty, true);
            this.SetValue(DragTreeViewItem.CanDropBottomProperty, true);
        }

        private void _children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Walks up the Parent chain; if this container is not under a Scene, no scene is found
            // and the change is not forwarded.
            Scene scene = Scene.GetScene(this);
            if (scene != null)
            {
                scene.OnChildrenChanged(this, e);
            }
        }

        /// <summary>
        /// Recurses through Parent while it is a ContainerEntity and returns the highest container,
        /// starting from the argument rather than this instance. For a tree Scene &gt; Group &gt;
        /// Sub, passing Sub returns the Scene.
        /// </summary>
        public ContainerEntity GetTopContainerEntity(ContainerEntity container)
        {
            if (container.Parent as ContainerEntity != null)
            {
                return GetTopContainerEntity(container.Parent as ContainerEntity);
            }
            return container;
        }

        public List<Entity> SelectedItems
        {
            get { return _selectedItems; }
        }

        /// <summary>
        /// Rebuilds the scene-wide selection from this container's direct children only: the
        /// scene's list is cleared first, so selected entities in other containers drop out of it.
        /// Null children are skipped.
        /// </summary>
        public virtual void UpdateSelectedItems()
        {
            Scene scene = Scene.GetScene(this);
            scene._selectedItems.Clear();

            foreach (Entity entity in this.Children)
            {
                if (entity != null && ContainerEntity.GetIsSelected(entity))
                {
                    scene._selectedItems.Add(entity);
                }
            }
        }

        /// <summary>
        /// Attached flag, false by default, whose coercion forces false whenever IsLocked is true
        /// on the same object; the change callback does nothing.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.RegisterAttached("IsSelected",
            typeof(bool), typeof(ContainerEntity),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(IsSelectedPropertyChanged),
                new CoerceValueCallback(CoerceIsSelectedProperty)));

        /// <summary>
        /// Get the value for the <b>IsSelected</b> property.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetIsSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsSelectedProperty);
        }

        /// <summary>
        /// Set the value of the <b>IsSelected</b> property.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetIsSelected(DependencyObject obj, bool value)
        {
            // Deselecting always goes through; selecting a locked object is skipped, so
            // SetIsSelected(locked, true) leaves it unchanged.
            if (!value || !GetIsLocked(obj))
            {
                obj.SetValue(IsSelectedProperty, value);
            }
        }

        private static void IsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        private static object CoerceIsSelectedProperty(DependencyObject d, object value)
        {
            // Runs on every write of IsSelected, including direct SetValue calls that bypass
            // SetIsSelected.
            if ((bool)d.GetValue(ContainerEntity.IsLockedProperty))
            {
                return false;
            }
            else
            {
                return value;
            }

        }

        /// <summary>
        /// Attached lock flag, false by default; its change callback clears IsSelected when the
        /// lock turns on.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty =
        DependencyProperty.RegisterAttached("IsLocked",
            typeof(bool), typeof(ContainerEntity),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(IsLockedPropertyChanged)));

        /// <summary>
        /// Get the value of the <b>IsLocked</b> property.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetIsLocked(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsLockedProperty);
        }

        /// <summary>
        /// Set the value of the <b>IsLocked</b> property.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetIsLocked(DependencyObject obj, bool value)
        {
            obj.SetValue(IsLockedProperty, value);

            // Locking a selected object deselects it; unlocking leaves the selection as it is.
            if (value && GetIsSelected(obj))
            {
                ContainerEntity.SetIsSelected(obj, false);
            }
        }

        private static void IsLockedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // WPF coerces IsSelected only when IsSelected itself is written, so a lock set by
            // plain SetValue would not clear an existing selection without this explicit reset.
            if ((bool)e.NewValue)
            {
                d.SetValue(ContainerEntity.IsSelectedProperty, false);
            }
        }

        /// <summary>
        /// Override of the <b>OnVisualChildrenChanged</b> to facilitate accounting of selected items.
        /// </summary>
        /// <param name="visualAdded"></param>
        /// <param name="visualRemoved"></param>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // The removed visual still carries IsSelected true at this point, so the selection
            // list is rebuilt without it.
            if (visualRemoved != null && ContainerEntity.GetIsSelected(visualRemoved))
            {
                this.UpdateSelectedItems();
            }
        }

		/// <summary>
		/// Writes the base data first, then appends one Entities element holding one element per
		/// child, named by the child's full type name so Load can recreate it.
		/// </summary>
		public override void Save(Package package, XmlElement element)
		{	
			XmlDocument document = element.OwnerDocument;
			base.Save(package, element);

            XmlElement xmlEntities = document.CreateElement("Entities");
            XmlElement xmlEntity;
            foreach(Entity entity in Children)
            {
                xmlEntity = document.CreateElement(entity.GetType().ToString());
                // Each child writes itself, so nested containers produce nested Entities elements.
                entity.Save(package, xmlEntity);
                xmlEntities.AppendChild(xmlEntity);
            }
            element.AppendChild(xmlEntities);
		}

        public override void Load(Package package, XmlElement element)
        {
            base.Load(package, element);

            // GetElementsByTagName searches all descendants in document order, and this
            // container's own Entities element comes before those nested inside it, so index 0 is
            // taken. Save always writes this element, and Load needs it to be present.
            XmlNodeList xmlEntities = element.GetElementsByTagName("Entities");
            foreach (XmlElement xmlEntity in xmlEntities[0].ChildNodes)
            {
                // An error for one child is traced and that child is skipped; the remaining
                // children still load.
                try { 
                // Type.GetType with a name that has no assembly part only searches the calling
                // assembly and mscorlib, so types from other assemblies are found by the scan
                // below.
                Type type = Type.GetType(xmlEntity.Name);
                if (type == null)
                {
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (Assembly assembly in assemblies)
                    {
                        // Only public exported types of assemblies already loaded are matched on
                        // FullName; the first match in assembly order wins.
                        type = new List<Type>(assembly.GetExportedTypes()).Find(delegate(Type t) { return t.FullName == xmlEntity.Name; });                        
                        if (type != null)
                        {
                            break;
                        }
                    }
                }

                if (type == null)
                {
                    throw new Exception("The type " + xmlEntity.Name + " hasn't been resolved. It's probably in a 'out of Type.GetType()'s range' assembly");
                }

                // Each child type needs a public parameterless constructor.
                System.Reflection.ConstructorInfo constructor = type.GetConstructor(new Type[0]);
                if (constructor != null)
                {
                    Entity entity = constructor.Invoke(null) as Entity;

                    // The entity is loaded before Add, so collection change handlers and the scene
                    // see it with its saved state.
                    entity.Load(package, xmlEntity);
                    Children.Add(entity);
                }
                else
                {
                    throw new Exception("Cannot instantiate an object of type " + xmlEntity.Name + ".");
                }
                }
                catch (Exception e)
                {
                    e.TraceException();
                }
            }
        }

        public override void UpdateContent()
        {
            // The base content is refreshed first, then the children, recursing depth first
            // through nested containers.
            base.UpdateContent();

           foreach (Entity entity in Children)
           {
               entity.UpdateContent();
           }
        }
	}
}
