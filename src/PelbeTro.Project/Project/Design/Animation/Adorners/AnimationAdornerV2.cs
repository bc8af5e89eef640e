/*
 * An animation selection adorner that keeps actors' selection flags in step with the selected
 * entities. For a single selected actor it draws the actor's motion path as dots, with a marker at
 * each distinct keyframe position and arrows showing the direction of travel. Positions come from
 * actor.GetWorldPosition and are mapped into the adorned element's space by ToAdornedElement.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using PelbeTro.Design;
using PelbeTro.Math;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;
using PelbeTro.Project.Design.Animation;
using PelbeTro.Project.Design.Animation.Controls;
using PelbeTro.Project.Design.Commands;

namespace PelbeTro.Project.Design.Animation.Adorners
{
	public class AnimationAdornerV2 : SelectionAdorner
	{
		#region constructors

		public AnimationAdornerV2(UIElement adornerElement) : base(adornerElement)
		{
			// Hidden until there is a selection to show; its left/top alignment lets layout place
			// it by offset.
			Selection = new AnimationSelection();
			Selection.Visibility = Visibility.Hidden;
			Selection.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			Selection.VerticalAlignment = System.Windows.VerticalAlignment.Top;
		}

		#endregion

		#region private methods

		/// <summary>
		/// Scene origin in adorned-element coordinates, worked out on first use and cached from
		/// then on; it is not added when the adorned element is the Scene itself.
		/// </summary>
		private Point? offset = null;
		private Point ToAdornedElement(Point point)
		{
			if (!(AdornedElement is Scene) && AdornedElement != null && Scene.Current != null)
			{
				if (!offset.HasValue)
				{
					offset = AdornedElement.PointFromScreen(Scene.Current.PointToScreen(new Point()));
				}

				point.X += offset.Value.X;
				point.Y += offset.Value.Y;
			}

			return point;
		}

		#endregion

		#region public methods

		public void SetTimeline(TimelineControl timeline)
		{
			((AnimationSelection)Selection).Timeline = timeline;
		}

		#endregion

		#region commands

		public override void InitCommandBindings()
		{
			CommandBindings.Add(new CommandBinding(MyApplicationCommands.SelectAll, SelectAllExecuted, SelectAllCanExecute));

			CommandBindings.Add(new CommandBinding(s_MoveLeft, MoveLeftExecuted, MoveLeftCanExecute));
			CommandBindings.Add(new CommandBinding(s_MoveTop, MoveTopExecuted, MoveTopCanExecute));
			CommandBindings.Add(new CommandBinding(s_MoveRight, MoveRightExecuted, MoveRightCanExecute));
			CommandBindings.Add(new CommandBinding(s_MoveBottom, MoveBottomExecuted, MoveBottomCanExecute));
		}

		#endregion

		#region events

		protected override void UpdateAddedSelectedItems()
		{
			base.UpdateAddedSelectedItems();

			if (Animation.Current != null)
			{
				foreach (Actor actor in Animation.Current.GetAllActors())
				{
					// An actor counts as selected when its entity is in SelectedItems.
					actor.IsSelected = SelectedItems.Contains(actor.Entity);
				}
				
				Animation.Current.Update();

				if (Selection != null && Selection is AnimationSelection && ((AnimationSelection)Selection).Timeline != null)
				{
					((AnimationSelection)Selection).Timeline.InvalidateVisual();
				}

				Selection.RecalcLayout();
			}

		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			Animation current = Animation.Current;

			// The screen scale sets every dot radius, pen width and spacing below.
			double scale = VisualHelper.ScaleToScreen(this);

			// The path is drawn only when exactly one actor is selected.
			Actor[] actors = current != null ? current.GetSelectedActors() : new Actor[0];
			Actor actor = actors.Length == 1 ? actors[0] : null;

			if (actor != null)
			{
				List<double> keysTimes = new List<double>();
				List<Point> keysPositions = new List<Point>();

				Envelope[] envelopes = actor.GetEnvelopes();

				foreach (Envelope envelope in envelopes)
				{
					foreach (KeyFrame keyFrame in envelope.Keyframes)
					{
						// A keyframe time that is already recorded, or that lands on an
						// already-recorded position, adds no marker.
						if (!keysTimes.Contains(keyFrame.Time))
						{
							Point position = ToAdornedElement(actor.GetWorldPosition(keyFrame.Time));

							if (!keysPositions.Contains(position))
							{
								// keysTimes is kept sorted; a missing time gives the complement of
								// its insertion index. With [0, 1, 3], searching 2 returns -3, and
								// ~(-3) = 2.
								int index = ~keysTimes.BinarySearch(keyFrame.Time);
								keysTimes.Insert(index, keyFrame.Time);
								keysPositions.Insert(index, position);
							}
						}
					}
				}

				// lines
				int startFrame = actor.GetFirstFrame();
				int endFrame = actor.GetLastFrame();

				double frameDuration = 1D / Animation.FramesPerSecond;

				// Path samples are 0.25 × scale frames apart. A dot is drawn only once the path
				// has moved more than scale from the previous dot, so the dots stay evenly spaced.
				double step = 0.25 * scale;

				Point position0 = ToAdornedElement(actor.GetWorldPosition(startFrame));
				for (double frame = startFrame; frame <= endFrame; frame += step)
				{
					double time = frame * frameDuration;
					Point position1 = ToAdornedElement(actor.GetWorldPosition(time));

					if ((position1 - position0).Length > scale)
					{
						drawingContext.DrawEllipse(Brushes.Black, null, position1, scale, scale);
	
						position0 = position1;
					}
				}

				// keys
				Pen blackPen = new Pen(Brushes.Black, scale);
				Pen whitePen = new Pen(Brushes.White, scale);

				for (int i = 0; i < keysPositions.Count; i++)
				{
					double keyTime = keysTimes[i];
					Point keyPosition = keysPositions[i];

					if (i > 0)
					{
						// Samples a point one step before the key, but not before the previous
						// key, to get the incoming direction.
						position0 = ToAdornedElement(actor.GetWorldPosition(System.Math.Max(keyTime - step * frameDuration, keysTimes[i - 1])));

						Vector vector = keyPosition - position0;
						double width = scale * 10;
						Rect rect = new Rect(keyPosition.X - width / 2, keyPosition.Y - width / 2, width, width);

						// Pulls the triangle back half its width along the direction, then rotates
						// it so it lines up with the direction of travel.
						drawingContext.PushTransform(new TranslateTransform(-vector.X / vector.Length * width / 2, -vector.Y / vector.Length * width / 2));
						drawingContext.PushTransform(new RotateTransform(Vector.AngleBetween(new Vector(1, 0), vector) - 90, rect.Center().X, rect.Center().Y));
						drawingContext.DrawTriangle(Brushes.Black, whitePen, rect, 2);
						drawingContext.Pop();
						drawingContext.Pop();
					}

					// Each key position gets a white circle with a black outline, radius 3 ×
					// scale.
					drawingContext.DrawEllipse(Brushes.White, blackPen, keyPosition, scale * 3, scale * 3);
				}
			}
		}
		#endregion
	}
}
