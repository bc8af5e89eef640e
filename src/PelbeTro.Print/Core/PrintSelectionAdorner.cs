/*
 * Extends the designer's selection adorner for print layouts, keeping aspect ratio and switching
 * containers automatically. While a single entity is dragged, UpdateMergedEntity looks for another
 * entity under the cursor that it can be combined with. With left Ctrl held, it previews the
 * combination by copying one entity's background onto the other. On release with Ctrl still down,
 * OnMouseLeftButtonUp moves the source's photo into the destination under undo and deletes the
 * source. The fields _sourceEntity, _destinationEntity and _oldBackground carry that preview
 * between mouse and key events, and _startPoint lets CancelMouseMove undo a drag. Double-clicks
 * run the edit command, and finishing a move over a nested container makes that container active.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PelbeTro.Design;
using PelbeTro.Project.Design;
using PelbeTro.Project.Design.Commands;
using PelbeTro.Project.Design.Entities;
using PelbeTro.Utilities;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Photos;
using PelbeTro.Project.Design.UndoActions;

namespace PelbeTro.Print.Core
{
    public class PrintSelectionAdorner : SelectionAdorner
    {
        //Variables
		private Brush _oldBackground;
        /// <summary>
        /// Non-null while a background preview is active; _oldBackground then holds the background
        /// to put back.
        /// </summary>
        private Entity _destinationEntity; 
		private Entity _sourceEntity;
		/// <summary>
		/// Selection position taken at the first mouse move of a drag; null when no drag is being
		/// tracked.
		/// </summary>
		private Point? _startPoint = null;

		public PrintSelectionAdorner(UIElement adornerElement) : base(adornerElement)
		{
			AutoChangeContainer = true;
			Selection.KeepAspect = true;
		}

        #region Methodes

		public void CancelMouseMove()
		{
			if (CurrentTask == Task.Move)
			{
				if(_startPoint.HasValue)
				{
					// Translates by the start minus the current position, e.g. start (10,10) and
					// current (40,25) gives (-30,-15), then drops the newest undo list entry.
					Selection.Translate(_startPoint.Value - Selection.Position);
					CurrentTask = Task.None;
					_startPoint = null;
					ReleaseMouseCapture();

					Scene.Current.UndoManager.UndoList.RemoveAt(Scene.Current.UndoManager.UndoList.Count - 1);
				}
			}
		}
        
		private void UpdateMergedEntity()
		{
			// Recording is off so the preview swaps leave no undo steps; both the early return and
			// the normal end switch it back on.
			Scene.Current.UndoManager.IsEnable = false;
            
			if (Mouse.LeftButton == MouseButtonState.Pressed &&
				CurrentTask == Task.Move && Selection.SelectedItems.Count == 1)
			{
				//Find the best entity by fill
				Point hitPoint = Mouse.GetPosition(AdornedElement);
				// Children are tested in reverse order, so later children win over earlier ones at
				// the same point.
				foreach (Entity item in Container.Children.Reverse)
				{
					if (Selection.SelectedItems[0] != item && item.HitTest(hitPoint) &&
						!(item is MetafileEntity) && !(Selection.SelectedItems[0] is MetafileEntity) &&
						!(item is RichText) && !(Selection.SelectedItems[0] is RichText))
					{
						// Combining is offered only when a photo-less Shape meets a dragged entity
						// with a photo, or a dragged Shape meets an entity with a photo.
						if ((item is Shape && item.Photo == null && Selection.SelectedItems[0].Photo != null) ||
							(Selection.SelectedItems[0] is Shape && item.Photo != null))
						{
							//Show text indication
							Text.Visibility = Visibility.Visible;
							Text.Text = StringTableHelper.GetString(typeof(Designer), "combineText");

							//Try to fill
							if (Keyboard.IsKeyDown(Key.LeftCtrl))
							{
								// The swap is made only while no background is saved, so repeated
								// calls keep the first saved value.
								if(_oldBackground == null)
								{
                                    _sourceEntity = Selection.SelectedItems[0];
                                    _destinationEntity = item;
                                    // The entity with the photo becomes the source, whichever of
                                    // the two was dragged.
                                    if (_sourceEntity.Photo == null && _destinationEntity.Photo != null)
                                    {
                                        _sourceEntity = item;
                                        _destinationEntity = Selection.SelectedItems[0];
                                    }

									_oldBackground = _destinationEntity.Background;
									_destinationEntity.Background = _sourceEntity.Background;
								}
								Scene.Current.UndoManager.IsEnable = true;
								return;
							}
						}
					}
				}

				// Reached when no candidate qualifies with Ctrl down, so any active preview is
				// reverted.
				if(_destinationEntity != null)
				{
					_destinationEntity.Background = _oldBackground;

					_oldBackground = null;
					_destinationEntity = null;
				}
			}

			Scene.Current.UndoManager.IsEnable = true;
		}
        #endregion

        #region Events
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Pressing left Ctrl hides the hint and re-checks the preview at once, without waiting
			// for the mouse to move.
			if(e.Key == Key.LeftCtrl)
			{
				Text.Visibility = Visibility.Collapsed;
				UpdateMergedEntity();

				e.Handled = true;
			}
		}

        protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			// Releasing left Ctrl reverts or re-checks the preview the same way.
			if(e.Key == Key.LeftCtrl)
			{
				Text.Visibility = Visibility.Collapsed;
				UpdateMergedEntity();

				e.Handled = true;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if(CurrentTask == Task.Move && !_startPoint.HasValue)
			{
				_startPoint = Selection.Position;
			}

			// Once UpdateMergedEntity shows the hint, moves stop re-checking until a Ctrl key
			// event collapses it again.
			if(Text.Visibility == Visibility.Collapsed)
			{
				UpdateMergedEntity();
			}
		}

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // On a double-click, the first child hit in reverse order is edited if the Edition
            // command allows it. The event is marked handled even when nothing is hit, so the base
            // never sees double-clicks.
            if (e.ClickCount == 2)
			{
				//Find entity
				Point hitPoint = e.GetPosition(AdornedElement);
				foreach(Entity item in Container.Children.Reverse)
				{
					if (item.HitTest(hitPoint))
					{
						if (!SelectionCommands.Edition.CanExecute(item, null))
							break;

						SelectionCommands.Edition.Execute(item, null);
						break;
					}
				}

				e.Handled = true;
			}
			else
			base.OnMouseLeftButtonDown(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// Read before the base handler runs, because the move check below uses the task from
			// the drag.
			Task currentTask = CurrentTask;

			base.OnMouseLeftButtonUp(e);

			//When the background is changed
			if(_destinationEntity != null)
			{
				//Bypass management
				Scene.Current.UndoManager.IsEnable = false;
				// The preview background is put back first, unrecorded, so the registered actions
				// below capture the real values.
				_destinationEntity.Background = _oldBackground;
				Scene.Current.UndoManager.IsEnable = true;

				//Remove the source
				if(Keyboard.IsKeyDown(Key.LeftCtrl) && _sourceEntity.Photo != null)
				{
					// The source's deletion is registered, then the destination's current
					// Background or Photo, before either is changed.
					Scene.Current.UndoManager.Register(new AddAction(new object[] { _sourceEntity }, false, StringTableHelper.GetString(typeof(AddAction), "delete")));
					
					//The destination hasn't got a photo
					if(_destinationEntity.Photo == null)
					{
						Scene.Current.UndoManager.Register(new DependencyPropertyAction(_destinationEntity, _destinationEntity.Background, Entity.BackgroundProperty));
					}
					else
					{
						//We change the background, so we replace photos
						Scene.Current.UndoManager.Register(new DependencyPropertyAction(_destinationEntity, _destinationEntity.Photo, Entity.PhotoProperty));
					}

                    _destinationEntity.FillSource = _sourceEntity.FillSource;
                    // A new Photo is built from the source's file name and given its effects; it
                    // is reloaded only after the source is removed and the selection refreshed.
                    _destinationEntity.Photo = new Photo(_sourceEntity.Photo.Filename);
					_destinationEntity.Photo.Effects = _sourceEntity.Photo.Effects;
					((Scene.Current.ActiveContainer).Children).Remove(_sourceEntity);					
					((Designer)Designer.CurrentDesigner).SelectionAdorner.UpdateSelectedItems();
					_destinationEntity.Photo.Reload();
				}
                
				_oldBackground = null;
				_destinationEntity = null;
			}

			//When we release a moved object
			if (currentTask == Task.Move)
			{
				// Rulers of the old container are saved before the container under the end point
				// becomes active, then that container's rulers are loaded.
				ContainerEntity container = GetContainerAt(Container, End);
				if (container != null && container != (ContainerEntity)Scene.Current)
				{
					//Save rulers of current container
					((Designer)Designer.CurrentDesigner).SaveRulers();

					//Change active container
					Scene.Current.ActiveContainer = container;

					//Change rulers
					((Designer)Designer.CurrentDesigner).LoadRulers();
				}
			}

			// Clearing the start lets the next drag record its own start.
			_startPoint = null;
		}
        #endregion
        #region Methods

        /// <summary>
        /// Draws a one-screen-pixel-wide outline only for a container nested in another; if the
        /// scale cannot be computed, nothing is drawn.
        /// </summary>
        protected override void DrawActiveContainer(DrawingContext dc)
        {
            double scale;

            try {
                scale = VisualHelper.ScaleToScreen(AdornedElement);
            } catch (Exception) {
                return;
            }

            ContainerEntity parent = Container.Parent as ContainerEntity;
            if (parent != null) {
                dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Black, scale), new Rect(0, 0, Container.Width, Container.Height));
            }
        }

        public override ContainerEntity GetContainerAt(ContainerEntity container, Point hitPoint)
        {
            ContainerEntity parent = base.GetContainerAt(container, hitPoint);

            // The scene and groups are mapped to null, so only nested, non-group containers can
            // become active.
            if ((parent != Scene.Current) && !(parent is GroupEntity))
                return parent;

            return null;
        }

        public override ContainerEntity GetContainerAt2(ContainerEntity container, Point hitPoint)
        {
            // If the point falls outside the container's shape, the search climbs to the parent;
            // otherwise the hit child decides.
            ContainerEntity parent = container.Parent as ContainerEntity;
            if (parent != null) {
                Geometry containerGeometry = new RectangleGeometry(new Rect(0, 0, container.Width, container.Height));
                if (container.Geometry != null) {
                    // The custom geometry is moved to the origin and stretched to the container's
                    // size, e.g. bounds (5,5,50,25) in a 100x50 container give translate (-5,-5)
                    // then scale (2,2).
                    containerGeometry = container.Geometry.Clone();

                    TransformGroup transformGroup = new TransformGroup();
                    transformGroup.Children.Add(new TranslateTransform(-containerGeometry.Bounds.X, -containerGeometry.Bounds.Y));
                    transformGroup.Children.Add(new ScaleTransform(container.Width / containerGeometry.Bounds.Width, container.Height / containerGeometry.Bounds.Height));

                    containerGeometry.Transform = transformGroup;
                }
                // The point is tested as a 1x1 square; an empty intersection means it lies outside
                // the shape.
                if (Geometry.Combine(containerGeometry, new RectangleGeometry(new Rect(hitPoint, new Size(1, 1))), GeometryCombineMode.Intersect, null).IsEmpty()) {
                    // The point is mapped into parent coordinates, and the parent itself is
                    // returned when the filtered search yields null.
                    ContainerEntity result = GetContainerAt(parent, container.TransformToAncestor(parent).Transform(hitPoint));

                    if (result != null)
                        return result;
                    else
                        return parent;
                }
            }

            foreach (Entity item in container.Children.Reverse) {
                if (item.HitTest(hitPoint)) {
                    // Only the first child hit counts: a group or a non-container entity yields
                    // null.
                    return item is GroupEntity ? null : item as ContainerEntity;
                }
            }
            
            return null;
        }
        #endregion
    }
}
