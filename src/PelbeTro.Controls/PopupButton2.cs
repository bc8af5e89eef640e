/*
 * Toggle button that opens an assigned Popup anchored to itself and unchecks when that Popup
 * closes. The static constructor registers the Popup property, whose change callback raises the
 * bubbling PopupChanged routed event with the old and new popups, and points the default style key
 * at this type so a theme style for it is used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PelbeTro.Controls
{
	public class PopupButton2 : ToggleButton
	{
		public static readonly DependencyProperty PopupProperty;

		public static readonly RoutedEvent PopupChangedEvent;

		static PopupButton2()
		{
			PopupProperty = DependencyProperty.Register("Popup", typeof(Popup), typeof(PopupButton2), new UIPropertyMetadata(null, new PropertyChangedCallback(OnPopupChanged)));
			PopupChangedEvent = EventManager.RegisterRoutedEvent("PopupChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Popup>), typeof(PopupButton2));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupButton2), new FrameworkPropertyMetadata(typeof(PopupButton2)));
		}

		public Popup Popup
		{
			get
			{
				return (Popup)GetValue(PopupProperty);
			}
			set
			{
				SetValue(PopupProperty, value);
			}
		}

		public event RoutedPropertyChangedEventHandler<Popup> PopupChanged
		{
			add
			{
				this.AddHandler(PopupChangedEvent, value);
			}
			remove
			{
				this.RemoveHandler(PopupChangedEvent, value);
			}
		}

		private static void OnPopupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PopupButton2)d).OnPopupChanged((Popup)e.OldValue, (Popup)e.NewValue);
		}

		protected virtual void OnPopupChanged(Popup oldValue, Popup newValue)
		{
			RaiseEvent(new RoutedPropertyChangedEventArgs<Popup>(oldValue, newValue, PopupChangedEvent));
		}

		protected override void OnClick()
		{
			base.OnClick();
			// Runs after base.OnClick has toggled IsChecked; with no Popup set the button behaves
			// like a plain ToggleButton.
			if (Popup != null)
			{
				Popup.PlacementTarget = this;
				Popup.IsOpen = true;
				Popup.Closed += new System.EventHandler(popup_Closed);
			}
		}

		private void popup_Closed(object sender, System.EventArgs e)
		{
			var popup = (Popup)sender;
			// The handler detaches itself from the closed popup before clearing the checked state.
			popup.Closed -= new System.EventHandler(popup_Closed);
			IsChecked = false;
		}
	}
}
