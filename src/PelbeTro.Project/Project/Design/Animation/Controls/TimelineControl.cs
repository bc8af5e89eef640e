/*
 * A WPF timeline strip built on TimelineBase that draws, selects and drags the keyframes of the
 * actors selected in Animation.Current. The mouse handlers and OnRender share one frame-to-pixel
 * matrix, which spreads FirstFrame..LastFrame across the control width less a 30-pixel margin on
 * each side, and they hit-test keys in a single band below the ruler text. A left press either
 * starts dragging keys (Task.MoveFrames) or scrubs the current frame (Task.MoveCurrentFrame), a
 * right press draws a selection rectangle (Task.SelectRect), and the matching button-up returns
 * CurrentTask to None. The selection lives in _selectedKey and is pruned against the actor
 * selection through UpdateSelectedKeys before most uses. Key edits register an undo action first,
 * then change the keys, then call Animation.Current.Update and redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using PelbeTro.Math;
using PelbeTro.Design;
using PelbeTro.Project.Design.Animation.Adorners;
using PelbeTro.Project.Design.Animation.Commands;
using PelbeTro.Project.Design.Animation.UndoActions;

namespace PelbeTro.Project.Design.Animation.Controls
{
	public class TimelineControl : TimelineBase
	{
		/// <summary>
		/// The selected keys as actor, envelope and key triples, matched by reference; exposed live
		/// through SelectedKeys, so collection-change observers see every add, remove and clear.
		/// </summary>
		private ObservableCollection<SelectedKey> _selectedKey = new ObservableCollection<SelectedKey>();

		public TimelineControl()
		{
			// Routes the shared timeline navigation commands to the virtual OnNextFrame,
			// OnNextKey, OnPreviousFrame and OnPreviousKey hooks.
			CommandBindings.Add( new CommandBinding( TimelineCommands.NextFrame, NextFrameExecuted ) );
			CommandBindings.Add( new CommandBinding( TimelineCommands.NextKey, NextKeyExecuted ) );
			CommandBindings.Add( new CommandBinding( TimelineCommands.PreviousFrame, PreviousFrameExecuted ) );
			CommandBindings.Add( new CommandBinding( TimelineCommands.PreviousKey, PreviousKeyExecuted ) );

			// Binds whatever static command objects are current at construction time, so replacing
			// DeleteKeys, Hide or Show later leaves already-built controls bound to the earlier
			// commands.
			CommandBindings.Add( new CommandBinding( s_DeleteKeys, DeleteKeysExecuted, DeleteKeysCanExecute ) );
			CommandBindings.Add( new CommandBinding( s_Hide, HideExecuted, HideCanExecute ) );
			CommandBindings.Add( new CommandBinding( s_Show, ShowExecuted, ShowCanExecute ) );
		}

		#region AnimationAdorner

		/// <summary>
		/// Optional overlay that is invalidated after key edits; when it is an AnimationAdornerV2
		/// it also has its selected items refreshed after a drag.
		/// </summary>
		public Adorner AnimationAdorner
		{
			get;
			set;
		}

		#endregion

		#region EnvelopeCollections

		// Dependency Property
		public static readonly DependencyProperty EnvelopeCollectionsProperty = DependencyProperty.Register( "EnvelopeCollections", typeof( List<EnvelopeCollection> ), typeof( TimelineControl ), new UIPropertyMetadata( new List<EnvelopeCollection>(), new PropertyChangedCallback( OnEnvelopeCollectionsChanged ) ) );

		// Dependency Property CLR Wrapper
		public List<EnvelopeCollection> EnvelopeCollections
		{
			get
			{
				// The metadata default is one List instance shared by every control that never
				// assigns this property.
				return (List<EnvelopeCollection>)GetValue( EnvelopeCollectionsProperty );
			}
			set
			{
				SetValue( EnvelopeCollectionsProperty, value );
			}
		}

		// Routed Event
		public static readonly RoutedEvent EnvelopeCollectionsChangedEvent = EventManager.RegisterRoutedEvent( "EnvelopeCollectionsChanged", RoutingStrategy.Bubble, typeof( RoutedPropertyChangedEventHandler<List<EnvelopeCollection>> ), typeof( TimelineControl ) );

		// .Net Event Wrapper
		public event RoutedPropertyChangedEventHandler<List<EnvelopeCollection>> EnvelopeCollectionsChanged
		{
			add
			{
				AddHandler( EnvelopeCollectionsChangedEvent, value );
			}
			remove
			{
				RemoveHandler( EnvelopeCollectionsChangedEvent, value );
			}
		}

		// Property Changed Static Callback
		private static void OnEnvelopeCollectionsChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			TimelineControl timelineControl = (TimelineControl)d;

			// Runs only when the property is given a different list reference; adding to or
			// removing from the current list raises nothing.
			timelineControl.OnEnvelopeCollectionsChanged( (List<EnvelopeCollection>)e.OldValue, (List<EnvelopeCollection>)e.NewValue );
		}

		//--- Protected Methods ---

		// Property Changed Helper
		protected virtual void OnEnvelopeCollectionsChanged( List<EnvelopeCollection> oldValue, List<EnvelopeCollection> newValue )
		{
			// Raise a routed event when property is changed
			RaiseEvent( new RoutedPropertyChangedEventArgs<List<EnvelopeCollection>>( oldValue, newValue, EnvelopeCollectionsChangedEvent ) );
		}

		#endregion

		#region LineBrush

		// Dependency Property
		public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register( "LineBrush", typeof( Brush ), typeof( TimelineControl ), new FrameworkPropertyMetadata( Brushes.LightGreen, FrameworkPropertyMetadataOptions.AffectsRender ) );

		// Dependency Property CLR Wrapper
		public Brush LineBrush
		{
			get
			{
				return (Brush)GetValue( LineBrushProperty );
			}
			set
			{
				SetValue( LineBrushProperty, value );
			}
		}

		#endregion

		#region Selection Methods

		/// <summary>
		/// Toggles one key in the selection: removes the matching triple if present, otherwise
		/// appends it. Stale entries are pruned first so the match runs against the current actor
		/// selection.
		/// </summary>
		private void AddOrRemove( Actor actor, Envelope env, KeyFrame key )
		{
			UpdateSelectedKeys();

			foreach( SelectedKey item in _selectedKey )
			{
				if( item.Actor == actor && item.Envelope == env && item.Key == key )
				{
					// Returning straight after Remove keeps the foreach from continuing over a
					// collection it just changed.
					_selectedKey.Remove( item );
					return;
				}
			}

			_selectedKey.Add( new SelectedKey( actor, env, key ) );
		}

		public void UpdateSelectedKeys()
		{
			Actor[] actors = Animation.Current.GetSelectedActors();

			// Walks backwards so RemoveAt never shifts an entry that has not been checked yet;
			// keeps only keys whose actor is still among the selected actors.
			for( int i = _selectedKey.Count; i-- > 0; )
			{
				if( !System.Linq.Enumerable.Contains( actors, _selectedKey[i].Actor ) )
				{
					_selectedKey.RemoveAt( i );
				}
			}
		}

		/// <summary>
		/// Sets the incoming curve of every selected key. When an animation is current, the
		/// selection is pruned and an undo snapshot of all selected actors' keyframes is registered
		/// before any curve changes.
		/// </summary>
		public void SetShape( IncomingCurves shape )
		{
			if( Animation.Current != null )
			{
				UpdateSelectedKeys();

				Actor[] actors = Animation.Current.GetSelectedActors();

				Animation.Current.UndoManager.Register( new ActorEnvelopeChangedAction( actors, ActorEnvelopeChangedAction.UpdateFlags.Keyframes ) );
			}

			foreach( SelectedKey item in _selectedKey )
			{
				item.Key.IncomingCurve = shape;
			}

			if( Animation.Current != null )
			{
				Animation.Current.Update();
			}

			if( AnimationAdorner != null )
			{
				AnimationAdorner.InvalidateVisual();
			}
		}

		/// <summary>
		/// Returns the live collection, not a copy.
		/// </summary>
		public ObservableCollection<SelectedKey> SelectedKeys
		{
			get
			{
				return _selectedKey;
			}
		}

		#endregion

		#region Input Events

		/// <summary>
		/// With no task running, the press is handled entirely here. A click inside the key band
		/// either grabs an existing selection for dragging, toggles keys under the pointer, or, on
		/// a miss or outside the band, moves the current frame to the clicked frame.
		/// </summary>
		protected override void OnMouseLeftButtonDown( MouseButtonEventArgs e )
		{
			if( CurrentTask == Task.None )
			{
				// Frame f maps to x = 30 + (f - FirstFrame) / (LastFrame - FirstFrame) *
				// (ActualWidth - 60); with frames 0..100 and width 460, frame 25 lands at 30 +
				// 0.25 * 400 = 130.
				Rect rect = new Rect( 30, 0, ActualWidth - 60, ActualHeight );

				Matrix matrix = new Matrix();

				matrix.Translate( -FirstFrame, 0 );
				matrix.Scale( 1.0 / ( LastFrame - FirstFrame ), 1 );
				matrix.Scale( rect.Width, 1 );
				matrix.Translate( rect.X, 0 );

				Point point = e.GetPosition( this );

				bool result = false;

				UpdateSelectedKeys();

				Typeface typeface = new Typeface( FontFamily, FontStyle, FontWeight, FontStretch );

				FormattedText text = new FormattedText( "0",
                                                                System.Globalization.CultureInfo.InvariantCulture,
                                                                FlowDirection.LeftToRight,
                                                                typeface,
                                                                FontSize,
                                                                Foreground );

				// The tick is one frame wide in pixels but never narrower than 7; at 4 pixels per
				// frame it becomes 7, so a click within 3.5 pixels of a key's x hits it.
				Point vvv = matrix.Transform( new Point( 1, 0 ) );
				double tickWidth = vvv.X - matrix.Transform( new Point( 0, 0 ) ).X;
				double tickHeight = 7;

				tickWidth = System.Math.Max( tickWidth, tickHeight );

				double half = tickWidth * 0.5;

				// Top of the key band, using the member tickHeight; the band itself is 7 pixels
				// tall because the local tickHeight shadows that member.
				double y2 = rect.Top + offset + text.Height + this.tickHeight * 2;

				if( point.Y >= y2 && point.Y <= y2 + tickHeight )
				{
					// First pass looks only at keys already selected, so pressing on one keeps the
					// whole selection intact for a drag.
					foreach( SelectedKey item in _selectedKey )
					{
						int value = (int)System.Math.Round( item.Key.Time * Animation.FramesPerSecond );

						Point aaa = matrix.Transform( new Point( value, rect.Top + 2.5 ) );

						double distance = System.Math.Abs( point.X - aaa.X );

						if( distance < half )
						{
							_startFrame = value;

							result = true;

							_oldDelta = 0;

							break;
						}
					}
				}

				e.Handled = true;

				// Holding left Ctrl skips the drag so the second pass can toggle the key under the
				// pointer instead.
				if( result && !Keyboard.IsKeyDown( Key.LeftCtrl ) )
				{
					CurrentTask = Task.MoveFrames;

					_startPoint = point;
					_endPoint = point;

					return;
				}

				// Second pass over every key of every selected actor; without Ctrl the first hit
				// clears the selection once, then each hit is toggled in.
				result = false;

				Actor[] actors = Animation.Current.GetSelectedActors();

				bool flag = !Keyboard.IsKeyDown( Key.LeftCtrl );

				if( point.Y >= y2 && point.Y <= y2 + tickHeight )
				{
					foreach( Actor actor in actors )
					{
						Envelope[] envelopes = actor.GetEnvelopes();

						foreach( Envelope envelope in envelopes )
						{
							foreach( KeyFrame key in envelope.Keyframes )
							{
								int value = (int)System.Math.Round( key.Time * Animation.FramesPerSecond );

								Point aaa = matrix.Transform( new Point( value, rect.Top + 2.5 ) );

								double distance = System.Math.Abs( point.X - aaa.X );

								if( distance < half )
								{
									if( flag )
									{
										_selectedKey.Clear();

										flag = false;
									}

									AddOrRemove( actor, envelope, key );

									_startFrame = value;

									result = true;

									_oldDelta = 0;

									// This break leaves only the keyframe loop, so each envelope
									// can contribute one key under the pointer and keys at the
									// same frame in other envelopes are toggled too.
									break;
								}
							}
						}
					}
				}

				if( result )
				{
					CurrentTask = Task.MoveFrames;

					_startPoint = point;
					_endPoint = point;

					return;
				}

				// Nothing was hit: scrub mode, with the clicked x converted back to a frame.
				CurrentTask = Task.MoveCurrentFrame;

				Matrix inverse = matrix;

				inverse.Invert();

				// Clamps to FirstFrame..LastFrame before rounding, so clicks in the side margins
				// snap to the ends of the range.
				CurrentFrame = (int)System.Math.Round( System.Math.Min( System.Math.Max( inverse.Transform( point ).X, FirstFrame ), LastFrame ) );

				return;
			}

			base.OnMouseLeftButtonDown( e );
		}

		/// <summary>
		/// Finishes a scrub or a drag. A drag that ended at zero frames of offset changes nothing
		/// and registers no undo entry.
		/// </summary>
		protected override void OnMouseLeftButtonUp( MouseButtonEventArgs e )
		{
			if( CurrentTask == Task.MoveCurrentFrame )
			{
				e.Handled = true;

				CurrentTask = Task.None;
			}
			else if( CurrentTask == Task.MoveFrames )
			{
				e.Handled = true;

				CurrentTask = Task.None;

				if( _oldDelta != 0 )
				{
					// Converts the frame offset to seconds: 6 frames at 24 frames per second moves
					// every selected key by 0.25 s.
					double delta = (double)_oldDelta / (double)Animation.FramesPerSecond;

					UpdateSelectedKeys();

					List<Actor> actorList = new List<Actor>();

					foreach( SelectedKey item in _selectedKey )
					{
						if( !actorList.Contains( item.Actor ) )
						{
							actorList.Add( item.Actor );
						}
					}

					// One undo entry covering each distinct actor that owns a selected key,
					// registered before any key time changes.
					Animation.Current.UndoManager.Register( new ActorEnvelopeChangedAction( actorList.ToArray(), ActorEnvelopeChangedAction.UpdateFlags.Keyframes ) );

					foreach( SelectedKey item in _selectedKey )
					{
						// Each key is taken out of its envelope, shifted, and put back through
						// AddKeyFrame instead of having its time edited in place.
						item.Envelope.Keyframes.Remove( item.Key );

						item.Key.Time += delta;

						item.Envelope.AddKeyFrame( item.Key );
						_oldDelta = 0;
					}

					// Runs after all keys are moved and before Animation.Current.Update.
					Scene.Current.RestoreKeyZero();

					Animation.Current.Update();

					if( AnimationAdorner != null )
					{
						AnimationAdorner.InvalidateVisual();

						if( AnimationAdorner is AnimationAdornerV2 )
						{
							( (AnimationAdornerV2)AnimationAdorner ).UpdateSelectedItems();
						}
					}
				}
			}
			else
			{
				base.OnMouseLeftButtonUp( e );
			}
		}

		/// <summary>
		/// During a rectangle selection only the end corner is tracked and the control redrawn;
		/// selection happens on right button up.
		/// </summary>
		protected override void OnMouseMove( MouseEventArgs e )
		{
			if( CurrentTask == Task.SelectRect )
			{
				e.Handled = true;

				_endPoint = e.GetPosition( this );

				InvalidateVisual();
			}
			else if( CurrentTask == Task.MoveFrames )
			{
				e.Handled = true;

				Point point = e.GetPosition( this );

				Rect rect = new Rect( 30, 0, ActualWidth - 60, ActualHeight );

				Matrix matrix = new Matrix();

				matrix.Translate( -FirstFrame, 0 );
				matrix.Scale( 1.0 / ( LastFrame - FirstFrame ), 1 );
				matrix.Scale( rect.Width, 1 );
				matrix.Translate( rect.X, 0 );

				Matrix inverse = matrix;

				inverse.Invert();

				Point kl = inverse.Transform( point );

				int value = (int)System.Math.Round( System.Math.Min( System.Math.Max( kl.X, FirstFrame ), LastFrame ) );

				// Only the frame offset is stored during a drag, and OnRender draws the preview
				// from it; pressing at frame 10 and moving to frame 16 gives 6. Keys change only
				// on button up.
				_oldDelta = value - _startFrame;

				InvalidateVisual();
			}
			else if( CurrentTask == Task.MoveCurrentFrame )
			{
				e.Handled = true;

				Point point = e.GetPosition( this );

				Rect rect = new Rect( 30, 0, ActualWidth - 60, ActualHeight );

				Matrix matrix = new Matrix();

				matrix.Translate( -FirstFrame, 0 );
				matrix.Scale( 1.0 / ( LastFrame - FirstFrame ), 1 );
				matrix.Scale( rect.Width, 1 );
				matrix.Translate( rect.X, 0 );

				Matrix inverse = matrix;

				inverse.Invert();

				CurrentFrame = (int)System.Math.Round( System.Math.Min( System.Math.Max( inverse.Transform( point ).X, FirstFrame ), LastFrame ) );
			}
			else
			{
				base.OnMouseMove( e );
			}
		}

		/// <summary>
		/// Starts a rectangle selection at the pointer with zero drag offset.
		/// </summary>
		protected override void OnMouseRightButtonDown( MouseButtonEventArgs e )
		{
			if( CurrentTask == Task.None )
			{
				CurrentTask = Task.SelectRect;

				_startPoint = _endPoint = e.GetPosition( this );
				_oldDelta = 0;

				e.Handled = true;

				return;
			}

			base.OnMouseRightButtonDown( e );
		}

		/// <summary>
		/// Replaces the selection with every key of the selected actors whose tick rectangle
		/// touches the dragged rectangle, then ends the task.
		/// </summary>
		protected override void OnMouseRightButtonUp( MouseButtonEventArgs e )
		{
			if( CurrentTask == Task.SelectRect )
			{
				Rect rect = new Rect( 30, 0, ActualWidth - 60, ActualHeight );

				Matrix matrix = new Matrix();

				matrix.Translate( -FirstFrame, 0 );
				matrix.Scale( 1.0 / ( LastFrame - FirstFrame ), 1 );
				matrix.Scale( rect.Width, 1 );
				matrix.Translate( rect.X, 0 );

				Actor[] actors = Animation.Current.GetSelectedActors();

				// Built from two corners, so dragging in any direction gives a valid rectangle.
				Rect region = new Rect( _startPoint, _endPoint );

				// The selection is cleared even when the rectangle catches no key.
				_selectedKey.Clear();

				Typeface typeface = new Typeface( FontFamily, FontStyle, FontWeight, FontStretch );

				FormattedText text = new FormattedText( "0",
                                                                System.Globalization.CultureInfo.InvariantCulture,
                                                                FlowDirection.LeftToRight,
                                                                typeface,
                                                                FontSize,
                                                                Foreground );

				Point vvv = matrix.Transform( new Point( 1, 0 ) );
				double tickWidth = vvv.X - matrix.Transform( new Point( 0, 0 ) ).X;
				double tickHeight = 7;

				tickWidth = System.Math.Max( tickWidth, tickHeight );

				double half = tickWidth * 0.5;
				double y2 = rect.Top + offset + text.Height + this.tickHeight * 2;
				foreach( Actor actor in actors )
				{
					Envelope[] envelopes = actor.GetEnvelopes();

					foreach( Envelope envelope in envelopes )
					{
						foreach( KeyFrame key in envelope.Keyframes )
						{
							int value = (int)System.Math.Round( key.Time * Animation.FramesPerSecond );

							double x = matrix.Transform( new Point( value, 0 ) ).X;

							// The same rectangle used for hit-testing on a left press: tickWidth
							// centred on the key's frame, 7 pixels tall at the band top, so the
							// dragged rectangle must reach the key band vertically as well as
							// horizontally.
							Rect bounds = new Rect( x - half, y2, tickWidth, tickHeight );

							if( region.IntersectsWith( bounds ) )
							{
								_selectedKey.Add( new SelectedKey( actor, envelope, key ) );
							}
						}
					}
				}

				CurrentTask = Task.None;

				e.Handled = true;

				return;
			}

			base.OnMouseRightButtonUp( e );
		}

		/// <summary>
		/// Identifies one keyframe by the actor and envelope that own it; the envelope reference is
		/// what deletion and dragging remove the key from.
		/// </summary>
		public class SelectedKey
		{
			public Actor Actor;
			public Envelope Envelope;
			public KeyFrame Key;

			public SelectedKey( Actor actor, Envelope env, KeyFrame key )
			{
				Actor = actor;
				Envelope = env;
				Key = key;
			}
		}

		#endregion

		#region Commands

		// DeleteKeys
		private static RoutedUICommand s_DeleteKeys = new RoutedUICommand( "DeleteKeys", "DeleteKeys", typeof( TimelineControl ) );
		/// <summary>
		/// Assigning replaces the static command shared by all instances.
		/// </summary>
		public RoutedUICommand DeleteKeys
		{
			get
			{
				return s_DeleteKeys;
			}
			set
			{
				s_DeleteKeys = value;
			}
		}

		public static void DeleteKeysCanExecute( object sender, CanExecuteRoutedEventArgs e )
		{
			TimelineControl control = (TimelineControl)sender;

			// Deletion is always enabled, even with an empty selection.
			e.CanExecute = true;
			e.Handled = true;
		}

		/// <summary>
		/// Removes every selected key from its envelope and empties the selection. The undo entry
		/// is registered only when some key is selected and an animation is current.
		/// </summary>
		public static void DeleteKeysExecuted( object sender, ExecutedRoutedEventArgs e )
		{
			TimelineControl control = (TimelineControl)sender;

			// With no current animation there is no selection to refresh, no undo entry and no update.
			if( Animation.Current != null )
				control.UpdateSelectedKeys();

			List<Actor> actorList = new List<Actor>();

			foreach( SelectedKey item in control._selectedKey )
			{
				if( !actorList.Contains( item.Actor ) )
				{
					actorList.Add( item.Actor );
				}
			}

			if( actorList.Count > 0 && Animation.Current != null )
			{
				Animation.Current.UndoManager.Register( new ActorEnvelopeChangedAction( actorList.ToArray(), ActorEnvelopeChangedAction.UpdateFlags.Keyframes ) );
			}

			// Backwards so RemoveAt does not disturb indices still to be visited.
			for( int i = control._selectedKey.Count; i-- > 0; )
			{
				control._selectedKey[i].Envelope.Keyframes.Remove( control._selectedKey[i].Key );

				control._selectedKey.RemoveAt( i );
			}

			// Called whether or not any key was deleted.
			Scene.Current.RestoreKeyZero();

			if( Animation.Current != null )
				Animation.Current.Update();

			control.InvalidateVisual();

			e.Handled = true;
		}

		// Show
		private static RoutedUICommand s_Show = new RoutedUICommand( "Show", "Show", typeof( TimelineControl ) );
		public RoutedUICommand Show
		{
			get
			{
				return s_Show;
			}
			set
			{
				s_Show = value;
			}
		}

		/// <summary>
		/// Only marks the query handled; CanExecute is left as it arrived.
		/// </summary>
		public static void ShowCanExecute( object sender, CanExecuteRoutedEventArgs e )
		{
			TimelineControl control = (TimelineControl)sender;

			e.Handled = true;
		}

		public static void ShowExecuted( object sender, ExecutedRoutedEventArgs e )
		{
			TimelineControl control = (TimelineControl)sender;

			e.Handled = true;
		}

		// Hide
		private static RoutedUICommand s_Hide = new RoutedUICommand( "Hide", "Hide", typeof( TimelineControl ) );
		public RoutedUICommand Hide
		{
			get
			{
				return s_Hide;
			}
			set
			{
				s_Hide = value;
			}
		}

		/// <summary>
		/// Only marks the query handled; CanExecute is left as it arrived.
		/// </summary>
		public static void HideCanExecute( object sender, CanExecuteRoutedEventArgs e )
		{
			TimelineControl control = (TimelineControl)sender;

			e.Handled = true;
		}

		public static void HideExecuted( object sender, ExecutedRoutedEventArgs e )
		{
			TimelineControl control = (TimelineControl)sender;

			e.Handled = true;
		}

		#endregion

		#region Navigation

		private static void NextFrameExecuted( object sender, ExecutedRoutedEventArgs e )
		{
			e.Handled = true;

			TimelineControl control = (TimelineControl)sender;

			control.OnNextFrame();
		}

		private static void NextKeyExecuted( object sender, ExecutedRoutedEventArgs e )
		{
			e.Handled = true;

			TimelineControl control = (TimelineControl)sender;

			control.OnNextKey();
		}

		private static void PreviousFrameExecuted( object sender, ExecutedRoutedEventArgs e )
		{
			e.Handled = true;

			TimelineControl control = (TimelineControl)sender;

			control.OnPreviousFrame();
		}

		private static void PreviousKeyExecuted( object sender, ExecutedRoutedEventArgs e )
		{
			e.Handled = true;

			TimelineControl control = (TimelineControl)sender;

			control.OnPreviousKey();
		}

		/// <summary>
		/// Virtual hook for the NextFrame command; steps one frame with no range check here.
		/// </summary>
		public virtual void OnNextFrame()
		{
			++CurrentFrame;
		}

		/// <summary>
		/// Returns the distinct frames holding a key in any envelope of any selected actor, in
		/// ascending order.
		/// </summary>
		public List<int> GetKeys()
		{
			Actor[] actors = Animation.Current.GetSelectedActors();
			List<int> keys = new List<int>();

			foreach( Actor actor in actors )
			{
				Envelope[] envelopes = actor.GetEnvelopes();

				foreach( Envelope envelope in envelopes )
				{
					foreach( KeyFrame key in envelope.Keyframes )
					{
						// Math.Round rounds halves to even, so a key at 2.5 frames lands on frame
						// 2 and one at 3.5 lands on frame 4.
						int value = (int)System.Math.Round( key.Time * Animation.FramesPerSecond );

						if( !keys.Contains( value ) )
						{
							keys.Add( value );
						}
					}
				}
			}

			keys.Sort();

			return keys;
		}

		/// <summary>
		/// Jumps to the first key frame after the current frame, wrapping to the first key. With
		/// keys 0, 10, 20: from 5 it goes to 10, from 20 it wraps to 0.
		/// </summary>
		public virtual void OnNextKey()
		{
			List<int> keys = GetKeys();

			if( keys.Count == 0 )
			{
				return;
			}

			int i;

			for( i = 0; i < keys.Count && CurrentFrame >= keys[i]; ++i )
			{
			}

			if( i == keys.Count )
			{
				CurrentFrame = keys[0];
			}
			else
			{
				CurrentFrame = keys[i];
			}
		}

		public virtual void OnPreviousFrame()
		{
			--CurrentFrame;
		}

		/// <summary>
		/// Jumps to the last key frame before the current frame, wrapping to the last key. With
		/// keys 0, 10, 20: from 10 it goes to 0, from 0 it wraps to 20.
		/// </summary>
		public virtual void OnPreviousKey()
		{
			List<int> keys = GetKeys();

			if( keys.Count == 0 )
			{
				return;
			}

			int i;

			for( i = keys.Count - 1; i >= 0 && CurrentFrame <= keys[i]; --i )
			{
			}

			if( i < 0 )
			{
				CurrentFrame = keys[keys.Count - 1];
			}
			else
			{
				CurrentFrame = keys[i];
			}
		}

		#endregion

		#region Render Methods

		/// <summary>
		/// Draws nothing at all, not even the base ruler, while no animation is current.
		/// </summary>
		protected override void OnRender( DrawingContext dc )
		{
			if( Animation.Current == null )
			{
				return;
			}

			base.OnRender( dc );

			Rect rect = new Rect( 30, 0, ActualWidth - 60, ActualHeight );

			Rect visibleArea = new Rect( FirstFrame, 0, LastFrame - FirstFrame, ActualHeight );

			Matrix matrix = new Matrix();

			matrix.Translate( -FirstFrame, 0 );
			matrix.Scale( 1.0 / ( LastFrame - FirstFrame ), 1 );
			matrix.Scale( rect.Width, 1 );
			matrix.Translate( rect.X, 0 );

			Matrix inverse = matrix;

			inverse.Invert();

			// Pixels per frame; the loops below take the first vals entry whose step is at least
			// 50 pixels wide in seconds mode, or at least 150 pixels wide once multiplied by
			// FramesPerSecond.
			double stride = rect.Width / visibleArea.Width;

			int candidateValue = 0;

			if( TimeFormat == TimeFormat.TimeInSecond )
			{
				while( stride * vals[candidateValue] < 50 )
				{
					++candidateValue;
				}

				candidateValue = vals[candidateValue];
			}
			else
			{
				while( stride * FramesPerSecond * vals[candidateValue] < 150 )
				{
					++candidateValue;
				}

				candidateValue = FramesPerSecond * vals[candidateValue];
			}

			Typeface typeface = new Typeface( FontFamily, FontStyle, FontWeight, FontStretch );

			FormattedText text = new FormattedText(
															"0",
															System.Globalization.CultureInfo.InvariantCulture,
															FlowDirection.LeftToRight,
															typeface,
															FontSize,
															Foreground );
			double x;

			double offsetY = text.Height;

			int minFrame = Int32.MaxValue;
			int maxFrame = Int32.MinValue;

			Actor[] actors = Animation.Current.GetSelectedActors();

			List<int> keyjList = new List<int>();
			List<int> selectedjList = new List<int>();
			// Bit 1 records a key at frame 0 in an envelope whose HasKeyZero entry is false, bit
			// 0x10 one whose entry is true; id is the envelope's position within its actor.
			int flag = 0;

			foreach( Actor actor in actors )
			{
				Envelope[] envelopes = actor.GetEnvelopes();

				int id = 0;

				foreach( Envelope envelope in envelopes )
				{
					int value = (int)System.Math.Round( envelope.StartTime * Animation.FramesPerSecond );
					minFrame = System.Math.Min( minFrame, value );

					value = (int)System.Math.Round( envelope.EndTime * Animation.FramesPerSecond );
					maxFrame = System.Math.Max( maxFrame, value );

					foreach( KeyFrame key in envelope.Keyframes )
					{
						value = (int)System.Math.Round( key.Time * Animation.FramesPerSecond );

						if( !keyjList.Contains( value ) )
						{
							keyjList.Add( value );
						}

						if( value == 0 )
						{
							if( !actor.HasKeyZero[id] )
							{
								flag |= 1;
							}
							else
							{
								flag |= 0x10;
							}
						}
					}

					++id;
				}
			}

			UpdateSelectedKeys();

			// Frames holding any selected key are moved out of the plain list, so each such frame
			// is drawn once, in orange.
			foreach( SelectedKey key in _selectedKey )
			{
				int value = (int)System.Math.Round( key.Key.Time * Animation.FramesPerSecond );

				if( keyjList.Contains( value ) )
				{
					keyjList.Remove( value );
				}

				if( !selectedjList.Contains( value ) )
				{
					selectedjList.Add( value );
				}
			}

			Point ttt = matrix.Transform( new Point( 1, 0 ) );
			double tickWidth = ttt.X - matrix.Transform( new Point( 0, 0 ) ).X;
			double tickHeight = 7;

			tickWidth = System.Math.Max( tickWidth, tickHeight );


			// This local offset is the key band top, the same value as y2 in the mouse handlers.
			double offset = rect.Top + this.offset + offsetY + this.tickHeight * 2;

			// The bar spans from the earliest envelope start to the latest envelope end; with no
			// selected actors the sentinels keep minFrame above maxFrame and nothing is drawn.
			if( minFrame < maxFrame )
			{
				Point point;

				point = matrix.Transform( new Point( minFrame, 0 ) );
				double xMin = point.X;

				point = matrix.Transform( new Point( maxFrame, 0 ) );
				double xMax = point.X;

				dc.DrawLine( new Pen( LineBrush, tickHeight - 2 ), new Point( xMin, offset + tickHeight * 0.5 ), new Point( xMax, offset + tickHeight * 0.5 ) );
			}

			foreach( int value in keyjList )
			{
				Point point;

				point = matrix.Transform( new Point( value, 0 ) );
				x = point.X;

				Rect bounds = new Rect( x - tickWidth * 0.5, offset, tickWidth, 8 );

				if( value == 0 )
				{
					// Frame 0 fill from the flag bits: both kinds seen (0x11) gives gray, only bit
					// 1 gives transparent, any other value gives white.
					dc.DrawRectangle(
										( flag == 0x11 ) ? Brushes.Gray : ( flag == 1 ) ? Brushes.Transparent : Brushes.White,
										new Pen( Brushes.Black, 1 ),
										bounds );
				}
				else
				{
					dc.DrawRectangle(
										Brushes.White,
										new Pen( Brushes.Black, 1 ),
										bounds );
				}
			}

			foreach( int value in selectedjList )
			{
				Point point;

				point = matrix.Transform( new Point( value, 0 ) );
				x = point.X;

				Rect bounds = new Rect( x - tickWidth * 0.5, offset, tickWidth, tickHeight );

				// While a drag offset exists, each selected frame shows as a faint orange box at
				// its original spot and a solid one at its shifted frame.
				if( _oldDelta != 0 )
				{
					SolidColorBrush brush = Brushes.Orange;
					SolidColorBrush brush2 = new SolidColorBrush( Color.FromArgb( 64, brush.Color.R, brush.Color.G, brush.Color.B ) );

					dc.DrawRectangle( brush2, new Pen( Brushes.Black, 1 ), bounds );

					x = matrix.Transform( new Point( value + _oldDelta, 0 ) ).X;

					dc.DrawRectangle( brush, new Pen( Brushes.Black, 1 ), new Rect( x - tickWidth * 0.5, offset, tickWidth, tickHeight ) );
				}
				else
				{
					dc.DrawRectangle(
										Brushes.Orange,
										new Pen( Brushes.Black, 1 ),
										bounds );
				}
			}

			// Translucent overlay for the rectangle selection in progress, in control coordinates.
			if( CurrentTask == Task.SelectRect )
			{
				Rect region = new Rect( _startPoint, _endPoint );

				dc.DrawRectangle( new SolidColorBrush( Color.FromArgb( 64, 255, 255, 255 ) ), new Pen( Brushes.White, 1 ), region );
			}

			// Called last, so the current-frame marker is drawn above the keys and the selection
			// rectangle.
			DrawCurrentFrame( dc );
		}

		#endregion
	}
}
