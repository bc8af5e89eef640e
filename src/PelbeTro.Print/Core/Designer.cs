/*
 * Runs the print-layout editing surface. It layers zoom, pan, grid, zone, clip, selection,
 * object-creation and drag adorners over the scene shown in the artboard, and passes mouse and
 * keyboard input to whichever tool ToolManager reports as active. OnApplyTemplate builds the
 * template-bound parts once: zoom, pan, grid and zone adorners, the rulers and the zoom buttons.
 * OnChildChanged and Scene_ActiveContainerChanged then tear down and rebuild the container-bound
 * adorners through ClearAdorner and InitAdorner whenever the scene or its active container
 * changes. Ruler ticks are saved into the outgoing PrintContainerEntity before a switch and
 * reloaded after it, and dropped data becomes new entities registered with the scene's undo
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PelbeTro.Controls;
using PelbeTro.Controls.Adorners;
using PelbeTro.Design;
using PelbeTro.Plugin;
using PelbeTro.Print.Adorners;
using PelbeTro.Print.Converters;
using PelbeTro.Print.Properties;
using PelbeTro.Project.Design;
using PelbeTro.Project.Design.Adorners;
using PelbeTro.Project.Design.Commands;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Project.Design.UndoActions;
using PelbeTro.Project.Extensions;
using PelbeTro.Utilities;
using PelbeTro.Photos;
using PelbeTro.IO;
using NovaRegister;
using MitaVik;
using System.Windows.Data;
using PelbeTro.Utilities.Helpers;
using Orientation = System.Windows.Controls.Orientation;

namespace PelbeTro.Print.Core
{
    public class Designer : Artboard2, IDesigner
    {
        #region Member
        /// <summary>
        /// Static, so it refers to the most recently constructed Designer; the zoom button
        /// handlers, the drop code and the selection refreshes go through it rather than through
        /// this.
        /// </summary>
        private static Designer _currentDesigner = null;
        /// <summary>
        /// Created by InitAdorner for the current active container and set to null by ClearAdorner.
        /// Every container switch therefore replaces it with a new instance.
        /// </summary>
        private SelectionAdorner _selectionAdorner = null;
        /// <summary>
        /// Has the same lifetime as the selection adorner. Because a new one is built on each
        /// container switch, Scene_ActiveContainerChanged copies the old one's EntityType across to
        /// keep the chosen shape tool.
        /// </summary>
        private CreateObjectAdorner _createObjectAdorner = null;
        /// <summary>
        /// Built once in OnApplyTemplate on the zoom content presenter rather than on a container,
        /// so it survives container switches.
        /// </summary>
        private ZoomAdorner _zoomAdorner = null;
        /// <summary>
        /// Also built in OnApplyTemplate. InitAdorner and ClearAdorner call its gesture methods, so
        /// the template must be applied before the first container is initialised.
        /// </summary>
        private PanAdorner _panAdorner = null;
        /// <summary>
        /// Created and discarded together with the selection adorner in InitAdorner and
        /// ClearAdorner.
        /// </summary>
        private ClipAdorner _clipAdorner = null;
        /// <summary>
        /// Created in OnApplyTemplate. Afterwards it is only invalidated, when a tool deactivates
        /// and when the scroll bars update.
        /// </summary>
        private ZoneAdorner _zoneAdorner = null;
        /// <summary>
        /// Shared by all designers. Only the first InitAdorner call creates it, on that designer's
        /// adorner layer. The drag handlers treat its Child as a Canvas for the combine hint.
        /// </summary>
        private static DragAdorner _dragAdorner = null;

        #region CurrentDesigner
        public static Designer CurrentDesigner
        {
            get { return _currentDesigner; }
        }
        #endregion

        #region SelectionAdorner
        public SelectionAdorner SelectionAdorner
        {
            get { return _selectionAdorner; }
        }
        #endregion

        #region CreateObjectAdorner
        public CreateObjectAdorner CreateObjectAdorner
        {
            get { return _createObjectAdorner; }
        }
        #endregion

        #region ZoomAdorner
        public ZoomAdorner ZoomAdorner
        {
            get { return _zoomAdorner; }
        }
        #endregion

        #region PanAdorner
        public PanAdorner PanAdorner
        {
            get { return _panAdorner; }
        }
        #endregion

        #region ClipAdorner
        public ClipAdorner ClipAdorner
        {
            get { return _clipAdorner; }
        }
        #endregion Member

        #region FileManager
        public FileManager FileManager
        {
            get { return FileManager.Current; }
        }
        #endregion

        #region DragAdorner
        public static DragAdorner DragAdorner
        {
            get { return _dragAdorner; }
        }
        #endregion

        #region CurrentUnit
        /// <summary>
        /// Unit name that is passed with "idu" to Unit.Convert to get a scale factor. Setting it
        /// persists the choice and rescales the selection, the grid and both rulers through
        /// OnCurrentUnitChanged.
        /// </summary>
        public string CurrentUnit
        {
            get { return (string)GetValue(CurrentUnitProperty); }
            set { SetValue(CurrentUnitProperty, value); }
        }

        /// <summary>
        /// The default is null; OnApplyTemplate sets "inch". Because this is a dependency property,
        /// assigning the value it already holds does not run the change callback.
        /// </summary>
        public static readonly DependencyProperty CurrentUnitProperty =
            DependencyProperty.Register("CurrentUnit", typeof(string), typeof(Designer),
            new UIPropertyMetadata(null, OnCurrentUnitChanged));

        private static void OnCurrentUnitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Designer)d).OnCurrentUnitChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Raises the bubbling CurrentUnitChanged event first and then saves the new unit to the
        /// settings. After that it pushes the idu-per-unit factor to the live selection, the grid
        /// and the rulers.
        /// </summary>
        protected virtual void OnCurrentUnitChanged(string oldValue, string newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<string>(oldValue, newValue,
                CurrentUnitChangedEvent));
            
            // Saved on every change, including the initial "inch" assignment made when the
            // template is applied.
            Settings.Default.CurrentUnit = newValue;
            Settings.Default.Save();
            
            // UnitCoeff is the same idu-per-unit factor that InitAdorner gives each newly built
            // selection adorner, so both paths agree.
            if (SelectionAdorner != null && SelectionAdorner.Selection != null)
                SelectionAdorner.Selection.UnitCoeff = Unit.Convert(newValue, "idu");

            if (GridAdorner != null)
            {
                // The grid starts at five units. While that is below 100 idu, it is enlarged to
                // whole multiples of 25 units. Example: if one unit is 2 idu, c is 10, and the
                // loop sets 50 and then 100 and stops, so a square is 100 idu (50 units). The loop
                // only ends once the size reaches 100, which needs a positive conversion factor.
                var d = 1;
                var n = 5;
                var c = Unit.Convert(newValue, "idu") * n;
                GridAdorner.SquareSize = c; // idu
                while (GridAdorner.SquareSize < 100)
                {
                    GridAdorner.SquareSize = (d * (c * n));
                    d++;
                }
            }
        
            if (HorizontalRuler != null)
            {
                HorizontalRuler.Unit = newValue;
            }
            if (VerticalRuler != null)
            {
                VerticalRuler.Unit = newValue;
            }
        }

        /// <summary>
        /// Routed wrapper around CurrentUnitChangedEvent. Because the event bubbles, ancestors of
        /// the designer can also observe unit changes.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<string> CurrentUnitChanged
        {
            add { AddHandler(CurrentUnitChangedEvent, value); }
            remove { RemoveHandler(CurrentUnitChangedEvent, value); }
        }

        public static readonly RoutedEvent CurrentUnitChangedEvent
            = EventManager.RegisterRoutedEvent("CurrentUnitChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<string>), typeof(Designer));
        #endregion

        #endregion

        #region Texts
        /// <summary>
        /// The "combine" hint shown inside the drag adorner's Canvas. DragOver creates it and
        /// removes it again, and Drop removes it.
        /// </summary>
        private TextBlock _textBlock = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Runs once before any Designer exists, so the RichText default text applies to every
        /// instance.
        /// </summary>
        static Designer()
        {
            RichText.DefaultText = "";
        }

        /// <summary>
        /// Wires drag/drop, layout, content and tool events, and registers the file systems. Any
        /// exception is shown in a message box, and the designer is left partly wired.
        /// </summary>
        public Designer()
            :
            base()
        {
            try
            {
                // Each new Designer replaces the static CurrentDesigner.
                _currentDesigner = this;

                // Persists ruler visibility on every change. OnIsRulerVisibleChanged below saves
                // the same value as well.
                IsRulerVisibleChanged += (sender, e) =>
                    {
                        Settings.Default.IsRulerVisible = e.NewValue;
                        Settings.Default.Save();
                    };

                AllowDrop = true;
                ChildChanged += OnChildChanged;

                // Preview (tunnelling) drag events let the designer move the drag adorner and set
                // effects before the elements under the pointer see the drag. The Drop handler
                // uses the bubbling event.
                PreviewDragEnter += Designer_DragEnter;
                PreviewDragOver += new DragEventHandler(Designer_DragOver);
                PreviewDragLeave += Designer_DragLeave;

                LayoutChanged += Designer_LayoutChanged;

                Drop += Designer_Drop;

                // Registers file systems under the keys "_file1" and "nova". The drop and photo
                // code later resolves filenames through FileManager.Current and compares the
                // resolved file system's type with LocalFileSystem.
                FileManager.Assign("_file1", new Uri("file:///"));
                FileManager.Assign("nova", new NovaFileSystem(new Uri("nova://")));

                // The designer's cursor follows the active tool through these two handlers.
                ToolManager.Current.ToolActivated += Current_ToolActivated;
                ToolManager.Current.ToolDeactivated += Current_ToolDeactivated;

                // Not focusable itself. UserInputAndFocus moves keyboard focus to the active tool
                // instead.
                Focusable = false;

                ContentChanged += new RoutedPropertyChangedEventHandler<object>(Designer_ContentChanged);

                // Leaves 100 units of space left and right and 20 top and bottom around the
                // content.
                Padding = new Thickness(100, 20, 100, 20);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

       
        /// <summary>
        /// Shows the shared drag adorner at the pointer, in designer coordinates, but only when
        /// something has put content into it. This relies on InitAdorner having created the
        /// adorner.
        /// </summary>
        void Designer_DragEnter(object sender, DragEventArgs e)
        {
            if (_dragAdorner.Child != null)
            {
                var hitPoint = e.GetPosition(this);
                _dragAdorner.LeftOffset = hitPoint.X;
                _dragAdorner.TopOffset = hitPoint.Y;
                _dragAdorner.Visibility = Visibility.Visible;
            }
        }

        void Designer_DragOver(object sender, DragEventArgs e)
        {
            // Only internal object lists (IList<object>) and shell file drops are accepted.
            // Anything else gets DragDropEffects.None.
            if (e.Data.GetDataPresent(typeof(IList<object>)) ||
                e.Data.GetDataPresent("FileDrop"))
                e.Effects = DragDropEffects.Copy;
            else e.Effects = DragDropEffects.None;

            if (_dragAdorner.Child != null)
            {
                var hitPoint = e.GetPosition(this);

                _dragAdorner.LeftOffset = hitPoint.X;
                _dragAdorner.TopOffset = hitPoint.Y;
            }

            // While hovering, the container under the pointer becomes the scene's active
            // container. The inequality check keeps that assignment, and whatever it triggers,
            // from repeating on every DragOver event.
            var currentContainer = _selectionAdorner.GetContainerAt2(Scene.Current, e.GetPosition(Scene.Current));
            if (currentContainer != null && Scene.Current.ActiveContainer != currentContainer)
                Scene.Current.ActiveContainer = currentContainer;
            #region
            // The hint is removed on every DragOver and rebuilt only when its conditions still
            // hold, so it disappears as soon as the pointer leaves a matching entity.
            if (_textBlock != null)
            {
                ((Canvas)DragAdorner.Child).Children.Remove(_textBlock);
                _textBlock = null;
            }
            var datas = e.Data.GetData(typeof(IList<object>)) as IList<object>;

            if (datas != null && datas.Count == 1)
            {
                #region
                // Children are walked in Reverse so that the topmost entity under the pointer is
                // tested first. The break stops at the first hit, even when that entity does not
                // qualify for the hint.
                var obj = datas[0];
                foreach (Entity entity in Scene.Current.ActiveContainer.Children.Reverse)
                {
                    if (entity.HitTest(e.GetPosition(Scene.Current)))
                    {
                        // The hint appears for a path over an entity that has a photo, or for a
                        // photo over such an entity when Photo.CanReplacePhoto is set. These are
                        // the two cases Designer_Drop handles when Ctrl is held.
                        if ((obj is System.Windows.Shapes.Path && entity.Photo != null) || (obj is Photo && Photo.CanReplacePhoto && entity.Photo != null))
                        {
                            if (_textBlock == null)
                            {
                                // The text comes from the string table entry "combineText" and is
                                // drawn 20 units above the drag adorner's centre on a white
                                // background.
                                _textBlock = new TextBlock()
                                {
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                                    Text = StringTableHelper.GetString(typeof(Designer), "combineText"),
                                    Background = Brushes.White,
                                    RenderTransform = new TranslateTransform(0, -20) 
                                };
                                ((Canvas)DragAdorner.Child).Children.Add(_textBlock);
                            }
                        }
                        break;
                    }
                }
                #endregion
            }

            #endregion
        }

        void Designer_DragLeave(object sender, DragEventArgs e)
        {
            if (_dragAdorner.Child != null)
            {
                _dragAdorner.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Converts dropped data into entities in the active container. hitPoint is in the active
        /// container's coordinates, and each item added through the offset branches advances it by
        /// (10,10). Example: three paths dropped at (50,50) land at (50,50), (60,60) and (70,70).
        /// </summary>
        void Designer_Drop(object sender, DragEventArgs e)
        {
            if (_textBlock != null)
            {
                ((Canvas)DragAdorner.Child).Children.Remove(_textBlock);
                _textBlock = null;
            }
            // Read before any entity is added. Later items are staggered from this point, while
            // photos are placed at the original drop point.
            var hitPoint = e.GetPosition(Scene.Current.ActiveContainer);
            var offsetPoint = new Vector(10, 10);

            // Photos are not added one by one. They are collected here and passed together to
            // Scene.AddPhotosAt at the drop position.
            PhotoCollection unknowns = new PhotoCollection();
            if (e.Data.GetDataPresent(typeof(IList<object>)))
            {
                e.Effects = DragDropEffects.Copy;
                var datas = e.Data.GetData(typeof(IList<object>)) as IList<object>;

                // With Left Ctrl held and a single item, the topmost entity under the pointer is
                // combined with the item instead of receiving a new entity. When no entity is hit,
                // the item falls through to the normal add loop below.
                if (datas.Count == 1 && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    var obj = datas[0];
                    foreach (Entity entity in Scene.Current.ActiveContainer.Children.Reverse)
                    {
                        if (entity.HitTest(e.GetPosition(Scene.Current)))
                        {
                            if (obj is System.Windows.Shapes.Path && entity.Photo != null)
                            {
                                // The dropped path becomes a new shape at the photo entity's
                                // position and takes over its fill, size and photo. AddGeometryAt
                                // has already registered the add. The extra AddAction (flag false,
                                // "delete" label) records the removal of the old entity so that
                                // undo can bring it back.
                                var newEntity = (Entity)AddGeometryAt(((System.Windows.Shapes.Path)obj).Data, entity.Position);
                                Scene.Current.UndoManager.Register(new AddAction(new object[] { entity }, false, 
                                    StringTableHelper.GetString(typeof(AddAction), "delete")));
                                newEntity.FillSource = entity.FillSource;
                                newEntity.Width = entity.Width;
                                newEntity.Height = entity.Height;
                                Scene.Current.ActiveContainer.Children.Remove(entity);
                                CurrentDesigner.SelectionAdorner.UpdateSelectedItems();
                                _dragAdorner.Visibility = Visibility.Collapsed;
                                // A new Photo is created from the old filename and given the old
                                // effects before Reload, so the new shape shows the same processed
                                // image.
                                newEntity.Photo = new Photo(entity.Photo.Filename);
                                newEntity.Photo.Effects = entity.Photo.Effects;
                                newEntity.Photo.Reload();
                                // Emptying the list stops the foreach below from also adding the
                                // item as a standalone entity.
                                datas.Clear();
                            }

                            if (obj is Photo && Photo.CanReplacePhoto && entity.Photo != null)
                            {
                                var newPhoto = obj as Photo;
                                var realFile = FileManager.Current.Find(newPhoto.Filename);
                                // The old photo is recorded against Entity.PhotoProperty before
                                // the swap, so undo restores it.
                                Scene.Current.UndoManager.Register(new DependencyPropertyAction(entity,
                                    entity.Photo, Entity.PhotoProperty));       
                                // FillSource is set to the filename only when FileManager resolves
                                // the file to something other than LocalFileSystem.
                                if (!FileManager.Current[realFile].GetType().Equals(typeof(LocalFileSystem)))
                                    entity.FillSource = newPhoto.Filename;
                                entity.Photo = newPhoto;
                                datas.Clear();
                            }
                            break;
                        }
                    }
                }

                // Paths, containers and metafile canvases go through their helpers, which add and
                // register undo themselves. Plain entities are cloned, and converters produce an
                // entity, which is then centred and registered below.
                foreach (var data in datas)
                {
                    Entity newEntity = null;
                    if (data is Photo)
                    {
                        unknowns.Add(new Photo((data as Photo).Filename));
                    }
                    else if (data is System.Windows.Shapes.Path)
                    {
                        AddGeometryAt(((System.Windows.Shapes.Path)data).Data, hitPoint);
                        hitPoint = hitPoint + offsetPoint;
                    }
                    else if (data is ContainerEntity)
                    {
                        AddContainerEntityAt(data as ContainerEntity, hitPoint);
                        hitPoint = hitPoint + offsetPoint;
                    }
                    else if (data is Entity)
                        newEntity = (Entity)((Entity)data).Clone();
                    else if (data is IEntityConverter)
                        newEntity = ((IEntityConverter)data).ToEntity();
                    else if (data is Canvas && ((Canvas)data).Tag != null && ((Canvas)data).Tag is string)
                    {
                        AddMetafileAt(((Canvas)data).Tag as string, hitPoint);
                        hitPoint = hitPoint + offsetPoint;
                    }

                    if (newEntity != null)
                    {
                        // The entity is centred on hitPoint while keeping its own position as an
                        // offset. Example: a 100×40 entity at (0,0) dropped at (200,100) lands at
                        // (150,80).
                        newEntity.Position = new Point(newEntity.Position.X + hitPoint.X - newEntity.Width / 2,
                                               newEntity.Position.Y + hitPoint.Y - newEntity.Height / 2);
                        Scene.Current.ActiveContainer.Children.Add(newEntity);
                        Scene.Current.UndoManager.Register(new AddAction(new object[] { newEntity }, true, StringTableHelper.GetString(typeof(AddAction), "add")));

                        hitPoint = hitPoint + offsetPoint;
                    }
                }

                // Collected photos are placed together at the drop point, not at the staggered
                // hitPoint.
                if (unknowns.Count > 0)
                    Scene.Current.AddPhotosAt(unknowns, e.GetPosition(Scene.Current.ActiveContainer));

            }

            // The extension is matched exactly, so ".WMF" or any other file type goes to the photo
            // branch. The unknowns collection is shared with the object-list branch above and is
            // cleared only at the end of this branch.
            if (e.Data.GetDataPresent("FileDrop"))
            {
                e.Effects = DragDropEffects.Copy;
                var newFiles = e.Data.GetData("FileDrop") as string[];
                foreach (var newFile in newFiles)
                {
                    switch (System.IO.Path.GetExtension(newFile))
                    {
                        case ".wmf":
                        case ".emf":
                        case ".xaml":
                            AddMetafileAt(newFile, hitPoint);
                            hitPoint = hitPoint + offsetPoint;
                            break;

                        default :
                            unknowns.Add(new Photo(newFile));
                            break;
                    }
                }

                if (unknowns.Count > 0)
                    Scene.Current.AddPhotosAt(unknowns, e.GetPosition(Scene.Current.ActiveContainer));

                unknowns.Clear();
            }
        }

        /// <summary>
        /// Creates a metafile entity from a file name and fits it into a 200-unit box that keeps
        /// the aspect ratio of the loaded content. Any exception is shown in a message box instead
        /// of being propagated.
        /// </summary>
        public void AddMetafileAt(string fileName, Point start)
        {
            try
            {
                var newMetafile = new MetafileEntity();
                newMetafile.UriSource = fileName;
                newMetafile.Stretch = Stretch.Fill;
                // The content size is used only when both dimensions are real and positive.
                // Otherwise the entity falls back to 200×200.
                if (newMetafile.Viewbox.Child != null && !Double.IsNaN(((FrameworkElement)newMetafile.Viewbox.Child).Width) &&
                    !Double.IsNaN(((FrameworkElement)newMetafile.Viewbox.Child).Height) && ((FrameworkElement)newMetafile.Viewbox.Child).Width > 0 &&
                    ((FrameworkElement)newMetafile.Viewbox.Child).Height > 0)
                {
                    var w = ((FrameworkElement)newMetafile.Viewbox.Child).Width;
                    var h = ((FrameworkElement)newMetafile.Viewbox.Child).Height;
                    // The longer side becomes 200. Example: content 400×100 gives 200×50; a square
                    // gives 200×200, because both formulas then reduce to 200.
                    newMetafile.Width = w > h ? 200 : 200 * w / h;
                    newMetafile.Height = h > w ? 200 : 200 * h / w;
                }
                else
                {
                    newMetafile.Width = 200;
                    newMetafile.Height = 200;
                }
                // start is added to whatever position the new entity already has.
                newMetafile.Position = new System.Windows.Point(
                         newMetafile.Position.X + start.X,
                         newMetafile.Position.Y + start.Y);

                // Add to the scene and to the undo/redo stack
                Scene.Current.ActiveContainer.Children.Add(newMetafile);
                Scene.Current.UndoManager.Register(new AddAction(new object[] { newMetafile }, true, StringTableHelper.GetString(typeof(AddAction), "add")));
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Clones every child of a ContainerEntity into the active container and registers them all
        /// as one undo step, then selects them. Containers with no children, and non-container
        /// arguments, add nothing.
        /// </summary>
        public void AddContainerEntityAt(IEntity containerEntity, Point start)
        {
            if (containerEntity is ContainerEntity && (containerEntity as ContainerEntity).Children.Count > 0)
            {
                List<Entity> newEntities = new List<Entity>();

                foreach (Entity entity in (containerEntity as ContainerEntity).Children)
                {
                    var newEntity = (Entity)entity.Clone();
                    // The width is capped at 80% of the active container's rendered width; the
                    // height is left unchanged. Example: a source container 500 wide in an active
                    // container 400 wide gives each clone a width of 320.
                    newEntity.Width = System.Math.Min(containerEntity.Width, Scene.Current.ActiveContainer.ActualWidth * 0.8);
                    // Each clone keeps its original offset and is shifted by start minus half its
                    // size. Clones therefore keep their relative layout around the drop point.
                    newEntity.Position = new Point(newEntity.Position.X + start.X - newEntity.Width / 2,
                                                  newEntity.Position.Y + start.Y - newEntity.Height / 2);
                    newEntities.Add(newEntity);
                    Scene.Current.ActiveContainer.Children.Add(newEntity);
                }

                Scene.Current.UndoManager.Register(new AddAction(newEntities.ToArray(), true, StringTableHelper.GetString(typeof(AddAction), "add")));

                // Selection happens after the undo registration, so the new entities are both
                // undoable and selected.
                SelectionAdorner.Select(newEntities.ToArray(), false);
            }
        }
        /// <summary>
        /// Adds a path entity built from a geometry that must be a PathGeometry. It is 200 units
        /// high with a width that keeps the geometry's aspect ratio, and is registered for undo.
        /// The entity is returned so callers can copy more properties onto it.
        /// </summary>
        public IEntity AddGeometryAt(Geometry geometry, Point point)
        {
            var path = new Project.Design.Entities.Path();
            path.Position = point;
            var pathGeometry = geometry as PathGeometry;
            // Cloned so that the entity does not share a geometry instance with the dropped
            // element.
            path.PathGeometry = pathGeometry.Clone();
            path.Background = PelbeTro.Project.Design.Entities.Shape.DefaultBackground;
            // Example: a geometry with 30×10 bounds produces a 600×200 path.
            path.Width = (200 * (path.PathGeometry.Bounds.Width / path.PathGeometry.Bounds.Height));
            path.Height = 200;
            // Prepare runs before the path joins the container, once its geometry and size are
            // set.
            path.Prepare();
            Scene.Current.ActiveContainer.Children.Add(path);
            Scene.Current.UndoManager.Register(new AddAction(new object[] { path }, true, StringTableHelper.GetString(typeof(AddAction), "add")));

            return path;
        }

        /// <summary>
        /// Adds a 100-unit-wide rectangle filled with the photo, but only when FileManager resolves
        /// the photo's filename to a non-empty path; otherwise nothing happens. The height follows
        /// the photo's aspect ratio. Example: a 4000×3000 photo gives a 100×75 rectangle.
        /// </summary>
        public void AddPhotoAt(IPhoto photo, Point point)
        {
            var photoPath = FileManager.Current.Find((photo as Photo).Filename);
            if (photoPath.Length > 0)
            {
                var newRect = new Project.Design.Entities.Rectangle();
                newRect.Position = point;
                (photo as Photo).Reload();
                // If Reload left no image source, loading is started explicitly and the photo is
                // flagged as loading.
                if ((photo as Photo).CurrentImageSource == null)
                {
                    ((Photo)photo).IsLoading = true;
                    ((Photo)photo).DoLoadImage();
                }
                newRect.Photo = (photo as Photo);
                // As in the drop code, FileSource is set only for files that resolve to a file
                // system other than LocalFileSystem.
                if (!FileManager.Current[photoPath].GetType().Equals(typeof(LocalFileSystem)))
                    newRect.FillSource = (photo as Photo).Filename;
                (photo as Photo).CleanUp();
                newRect.Width = 100;
                newRect.Height = (photo.Height / (double)photo.Width) * 100;


                Scene.Current.ActiveContainer.Children.Add(newRect);
                Scene.Current.UndoManager.Register(new AddAction(new object[] { newRect }, true, StringTableHelper.GetString(typeof(AddAction), "add")));
            }
        }
        #endregion

        #region Window container events
        /// <summary>
        /// Moves the SelectionChanged subscription from the old content to the new one, so only the
        /// displayed scene closes tool popups. Both values must be Scene instances.
        /// </summary>
        void Designer_ContentChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.OldValue != null)
            {
                ((Scene)e.OldValue).SelectionChanged -= Current_SelectionChanged;
            }
            if (e.NewValue != null)
            {
                ((Scene)e.NewValue).SelectionChanged += Current_SelectionChanged;
            }
        }
        #endregion

        #region SelectionChanged Event handler

        /// <summary>
        /// Any open tool popup is closed whenever the scene's selection changes.
        /// </summary>
        void Current_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Tools.OpenedPopup != null)
            {
                Tools.OpenedPopup.IsOpen = false;
            }
        }

        #endregion

        #region IsGridVisible property event handler
        /// <summary>
        /// Shows or hides the grid adorner. The setting is saved only when a grid adorner exists.
        /// </summary>
        protected override void OnIsGridVisibleChanged(bool oldValue, bool newValue)
        {
            base.OnIsGridVisibleChanged(oldValue, newValue);

            if (GridAdorner != null)
            {
                GridAdorner.Visibility = newValue == true ? Visibility.Visible : Visibility.Collapsed;

                Settings.Default.IsGridVisible = newValue;
                Settings.Default.Save();
            }
        }
        #endregion

        #region Begin IsRulerVisible property event handler

        /// <summary>
        /// Saves ruler visibility after the base class has applied the change.
        /// </summary>
        protected override void OnIsRulerVisibleChanged(bool oldValue,
            bool newValue)
        {
            base.OnIsRulerVisibleChanged(oldValue, newValue);

            Settings.Default.IsRulerVisible = newValue;
            Settings.Default.Save();
        }
        #endregion

        #region ToolDeactivated, ToolActivated events

        /// <summary>
        /// With no active tool the cursor returns to the arrow, and the zone is redrawn.
        /// </summary>
        void Current_ToolDeactivated(object sender, EventArgs e)
        {
            Cursor = Cursors.Arrow;

            if (_zoneAdorner != null)
                _zoneAdorner.InvalidateVisual();
        }

        /// <summary>
        /// Copies the new tool's default cursor to the designer and to the window's logical node
        /// named "editControl", which must be an EditControl. A tool with no default cursor gets
        /// the arrow. Activating the selection tool also refreshes its item list.
        /// </summary>
        void Current_ToolActivated(object sender, EventArgs e)
        {
            if (ToolManager.Current.ActiveTool.DefaultCursor != null)
            {
                this.Cursor = ToolManager.Current.ActiveTool.DefaultCursor;

                if (ToolManager.Current.ActiveTool is SelectionAdorner)
                    CurrentDesigner.SelectionAdorner.UpdateSelectedItems();

                var logicalNode =  System.Windows.LogicalTreeHelper.FindLogicalNode(Window.GetWindow(this), "editControl");
                ((EditControl)logicalNode).Cursor = this.Cursor;
            }
            else
                Cursor = Cursors.Arrow;
        }
        #endregion

        #region LayoutChanged event handler

        /// <summary>
        /// Repaints the selection after a layout change and reapplies the tool cursor. Unlike
        /// Current_ToolActivated, it leaves the cursor alone when the tool has no default cursor,
        /// and it requires an active tool.
        /// </summary>
        void Designer_LayoutChanged(object sender, RoutedEventArgs e)
        {
            if (SelectionAdorner != null)
            {
                SelectionAdorner.InvalidateVisual();
                SelectionAdorner.Selection.InvalidateVisual();
            }

            if (ToolManager.Current.ActiveTool.DefaultCursor != null)
            {
                this.Cursor = ToolManager.Current.ActiveTool.DefaultCursor;

                if (ToolManager.Current.ActiveTool is SelectionAdorner)
                {
                    CurrentDesigner.SelectionAdorner.UpdateSelectedItems();
                }
            }
        }

        #endregion

        #region Adorner handle

        /// <summary>
        /// Undoes InitAdorner for the container being left. Gesture handlers are removed first. The
        /// active tool is cleared if it is one of the adorners about to be discarded, so
        /// ToolManager does not keep a detached adorner. The drag, zoom, pan, grid and zone
        /// adorners are left in place.
        /// </summary>
        internal void ClearAdorner()
        {
            _panAdorner.RemoveGestureHandler();
            _selectionAdorner.Selection.RemoveGestureHandler();

            if (ToolManager.Current.ActiveTool == _selectionAdorner ||
             ToolManager.Current.ActiveTool == _createObjectAdorner)
                    ToolManager.Current.ActiveTool = null;

            // unregister event handlers
            if (HorizontalRuler != null)
                _selectionAdorner.MouseMove -= HorizontalRuler.RulerAdorner_MouseMove;
            if (VerticalRuler != null)
                _selectionAdorner.MouseMove -= VerticalRuler.RulerAdorner_MouseMove;

            AdornerLayer.Remove(_selectionAdorner);
            _selectionAdorner = null;

            if (_createObjectAdorner != null)
            {
                AdornerLayer.Remove(_createObjectAdorner);
            }
            _createObjectAdorner = null;

            AdornerLayer.Remove(_clipAdorner);
            _clipAdorner = null;
        }
        
        /// <summary>
        /// Builds the clip, selection and create-object adorners for element, which is the active
        /// container, and hooks the rulers up to it. It expects OnApplyTemplate to have created
        /// _panAdorner, and it is always paired with an earlier ClearAdorner when switching
        /// containers.
        /// </summary>
        internal void InitAdorner(UIElement element)
        {
            // The static drag adorner is created only on the first call, on this designer's own
            // adorner layer.
            if (_dragAdorner == null)
            {
                _dragAdorner = new DragAdorner(this);
                var adornerLayer = AdornerLayer.GetAdornerLayer(this);
                adornerLayer.Add(_dragAdorner);
            }

            _clipAdorner = new ClipAdorner(element);
            AdornerLayer.Add(_clipAdorner);

            _selectionAdorner = new PrintSelectionAdorner(element);
            AdornerLayer.Add(_selectionAdorner);

            //HACK: To cope with ruler update problems, we manually enable 
            //selection adorner first and disable it after
            ToolManager.Current.ActiveTool = _selectionAdorner;

            _createObjectAdorner = new CreateObjectAdorner(element);
            AdornerLayer.Add(_createObjectAdorner);
            // After a shape is drawn, the selection tool returns and selects the new entity. If
            // the entity asks to be edited on creation and the edit command allows it, editing
            // starts straight away.
            _createObjectAdorner.ObjectCreated += new ObjectCreatedEventHandler((sender, e) =>
            {
                ToolManager.Current.ActiveTool = SelectionAdorner;
                SelectionAdorner.Select(new Entity[] { e.Entity });
                if (e.Entity.EditOnCreate && SelectionCommands.Edition.CanExecute(e.Entity, null))
                    SelectionCommands.Edition.Execute(e.Entity, null);
            });

            ToolManager.Current.ActiveTool = _selectionAdorner;
            ToolManager.Current.DefaultTool = _selectionAdorner;

            // The new selection gets the idu-per-unit factor and the rulers. Its snap step is a
            // tenth of a grid square, so a 100 idu grid gives a snap of 10.
            if (_selectionAdorner.Selection != null)
            {
                _selectionAdorner.Selection.UnitCoeff = Unit.Convert(CurrentUnit, "idu");
                if (GridAdorner != null)
                    _selectionAdorner.Selection.GridSnap = GridAdorner.SquareSize * 0.1;
                _selectionAdorner.Selection.HorizontalRuler = HorizontalRuler;
                _selectionAdorner.Selection.VerticalRuler = VerticalRuler;
            }

            #region Ruler
            // DependencyProperty.ToString returns the property name, so these are plain path
            // bindings on element. The ruler length follows the container's width, and its offset
            // comes from PositionToOffsetConverter applied to the container's position and width.
            if (HorizontalRuler != null)
            {
                _selectionAdorner.MouseMove += HorizontalRuler.RulerAdorner_MouseMove;

                Binding horizontalRulerBinding =
                    new Binding(FrameworkElement.WidthProperty.ToString()) { Source = element };
                HorizontalRuler.SetBinding(RulerBase.SizeProperty, horizontalRulerBinding);

                var multiBinding = new MultiBinding();
                multiBinding.Converter = new PositionToOffsetConverter();
                multiBinding.ConverterParameter = Orientation.Horizontal;

                horizontalRulerBinding = new Binding(Design.Entity.PositionProperty.ToString()) { Source = element };
                multiBinding.Bindings.Add(horizontalRulerBinding);

                horizontalRulerBinding =
                    new Binding(FrameworkElement.WidthProperty.ToString()) { Source = element };
                multiBinding.Bindings.Add(horizontalRulerBinding);

                HorizontalRuler.SetBinding(RulerBase.OffsetContentProperty, multiBinding);
            }

            // The same wiring is done vertically, using Height and Orientation.Vertical.
            if (VerticalRuler != null)
            {
                _selectionAdorner.MouseMove += VerticalRuler.RulerAdorner_MouseMove;

                Binding verticalRulerBinding =
                    new Binding(FrameworkElement.HeightProperty.ToString()) { Source = element };
                VerticalRuler.SetBinding(RulerBase.SizeProperty, verticalRulerBinding);

                var multiBinding = new MultiBinding();
                multiBinding.Converter = new PositionToOffsetConverter();
                multiBinding.ConverterParameter = Orientation.Vertical;

                verticalRulerBinding = new Binding(Design.Entity.PositionProperty.ToString()) { Source = element };
                multiBinding.Bindings.Add(verticalRulerBinding);

                verticalRulerBinding =
                    new Binding(FrameworkElement.HeightProperty.ToString()) { Source = element };
                multiBinding.Bindings.Add(verticalRulerBinding);

                VerticalRuler.SetBinding(RulerBase.OffsetContentProperty, multiBinding);
            }
            #endregion

            // Gesture handlers are attached last, mirroring ClearAdorner, which removes them
            // first.
            _panAdorner.AddGestureHandler();
            _selectionAdorner.Selection.AddGestureHandler();
        }

         /// <summary>
         /// When the old child goes away, clipping is turned back on for the active container, its
         /// ruler ticks are saved, and its adorners are cleared. A new child must be a Scene; its
         /// container changes are tracked, and adorners are built for it.
         /// </summary>
         void OnChildChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            if (e.OldValue != null)
            {
                Scene.Current.ActiveContainer.ClipToBounds = true;

                SaveRulers();
                Design.Scene.Current.ActiveContainerChanged -= Scene_ActiveContainerChanged;

                ClearAdorner();
            }

            if (e.NewValue != null)
            {
                var container = e.NewValue as UIElement;
                if (container != null)
                {
                    Scene container2 = (Scene)e.NewValue;
                    container2.ActiveContainerChanged += Scene_ActiveContainerChanged;

                    InitAdorner(container);

                    if (Scene.Current.Children.Count > 0 && Scene.Current.Children[0] is Design.ContainerEntity)
                    {
                        // Resetting to null first forces a change notification even when the first
                        // child was already active. This makes the adorner rebuild and ruler load
                        // run for the new scene.
                        Scene.Current.ActiveContainer = null;
                        Scene.Current.ActiveContainer = (Design.ContainerEntity)Scene.Current.Children[0];
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the adorners for the new container and keeps the user's tool. It only acts when
        /// the new container is non-null.
        /// </summary>
        void Scene_ActiveContainerChanged(object sender, RoutedPropertyChangedEventArgs<Design.ContainerEntity> e)
        {
            if (e.NewValue != null)
            {
                var oldPickedTool = ToolManager.Current.ActiveTool;
                ClearAdorner();
                InitAdorner(e.NewValue);

                // The create-object adorner is a new instance, so the shape type is copied across.
                // The selection tool needs no restoring, because InitAdorner has just activated
                // it.
                if (oldPickedTool is CreateObjectAdorner)
                {
                    _createObjectAdorner.EntityType = ((CreateObjectAdorner)oldPickedTool).EntityType;
                    ToolManager.Current.ActiveTool = _createObjectAdorner;
                }
                else if (!(oldPickedTool is SelectionAdorner))
                    ToolManager.Current.ActiveTool = oldPickedTool;

                // Loaded after InitAdorner so the ticks go onto rulers that are already bound to
                // the new container.
                LoadRulers();

                // Hide the zone when in edit
                if (MainControl.CurrentModule is EditControl)
                {
                    e.NewValue.Clip = null;
                    e.NewValue.ClipToBounds = false;
                }

                // show zone if the previous entity has a zone
                if (e.OldValue != null && !(e.OldValue == Design.Scene.Current))
                {
                    //HACK: reset zone
                    e.OldValue.Clip = e.OldValue.Geometry.Clone();
                    // The clip is the container's geometry scaled to its current size. Example: a
                    // 50×25 geometry on a 200×100 entity is scaled by (4,4).
                    e.OldValue.Clip.Transform = new ScaleTransform(e.OldValue.Width / 
                        e.OldValue.Geometry.Bounds.Width, e.OldValue.Height / e.OldValue.Geometry.Bounds.Height);
                }
                if (GridAdorner != null)
                    GridAdorner.InvalidateVisual();
            }
            // This runs even when NewValue is null, as long as some container is active, so the
            // handler is attached to the children collection of whichever container is active.
            if (Scene.Current.ActiveContainer != null)
            Scene.Current.ActiveContainer.Children.CollectionChanged += new
            System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);
           
        }

        /// <summary>
        /// Keeps the selection adorner's item list in step with additions and removals in the
        /// active container.
        /// </summary>
        void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CurrentDesigner.SelectionAdorner.UpdateSelectedItems();
        }

        /// <summary>
        /// Repaints the selection and its frame so their handles follow a zoom change.
        /// </summary>
        private void OnZoomChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_selectionAdorner != null)
            {
                _selectionAdorner.InvalidateVisual();
                _selectionAdorner.Selection.InvalidateVisual();
            }
        }

        #endregion

        #region Ruler functions
        /// <summary>
        /// Adds each selected element to the tick's attached elements once, or removes it again,
        /// depending on addSelectionToTick.
        /// </summary>
        private void AttachSelectionToTick(Tick tick, bool addSelectionToTick)
        {
            foreach (UIElement element in SelectionAdorner.Selection.SelectedItems)
            {
                if  (addSelectionToTick)
                {
                     if (!tick.AttachedElements.Contains(element))
                                                tick.AttachedElements.Add(element);
                }
                else if (tick.AttachedElements.Contains(element) &&
                        tick.AttachedElements.Contains(element))
                       tick.AttachedElements.Remove(element);

            }
        }

        /// <summary>
        /// Records the start of a tick drag. It first prunes attached entities that have left the
        /// active container, or whose relevant edges are more than 0.1 from the tick's old value,
        /// then registers a MoveAction for the rest so the whole drag undoes as one step.
        /// </summary>
        void Ruler_DragStart(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var ruler = (sender as Ruler);

            var oldTickValue = e.OldValue;

            var entitiesOnTick = new List<Entity>();

            for (int i = 0; i < ruler.CurrentTick.AttachedElements.Count; i++)
            {
                var entity = ruler.CurrentTick.AttachedElements[i] as Entity;
                var entityBounds = entity.VisualGeometry.Bounds;

                // Example: a horizontal tick at 120 keeps an entity whose left edge is 119.95, and
                // drops one spanning 130 to 200.
                if (!Scene.Current.ActiveContainer.Children.Contains(entity) ||
                    (ruler.Orientation == Orientation.Horizontal &&
                    System.Math.Abs(entityBounds.Left - oldTickValue) > 0.1 &&
                    System.Math.Abs(entityBounds.Right - oldTickValue) > 0.1 ||
                    ruler.Orientation == Orientation.Vertical &&
                    System.Math.Abs(entityBounds.Top - oldTickValue) > 0.1 &&
                    System.Math.Abs(entityBounds.Bottom - oldTickValue) > 0.1))
                {
                    ruler.CurrentTick.AttachedElements.Remove(entity);
                    // Stepping back compensates for the removal, so the element that moved into
                    // slot i is not skipped.
                    i--;
                }
                else
                    entitiesOnTick.Add(entity);


            }

            if (entitiesOnTick.Count > 0)
            {
                Scene.Current.UndoManager.Register(new MoveAction(entitiesOnTick.ToArray()));
            }
        }

        /// <summary>
        /// Moves every attached entity by the tick's horizontal movement (NewValue minus OldValue).
        /// It then looks for an unattached entity whose left or right edge lies within SnapSize of
        /// the tick. The last match in child order wins, and a NaN Y marks the point as horizontal.
        /// </summary>
        void HorizontalRuler_DragDelta(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            foreach (Entity entity in ((RulerBase)(sender as Ruler)).CurrentTick.AttachedElements)
            {
                var entityBounds = entity.VisualGeometry.Bounds;
                entity.Position = new
                    Point(entity.Position.X + e.NewValue - e.OldValue, entity.Position.Y);

                SelectionAdorner.Selection.RecalcLayout();
            }

            foreach (Entity entity in Scene.Current.ActiveContainer.Children)
            {
                var entityBounds = entity.VisualGeometry.Bounds;

                if (!((RulerBase)(sender as Ruler)).CurrentTick.AttachedElements.Contains(entity))
                {
                    // SnapPoint is never reset in this loop, so a point found earlier in the drag
                    // remains until Ruler_DragCompleted clears it.
                    if (System.Math.Abs(e.NewValue - entityBounds.X) <
                        ((RulerBase)(sender as Ruler)).SnapSize)
                        ((RulerBase)(sender as Ruler)).SnapPoint = new Point(entityBounds.X, double.NaN);
                    else
                        if (System.Math.Abs(e.NewValue - entityBounds.Right) <
                            ((RulerBase)(sender as Ruler)).SnapSize)
                            ((RulerBase)(sender as Ruler)).SnapPoint =
                                new Point(entityBounds.Right, double.NaN);
                }
            }

        }

        /// <summary>
        /// Vertical counterpart of HorizontalRuler_DragDelta. It moves entities along Y and snaps
        /// to top or bottom edges, with NaN in X.
        /// </summary>
        void VerticalRuler_DragDelta(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            foreach (Entity entity in ((RulerBase)(sender as Ruler)).CurrentTick.AttachedElements)
            {
                var entityBounds = entity.VisualGeometry.Bounds;
                entity.Position = new
                    Point(entity.Position.X, entity.Position.Y + e.NewValue - e.OldValue);

                SelectionAdorner.Selection.RecalcLayout();
            }

            foreach (Entity entity in Scene.Current.ActiveContainer.Children)
            {
                var entityBounds = entity.VisualGeometry.Bounds;

                if (!((RulerBase)(sender as Ruler)).CurrentTick.AttachedElements.Contains(entity))
                {
                    if (System.Math.Abs(e.NewValue - entityBounds.Y) <
                        ((RulerBase)(sender as Ruler)).SnapSize)
                        ((RulerBase)(sender as Ruler)).SnapPoint = new Point(double.NaN, entityBounds.Y);
                    else
                        if (System.Math.Abs(e.NewValue - entityBounds.Bottom) <
                            ((RulerBase)(sender as Ruler)).SnapSize)
                            ((RulerBase)(sender as Ruler)).SnapPoint =
                                new Point(double.NaN, entityBounds.Bottom);
                }
            }
        }

        /// <summary>
        /// At the end of a tick drag, every entity with an edge exactly equal to the snap
        /// coordinate is attached to the tick, and the snap point is cleared. The entities are not
        /// moved here; only the attachment changes.
        /// </summary>
        void Ruler_DragCompleted(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (((RulerBase)(sender as Ruler)).SnapPoint != null)
            {
                var snapPoint = (Point)((RulerBase)(sender as Ruler)).SnapPoint;

                foreach (Entity entity in Scene.Current.ActiveContainer.Children)
                {
                    var entityBounds = entity.VisualGeometry.Bounds;

                    if ((!Double.IsNaN(snapPoint.X) && snapPoint.X == entityBounds.X) ||
                        (!Double.IsNaN(snapPoint.X) && snapPoint.X == entityBounds.Right) ||
                        (!Double.IsNaN(snapPoint.Y) && snapPoint.Y == entityBounds.Y) ||
                         (!Double.IsNaN(snapPoint.Y) && snapPoint.Y == entityBounds.Bottom))
                    {
                        ((RulerBase)(sender as Ruler)).CurrentTick.AttachedElements.Add(entity);
                    }
                }

                ((RulerBase)(sender as Ruler)).SnapPoint = null;
            }
        }

        /// <summary>
        /// Replaces the ruler ticks with those stored on the active PrintContainerEntity and shows
        /// the rulers according to IsRulerVisible. For any other container type, including none,
        /// the rulers are left as they are.
        /// </summary>
        public void LoadRulers()
        {
            if (Design.Scene.Current.ActiveContainer != null &&
                Design.Scene.Current.ActiveContainer is PrintContainerEntity)
            {
                if (HorizontalRuler != null)
                {
                    ((RulerBase)HorizontalRuler).ClearTicks();
                    if (((PrintContainerEntity)Design.Scene.Current.ActiveContainer).HorizontalTicks.Count > 0)
                        ((RulerBase)HorizontalRuler).AddTicks(((PrintContainerEntity)Design.Scene.Current.ActiveContainer).HorizontalTicks);
                    HorizontalRuler.Visibility = IsRulerVisible ? Visibility.Visible : Visibility.Collapsed;
                }

                if (VerticalRuler != null)
                {
                    ((RulerBase)VerticalRuler).ClearTicks();
                    if (((PrintContainerEntity)Design.Scene.Current.ActiveContainer).VerticalTicks.Count > 0)
                        ((RulerBase)VerticalRuler).AddTicks(((PrintContainerEntity)Design.Scene.Current.ActiveContainer).VerticalTicks);
                    VerticalRuler.Visibility = IsRulerVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Copies the current ruler ticks into the active PrintContainerEntity, replacing its
        /// stored lists. It is called before the active container changes, so each container keeps
        /// its own ticks.
        /// </summary>
        public void SaveRulers()
        {
            if (Design.Scene.Current.ActiveContainer != null &&
                Design.Scene.Current.ActiveContainer is PrintContainerEntity)
            {
                ((PrintContainerEntity)Design.Scene.Current.ActiveContainer).HorizontalTicks.Clear();
                if (HorizontalRuler != null && ((RulerBase)HorizontalRuler).Children.Count > 0)
                    ((PrintContainerEntity)Design.Scene.Current.ActiveContainer).HorizontalTicks.
                        AddRange(((RulerBase)HorizontalRuler).Children);

                ((PrintContainerEntity)Design.Scene.Current.ActiveContainer).VerticalTicks.Clear();
                if (VerticalRuler != null && ((RulerBase)VerticalRuler).Children.Count > 0)
                    ((PrintContainerEntity)Design.Scene.Current.ActiveContainer).VerticalTicks.
                        AddRange(((RulerBase)VerticalRuler).Children);
            }
        }

        #endregion

        #region Mouse and key events
        /// <summary>
        /// Gives logical and keyboard focus to the active tool, then re-raises the same event on
        /// it. The tool must be a UIElement.
        /// </summary>
        void UserInputAndFocus(object sender, RoutedEventArgs e)
        {
            if (ToolManager.Current.ActiveTool != null)
            {
                ((UIElement)ToolManager.Current.ActiveTool).Focus();
                Keyboard.Focus(ToolManager.Current.ActiveTool);
                ((UIElement)ToolManager.Current.ActiveTool).RaiseEvent(e);
            }
        }

        /// <summary>
        /// Forwards the input event to the active tool without moving focus.
        /// </summary>
        internal void UserInput(object sender, RoutedEventArgs e)
        {
            if (ToolManager.Current.ActiveTool != null)
                ((UIElement)ToolManager.Current.ActiveTool).RaiseEvent(e);
        }

        /// <summary>
        /// Returns the topmost child under hitPoint, because Reverse starts from the last child, or
        /// null when nothing is hit.
        /// </summary>
        Entity GetEntityAt(ContainerEntity container, Point hitPoint)
        {
            foreach (Entity entity in container.Children.Reverse)
            {
                if (entity.HitTest(hitPoint))
                {
                    return entity;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the active container from the mouse position in three stages. A top-level plain
        /// entity makes the scene itself active. A hit inside a top-level container activates the
        /// hit container, or the parent of the hit entity; groups are never activated directly.
        /// Otherwise the selection adorner's GetContainerAt2 decides, excluding the scene. Returns
        /// true only when the active container changed.
        /// </summary>
        private bool UpdateActiveContainer()
        {
            // Ticks are saved before any switch, even on clicks that end up changing nothing.
            SaveRulers();

            Entity hitEntity = GetEntityAt(Scene.Current, Mouse.GetPosition(Scene.Current));

            if (hitEntity != null && !(hitEntity is ContainerEntity))
            {
                if (Scene.Current.ActiveContainer != Scene.Current)
                {
                    Scene.Current.ActiveContainer = Scene.Current;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            foreach (Entity entity in Scene.Current.Children)
            {
                ContainerEntity container = entity as ContainerEntity;

                if (container != null)
                {
                    hitEntity = GetEntityAt(container, Mouse.GetPosition(container));
                    if (hitEntity != null)
                    {
                        // Example: clicking a rectangle inside page A activates A; clicking a
                        // group inside A also activates A, because groups fall to their parent.
                        var newCurrent = (hitEntity is ContainerEntity &&
                                         !(hitEntity is GroupEntity)) ?
                                         (ContainerEntity)hitEntity :
                                         (ContainerEntity)hitEntity.Parent;

                        if (Scene.Current.ActiveContainer != newCurrent)
                        {
                            Scene.Current.ActiveContainer = newCurrent;
                            return true;
                        }
                        else
                            return false;
                    }
                }
            }

            var newContainer = _selectionAdorner.GetContainerAt2(_selectionAdorner.Container,
                Mouse.GetPosition(_selectionAdorner.AdornedElement));

            if (newContainer != null && Scene.Current.ActiveContainer != newContainer &&
                newContainer != Scene.Current)
            {
                Scene.Current.ActiveContainer = newContainer;
                return true;
            }

            return false;
        }

        /// <summary>
        /// When the click switches containers, marking the preview event handled also suppresses
        /// the paired bubbling MouseLeftButtonDown. The click therefore only switches containers
        /// and is not forwarded to the tool.
        /// </summary>
        void ArtboardAdorner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (UpdateActiveContainer())
                e.Handled = true;
        }
        #endregion

        #region Overriden methods

        /// <summary>
        /// Merges the toolbar resources, applies the saved unit, grid and ruler settings, creates
        /// the zoom, pan, grid and zone adorners on the zoom presenter, and wires the rulers,
        /// artboard input and zoom buttons. It is also where _panAdorner is created, which
        /// InitAdorner needs.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var dictionary = new ResourceDictionary();
            // A pack URI built from the assembly's full name loads Themes/ToolbarDictionary.xaml
            // from this assembly.
            dictionary.Source =
                new Uri("pack://application:,,,/" + typeof(Designer).Assembly.FullName + ";Component/Themes/ToolbarDictionary.xaml");
            Resources.MergedDictionaries.Add(dictionary);

            base.OnApplyTemplate();

            // This runs the unit-change callback unless the unit is already "inch"; the grid size
            // it sets is overwritten further down.
            CurrentUnit = "inch";

            IsGridVisible = Settings.Default.IsGridVisible;
            IsRulerVisible = Settings.Default.IsRulerVisible;

            ArtboardAdorner.PanAdornerCursor = Cursors.Arrow;

            var zoomContentPresenter = GetTemplateChild("PART_ZoomContentPresenter") as ZoomContentPresenter;

            if (zoomContentPresenter != null)
            {
                _zoomAdorner = new ZoomAdorner(zoomContentPresenter);
                _zoomAdorner.IsAutoOff = true;
                AdornerLayer.Add(_zoomAdorner);

                _panAdorner = new PanAdorner(zoomContentPresenter);
                AdornerLayer.Add(_panAdorner);

                _panAdorner.DefaultCursor = ArtboardAdorner.PanAdornerCursor;
            }

            #region Ruler
            if (HorizontalRuler != null)
            {
                HorizontalRuler.Unit = CurrentUnit;
                HorizontalRuler.DragStart += Ruler_DragStart;
                HorizontalRuler.DragDelta += HorizontalRuler_DragDelta;
                HorizontalRuler.DragCompleted += Ruler_DragCompleted;
                // Rulers start hidden; LoadRulers shows them once a PrintContainerEntity becomes
                // active.
                HorizontalRuler.Visibility = Visibility.Collapsed;
            }

            if (VerticalRuler != null)
            {
                VerticalRuler.Unit = CurrentUnit;
                VerticalRuler.DragStart += Ruler_DragStart;
                VerticalRuler.DragDelta += VerticalRuler_DragDelta;
                VerticalRuler.DragCompleted += Ruler_DragCompleted;
                VerticalRuler.Visibility = Visibility.Collapsed;
            }
            #endregion

            if (GridAdorner != null)
            {
                // The base grid adorner is swapped for a PrintGridAdorner with one-unit squares.
                // This replaces the size that the CurrentUnit assignment above computed.
                AdornerLayer.Remove(GridAdorner);

                GridAdorner = new PrintGridAdorner(zoomContentPresenter);
                AdornerLayer.Add(GridAdorner);
                GridAdorner.SquareSize = Unit.Convert(CurrentUnit, "idu") * 1;
                GridAdorner.Visibility = IsGridVisible ? Visibility.Visible : Visibility.Collapsed;
            }

            _zoneAdorner = new ZoneAdorner(zoomContentPresenter);
            AdornerLayer.Add(_zoneAdorner);

            #region Event handlers

            // Preview mouse down runs first, so a container switch can cancel the click. A
            // left-button press also focuses the tool; all other input is only forwarded.
            ArtboardAdorner.PreviewMouseDown += ArtboardAdorner_MouseDown;
            ArtboardAdorner.MouseLeftButtonDown += UserInputAndFocus;
            ArtboardAdorner.MouseLeftButtonUp += UserInput;
            ArtboardAdorner.MouseRightButtonDown += UserInput;
            ArtboardAdorner.MouseRightButtonUp += UserInput;
            ArtboardAdorner.MouseMove += UserInput;
            ArtboardAdorner.KeyDown += UserInput;
            ArtboardAdorner.KeyUp += UserInput;
            #endregion

            #region Buttons
            // The template must provide these named parts. Each is fetched with an as-cast and
            // then used directly.
            var zoomOutButton = GetTemplateChild("zoomOutButton") as Button;
            zoomOutButton.Click += new RoutedEventHandler(ZoomOut_Click);

            var zoomInButton = GetTemplateChild("zoomInButton") as Button;
            zoomInButton.Click += new RoutedEventHandler(ZoomIn_Click);

            var zoomSelButton = GetTemplateChild("zoomSelButton") as Button;
            zoomSelButton.Click += new RoutedEventHandler(Zoom_Click);

            var zoomAuto = GetTemplateChild("zoomAuto") as CheckBox;
            // Two-way binding of the checkbox to IsFitted on the static CurrentDesigner, which is
            // the most recently constructed designer rather than necessarily this one.
            var binding = new Binding(ZoomViewer.IsFittedProperty.Name)
            {
                Mode = BindingMode.TwoWay,
                Source = CurrentDesigner
            };
            BindingOperations.SetBinding(zoomAuto, CheckBox.IsCheckedProperty, binding);

            #endregion
        }

        /// <summary>
        /// The empty override keeps the base class from handling left-button presses on the
        /// designer itself.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// After a left-button release with the selection or pan tool active, the active tool is
        /// cycled through pan and back, so the selection adorner is assigned again and ends up
        /// active.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (ToolManager.Current.ActiveTool == SelectionAdorner || ToolManager.Current.ActiveTool == PanAdorner)
            {
                ToolManager.Current.ActiveTool = PanAdorner;
                ToolManager.Current.ActiveTool = SelectionAdorner;
            }
        }

        /// <summary>
        /// The zone is redrawn whenever the scroll bars are updated.
        /// </summary>
        protected override void UpdateScrollBars()
        {
            base.UpdateScrollBars();

            if (_zoneAdorner != null)
                _zoneAdorner.InvalidateVisual();
        }
        #endregion

        #region DropDown button events
        /// <summary>
        /// The zoom handlers act on the static CurrentDesigner's presenter rather than on this
        /// instance.
        /// </summary>
        void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            CurrentDesigner.ZoomContentPresenter.ZoomIn();
        }

        void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            CurrentDesigner.ZoomContentPresenter.ZoomOut();
        }

        void Zoom_Click(object sender, RoutedEventArgs e)
        {
            // Activates the zoom adorner as the current tool instead of changing the zoom
            // directly.
            ToolManager.Current.ActiveTool = CurrentDesigner.ZoomAdorner;
        }

        void ZoomMin_Click(object sender, RoutedEventArgs e)
        {
            // Sets the zoom to the designer's minimum, 1.0 or its maximum, respectively, through
            // these three handlers.
            CurrentDesigner.Zoom = CurrentDesigner.MinZoom;
        }

        void Zoom100_Click(object sender, RoutedEventArgs e)
        {
            CurrentDesigner.Zoom = 1.0;
        }

        void ZoomMax_Click(object sender, RoutedEventArgs e)
        {
            CurrentDesigner.Zoom = CurrentDesigner.MaxZoom;
        }
        #endregion

        /// <summary>
        /// Performs the same steps as the ObjectCreated handler that InitAdorner attaches: it
        /// returns to the selection tool, selects the new entity and starts editing it when the
        /// entity and the edit command allow it.
        /// </summary>
        private void CreateObjectAdorner_ObjectCreated(object sender, ObjectCreatedEventArgs e)
        {
            ToolManager.Current.ActiveTool = SelectionAdorner;
            SelectionAdorner.Select(new Entity[] { e.Entity });
            if (e.Entity.EditOnCreate && SelectionCommands.Edition.CanExecute(e.Entity, null))
                SelectionCommands.Edition.Execute(e.Entity, null);
        }
    }
}
