namespace PelbeTro.Design
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml;
    using PelbeTro.Comic;
    using PelbeTro.Photos;
    using PelbeTro.Project.Design.Commands;
    using PelbeTro.Project.Design.Entities;
    using PelbeTro.Project.Design.UndoActions;
    using PelbeTro.Utilities;
    using PelbeTro.Utilities.Extensions;
    using PelbeTro.Utilities.Helpers;
    using Matrix = System.Windows.Media.Matrix;

    /// <summary>
    /// The adorned element is expected to be a ContainerEntity; most members cast AdornedElement to
    /// it without checking, so another element type throws an InvalidCastException on the first
    /// selection call.
    /// </summary>
    public class SelectionAdorner : Tool
    {
        /// <summary>
        /// Returns the adorner built most recently, because each constructor overwrites s_current;
        /// when several adorners exist, only the last one is reachable here.
        /// </summary>
        public static SelectionAdorner Current
        {
            get
            {
                return s_current;
            }
        }

        /// <summary>
        /// Derives the new selection from the children's IsSelected flags and diffs it against the
        /// old list. Example: previously [A, B] selected, flags now set on B and C, so
        /// SelectedItems becomes [B, C] in child order, added is [C] and removed is [A]. Only
        /// current children are scanned, so an entity that was selected but is no longer a child
        /// appears in neither list.
        /// </summary>
        public virtual void UpdateSelectedItems()
        {
            List<Entity> removedItems = new List<Entity>();
            List<Entity> addedItems = new List<Entity>();
            // The snapshot is required because SelectedItems is the scene's own list and is
            // cleared and refilled in place on the next line; without the copy every Contains test
            // below would see an empty list.
            List<Entity> backupSelectedItems = this.SelectedItems.GetRange(0, this.SelectedItems.Count);
            // Refilling in child order means SelectedItems always runs from back to front in
            // z-order, which the z-order commands and their CanExecute checks depend on.
            this.SelectedItems.Clear();
            ContainerEntity ace = (ContainerEntity)this.AdornedElement;
            foreach (Entity e in ace.Children)
            {
                if (ContainerEntity.GetIsSelected(e))
                {
                    this.SelectedItems.Add(e);
                    if (!backupSelectedItems.Contains(e))
                    {
                        addedItems.Add(e);
                    }
                }
                else if (backupSelectedItems.Contains(e))
                {
                    removedItems.Add(e);
                }
            }

            // The Selection receives the same list instance the scene holds, not a copy.
            this.Selection.SelectedItems = this.SelectedItems;
            // Subclass hook; it runs after the list is rebuilt and before the event is raised.
            this.UpdateAddedSelectedItems();

            // Raised even when both lists are empty, so scene_SelectionChanged also runs for a
            // call that changed nothing.
            this.Scene.RaiseEvent(new SelectionChangedEventArgs(Scene.SelectionChangedEvent, removedItems, addedItems));
        }

        /// <summary>
        /// Empty by default; override to react to a rebuilt selection before SelectionChanged
        /// fires.
        /// </summary>
        protected virtual void UpdateAddedSelectedItems()
        {
        }

        /// <summary>
        /// Clears the flag on every child of this container only; entities inside nested containers
        /// keep theirs.
        /// </summary>
        public void ClearSelection()
        {
            ContainerEntity ace = (ContainerEntity)this.AdornedElement;
            foreach (Entity e in ace.Children)
            {
                ContainerEntity.SetIsSelected(e, false);
            }

            this.UpdateSelectedItems();
        }

        /// <summary>
        /// Sets the flag on every direct child, then rebuilds the list and raises one
        /// SelectionChanged.
        /// </summary>
        public void SelectAll()
        {
            ContainerEntity ace = (ContainerEntity)this.AdornedElement;
            foreach (Entity e in ace.Children)
            {
                ContainerEntity.SetIsSelected(e, true);
            }

            this.UpdateSelectedItems();
        }

        /// <summary>
        /// Matches the exact runtime type with ==, so subclasses of type are not picked. With union
        /// false, everything else is cleared; with union true, existing selections stay and
        /// matching entities are added.
        /// </summary>
        public void SelectAll(Type type, bool union)
        {
            ContainerEntity ace = (ContainerEntity)this.AdornedElement;
            bool selected;
            foreach (Entity e in ace.Children)
            {
                selected = ContainerEntity.GetIsSelected(e);

                if (!union)
                {
                    selected = false;
                }

                if (e.GetType() == type)
                {
                    selected = true;
                }

                ContainerEntity.SetIsSelected(e, selected);
            }

            this.UpdateSelectedItems();
        }

        /// <summary>
        /// Replaces the selection with the given entities.
        /// </summary>
        public void Select(Entity[] entities)
        {
            this.Select(entities, false);
        }

        /// <summary>
        /// Entities that are not direct children of this container are ignored. With union true, a
        /// child stays selected if it already was or if it is in the array; nothing is deselected.
        /// </summary>
        public void Select(Entity[] entities, bool union)
        {
            List<Entity> selectlist = new List<Entity>(entities);

            ContainerEntity ace = (ContainerEntity)this.AdornedElement;
            foreach (Entity e in ace.Children)
            {
                if (union)
                {
                    ContainerEntity.SetIsSelected(e, selectlist.Contains(e) || ContainerEntity.GetIsSelected(e));
                }
                else
                {
                    ContainerEntity.SetIsSelected(e, selectlist.Contains(e));
                }
            }

            this.UpdateSelectedItems();
        }

        /// <summary>
        /// Point selection has two modes. Alt without union cycles through stacked entities through
        /// FindEntityInHostCoordinates. Otherwise the topmost entity under the point is selected.
        /// </summary>
        public void Select(Point hitPoint, bool union)
        {
            ContainerEntity ace = (ContainerEntity)this.AdornedElement;

            // OnMouseLeftButtonDown passes Shift as union, so Alt+Shift falls through to the
            // topmost-hit branch below.
            if (!union && (Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                List<Entity> selectlist = new List<Entity>();
                Entity hitItem = this.FindEntityInHostCoordinates(hitPoint);
                if (hitItem != null)
                {
                    selectlist.Add(hitItem);
                }

                this.Select(selectlist.ToArray(), false);
            }
            else
            {
                bool hit = false;
                bool selected;
                // Children.Reverse visits the topmost child first, and the hit flag makes only
                // that first hit count, so an entity covered by another at the point is never
                // selected by this click.
                foreach (Entity e in ace.Children.Reverse)
                {
                    selected = ContainerEntity.GetIsSelected(e);

                    if (!union)
                    {
                        selected = false;
                    }

                    // In union mode a hit that is already selected stays selected; a Shift-click
                    // adds to the selection but never toggles an entity off.
                    if (!hit && e.HitTest(hitPoint))
                    {
                        selected = true;
                        hit = true;
                    }

                    ContainerEntity.SetIsSelected(e, selected);
                }
            }

            this.UpdateSelectedItems();
        }

        /// <summary>
        /// Unlike point selection, every child for which HitTest with the geometry returns true is
        /// selected, not just the topmost one; used for the rubber-band rectangle.
        /// </summary>
        public void Select(Geometry hitGeometry, bool union)
        {
            ContainerEntity ace = (ContainerEntity)this.AdornedElement;
            bool selected;
            foreach (Entity e in ace.Children)
            {
                selected = ContainerEntity.GetIsSelected(e);

                if (!union)
                {
                    selected = false;
                }

                if (e.HitTest(hitGeometry))
                {
                    selected = true;
                }

                ContainerEntity.SetIsSelected(e, selected);
            }

            this.UpdateSelectedItems();
        }

        /// <summary>
        /// Finds the container a moved selection would drop into. If the point falls outside this
        /// container's own rectangle (0, 0, Width, Height) and there is a parent container, the
        /// point is transformed into parent coordinates and the search recurses upward, returning
        /// the parent's result or, when that is null, the parent itself. Otherwise the children are
        /// checked topmost first.
        /// </summary>
        public virtual ContainerEntity GetContainerAt(ContainerEntity container, Point hitPoint)
        {
            ContainerEntity ce = container.Parent as ContainerEntity;
            if (ce != null)
            {
                Rect rect = new Rect(0, 0, container.Width, container.Height);
                if (!rect.Contains(hitPoint))
                {
                    ContainerEntity parent = this.GetContainerAt(ce, container.TransformToAncestor(ce).Transform(hitPoint));

                    if (parent == null)
                    {
                        return ce;
                    }
                    else
                    {
                        return parent;
                    }
                }
            }

            // Selected children are skipped because during a move the dragged entities lie under
            // the pointer and would otherwise be found as the target.
            foreach (Entity e in container.Children.Reverse)
            {
                if (!ContainerEntity.GetIsSelected(e) && e.HitTest(hitPoint))
                {
                    // The scan stops at the first hit: a GroupEntity gives null, and a
                    // non-container also gives null through the as cast, so an ordinary entity
                    // covering a container hides that container.
                    return (e is GroupEntity) ? null : e as ContainerEntity;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as GetContainerAt, except that selected children are not skipped at this
        /// level; the upward step still calls GetContainerAt, which does skip them. Used by
        /// double-click, where the clicked entity is usually selected.
        /// </summary>
        public virtual ContainerEntity GetContainerAt2(ContainerEntity container, Point hitPoint)
        {
            ContainerEntity ce = container.Parent as ContainerEntity;
            if (ce != null)
            {
                Rect rect = new Rect(0, 0, container.Width, container.Height);
                if (!rect.Contains(hitPoint))
                {
                    ContainerEntity parent = this.GetContainerAt(ce, container.TransformToAncestor(ce).Transform(hitPoint));

                    if (parent == null)
                    {
                        return ce;
                    }
                    else
                    {
                        return parent;
                    }
                }
            }

            foreach (Entity e in container.Children.Reverse)
            {
                if (e.HitTest(hitPoint))
                {
                    return (e is GroupEntity) ? null : e as ContainerEntity;
                }
            }

            return null;
        }

        public ContainerEntity Container
        {
            get
            {
                return this.AdornedElement as ContainerEntity;
            }
        }

        /// <summary>
        /// Looked up through Scene.GetScene on every access; SelectedItems and the undo calls all
        /// go through it.
        /// </summary>
        public Scene Scene
        {
            get
            {
                return Scene.GetScene(this.AdornedElement as Entity);
            }
        }

        /// <summary>
        /// The scene's own list, so every change made by UpdateSelectedItems is visible to any
        /// other reader of Scene.SelectedItems.
        /// </summary>
        public List<Entity> SelectedItems
        {
            get
            {
                return this.Scene.SelectedItems;
            }
        }

        /// <summary>
        /// When true, ending a move over another container moves the selection into it without
        /// holding Ctrl, and OnMouseMove shows no hint. The constructor sets it to false.
        /// </summary>
        public bool AutoChangeContainer { get; set; }

        /// <summary>
        /// The setter detaches the old Selection from the visual and logical trees before attaching
        /// the new one. MeasureOverride, ArrangeOverride and the command handlers dereference
        /// _selection without a null check, so a null value leaves them throwing.
        /// </summary>
        public Selection Selection
        {
            get
            {
                return this._selection;
            }

            set
            {
                if (this._selection != null)
                {
                    this.RemoveLogicalChild(this._selection);
                    this.RemoveVisualChild(this._selection);
                }

                this._selection = value;

                if (this._selection != null)
                {
                    this.AddVisualChild(this._selection);
                    this.AddLogicalChild(this._selection);
                }
            }
        }

        /// <summary>
        /// The sender is cast to Scene, so the handler expects to be attached to a scene's
        /// SelectionChanged. It shows the frame only while something is selected, then calls
        /// UpdateDefaultValues once per distinct runtime type on the first selected entity of that
        /// type.
        /// </summary>
        private void scene_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Scene scene = (Scene)sender;

            if (this._selection != null)
            {
                this._selection.SelectedItems = scene.SelectedItems;
                this._selection.Visibility = (scene.SelectedItems.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
            }

            if (scene.SelectedItems.Count > 0)
            {
                Dictionary<Type, Entity> dictionary = new Dictionary<Type, Entity>();
                Entity entity;
                foreach (Entity i in scene.SelectedItems)
                {
                    entity = null;
                    // TryGetValue keeps the first entity of each type. Example: selection [TextA,
                    // Rect1, TextB] calls UpdateDefaultValues on TextA and Rect1 only.
                    if (!dictionary.TryGetValue(i.GetType(), out entity))
                    {
                        dictionary.Add(i.GetType(), i);
                    }
                }

                foreach (var i in dictionary)
                {
                    i.Value.UpdateDefaultValues();
                }

                dictionary.Clear();
            }

            // Remeasure so the adorner's desired size follows the frame around the new selection.
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Both children are measured with unbounded space. The desired size is the frame's size,
        /// widened to the hint text only while the text is visible. Example: frame 100x30 with
        /// visible text 150x40 gives 150x40; with the text collapsed it gives 100x30.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size constraint2 = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            this._selection.Measure(constraint2);
            this._textblock.Measure(constraint2);
            Size desiredSize = this._selection.DesiredSize;
            if (this._textblock.Visibility == Visibility.Visible)
            {
                desiredSize.Width = System.Math.Max(desiredSize.Width, this._textblock.DesiredSize.Width);
                desiredSize.Height = System.Math.Max(desiredSize.Height, this._textblock.DesiredSize.Height);
            }

            return desiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The frame is arranged over the whole adorner and placed by its Model matrix through
            // RenderTransform rather than by its arrange rectangle.
            this._selection.RenderTransform = new MatrixTransform(this._selection.Model);
            this._selection.Arrange(new Rect(finalSize));
            this._selection.InvalidateVisual();

            // The hint is scaled by GetScale times the adorned entity's ScaleX and ScaleY and
            // moved to the pointer, raised by its scaled height so it sits above the cursor.
            // Example: scale 2, text height 20, pointer (100, 300) gives a translation of (100,
            // 260). The group applies the scale first, so the translation itself is not scaled.
            double scale = this.GetScale();
            Point pos = Mouse.GetPosition(this);
            TransformGroup textTransform = new TransformGroup();
            textTransform.Children.Add(new ScaleTransform(scale * (this.AdornedElement as Entity).ScaleX, scale * (this.AdornedElement as Entity).ScaleY));
            textTransform.Children.Add(new TranslateTransform(pos.X, pos.Y - this._textblock.DesiredSize.Height * scale));

            this._textblock.RenderTransform = textTransform;
            this._textblock.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// Index 0 is the Selection and index 1 the hint text, so the text draws on top of the
        /// frame.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Any index other than 1 returns the Selection.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index == 1)
            {
                return this._textblock;
            }
            else
            {
                return this._selection;
            }
        }

        /// <summary>
        /// Enumerates only the Selection, although the constructor also adds the text block as a
        /// logical child.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                ArrayList list = new ArrayList();
                list.Add(this._selection);
                return list.GetEnumerator();
            }
        }

        public TextBlock Text
        {
            get
            {
                return this._textblock;
            }
        }

        /// <summary>
        /// The same state held in _task; the mouse handlers read the field directly, so a task set
        /// here drives the next mouse-up.
        /// </summary>
        public Task CurrentTask
        {
            get
            {
                return this._task;
            }

            set
            {
                this._task = value;
            }
        }

        /// <summary>
        /// Registered with AffectsRender, so each assignment re-runs OnRender. During Move it holds
        /// the last pointer position in adorner coordinates and advances with every mouse move;
        /// during Zoom it holds the fixed drag origin.
        /// </summary>
        public Point Start
        {
            get
            {
                return (Point)this.GetValue(StartProperty);
            }

            set
            {
                this.SetValue(StartProperty, value);
            }
        }

        /// <summary>
        /// The moving end of the gesture: the rubber-band corner during Zoom, and the pointer
        /// position used to find the drop target during Move.
        /// </summary>
        public Point End
        {
            get
            {
                return (Point)this.GetValue(EndProperty);
            }

            set
            {
                this.SetValue(EndProperty, value);
            }
        }

        /// <summary>
        /// A plain double-click, with no Alt, Ctrl or Shift, enters the container under the point
        /// or runs the Edition command on the topmost entity there. Any other click first lets the
        /// Selection handle the event, then starts a move, reselects, or starts a rubber band.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Hit tests use adorned-element coordinates, while Start and End below are kept in
            // adorner coordinates.
            Point hitPoint = e.GetPosition(this.AdornedElement);

            if (e.ClickCount == 2 && (Keyboard.Modifiers & ModifierKeys.Alt) == 0 && (Keyboard.Modifiers & ModifierKeys.Control) == 0 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                // GetContainerAt2 does not skip selected children, so double-clicking an already
                // selected container still enters it.
                ContainerEntity ce = this.GetContainerAt2(this.Container, hitPoint);

                if (ce != null)
                {
                    Scene s = Scene.GetScene(this.Container);
                    s.ActiveContainer = (ContainerEntity)ce;
                    // ClearSelection acts on the children of this adorner's container, the one
                    // that was active before the switch.
                    this.ClearSelection();

                    return;
                }
                else
                {
                    // Only the topmost hit is considered; the loop breaks after it whether or not
                    // Edition can execute.
                    foreach (Entity i in this.Container.Children.Reverse)
                    {
                        if (i.HitTest(hitPoint))
                        {
                            if (!PelbeTro.Project.Design.Commands.SelectionCommands.Edition.CanExecute(i, null))
                            {
                                break;
                            }

                            PelbeTro.Project.Design.Commands.SelectionCommands.Edition.Execute(i, null);
                            break;
                        }
                    }
                }
            }
            else
            {
                // The Selection gets the event first; if it marks it handled, for example on one
                // of its own parts, none of the move or select logic below runs.
                if (this._selection.Visibility == Visibility.Visible)
                {
                    this._selection.RaiseEvent(e);
                }

                if (!e.Handled)
                {
                    // Alt is excluded so that an Alt-click over the frame reselects with the
                    // cycling mode of Select instead of moving.
                    if (this._selection.Visibility == Visibility.Visible && (Keyboard.Modifiers & ModifierKeys.Alt) == 0 && this._selection.Contains(hitPoint))
                    {
                        this._task = Task.Move;

                        // The frame's position is recorded as the unsnapped position at the start
                        // of every drag.
                        this.Selection._unsnappedPosition = this.Selection.Position;
                        this.Start = e.GetPosition(this);
                        // Stays true until OnMouseMove sees a nonzero offset; it is passed to
                        // EndRegisterMoveAction so a click without motion can be told apart from a
                        // real move.
                        this._noMove = true;

                        // Paired with EndRegisterMoveAction in OnMouseLeftButtonUp; the mouse
                        // capture below makes sure the button-up arrives here.
                        this._selection.BeginRegisterMoveAction();

                        this.CaptureMouse();
                    }
                    else
                    {
                        // Shift adds to the selection instead of replacing it.
                        this.Select(hitPoint, (Keyboard.Modifiers & ModifierKeys.Shift) != 0);

                        // If the click landed on the newly selected entity's frame the drag starts
                        // at once, so pressing on an unselected entity selects it and moves it in
                        // one gesture.
                        if (this._selection.Visibility == Visibility.Visible && this._selection.Contains(hitPoint))
                        {
                            this._task = Task.Move;
                            this.Start = e.GetPosition(this);
                            this._noMove = true;

                            this.Selection._unsnappedPosition = this.Selection.Position;

                            this._selection.BeginRegisterMoveAction();

                            this.CaptureMouse();
                        }
                        else
                        {
                            // Zoom is the rubber-band selection; Start and End begin equal, so the
                            // first rectangle drawn is empty.
                            this._task = Task.Zoom;
                            this.Start = this.End = e.GetPosition(this);
                            this.CaptureMouse();
                        }
                    }
                }

                this.InvalidateVisual();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // A move ends by optionally moving the selection into the container under End and then
            // closing the undo move action.
            if (this._task == Task.Move)
            {
                this._task = Task.None;

                // End is the last pointer position recorded by OnMouseMove during the drag.
                ContainerEntity container = this.GetContainerAt(this.Container, this.End);

                if (container != null)
                {
                    // Moving into the target happens only when AutoChangeContainer is on or either
                    // Ctrl key is held at release; otherwise the entities stay where they were
                    // dropped.
                    if (this.AutoChangeContainer || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        Entity[] entities = this.SelectedItems.ToArray();

                        bool panelMode = false;
                        foreach (Entity i in entities)
                        {
                            if (i is PanelEntity)
                            {
                                panelMode = true;
                                break;
                            }
                        }

                        // Panels are never put into panels: if any selected entity is a
                        // PanelEntity and the target is one too, nothing is moved.
                        if (!panelMode || !(container is PanelEntity))
                        {
                            // The selection is cleared while the entities still belong to the old
                            // container, so their flags are reset there; the array captured above
                            // keeps the list to move.
                            this.ClearSelection();

                            foreach (Entity i in entities)
                            {
                                // The rotation is corrected so the on-screen angle is kept.
                                // Example: old container at 30 degrees, new at 10, both with scale
                                // (1, 1), item at 5 becomes 5 + 30 - 10 = 25. Multiplying by
                                // ScaleX*ScaleY flips the sign of a mirrored container's rotation.
                                i.Rotation = i.Rotation + this.Container.Rotation * this.Container.ScaleX * this.Container.ScaleY - container.Rotation * container.ScaleX * container.ScaleY;

                                // Scale is corrected the same way. Example: old container ScaleX
                                // 2, new ScaleX 0.5, item ScaleX 1 becomes 1 * 2 / 0.5 = 4,
                                // keeping the item's displayed size.
                                i.ScaleX = i.ScaleX * this.Container.ScaleX / container.ScaleX;
                                i.ScaleY = i.ScaleY * this.Container.ScaleY / container.ScaleY;

                                // Maps the entity's position from the old container's coordinates
                                // into the new one's, so the entity stays where it was dropped.
                                GeneralTransform trans = this.Container.TransformToVisual(container);
                                this.Container.Children.Remove(i);
                                container.Children.Add(i);
                                i.Position = trans.Transform(i.Position);
                            }

                            Scene scene = Scene.GetScene(this.Container);
                            // The drop target becomes the scene's active container.
                            scene.ActiveContainer = container;
                        }
                    }
                }

                // Runs on every completed move, whether or not the entities changed container.
                this._selection.EndRegisterMoveAction(this._noMove);

                this.InvalidateVisual();
                this.ReleaseMouseCapture();
            }
            else if (this._task == Task.Zoom)
            {
                this._task = Task.None;

                // Start and End are mapped through the inverse of the adorner's
                // TransformFromScreen transform, the rectangle is built there, and the geometry is
                // then given the forward transform. The box is therefore axis-aligned in that
                // inverse space and follows the adorner's transform when tested and drawn.
                Transform adornerTransform = PelbeTro.Utilities.Helpers.VisualHelper.TransformFromScreen(this);
                GeneralTransform itrans = adornerTransform.Inverse;
                RectangleGeometry geo = new RectangleGeometry(new Rect(itrans.Transform(this.Start), itrans.Transform(this.End)));
                geo.Transform = adornerTransform;

                // Either Shift key adds the enclosed entities to the current selection.
                this.Select(geo, Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));

                this.ReleaseMouseCapture();
                this.InvalidateVisual();
            }
            else if (this._task == Task.Drag)
            {
                this._task = Task.None;

                this.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// If any entity under the point is already selected, the selection is kept so right-click
        /// actions work on it; otherwise the topmost entity at the point replaces the selection.
        /// Every hit is checked, not only the topmost one.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            Point hitPoint = e.GetPosition(this.AdornedElement);

            foreach (Entity i in this.Container.Children.Reverse)
            {
                if (i.HitTest(hitPoint))
                {
                    if (ContainerEntity.GetIsSelected(i))
                    {
                        return;
                    }
                }
            }

            this.Select(e.GetPosition(this.AdornedElement), false);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The hint is hidden on every move and shown again below only while it applies.
            this._textblock.Visibility = Visibility.Collapsed;

            if (this._task == Task.Move)
            {
                // Offsets are incremental: Start moves up to End after each step. Example: Start
                // (10, 10), pointer at (13, 8) gives offset (3, -2), and Start becomes (13, 8).
                this.End = e.GetPosition(this);
                Vector offset = this.End - this.Start;

                this.Start = this.End;
                if (offset.X != 0 || offset.Y != 0)
                {
                    this._noMove = false;

                    // Inside a panel the raw offset is applied; elsewhere the offset passes
                    // through Selection.SnapPosition first.
                    if (this.Container is PanelEntity)
                    {
                        this._selection.Translate(offset);
                    }
                    else
                    {
                        this._selection.Translate(this.Selection.SnapPosition(offset));
                    }
                }
            }
            else if (this._task == Task.Zoom)
            {
                this.End = e.GetPosition(this);
            }

            // Shows the hint only while moving with AutoChangeContainer off and over a target that
            // would accept the selection by the same panel rule as OnMouseLeftButtonUp.
            if (this.CurrentTask == Task.Move)
            {
                ContainerEntity container = this.GetContainerAt(this.Container, this.End);

                if (!this.AutoChangeContainer)
                {
                    if (container != null)
                    {
                        Entity[] entities = this.SelectedItems.ToArray();

                        bool panelMode = false;
                        foreach (Entity i in entities)
                        {
                            if (i is PanelEntity)
                            {
                                panelMode = true;
                                break;
                            }
                        }

                        if (!panelMode || !(container is PanelEntity))
                        {
                            this.Text.Text = StringTableHelper.GetString(typeof(SelectionAdorner), "pressAltToInsert");
                            this.Text.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the rubber band during Zoom and outlines the drop target during Move. GetScale can
        /// throw, and in that case nothing is drawn for this pass.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double scale;
            try
            {
                scale = this.GetScale();
            }
            catch (Exception)
            {
                return;
            }

            if (this._task == Task.Zoom)
            {
                Transform adornerTransform = PelbeTro.Utilities.Helpers.VisualHelper.TransformFromScreen(this);
                GeneralTransform itrans = adornerTransform.Inverse;
                Point start = itrans.Transform(this.Start);
                Point end = itrans.Transform(this.End);
                RectangleGeometry geo = new RectangleGeometry(new Rect(start, end));
                geo.Transform = adornerTransform;

                // The white solid line under a black dotted one keeps the rectangle visible on
                // light and dark content. Both pens are scale thick, and WPF dash lengths are
                // multiples of the pen thickness, so the dots keep their proportions at any zoom.
                Pen whitePen = new Pen(Brushes.White, scale);
                Pen blackPen = new Pen(Brushes.Black, scale);
                blackPen.StartLineCap = PenLineCap.Square;
                blackPen.DashStyle = new DashStyle(new double[] { 1, 3 }, 0);

                dc.DrawGeometry(null, whitePen, geo);
                dc.DrawGeometry(null, blackPen, geo);
            }

            // The drop target is outlined in orange only while moving a selection that holds no
            // PanelEntity.
            if (this._selection.Visibility == Visibility.Visible)
            {
                if (this._task == Task.Move)
                {
                    ContainerEntity container = this.GetContainerAt(this.Container, this.End);

                    Entity[] entities = this.SelectedItems.ToArray();

                    bool panelMode = false;
                    foreach (Entity i in entities)
                    {
                        if (i is PanelEntity)
                        {
                            panelMode = true;
                            break;
                        }
                    }

                    if (container != null && !panelMode)
                    {
                        Transform containerTransform = PelbeTro.Utilities.Helpers.VisualHelper.TransformFromScreen(container);
                        GeneralTransform invContainerTransform = containerTransform.Inverse;

                        Transform adornerTransform = PelbeTro.Utilities.Helpers.VisualHelper.TransformFromScreen(this);
                        Rect dstRect = new Rect(0, 0, container.Width, container.Height);

                        if (container is PanelEntity)
                        {
                            // A panel target is outlined along its shape's rendered geometry,
                            // stretched to fill the container's rectangle and mapped into adorner
                            // coordinates; this pen is a fixed 3 wide.
                            Geometry geo = ((PanelEntity)container).Shape.RenderedGeometry.Adjust(dstRect, Stretch.Fill, container.TransformToVisual(this));
                            dc.DrawGeometry(null, new Pen(Brushes.Orange, 3), geo);
                        }
                        else
                        {
                            // Other targets get their four corners mapped through the inverse of
                            // the container's screen transform and then through the adorner's, so
                            // the outline follows the container's rotation and scale.
                            Point pointA = invContainerTransform.Transform(dstRect.TopLeft);
                            Point pointB = invContainerTransform.Transform(dstRect.TopRight);
                            Point pointC = invContainerTransform.Transform(dstRect.BottomRight);
                            Point pointD = invContainerTransform.Transform(dstRect.BottomLeft);

                            adornerTransform = PelbeTro.Utilities.Helpers.VisualHelper.TransformFromScreen(this);
                            pointA = adornerTransform.Transform(pointA);
                            pointB = adornerTransform.Transform(pointB);
                            pointC = adornerTransform.Transform(pointC);
                            pointD = adornerTransform.Transform(pointD);

                            Pen pen = new Pen(Brushes.Orange, 3 * scale);
                            dc.DrawLine(pen, pointA, pointB);
                            dc.DrawLine(pen, pointB, pointC);
                            dc.DrawLine(pen, pointC, pointD);
                            dc.DrawLine(pen, pointD, pointA);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shades the scene outside the active container in translucent pink and outlines the
        /// container in yellow. It draws only when the container has a parent container, and it
        /// uses that parent as a Scene for the page size.
        /// </summary>
        protected virtual void DrawActiveContainer(DrawingContext dc)
        {
            double scale;
            try
            {
                scale = this.GetScale();
            }
            catch (Exception)
            {
                return;
            }

            ContainerEntity next = this.Container.Parent as ContainerEntity;
            if (next != null)
            {
                Rect dstRect = new Rect(0, 0, this.Container.Width, this.Container.Height);

                Scene sce = this.Container.Parent as Scene;
                Rect scRect = new Rect(0, 0, sce.Width, sce.Height);
                // The scene's four corners are mapped into the container's coordinates to form the
                // outer quad of the shaded area.
                Point pointA = sce.TransformToDescendant(this.Container).Transform(new Point(0, 0));
                Point pointB = sce.TransformToDescendant(this.Container).Transform(new Point(sce.Width, 0));
                Point pointC = sce.TransformToDescendant(this.Container).Transform(new Point(sce.Width, sce.Height));
                Point pointD = sce.TransformToDescendant(this.Container).Transform(new Point(0, sce.Height));

                PathGeometry geo = new PathGeometry();
                PathFigure seg = new PathFigure();
                geo.Figures.Add(seg);
                seg.StartPoint = pointA;
                seg.Segments.Add(new LineSegment(pointB, true));
                seg.Segments.Add(new LineSegment(pointC, true));
                seg.Segments.Add(new LineSegment(pointD, true));
                seg.Segments.Add(new LineSegment(pointA, true));

                Geometry geo2 = null;

                if (this.Container is PanelEntity)
                {
                    geo2 = ((PanelEntity)this.Container).Shape.RenderedGeometry;
                }
                else
                {
                    geo2 = new RectangleGeometry(dstRect);
                }

                // The transform is reset before Bounds is read so the raw bounds are used. The
                // matrix then moves the bounds' origin to (0, 0) and stretches them to the
                // container size. Example: bounds (10, 20, 50, 25) and a 100x50 container give a
                // translation of (-10, -20) and a scale of (2, 2).
                geo2.Transform = Transform.Identity;

                Matrix rectMatrix = new Matrix();
                Rect rect = geo2.Bounds;
                rectMatrix.Translate(-rect.X, -geo2.Bounds.Y);
                rectMatrix.Scale(this.Container.Width / geo2.Bounds.Width, this.Container.Height / geo2.Bounds.Height);
                geo2.Transform = new MatrixTransform(rectMatrix);

                // Exclude leaves the scene quad minus the container's outline, so only the area
                // outside the container is filled.
                PathGeometry geo3 = Geometry.Combine(geo, geo2, GeometryCombineMode.Exclude, Transform.Identity);
                dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(192, 255, 192, 192)), null, geo3);
                dc.DrawGeometry(
                    null,
                    new Pen(Brushes.Yellow, 3 * scale),
                    geo2);
            }
        }

        public SelectionAdorner(UIElement adornerElement)
            : base(adornerElement)
        {
            // Overwrites the static Current for every new adorner.
            s_current = this;

            Scene s = Scene.GetScene(this.Container);
            // Subscribes to the scene's SelectionChanged so the frame's visibility and measure
            // follow every selection change.
            s.SelectionChanged += this.scene_SelectionChanged;

            this._selection = new Selection();
            this._selection.Visibility = Visibility.Collapsed;
            this._selection.HorizontalAlignment = HorizontalAlignment.Left;
            this._selection.VerticalAlignment = VerticalAlignment.Top;
            // The Selection and the text are both added to the visual and logical trees here;
            // GetVisualChild reports them as indexes 0 and 1.
            this.AddVisualChild(this._selection);
            this.AddLogicalChild(this._selection);

            // Focusable lets the adorner take keyboard focus so the arrow-key gestures reach its
            // command bindings, while IsHitTestVisible false keeps it out of hit testing.
            this.Focusable = true;
            this.IsHitTestVisible = false;
            this.FocusVisualStyle = null; // disable default style.

            this._textblock = new TextBlock();
            // The fixed width of 150 with wrapping keeps long hints to a narrow box, so
            // MeasureOverride only widens the adorner to 150 for the text.
            this._textblock.Width = 150;
            this._textblock.HorizontalAlignment = HorizontalAlignment.Left;
            this._textblock.VerticalAlignment = VerticalAlignment.Top;
            this._textblock.TextWrapping = TextWrapping.Wrap;
            this._textblock.Visibility = Visibility.Collapsed;
            this._textblock.Background = Brushes.White;
            this.AddVisualChild(this._textblock);
            this.AddLogicalChild(this._textblock);

            this.AutoChangeContainer = false;
            // Starts with nothing selected in this container and rebuilds the scene list, raising
            // SelectionChanged once.
            this.ClearSelection();

            // A virtual call from the constructor: an override runs before a derived class's
            // constructor body.
            this.InitCommandBindings();
        }

        /// <summary>
        /// Clipboard, delete and the z-order commands need a selection through CanExecute or the
        /// z-order checks; alignment needs two or more entities. BringToFront shares
        /// BringForwardCanExecute and SendToBack shares SendBackwardCanExecute. The arrow commands
        /// are read from the static fields now, so replacing them through the MoveLeft-style
        /// setters later does not change bindings already added.
        /// </summary>
        public virtual void InitCommandBindings()
        {
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.Cut, this.CutExecuted, this.CanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.Copy, this.CopyExecuted, this.CanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.Paste, this.PasteExecuted, this.PasteCanExecute));

            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.Delete, this.DeleteExecuted, this.CanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.SelectAll, this.SelectAllExecuted, this.SelectAllCanExecute));

            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.BringToFront, this.BringToFrontExecuted, this.BringForwardCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.BringForward, this.BringForwardExecuted, this.BringForwardCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.SendBackward, this.SendBackwardExecuted, this.SendBackwardCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.SendToBack, this.SendToBackExecuted, this.SendBackwardCanExecute));

            this.CommandBindings.Add(new CommandBinding(s_MoveLeft, MoveLeftExecuted, MoveLeftCanExecute));
            this.CommandBindings.Add(new CommandBinding(s_MoveTop, MoveTopExecuted, MoveTopCanExecute));
            this.CommandBindings.Add(new CommandBinding(s_MoveRight, MoveRightExecuted, MoveRightCanExecute));
            this.CommandBindings.Add(new CommandBinding(s_MoveBottom, MoveBottomExecuted, MoveBottomCanExecute));

            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.Centers, CentersExecuted, AlignCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.TopEdges, TopEdgesExecuted, AlignCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.BottomEdges, BottomEdgesExecuted, AlignCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.LeftEdges, LeftEdgesExecuted, AlignCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.RightEdges, RightEdgesExecuted, AlignCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.VerticalCenters, VerticalCentersExecuted, AlignCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.HorizontalCenters, HorizontalCentersExecuted, AlignCanExecute));

            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.Group, GroupExecuted, GroupCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.Ungroup, UngroupExecuted, UngroupCanExecute));

            this.CommandBindings.Add(new CommandBinding(SelectionCommands.FitToPage, FitToPageExecuted, FitToPageCanExecute));

            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.Lock, LockExecuted, LockCanExecute));
            this.CommandBindings.Add(new CommandBinding(MyApplicationCommands.Unlock, UnlockExecuted, UnlockCanExecute));
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        ~SelectionAdorner()
        {
        }

        /// <summary>
        /// Guards against a missing Selection or list; most command handlers rely on this being
        /// true before indexing SelectedItems[0].
        /// </summary>
        public bool HasItemsSelected
        {
            get { return (this._selection != null && this._selection.SelectedItems != null && this._selection.SelectedItems.Count > 0); }
        }

        /// <summary>
        /// Expects at least one selected entity, and treats the first one's parent as the parent of
        /// all. Sound effects are saved to temporary files whose paths are stored, other entities
        /// as XAML markup; the strings go onto the clipboard as one array.
        /// </summary>
        public void CutExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            Entity[] entities = this._selection.SelectedItems.ToArray();
            string[] list = new string[entities.Length];

            ContainerEntity container = (ContainerEntity)entities[0].Parent;

            Scene s = Scene.GetScene(entities[0]);
            // The undo action is registered before the entities are removed.
            s.UndoManager.Register(new AddAction(entities, false, StringTableHelper.GetString(typeof(AddAction), "cut")));

            for (int i = 0; i < entities.Length; i++)
            {
                container.Children.Remove(entities[i]);

                if (entities[i] is SoundEffectEntity)
                {
                    string filename = System.IO.Path.GetTempFileName();

                    entities[i].Save(filename);
                    list[i] = filename;
                }
                else
                {
                    list[i] = XamlWriter.Save(entities[i]);
                }
            }

            // Called after the removals, so it clears the flags of the remaining children and
            // rebuilds the list.
            this.ClearSelection();
            // The DataObject holds the string array, which PasteExecuted looks for with
            // GetDataPresent(typeof(string[])).
            Clipboard.SetDataObject(new DataObject(list));
        }

        /// <summary>
        /// Serializes exactly as CutExecuted does, without removing anything or registering undo,
        /// and then clears the selection.
        /// </summary>
        public void CopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            Entity[] entities = this._selection.SelectedItems.ToArray();
            string[] list = new string[entities.Length];

            ContainerEntity container = (ContainerEntity)entities[0].Parent;

            for (int i = 0; i < entities.Length; i++)
            {
                if (entities[i] is SoundEffectEntity)
                {
                    string filename = System.IO.Path.GetTempFileName();

                    entities[i].Save(filename);
                    list[i] = filename;
                }
                else
                {
                    list[i] = XamlWriter.Save(entities[i]);
                }
            }

            this.ClearSelection();
            Clipboard.SetDataObject(new DataObject(list));
        }

        /// <summary>
        /// Handles two clipboard forms, an array of strings from copy or cut and a bitmap image;
        /// when both are present both are pasted. Pasted entities go into this adorner's container
        /// and become the new selection.
        /// </summary>
        public virtual void PasteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            IDataObject data = Clipboard.GetDataObject();

            Scene s = Scene.GetScene(this.Container);

            if (data.GetDataPresent(typeof(string[])))
            {
                string[] list = (string[])data.GetData(typeof(string[]));
                List<Entity> entities = new List<Entity>(list.Length);

                // Undo recording is off while children are added and on again before the single
                // AddAction is registered for the whole paste.
                s.UndoManager.IsEnable = false;
                foreach (string filename in list)
                {
                    try
                    {
                        Entity entity;
                        // A sound effect comes as the file that Entity.Save wrote, any other
                        // entity as its markup.
                        if (File.Exists(filename))
                        {
                            entity = new SoundEffectEntity();
                            entity.Load(filename);
                        }
                        else
                        {
                            entity = (Entity)XamlReaderHelper.ParseChecked(filename);
                        }
                        // Measured with unbounded space so the entity has a desired size before it
                        // joins the container.
                        entity.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        this.Container.Children.Add(entity);
                        entities.Add(entity);
                    }
                    catch (Exception)
                    {
                    }
                }

                s.UndoManager.IsEnable = true;

                Entity[] entitiesArray = entities.ToArray();
                // Replaces the current selection with the pasted entities.
                this.Select(entitiesArray);
                s.UndoManager.Register(new AddAction(entitiesArray, true, StringTableHelper.GetString(typeof(AddAction), "paste")));
            }

            if (data.GetDataPresent(typeof(BitmapSource)))
            {
                // The bitmap is written as a PNG to a temporary file and shown through a Photo on
                // a new Rectangle entity.
                BitmapSource img = (BitmapSource)data.GetData(typeof(BitmapSource));

                String filename = System.IO.Path.GetTempFileName();
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    PngBitmapEncoder e2 = new PngBitmapEncoder();
                    e2.Frames.Add(BitmapFrame.Create(img));
                    e2.Save(fs);
                }

                s.UndoManager.IsEnable = false;

                Entity rect = new PelbeTro.Project.Design.Entities.Rectangle();
                Photo photo = new Photo(filename);
                // When the photo has no image source yet it is loaded before its Width and Height
                // are read below.
                if (photo.CurrentImageSource == null)
                {
                    photo.IsLoading = true;
                    photo.DoLoadImage();
                }

                rect.Photo = photo;
                photo.CleanUp();

                // The rectangle is 100 wide with height from the photo's aspect ratio, and its
                // centre is placed at half its size so its top-left corner sits at the container
                // origin. Example: a 400x300 photo gives 100x75 centred at (50, 37.5).
                rect.Width = 100;
                rect.Height = ((double)photo.Height) / photo.Width * 100;
                rect.Position = new Point(rect.Width / 2, rect.Height / 2);

                s.UndoManager.IsEnable = true;

                this.Container.Children.Add(rect);
                this.Select(new Entity[] { rect });
                s.UndoManager.Register(new AddAction(new Entity[] { rect }, true, StringTableHelper.GetString(typeof(AddAction), "paste")));
            }

            e.Handled = true;
        }

        /// <summary>
        /// Requires at least one selected entity and treats the first one's parent as the container
        /// of all of them.
        /// </summary>
        public void DeleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            Scene s = Scene.GetScene(this._selection.SelectedItems[0]);
            s.UndoManager.Register(new AddAction(this._selection.SelectedItems.ToArray(), false, StringTableHelper.GetString(typeof(AddAction), "delete")));

            ContainerEntity container = (ContainerEntity)this._selection.SelectedItems[0].Parent;
            // The loop ends only if removing a child also drops it from _selection.SelectedItems;
            // each pass removes the current first item.
            while (this._selection.SelectedItems.Count > 0)
            {
                container.Children.Remove(this._selection.SelectedItems[0]);
            }

            this.ClearSelection();
        }

        public void SelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.SelectAll();
        }

        public void SelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Looks at Scene.Current's active container, not this adorner's container.
            e.CanExecute = Scene.Current.ActiveContainer.Children.Count > 0;
            e.Handled = true;
        }

        public virtual void PasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IDataObject data = Clipboard.GetDataObject();
            string[] formats = data.GetFormats();

            // Enabled for either form that PasteExecuted handles, a string array or a bitmap.
            e.CanExecute = data.GetDataPresent(typeof(string[])) || data.GetDataPresent(typeof(BitmapSource));
            e.Handled = true;
        }

        public void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Shared by cut, copy and delete: enabled only while something is selected.
            e.CanExecute = this.HasItemsSelected;
            if (e.CanExecute)
            {
                System.Console.WriteLine(e.Command.ToString());
            }

            e.Handled = true;
        }

        /// <summary>
        /// Removes the selected entities and appends them in selection order, which is child order,
        /// so they end on top with their relative order kept. Example: children [A, B, C, D] with
        /// [A, C] selected become [B, D, A, C].
        /// </summary>
        protected void BringToFrontExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            Scene s = Scene.GetScene(this._selection.SelectedItems[0]);
            s.UndoManager.Register(new OrderAction(this._selection.SelectedItems.ToArray(), StringTableHelper.GetString(typeof(SelectionAdorner), "bringToFront")));

            Entity[] entities = this._selection.SelectedItems.ToArray();
            ContainerEntity container = (ContainerEntity)this._selection.SelectedItems[0].Parent;

            foreach (Entity i in entities)
            {
                container.Children.Remove(i);
            }

            foreach (Entity i in entities)
            {
                container.Children.Add(i);
            }

            this.Select(entities);
        }

        /// <summary>
        /// Each selected entity moves up one place, but never to or past the place of the next
        /// selected one above it. Example: children [A, B, C, D, E] with [B, D] selected: D targets
        /// min(3+1, 4) = 4, B targets min(1+1, 4-1) = 2, and the result is [A, C, B, E, D].
        /// </summary>
        protected void BringForwardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            Scene s = Scene.GetScene(this._selection.SelectedItems[0]);
            s.UndoManager.Register(new OrderAction(this._selection.SelectedItems.ToArray(), StringTableHelper.GetString(typeof(SelectionAdorner), "bringForward")));

            Entity[] entities = this._selection.SelectedItems.ToArray();
            ContainerEntity container = (ContainerEntity)this._selection.SelectedItems[0].Parent;

            int[] dstIndexes = new int[entities.Length];

            // Targets are worked out from the top selected entity down, because each limit depends
            // on the target of the entity above.
            int index = entities.Length;
            while (index-- > 0)
            {
                int limit = (index != entities.Length - 1) ? (dstIndexes[index + 1] - 1) : (container.Children.Count - 1);
                dstIndexes[index] = System.Math.Min(container.Children.IndexOf(entities[index]) + 1, limit);
            }

            foreach (Entity i in entities)
            {
                container.Children.Remove(i);
            }

            // Inserting in ascending target order works because each target is an index in the
            // final list.
            for (int i = 0; i < entities.Length; i++)
            {
                container.Children.Insert(dstIndexes[i], entities[i]);
            }

            this.Select(entities);
        }

        /// <summary>
        /// Mirror of BringForward: each selected entity moves down one place but stays above the
        /// previous selected one's target. Example: [A, B, C, D, E] with [B, D] selected: B targets
        /// max(0, 0) = 0, D targets max(2, 1) = 2, giving [B, A, D, C, E].
        /// </summary>
        protected void SendBackwardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            Scene s = Scene.GetScene(this._selection.SelectedItems[0]);
            s.UndoManager.Register(new OrderAction(this._selection.SelectedItems.ToArray(), StringTableHelper.GetString(typeof(SelectionAdorner), "sendBackward")));

            Entity[] entities = this._selection.SelectedItems.ToArray();
            ContainerEntity container = (ContainerEntity)this._selection.SelectedItems[0].Parent;

            int[] dstIndexes = new int[entities.Length];
            for (int i = 0; i < entities.Length; i++)
            {
                int limit = (i == 0) ? 0 : (dstIndexes[i - 1] + 1);
                dstIndexes[i] = System.Math.Max(container.Children.IndexOf(entities[i]) - 1, limit);
            }

            foreach (Entity i in entities)
            {
                container.Children.Remove(i);
            }

            for (int i = 0; i < entities.Length; i++)
            {
                container.Children.Insert(dstIndexes[i], entities[i]);
            }

            this.Select(entities);
        }

        /// <summary>
        /// Inserting at index 0 from the last selected to the first puts the selection at the
        /// bottom in its original order. Example: [A, B, C, D] with [B, D] selected become [B, D,
        /// A, C].
        /// </summary>
        protected void SendToBackExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            Scene s = Scene.GetScene(this._selection.SelectedItems[0]);
            s.UndoManager.Register(new OrderAction(this._selection.SelectedItems.ToArray(), StringTableHelper.GetString(typeof(SelectionAdorner), "sendToBack")));

            ContainerEntity container = (ContainerEntity)this._selection.SelectedItems[0].Parent;

            Entity[] entities = this._selection.SelectedItems.ToArray();

            foreach (Entity i in entities)
            {
                container.Children.Remove(i);
            }

            int index = entities.Length;
            while (index-- > 0)
            {
                container.Children.Insert(0, entities[index]);
            }

            this.Select(entities);
        }

        /// <summary>
        /// Relies on SelectedItems being in child order: enabled unless the selection already forms
        /// the top block. Example: five children, selected at indexes 3 and 4 gives 3 &lt; 3,
        /// disabled; selected at 2 and 4 gives 2 &lt; 3, enabled.
        /// </summary>
        protected void BringForwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;

            if (!this.HasItemsSelected)
            {
                e.CanExecute = false;
                return;
            }

            ContainerEntity container = (ContainerEntity)this._selection.SelectedItems[0].Parent;

            int index = container.Children.IndexOf(this._selection.SelectedItems[0]);
            e.CanExecute = (index < (container.Children.Count - this._selection.SelectedItems.Count));
        }

        /// <summary>
        /// Enabled unless the selection already forms the bottom block. Example: selected at
        /// indexes 0 and 1 gives 1 + 1 - 2 = 0, disabled; at 0 and 2 gives 2 + 1 - 2 = 1, enabled.
        /// </summary>
        protected void SendBackwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;

            if (!this.HasItemsSelected)
            {
                e.CanExecute = false;
                return;
            }

            ContainerEntity container = (ContainerEntity)this._selection.SelectedItems[0].Parent;

            int index = container.Children.IndexOf(this._selection.SelectedItems[this._selection.SelectedItems.Count - 1]);
            e.CanExecute = (index + 1 - this._selection.SelectedItems.Count > 0);
        }

        /// <summary>
        /// An instance accessor over a static field, so setting it on one adorner changes the
        /// command for all of them.
        /// </summary>
        public RoutedUICommand MoveLeft
        {
            get
            {
                return s_MoveLeft;
            }

            set
            {
                s_MoveLeft = value;
            }
        }

        /// <summary>
        /// The binding lives on the adorner, so the sender is the adorner; the handler casts it
        /// without checking.
        /// </summary>
        public static void MoveLeftCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            e.CanExecute = adorner._selection.SelectedItems.Count > 0;
            e.Handled = true;
        }

        /// <summary>
        /// The move is registered for undo before the one-unit translation, so undo returns to the
        /// position before the nudge.
        /// </summary>
        public static void MoveLeftExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            adorner.RegisterMoveAction();

            adorner._selection.Translate(new Vector(-1, 0));
            e.Handled = true;
        }

        public RoutedUICommand MoveTop
        {
            get
            {
                return s_MoveTop;
            }

            set
            {
                s_MoveTop = value;
            }
        }

        public static void MoveTopCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            e.CanExecute = adorner._selection.SelectedItems.Count > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Y grows downward, so up is a negative step.
        /// </summary>
        public static void MoveTopExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            e.Handled = true;

            adorner.RegisterMoveAction();

            adorner._selection.Translate(new Vector(0, -1));
        }

        public RoutedUICommand MoveRight
        {
            get
            {
                return s_MoveRight;
            }

            set
            {
                s_MoveRight = value;
            }
        }

        public static void MoveRightCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            e.CanExecute = adorner._selection.SelectedItems.Count > 0;
            e.Handled = true;
        }

        public static void MoveRightExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            adorner.RegisterMoveAction();

            adorner._selection.Translate(new Vector(1, 0));
            e.Handled = true;
        }

        public RoutedUICommand MoveBottom
        {
            get
            {
                return s_MoveBottom;
            }

            set
            {
                s_MoveBottom = value;
            }
        }

        public static void MoveBottomCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            e.CanExecute = adorner._selection.SelectedItems.Count > 0;
            e.Handled = true;
        }

        public static void MoveBottomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            adorner.RegisterMoveAction();

            adorner._selection.Translate(new Vector(0, 1));
            e.Handled = true;
        }

        /// <summary>
        /// Alignment needs two or more selected entities.
        /// </summary>
        public static void AlignCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            e.CanExecute = adorner._selection.SelectedItems.Count > 1;
            e.Handled = true;
        }

        /// <summary>
        /// Position is an entity's centre, so each centre is set half its visual height below the
        /// smallest top. Example: tops 40 and 10 with heights 20 and 30 give a common top of 10 and
        /// centres at Y 20 and 25.
        /// </summary>
        public static void TopEdgesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            adorner.RegisterMoveAction();

            double temp;
            Rect rect = adorner._selection.SelectedItems[0].VisualGeometry.Bounds;
            temp = rect.Top;
            foreach (Entity i in adorner._selection.SelectedItems)
            {
                temp = System.Math.Min(temp, i.VisualGeometry.Bounds.Top);
            }

            foreach (Entity i in adorner._selection.SelectedItems)
            {
                i.Position = new Point(i.Position.X, temp + i.VisualGeometry.Bounds.Height * 0.5);
            }

            // Refits the frame around the moved entities.
            adorner._selection.RecalcLayout();
            e.Handled = true;
        }

        /// <summary>
        /// Each centre goes half its height above the largest bottom among the visual bounds.
        /// </summary>
        public static void BottomEdgesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            adorner.RegisterMoveAction();

            double temp;
            Rect rect = adorner._selection.SelectedItems[0].VisualGeometry.Bounds;
            temp = rect.Bottom;
            foreach (Entity i in adorner._selection.SelectedItems)
            {
                temp = System.Math.Max(temp, i.VisualGeometry.Bounds.Bottom);
            }

            foreach (Entity i in adorner._selection.SelectedItems)
            {
                i.Position = new Point(i.Position.X, temp - i.VisualGeometry.Bounds.Height * 0.5);
            }

            adorner._selection.RecalcLayout();
            e.Handled = true;
        }

        /// <summary>
        /// Each centre goes half its width right of the smallest left edge.
        /// </summary>
        public static void LeftEdgesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            adorner.RegisterMoveAction();

            double temp;
            Rect rect = adorner._selection.SelectedItems[0].VisualGeometry.Bounds;
            temp = rect.Left;
            foreach (Entity i in adorner._selection.SelectedItems)
            {
                temp = System.Math.Min(temp, i.VisualGeometry.Bounds.Left);
            }

            foreach (Entity i in adorner._selection.SelectedItems)
            {
                i.Position = new Point(temp + i.VisualGeometry.Bounds.Width * 0.5, i.Position.Y);
            }

            adorner._selection.RecalcLayout();
            e.Handled = true;
        }

        /// <summary>
        /// Each centre goes half its width left of the largest right edge.
        /// </summary>
        public static void RightEdgesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            adorner.RegisterMoveAction();

            double temp;
            Rect rect = adorner._selection.SelectedItems[0].VisualGeometry.Bounds;
            temp = rect.Right;
            foreach (Entity i in adorner._selection.SelectedItems)
            {
                temp = System.Math.Max(temp, i.VisualGeometry.Bounds.Right);
            }

            foreach (Entity i in adorner._selection.SelectedItems)
            {
                i.Position = new Point(temp - i.VisualGeometry.Bounds.Width * 0.5, i.Position.Y);
            }

            adorner._selection.RecalcLayout();
            e.Handled = true;
        }

        /// <summary>
        /// Every entity takes the Y of the first selected entity, the lowest in z-order; X is kept.
        /// </summary>
        public static void VerticalCentersExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            adorner.RegisterMoveAction();

            var reference = adorner._selection.SelectedItems[0].Position;
            foreach (Entity i in adorner._selection.SelectedItems)
            {
                i.Position = new Point(i.Position.X, reference.Y);
            }

            adorner._selection.RecalcLayout();
            e.Handled = true;
        }

        /// <summary>
        /// Every entity takes the X of the first selected entity; Y is kept.
        /// </summary>
        public static void HorizontalCentersExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            adorner.RegisterMoveAction();

            var reference = adorner._selection.SelectedItems[0].Position;
            foreach (Entity i in adorner._selection.SelectedItems)
            {
                i.Position = new Point(reference.X, i.Position.Y);
            }

            adorner._selection.RecalcLayout();
            e.Handled = true;
        }

        /// <summary>
        /// All selected entities are stacked on the first one's centre.
        /// </summary>
        public static void CentersExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            adorner.RegisterMoveAction();

            var reference = adorner._selection.SelectedItems[0].Position;
            foreach (Entity i in adorner._selection.SelectedItems)
            {
                i.Position = reference;
            }

            adorner._selection.RecalcLayout();
            e.Handled = true;
        }

        public void RegisterMoveAction()
        {
            this._selection.RegisterMoveAction();
        }

        public static void GroupCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            e.CanExecute = adorner.SelectedItems.Count > 1;
            e.Handled = true;
        }

        /// <summary>
        /// Wraps the selection in a new GroupEntity inside the first entity's parent. The group
        /// keeps a shared rotation, and is sized to the union of the members' visual geometry. Each
        /// member is then given a rotation and position relative to the group and moved from the
        /// container into the group.
        /// </summary>
        public static void GroupExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;

            Entity[] entities = adorner.SelectedItems.ToArray();
            GroupEntity g = new GroupEntity();

            // Registered before anything changes.
            Scene.Current.UndoManager.Register(new GroupAction(entities, g, true, StringTableHelper.GetString(typeof(SelectionAdorner), "Group")));

            ContainerEntity ce = entities[0].Parent as ContainerEntity;

            double rot = entities[0].Rotation;
            g.RotateOnly = entities[0].RotateOnly;

            // RotateOnly is OR-ed over the members. When any rotation differs from the first by
            // more than 1e-6, the group gets RotateOnly and rotation 0. Example: rotations 30, 30
            // and 45 stop at the third with rotation 0.
            for (int i = 1; i < entities.Length; i++)
            {
                g.RotateOnly |= entities[i].RotateOnly;

                if (System.Math.Abs(entities[i].Rotation - entities[0].Rotation) > 0.000001)
                {
                    g.RotateOnly = true;
                    rot = 0;
                    break;
                }
            }

            // C# % keeps the sign: 390 gives 30 and -370 gives -10.
            g.Rotation = rot % 360;

            Geometry combinedGeometry = Geometry.Empty;
            foreach (Entity i in entities)
            {
                combinedGeometry = Geometry.Combine(
                    combinedGeometry,
                    i.VisualGeometry,
                    GeometryCombineMode.Union,
                    Transform.Identity);
            }

            // With no rotation the group takes the union's bounds directly. Otherwise the union is
            // rotated back by the group's angle about its centre to measure width and height in
            // the group's own frame, and the centre of those bounds, mapped forward again, becomes
            // the group position.
            if (System.Math.Abs(g.Rotation) < 0.000001)
            {
                g.Width = combinedGeometry.Bounds.Width;
                g.Height = combinedGeometry.Bounds.Height;
                g.Position = RectHelper.Center(combinedGeometry.Bounds);
            }
            else
            {
                Point center = RectHelper.Center(combinedGeometry.Bounds);
                combinedGeometry.Transform = new RotateTransform(-g.Rotation, center.X, center.Y);
                g.Width = combinedGeometry.Bounds.Width;
                g.Height = combinedGeometry.Bounds.Height;
                Point pt1 = combinedGeometry.Transform.Inverse.Transform(combinedGeometry.Bounds.TopLeft);
                Point pt2 = combinedGeometry.Transform.Inverse.Transform(combinedGeometry.Bounds.BottomRight);
                g.Position = PointHelper.Center(pt1, pt2);
            }

            // The group joins the container before its members are converted through g.Transform
            // below.
            ce.Children.Add(g);

            foreach (Entity i in entities)
            {
                Matrix m = ce.Model;
                // Members keep their screen pose: the group's rotation is subtracted and the
                // position is mapped into group coordinates through the inverse of the group's
                // transform.
                i.Rotation -= g.Rotation;
                i.Position = g.Transform.Inverse.Transform(i.Position);
                ce.Children.Remove(i);
                g.Group.Add(i);
            }

            // Only the new group is selected afterwards.
            adorner.Select(new Entity[] { g });

            e.Handled = true;
        }

        public static void UngroupCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            // Enabled only for exactly one selected GroupEntity.
            e.CanExecute = adorner.SelectedItems.Count == 1 && (adorner.SelectedItems[0] is GroupEntity);
            e.Handled = true;
        }

        public static void UngroupExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SelectionAdorner adorner = (SelectionAdorner)sender;
            e.Handled = true;

            GroupEntity g = adorner.SelectedItems[0] as GroupEntity;
            // Members are copied to an array first because the loop below removes them from
            // g.Group.
            Entity[] entities = new Entity[g.Group.Count];
            for (int i = 0; i < g.Group.Count; i++)
            {
                entities[i] = g.Group[i] as Entity;
            }

            ContainerEntity container = g.Parent as ContainerEntity;
            Scene.Current.UndoManager.Register(new GroupAction(entities, g, false, StringTableHelper.GetString(typeof(SelectionAdorner), "Ungroup")));
            // Reverses the grouping: positions map out through the group transform and the group
            // rotation is added back. Members are appended to the parent, on top of its other
            // children rather than at the group's former place.
            foreach (Entity i in entities)
            {
                i.Position = g.Transform.Transform(i.Position);
                i.Rotation = i.Rotation + g.Rotation;
                g.Group.Remove(i);
                container.Children.Add(i);
            }

            container.Children.Remove(g);
            // The former members become the selection.
            adorner.Select(entities);
        }

        private void FitToPageCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only with exactly one selected entity.
            e.CanExecute = this.SelectedItems.Count == 1;
            e.Handled = true;
        }

        private void FitToPageExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Entity selectedEntity = this.SelectedItems[0];
            ContainerEntity container = (ContainerEntity)selectedEntity.Parent;

            Scene.Current.UndoManager.Register(new PlacementAction(this.SelectedItems.ToArray(), StringTableHelper.GetString(typeof(SelectionAdorner), "FitToPage")));

            Thickness margin = new Thickness(0);

            double w = container.Width;
            double l = margin.Left;
            double r = margin.Right;

            double h = container.Height;
            double t = margin.Top;
            double b = margin.Bottom;

            e.Handled = true;
        }

        public void LockCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        public void LockExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }

        public void UnlockCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        public void UnlockExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Returns the children of parentEntity that HitTest reports at the point, topmost first.
        /// parentEntity is cast to Entity.
        /// </summary>
        private IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement parentEntity)
        {
            List<UIElement> hits = new List<UIElement>();

            foreach (Entity entity in ((Entity)parentEntity).Children.Reverse)
            {
                if (entity.HitTest(intersectingPoint))
                {
                    hits.Add(entity);
                }
            }

            return hits;
        }

        /// <summary>
        /// With Alt alone, repeated clicks walk down a stack: it returns the first unselected hit
        /// below the first selected hit, and falls back to the topmost hit. Example: hits top-down
        /// [X, Y, Z] with Y selected return Z; with Z selected nothing lies below, so X is returned
        /// and the cycle wraps.
        /// </summary>
        private Entity FindEntityInHostCoordinates(Point intersectingPoint)
        {
            IEnumerable<UIElement> hits = this.FindElementsInHostCoordinates(intersectingPoint, this.AdornedElement);

            List<Entity> rets = new List<global::PelbeTro.Design.Entity>();
            foreach (UIElement i in hits)
            {
                rets.Add(i as Entity);
            }

            if (rets.Count > 0)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0 &&
                    (Keyboard.Modifiers & ModifierKeys.Control) == 0 &&
                    (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    int state = 0;
                    foreach (Entity i in rets)
                    {
                        if (state == 0)
                        {
                            if (this.SelectedItems.Contains(i))
                            {
                                state = 1;
                            }
                        }
                        else if (state == 1)
                        {
                            if (!this.SelectedItems.Contains(i))
                            {
                                return i;
                            }
                        }
                    }
                }

                if (rets.Count > 0)
                {
                    return rets[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Set by every constructor; read through Current.
        /// </summary>
        protected static SelectionAdorner s_current;

        /// <summary>
        /// Both points use AffectsRender so that each change redraws the rubber band or the
        /// drop-target outline.
        /// </summary>
        public static readonly DependencyProperty StartProperty = DependencyProperty.Register("Start", typeof(Point), typeof(SelectionAdorner), new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EndProperty = DependencyProperty.Register("End", typeof(Point), typeof(SelectionAdorner), new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsRender));

        private Selection _selection;
        private TextBlock _textblock;
        /// <summary>
        /// The current mouse gesture; set on left-button down and reset to None on left-button up.
        /// </summary>
        private Task _task;
        /// <summary>
        /// True from the start of a move until a nonzero offset is applied.
        /// </summary>
        private bool _noMove;

        public enum Task
        {
            None,
            Move,
            Drag,
            Zoom
        }

        /// <summary>
        /// The arrow keys are the default gestures for one-unit nudges. The fields are public and
        /// static, so replacing one affects only bindings created afterwards.
        /// </summary>
        public static RoutedUICommand s_MoveLeft = new RoutedUICommand("MoveLeft", "MoveLeft", typeof(SelectionAdorner), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Left) }));
        public static RoutedUICommand s_MoveTop = new RoutedUICommand("MoveTop", "MoveTop", typeof(SelectionAdorner), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Up) }));
        public static RoutedUICommand s_MoveRight = new RoutedUICommand("MoveRight", "MoveRight", typeof(SelectionAdorner), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Right) }));
        public static RoutedUICommand s_MoveBottom = new RoutedUICommand("MoveBottom", "MoveBottom", typeof(SelectionAdorner), new InputGestureCollection(new InputGesture[] { new KeyGesture(Key.Down) }));
    }
}
