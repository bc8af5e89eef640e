/*
 * A combo box shown as a split button: a toggle part runs the command of the selected item, and
 * the drop-down list of SplitRadioButtonItem containers chooses which item that is. The template
 * supplies PART_Button and PART_Grid, and OnApplyTemplate binds the toggle's checked state to
 * IsChecked and copies the selected item's Command, CommandParameter and Tag onto the button and
 * the control. Selecting an item while the list is closed runs its command at once. Selecting
 * while it is open waits until IsDropDownOpen2 goes from true to false. Holding the left mouse
 * button on either part for 200 ms opens the list through a dispatcher timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using PelbeTro;
using System.Windows.Threading;
using System.Windows.Data;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Controls
{
	public class SplitRadioButton : System.Windows.Controls.ComboBox
	{
		#region Constructors

		/// <summary>
		/// A second drop-down flag whose change callback reacts when the list closes; the
		/// constructor passes it with IsDropDownOpen to BindingHelper.SetBinding.
		/// </summary>
		public static readonly DependencyProperty IsDropDownOpen2Property = DependencyProperty.Register(
	"IsDropDownOpen2", typeof(bool), typeof(SplitRadioButton), new FrameworkPropertyMetadata((bool)(false), new PropertyChangedCallback(OnIsDropDownOpen2Changed)));

		public static readonly RoutedEvent IsDropDownOpen2ChangedEvent = EventManager.RegisterRoutedEvent("IsDropDownOpen2Changed", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(SplitRadioButton));
		/// <summary>
		/// Toggle part from the template; it is null until OnApplyTemplate runs, which is why the
		/// selection handlers check it.
		/// </summary>
		internal System.Windows.Controls.Primitives.ToggleButton _button;
		/// <summary>
		/// Press-and-hold timer; its Tick handler is attached in the press handler and removed on
		/// release or when it fires.
		/// </summary>
		private DispatcherTimer _timer;
		public bool IsDropDownOpen2
		{
			get { return (bool)GetValue(IsDropDownOpen2Property); }
			set { SetValue(IsDropDownOpen2Property, value); }
		}

		/// <summary> Add / Remove IsDropDownOpen2Changed handler </summary>
		public event RoutedPropertyChangedEventHandler<bool> IsDropDownOpen2Changed
		{
			add { AddHandler(IsDropDownOpen2ChangedEvent, value); }
			remove { RemoveHandler(IsDropDownOpen2ChangedEvent, value); }
		}

		private static void OnIsDropDownOpen2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SplitRadioButton)d).OnIsDropDownOpen2Changed((bool)e.OldValue, (bool)e.NewValue);
		}

		/// <summary>
		/// Only the open-to-closed change does any work. Example: the user opens the list and picks
		/// an item whose command can execute. OnSelectionChanged returns early because the list is
		/// open, then closing lands here, runs the command and sets IsChecked to true. If
		/// CanExecute is false or the item has no command, IsChecked becomes false.
		/// </summary>
		protected virtual void OnIsDropDownOpen2Changed(bool oldValue, bool newValue)
		{
			RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, IsDropDownOpen2ChangedEvent));
			if ((oldValue == true) && (newValue == false))
				if (_button != null)
				{
					var box = SelectedItem as SplitRadioButtonItem;
					// SelectedItem may be a data item rather than a container, so the generated
					// SplitRadioButtonItem is looked up.
					if (box == null && SelectedItem != null)
						box = this.ItemContainerGenerator.ContainerFromItem(SelectedItem) as SplitRadioButtonItem;

					if (box != null)
					{
						_button.Command = box.Command;
						_button.CommandParameter = box.CommandParameter;
						// An Image in Tag is rebuilt by CloneImage because a WPF element can have
						// only one parent. Any other Tag value is shared as it is.
						this.Tag = (box.Tag is System.Windows.Controls.Image) ? CloneImage(box.Tag as System.Windows.Controls.Image) : box.Tag;
						if (_button.Command != null)
						{
							if (_button.Command.CanExecute(_button.CommandParameter))
							{
								_button.Command.Execute(_button.CommandParameter);
								IsChecked = true;
							}
							else
								IsChecked = false;
						}
						else
							IsChecked = false;
					}
				}
		}

		static SplitRadioButton()
		{
			// Makes the control use its own themed style, which has to provide the PART_Button and
			// PART_Grid parts read in OnApplyTemplate.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitRadioButton), new FrameworkPropertyMetadata(typeof(SplitRadioButton)));
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			// Items that are not already SplitRadioButtonItem are wrapped in a new one, so every
			// container exposes Command, CommandParameter and Tag to the selection code.
			return new SplitRadioButtonItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is SplitRadioButtonItem;
		}
		#endregion

		public System.Windows.Controls.Primitives.ToggleButton Button { get { return _button; } }

		public SplitRadioButton()
		{
			_timer = new DispatcherTimer();
			_timer.IsEnabled = false;
			// A press must last one 200 ms interval before the list opens.
			_timer.Interval = TimeSpan.FromMilliseconds(200);

			BindingHelper.SetBinding(ComboBox.IsDropDownOpenProperty, this, this, IsDropDownOpen2Property);
		}

		#region IsChecked

		/// <summary>
		/// Checked state of the whole control. OnApplyTemplate binds the toggle part's IsChecked to
		/// it both ways, so a toggle click and a command run update the same value.
		/// </summary>
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
	   "IsChecked", typeof(bool), typeof(SplitRadioButton), new FrameworkPropertyMetadata((bool)(false), new PropertyChangedCallback(OnIsCheckedChanged)));

		public static readonly RoutedEvent IsCheckedChangedEvent = EventManager.RegisterRoutedEvent("IsCheckedChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(SplitRadioButton));

		public bool IsChecked
		{
			get { return (bool)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}

		/// <summary> Add / Remove IsCheckedChanged handler </summary>
		public event RoutedPropertyChangedEventHandler<bool> IsCheckedChanged
		{
			add { AddHandler(IsCheckedChangedEvent, value); }
			remove { RemoveHandler(IsCheckedChangedEvent, value); }
		}

		private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SplitRadioButton)d).OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
		}

		protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
		{
			RaiseEvent(new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, IsCheckedChangedEvent));
		}

		#endregion

		/// <summary>
		/// Builds a new Image of the same width and height whose Source is a copy of the original's
		/// current value, leaving the item's own element in place.
		/// </summary>
		private System.Windows.Controls.Image CloneImage(System.Windows.Controls.Image src)
		{
			var newI = new System.Windows.Controls.Image();
			newI.Width = src.Width;
			newI.Height = src.Height;
			newI.Source = (src.Source).CloneCurrentValue();
			return newI;
		}


		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_button = this.GetTemplateChild("PART_Button") as System.Windows.Controls.Primitives.ToggleButton;
			// Two-way, so toggling the part writes IsChecked, and setting IsChecked in code
			// updates the toggle.
			var bind = new Binding("IsChecked");
			bind.Source = this;
			bind.Mode = BindingMode.TwoWay;
			_button.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, bind);

			// Applies a selection made before the template existed, since OnSelectionChanged
			// skipped it while _button was null. Here the command is only assigned, not executed.
			if (SelectedItem != null)
			{
				var box = SelectedItem as SplitRadioButtonItem;
				if (box == null)
				{
					box = this.ItemContainerGenerator.ContainerFromItem(SelectedItem) as SplitRadioButtonItem;
				}
				
				if (_button != null && box != null)
				{
					_button.Command = box.Command;
					_button.CommandParameter = box.CommandParameter;
					this.Tag = (box.Tag is System.Windows.Controls.Image) ? CloneImage(box.Tag as System.Windows.Controls.Image) : box.Tag;
				}
			}
			_button.Click += new RoutedEventHandler(_button_Click);
			_button.Checked += new RoutedEventHandler(_button_Checked);
			_button.Unchecked += new RoutedEventHandler(_button_Unchecked);

			// The toggle and the grid both start the hold timer on press and stop it on release,
			// so a release within 200 ms cancels the opening.
			_button.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(_button_MouseLeftButtonDown);
			_button.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(_button_MouseLeftButtonUp);

			var grid = this.GetTemplateChild("PART_Grid") as Grid;
			grid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(_button_MouseLeftButtonDown);
			grid.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(_button_MouseLeftButtonUp);
		}

		private void StopTimer()
		{
			_timer.Stop();
			_timer.IsEnabled = false;
			// Pairs with the add in the press handler, so a stopped timer keeps no Tick handler.
			_timer.Tick -= new EventHandler(_timer_Tick);
		}
		private void _button_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			StopTimer();
		}

		private void _button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_timer.Start();
			_timer.IsEnabled = true;
			_timer.Tick += new EventHandler(_timer_Tick);
		}

		private void _timer_Tick(object sender, EventArgs e)
		{
			StopTimer();
			// Sets the inherited IsDropDownOpen once the press has lasted a full interval.
			IsDropDownOpen = true;
		}

		private void _button_Click(object sender, RoutedEventArgs e)
		{
			// Re-raises the toggle's click as this control's own Click with the control as source,
			// so handlers see the SplitRadioButton rather than the template part.
			OnClick();
		}

		private void _button_Unchecked(object sender, RoutedEventArgs e)
		{
			// Forwarded so listeners can attach to the control instead of its template part.
			RaiseUncheckedEvent();
		}

		private void _button_Checked(object sender, RoutedEventArgs e)
		{
			// Forwarded in the same way as Unchecked.
			RaiseCheckedEvent();
		}

		/// <summary> Add / Remove ClickEvent handler </summary>
		public event RoutedEventHandler Click
		{
			add { AddHandler(ClickEvent, value); }
			remove { RemoveHandler(ClickEvent, value); }
		}

		public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitRadioButton));

		void RaiseClickEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(SplitRadioButton.ClickEvent);
			RaiseEvent(newEventArgs);
		}

		/// <summary> Add / Remove UncheckedEvent handler </summary>
		public event RoutedEventHandler Unchecked
		{
			add { AddHandler(UncheckedEvent, value); }
			remove { RemoveHandler(UncheckedEvent, value); }
		}

		public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitRadioButton));

		void RaiseUncheckedEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(SplitRadioButton.UncheckedEvent);
			RaiseEvent(newEventArgs);
		}

		/// <summary> Add / Remove CheckedEvent handler </summary>
		public event RoutedEventHandler Checked
		{
			add { AddHandler(CheckedEvent, value); }
			remove { RemoveHandler(CheckedEvent, value); }
		}

		public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitRadioButton));

		void RaiseCheckedEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(CheckedEvent);
			RaiseEvent(newEventArgs);
		}

		#region Selection & Command

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);

			// Only the first added item counts. A selection cleared to nothing adds no items and
			// leaves the button's command as it was.
			if (e.AddedItems.Count > 0)
			{
				// Selecting an item makes its command the button's action and runs that command at
				// once, unless the list is open, in which case closing the list runs it.
				var box = e.AddedItems[0] as SplitRadioButtonItem;
				if (box == null)
					box = this.ItemContainerGenerator.ContainerFromItem(e.AddedItems[0]) as SplitRadioButtonItem;


				// Before the template is applied _button is null and nothing happens here.
				// OnApplyTemplate later copies the selection without running it.
				if (_button != null && box != null)
				{
					_button.Command = box.Command;
					_button.CommandParameter = box.CommandParameter;
					this.Tag = (box.Tag is System.Windows.Controls.Image) ? CloneImage(box.Tag as System.Windows.Controls.Image) : box.Tag;
					if (IsDropDownOpen)
						return;
					if (_button.Command != null)
					{
						if (_button.Command.CanExecute(_button.CommandParameter))
						{
							_button.Command.Execute(_button.CommandParameter);
							IsChecked = true;
						}
						else
							IsChecked = false;
					}
					else
						IsChecked = false;
				}

			}
		}

		protected virtual void OnClick()
		{
			RoutedEventArgs args = new RoutedEventArgs(ClickEvent, this);
			{
				RaiseEvent(args);
			}
		}

		#endregion

	}
}
