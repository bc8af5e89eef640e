/*
 * Hosts zoomable content with optional grid, margin and ruler overlays on top of ZoomViewer. The
 * constructor binds the four artboard commands to handlers that forward to ZoomContentPresenter.
 * OnApplyTemplate builds the overlays in AdornerLayer: it adds ArtboardAdorner first and then
 * inserts each further adorner beneath it through AddAdorner, so ArtboardAdorner stays last. The
 * visibility properties push changes into GridAdorner and the rulers once those exist; before the
 * template is applied they are null, so OnApplyTemplate copies the current values itself. Each
 * property change also raises a bubbling routed event carrying the old and new values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using PelbeTro.Controls.Adorners;
using PelbeTro.Controls.Commands;

namespace PelbeTro.Controls
{
	public class Artboard2 : ZoomViewer
	{
		/// <summary>
		/// Defaults to 0.25. In this class a change only raises MinZoomChanged, and nothing here
		/// compares it with MaxZoom or the current scale.
		/// </summary>
		public static readonly DependencyProperty MinZoomProperty =
			DependencyProperty.Register("MinZoom", typeof (double), typeof (Artboard2),
			                            new UIPropertyMetadata(0.25, OnMinZoomChanged));

		public static readonly RoutedEvent MinZoomChangedEvent =
			EventManager.RegisterRoutedEvent("MinZoomChanged", RoutingStrategy.Bubble,
			                                 typeof (RoutedPropertyChangedEventHandler<double>), typeof (Artboard2));

		/// <summary>
		/// Defaults to 4.0 and, like MinZoom, only raises its changed event here, with no check
		/// against MinZoom.
		/// </summary>
		public static readonly DependencyProperty MaxZoomProperty =
			DependencyProperty.Register("MaxZoom", typeof (double), typeof (Artboard2),
			                            new UIPropertyMetadata(4.0, OnMaxZoomChanged));

		public static readonly RoutedEvent MaxZoomChangedEvent =
			EventManager.RegisterRoutedEvent("MaxZoomChanged", RoutingStrategy.Bubble,
			                                 typeof (RoutedPropertyChangedEventHandler<double>), typeof (Artboard2));

		/// <summary>
		/// Backing field of GridAdorner. It is null until OnApplyTemplate creates the adorner,
		/// which is why the change handlers test it before use.
		/// </summary>
		private GridAdorner _gridAdorner;

		/// <summary>
		/// Starts hidden; OnApplyTemplate copies the value to the new GridAdorner, and each later
		/// change syncs HideGrid.
		/// </summary>
		public static readonly DependencyProperty IsGridVisibleProperty =
			DependencyProperty.Register("IsGridVisible", typeof (bool), typeof (Artboard2),
										new UIPropertyMetadata(false, OnIsGridVisibleChanged));

		public static readonly RoutedEvent IsGridVisibleChangedEvent =
			EventManager.RegisterRoutedEvent("IsGridVisibleChanged", RoutingStrategy.Bubble,
											 typeof(RoutedPropertyChangedEventHandler<Boolean>), typeof(Artboard2));

		/// <summary>
		/// Starts true, and the handler runs only on a change, so OnApplyTemplate copies the initial
		/// margin state to the grid adorner.
		/// </summary>
		public static readonly DependencyProperty IsMarginVisibleProperty =
		    DependencyProperty.Register("IsMarginVisible", typeof (bool), typeof (Artboard2),
		                                new UIPropertyMetadata(true, OnIsMarginVisibleChanged));

		public static readonly RoutedEvent IsMarginVisibleChangedEvent =
			EventManager.RegisterRoutedEvent("IsMarginVisibleChanged", RoutingStrategy.Bubble,
			                                 typeof (RoutedPropertyChangedEventHandler<Boolean>), typeof (Artboard2));

		/// <summary>
		/// Starts false, so rulers found in the template begin collapsed until this is set to true.
		/// </summary>
		public static readonly DependencyProperty IsRulerVisibleProperty =
			DependencyProperty.Register("IsRulerVisible", typeof (bool), typeof (Artboard2),
			                            new UIPropertyMetadata(false, OnIsRulerVisibleChanged));

		public static readonly RoutedEvent IsRulerVisibleChangedEvent =
			EventManager.RegisterRoutedEvent("IsRulerVisibleChanged", RoutingStrategy.Bubble,
			                                 typeof (RoutedPropertyChangedEventHandler<Boolean>), typeof (Artboard2));

		/// <summary>
		/// When override expression, any logic that was bound in overridden DefaultStyleKeyProperty would be lost, that is why this statement is put here.
		/// While static constructor is called once for whole type, there is no reason to put it anywhere else.
		/// </summary>
		static Artboard2()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (Artboard2),
			                                                          new FrameworkPropertyMetadata(typeof (Artboard2)));
		}

		/// <summary>
		/// Bindings are added per instance, so these commands are handled only when they are routed
		/// to this control or raised from an element inside it.
		/// </summary>
		public Artboard2()
		{
			CommandBindings.Add(
				new CommandBinding(ArtboardCommands.ZoomIn, ZoomInExecuted, CanExecuteZoomIn));
			CommandBindings.Add(
				new CommandBinding(ArtboardCommands.ZoomOut, ZoomOutExecuted, CanExecuteZoomOut));
			CommandBindings.Add(
				new CommandBinding(ArtboardCommands.ActualSize, ActualSizeExecuted, CanExecuteActualSize));
			CommandBindings.Add(
				new CommandBinding(ArtboardCommands.FitToScreen, FitExecuted, CanExecuteFit));
		}

		/// <summary>
		/// Inserts an adorner beneath ArtboardAdorner by taking ArtboardAdorner out, adding the new
		/// one and adding ArtboardAdorner back, so ArtboardAdorner remains the last adorner in the
		/// layer. It relies on ArtboardAdorner having been created and added, which OnApplyTemplate
		/// does before its first call.
		/// </summary>
		protected void AddAdorner(Adorner adorner)
		{
			AdornerLayer.Remove(ArtboardAdorner);
			AdornerLayer.Add(adorner);
			AdornerLayer.Add(ArtboardAdorner);
		}

		public Double MinZoom
		{
			get { return (Double) GetValue(MinZoomProperty); }
			set { SetValue(MinZoomProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<Double> MinZoomChanged
		{
			add { AddHandler(MinZoomChangedEvent, value); }
			remove { RemoveHandler(MinZoomChangedEvent, value); }
		}

		private static void OnMinZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Artboard2)d).OnMinZoomChanged((Double)e.OldValue, (Double)e.NewValue);
		}

		/// <summary>
		/// Virtual so a subclass can react to the new minimum. The base version only raises the
		/// routed event, which bubbles up from this control.
		/// </summary>
		protected virtual void OnMinZoomChanged(Double oldValue, Double newValue)
		{
			RaiseEvent(new RoutedPropertyChangedEventArgs<Double>(oldValue, newValue, MinZoomChangedEvent));
		}

		public Double MaxZoom
		{
			get { return (Double) GetValue(MaxZoomProperty); }
			set { SetValue(MaxZoomProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<Double> MaxZoomChanged
		{
			add { AddHandler(MaxZoomChangedEvent, value); }
			remove { RemoveHandler(MaxZoomChangedEvent, value); }
		}

		private static void OnMaxZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Artboard2)d).OnMaxZoomChanged((Double)e.OldValue, (Double)e.NewValue);
		}

		protected virtual void OnMaxZoomChanged(Double oldValue, Double newValue)
		{
			RaiseEvent(new RoutedPropertyChangedEventArgs<Double>(oldValue, newValue, MaxZoomChangedEvent));
		}		

		#region Commands

		/// <summary>
		/// Each CanExecute handler enables its command whatever the current zoom and marks the
		/// query handled, so routing stops at this control.
		/// </summary>
		private static void CanExecuteZoomIn(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = true;
		}

		private static void CanExecuteZoomOut(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = true;
		}

		public static void CanExecuteFit(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = true;
		}

		private static void CanExecuteActualSize(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = true;
		}

		/// <summary>
		/// The sender is the element that owns the command binding, normally this control; the type
		/// test ignores any other sender.
		/// </summary>
		private static void ZoomInExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			var artboard = sender as Artboard2;
			if (artboard != null)
				artboard.OnZoomIn();
		}

		private static void ZoomOutExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			var artboard = sender as Artboard2;
			if (artboard != null)
				artboard.OnZoomOut();
		}

		public static void FitExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			var artboard = sender as Artboard2;
			if (artboard != null)
				artboard.OnFit();
		}

		private static void ActualSizeExecuted(Object sender, ExecutedRoutedEventArgs e)
		{
			var artboard = sender as Artboard2;
			if (artboard != null)
				artboard.OnActualSize();
		}

		#endregion //Commands

		/// <summary>
		/// The zoom actions are virtual and delegate to ZoomContentPresenter, so they assume the
		/// template has been applied and that presenter exists.
		/// </summary>
		protected virtual void OnZoomIn()
		{
			ZoomContentPresenter.ZoomIn();
		}

		protected virtual void OnZoomOut()
		{
			ZoomContentPresenter.ZoomOut();
		}

		public virtual void OnFit()
		{
			ZoomContentPresenter.Fit(false);
		}

		protected virtual void OnActualSize()
		{
			// Resets the presenter to a scale of 1, i.e. 100 percent, whatever the zoom was
			// before.
			ZoomContentPresenter.SetScale(1);
		}

		#region ArtboardAdorner

		/// <summary>
		/// Set in OnApplyTemplate. The internal setter keeps outside code from replacing the
		/// adorner that AddAdorner keeps on top.
		/// </summary>
		public ArtboardAdorner ArtboardAdorner { get; internal set; }

		#endregion //ArtboardAdorner

		#region GridAdorner
		public GridAdorner GridAdorner
		{
			get { return _gridAdorner; }
			set { _gridAdorner = value; }
		}

		#endregion //GridAdorner

		#region Rulers

		/// <summary>
		/// Taken from the template parts PART_HorizontalRuler and PART_VerticalRuler. Either stays
		/// null when the template lacks that part or it is not a Ruler, and the ruler code then
		/// skips it.
		/// </summary>
		public Ruler HorizontalRuler { get; internal set; }
		public Ruler VerticalRuler { get; internal set; }

		#endregion //Rulers

		#region IsGridVisible
		public Boolean IsGridVisible
		{
			get { return (Boolean)GetValue(IsGridVisibleProperty); }
			set { SetValue(IsGridVisibleProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<Boolean> IsGridVisibleChanged
		{
			add { AddHandler(IsGridVisibleChangedEvent, value); }
			remove { RemoveHandler(IsGridVisibleChangedEvent, value); }
		}

		static void OnIsGridVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Artboard2)d).OnIsGridVisibleChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
		}
		/// <summary>
		/// The event is raised before the adorner is updated, so bubbling handlers run while the
		/// grid still shows its previous state; HideGrid is the inverse of this flag.
		/// </summary>
		protected virtual void OnIsGridVisibleChanged(Boolean oldValue, Boolean newValue)    
		{ 
			RaiseEvent(new RoutedPropertyChangedEventArgs<Boolean>(oldValue, newValue, IsGridVisibleChangedEvent));
			if (GridAdorner != null)
				GridAdorner.HideGrid = !newValue;
		}
		#endregion //IsGridVisible

		#region IsMarginVisible

		public Boolean IsMarginVisible
		{
			get { return (Boolean)GetValue(IsMarginVisibleProperty); }
			set { SetValue(IsMarginVisibleProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<Boolean> IsMarginVisibleChanged
		{
			add { AddHandler(IsMarginVisibleChangedEvent, value); }
			remove { RemoveHandler(IsMarginVisibleChangedEvent, value); }
		}

		static void OnIsMarginVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Artboard2)d).OnIsMarginVisibleChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
		}
		/// <summary>
		/// Before the template is applied GridAdorner is null, so the value lives only in the
		/// property until OnApplyTemplate reads it.
		/// </summary>
		protected virtual void OnIsMarginVisibleChanged(Boolean oldValue, Boolean newValue)
		{
			RaiseEvent(new RoutedPropertyChangedEventArgs<Boolean>(oldValue, newValue, IsMarginVisibleChangedEvent));
			if (GridAdorner != null)
				GridAdorner.IsMarginVisible = newValue;
		}

		#endregion //IsMarginVisible

		#region IsRulerVisible

		public Boolean IsRulerVisible
		{
			get { return (Boolean)GetValue(IsRulerVisibleProperty); }
			set { SetValue(IsRulerVisibleProperty, value); }
		}

		public event RoutedPropertyChangedEventHandler<Boolean> IsRulerVisibleChanged
		{
			add { AddHandler(IsRulerVisibleChangedEvent, value); }
			remove { RemoveHandler(IsRulerVisibleChangedEvent, value); }
		}

		static void OnIsRulerVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Artboard2)d).OnIsRulerVisibleChanged((Boolean)e.OldValue, (Boolean)e.NewValue);
		}
		/// <summary>
		/// Uses Collapsed rather than Hidden, so a hidden ruler also gives up its layout space in
		/// the template.
		/// </summary>
		protected virtual void OnIsRulerVisibleChanged(Boolean oldValue, Boolean newValue)
		{
			RaiseEvent(new RoutedPropertyChangedEventArgs<Boolean>(oldValue, newValue, IsRulerVisibleChangedEvent));
			if (HorizontalRuler != null)
				HorizontalRuler.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
			if (VerticalRuler != null)
				VerticalRuler.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
        }

		#endregion //IsRulerVisible

		/// <summary>
		/// The base setup runs first; ZoomContentPresenter and AdornerLayer from ZoomViewer are
		/// used right after it.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// ArtboardAdorner goes into the layer before any AddAdorner call, because AddAdorner
			// removes and re-adds it.
			ArtboardAdorner = new ArtboardAdorner(ZoomContentPresenter);
			AdornerLayer.Add(ArtboardAdorner);

			_gridAdorner = new GridAdorner(ZoomContentPresenter);
			_gridAdorner.HideGrid = !IsGridVisible;
			_gridAdorner.IsMarginVisible = IsMarginVisible;
			// Added through AddAdorner so the grid lies beneath ArtboardAdorner.
			AddAdorner(_gridAdorner);

			var zoomIn = GetTemplateChild("PART_ZoomIn");
			var zoomOut = GetTemplateChild("PART_ZoomOut");
			var fit = GetTemplateChild("PART_Fit");
			var actualSize = GetTemplateChild("PART_ActualSize");

			// One Binding object serves both rulers, so each ruler adorner's Padding follows this
			// control's Padding.
			var binding = new Binding("Padding") { Source = this }; //needed for rulers
			
			HorizontalRuler = GetTemplateChild("PART_HorizontalRuler") as Ruler;
			if (HorizontalRuler != null)
			{
				// Applies the current IsRulerVisible value, since its change handler could not
				// reach this ruler before it was found here.
				HorizontalRuler.Visibility = IsRulerVisible ? Visibility.Visible : Visibility.Collapsed;
				// Each ruler gets its own RulersAdorner over the content presenter, drawn at 0.7
				// opacity and placed beneath ArtboardAdorner.
				HorizontalRuler.RulersAdorner = new RulersAdorner(ZoomContentPresenter);
				BindingOperations.SetBinding(HorizontalRuler.RulersAdorner, RulersAdorner.PaddingProperty, binding);
				HorizontalRuler.RulersAdorner.Opacity = 0.7;
				AddAdorner(HorizontalRuler.RulersAdorner);
				// Mouse moves over ArtboardAdorner are passed to this ruler's handler.
				ArtboardAdorner.MouseMove += HorizontalRuler.RulerAdorner_MouseMove;
			}

			// Same setup as the horizontal ruler, reusing the shared Padding binding.
			VerticalRuler = GetTemplateChild("PART_VerticalRuler") as Ruler;
			if (VerticalRuler != null)
			{
				VerticalRuler.Visibility = IsRulerVisible ? Visibility.Visible : Visibility.Collapsed;
				VerticalRuler.RulersAdorner = new RulersAdorner(ZoomContentPresenter);
				BindingOperations.SetBinding(VerticalRuler.RulersAdorner, RulersAdorner.PaddingProperty, binding);
				VerticalRuler.RulersAdorner.Opacity = 0.7;
				AddAdorner(VerticalRuler.RulersAdorner);
				ArtboardAdorner.MouseMove += VerticalRuler.RulerAdorner_MouseMove;
			}
		}

		/// <summary>
		/// After the base recalculates the scroll bars, the grid is redrawn so it follows the new
		/// scroll state. Before the template is applied there is no grid to redraw.
		/// </summary>
		protected override void UpdateScrollBars()
		{
			base.UpdateScrollBars();
			if (GridAdorner != null)
				GridAdorner.InvalidateVisual();
		}
	}
}
